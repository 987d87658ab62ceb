/*
 * Tests start-up pieces that need no network: the trial record in the registry, encrypted
 * settings, the mode button and the missed-calls list. PhoneTests covers the phone window's
 * keypad, skin and hide/restore handlers. Private handlers and fields are reached by reflection,
 * and FreshSettings is called again wherever a value must be read back as at a new start.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using BelbeVo.Settings;
using Microsoft.Win32;
using Xunit;

namespace BelbeVo.Tests
{
	public class StartTests
	{
		[Fact]
		public void TrialIsRecordedOnFirstRunKeptAfterAndRefusedWhenDamaged()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Welvotec\\BelbeVo\\settings");
			// Removing grk makes this a first run.
			key.DeleteValue("grk", false);
			Reflect.FreshSettings();
			DateTime first = DateTime.Now.AddDays(20);
			Assert.Equal(first, Licence.createLicenceReg(first));
			Reflect.FreshSettings();
			// A later date on the second run is ignored; the date recorded on the first run is
			// kept.
			Assert.Equal(first, Licence.createLicenceReg(first.AddDays(20)));

			key.SetValue("grk", "not a licence");
			Reflect.FreshSettings();
			// A grk value that cannot be read yields a date no later than now.
			Assert.True(Licence.createLicenceReg(DateTime.Now.AddDays(20)) <= DateTime.Now);
			key.DeleteValue("grk", false);
		}

		[Fact]
		public void SettingsAreStoredEncryptedAndReadBackAtTheNextStart()
		{
			Reflect.FreshSettings().Pin = "4711";
			// The stored email is replaced by garbage, which must read back as empty rather than
			// fail.
			Registry.CurrentUser.CreateSubKey("Software\\Welvotec\\BelbeVo\\settings").SetValue("email", "garbled");
			// The pin is not stored as plain text.
			Assert.NotEqual("4711", Registry.CurrentUser.CreateSubKey("Software\\Welvotec\\BelbeVo\\settings").GetValue("pin"));
			RegistrySetting settings = Reflect.FreshSettings();
			Assert.Equal("4711", settings.Pin);
			Assert.Equal(string.Empty, settings.Email);
		}

		[Fact]
		public void ModeSwitchWithNoStateHandlerStillSwitches()
		{
			MulitButton mode = new MulitButton();
			Reflect.Call(mode, "imgPc_Click", null, EventArgs.Empty);
			Assert.Equal(CallbackState.PC, mode.State);
			// A left mouse press on the button switches it back from PC to Phone, even with no
			// state handler attached.
			Reflect.Call(mode, "MultiButton_OnMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 10, 5, 0));
			Assert.Equal(CallbackState.Phone, mode.State);
		}

		[Fact]
		public void MissedCallsWindowListsNameAddressAndTime()
		{
			ArrayList calls = new ArrayList();
			calls.Add(new BelbeVo.Utils.MissedSIPCall("Ann", "sip:ann@127.0.0.1"));
			ListView list = (ListView)new frmMissedCalls(calls).Controls[0];
			Assert.Equal("Ann", list.Items[0].SubItems[0].Text);
			Assert.Equal("sip:ann@127.0.0.1", list.Items[0].SubItems[1].Text);
		}
	}

	/// <summary>
	/// The phone window, built as the program builds it after login.
	/// </summary>
	public class PhoneTests : IDisposable
	{
		MainForm form;
		string soundLog = Path.GetTempFileName();

		public PhoneTests()
		{
			Environment.SetEnvironmentVariable("BELBEVO_SOUND_LOG", soundLog);
			// Key beeps are switched on before the window is built.
			Reflect.FreshSettings().KeyPressBeep = true;
			form = new MainForm();
		}

		public void Dispose()
		{
			Reflect.Call(form, "miExit_Click", null, EventArgs.Empty);
			Environment.SetEnvironmentVariable("BELBEVO_SOUND_LOG", null);
		}

		Display Display
		{
			get { return (Display)Reflect.Get(form, "display"); }
		}

		void Key(char c)
		{
			Reflect.Call(form, "MainForm_KeyPress", form, new KeyPressEventArgs(c));
		}

		[Fact]
		public void KeypadAndKeyboardFillTheDisplayAndBeep()
		{
			Display.ClearNumberArea();
			Reflect.Call(form, "numberButton_Click", Reflect.Get(form, "oneButton"), EventArgs.Empty);
			Reflect.Call(form, "numberButton_Click", Reflect.Get(form, "starButton"), EventArgs.Empty);
			foreach (char c in "ann@host.example:5070/x")
				Key(c);
			// The "!" is ignored and the backspace removes "x".
			Key('!');
			Key('\b');
			Assert.Equal("1*ann@host.exam\nple:5070/", Display.Output);
			Assert.Equal(new string[] {"PlaySound sound/beep1.wav 0x20000", "PlaySound sound/beep#.wav 0x20000"}, File.ReadAllLines(soundLog));

			object cancel = Reflect.Get(form, "cancelButton");
			// A short press and release of cancel deletes one character.
			Reflect.Call(form, "cancelButton_MouseDown", cancel, null);
			Reflect.Call(form, "cancelButton_MouseUp", cancel, null);
			Assert.Equal("1*ann@host.exam\nple:5070", Display.Output);
			// Backdating cStamp by a second makes the next release count as a long press, which
			// clears the whole display.
			Reflect.Set(form, "cStamp", DateTime.Now.AddSeconds(-1));
			Reflect.Call(form, "cancelButton_MouseUp", cancel, null);
			Assert.Equal(string.Empty, Display.Output);
		}

		[Fact]
		public void ChosenSkinIsSavedAndRestoredAtTheNextStart()
		{
			MenuItem red = (MenuItem)Reflect.Get(form, "miRedSkin");
			Reflect.Call(form, "miSkin_Click", red, EventArgs.Empty);
			Assert.True(red.Checked);
			Assert.Equal("Red", Reflect.FreshSettings().Skin);
			// The background is cleared, so a non-null value after Load shows that the stored skin
			// was applied again.
			form.BackgroundImage = null;
			Reflect.Call(form, "MainForm_Load", form, EventArgs.Empty);
			Assert.NotNull(form.BackgroundImage);
		}

		[Fact]
		public void HideAndRestoreSwapTheirMenuItems()
		{
			Reflect.Call(form, "miHide_Click", null, EventArgs.Empty);
			Assert.False(form.Visible);
			Assert.True(((MenuItem)Reflect.Get(form, "miRestore")).Enabled);
			Reflect.Call(form, "miRestore_Click", null, EventArgs.Empty);
			Assert.False(((MenuItem)Reflect.Get(form, "miRestore")).Enabled);
			Assert.True(((MenuItem)Reflect.Get(form, "miHide")).Enabled);
		}
	}
}
