/*
 * Defines the '7' keypad control. Creating it loads three state images from embedded resources and
 * then cuts the control to a seven-point shape. The base class swaps the drawn image as the mouse
 * hovers, presses and releases.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class SevenButton : Button
	{
		private System.ComponentModel.Container components = null;

		public SevenButton()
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
				return '7';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.sevenButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightsevenButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darksevenButton.png");
			}
			catch
			{
				MessageBox.Show("Error initializing graphics","Error"
					,MessageBoxButtons.OK,MessageBoxIcon.Error);
				// The TypeLoadException propagates out of control creation, so InitializeGraphics
				// is skipped.
				throw new TypeLoadException("Error loading graphics");
			}
		}
		protected override void InitializeGraphics()
		{
			// Points stay within x 3 to 30 and y 3 to 20, and the lowest is (30,20) at the lower
			// right.
			Point[] arrPoints ={	new Point( 3, 3),	
									  new Point( 4,10),	
									  new Point( 9,16),	
									  new Point(30,20),	
									  new Point(30,13),	
									  new Point(25, 8),	
									  new Point( 9, 4)};
			GraphicsPath oGP = 	new GraphicsPath();		
			oGP.AddPolygon ( arrPoints ) ;		
			// Clicks outside the polygon miss the control.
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
