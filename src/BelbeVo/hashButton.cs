/*
 * Defines the '#' keypad control. On creating it, the base class calls LoadImages and then
 * InitializeGraphics. From then on it redraws the plain, light or dark bitmap as the mouse enters,
 * leaves, presses or releases.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class HashButton : Button
	{
		private System.ComponentModel.Container components = null;

		public HashButton()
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
				return '#';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.hashButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lighthashButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkhashButton.png");
			}
			catch
			{
				MessageBox.Show("Error initializing graphics","Error"
					,MessageBoxButtons.OK,MessageBoxIcon.Error);
				// Rethrowing after the message stops control creation.
				throw new TypeLoadException("Error loading graphics");
			}
		}
		protected override void InitializeGraphics()
		{
			// Eight points outline a band rising from (3,18) on the left to (28,2) on the right,
			// all within x 3 to 28 and y 2 to 18.
			Point[] arrPoints ={	new Point( 3,18),
									  new Point(13,17),	
									  new Point(25,11),	
									  new Point(28, 8),
									  new Point(28, 2),	
									  new Point(15, 6),
									  new Point( 7, 7),	
									  new Point( 3,13)};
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
