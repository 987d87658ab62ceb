/*
 * A three-position selector control that tracks which of three callback targets is chosen: GSM,
 * phone or PC. Clicking one of the three picture strips selects that target directly. A mouse
 * press elsewhere on the control moves the selection one position up or down. Each real change
 * plays a beep, raises CallbackStateChanged and invalidates the control. The Paint handler then
 * gives the lit bitmap to the selected strip and the plain bitmaps to the others. The bitmaps are
 * loaded from embedded resources in the constructor and disposed with the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Drawing.Drawing2D;

namespace BelbeVo
{
	/// <summary>
	/// Summary description for MulitButton.
	/// </summary>
	public class MulitButton : System.Windows.Forms.UserControl
	{
		public MulitButton() 
		{
			InitializeComponent();
			// The control starts with GSM selected, and no event is raised for this first value,
			// so a subscriber should read State once after attaching.
			callbackState = CallbackState.GSM;

			initializeGraphics();

			// The strips handle their own clicks, so presses on them do not reach the control's
			// MouseDown handler, which only sees presses on the uncovered parts of the control.
			this.imgGsm.Click += new EventHandler(imgGsm_Click);
			this.imgPhone.Click += new EventHandler(imgPhone_Click);
			this.imgPc.Click += new EventHandler(imgPc_Click);
		}

		private Bitmap bmpPc;
		private Bitmap bmpPcLit;
		private Bitmap bmpGsm;
		private Bitmap bmpGsmLit;
		private Bitmap bmpPhone;
		private Bitmap bmpPhoneLit;
		private CallbackState callbackState;
		private System.Windows.Forms.PictureBox imgGsm;
		private System.Windows.Forms.PictureBox imgPc;
		private System.Windows.Forms.PictureBox imgPhone;

		/// <summary>
		/// Builds the rounded outline that clips the control, so drawing and mouse input outside it
		/// are dropped. It is sized for the 52 by 54 control set in InitializeComponent.
		/// </summary>
		private Region getRegion() 
		{
			// Points run clockwise from the left edge in client coordinates, and the polygon spans
			// x from 2 to 52 and y from 2 to 51.
			Point[] outerRect = new Point[] {
											new Point(2, 10),
											new Point(4, 8),
											new Point(8, 5),
											new Point(13, 3),
											new Point(19, 2),
											new Point(25, 2),
											new Point(37, 2),
											new Point(43, 3),
											new Point(48, 5),
											new Point(51, 8),
											new Point(52, 12),
											new Point(52, 37),
											new Point(50, 43),
											new Point(47, 46),
											new Point(42, 50),
											new Point(36, 51),
											new Point(19, 51),
											new Point(16, 50),
											new Point(7, 46),
											new Point(3, 39),
											new Point(2, 35)
			};

			GraphicsPath gp1 = new GraphicsPath();
			gp1.AddPolygon(outerRect);

			// The region keeps its own copy of the outline, so the path can go.
			Region region = new Region(gp1);
			gp1.Dispose();
			return region;
		}
		/// <summary>
		/// Must run after InitializeComponent, because it replaces the Region and fills the bitmap
		/// fields that Paint and Dispose rely on.
		/// </summary>
		private void initializeGraphics() 
		{
			this.Region = getRegion();
			try 
			{
				// Each name is looked up as a manifest resource relative to this type's namespace,
				// so the images must be embedded under matching names.
				bmpPc = new Bitmap(this.GetType(), "pics.usercontrol.mulitbutton.pc.png");
				bmpPcLit = new Bitmap(this.GetType(), "pics.usercontrol.mulitbutton.pclit.png");
				bmpGsm = new Bitmap(this.GetType(), "pics.usercontrol.mulitbutton.gsm.png");
				bmpGsmLit = new Bitmap(this.GetType(), "pics.usercontrol.mulitbutton.gsmlit.png");
				bmpPhone = new Bitmap(this.GetType(), "pics.usercontrol.mulitbutton.phone.png");
				bmpPhoneLit = new Bitmap(this.GetType(), "pics.usercontrol.mulitbutton.phonelit.png");
			}
			catch 
			{
				// Whichever image fails, the failure surfaces as a single TypeLoadException, and
				// the original exception is not kept.
				throw new TypeLoadException("Could not load graphics");
			}
		}
		#region invocable delegates and events

		/// <summary>
		/// Raised after the state has changed, from a strip click or a mouse press that moves the
		/// selection. It is not raised when the selection is already where the click points.
		/// </summary>
		public event EventHandler CallbackStateChanged;
		
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The six bitmaps are owned by this control, not by the picture boxes, so they are
				// released here.
				bmpPc.Dispose();
				bmpPcLit.Dispose();
				bmpGsm.Dispose();
				bmpGsmLit.Dispose();
				bmpPhone.Dispose();
				bmpPhoneLit.Dispose();
			}
			base.Dispose( disposing );
		}
		private System.ComponentModel.Container components = null;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MulitButton));
			this.imgGsm = new System.Windows.Forms.PictureBox();
			this.imgPc = new System.Windows.Forms.PictureBox();
			this.imgPhone = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// imgGsm
			// 
			this.imgGsm.Location = new System.Drawing.Point(0, 12);
			this.imgGsm.Name = "imgGsm";
			this.imgGsm.Size = new System.Drawing.Size(55, 9);
			this.imgGsm.TabIndex = 0;
			this.imgGsm.TabStop = false;
			// 
			// imgPc
			// 
			this.imgPc.Location = new System.Drawing.Point(0, 34);
			this.imgPc.Name = "imgPc";
			this.imgPc.Size = new System.Drawing.Size(54, 9);
			this.imgPc.TabIndex = 1;
			this.imgPc.TabStop = false;
			// 
			// imgPhone
			// 
			this.imgPhone.Location = new System.Drawing.Point(0, 22);
			this.imgPhone.Name = "imgPhone";
			this.imgPhone.Size = new System.Drawing.Size(55, 10);
			this.imgPhone.TabIndex = 2;
			this.imgPhone.TabStop = false;
			// 
			// MulitButton
			// 
			this.BackgroundImage = ((System.Drawing.Bitmap)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.imgPhone);
			this.Controls.Add(this.imgPc);
			this.Controls.Add(this.imgGsm);
			this.Name = "MulitButton";
			this.Size = new System.Drawing.Size(52, 54);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MultiButton_OnPaint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MultiButton_OnMouseDown);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Images are assigned on each paint rather than when the state changes, so any state
		/// change must call Invalidate to become visible.
		/// </summary>
		private void MultiButton_OnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			switch(callbackState)
			{
				case CallbackState.GSM:
					this.imgPc.Image = this.bmpPc;
					this.imgPhone.Image = this.bmpPhone;
					this.imgGsm.Image = this.bmpGsmLit;
					break;
				case CallbackState.PC:
					this.imgPc.Image = this.bmpPcLit;
					this.imgPhone.Image = this.bmpPhone;
					this.imgGsm.Image = this.bmpGsm;
					break;
				case CallbackState.Phone:
					this.imgPc.Image = this.bmpPc;
					this.imgPhone.Image = this.bmpPhoneLit;
					this.imgGsm.Image = this.bmpGsm;
					break;
			}

		}

		/// <summary>
		/// Read-only: the selection changes only through the click and mouse handlers below.
		/// </summary>
		public CallbackState State
		{
			get 
			{
				return this.callbackState;
			}
		}

		/// <summary>
		/// Clicking the strip that is already selected does nothing: no beep, no event and no
		/// repaint.
		/// </summary>
		private void imgGsm_Click(object sender, System.EventArgs e)
		{

			if (this.callbackState != CallbackState.GSM) 
			{
				Sound s = new Sound();
				s.Play( "sound/beepMulti.wav", s.SND_FILENAME );
				// The state is set before the event fires, so handlers that read State see the new
				// value.
				this.callbackState = CallbackState.GSM;
				// The event is raised only when a subscriber is attached.
				if (this.CallbackStateChanged != null)
					this.CallbackStateChanged(this, e);
				// Invalidate schedules the Paint handler, which swaps the strip images.
				this.Invalidate();
			}
		}

		private void imgPhone_Click(object sender, System.EventArgs e)
		{
			if (this.callbackState != CallbackState.Phone) 
			{
				Sound s = new Sound();
				s.Play( "sound/beepMulti.wav", s.SND_FILENAME );
				this.callbackState = CallbackState.Phone;
				if (this.CallbackStateChanged != null)
					this.CallbackStateChanged(this, e);
				this.Invalidate();
			}
		}

		private void imgPc_Click(object sender, System.EventArgs e)
		{
			if (this.callbackState != CallbackState.PC) 
			{
				Sound s = new Sound();
				s.Play( "sound/beepMulti.wav", s.SND_FILENAME );
				this.callbackState = CallbackState.PC;
				if (this.CallbackStateChanged != null)
					this.CallbackStateChanged(this, e);
				this.Invalidate();
			}
		}

		
		/// <summary>
		/// Handles presses that miss the three strips. The upper half moves the selection one step
		/// toward GSM and the lower half one step toward PC, stopping at each end.
		/// </summary>
		private void MultiButton_OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Sound s = new Sound();
			
			// With the designed height of 54 the split is at 27, so a press at Y = 20 moves up and
			// a press at Y = 40 moves down.
			if (e.Y < this.Height/2) 
			{
				if (callbackState != CallbackState.GSM) 
				{
					// Steps to the previous CallbackState value, and the check above makes GSM the
					// lower bound.
					callbackState--;
					s.Play( "sound/beepMulti.wav", s.SND_FILENAME );
					// Handlers receive the MouseEventArgs here, whereas strip clicks pass plain
					// EventArgs.
					if (this.CallbackStateChanged != null)
						this.CallbackStateChanged(this, e);
					this.Invalidate();
				}
			}
			else 
			{
				if (callbackState != CallbackState.PC) 
				{
					// Steps to the next CallbackState value, and the check above makes PC the
					// upper bound.
					callbackState++;	
					s.Play( "sound/beepMulti.wav", s.SND_FILENAME );
					if (this.CallbackStateChanged != null)
						this.CallbackStateChanged(this, e);
					this.Invalidate();
				}
			}
		}
		
	}
}
