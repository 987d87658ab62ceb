using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelbeVo.Settings
{
	internal delegate void AddContactHandler(string name, string landline, string mobile, string sip);

	/// <summary>
	/// Asks for a new contact's name and numbers and hands them on through addContact.
	/// </summary>
	internal class frmNewContact : System.Windows.Forms.Form
	{
		protected TextBox txtName;
		protected TextBox txtLandline;
		protected TextBox txtMobile;
		protected TextBox txtSip;
		protected System.Windows.Forms.Button btnOk;
		protected System.Windows.Forms.Button btnCancel;

		public event AddContactHandler addContact;

		public frmNewContact()
		{
			txtName = AddField("Name", 0);
			txtLandline = AddField("Landline", 1);
			txtMobile = AddField("Mobile", 2);
			txtSip = AddField("Softphone", 3);
			btnOk = new System.Windows.Forms.Button();
			btnOk.Text = "OK";
			btnOk.Location = new Point(90, 112);
			btnOk.Click += new EventHandler(btnOk_Click);
			btnCancel = new System.Windows.Forms.Button();
			btnCancel.Text = "Cancel";
			btnCancel.Location = new Point(170, 112);
			btnCancel.DialogResult = DialogResult.Cancel;
			this.Controls.Add(btnOk);
			this.Controls.Add(btnCancel);
			this.AcceptButton = btnOk;
			this.CancelButton = btnCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ClientSize = new Size(260, 145);
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "New contact";
		}

		private TextBox AddField(string caption, int row)
		{
			Label label = new Label();
			label.Text = caption;
			label.Location = new Point(8, 10 + row * 25);
			label.Size = new Size(75, 20);
			TextBox box = new TextBox();
			box.Location = new Point(90, 8 + row * 25);
			box.Size = new Size(160, 20);
			this.Controls.Add(label);
			this.Controls.Add(box);
			return box;
		}

		protected virtual void btnOk_Click(object sender, EventArgs e)
		{
			if (addContact != null)
			{
				addContact(txtName.Text, txtLandline.Text, txtMobile.Text, txtSip.Text);
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
