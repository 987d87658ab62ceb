/*
 * Covers the contacts window on its own and as the phone opens it. ContactsTests deletes the
 * contacts file before each test and drives add, edit, delete, save and import through the
 * window's buttons. Answer fills the contact dialog those buttons open. ContactsPhoneTests starts
 * the account service with one prepared account, writes matching settings, opens the window from
 * the phone, and checks that the window's choices reach the display, the balance, the skin, the
 * stored settings and the SIP stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BelbeVo.Settings;
using SIP;
using Xunit;

namespace BelbeVo.Tests
{
	/// <summary>
	/// The contacts and settings window: its contact list on its own, then joined to the phone.
	/// </summary>
	public class ContactsTests
	{
		public ContactsTests()
		{
			// Every test starts with no saved contacts.
			NoContactsFile();
		}

		internal static void NoContactsFile()
		{
			File.Delete(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welvotec"), "Welvoteccontacts.xml"));
		}

		internal static frmContacts Open()
		{
			frmContacts form = new frmContacts();
			// Show followed by DoEvents lets the form's load handling run before the test reads
			// its controls.
			form.Show();
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// Fills the next contact dialog that opens with the four values and presses OK.
		/// </summary>
		internal static void Answer(params string[] values)
		{
			// Must be set up before the button that opens the dialog is pressed; the timer then
			// polls every 50 ms on the UI thread until a contact dialog is open.
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				frmNewContact dialog = null;
				foreach (Form f in Application.OpenForms)
					if (f is frmNewContact)
						dialog = (frmNewContact)f;
				// No dialog yet, so it keeps polling.
				if (dialog == null)
					return;
				// Stopped first so that each call to Answer fills only one dialog.
				t.Stop();
				string[] fields = {"txtName", "txtLandline", "txtMobile", "txtSip"};
				for (int i = 0; i < 4; i++)
					((TextBox)Reflect.Get(dialog, fields[i])).Text = values[i];
				((System.Windows.Forms.Button)Reflect.Get(dialog, "btnOk")).PerformClick();
			};
			t.Start();
		}

		internal static void Select(frmContacts form, int row)
		{
			// Selecting and focusing the row is how the window's edit, delete and menu actions
			// find their contact.
			ListViewItem item = ((ListView)Reflect.Get(form, "listView1")).Items[row];
			item.Selected = true;
			item.Focused = true;
		}

		internal static void Press(frmContacts form, string button)
		{
			((System.Windows.Forms.Button)Reflect.Get(form, button)).PerformClick();
		}

		static List<string> Rows(frmContacts form)
		{
			List<string> rows = new List<string>();
			foreach (ListViewItem item in ((ListView)Reflect.Get(form, "listView1")).Items)
				rows.Add(item.SubItems[0].Text + "|" + item.SubItems[1].Text + "|" + item.SubItems[2].Text + "|" + item.SubItems[3].Text);
			return rows;
		}

		[Fact]
		public void ContactsAddedEditedAndDeletedAreSavedAndReloaded()
		{
			frmContacts form = Open();
			// With nothing selected, edit only sets the status label.
			Press(form, "edit");
			Assert.Equal("No contact selected.", ((Label)Reflect.Get(form, "label1")).Text);
			Answer("Ann Alpha", "0811", "0701", "ann@127.0.0.1");
			Press(form, "add");
			Answer("Bob Beta", "0822", "0702", "bob@127.0.0.1");
			Press(form, "add");
			Select(form, 1);
			// Row 1 is Bob; the edit changes his mobile and SIP address.
			Answer("Bob Beta", "0822", "0709", "bob@127.0.0.2");
			Press(form, "edit");
			Select(form, 0);
			// Row 0, Ann, is deleted, so only the edited Bob is saved.
			Press(form, "delete");
			Press(form, "save");
			form.Close();
			// A new window reads the saved file, so this checks what was written.
			Assert.Equal(new string[] {"Bob Beta|0822|0709|bob@127.0.0.2"}, Rows(Open()));
		}

		[Fact]
		public void ImportAddsOutlookContactsOnceAndSavesThemOrIsHiddenWithoutOutlook()
		{
			string file = Path.GetTempFileName();
			// Lines hold first name, last name, landline and mobile separated by tabs; Eve has no
			// landline.
			File.WriteAllLines(file, new string[] {"Dan\tDelta\t0844\t0704", "Eve\tEpsilon\t\t0705"});
			Environment.SetEnvironmentVariable("BELBEVO_OUTLOOK_CONTACTS", file);
			try
			{
				frmContacts form = Open();
				Assert.True(((System.Windows.Forms.Button)Reflect.Get(form, "import")).Visible);
				Press(form, "import");
				// The second import adds nothing, so each contact appears once.
				Press(form, "import");
				form.Close();
				Assert.Equal(new string[] {"Dan Delta|0844|0704|", "Eve Epsilon||0705|"}, Rows(Open()));
			}
			finally
			{
				Environment.SetEnvironmentVariable("BELBEVO_OUTLOOK_CONTACTS", null);
			}
			// Once the variable is cleared, a newly opened window hides the import button.
			Assert.False(((System.Windows.Forms.Button)Reflect.Get(Open(), "import")).Visible);
		}
	}

	/// <summary>
	/// The window as the phone opens it, with the account service stand-in holding an account
	/// of 1250 credits.
	/// </summary>
	public class ContactsPhoneTests : IDisposable
	{
		Process service;
		MainForm phone;
		frmContacts window;

		public ContactsPhoneTests()
		{
			string data = Path.GetTempFileName();
			// The account's PIN, password and credits match the settings written below.
			File.WriteAllText(data, "account\t1001\tsecret\tann@example.org\t0701\t\t\t0\tfalse\t1250\n");
			service = AccountTests.StartService(data);
			// Removes the value if present; false makes a missing value no error.
			Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Welvotec\\BelbeVo\\settings").DeleteValue("c", false);
			RegistrySetting settings = Reflect.FreshSettings();
			settings.Pin = "1001";
			settings.Password = "secret";
			settings.Rate = "USD";
			settings.DisableSIP = false;
			settings.UseSipAuth = true;
			settings.SipAddress = "";
			ContactsTests.NoContactsFile();
			try
			{
				// The phone is created after the settings so that it reads them.
				phone = new MainForm();
				// The display's "Book" item.
				Reflect.Call(phone, "miContacts_Click", null, EventArgs.Empty);
				window = (frmContacts)Reflect.Get(phone, "contacts");
			}
			catch
			{
				// A constructor that throws yields no instance for xunit to dispose, so this
				// cleans up the service and any window opened so far.
				Dispose();
				throw;
			}
		}

		public void Dispose()
		{
			if (window != null)
				window.Close();
			if (phone != null)
				Reflect.Call(phone, "miExit_Click", null, EventArgs.Empty);
			// Unlike AccountTests, the service is killed without checking whether it has already
			// exited.
			service.Kill();
		}

		/// <summary>
		/// Reads a private control of the contacts window by name.
		/// </summary>
		T Control<T>(string name)
		{
			return (T)Reflect.Get(window, name);
		}

		[Fact]
		public void ContactMenuPutsTheChosenNumberIntoTheDisplay()
		{
			Display display = (Display)Reflect.Get(phone, "display");
			ContactsTests.Answer("Ann Alpha", "0811", "0701", "ann@127.0.0.1");
			ContactsTests.Press(window, "add");
			ContactsTests.Select(window, 0);
			string[] items = {"landlineMenuItem", "mobileMenuItem", "sipMenuItem"};
			string[] numbers = {"0811", "0701", "ann@127.0.0.1"};
			for (int i = 0; i < 3; i++)
			{
				// Each menu item puts that contact's matching number into the display.
				Control<MenuItem>(items[i]).PerformClick();
				Assert.Equal(numbers[i], display.Output);
			}
		}

		[Fact]
		public void CurrencySkinAndKeyBeepTakeEffectAndAreKept()
		{
			Label saldo = (Label)Reflect.Get(Reflect.Get(phone, "display"), "lblSaldo");
			// 1250 credits under USD are shown as "$ 12.5".
			AccountTests.Until(() => saldo.Text == "$ 12.5");
			Control<ComboBox>("cmbCurrency").SelectedItem = "Swedish Krona";
			AccountTests.Until(() => saldo.Text != "$ 12.5");
			// Choosing the krona refetches the balance and shows this text.
			Assert.Equal("130.62 kr", saldo.Text);

			Image before = phone.BackgroundImage;
			Control<ComboBox>("cmbSkin").SelectedItem = "Gold";
			Assert.NotSame(before, phone.BackgroundImage);
			Control<CheckBox>("chkSound").Checked = false;

			// Fresh settings read the stored values back, proving the choices were kept.
			RegistrySetting settings = Reflect.FreshSettings();
			Assert.Equal("SEK", settings.Rate);
			Assert.Equal("Gold", settings.Skin);
			Assert.False(settings.KeyPressBeep);
		}

		[Fact]
		public void SipTabCodecsAndRegistrationReachTheSipStackAndDisableStopsIt()
		{
			UA ua = ((Softphone)Reflect.Get(phone, "sp")).SipUA;
			// The test binds 5070 itself to catch the phone's REGISTER, giving up after 5 seconds.
			UdpClient registrar = new UdpClient(new IPEndPoint(IPAddress.Loopback, 5070));
			registrar.Client.ReceiveTimeout = 5000;
			try
			{
				// Index 2 is the window's SIP tab.
				Control<TabControl>("tabControl1").SelectedIndex = 2;
				Control<TextBox>("SIPTextBox").Text = "ann@127.0.0.1:5070";
				CheckedListBox codecs = Control<CheckedListBox>("CodecListBox");
				codecs.SelectedIndex = 1;
				// Moves the selected item, GSM, one place up, and the box becomes GSM, iLBC, aLAW,
				// uLAW.
				Reflect.Call(window, "CodecVScrollBar_Scroll", null, new ScrollEventArgs(ScrollEventType.SmallDecrement, 0));
				// Unchecks aLAW at index 2.
				codecs.SetItemChecked(2, false);
				Control<System.Windows.Forms.Button>("saveSIPButton").PerformClick();

				List<string> loaded = new List<string>();
				IEnumerator e = ua.config.GetCodecs();
				while (e.MoveNext())
					loaded.Add(((UAConfigCodec)e.Current).codec.name);
				// The stack gets the checked codecs in list order, after telephone-event.
				Assert.Equal(new string[] {"telephone-event", "gsm", "iLBC", "pcmu"}, loaded);
				IPEndPoint from = null;
				// The first datagram must be a REGISTER to the address typed in the SIP tab.
				string register = Encoding.ASCII.GetString(registrar.Receive(ref from));
				Assert.StartsWith("REGISTER sip:127.0.0.1:5070 ", register);
				Assert.Contains("\r\nTo: <sip:ann@127.0.0.1:5070>", register);
			}
			finally
			{
				registrar.Close();
			}
			frmContacts again = new frmContacts();
			CheckedListBox reloaded = (CheckedListBox)Reflect.Get(again, "CodecListBox");
			// A newly created window shows the saved order and the saved checks.
			Assert.Equal("GSM iLBC aLAW uLAW", string.Join(" ", reloaded.Items.Cast<object>()));
			Assert.Equal(3, reloaded.CheckedItems.Count);
			Assert.False(reloaded.GetItemChecked(2));

			Control<CheckBox>("SIPDisabledCheckBox").Checked = true;
			Assert.False(ua.running);
			// Binding 5060 throws unless the disabled stack let go of that port.
			new UdpClient(new IPEndPoint(IPAddress.Any, 5060)).Close();
			Control<CheckBox>("SIPDisabledCheckBox").Checked = false;
			Assert.True(ua.running);
		}
	}
}
