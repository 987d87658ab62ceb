using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BelbeVo
{
	/// <summary>
	/// Summary description for Button.
	/// </summary>
	public abstract class Button : System.Windows.Forms.Button
	{


		public Button()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion

		//ABS members
		public abstract char Number{get;}
		protected abstract void LoadImages();
		protected abstract void InitializeGraphics();

		//Members
		protected bool mouseOver=false;
		protected bool mouseDown=false;
		protected Image imgFront;
		protected Image imgHoover;
		protected Image imgClick;

		//Methods
		protected void Draw(Graphics g)
			{
			// Pressed wins over hover, so a key held down keeps its dark image even while the
			// pointer is still over it.
			if(mouseDown){
				g.DrawImage(imgClick,new Point (0, 0));
				return;
			}
				if(mouseOver){
				g.DrawImage(imgHoover,new Point (0, 0));
				return;
			}
			// Images are drawn unscaled at the top-left corner, so each bitmap must match the
			// outline set in InitializeGraphics.
			g.DrawImage(imgFront,new Point (0, 0));
		}
		//Events
		protected override void OnCreateControl()
		{
			// Images are loaded before the outline is set; a failed load throws here and the
			// Region is never assigned.
			LoadImages();
			InitializeGraphics();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Each state change calls Invalidate so OnPaint redraws with the image for the new
			// state.
			this.mouseDown=true;
			Invalidate();
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.mouseDown=false;
			Invalidate();
			base.OnMouseUp (e);
		}

		/// <summary>
		/// The base painting is not called, so only the chosen image is drawn, never the standard
		/// button face.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
				Graphics g = e.Graphics;
				Draw(g);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			this.mouseOver=true;
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			this.mouseOver=false;
			Invalidate();
		}

		public override string Text
		{
			get
			{
				// Always returns an empty string, so the standard button caption never shows over
				// the images.
				return "";
			}	
		}

		
	}
}
