/*
 * Defines the '1' keypad control. When the base class creates the control, it loads three embedded
 * images for the normal, hovered and pressed looks and then clips the control to a nine-point
 * polygon. Outside that polygon the control neither paints nor receives the mouse.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class OneButton : Button
	{
		private System.ComponentModel.Container components = null;

		public OneButton()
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
				return '1';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.oneButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightoneButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darkoneButton.png");
			}
			catch
			{
				// The message is shown before the throw, because the exception ends control
				// creation.
				MessageBox.Show("Error initializing graphics","Error"
					,MessageBoxButtons.OK,MessageBoxIcon.Error);
				throw new TypeLoadException("Error loading graphics");
			}
		}
		protected override void InitializeGraphics()
		{
			// The shape spans x 3 to 31 and y 2 to 20, with its lowest point at (31,20).
			Point[] arrPoints ={	new Point( 3, 2),	
									  new Point( 4,10),	
									  new Point( 7,15),	
									  new Point(17,17),	
									  new Point(31,20),	
									  new Point(31,15),	
									  new Point(27,10),	
									  new Point(19, 7),
									  new Point(12, 5)};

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
