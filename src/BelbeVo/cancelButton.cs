/*
 * Provides a keypad control that reports 'r' through Number, the same character RedButton returns,
 * and shows one of three embedded images depending on mouse state. When the base class creates the
 * control it calls LoadImages and then InitializeGraphics, which trims the control to a nine-point
 * polygon. Painting then draws the pressed, hover or plain image at the origin.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class CancelButton : Button
	{
		private System.ComponentModel.Container components = null;

		public CancelButton()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		public override char Number
		{
			get
			{
				return 'r';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				// Each name resolves to a resource in this type's namespace, and any failure jumps
				// to the catch.
				imgFront= new Bitmap(this.GetType(),"pics.buttons.cancelButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightcancelButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkcancelButton.png");
			}
			catch
			{
				MessageBox.Show("Error initializing graphics","Error"
					,MessageBoxButtons.OK,MessageBoxIcon.Error);
				// The user is alerted first, then the throw aborts control creation, so
				// InitializeGraphics does not run.
				throw new TypeLoadException("Error loading graphics");
			}
		}
		protected override void InitializeGraphics()
		{
			Point[] arrPoints ={	new Point( 2,2),
									  new Point(14,3),
									  new Point(30,3),
									  new Point(38,2),
									  new Point(39,3),
									  new Point(35,14),
									  new Point(30,15),
									  new Point(10,15),
									  new Point( 4,10)};
			GraphicsPath oGP = 	new GraphicsPath();
			oGP.AddPolygon ( arrPoints ) ;
			Region = new System.Drawing.Region(oGP);
		}
		#region Component Designer generated code

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
