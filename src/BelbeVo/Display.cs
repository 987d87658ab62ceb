using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelbeVo
{
	/// <summary>
	/// The phone's screen: a row of items (hide, help, address book, account), the callback
	/// mode, the balance and the number area. The number area wraps every lineLength
	/// characters with a '\n', which callers strip from Output.
	/// </summary>
	public class Display : System.Windows.Forms.UserControl
	{
		private const int lineLength = 15;

		private Label lblMinimize;
		private Label lblHelp;
		private Label lblAddressbook;
		private Label lblAccount;
		private Label lblCallState;
		private Label lblSaldo;
		private Label lblNumber;
		private string number = string.Empty;

		public event EventHandler Minimize;
		public event EventHandler Help;
		public event EventHandler Addressbook;
		public event EventHandler Account;
		public event EventHandler SetBalance;

		public Display()
		{
			lblMinimize = NewItem("_", 0, 0, 16, "Hide");
			lblHelp = NewItem("?", 16, 0, 16, "Help");
			lblAddressbook = NewItem("Book", 32, 0, 30, "Contacts and Settings");
			lblAccount = NewItem("Acc", 62, 0, 31, "Your account");
			lblCallState = NewItem("GSM", 0, 15, 40, null);
			lblSaldo = NewItem(string.Empty, 40, 15, 53, "Update balance");
			lblNumber = NewItem(string.Empty, 0, 31, 93, null);
			lblNumber.Height = 62;
			lblMinimize.Click += new EventHandler(item_Click);
			lblHelp.Click += new EventHandler(item_Click);
			lblAddressbook.Click += new EventHandler(item_Click);
			lblAccount.Click += new EventHandler(item_Click);
			lblSaldo.Click += new EventHandler(item_Click);
			this.Size = new Size(93, 93);
		}

		private Label NewItem(string text, int x, int y, int width, string tip)
		{
			Label l = new Label();
			l.Text = text;
			l.Location = new Point(x, y);
			l.Size = new Size(width, 15);
			l.BackColor = Color.Transparent;
			if (tip != null)
			{
				l.Cursor = Cursors.Hand;
				new ToolTip().SetToolTip(l, tip);
			}
			this.Controls.Add(l);
			return l;
		}

		private void item_Click(object sender, EventArgs e)
		{
			EventHandler handler = null;
			if (sender == lblMinimize) handler = Minimize;
			else if (sender == lblHelp) handler = Help;
			else if (sender == lblAddressbook) handler = Addressbook;
			else if (sender == lblAccount) handler = Account;
			else if (sender == lblSaldo) handler = SetBalance;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Sets a label's text on the control's own thread; SIP and web service callbacks come
		/// from others.
		/// </summary>
		private void SetText(Label label, string text)
		{
			if (label.InvokeRequired)
			{
				label.BeginInvoke(new SetTextHandler(SetText), new object[] {label, text});
				return;
			}
			label.Text = text;
		}

		private delegate void SetTextHandler(Label label, string text);

		/// <summary>
		/// Appends one character to the number area.
		/// </summary>
		public char Input
		{
			set
			{
				lock (this)
				{
					int line = number.Length - number.LastIndexOf('\n') - 1;
					if (line >= lineLength)
					{
						number += "\n";
					}
					number += value;
					SetText(lblNumber, number);
				}
			}
		}

		public string Output
		{
			get
			{
				lock (this)
				{
					return number;
				}
			}
		}

		public string Saldo
		{
			set { SetText(lblSaldo, value); }
		}

		public void ClearNumberArea()
		{
			lock (this)
			{
				number = string.Empty;
				SetText(lblNumber, number);
			}
		}

		/// <summary>
		/// Deletes the last character, and the line break before it.
		/// </summary>
		public void BackStep()
		{
			lock (this)
			{
				if (number.Length > 0)
				{
					number = number.Substring(0, number.Length - 1).TrimEnd('\n');
					SetText(lblNumber, number);
				}
			}
		}

		public void setLblCallState(string state)
		{
			SetText(lblCallState, state);
		}
	}
}
