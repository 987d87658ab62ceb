/*
 * Defines the red phone key, which reports 'r' through Number, the same value as CancelButton. At
 * creation the base class loads its three embedded images and then reshapes the control to a tall
 * ten-point outline, so the plain, light and dark images are drawn only inside it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class RedButton : Button
	{
		private System.ComponentModel.Container components = null;

		public RedButton()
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
				imgFront= new Bitmap(this.GetType(),"pics.buttons.redPhoneButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightredPhoneButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkredPhoneButton.png");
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
			// The outline reaches from y 3 at the top down to the lower left corner (4,56), and
			// spans x 4 to 29.
			Point[] arrPoints ={new Point(13 , 3),
								  new Point(11, 26),		
								  new Point(8 , 42),		
								  new Point(4 , 56),		
								  new Point(15, 54),		
								  new Point(26, 46),		
								  new Point(28, 38),		
								  new Point(29, 25),	
								  new Point(26, 13),		
								  new Point(21,  4)};		
			GraphicsPath oGP = 	new GraphicsPath();			
			oGP.AddPolygon ( arrPoints ) ;		
			// A new Region replaces the default rectangle.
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
