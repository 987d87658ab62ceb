/*
 * Defines the '0' keypad control, which at creation loads three embedded images and clips itself
 * to an eleven-point outline. The base class then draws the pressed, hovered or normal image.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class ZeroButton : Button
	{
		private System.ComponentModel.Container components = null;

		public ZeroButton()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					// The container is disposed only on explicit disposal, before the base class
					// disposes itself.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		public override char Number
		{
			get
			{
				return '0';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.zeroButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightzeroButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkzeroButton.png");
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
			// The outline covers x 2 to 33 and y 2 to 15, with a rounded lower right from (30,15)
			// to (33,11) and a corner cut where (2,6) closes back to (6,15).
			Point[] arrPoints ={new Point( 6,15), 
								new Point(30,15),
								new Point(32,13),
								new Point(33,11),
								new Point(33, 6),
								new Point(33, 3),
								new Point(31, 2),
								new Point(23, 2),
								new Point( 5, 2),
								new Point( 2, 2),
								new Point( 2, 6)};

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
