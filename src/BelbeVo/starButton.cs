/*
 * Defines the '*' keypad control, which loads plain, light and dark images from embedded resources
 * and clips itself to a fourteen-point rounded outline once the base class creates it. The base
 * class then draws the dark image while pressed, the light one while hovered and the plain one
 * otherwise.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class StarButton : Button
	{
		private System.ComponentModel.Container components = null;

		public StarButton()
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
				return '*';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.starButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightstarButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkstarButton.png");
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
			// The outline runs diagonally from near (2,2) at the top left to near (28,19) at the
			// lower right, within x 2 to 28 and y 2 to 20.
			Point[] arrPoints ={	new Point( 9,15),
									  new Point( 4,11),	
									  new Point( 2, 5),	
									  new Point( 2, 2),
									  new Point( 5, 2),
									  new Point(10, 3),	
									  new Point(19, 6),
									  new Point(22, 8),
									  new Point(26,12),	
									  new Point(28,15),	
									  new Point(28,19),
									  new Point(26,20),
									  new Point(21,19),	
									  new Point(14,17)};	
			GraphicsPath oGP = 	new GraphicsPath();					
			oGP.AddPolygon ( arrPoints ) ;		
			// Outside this polygon the control draws nothing.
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
