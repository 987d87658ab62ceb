/*
 * Defines the '2' keypad control. When it is created, the base class loads its three state images
 * here and reshapes it to a seven-point polygon. It then repaints the matching image as the mouse
 * moves over it, presses or leaves.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class TwoButton : Button
	{
		private System.ComponentModel.Container components = null;

		public TwoButton()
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
				return '2';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.twoButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lighttwoButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darktwoButton.png");
			}
			catch
			{
				MessageBox.Show("Error initializing graphics","Error"
					,MessageBoxButtons.OK,MessageBoxIcon.Error);
				throw new TypeLoadException("Error loading graphics");
			}
		}
		protected override void InitializeGraphics()
		{
			// Points span x 1 to 37 and y 1 to 14, and the left side slants from (8,14) through
			// (3,9) back up to (1,1).
			Point[] arrPoints ={new Point( 1, 1),
								new Point(36, 1),
								new Point(37, 3),		
								new Point(35,12),		
								new Point(32,14),		
								new Point( 8,14),		
								new Point( 3, 9)};
								
			GraphicsPath oGP = 	new GraphicsPath();		
			oGP.AddPolygon ( arrPoints ) ;		
			// Pixels outside the region are neither drawn nor clickable.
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
