/*
 * Builds a window whose details list has one row per MissedSIPCall passed in, showing its display
 * name, address and time. The window fills the list once, when it is created, and never refreshes
 * it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using BelbeVo.Utils;

namespace BelbeVo
{
	/// <summary>
	/// Lists the SIP calls that were cancelled before they were answered.
	/// </summary>
	internal class frmMissedCalls : System.Windows.Forms.Form
	{
		private ListView listView1;

		public frmMissedCalls(ArrayList missedCalls)
		{
			listView1 = new ListView();
			listView1.View = View.Details;
			listView1.FullRowSelect = true;
			listView1.Dock = DockStyle.Fill;
			listView1.Columns.Add("Name", 90, HorizontalAlignment.Left);
			listView1.Columns.Add("Address", 150, HorizontalAlignment.Left);
			listView1.Columns.Add("Time", 120, HorizontalAlignment.Left);
			// Each element is cast to MissedSIPCall, so any other element type throws
			// InvalidCastException while the window is being built.
			foreach (MissedSIPCall call in missedCalls)
			{
				// The time uses DateTime's default ToString, so its format follows the current
				// culture.
				listView1.Items.Add(new ListViewItem(new string[] {call.DisplayName, call.Address, call.When.ToString()}));
			}
			this.Controls.Add(listView1);
			this.ClientSize = new Size(364, 200);
			this.Text = "Missed calls";
		}
	}
}
