/*
 * Builds a dialog of four captioned text boxes for a contact's name, landline, mobile and
 * softphone address. On OK it raises addContact with the four texts and closes with OK. The static
 * AddField helper lays out one label and text box per row, and the login and registration dialogs
 * use it too.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelbeVo.Settings
{
	/// <summary>
	/// Carries the four texts in the order name, landline, mobile, SIP.
	/// </summary>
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

		/// <summary>
		/// Raised once per OK press, before the dialog closes.
		/// </summary>
		public event AddContactHandler addContact;

		public frmNewContact()
		{
			txtName = AddField(this, "Name", 0, 90, 160);
			txtLandline = AddField(this, "Landline", 1, 90, 160);
			txtMobile = AddField(this, "Mobile", 2, 90, 160);
			txtSip = AddField(this, "Softphone", 3, 90, 160);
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

		/// <summary>
		/// A captioned text box in the given row of a dialog; the box starts at left.
		/// </summary>
		internal static TextBox AddField(Form form, string caption, int row, int left, int width)
		{
			Label label = new Label();
			label.Text = caption;
			// Rows are 25 pixels apart and each label sits 2 pixels below its box; for row 3 the
			// label is at y 85 and the box at y 83.
			label.Location = new Point(8, 10 + row * 25);
			// The label fills the space from x 8 up to 7 pixels before the box; with left 90 it is
			// 75 pixels wide.
			label.Size = new Size(left - 15, 20);
			TextBox box = new TextBox();
			box.Location = new Point(left, 8 + row * 25);
			box.Size = new Size(width, 20);
			form.Controls.Add(label);
			form.Controls.Add(box);
			return box;
		}

		/// <summary>
		/// Virtual, so a derived dialog can change what OK does while keeping the same fields.
		/// </summary>
		protected virtual void btnOk_Click(object sender, EventArgs e)
		{
			// With no subscriber the typed values are dropped, but the dialog still closes with
			// OK.
			if (addContact != null)
			{
				addContact(txtName.Text, txtLandline.Text, txtMobile.Text, txtSip.Text);
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
