/*
 * Runs a three-tab settings window: a contact list kept in an XML file under the per-user
 * application-data folder, account and behaviour options, and SIP options. The ListView is the
 * working copy of the contacts. The constructor fills it from disk, the New, Edit, Delete and
 * Outlook-import actions change it, and it reaches the file only through SaveContactsXML, on Save
 * or after an import. Option controls write straight into RegistrySetting. The window raises
 * events so its owner can react: SelectedNumber when a number is picked from the context menu, and
 * others for currency, skin and SIP changes. Edits pass the row being changed through updateIndex,
 * from edit_Click to frm3_updateContact.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using OutlookApp = Outlook.Application;

namespace BelbeVo.Settings
{
	/// <summary>
	/// Summary description for frmContacts.
	/// </summary>
	internal class frmContacts : System.Windows.Forms.Form
	{
		#region Class' Variables
		/// <summary>
		/// This name is appended straight after appDirectory, so the leading "./" resolves inside
		/// that folder, not the working directory.
		/// </summary>
		private string contactFileName = "./Welvoteccontacts.xml";
		/// <summary>
		/// Ends with a directory separator, so a file name can be joined to it by plain string
		/// concatenation.
		/// </summary>
		private string appDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welvotec") + Path.DirectorySeparatorChar;
		#endregion
		#region Class' Components

	
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage ContactTab;
		private System.Windows.Forms.TabPage SettingsTab;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Button save;
		private System.Windows.Forms.Button import;
		private System.Windows.Forms.Button delete;
		private System.Windows.Forms.Button edit;
		private System.Windows.Forms.Button add;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Label pinLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox pinTextbox;
		private System.Windows.Forms.TextBox passwordTextbox;
		private System.Windows.Forms.GroupBox accountGroupbox;
		private System.Windows.Forms.Label accountInfoLabel;
		private System.Windows.Forms.Label settingsLabel;
		private System.Windows.Forms.Button settingsClose;
		private System.Windows.Forms.Button settingsSaveButton;
		private System.Windows.Forms.Label yourEmailLabel;
		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.ContextMenu ctxCallContact;
		private System.Windows.Forms.MenuItem headerMenuItem;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.MenuItem deleteMenuItem;
		private System.Windows.Forms.MenuItem editMenuItem;
		private System.Windows.Forms.MenuItem landlineMenuItem;
		private System.Windows.Forms.MenuItem mobileMenuItem;
		private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.ToolTip contactToolTip;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cmbCurrency;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkSound;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.MenuItem sipMenuItem;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cmbSkin;
        private System.Windows.Forms.TabPage SIPTab;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckedListBox CodecListBox;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.CheckBox SIPDisabledCheckBox;
        private System.Windows.Forms.CheckBox SIPRegCheckBox;
        private System.Windows.Forms.VScrollBar CodecVScrollBar;
        private System.Windows.Forms.TextBox SIPRegTextBox;
        private System.Windows.Forms.Label DisplayNameLabel;
        private System.Windows.Forms.Label SIPLabel;
        private System.Windows.Forms.TextBox DisplayNameTextBox;
        private System.Windows.Forms.TextBox SIPTextBox;
        private System.Windows.Forms.Button saveSIPButton;
        private System.ComponentModel.IContainer components;
		/// <summary>
		/// Row index that edit_Click records before opening the update dialog; frm3_updateContact
		/// replaces the row at this index. It is -1 until the first edit.
		/// </summary>
		private int updateIndex=-1;		
		#endregion
		/// <summary>
		/// Settings store that the constructor reads and that the save and checkbox handlers write.
		/// </summary>
		private RegistrySetting settings=RegistrySetting.GetInstance();
		private WebServiceHandler welvotecWS = WebServiceHandler.GetInstance();
		

		/// <summary>
		/// Raised with the landline, mobile or softphone text of the focused contact, depending on
		/// which call menu item was clicked.
		/// </summary>
		public event ContactFormHandler SelectedNumber;
		/// <summary>
		/// Raised after the chosen currency code has been stored in Rate.
		/// </summary>
		public event EventHandler ExchangeRateChanged;
        /// <summary>
        /// The sender passed to handlers is the combo box text, for example "Red", not this form.
        /// </summary>
        public event EventHandler SkinChanged;
        /// <summary>
        /// Raised after DisableSIP has been stored; the sender is the disable checkbox.
        /// </summary>
        public event EventHandler SIP_DisableEnable;
        /// <summary>
        /// Raised after all SIP fields and the codec string have been written to settings.
        /// </summary>
        public event EventHandler UpdateSIPClick;
        /// <summary>
        /// Raised when SIP registration is ticked, after SipAddress has been overwritten with the
        /// SIP address.
        /// </summary>
        public event EventHandler UpdateSIPAuthClick;		

        /// <summary>
        /// Copies settings into the controls, then loads the contacts file. A missing file surfaces
        /// as FileNotFoundException when the reader first reads. It passes out of LoadContactsXML,
        /// which catches only XmlException, and is caught here.
        /// </summary>
        public frmContacts()
		{
			//
			// Required for Windows Form Designer support
			//

			InitializeComponent();
			
			// chkSound_CheckedChanged is already attached, so a stored true raises it and writes
			// the same value back to KeyPressBeep.
			this.chkSound.Checked = BelbeVo.Settings.RegistrySetting.GetInstance().KeyPressBeep;
			this.pinTextbox.Text = settings.Pin;
			this.passwordTextbox.Text = settings.Password;

			// This must come after the password text is set above. Setting Text raises
			// TextChanged, which enables the Save button, so disabling it any earlier would be
			// undone.
			this.settingsSaveButton.Enabled=false;
			this.emailLabel.Text=settings.Email;

            this.SIPDisabledCheckBox.Checked = settings.DisableSIP;
            // Setting Checked to true on the line above already ran
            // SIPDisabledCheckBox_CheckedChanged. This line also covers the false case, where no
            // event fires.
            this.groupBox2.Enabled = this.groupBox3.Enabled = this.SIPRegCheckBox.Enabled = this.saveSIPButton.Enabled = !this.SIPDisabledCheckBox.Checked;
            this.DisplayNameTextBox.Enabled = !this.SIPDisabledCheckBox.Checked;
            this.DisplayNameTextBox.Text = settings.SipName;
			this.SIPTextBox.Text = settings.SipAddress;
			this.SIPRegTextBox.Text = settings.SipAuth;
            // The registration box is never editable. It only mirrors the SIP address while
            // registration is ticked.
            this.SIPRegTextBox.Enabled = false;
            this.SIPRegCheckBox.Checked = settings.UseSipAuth;
            // With registration on, the shown value is the SIP address, not the stored SipAuth.
            if (this.SIPRegCheckBox.Checked)
                this.SIPRegTextBox.Text = this.SIPTextBox.Text;

            // The codec string is read before the SIPRegCheckBox handler is attached. Setting
            // Checked above therefore does not raise UpdateSIPAuthClick or overwrite
            // settings.SipAddress while the form is being built.
            this.fillCodecListBox(settings.Codecs);
            this.SIPRegCheckBox.CheckedChanged+=new EventHandler(this.SIPRegCheckBox_CheckedChanged);

			try
			{
				LoadContactsXML(contactFileName);
			}
			catch (FileNotFoundException ex) 
			{
				// The list stays empty and the form still opens.
				this.label1.Text = "No contact file loaded.";
			}
		}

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
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.ContactTab = new System.Windows.Forms.TabPage();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.ctxCallContact = new System.Windows.Forms.ContextMenu();
            this.headerMenuItem = new System.Windows.Forms.MenuItem();
            this.landlineMenuItem = new System.Windows.Forms.MenuItem();
            this.mobileMenuItem = new System.Windows.Forms.MenuItem();
            this.sipMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.editMenuItem = new System.Windows.Forms.MenuItem();
            this.deleteMenuItem = new System.Windows.Forms.MenuItem();
            this.save = new System.Windows.Forms.Button();
            this.import = new System.Windows.Forms.Button();
            this.delete = new System.Windows.Forms.Button();
            this.edit = new System.Windows.Forms.Button();
            this.add = new System.Windows.Forms.Button();
            this.SettingsTab = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbSkin = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.chkSound = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbCurrency = new System.Windows.Forms.ComboBox();
            this.settingsLabel = new System.Windows.Forms.Label();
            this.settingsClose = new System.Windows.Forms.Button();
            this.accountGroupbox = new System.Windows.Forms.GroupBox();
            this.emailLabel = new System.Windows.Forms.Label();
            this.yourEmailLabel = new System.Windows.Forms.Label();
            this.accountInfoLabel = new System.Windows.Forms.Label();
            this.pinLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.pinTextbox = new System.Windows.Forms.TextBox();
            this.passwordTextbox = new System.Windows.Forms.TextBox();
            this.settingsSaveButton = new System.Windows.Forms.Button();
            this.SIPTab = new System.Windows.Forms.TabPage();
            this.SIPRegCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.CodecVScrollBar = new System.Windows.Forms.VScrollBar();
            this.CodecListBox = new System.Windows.Forms.CheckedListBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.SIPRegTextBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.SIPDisabledCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.DisplayNameLabel = new System.Windows.Forms.Label();
            this.SIPLabel = new System.Windows.Forms.Label();
            this.DisplayNameTextBox = new System.Windows.Forms.TextBox();
            this.SIPTextBox = new System.Windows.Forms.TextBox();
            this.saveSIPButton = new System.Windows.Forms.Button();
            this.contactToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tabControl1.SuspendLayout();
            this.ContactTab.SuspendLayout();
            this.SettingsTab.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.accountGroupbox.SuspendLayout();
            this.SIPTab.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.ContactTab);
            this.tabControl1.Controls.Add(this.SettingsTab);
            this.tabControl1.Controls.Add(this.SIPTab);
            this.tabControl1.Location = new System.Drawing.Point(8, 8);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(436, 420);
            this.tabControl1.TabIndex = 0;
            // 
            // ContactTab
            // 
            this.ContactTab.Controls.Add(this.label4);
            this.ContactTab.Controls.Add(this.label1);
            this.ContactTab.Controls.Add(this.closeButton);
            this.ContactTab.Controls.Add(this.listView1);
            this.ContactTab.Controls.Add(this.save);
            this.ContactTab.Controls.Add(this.import);
            this.ContactTab.Controls.Add(this.delete);
            this.ContactTab.Controls.Add(this.edit);
            this.ContactTab.Controls.Add(this.add);
            this.ContactTab.Location = new System.Drawing.Point(4, 22);
            this.ContactTab.Name = "ContactTab";
            this.ContactTab.Size = new System.Drawing.Size(428, 394);
            this.ContactTab.TabIndex = 0;
            this.ContactTab.Text = "Contacts";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(12, 308);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(404, 16);
            this.label4.TabIndex = 21;
            this.label4.Text = "To call a contact, right click on the contact and choose the preferred number.";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 368);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(404, 16);
            this.label1.TabIndex = 20;
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(256, 336);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(64, 24);
            this.closeButton.TabIndex = 19;
            this.closeButton.Text = "Close";
            this.closeButton.Click += new System.EventHandler(this.close_Click);
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listView1.ContextMenu = this.ctxCallContact;
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(12, 43);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(404, 256);
            this.listView1.TabIndex = 18;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 100;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Landline";
            this.columnHeader2.Width = 100;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Mobile";
            this.columnHeader3.Width = 100;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Softphone";
            this.columnHeader4.Width = 100;
            // 
            // ctxCallContact
            // 
            this.ctxCallContact.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.headerMenuItem,
            this.menuItem1,
            this.editMenuItem,
            this.deleteMenuItem});
            this.ctxCallContact.Popup += new System.EventHandler(this.ctxCallContact_Popup);
            // 
            // headerMenuItem
            // 
            this.headerMenuItem.DefaultItem = true;
            this.headerMenuItem.Index = 0;
            this.headerMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.landlineMenuItem,
            this.mobileMenuItem,
            this.sipMenuItem});
            this.headerMenuItem.Text = "";
            // 
            // landlineMenuItem
            // 
            this.landlineMenuItem.Index = 0;
            this.landlineMenuItem.Text = "";
            this.landlineMenuItem.Click += new System.EventHandler(this.landlineMenuItem_Click);
            // 
            // mobileMenuItem
            // 
            this.mobileMenuItem.Index = 1;
            this.mobileMenuItem.Text = "";
            this.mobileMenuItem.Click += new System.EventHandler(this.mobileMenuItem_Click);
            // 
            // sipMenuItem
            // 
            this.sipMenuItem.Index = 2;
            this.sipMenuItem.Text = "";
            this.sipMenuItem.Click += new System.EventHandler(this.sipMenuItem_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = "-";
            // 
            // editMenuItem
            // 
            this.editMenuItem.Index = 2;
            this.editMenuItem.Text = "";
            this.editMenuItem.Click += new System.EventHandler(this.edit_Click);
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Index = 3;
            this.deleteMenuItem.Text = "";
            this.deleteMenuItem.Click += new System.EventHandler(this.delete_Click);
            // 
            // save
            // 
            this.save.Location = new System.Drawing.Point(184, 336);
            this.save.Name = "save";
            this.save.Size = new System.Drawing.Size(64, 24);
            this.save.TabIndex = 17;
            this.save.Text = "Save";
            this.save.Click += new System.EventHandler(this.save_Click);
            // 
            // import
            // 
            this.import.Location = new System.Drawing.Point(108, 336);
            this.import.Name = "import";
            this.import.Size = new System.Drawing.Size(68, 24);
            this.import.TabIndex = 16;
            this.import.Text = "Import";
            this.contactToolTip.SetToolTip(this.import, "Import contact information from Microsfoft Outlook.");
            this.import.Click += new System.EventHandler(this.import_Click);
            // 
            // delete
            // 
            this.delete.Location = new System.Drawing.Point(256, 11);
            this.delete.Name = "delete";
            this.delete.Size = new System.Drawing.Size(64, 24);
            this.delete.TabIndex = 15;
            this.delete.Text = "Delete";
            this.delete.Click += new System.EventHandler(this.delete_Click);
            // 
            // edit
            // 
            this.edit.Location = new System.Drawing.Point(184, 11);
            this.edit.Name = "edit";
            this.edit.Size = new System.Drawing.Size(64, 24);
            this.edit.TabIndex = 14;
            this.edit.Text = "Edit";
            this.edit.Click += new System.EventHandler(this.edit_Click);
            // 
            // add
            // 
            this.add.Location = new System.Drawing.Point(112, 11);
            this.add.Name = "add";
            this.add.Size = new System.Drawing.Size(64, 24);
            this.add.TabIndex = 13;
            this.add.Text = "New";
            this.add.Click += new System.EventHandler(this.add_Click);
            // 
            // SettingsTab
            // 
            this.SettingsTab.Controls.Add(this.groupBox1);
            this.SettingsTab.Controls.Add(this.settingsLabel);
            this.SettingsTab.Controls.Add(this.settingsClose);
            this.SettingsTab.Controls.Add(this.accountGroupbox);
            this.SettingsTab.Location = new System.Drawing.Point(4, 22);
            this.SettingsTab.Name = "SettingsTab";
            this.SettingsTab.Size = new System.Drawing.Size(428, 394);
            this.SettingsTab.TabIndex = 1;
            this.SettingsTab.Text = "Welvotec Settings";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbSkin);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.chkSound);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cmbCurrency);
            this.groupBox1.Location = new System.Drawing.Point(4, 188);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(320, 124);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Welvotec behaviour";
            // 
            // cmbSkin
            // 
            this.cmbSkin.Items.AddRange(new object[] {
            "Blue",
            "Aqua",
            "Gold",
            "Red",
            "Black"});
            this.cmbSkin.Location = new System.Drawing.Point(180, 56);
            this.cmbSkin.Name = "cmbSkin";
            this.cmbSkin.Size = new System.Drawing.Size(112, 21);
            this.cmbSkin.TabIndex = 5;
            this.cmbSkin.Text = "Skin";
            this.cmbSkin.SelectedIndexChanged += new System.EventHandler(this.cmbSkin_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(12, 56);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(160, 23);
            this.label5.TabIndex = 4;
            this.label5.Text = "Select your preferred skin:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(12, 88);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(160, 23);
            this.label3.TabIndex = 3;
            this.label3.Text = "Use keypad sounds:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // chkSound
            // 
            this.chkSound.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkSound.Location = new System.Drawing.Point(180, 88);
            this.chkSound.Name = "chkSound";
            this.chkSound.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chkSound.Size = new System.Drawing.Size(20, 24);
            this.chkSound.TabIndex = 2;
            this.chkSound.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkSound.CheckedChanged += new System.EventHandler(this.chkSound_CheckedChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(164, 23);
            this.label2.TabIndex = 0;
            this.label2.Text = "Select your preferred currency:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmbCurrency
            // 
            this.cmbCurrency.Items.AddRange(new object[] {
            "Euro",
            "US Dollar",
            "Swedish Krona",
            "UK Pound"});
            this.cmbCurrency.Location = new System.Drawing.Point(180, 24);
            this.cmbCurrency.Name = "cmbCurrency";
            this.cmbCurrency.Size = new System.Drawing.Size(112, 21);
            this.cmbCurrency.TabIndex = 1;
            this.cmbCurrency.Text = "Currency";
            this.cmbCurrency.SelectedIndexChanged += new System.EventHandler(this.cmbCurrency_SelectedIndexChanged);
            // 
            // settingsLabel
            // 
            this.settingsLabel.Location = new System.Drawing.Point(12, 340);
            this.settingsLabel.Name = "settingsLabel";
            this.settingsLabel.Size = new System.Drawing.Size(208, 16);
            this.settingsLabel.TabIndex = 3;
            this.settingsLabel.Text = "Click close to close this dialog.";
            // 
            // settingsClose
            // 
            this.settingsClose.Location = new System.Drawing.Point(252, 332);
            this.settingsClose.Name = "settingsClose";
            this.settingsClose.Size = new System.Drawing.Size(64, 24);
            this.settingsClose.TabIndex = 2;
            this.settingsClose.Text = "Close";
            this.settingsClose.Click += new System.EventHandler(this.close_Click);
            // 
            // accountGroupbox
            // 
            this.accountGroupbox.Controls.Add(this.emailLabel);
            this.accountGroupbox.Controls.Add(this.yourEmailLabel);
            this.accountGroupbox.Controls.Add(this.accountInfoLabel);
            this.accountGroupbox.Controls.Add(this.pinLabel);
            this.accountGroupbox.Controls.Add(this.passwordLabel);
            this.accountGroupbox.Controls.Add(this.pinTextbox);
            this.accountGroupbox.Controls.Add(this.passwordTextbox);
            this.accountGroupbox.Controls.Add(this.settingsSaveButton);
            this.accountGroupbox.Location = new System.Drawing.Point(4, 4);
            this.accountGroupbox.Name = "accountGroupbox";
            this.accountGroupbox.Size = new System.Drawing.Size(320, 180);
            this.accountGroupbox.TabIndex = 0;
            this.accountGroupbox.TabStop = false;
            this.accountGroupbox.Text = "Welvotec account information";
            // 
            // emailLabel
            // 
            this.emailLabel.Location = new System.Drawing.Point(136, 156);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(176, 16);
            this.emailLabel.TabIndex = 3;
            // 
            // yourEmailLabel
            // 
            this.yourEmailLabel.Location = new System.Drawing.Point(12, 156);
            this.yourEmailLabel.Name = "yourEmailLabel";
            this.yourEmailLabel.Size = new System.Drawing.Size(116, 16);
            this.yourEmailLabel.TabIndex = 4;
            this.yourEmailLabel.Text = "Your registered email:";
            this.yourEmailLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // accountInfoLabel
            // 
            this.accountInfoLabel.Location = new System.Drawing.Point(12, 80);
            this.accountInfoLabel.Name = "accountInfoLabel";
            this.accountInfoLabel.Size = new System.Drawing.Size(300, 32);
            this.accountInfoLabel.TabIndex = 5;
            this.accountInfoLabel.Text = "This is the PIN and password used to access your Welvotec account.";
            // 
            // pinLabel
            // 
            this.pinLabel.Location = new System.Drawing.Point(48, 26);
            this.pinLabel.Name = "pinLabel";
            this.pinLabel.Size = new System.Drawing.Size(60, 16);
            this.pinLabel.TabIndex = 7;
            this.pinLabel.Text = "PIN:";
            this.pinLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // passwordLabel
            // 
            this.passwordLabel.Location = new System.Drawing.Point(48, 50);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(60, 16);
            this.passwordLabel.TabIndex = 6;
            this.passwordLabel.Text = "Password:";
            this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // pinTextbox
            // 
            this.pinTextbox.Enabled = false;
            this.pinTextbox.Location = new System.Drawing.Point(112, 22);
            this.pinTextbox.Name = "pinTextbox";
            this.pinTextbox.Size = new System.Drawing.Size(200, 20);
            this.pinTextbox.TabIndex = 0;
            this.pinTextbox.Text = "";
            // 
            // passwordTextbox
            // 
            this.passwordTextbox.Location = new System.Drawing.Point(112, 48);
            this.passwordTextbox.Name = "passwordTextbox";
            this.passwordTextbox.PasswordChar = '*';
            this.passwordTextbox.Size = new System.Drawing.Size(200, 20);
            this.passwordTextbox.TabIndex = 1;
            this.passwordTextbox.Text = "";
            this.passwordTextbox.TextChanged += new System.EventHandler(this.passwordTextbox_TextChanged);
            // 
            // settingsSaveButton
            // 
            this.settingsSaveButton.Location = new System.Drawing.Point(248, 120);
            this.settingsSaveButton.Name = "settingsSaveButton";
            this.settingsSaveButton.Size = new System.Drawing.Size(64, 24);
            this.settingsSaveButton.TabIndex = 2;
            this.settingsSaveButton.Text = "Save";
            this.settingsSaveButton.Click += new System.EventHandler(this.settingsSaveButton_Click);
            // 
            // SIPTab
            // 
            this.SIPTab.Controls.Add(this.SIPRegCheckBox);
            this.SIPTab.Controls.Add(this.groupBox3);
            this.SIPTab.Controls.Add(this.label6);
            this.SIPTab.Controls.Add(this.SIPDisabledCheckBox);
            this.SIPTab.Controls.Add(this.groupBox2);
            this.SIPTab.Controls.Add(this.saveSIPButton);
            this.SIPTab.Location = new System.Drawing.Point(4, 22);
            this.SIPTab.Name = "SIPTab";
            this.SIPTab.Size = new System.Drawing.Size(428, 394);
            this.SIPTab.TabIndex = 2;
            this.SIPTab.Text = "SIP Settings";
            // 
            // SIPRegCheckBox
            // 
            this.SIPRegCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.SIPRegCheckBox.Location = new System.Drawing.Point(292, 152);
            this.SIPRegCheckBox.Name = "SIPRegCheckBox";
            this.SIPRegCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.SIPRegCheckBox.Size = new System.Drawing.Size(20, 24);
            this.SIPRegCheckBox.TabIndex = 7;
            this.SIPRegCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label14);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Controls.Add(this.CodecVScrollBar);
            this.groupBox3.Controls.Add(this.CodecListBox);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.label11);
            this.groupBox3.Controls.Add(this.SIPRegTextBox);
            this.groupBox3.Location = new System.Drawing.Point(4, 128);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(320, 256);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Optional Welvotec SIP configuration";
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(10, 208);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(300, 32);
            this.label14.TabIndex = 12;
            this.label14.Text = "Check the codecs you want to use. Move them up in the list with the arrows " +
                " for higher priority, and down for lower.";
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(8, 136);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(96, 16);
            this.label13.TabIndex = 11;
            this.label13.Text = "Available codecs:";
            this.label13.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // CodecVScrollBar
            // 
            this.CodecVScrollBar.Location = new System.Drawing.Point(288, 136);
            this.CodecVScrollBar.Name = "CodecVScrollBar";
            this.CodecVScrollBar.Size = new System.Drawing.Size(17, 32);
            this.CodecVScrollBar.TabIndex = 10;
            this.CodecVScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.CodecVScrollBar_Scroll);
            // 
            // CodecListBox
            // 
            this.CodecListBox.Location = new System.Drawing.Point(112, 136);
            this.CodecListBox.Name = "CodecListBox";
            this.CodecListBox.Size = new System.Drawing.Size(168, 64);
            this.CodecListBox.TabIndex = 9;
            this.CodecListBox.Tag = "";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(56, 56);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(248, 64);
            this.label7.TabIndex = 8;
            this.label7.Text = "If you want to use SIP registration, enable it in the checkbox to the right. Your" +
                " SIP address will be used for authentication, with your password set in the One" +
                "4000 settings.";
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(8, 24);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(96, 16);
            this.label11.TabIndex = 7;
            this.label11.Text = "SIP registration:";
            this.label11.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // SIPRegTextBox
            // 
            this.SIPRegTextBox.Location = new System.Drawing.Point(112, 24);
            this.SIPRegTextBox.Name = "SIPRegTextBox";
            this.SIPRegTextBox.Size = new System.Drawing.Size(168, 20);
            this.SIPRegTextBox.TabIndex = 0;
            this.SIPRegTextBox.Text = "";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(328, 12);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(68, 23);
            this.label6.TabIndex = 5;
            this.label6.Text = "Disable SIP:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // SIPDisabledCheckBox
            // 
            this.SIPDisabledCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.SIPDisabledCheckBox.Location = new System.Drawing.Point(404, 12);
            this.SIPDisabledCheckBox.Name = "SIPDisabledCheckBox";
            this.SIPDisabledCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.SIPDisabledCheckBox.Size = new System.Drawing.Size(20, 24);
            this.SIPDisabledCheckBox.TabIndex = 4;
            this.SIPDisabledCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.SIPDisabledCheckBox.CheckedChanged += new System.EventHandler(this.SIPDisabledCheckBox_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.DisplayNameLabel);
            this.groupBox2.Controls.Add(this.SIPLabel);
            this.groupBox2.Controls.Add(this.DisplayNameTextBox);
            this.groupBox2.Controls.Add(this.SIPTextBox);
            this.groupBox2.Location = new System.Drawing.Point(4, 4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(320, 120);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Welvotec SIP configuration";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(12, 80);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(300, 32);
            this.label8.TabIndex = 5;
            this.label8.Text = "This is the name displayed and the address used when making SIP-calls.";
            // 
            // DisplayNameLabel
            // 
            this.DisplayNameLabel.Location = new System.Drawing.Point(24, 26);
            this.DisplayNameLabel.Name = "DisplayNameLabel";
            this.DisplayNameLabel.Size = new System.Drawing.Size(80, 16);
            this.DisplayNameLabel.TabIndex = 7;
            this.DisplayNameLabel.Text = "Display name:";
            this.DisplayNameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // SIPLabel
            // 
            this.SIPLabel.Location = new System.Drawing.Point(24, 50);
            this.SIPLabel.Name = "SIPLabel";
            this.SIPLabel.Size = new System.Drawing.Size(80, 16);
            this.SIPLabel.TabIndex = 6;
            this.SIPLabel.Text = "SIP address:";
            this.SIPLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // DisplayNameTextBox
            // 
            this.DisplayNameTextBox.Location = new System.Drawing.Point(112, 22);
            this.DisplayNameTextBox.Name = "DisplayNameTextBox";
            this.DisplayNameTextBox.Size = new System.Drawing.Size(200, 20);
            this.DisplayNameTextBox.TabIndex = 0;
            this.DisplayNameTextBox.Text = "";
            // 
            // SIPTextBox
            // 
            this.SIPTextBox.Location = new System.Drawing.Point(112, 48);
            this.SIPTextBox.Name = "SIPTextBox";
            this.SIPTextBox.Size = new System.Drawing.Size(200, 20);
            this.SIPTextBox.TabIndex = 1;
            this.SIPTextBox.Text = "";
            // 
            // saveSIPButton
            // 
            this.saveSIPButton.Location = new System.Drawing.Point(328, 360);
            this.saveSIPButton.Name = "saveSIPButton";
            this.saveSIPButton.Size = new System.Drawing.Size(96, 24);
            this.saveSIPButton.TabIndex = 2;
            this.saveSIPButton.Text = "Update changes";
            this.saveSIPButton.Click += new System.EventHandler(this.SaveSIPbutton_Click);
            // 
            // frmContacts
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(452, 434);
            this.Controls.Add(this.tabControl1);
            this.Name = "frmContacts";
            this.Text = "Welvotec Menu";
            this.Load += new System.EventHandler(this.frmContacts_Load);
            this.tabControl1.ResumeLayout(false);
            this.ContactTab.ResumeLayout(false);
            this.SettingsTab.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.accountGroupbox.ResumeLayout(false);
            this.SIPTab.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Opens the new-contact dialog modally, owned by this form. The row itself is added in
		/// frm2_addContact when the dialog raises addContact.
		/// </summary>
		private void add_Click(object sender, System.EventArgs e)
		{
			frmNewContact frm2=new frmNewContact();
			frm2.addContact+=new AddContactHandler(this.frm2_addContact);	// Hookin operation 'frm2_addContact()' to 'frm2.addContact' event
			frm2.ShowDialog(this);
		}

		/// <summary>
		/// Uses FocusedItem and not SelectedItems[0]. MultiSelect is off, so with a selection these
		/// normally agree. Because the dialog is modal, the list cannot change before
		/// frm3_updateContact uses updateIndex.
		/// </summary>
		private void edit_Click(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems.Count>0)
			{
				updateIndex=listView1.FocusedItem.Index;
				frmUpdateContact frm2=new frmUpdateContact(listView1.FocusedItem);
				frm2.updateContact+=new UpdateContactHandler(frm3_updateContact);	// Hookin operation 'frm3_updateContact()' to 'frm2.updateContact' event
				frm2.ShowDialog();	
				return;
			}
			label1.Text="No contact selected.";
		}

		/// <summary>
		/// Removes the row from the list only. The file keeps it until the next Save or import
		/// writes the file.
		/// </summary>
		private void delete_Click(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems.Count>0)
			{
				listView1.Items.Remove(listView1.FocusedItem);
				label1.Text="Contact deleted.";
				return;
			}
			label1.Text="No contact selected.";
		}

		/// <summary>
		/// Walks the Outlook folder tree depth-first, handling each subfolder's children before its
		/// own items. Outlook collections are 1-based, so n runs from 1 to Count. Each item is cast
		/// to ContactItem and added unless an equal row already exists. The softphone entry (s[3])
		/// is never set.
		/// </summary>
		private void parse_subfolders(Outlook.Folders parent)
		{
			int i,n;
            int d=0;

			//Iterate through each of the subfolders
		    for (n=1; n < parent.Count+1; n++) 
			{
				//Recursively call the parse routine to parse the subfolders within this subfolder
				this.parse_subfolders(parent.Item(n).Folders);

				//Get the collection of items in the subfolder.   
				Outlook.Items items = parent.Item(n).Items;

				//In each collection, get the first item.   
				Outlook.ContactItem item =(Outlook.ContactItem) items.GetFirst();

				string[] s= new string[4]; //Storage for the contact-entry.
				int count=listView1.Items.Count;

				//Iterate through each item in the collection     
				for(i=0;i<items.Count;i++) 
				{ 
					// Missing Outlook fields become empty strings, so the Equals checks below
					// never see null. The name is "First Last" with one space, so a contact with
					// only the first name "Ann" becomes "Ann ".
					s[0]=((item.FirstName!=null)?item.FirstName:"")+" "+(item.LastName!=null?item.LastName:"");
					s[1]=(item.HomeTelephoneNumber!=null)?item.HomeTelephoneNumber:"";
					s[2]=(item.MobileTelephoneNumber!=null)?item.MobileTelephoneNumber:"";

                    // Do we have the number already in our list?
                    for (d = 0; d < listView1.Items.Count; d++) 
                    {
                        // A row counts as a duplicate only when name, landline and mobile all
                        // match. The same name with a different mobile is added as a new row.
                        if (listView1.Items[d].SubItems[0].Text.Equals(s[0]) &&
                            listView1.Items[d].SubItems[1].Text.Equals(s[1]) &&
                            listView1.Items[d].SubItems[2].Text.Equals(s[2]))
                        {
                            break;
                        }
                    }
                    // No matching entry found, add the new contact
                    if (d == listView1.Items.Count)
                    {
                        ListViewItem lw = new ListViewItem(s);
                        listView1.Items.Add(lw);
                    }

					//.Move on to next item
					item = (Outlook.ContactItem) items.GetNext();
				} 
			}            
        }

		/// <summary>
		/// Logs on to Outlook, imports all nested contact folders first, then the top-level
		/// contacts folder, logs off, and writes the whole list to the file. Any COMException on
		/// the way, for example when Outlook cannot be created, shows a message, and nothing is
		/// saved.
		/// </summary>
		private void import_Click(object sender, System.EventArgs e)
		{
			try
			{
                OutlookApp outlk = new Outlook.ApplicationClass();
                // Outlook exposes its stores through the MAPI namespace.
                Outlook.NameSpace outlookNamespace = outlk.GetNamespace("MAPI");// MAPI is Namespace used to go thru Outlooks DB
				outlookNamespace.Logon("", null, null, null);	// LogsOn to Outlook 
				//......Get Outlokks Default folder Contacts folder
				Outlook.MAPIFolder CFolder = outlookNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts); 
				//.Get Sub-Folders..........................................
				Outlook.Folders folders =CFolder.Folders;

				// New, with subfolders.
				parse_subfolders(folders);

				//Get Contact Items. Items is collection class
				Outlook.Items cItems =CFolder.Items;
				// Items are walked with GetFirst and GetNext, once for each of Count, in Outlook's
				// own order.
				Outlook.ContactItem contact=(Outlook.ContactItem) cItems.GetFirst();

				//Iterate through Contacts list
				string [] info= new string[4];
				int i;
                int j;
                int note=0;
				for(i=0;i<cItems.Count;i++) 
				{ 
					// Unlike parse_subfolders, these values are taken as they are, without turning
					// null into an empty string.
					info[0]=contact.FirstName+ " " + contact.LastName;
					info[1]=contact.HomeTelephoneNumber;
					info[2]=contact.MobileTelephoneNumber;
                    // Do we have the number already in our list?
                    for (j = 0; j < listView1.Items.Count;j++ )
					{
                        if (listView1.Items[j].SubItems[0].Text.Equals(info[0]) &&
                            listView1.Items[j].SubItems[1].Text.Equals(info[1]) &&
                            listView1.Items[j].SubItems[2].Text.Equals(info[2])) 
						{
							break;
						}
					}
					// No matching entry found, add the new contact
					if(j==listView1.Items.Count)
					{
						ListViewItem lw=new ListViewItem(info);
						listView1.Items.Add(lw);
                        note++;
					}

					//.Move on to next item
					contact=(Outlook.ContactItem) cItems.GetNext();
				}
				// The file is written after the import, so imported rows are saved without
				// pressing Save.
				label1.Text="Contacts imported and saved.";
				outlookNamespace.Logoff();
				outlookNamespace=null;
				SaveContactsXML(contactFileName);
			}
			catch (COMException ex)
			{
				MessageBox.Show("Outlook not installed.");
			}
		}

		private void close_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#region Events on event "addContact"
		/// <summary>
		/// Builds the row in column order Name, Landline, Mobile, Softphone. SaveContactsXML and
		/// the call menu handlers read the subitems by these same indices.
		/// </summary>
		private void frm2_addContact(string name, string landline, string mobile,string sip)
		
		{
			string[] s= new string[4]; //Storage for the contact-entry.

			s[0]=name;
			s[1]=landline;
			s[2]=mobile;
			s[3]=sip;
			
			ListViewItem lw=new ListViewItem(s);
			listView1.Items.Add(lw);
			label1.Text="New contact added to list.";
		}
		#endregion

		#region Events on event "updateContact"
		/// <summary>
		/// Replaces the whole row at the index recorded by edit_Click, so the dialog's item must
		/// carry all four columns.
		/// </summary>
		private void frm3_updateContact(ListViewItem lwi)
		{
			listView1.Items[updateIndex]=lwi;
			label1.Text="Contact updated.";
		}
		#endregion

		private void save_Click(object sender, System.EventArgs e)
		{
			SaveContactsXML(contactFileName);
			label1.Text="Your contacts saved successfully.";
		}

		/// <summary>
		/// Writes every row as a Contact element with Name, Landline, Mobile and Sip children, in
		/// that order, under a single root. LoadContactsXML reads the children by position, so this
		/// order must not change. A failure to create the folder only shows a message, and the
		/// writer still tries to open the file.
		/// </summary>
		private void SaveContactsXML(string filename)
		{
			try 
			{
				if(!Directory.Exists(appDirectory))
				{
					Directory.CreateDirectory(appDirectory);
				}
			}
			catch (Exception) 
			{
				MessageBox.Show("Could not create directory","Error");
			}

			// A null encoding makes XmlTextWriter write UTF-8.
			XmlTextWriter writer = new XmlTextWriter(appDirectory+filename, null);
			writer.Formatting = System.Xml.Formatting.Indented;
			writer.Indentation = 2;
			
			writer.WriteStartDocument();	
			writer.WriteComment("Welvotec callback contacts."); 
			writer.WriteStartElement("Welvotec_Contacts");
			for (int i=0; i < listView1.Items.Count; i++) 
			{
				writer.WriteStartElement("Contact");
				writer.WriteElementString("Name", listView1.Items[i].SubItems[0].Text);
				writer.WriteElementString("Landline", listView1.Items[i].SubItems[1].Text);
				writer.WriteElementString("Mobile", listView1.Items[i].SubItems[2].Text);
                // Every row is built from a four-element array, so index 3 exists.
                writer.WriteElementString("Sip", listView1.Items[i].SubItems[3].Text);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.Flush();
			writer.Close();
		}

		/// <summary>
		/// Appends rows to whatever the list already holds; it does not clear it first. Each
		/// non-empty element it stops on is treated as a Contact. Its next four child values are
		/// read in sequence as name, landline, mobile and softphone, without checking their element
		/// names.
		/// </summary>
		private void LoadContactsXML(string filename)
		{	
			if(!Directory.Exists(appDirectory))
			{
				try 
				{
					Directory.CreateDirectory(appDirectory);
				}
				catch (Exception) 
				{
					MessageBox.Show("Could not load on disk, check permissions on disk");
				}
			}

			XmlTextReader reader=new XmlTextReader(appDirectory+filename);
			// With no resolver, external resources such as a DTD are not fetched.
			reader.XmlResolver=null;
			string[] s=new string[4];
			
			try
			{
				// ReadStartElement first skips the XML declaration, comments and whitespace, then
				// requires the root element.
				reader.ReadStartElement("Welvotec_Contacts");
				while(reader.Read())
				{
					// Empty Contact elements are skipped. After the four reads the reader sits at
					// the end of the Contact element, so the next Read moves on to the following
					// contact.
					if(reader.IsStartElement() &&( !reader.IsEmptyElement))
					{
						reader.Read();
						reader.IsStartElement();
						s[0]=reader.ReadString();
						reader.Read();
						reader.IsStartElement();
						s[1]=reader.ReadString();
						reader.Read();
						reader.IsStartElement();
						s[2]=reader.ReadString();
                        reader.Read();
                        reader.IsStartElement();
                        s[3] = reader.ReadString();
						ListViewItem lw=new ListViewItem(s);
						listView1.Items.Add(lw);
					}
				}
				label1.Text="Contacs loaded.";
			}
			catch (XmlException ex)
			{
				// Rows read before the error stay in the list.
				MessageBox.Show("Corrupt contactsfile, try delete it and create a new one.");
			}
			finally
			{
				// Also runs when a FileNotFoundException passes up to the constructor, so the
				// reader is closed in that case too.
				if(reader!=null)
					reader.Close();
			}
		}

		/// <summary>
		/// The PIN box is disabled, so Pin is written back with the value loaded from settings. The
		/// button stays disabled until the password is edited again.
		/// </summary>
		private void settingsSaveButton_Click(object sender, System.EventArgs e)
		{
			settings.Password=this.passwordTextbox.Text;
			settings.Pin=this.pinTextbox.Text;
			this.settingsLabel.Text="Account settings saved.";
			this.settingsSaveButton.Enabled=false;
		}

		/// <summary>
		/// Rebuilds every menu caption from the focused row each time the menu opens. The click
		/// handlers read that same row when an item is chosen.
		/// </summary>
		private void ctxCallContact_Popup(object sender, System.EventArgs e)
		{
			ListViewItem lw=listView1.FocusedItem;
			if(lw==null)
			{
				this.headerMenuItem.Text="Call - No contact selected";
                this.deleteMenuItem.Text = "Delete - No contact selected";
                this.editMenuItem.Text = "Edit - No contact selected";
                this.landlineMenuItem.Text = "No contact selected" + "\t(landline)";
				this.mobileMenuItem.Text="No contact selected"+"\t(moblie)";
                this.sipMenuItem.Text = "No contact selected" + "\t(softphone)";
				return;
			}
            this.editMenuItem.Text = "Edit " + lw.SubItems[0].Text;
            this.deleteMenuItem.Text = "Delete " + lw.SubItems[0].Text;
			this.headerMenuItem.Text="Call "+lw.SubItems[0].Text;
			this.landlineMenuItem.Text=lw.SubItems[1].Text+"\t(landline)";
            this.mobileMenuItem.Text = lw.SubItems[2].Text + "\t(mobile)";
            this.sipMenuItem.Text = lw.SubItems[3].Text + "\t(softphone)";
		}

		/// <summary>
		/// Dials the mobile column (index 2). Nothing is raised when no row has focus or nobody
		/// handles SelectedNumber.
		/// </summary>
		private void mobileMenuItem_Click(object sender, System.EventArgs e)
		{
			if (listView1.FocusedItem == null)
				return;
			ContactFormEventArg cfea = new ContactFormEventArg();
			cfea.Number=listView1.FocusedItem.SubItems[2].Text;

			if (SelectedNumber != null)
				SelectedNumber(this, cfea);
		}
		
		/// <summary>
		/// Same as the mobile handler, but uses the landline column (index 1).
		/// </summary>
		private void landlineMenuItem_Click(object sender, System.EventArgs e)
		{
			if (listView1.FocusedItem == null)
				return;
			ContactFormEventArg cfea = new ContactFormEventArg();
			cfea.Number=listView1.FocusedItem.SubItems[1].Text;

			if (SelectedNumber != null)
				SelectedNumber(this, cfea);
		}

        /// <summary>
        /// Uses the softphone column (index 3).
        /// </summary>
        private void sipMenuItem_Click(object sender, System.EventArgs e)
        {
            if (listView1.FocusedItem == null)
                return;
            ContactFormEventArg cfea = new ContactFormEventArg();
            cfea.Number = listView1.FocusedItem.SubItems[3].Text;

            if (SelectedNumber != null)
                SelectedNumber(this, cfea);
        }

		/// <summary>
		/// Only password edits enable saving, because the PIN box cannot be edited.
		/// </summary>
		private void passwordTextbox_TextChanged(object sender, System.EventArgs e)
		{
			this.settingsSaveButton.Enabled=true;
		}

		/// <summary>
		/// Tries to start Outlook through COM only to find out whether it is available. If creation
		/// fails, the Import button is hidden.
		/// </summary>
		private void frmContacts_Load(object sender, System.EventArgs e)
		{
			try 
			{
				OutlookApp outlk=new Outlook.ApplicationClass();
			}
			catch (COMException ex) 
			{
				import.Visible=false;
			}
		}

		/// <summary>
		/// Maps the shown currency name to its ISO 4217 code. Any other text, such as the
		/// "Currency" placeholder, falls back to USD.
		/// </summary>
		private void cmbCurrency_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string currencyCode;

			switch(cmbCurrency.Text)
			{
				case "Euro":
					currencyCode="EUR";
					break;
				case "US Dollar":
					currencyCode="USD";
					break;
				case "UK Pound":
					currencyCode="GBP";
					break;
				case "Swedish Krona":
					currencyCode="SEK";
					break;
				default:
					currencyCode="USD";
					break;
			}
			
			RegistrySetting setting=RegistrySetting.GetInstance();
			setting.Rate=currencyCode;

			if (ExchangeRateChanged != null)
				ExchangeRateChanged(this, e);
		}

		/// <summary>
		/// Unknown text stores "Blue", but SkinChanged still passes the combo text itself as its
		/// sender.
		/// </summary>
		private void cmbSkin_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			RegistrySetting settings=RegistrySetting.GetInstance();

			switch(cmbSkin.Text)
			{
				case "Blue":
					settings.Skin="Blue";
					break;
				case "Aqua":
					settings.Skin="Aqua";
					break;
				case "Gold":
					settings.Skin="Gold";
					break;
				case "Red":
					settings.Skin="Red";
					break;
				case "Black":
					settings.Skin="Black";
					break;
				default:
					settings.Skin="Blue";
					break;
			}

			if (SkinChanged != null)
				SkinChanged(this.cmbSkin.Text, e);
		}

        private void chkSound_CheckedChanged(object sender, System.EventArgs e)
        {
            BelbeVo.Settings.RegistrySetting settings = BelbeVo.Settings.RegistrySetting.GetInstance();

            settings.KeyPressBeep = this.chkSound.Checked;
            return;
        }

        /// <summary>
        /// Enables or disables the SIP controls with the same rule the constructor uses, stores the
        /// flag and tells the owner.
        /// </summary>
        private void SIPDisabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.DisplayNameTextBox.Enabled = this.groupBox2.Enabled = this.groupBox3.Enabled = this.SIPRegCheckBox.Enabled = this.saveSIPButton.Enabled = !this.SIPDisabledCheckBox.Checked;
            settings.DisableSIP = this.SIPDisabledCheckBox.Checked;
            if (this.SIP_DisableEnable != null)
                this.SIP_DisableEnable(sender, e);
            Console.WriteLine("XXX: done");
        }

        /// <summary>
        /// Ticking copies the SIP address into the registration box, stores it at once as
        /// SipAddress and raises UpdateSIPAuthClick. Unticking only clears the box. UseSipAuth and
        /// SipAuth change only when SaveSIPbutton_Click runs.
        /// </summary>
        private void SIPRegCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.SIPRegCheckBox.Checked == true)
            {
                this.SIPRegTextBox.Text = this.SIPTextBox.Text;
                settings.SipAddress = this.SIPRegTextBox.Text;
                this.UpdateSIPAuthClick(sender, e);
            }
            else
                this.SIPRegTextBox.Text = "";
        }

        private void SIPProxyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Stores every SIP field, then encodes the codec list in its current order. Entries are
        /// joined with "&amp;", and unchecked names get a "!" prefix. For example, checked A,
        /// unchecked B, checked C gives "A&amp;!B&amp;C". fillCodecListBox reads this same format
        /// back.
        /// </summary>
        private void SaveSIPbutton_Click(object sender, EventArgs e)
        {
            settings.SipName = this.DisplayNameTextBox.Text;
            settings.SipAddress = this.SIPTextBox.Text;
            settings.SipAuth = this.SIPRegTextBox.Text;
            settings.UseSipAuth = this.SIPRegCheckBox.Checked;

            string codecList = "";
            bool itemChecked;

            for (int c = 0; c < this.CodecListBox.Items.Count; c++)
            {
                itemChecked = this.CodecListBox.GetItemChecked(c);
                codecList += (itemChecked == true ? "" : "!") + this.CodecListBox.Items[c].ToString();
                if (c != this.CodecListBox.Items.Count - 1)
                    codecList += "&";
            }
            settings.Codecs = codecList;
            this.UpdateSIPClick(sender, e);
        }

        /// <summary>
        /// Uses the scroll bar's arrows to reorder codecs. SmallIncrement (down arrow) swaps the
        /// selected item and its check state with the next item; SmallDecrement swaps it with the
        /// previous one. For example, with [A,B,C] and B selected, the down arrow gives [A,C,B] and
        /// keeps B selected at index 2. Moves past either end return early, so the modulo never
        /// wraps. Any other scroll type swaps the item with itself.
        /// </summary>
        private void CodecVScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            int n_count = this.CodecListBox.Items.Count;
            int n_index = this.CodecListBox.SelectedIndex;
            int n_newindex = n_index;
            if (n_index >= 0 && n_index < n_count)
            {
                object o_item = this.CodecListBox.Items[n_index];
                if (e.Type.ToString().Equals("SmallIncrement"))
                {
                    if (n_index == (n_count - 1))
                        return;
                    n_newindex = (n_index + 1) % n_count;
                }

                else if (e.Type.ToString().Equals("SmallDecrement"))
                {
                    if (n_index == 0)
                        return;
                    n_newindex = (n_index == 0) ? n_count - 1 : (n_index - 1) % n_count;
                }
                // The moving item's check state is saved before its slot is overwritten by the
                // neighbour.
                bool itemChecked = this.CodecListBox.GetItemChecked(n_index);

                this.CodecListBox.Items[n_index] = this.CodecListBox.Items[n_newindex];
                this.CodecListBox.SetItemChecked(n_index, this.CodecListBox.GetItemChecked(n_newindex));

                this.CodecListBox.Items[n_newindex] = o_item;
                this.CodecListBox.SetItemChecked(n_newindex, itemChecked);

                this.CodecListBox.SelectedIndex = n_newindex;
            }
        }

        /// <summary>
        /// Without a stored string, lists every supported codec in order, all checked. Otherwise
        /// each "&amp;"-separated entry becomes one item in order, checked unless it starts with
        /// "!", which is removed. For example, "A&amp;!B" gives A checked at index 0 and B
        /// unchecked at index 1.
        /// </summary>
        private void fillCodecListBox(string codecs)
        {
            if (codecs != null)
            {
                int pos = 0;
                foreach (string s in codecs.Split('&'))
                {
                    if (s != null && !s.StartsWith("!"))
                    {
                        this.CodecListBox.Items.Add(s);
                        this.CodecListBox.SetItemChecked(pos, true);
                    }
                    else
                        this.CodecListBox.Items.Add(s.TrimStart('!'));
                    // Each entry adds exactly one item, so pos stays equal to that item's index.
                    pos++;
                }
            }
            else
            {
                foreach (RegistrySetting.CodecType ct in RegistrySetting.GetInstance().supportedCodecs)
                {
                    this.CodecListBox.Items.Add(ct.name);
                }
                for (int i = 0; i < this.CodecListBox.Items.Count; i++)
                {
                    this.CodecListBox.SetItemChecked(i, true);
                }
            }
        }


	}
}
