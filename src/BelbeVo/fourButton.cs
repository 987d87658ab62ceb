/*
 * Defines the '4' keypad control. When the base class creates it, LoadImages fills the three state
 * images from embedded resources and InitializeGraphics clips the control to a slanted eight-point
 * shape. After that the base paint routine draws whichever image matches the current mouse state.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class FourButton : Button
	{
		private System.ComponentModel.Container components = null;

		public FourButton()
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
				return '4';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.fourButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightfourButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkfourButton.png");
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
			// The shape reaches x 31 and y 21, so a control smaller than that cuts it off.
			Point[] arrPoints ={new Point( 3,  3),
									new Point( 3, 11),
									new Point( 8, 16),
									new Point(20, 19),
									new Point(31, 21),
									new Point(31, 14),
									new Point(25,  9),
									new Point(15,  6)};

			GraphicsPath oGP = 	new GraphicsPath();					
			// AddPolygon joins the last point back to the first, so (15,6) closes to (3,3) without
			// repeating it.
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
