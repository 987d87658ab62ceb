/*
 * Defines the '9' keypad control, which is loaded with three embedded images and reshaped to a
 * fifteen-point rounded outline when the base class creates it. The base class then paints the
 * image matching the mouse state and invalidates on every enter, leave, press and release.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
 
namespace BelbeVo
{
	public class NineButton : Button
	{
		private System.ComponentModel.Container components = null;

		public NineButton()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					// The container is released only on an explicit dispose, before base disposal.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		public override char Number
		{
			get
			{
				return '9';
			}
		}
		protected override void LoadImages()
		{
			try
			{
				imgFront= new Bitmap(this.GetType(),"pics.buttons.nineButton.png");
				imgHoover= new Bitmap(this.GetType(),"pics.buttons.lightnineButton.png");
				imgClick= new Bitmap(this.GetType(),"pics.buttons.darknineButton.png");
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
			// The curve runs from the lower left at (3,20) to the upper right at (31,4) and back,
			// staying within x 3 to 31 and y 2 to 21.
			Point[] arrPoints ={	new Point( 3,20), 
									   new Point( 5,21),
									   new Point( 8,20),	
									   new Point(15,19),
									   new Point(23,17),
									   new Point(28,13),	
									   new Point(30,10),
									   new Point(31, 4),
									   new Point(28, 2),	
									   new Point(24, 3),
									   new Point(18, 5),
									   new Point(13, 6),
									   new Point( 6, 9),	
									   new Point( 4,12),
									   new Point( 3,16)
								};
			GraphicsPath oGP = 	new GraphicsPath();					
			oGP.AddPolygon ( arrPoints ) ;		
			// Outside this polygon the control neither paints nor receives clicks.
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
