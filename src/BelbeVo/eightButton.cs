/*
 * Builds the '8' keypad control. At creation the base class first loads its plain, light and dark
 * images here, then clips the control to a seven-point outline. The base paint code picks the dark
 * image while pressed, the light one while hovered and the plain one otherwise.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class EightButton : Button
	{
		private System.ComponentModel.Container components = null;

		public EightButton()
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
				return '8';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.eightButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lighteightButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkeightButton.png");
			}
			catch
			{
				// The message comes before the throw, and the throw ends control creation, so
				// InitializeGraphics never runs after a failed load.
				MessageBox.Show("Error initializing graphics","Error"
					,MessageBoxButtons.OK,MessageBoxIcon.Error);
				throw new TypeLoadException("Error loading graphics");
			}
		}
		protected override void InitializeGraphics()
		{
			Point[] arrPoints ={new Point( 4,2),
								new Point(34,2),
								new Point(34,9),
								new Point(31,14),
								new Point(27,15),
								new Point( 8,15),
								new Point( 5,12)};

			GraphicsPath oGP = 	new GraphicsPath();
			oGP.AddPolygon ( arrPoints ) ;
			// The outline spans x 4 to 34 and y 2 to 15.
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
