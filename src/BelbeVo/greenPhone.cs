/*
 * Defines the green phone key, a tall curved control that reports 'g' through Number. Once the
 * base class creates it, three embedded images are loaded for the plain, hover and pressed states.
 * The window is then reshaped to a 23-point outline, so only the curve takes clicks and paint.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class greenPhone : Button
	{
		private System.ComponentModel.Container components = null;

		public greenPhone()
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
				return 'g';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.greenPhoneButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightgreenPhoneButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkgreenPhoneButton.png");
			}
			catch
			{
				// The message precedes the throw, so the user sees it even though creation then
				// fails.
				MessageBox.Show("Error initializing graphics","Error"
					,MessageBoxButtons.OK,MessageBoxIcon.Error);
				throw new TypeLoadException("Error loading graphics");
			}
		}
		protected override void InitializeGraphics()
		{
			// The outline starts at the top near (18,0), sweeps left to x 1 between y 27 and 39,
			// reaches (31,60) at the bottom and climbs back up the right side between x 22 and 31.
			Point[] arrPoints ={	   new Point(18, 0),
										new Point(15, 0),
										new Point(11, 2),
										new Point( 8, 5),
										new Point( 5, 9),
										new Point( 3,15),
										new Point( 2,20),
										new Point( 1,27),
										new Point( 1,39),
										new Point( 3,45),
										new Point( 6,49),
										new Point(12,55),
										new Point(17,58),
										new Point(22,59),
										new Point(31,60),
										new Point(31,56),
										new Point(29,52),
										new Point(27,46),
										new Point(25,38),
										new Point(24,33),
										new Point(23,26),
										new Point(22,13),
										new Point(22, 3)};

			GraphicsPath oGP = 	new GraphicsPath();					
			oGP.AddPolygon ( arrPoints ) ;		
			// The new Region replaces the default rectangle.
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
