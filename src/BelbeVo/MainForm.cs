/*
 * Runs the dialer window of a softphone: a borderless, skinned keypad with a display, a tray icon,
 * and a context menu shared by the form and the tray icon. Keys, keypad buttons and contact picks
 * write characters into the display. The call button then either starts a SIP call through the
 * Softphone held in sp, or asks a web service to set up a callback, depending on the multi
 * button's state and on the typed text. SIP actions lock sp and wrap every call into its SIP agent
 * between Lock and Unlock. Balance replies arrive in BalanceCallback, which converts credits into
 * the chosen currency for the display.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using SIP;
using RTP;
using BelbeVo.Settings;
using BelbeVo.com.welvotec.www;
using BelbeVo.Debug;

namespace BelbeVo
{
	/// <summary>
	/// The main form.
	/// </summary>
	internal class MainForm : System.Windows.Forms.Form {
		private ContextMenu contextMenu;
		private MenuItem miBlueSkin;
		private MenuItem miAquaSkin;
		private MenuItem miGoldSkin;
		private MenuItem miRedSkin;
		private MenuItem miSkin;

		/// <summary>
		/// The open contacts window, if any. A new one is created only when this is null or the old
		/// one is hidden.
		/// </summary>
		private frmContacts contacts;

		NotifyIcon trayIcon;
		private frmMissedCalls missedCallsFrm=null;
		
		/// <summary>
		/// Time one second after the cancel button was pressed. On release it decides between
		/// deleting one character and clearing the whole number area.
		/// </summary>
		private DateTime cStamp;

		private double exchangeRate = -1;

		/// <summary>
		/// Mouse position inside the form when the left button went down, used to drag the
		/// borderless window.
		/// </summary>
		private int startMouseX;
		private int startMouseY;
		private MenuItem miBlackSkin;
		private MenuItem menuItem1;
		private MenuItem miExit;
		private NineButton nineButton;
		private ZeroButton zeroButton;
		private StarButton starButton;
		private OneButton oneButton;
		private TwoButton twoButton;
		private ThreeButton threeButton;
		private EightButton eightButton;
		private FourButton fourButton;
		private FiveButton fiveButton;
		private SixButton sixButton;
		private SevenButton sevenButton;
		private RedButton redPhoneButton;
		private HashButton hashButton;
		private CancelButton cancelButton;
		private MulitButton mulitButton1;
		private Display display;
		private greenPhone callButton;
		private MenuItem miContacts;
		private MenuItem miBalance;
		private MenuItem miHide;
		private MenuItem miRestore;
		private MenuItem miHomePage;
		private MenuItem menuItem3;

		public MainForm() {
			InitializeComponent();
			InitializeTrayIcon();
			InitializeGraphics();
			// The order of these steps matters. InitializeTrayIcon uses the icon set by
			// InitializeComponent, and InitializeDisplay already starts a balance request before
			// the softphone exists.
			D = MyDebug.GetInstance();
			RegistrySetting reg = RegistrySetting.GetInstance();

			// A currency is needed before the first balance reply arrives, because BalanceCallback
			// formats the amount by this code.
			if(reg.Rate == string.Empty) reg.Rate = "USD";

			InitializeDisplay();
			
			sp = new Softphone();
			System.Threading.Thread.Sleep(300);
			// LoadCodecs, addSIPAuthentication and the StateChange subscription all use the
			// softphone, so they must come after this call.
			sp.initSoftPhone(this, !reg.DisableSIP);

			LoadCodecs();

			// SIP Authentication
			if(reg.UseSipAuth) addSIPAuthentication();

			// Event for showing state information on display
			sp.StateChange += new SIPStateChangeHandler(sp_StateChange);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if ( components != null ) 
					components.Dispose();
				// The tray icon is not in components, so it is disposed here on its own. This also
				// takes it out of the notification area.
				if ( trayIcon != null )
					trayIcon.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeDisplay() {
			display.Minimize += new EventHandler(miHide_Click);
			display.Help += new EventHandler(display_Help);
			display.Addressbook += new EventHandler(miContacts_Click);
			display.Account += new EventHandler(miHomePage_Click);
			display.SetBalance += new EventHandler(miBalance_Click);
			// Asks for the balance at once, so the display shows an amount soon after start-up.
			miBalance_Click(null, null);
		}

		private void InitializeComponent()
		{ 
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.miContacts = new System.Windows.Forms.MenuItem();
			this.miBalance = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miSkin = new System.Windows.Forms.MenuItem();
			this.miBlueSkin = new System.Windows.Forms.MenuItem();
			this.miAquaSkin = new System.Windows.Forms.MenuItem();
			this.miGoldSkin = new System.Windows.Forms.MenuItem();
			this.miRedSkin = new System.Windows.Forms.MenuItem();
			this.miBlackSkin = new System.Windows.Forms.MenuItem();
			this.miHomePage = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.miHide = new System.Windows.Forms.MenuItem();
			this.miRestore = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.callButton = new greenPhone();
			this.nineButton = new NineButton();
			this.zeroButton = new ZeroButton();
			this.starButton = new StarButton();
			this.oneButton = new OneButton();
			this.twoButton = new TwoButton();
			this.threeButton = new ThreeButton();
			this.eightButton = new EightButton();
			this.fourButton = new FourButton();
			this.fiveButton = new FiveButton();
			this.sixButton = new SixButton();
			this.sevenButton = new SevenButton();
			this.redPhoneButton = new RedButton();
			this.hashButton = new HashButton();
			this.cancelButton = new CancelButton();
			this.mulitButton1 = new MulitButton();
			this.display = new Display();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();

			// contextMenu
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.miContacts,
																						this.miBalance,
																						this.menuItem2,
																						this.miSkin,
																						this.miHomePage,
																						this.menuItem3,
																						this.miHide,
																						this.miRestore,
																						this.menuItem1,
																						this.menuItem4,
																						this.miExit});
			this.contextMenu.RightToLeft = RightToLeft.No;

			// miContacts
			this.miContacts.Index = 0;
			this.miContacts.Text = "Contacts and Settings";
			this.miContacts.Click += new System.EventHandler(this.miContacts_Click);

			// miBalance
			this.miBalance.Index = 1;
			this.miBalance.Text = "Update Balance";
			this.miBalance.Click += new System.EventHandler(this.miBalance_Click);

			// menuItem2
			this.menuItem2.Index = 2;
			this.menuItem2.Text = "View missed calls";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);

			// miSkin and sub-items
			this.miSkin.Index = 3;
			this.miSkin.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miBlueSkin,
																				   this.miAquaSkin,
																				   this.miGoldSkin,
																				   this.miRedSkin,
																				   this.miBlackSkin});
			this.miSkin.Text = "Choose Skin";
	
			// miBlueSkin
			this.miBlueSkin.Index = 0;
			this.miBlueSkin.Text = "Blue";
			this.miBlueSkin.Click += new System.EventHandler(this.miSkin_Click);

			// miAquaSkin
			this.miAquaSkin.Index = 1;
			this.miAquaSkin.Text = "Aqua";
			this.miAquaSkin.Click += new System.EventHandler(this.miSkin_Click);

			// miGoldSkin
			this.miGoldSkin.Index = 2;
			this.miGoldSkin.Text = "Gold";
			this.miGoldSkin.Click += new System.EventHandler(this.miSkin_Click);

			// miRedSkin
			this.miRedSkin.Index = 3;
			this.miRedSkin.Text = "Red";
			this.miRedSkin.Click += new System.EventHandler(this.miSkin_Click);

			// miBlackSkin
			this.miBlackSkin.Index = 4;
			this.miBlackSkin.Text = "Black";
			this.miBlackSkin.Click += new System.EventHandler(this.miSkin_Click);

			// miHomePage
			this.miHomePage.Index = 4;
			this.miHomePage.Text = "www.callnet.example";
			this.miHomePage.Click += new System.EventHandler(this.miHomePage_Click);

			// menuItem3
			this.menuItem3.Index = 5;
			this.menuItem3.Text = "-";

			// miHide
			this.miHide.Index = 6;
			this.miHide.Text = "Hide";
			this.miHide.Click += new System.EventHandler(this.miHide_Click);

			// miRestore
			this.miRestore.Index = 7;
			this.miRestore.Text = "Restore";
			this.miRestore.Click += new System.EventHandler(this.miRestore_Click);

			// menuItem1
			this.menuItem1.Index = 8;
			this.menuItem1.Text = "-";

			// menuItem4: About
			this.menuItem4.Index = 9;
			this.menuItem4.Text = "About";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);

			// miExit
			this.miExit.Index = 10;
			this.miExit.Text = "Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);

			/********************
			 *  callButton
			 ********************/
			this.callButton.ImeMode = ImeMode.NoControl;
			this.callButton.Location = new System.Drawing.Point(18, 268);
			this.callButton.Name = "callButton";
			this.callButton.Size = new System.Drawing.Size(36, 62);
			this.callButton.TabIndex = 0;
			this.toolTip1.SetToolTip(this.callButton, "Call");
			this.callButton.Click += new System.EventHandler(this.callButton_Click);
			/********************
			 *  nineButton
			 ********************/
			this.nineButton.ImeMode = ImeMode.NoControl;
			this.nineButton.Location = new System.Drawing.Point(94, 372);
			this.nineButton.Name = "nineButton";
			this.nineButton.Size = new System.Drawing.Size(36, 22);
			this.nineButton.TabIndex = 1;
			this.nineButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  zeroButton
			 ********************/
			this.zeroButton.ImeMode = ImeMode.NoControl;
			this.zeroButton.Location = new System.Drawing.Point(56, 400);
			this.zeroButton.Name = "zeroButton";
			this.zeroButton.Size = new System.Drawing.Size(38, 20);
			this.zeroButton.TabIndex = 2;
			this.zeroButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  starButton
			 ********************/
			this.starButton.ImeMode = ImeMode.NoControl;
			this.starButton.Location = new System.Drawing.Point(24, 394);
			this.starButton.Name = "starButton";
			this.starButton.Size = new System.Drawing.Size(32, 24);
			this.starButton.TabIndex = 3;
			this.starButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  oneButton
			 ********************/
			this.oneButton.ImeMode = ImeMode.NoControl;
			this.oneButton.Location = new System.Drawing.Point(18, 330);
			this.oneButton.Name = "oneButton";
			this.oneButton.Size = new System.Drawing.Size(36, 22);
			this.oneButton.TabIndex = 4;
			this.oneButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  twoButton
			 ********************/
			this.twoButton.ImeMode = ImeMode.NoControl;
			this.twoButton.Location = new System.Drawing.Point(54, 340);
			this.twoButton.Name = "twoButton";
			this.twoButton.Size = new System.Drawing.Size(38, 16);
			this.twoButton.TabIndex = 5;
			this.twoButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  threeButton
			 ********************/
			this.threeButton.ImeMode = ImeMode.NoControl;
			this.threeButton.Location = new System.Drawing.Point(94, 330);
			this.threeButton.Name = "threeButton";
			this.threeButton.Size = new System.Drawing.Size(32, 24);
			this.threeButton.TabIndex = 6;
			this.threeButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  eightButton
			 ********************/
			this.eightButton.ImeMode = ImeMode.NoControl;
			this.eightButton.Location = new System.Drawing.Point(54, 380);
			this.eightButton.Name = "eightButton";
			this.eightButton.Size = new System.Drawing.Size(38, 14);
			this.eightButton.TabIndex = 7;
			this.eightButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  fourButton
			 ********************/
			this.fourButton.ImeMode = ImeMode.NoControl;
			this.fourButton.Location = new System.Drawing.Point(18, 350);
			this.fourButton.Name = "fourButton";
			this.fourButton.Size = new System.Drawing.Size(34, 26);
			this.fourButton.TabIndex = 8;
			this.fourButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  fiveButton
			 ********************/
			this.fiveButton.ImeMode = ImeMode.NoControl;
			this.fiveButton.Location = new System.Drawing.Point(54, 360);
			this.fiveButton.Name = "fiveButton";
			this.fiveButton.Size = new System.Drawing.Size(36, 20);
			this.fiveButton.TabIndex = 9;
			this.fiveButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  sixButton
			 ********************/
			this.sixButton.ImeMode = ImeMode.NoControl;
			this.sixButton.Location = new System.Drawing.Point(94, 350);
			this.sixButton.Name = "sixButton";
			this.sixButton.Size = new System.Drawing.Size(38, 23);
			this.sixButton.TabIndex = 10;
			this.sixButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  sevenButton
			 ********************/
			this.sevenButton.ImeMode = ImeMode.NoControl;
			this.sevenButton.Location = new System.Drawing.Point(18, 372);
			this.sevenButton.Name = "sevenButton";
			this.sevenButton.Size = new System.Drawing.Size(32, 22);
			this.sevenButton.TabIndex = 11;
			this.sevenButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  redPhoneButton
			 ********************/
			this.redPhoneButton.ImeMode = ImeMode.NoControl;
			this.redPhoneButton.Location = new System.Drawing.Point(96, 268);
			this.redPhoneButton.Name = "redPhoneButton";
			this.redPhoneButton.Size = new System.Drawing.Size(32, 60);
			this.redPhoneButton.TabIndex = 12;
			this.toolTip1.SetToolTip(this.redPhoneButton, "Clear");
			this.redPhoneButton.Click += new System.EventHandler(this.redPhoneButton_Click);
			this.redPhoneButton.MouseDown+=new MouseEventHandler(redPhoneButton_MouseDown);
			this.redPhoneButton.MouseUp+=new MouseEventHandler(redPhoneButton_MouseUp);

			/********************
			 *  hashButton
			 ********************/
			this.hashButton.ImeMode = ImeMode.NoControl;
			this.hashButton.Location = new System.Drawing.Point(94, 394);
			this.hashButton.Name = "hashButton";
			this.hashButton.Size = new System.Drawing.Size(28, 18);
			this.hashButton.TabIndex = 13;
			this.hashButton.Click += new System.EventHandler(this.numberButton_Click);
			/********************
			 *  cancelButton
			 ********************/
			this.cancelButton.ImeMode = ImeMode.NoControl;
			this.cancelButton.Location = new System.Drawing.Point(54, 314);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(40, 18);
			this.cancelButton.TabIndex = 14;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			this.cancelButton.MouseDown+=new MouseEventHandler(cancelButton_MouseDown);
			this.cancelButton.MouseUp+=new MouseEventHandler(cancelButton_MouseUp);

			/********************
			 *  mulitButton1
			 ********************/
			this.mulitButton1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mulitButton1.BackgroundImage")));
			this.mulitButton1.Location = new System.Drawing.Point(46, 260);
			this.mulitButton1.Name = "mulitButton1";
			this.mulitButton1.Size = new System.Drawing.Size(56, 54);
			this.mulitButton1.TabIndex = 15;
			this.mulitButton1.CallbackStateChanged+=new System.EventHandler(this.mulitButton1_CallbackStateChanged);
			/********************
			 *  display
			 ********************/
			this.display.BackColor = System.Drawing.Color.White;
			this.display.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.display.Location = new System.Drawing.Point(26, 70);
			this.display.Name = "display";
			this.display.Size = new System.Drawing.Size(93, 93);
			this.display.TabIndex = 16;
			/********************
			 *  MainForm
			 ********************/
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(146, 476);
			this.ContextMenu = this.contextMenu;
			this.Controls.Add(this.display);
			this.Controls.Add(this.mulitButton1);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.hashButton);
			this.Controls.Add(this.redPhoneButton);
			this.Controls.Add(this.sevenButton);
			this.Controls.Add(this.sixButton);
			this.Controls.Add(this.fiveButton);
			this.Controls.Add(this.fourButton);
			this.Controls.Add(this.eightButton);
			this.Controls.Add(this.threeButton);
			this.Controls.Add(this.twoButton);
			this.Controls.Add(this.oneButton);
			this.Controls.Add(this.starButton);
			this.Controls.Add(this.zeroButton);
			this.Controls.Add(this.nineButton);
			this.Controls.Add(this.callButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "MainForm";
			this.ShowInTaskbar = false;
			this.Text = "BelbeVo";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MainForm_KeyPress);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseMove);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Sets up the tray icon.
		/// </summary>
		private void InitializeTrayIcon() {
			// The tray icon gets the same context menu as the form, so every menu action works
			// from either place.
			trayIcon = new NotifyIcon();

			trayIcon.Text = "BelbeVo";
			trayIcon.Visible = true;
			trayIcon.Icon = this.Icon;

			trayIcon.ContextMenu = contextMenu;
			trayIcon.DoubleClick += new EventHandler(trayIcon_DoubleClick);
			trayIcon.Click += new EventHandler(trayIcon_Click);

			// At construction the form is not yet visible, so Hide starts disabled and Restore
			// enabled. The two menu handlers keep this pair opposite from then on.
			miHide.Enabled = !this.Visible;
			miRestore.Enabled = this.Visible;
		}

		/// <summary>
		/// Sets up bounding form region, used to create the 'cut-out' skin layout.
		/// </summary>
		private void InitializeGraphics() {
			// The form has no border, so this region cuts the window to the phone's outline. Any
			// pixel outside the polygon is neither drawn nor clickable.
			System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
			// These outline points are joined in order as a polygon, which closes the
			// last point back to the first.
			Point[] p = {new Point(56,0), new Point(46,2), new Point(39,5), new Point(32,9), new Point(28,13), new Point(22,19), new Point(19,22), new Point(16,27), 
						new Point(13,33), new Point(10,41), new Point(8,53), new Point(6,64), new Point(4,75), new Point(2,88), new Point(1,107), new Point(1,122), new Point(1,184), new Point(2, 196), 
						new Point(4,204), new Point(9, 210), new Point(16, 214), new Point(24, 215), new Point(29, 217), new Point(24, 219), new Point(19, 223), new Point(12, 231), new Point(9, 237), 
						new Point(7, 243), new Point(4, 253), new Point(3, 262), new Point(2, 272), new Point(1, 289), new Point(1, 305), new Point(1, 359), new Point(2, 373), new Point(3, 388), 
						new Point(5, 401), new Point(7, 414), new Point(10, 427), new Point(14, 437), new Point(18, 444), new Point(24, 452), new Point(31, 458), new Point(38, 463), new Point(47, 467),
						new Point(53,468), new Point(94,468), new Point(101,466), new Point(110,461), new Point(121,452), new Point(127,444), new Point(132,435), new Point(135,426), new Point(138,412), 
						new Point(140,400), new Point(142,382), new Point(144,365), new Point(145,346), new Point(145,284), new Point(144,270), new Point(143,261), new Point(142,254), new Point(141,248),
						new Point(142,242), new Point(143,231), new Point(142,204), new Point(143,194), new Point(145,180), new Point(145,139), new Point(144,121), new Point(143,101), new Point(142,87),
						new Point(140,70), new Point(137,55), new Point(134,42), new Point(129,31), new Point(124,22), new Point(115,13), new Point(107,7), new Point(100,4),new Point(94,2), new Point(84,0)};
			gp.AddPolygon(p);
			// The points are in client coordinates and stay within the 146 x 476 client size set
			// in InitializeComponent.
			this.Region = new Region(gp);
																					
		}

		/// <summary>
		/// Builds a window shape from a mask image by adding a 1 x 1 rectangle for every pixel that
		/// is not pure white. The loop does width times height GetPixel calls.
		/// </summary>
		private System.Drawing.Drawing2D.GraphicsPath calculateBgPath(string bg) {
			FileStream imgStream;
			Bitmap maskBm;
		
			imgStream = File.OpenRead("softMaskRedNoTrans.png");
			maskBm = (Bitmap) Bitmap.FromStream(imgStream);

			Color transparentColor = Color.FromArgb(255, 255, 255);

			GraphicsUnit pu = GraphicsUnit.Pixel;
			RectangleF bounds = maskBm.GetBounds( ref pu );
		
			int width = Convert.ToInt32(bounds.Width);
			int height = Convert.ToInt32(bounds.Height);

			System.Drawing.Drawing2D.GraphicsPath formShape = new System.Drawing.Drawing2D.GraphicsPath();
			for(int y= 0; y < height; ++y) {
				for(int x = 0; x < width; ++x) {
					if ( maskBm.GetPixel(x, y).ToArgb() != transparentColor.ToArgb()) {
						formShape.AddRectangle(new Rectangle(x, y, 1, 1));
					}
				}
			}
			return formShape;
		}
		
		#region Skin routines
		/// <summary>
		/// Sets the form background to the skin.
		/// </summary>
		/// <param name="skinName">The skin name e.g. Blue.</param>
		private void setSkin(string skinName) {
			// The Bitmap(Type, string) constructor looks up an embedded resource under the
			// namespace of this type. For example, "Blue" loads the resource pics.bg.Blue.png in
			// the BelbeVo namespace.
			string skinImage = "pics.bg."+skinName+".png";
			this.BackgroundImage = new System.Drawing.Bitmap(this.GetType(), skinImage);
		}

		/// <summary>
		/// Sets the context menu to indicate the current skin.
		/// </summary>
		private void setSelectedSkin(MenuItem item) {
			// Applies the skin, unchecks every skin item, saves the name, then checks only the
			// chosen item. The menu text doubles as the resource name and as the stored value.
			setSkin(item.Text);

			// Set menu state, only one should be checked.
			IEnumerator ie = miSkin.MenuItems.GetEnumerator();
			while(ie.MoveNext()) {
				((MenuItem)ie.Current).Checked = false;
			}

			// Save setting in registry
			RegistrySetting reg = RegistrySetting.GetInstance();
			reg.Skin = item.Text;
			item.Checked = true;
		}
		#endregion
		
		private void miSkin_Click(object sender, EventArgs e) {
			D.Write("miSkin_Click()");
			// Skin menu items and the contacts form's SkinChanged event both arrive here. A string
			// sender only repaints the skin, without changing the menu checks or the saved
			// setting.
			if( sender is MenuItem ) {
				setSelectedSkin(((MenuItem)sender));
			} else if( sender is String ) {
				setSkin((string)sender);
			}
		}

		/// <summary>
		/// Grabs a window ability to move the window around.
		/// </summary>
		private void MainForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(e.Button == System.Windows.Forms.MouseButtons.Left) {
				startMouseX = e.X;
				startMouseY = e.Y;
			}
		}

		private void MainForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(e.Button == System.Windows.Forms.MouseButtons.Left) {
				// Moving the form by the mouse's offset from where it was pressed keeps the grab
				// point under the cursor. e.X stays relative to the form, which has already moved.
				this.Location = new System.Drawing.Point(this.Location.X + e.X - startMouseX, this.Location.Y + e.Y - startMouseY);
			}
		}

		private void miExit_Click(object sender, EventArgs e) {
			// The softphone is cleaned up before the form closes, unlike the Escape key in
			// MainForm_KeyPress.
			this.sp.Cleanup(sender, e);
			this.Close();
		}

		private void numberButton_Click(object sender, EventArgs e) {
			// Button here is the keypad's own type with a Number property. Every digit key, star
			// and hash share this handler.
			display.Input = ((Button) sender).Number;
			// During a call the key is also sent as telephone-event and its tone played.
			if(sp.Call != null && sp.Call.connected) sp.PlayDTMF(((Button) sender).Number);

			Sound s = new Sound();
			// Star reuses the hash sound. For example, "5" plays sound/beep5.wav, while both "*"
			// and "#" play sound/beep#.wav.
			s.Play( "sound/beep" + (((Button) sender).Number.ToString().Equals("*") ? "#" : ((Button) sender).Number.ToString()) + ".wav", s.SND_FILENAME );
		}

		private void cancelButton_Click(object sender, EventArgs e) {
		}

		private void callButton_Click(object sender, EventArgs e) {
			// Locking sp keeps this decision consistent with hang-up, codec reload and SIP enable
			// or disable, which lock the same object.
			lock(sp) {
				if(sp.Call == null) {

					// A direct SIP call needs PC mode and text containing a dot or an at sign.
					// Anything else, such as a plain number, goes to the web-service callback
					// branch.
					if( mulitButton1.State == CallbackState.PC && (display.Output.IndexOf(".") != -1 || display.Output.IndexOf("@") != -1)) {
						string message = "";
						string sipto = display.Output.ToLower();
						sipto = sipto.Replace("\n","");

						if( sipto.IndexOf("sip:") == -1 ) {
							sipto = "sip:" + sipto;
						}
						
						if( !RegistrySetting.GetInstance().DisableSIP ) {
							message = "Calling:\t" + sipto;
							try {
								sp.SipUA.Lock();
								sp.Call = sp.SipUA.StartCall(sipto);
								sp.SipUA.Unlock();
							} catch(TransportException te) {
								// The agent is unlocked on the error path too, since StartCall
								// threw before the Unlock that follows it.
								sp.SipUA.Unlock();
								message = "Error calling " + sipto + ": " + te.Message;
								sp.Call = null;
							}
						} else {
							message = "SIP not enabled in settings.";
						}
						
						// The number area shows the message: "Calling", or the error when the call
						// could not be started.
						display.ClearNumberArea();
						foreach(char c in message.ToCharArray()) {
							display.Input =c;
						}
				
					} else {
						Sound s = new Sound();
						s.Play("sound/beepMulti.wav", s.SND_FILENAME);

						WebServiceHandler ws = WebServiceHandler.GetInstance();
						string returnMessage = string.Empty;
			
						string callbackMode = string.Empty;
						// Each callback state maps to the one-letter mode sent to the web service:
						// Phone to H, PC to I, GSM to M.
						switch( mulitButton1.State ) {
							case CallbackState.Phone: callbackMode = "H"; break;
							case CallbackState.PC: callbackMode = "I"; break;
							case CallbackState.GSM: callbackMode = "M"; break;
						}
						string number = display.Output;
						// An empty number stops here, after the beep has played but before any web
						// request.
						if(number == string.Empty) return;

						ws.InitializeCall(display.Output, callbackMode, ref returnMessage);
						
						display.ClearNumberArea();
						// An empty reply from the web service is shown as "Calling: " plus the
						// number. Any other reply text is shown as it is.
						if(returnMessage == string.Empty) {
							returnMessage = number;
							returnMessage = returnMessage.Insert(0, "Calling: ");
						}

						foreach(char c in returnMessage.ToCharArray()) {
							display.Input = c;
						}
					}
				} else {
					// With a call already tracked, the green button only answers one that is not
					// yet connected. It does nothing during a connected call.
					if(!sp.Call.connected) {
						sp.SipUA.Lock();
						sp.SipUA.AcceptCall(sp.Call);
						sp.SipUA.Unlock();
					}
				}
			}			
		}

		#region TrayIcon event methods.
		private void miContacts_Click(object sender, EventArgs e) {
			// A hidden contacts window is replaced by a new one, so its events are wired again on
			// the new instance.
			if(contacts == null || contacts.Visible == false) {
				contacts = new frmContacts();

				contacts.SelectedNumber += new ContactFormHandler(contacts_SelectedNumber);
				contacts.ExchangeRateChanged += new EventHandler(miBalance_Click);
				contacts.SkinChanged += new EventHandler(miSkin_Click);
				contacts.SIP_DisableEnable += new EventHandler(contacts_SIP_DisableEnable);
				contacts.UpdateSIPClick += new EventHandler(contacts_UpdateSIPClick);
				contacts.UpdateSIPAuthClick += new EventHandler(contacts_UpdateSIPAuthClick);
				
				System.Drawing.Rectangle s = Screen.PrimaryScreen.WorkingArea;
				System.Drawing.Point point;
				int y = this.Location.Y + 80;

				// Place at the right of this window?
				if( ( (this.Location.X + this.Width) + contacts.Width) > s.Width ) {
					// Cannot place to the right, place to the left...
					point = new Point(this.Location.X - contacts.Width, y);
				} else {
					point = new Point(this.Location.X + this.Width, y);
				}

				contacts.Location = point;
				contacts.StartPosition = FormStartPosition.Manual;
				contacts.Show();
			}
		}

		private void contacts_SelectedNumber(object sender, ContactFormEventArg arg) {
			// The chosen number replaces whatever was typed.
			string number = arg.Number;
			display.ClearNumberArea();
			
			foreach(char c in number.ToCharArray()) {
				display.Input = c;
			}
		}

		/// <summary>
		/// Completion callback of the asynchronous credit request started in miBalance_Click. The
		/// service proxy comes back as the async state.
		/// </summary>
		private void BalanceCallback(IAsyncResult ar) {
			
			try {
				RegistrySetting reg = RegistrySetting.GetInstance();
				
				com.welvotec.www.ServiceService ws = (com.welvotec.www.ServiceService) ar.AsyncState;
				WebServiceHandler wsHandler = WebServiceHandler.GetInstance();

				// Get echange rate indicated by webservice method/database, there is no point in loading
				// the database for nothing...
				// Each reply keeps its rate to itself: replies come on worker threads, and two
				// requests (start, saldo click, currency change) can be answered at once.
				double exchangeRate = wsHandler.GetExchangeRate(reg.Pin, reg.Password, reg.Rate);

				// A negative rate means no rate was found. The display shows "?" and the reply is
				// not read.
				if(exchangeRate < 0) {
					display.Saldo = "?";
					return;
				}
				
				int credits = ws.EndgetCredits(ar);
				bool bRefill = false;
				if( credits < 1 ) {
					bRefill = true;
				}

				// Credits are divided by 100 and then multiplied by the rate. For example, 1234
				// credits at a rate of 0.5 give 12.34 times 0.5, which is 6.17, shown as "$ 6.17"
				// for USD.
				decimal saldo = (decimal)((credits / 100.0) * exchangeRate);

				string s = string.Empty;
				// Aborted balance update.
				if(saldo < 0) {
					s = "? " + reg.Rate;
				} else {
					// A currency code other than these four leaves s empty, and the balance area
					// is set to an empty string.
					switch(reg.Rate) {
						case "USD":	s = "$ " + Decimal.Round(saldo, 2);
							break;
						case "GBP":	s = "£ " + Decimal.Round(saldo, 2);
							break;
						case "SEK":	s = Decimal.Round(saldo, 2) + " kr";
							break;
						case "EUR":	s = "€ " + Decimal.Round(saldo, 2);
							break;
					}
					display.Saldo = s;
				}
				
			
				if(bRefill) {
					display.ClearNumberArea();
					// The spaces pad the text to the display's line width.
					string refill = "Please refill   telecom creditsat your account";
					foreach( char c in refill.ToCharArray()) {
						display.Input = c;
					}
				}
			} catch(System.Net.WebException) {
				string networkerr = "No Network."; 
				display.ClearNumberArea();
				foreach(char c in networkerr.ToCharArray()) {
					display.Input = c;
				}
			} catch(Exception) {
				string err = "Internal error.";
				display.ClearNumberArea();
				foreach(char c in err.ToCharArray()) {
					display.Input = c;
				}
			}

		}

		private void miBalance_Click(object sender, EventArgs e) {
			try {
				RegistrySetting reg = RegistrySetting.GetInstance();
				WebServiceHandler wsHandler = WebServiceHandler.GetInstance();

				AsyncCallback callback = new AsyncCallback(BalanceCallback);
				// Only starts the request. The result is handled later by BalanceCallback.
				wsHandler.AsyncGetBalance(reg.Pin, reg.Password, string.Empty, callback);
			} catch(Exception) {
				// Reached only when starting the request throws, not when the reply fails.
				display.Saldo = "No access";
			}
		}

		private void miHide_Click(object sender, EventArgs e) {
			this.Hide();
			// The default item is shown in bold in the menu and points at the action that makes
			// sense next.
			miRestore.DefaultItem = true;
			miHide.Enabled = false;
			miRestore.Enabled = true;
		}

		private void miRestore_Click(object sender, EventArgs e) {
			this.Show();
			miHide.DefaultItem = true;
			miRestore.Enabled = false;
			miHide.Enabled = true;
		}

		private void trayIcon_DoubleClick(object sender, EventArgs e) {
			// A double click on the tray icon toggles the window through the same handlers as the
			// menu, so the Hide and Restore states stay in step.
			if(this.Visible == false)
				miRestore_Click(null, null);
			else
				miHide_Click(null, null);
		}

		private void trayIcon_Click(object sender, EventArgs e) {
			Activate();
		}
		#endregion

		private void miHomePage_Click(object sender, EventArgs e) {
			RegistrySetting reg = RegistrySetting.GetInstance();
			// The values are URL-encoded, so a password with '&', '#', '+' or '%' reaches the
			// account page as it is.
			string url = "https://www.callnet.example?u=" + Uri.EscapeDataString(reg.Email) + "&p=" + Uri.EscapeDataString(reg.Password);
			try {
				System.Diagnostics.Process.Start(url);
			} catch(System.ComponentModel.Win32Exception w) {
				// Only a Win32Exception with this error code shows the message. Any other
				// Win32Exception is caught and ignored.
				if( w.ErrorCode == -2147467259 )
					System.Windows.Forms.MessageBox.Show("Could not launch browser, enter " + url + " manually.");
			} catch(Exception) {
				System.Windows.Forms.MessageBox.Show("Could not launch browser, enter " + url + " manually.");
			}
		}

		private void MainForm_KeyPress(object sender, KeyPressEventArgs e) {
			char ch = e.KeyChar;

			// Backspace deletes one character, Enter calls, and Escape exits the application
			// without the SIP cleanup that the Exit menu runs; the process ends, as the SIP
			// scheduler, ring and call audio threads are background threads.
			if( Char.IsControl(ch) ) {
				// KeyPreview is on, so the form sees keys before the child buttons do. These cases
				// are backspace, Enter and Escape.
				switch((int) ch) {
					case 8: display.BackStep(); break;
					case 13: callButton_Click(this, e); break;
					case 27: Application.Exit(); break;
				}
			} else {

				if( Char.IsLetterOrDigit(ch) ) {
					display.Input = ch;
				} else if( ch.Equals('@') || ch.Equals('/') || ch.Equals(':') || ch.Equals('.') || ch.Equals(' ') ) {
					display.Input = ch;
				}
			}

			// Marking every key as handled keeps child controls from also acting on it.
			e.Handled = true;
		}

		private void redPhoneButton_Click(object sender, System.EventArgs e) {
			display.ClearNumberArea();
			
			Sound s = new Sound();
			s.Play("sound/beepMulti.wav", s.SND_FILENAME);
			// The busy tone after a 486 plays on once that call is cleared, so it is stopped
			// here whether or not a call is tracked.
			sp.BusyRing.StopRing();


			lock(sp) {
				// Active call?
				if( sp.Call != null && sp.Call.connected ) {
					D.Write("GUI RED BUTTON: Hangup current connected sip call.");
					sp.SipUA.Lock();
					sp.SipUA.HangUp(sp.Call);
					sp.SipUA.Unlock();

					sp.Capture.Stop();
					sp.Playback.Stop();

					// Clearing Call returns the green button to starting new calls.
					sp.Call = null;
					string disp = "SIP call hangup.";
					foreach(char c in disp.ToCharArray()) {
						display.Input = c;
					}

				} else if( sp.Call != null && !sp.Call.connected ) {
					D.Write("GUI RED BUTTON: Reject current unconnected sip call.");
					sp.SipUA.Lock();
					if( sp.Call.inbound ) {
						sp.SipUA.RejectCall(sp.Call);
						sp.InbRing.StopRing();
					} else if( !sp.Call.inbound ) {
						sp.SipUA.HangUp(sp.Call);
						sp.OutbRing.StopRing();
					}
					sp.SipUA.Unlock();

					sp.Call = null;
					string disp = "SIP call rejected.";
					foreach(char c in disp.ToCharArray()) {
						display.Input = c;
					}
				}
			}
		}

		private void MainForm_Load(object sender, System.EventArgs e) {
			RegistrySetting reg = RegistrySetting.GetInstance();
			// Runs when the form first loads, after the constructor, so the saved skin replaces
			// the background set in the designer.
			string skin = reg.Skin;
			// A stored skin is applied and its menu item checked; only a first run, with no
			// stored skin, selects Blue and saves it.
			if(skin != string.Empty) {
				setSkin(skin);
				foreach(MenuItem item in miSkin.MenuItems) {
					// The saved name must match a menu text exactly for its item to be checked.
					item.Checked = item.Text.Equals(skin);
				}
			} else {
				setSelectedSkin(miBlueSkin);
			}
		}

		private void redPhoneButton_MouseDown(object sender, MouseEventArgs e) {
		}

		private void redPhoneButton_MouseUp(object sender, MouseEventArgs e) {
		}

		private void cancelButton_MouseDown(object sender, MouseEventArgs e) {
			// Holding the button past this time, one second from now, turns release into a full
			// clear.
			cStamp = DateTime.Now.AddSeconds(1.0);
		}

		private void cancelButton_MouseUp(object sender, MouseEventArgs e) {
			// For example, a press at 10:00:00.2 sets the limit to 10:00:01.2. Releasing at
			// 10:00:01.5 clears the number area, while releasing at 10:00:00.8 deletes one
			// character.
			if (cStamp < DateTime.Now) {
				display.ClearNumberArea();
			} else {
				display.BackStep();
			}
		}

		private void display_Help(object sender, EventArgs e) {
			string url = "http://www.callnet.example";

			try {
				System.Diagnostics.Process.Start(url);
			} catch(System.ComponentModel.Win32Exception w) {
				if( w.ErrorCode == -2147467259 )
					System.Windows.Forms.MessageBox.Show("Could not launch browser, enter " + url + " manually.");
			} catch(Exception) {
				System.Windows.Forms.MessageBox.Show("Could not launch browser, enter " + url + " manually.");
			}
		}

		private void mulitButton1_CallbackStateChanged(object sender, System.EventArgs e) {
			// The display label follows each change of the multi button. callButton_Click reads
			// the same State to choose the call path.
			MulitButton mulit = (MulitButton) sender;
			switch(mulit.State) {
				case (CallbackState.GSM):
					display.setLblCallState("GSM");
					break;
				case (CallbackState.PC):
					display.setLblCallState("PC Phone");
					break;
				case (CallbackState.Phone):
					display.setLblCallState("Phone");
					break;
			}
		}

		private void sp_StateChange(object sender, SIPStateChangeEventArg arg) {
			D.Write("SIP STATECHANGE: " + arg.Message);
			// Each SIP state message replaces the number area, so the latest one is the only one
			// shown.
			display.ClearNumberArea();
			foreach(char c in arg.Message.ToCharArray()) {
				display.Input = c;
			}
		}

		#region menu-item event methods
		private void menuItem2_Click(object sender, EventArgs e) {
			if(missedCallsFrm == null || missedCallsFrm.Visible == false) {
				// The form receives the softphone's missed-call list when it is opened. It is
				// placed the same way as the contacts window.
				missedCallsFrm = new frmMissedCalls(sp.MissedCallList);
				
				System.Drawing.Rectangle s = Screen.PrimaryScreen.WorkingArea;
				System.Drawing.Point point;
				int y = this.Location.Y + 80;

				// Place at the right of this window?
				if( ( (this.Location.X + this.Width) + missedCallsFrm.Width) > s.Width ) {
					// Cannot place to the right, place to the left...
					point = new Point(this.Location.X - missedCallsFrm.Width, y);
				} else {
					point = new Point(this.Location.X + this.Width, y);
				}

				missedCallsFrm.Location = point;
				missedCallsFrm.StartPosition = FormStartPosition.Manual;
				missedCallsFrm.Show();
			}
		}

		private void menuItem4_Click(object sender, EventArgs e) {

			string title = "Callnet information";
			string message = "Dialer for Callnet version 1.0\n\nCopyright(c) 2004-2005 Example Software AB. All rights reserved.";

			MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
			

		}
		#endregion

		#region SIP callbacks from the contacts 'settings'
		private void contacts_SIP_DisableEnable(object sender, EventArgs e) {
			// The sender is the settings check box, and checked means SIP should be off.
			bool disable = ((CheckBox) sender).Checked;
			D.Write("SIP SHOULD BE " + (disable ? "DISABLED" : "ENABLED"));
			
			lock(sp) {
				if( disable ) {
					// Any tracked call is ended first, through the red button's logic. The lock on
					// sp is taken again on the same thread, which Monitor allows.
					redPhoneButton_Click(null, null);
					sp.SipUA.Lock();
					sp.Cleanup(sender, null);
					sp.SipUA.Unlock();
				} else {
					sp.SipUA.Lock();
					sp.SipUA.Start();
					sp.SipUA.Unlock();
					D.Write("Softphone started.");
				}
			}
		}

		private void contacts_UpdateSIPClick(object sender, EventArgs e) {
			// Reloads the codec order from settings and registers again when SIP authentication is
			// on.
			LoadCodecs();
			if(RegistrySetting.GetInstance().UseSipAuth) addSIPAuthentication();
		}

		private void LoadCodecs() {
			RegistrySetting reg = RegistrySetting.GetInstance();
			string codecStr = reg.Codecs; 
		
			lock(sp) {
				sp.SipUA.Lock();
				// All four codecs are removed first, so a reload replaces the list instead of
				// adding to it.
				sp.SipUA.config.RemoveCodec(AVP.GSM);
				sp.SipUA.config.RemoveCodec(AVP.iLBC);
				sp.SipUA.config.RemoveCodec(AVP.PCMA);
				sp.SipUA.config.RemoveCodec(AVP.PCMU);

				if(codecStr != null) {
					int p=0;
					// Settings hold codec names joined by '&'. A leading '!' disables one, but it
					// still uses up its position. For example, "A&!B&C" gives A priority 1, skips
					// B, and gives C priority 3.
					string[] cs = codecStr.Split('&');
					foreach(string s in cs) {
						if(s != null && !s.StartsWith("!")) {
							foreach(RegistrySetting.CodecType c in RegistrySetting.GetInstance().supportedCodecs) {
								// Names not found in supportedCodecs are skipped without any
								// error.
								if(c.name.Equals(s)) {
									sp.SipUA.config.AddCodec(c.type, p + 1);
								}
							}
						}
						p++;
					}
				} else {
					// GSM will be last.
					sp.SipUA.config.AddCodec(AVP.iLBC, 1);
					sp.SipUA.config.AddCodec(AVP.GSM, 2);
					sp.SipUA.config.AddCodec(AVP.PCMA, 3);
					sp.SipUA.config.AddCodec(AVP.PCMU, 4);
					
				}
				sp.SipUA.Unlock();
			}
		}
		#endregion

		private void addSIPAuthentication() {
			RegistrySetting reg = RegistrySetting.GetInstance();
			// Registers only when the stored address contains an at sign. The stored value has no
			// scheme, so "sip:" is added here.
			if( reg.SipAddress.Length > 0 && reg.SipAddress.IndexOf("@") != -1 ) {
				sp.SipUA.Lock();
				sp.SipUA.Register("sip:" + reg.SipAddress);
				sp.SipUA.Unlock();
			}
		}

		private void contacts_UpdateSIPAuthClick(object sender, EventArgs e) {
			addSIPAuthentication();
		}
		private MyDebug D;
		private MenuItem menuItem2;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;
		private MenuItem menuItem4;
		/// <summary>
		/// The softphone created in the constructor. It is locked for every SIP action and holds
		/// the current call, the rings and the audio streams.
		/// </summary>
		private Softphone sp;
	}
}
