/*
 * Defines the '3' keypad control. At creation the base class calls LoadImages, which fills the
 * plain, light and dark images from resources, and then InitializeGraphics, which replaces the
 * rectangular window with an eleven-point outline. The base paint code draws the image for the
 * current mouse state at (0,0).
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class ThreeButton : Button
	{
		private System.ComponentModel.Container components = null;

		public ThreeButton()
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
				return '3';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.threeButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightthreeButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkthreeButton.png");
			}
			catch
			{
				MessageBox.Show("Error initializing graphics","Error"
					,MessageBoxButtons.OK,MessageBoxIcon.Error);
				// The rethrow makes control creation fail.
				throw new TypeLoadException("Error loading graphics");
			}
		}
		protected override void InitializeGraphics()
		{
			// The outline climbs from (2,21) at the lower left to (31,3) at the upper right,
			// within x 2 to 31 and y 3 to 21.
			Point[] arrPoints ={	new Point( 2,21),
									  new Point( 2,16),
									  new Point( 6,12),	
									  new Point(11, 8),	
									  new Point(19, 6),	
									  new Point(28, 3),
									  new Point(31, 3),	
									  new Point(31,10),
									  new Point(29,13),	
									  new Point(20,17),	
									  new Point(10,20)};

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
