/*
 * Shows a login dialog with PIN and password boxes pre-filled from the constructor's arguments.
 * The Log in button sends both values to the web service's Login call. On failure the service's
 * status text is shown and the dialog stays open for another try. On success both values go into
 * the shared RegistrySetting instance before the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelbeVo.Settings
{
	/// <summary>
	/// Checks PIN and password with the service; on success they are stored for the later
	/// service calls and the dialog ends with OK. Cancel ends it with Cancel.
	/// </summary>
	internal class frmLogin : System.Windows.Forms.Form
	{
		private TextBox txtPin;
		private TextBox txtPassword;
		private Label lblStatus;
		private System.Windows.Forms.Button btnLogin;
		private System.Windows.Forms.Button btnCancel;

		public frmLogin(string pin, string password)
		{
			txtPin = frmNewContact.AddField(this, "PIN", 0, 80, 160);
			txtPin.Text = pin;
			txtPassword = frmNewContact.AddField(this, "Password", 1, 80, 160);
			txtPassword.Text = password;
			txtPassword.PasswordChar = '*';
			lblStatus = new Label();
			lblStatus.Location = new Point(8, 60);
			lblStatus.Size = new Size(232, 20);
			btnLogin = new System.Windows.Forms.Button();
			btnLogin.Text = "Log in";
			btnLogin.Location = new Point(80, 85);
			btnLogin.Click += new EventHandler(btnLogin_Click);
			btnCancel = new System.Windows.Forms.Button();
			btnCancel.Text = "Cancel";
			btnCancel.Location = new Point(165, 85);
			btnCancel.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] {lblStatus, btnLogin, btnCancel});
			this.AcceptButton = btnLogin;
			this.CancelButton = btnCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ClientSize = new Size(250, 118);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Log in";
			// When a password was passed in, focus goes to Log in so one key press submits;
			// otherwise the cursor waits in the password box.
			this.ActiveControl = password.Length > 0 ? (Control)btnLogin : txtPassword;
		}


		private void btnLogin_Click(object sender, EventArgs e)
		{
			// Login fills this through the ref parameter, and it is shown only when Login returns
			// false.
			string status = string.Empty;
			if (!WebServiceHandler.GetInstance().Login(txtPin.Text, txtPassword.Text, ref status))
			{
				lblStatus.Text = status;
				// The dialog stays open so the user can correct the fields and press Log in again.
				return;
			}
			// The settings are written only after the service accepted the pair, so a failed
			// attempt leaves the stored PIN and password unchanged.
			RegistrySetting settings = RegistrySetting.GetInstance();
			settings.Pin = txtPin.Text;
			settings.Password = txtPassword.Text;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
