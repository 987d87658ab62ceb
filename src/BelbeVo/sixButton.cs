/*
 * Defines the '6' keypad control. When the control is created, its base class calls LoadImages and
 * then InitializeGraphics, so the three embedded state images exist and the window is clipped to
 * an eight-point outline.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class SixButton : Button
	{
		private System.ComponentModel.Container components = null;

		public SixButton()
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
				return '6';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				// Each image is a separate embedded resource found relative to this type's
				// namespace, and the first missing one ends the try.
				imgFront= new Bitmap(this.GetType(),"pics.buttons.sixButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightsixButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darksixButton.png");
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
			// The shape slopes from (2,21) at the lower left up to (32,3) at the upper right.
			Point[] arrPoints ={	new Point( 2, 21),
									  new Point( 3, 15),
									  new Point( 8,  9),
									  new Point(13,  7),
									  new Point(26,  4),	
									  new Point(32,  3),
									  new Point(30, 12),
									  new Point(24, 16)};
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
