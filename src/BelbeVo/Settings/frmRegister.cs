/*
 * Collects e-mail, mobile, landline and SIP address, the number to call on, and an SMS choice,
 * then registers them with the web service. The first four fields use the shared AddField row
 * layout. The remaining controls are placed by hand starting at y 108, just under row 3. A
 * non-empty PIN from the service means success: the e-mail and PIN are stored in RegistrySetting,
 * the PIN is shown in a message box, and the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelbeVo.Settings
{
	/// <summary>
	/// Registers a new account with the service; on success the e-mail and the PIN the service
	/// returns are stored and the dialog ends with OK. A failure's status text is shown and the
	/// form stays.
	/// </summary>
	internal class frmRegister : System.Windows.Forms.Form
	{
		private TextBox txtEmail;
		private TextBox txtMobile;
		private TextBox txtLandline;
		private TextBox txtSip;
		private ComboBox cmbDefault;
		private CheckBox chkSms;
		private Label lblStatus;
		private System.Windows.Forms.Button btnRegister;
		private System.Windows.Forms.Button btnCancel;

		public frmRegister()
		{
			// Rows 0 to 3 put these boxes at y 8, 33, 58 and 83, with their captions 92 pixels
			// wide.
			txtEmail = frmNewContact.AddField(this, "E-mail", 0, 100, 170);
			txtMobile = frmNewContact.AddField(this, "Mobile", 1, 100, 170);
			txtLandline = frmNewContact.AddField(this, "Landline", 2, 100, 170);
			txtSip = frmNewContact.AddField(this, "SIP address", 3, 100, 170);
			Label label = new Label();
			label.Text = "Call me on";
			label.Location = new Point(8, 110);
			label.Size = new Size(85, 20);
			cmbDefault = new ComboBox();
			// A drop-down list allows no free text, so SelectedIndex is always 0, 1 or 2 once it
			// has been set below.
			cmbDefault.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbDefault.Items.AddRange(new object[] {"Mobile", "Landline", "SIP address"});
			cmbDefault.SelectedIndex = 0;
			cmbDefault.Location = new Point(100, 108);
			cmbDefault.Size = new Size(170, 21);
			chkSms = new CheckBox();
			chkSms.Text = "Send me SMS";
			chkSms.Location = new Point(100, 133);
			chkSms.Size = new Size(170, 20);
			lblStatus = new Label();
			lblStatus.Location = new Point(8, 158);
			lblStatus.Size = new Size(262, 30);
			btnRegister = new System.Windows.Forms.Button();
			btnRegister.Text = "Register";
			btnRegister.Location = new Point(110, 192);
			btnRegister.Click += new EventHandler(btnRegister_Click);
			btnCancel = new System.Windows.Forms.Button();
			btnCancel.Text = "Cancel";
			btnCancel.Location = new Point(195, 192);
			btnCancel.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] {label, cmbDefault, chkSms, lblStatus, btnRegister, btnCancel});
			this.AcceptButton = btnRegister;
			this.CancelButton = btnCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ClientSize = new Size(280, 225);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Register";
		}


		private void btnRegister_Click(object sender, EventArgs e)
		{
			string status = string.Empty;
			// The combo box's position is sent as a number in the order Mobile, Landline, SIP
			// address. The service's message comes back through status.
			string pin = WebServiceHandler.GetInstance().Register(txtEmail.Text, txtMobile.Text, txtLandline.Text, txtSip.Text, cmbDefault.SelectedIndex, chkSms.Checked, ref status);
			// A null or empty PIN counts as failure, whatever the status says.
			if (pin == null || pin.Length == 0)
			{
				// If the service gave no text, a fixed message is shown so the label is never left
				// blank after a failed attempt.
				lblStatus.Text = status.Length > 0 ? status : "Registration failed.";
				return;
			}
			// Only the e-mail and PIN are stored here. The password is not known at this point,
			// since the message says it goes out by mail.
			RegistrySetting settings = RegistrySetting.GetInstance();
			settings.Email = txtEmail.Text;
			settings.Pin = pin;
			MessageBox.Show("Your PIN is " + pin + ". Your password has been sent to " + txtEmail.Text + ".", "Registered");
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
