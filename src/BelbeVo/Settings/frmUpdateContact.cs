using System;
using System.Windows.Forms;

namespace BelbeVo.Settings
{
	internal delegate void UpdateContactHandler(ListViewItem lwi);

	/// <summary>
	/// Edits a contact row: starts from its four columns and hands back a new row through
	/// updateContact.
	/// </summary>
	internal class frmUpdateContact : frmNewContact
	{
		public event UpdateContactHandler updateContact;

		public frmUpdateContact(ListViewItem lwi)
		{
			txtName.Text = lwi.SubItems[0].Text;
			txtLandline.Text = lwi.SubItems[1].Text;
			txtMobile.Text = lwi.SubItems[2].Text;
			txtSip.Text = lwi.SubItems[3].Text;
			this.Text = "Edit contact";
		}

		protected override void btnOk_Click(object sender, EventArgs e)
		{
			if (updateContact != null)
			{
				updateContact(new ListViewItem(new string[] {txtName.Text, txtLandline.Text, txtMobile.Text, txtSip.Text}));
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
