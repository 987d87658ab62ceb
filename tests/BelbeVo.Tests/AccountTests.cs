/*
 * Runs the login, registration, balance and callback flows against a local account service. The
 * constructor starts the service with a fresh data file and points the shared WebServiceHandler at
 * it. Registered creates an account, reads the mailed password back through the admin address, and
 * stores PIN and password in fresh settings. The tests drive the forms through their private
 * handlers and read back private controls. Until pumps Windows messages while the phone updates
 * its display.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using BelbeVo.Settings;
using Xunit;

namespace BelbeVo.Tests
{
	/// <summary>
	/// Registration, login, balance and callback calls against the account service stand-in,
	/// which each test starts on 127.0.0.1:8089.
	/// </summary>
	public class AccountTests : IDisposable
	{
		/// <summary>
		/// The admin endpoints list accounts and dials and set credits.
		/// </summary>
		const string Admin = "http://127.0.0.1:8089/admin/";
		Process service;

		public AccountTests()
		{
			// Each test gets a new empty temp file, so accounts from earlier tests do not carry
			// over.
			service = StartService(Path.GetTempFileName());
		}

		internal static Process StartService(string data)
		{
			// Five levels up from the test binaries is taken as the repository root.
			string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../..");
			ProcessStartInfo psi = new ProcessStartInfo("mono", Path.Combine(root, "stubs/AccountService/bin/Debug/net48/AccountService.exe") + " http://127.0.0.1:8089/soap/welvotec/ " + data);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			Process service = Process.Start(psi);
			// Blocks until the service prints its first line, so no request is sent before that.
			service.StandardOutput.ReadLine();
			// The program reads this address from BelbeVo.exe.config; the test runner's domain
			// has a config of its own.
			((System.Web.Services.Protocols.SoapHttpClientProtocol)Reflect.Get(WebServiceHandler.GetInstance(), "welvotec")).Url = "http://127.0.0.1:8089/soap/welvotec/";
			return service;
		}

		public void Dispose()
		{
			// The callback test may already have killed the service, so it is only killed here if
			// still running.
			if (!service.HasExited)
				service.Kill();
		}

		/// <summary>
		/// Registers through the program's own call, then takes the password from the tab-separated
		/// account list, where it is the third column.
		/// </summary>
		static string Registered(string email)
		{
			string status = string.Empty;
			string pin = WebServiceHandler.GetInstance().Register(email, "+46701234567", "", "", 0, false, ref status);
			// An empty status is what a successful Register leaves.
			Assert.Equal(string.Empty, status);
			foreach (string line in new WebClient().DownloadString(Admin + "accounts").Split('\n'))
				if (line.StartsWith(email + "\t"))
				{
					// FreshSettings is used so the stored PIN and password are the ones the phone
					// reads next.
					RegistrySetting settings = Reflect.FreshSettings();
					settings.Pin = pin;
					settings.Password = line.Split('\t')[2];
					return pin;
				}
			throw new Exception("no account for " + email);
		}

		internal static void Until(Func<bool> done)
		{
			// Gives up after 100 rounds of 50 ms, about 5 seconds, without failing; the assertion
			// that follows reports the timeout. DoEvents lets the forms handle their pending
			// messages between checks.
			for (int i = 0; i < 100 && !done(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
		}

		[Fact]
		public void LoginChecksTheMailedPassword()
		{
			string pin = Registered("ann@example.org");
			string password = Reflect.FreshSettings().Password;
			frmLogin login = new frmLogin(pin, "wrong");
			// The handler is called directly with a wrong password, so the dialog shows the
			// service's message and does not end with OK.
			Reflect.Call(login, "btnLogin_Click", null, EventArgs.Empty);
			Assert.Equal("Wrong pin or password", ((Label)Reflect.Get(login, "lblStatus")).Text);
			Assert.NotEqual(DialogResult.OK, login.DialogResult);

			((TextBox)Reflect.Get(login, "txtPassword")).Text = password;
			Reflect.Call(login, "btnLogin_Click", null, EventArgs.Empty);
			Assert.Equal(DialogResult.OK, login.DialogResult);
			Assert.Equal(password, Reflect.FreshSettings().Password);
		}

		[Fact]
		public void RegistrationShowsTheServiceErrorAndStays()
		{
			// The address is registered first so that the form's attempt hits the duplicate check.
			Registered("bob@example.org");
			frmRegister form = new frmRegister();
			((TextBox)Reflect.Get(form, "txtEmail")).Text = "bob@example.org";
			Reflect.Call(form, "btnRegister_Click", null, EventArgs.Empty);
			Assert.Equal("This address is already registered!", ((Label)Reflect.Get(form, "lblStatus")).Text);
			((TextBox)Reflect.Get(form, "txtEmail")).Text = "no mail";
			Reflect.Call(form, "btnRegister_Click", null, EventArgs.Empty);
			Assert.Equal("Invalid email format.", ((Label)Reflect.Get(form, "lblStatus")).Text);
			Assert.NotEqual(DialogResult.OK, form.DialogResult);
		}

		[Fact]
		public void BalanceIsUnpaidUntilCreditsAreSetThenShownInTheCurrency()
		{
			string pin = Registered("cid@example.org");
			MainForm form = new MainForm();
			try
			{
				Display display = (Display)Reflect.Get(form, "display");
				Label saldo = (Label)Reflect.Get(display, "lblSaldo");
				// Waits until the phone has fetched the balance and written the display.
				Until(() => saldo.Text.Length > 0 && display.Output.Length > 0);
				Assert.Equal("$ 0", saldo.Text);
				// The display wraps text every 15 characters: "Please refill  " and " telecom
				// credit" are 15 each, and the last "t" spills onto a fourth line.
				Assert.Equal("Please refill  \n telecom credit\nsat your accoun\nt", display.Output);

				// Credits are set through the admin address and the currency is changed, then the
				// balance menu item refetches.
				new WebClient().UploadString(Admin + "credits?pin=" + pin + "&credits=1250", "");
				Reflect.FreshSettings().Rate = "GBP";
				Reflect.Call(form, "miBalance_Click", null, EventArgs.Empty);
				Until(() => saldo.Text != "$ 0");
				// 1250 credits under GBP are shown as this text.
				Assert.Equal("£ 9.88", saldo.Text);
			}
			finally
			{
				Reflect.Call(form, "miExit_Click", null, EventArgs.Empty);
			}
		}

		[Fact]
		public void CallbackCallSendsTheModeAfterThePinAndShowsCalling()
		{
			string pin = Registered("dan@example.org");
			MainForm form = new MainForm();
			try
			{
				Display display = (Display)Reflect.Get(form, "display");
				MulitButton mode = (MulitButton)Reflect.Get(form, "mulitButton1");
				// Clears the display before typing so the number starts empty.
				display.ClearNumberArea();
				foreach (char c in "46701234567")
					display.Input = c;
				Reflect.Call(form, "callButton_Click", null, EventArgs.Empty);
				// With zero credits the call is refused and no dial reaches the service.
				Assert.Equal("Out of credits.", display.Output);
				Assert.DoesNotContain(pin, new WebClient().DownloadString(Admin + "dials"));

				new WebClient().UploadString(Admin + "credits?pin=" + pin + "&credits=100", "");
				// A null step keeps the phone's starting mode; the other two switch the mode
				// button before each call.
				string[] steps = {null, "imgPhone_Click", "imgPc_Click"};
				foreach (string step in steps)
				{
					if (step != null)
						Reflect.Call(mode, step, null, EventArgs.Empty);
					display.ClearNumberArea();
					foreach (char c in "46701234567")
						display.Input = c;
					Reflect.Call(form, "callButton_Click", null, EventArgs.Empty);
					// The call text wraps at 15 characters like the balance message.
					Assert.Equal("Calling: 467012\n34567", display.Output);
				}
				string dials = new WebClient().DownloadString(Admin + "dials");
				// Each dial line holds PIN, a mode letter and the number; one line per mode is
				// expected, each with its own letter.
				Assert.Contains(pin + "\tM\t46701234567", dials);
				Assert.Contains(pin + "\tH\t46701234567", dials);
				Assert.Contains(pin + "\tI\t46701234567", dials);

				// The service is stopped and waited for, so the next call cannot reach it and the
				// phone reports no network.
				service.Kill();
				service.WaitForExit();
				foreach (char c in "46701234567")
					display.Input = c;
				Reflect.Call(form, "callButton_Click", null, EventArgs.Empty);
				Assert.Equal("No Network.", display.Output);
			}
			finally
			{
				Reflect.Call(form, "miExit_Click", null, EventArgs.Empty);
			}
		}
	}
}
