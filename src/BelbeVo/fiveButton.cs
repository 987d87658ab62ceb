/*
 * Defines the '5' keypad control, which loads three embedded state images and narrows its
 * clickable and drawn area to a six-point polygon once the base class creates it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class FiveButton : Button
	{
		private System.ComponentModel.Container components = null;

		public FiveButton()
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
				return '5';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.fiveButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightfiveButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkfiveButton.png");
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
			// The outline spans x 4 to 35 and y 2 to 15: a rectangle whose two lower corners are
			// cut, from (4,11) to (7,15) and from (35,11) to (31,15).
			Point[] arrPoints ={	new Point( 4,11),
									  new Point(7,15),	
									  new Point(31,15),	
									  new Point(35,11),
									  new Point(35, 2),
									  new Point( 4, 2)};
			GraphicsPath oGP = 	new GraphicsPath();					
			oGP.AddPolygon ( arrPoints ) ;		
			// Outside this region nothing is painted and the mouse does not reach the control.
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
