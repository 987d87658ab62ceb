/*
 * Runs the softphone end to end against a sipp process on the loopback interface, and also feeds
 * hand-built messages straight to the program's SIP parser. Each call test builds either the whole
 * phone window (StartWindow) or a bare Softphone (StartPhone). It then starts sipp with a
 * scenario, drives the window's private handlers by reflection, and waits for a state message from
 * StateChange or for sipp's exit code. Played sounds are counted from a temp log named in
 * BELBEVO_SOUND_LOG, which the constructor sets before any window or phone exists. Dispose stops
 * sipp first, then the window or phone, then the ring players.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BelbeVo.Settings;
using Xunit;

namespace BelbeVo.Tests
{
	/// <summary>
	/// Calls and registration against sipp on 127.0.0.1:5070, through the program's Softphone (its
	/// UA on port 5060 with Softphone.MyCallback): in the phone window as the program builds it,
	/// or on its own, driven the way the window drives it.
	/// </summary>
	public class SIPTests : IDisposable
	{
		/// <summary>
		/// The test assembly's folder; sipp runs there, so scenario paths such as sipp/uas_busy.xml
		/// resolve against it.
		/// </summary>
		static readonly string dir = Path.GetDirectoryName(typeof(SIPTests).Assembly.Location);
		/// <summary>
		/// A new empty temp file for each test instance, so Played counts start at zero in every
		/// test.
		/// </summary>
		readonly string soundLog = Path.GetTempFileName();
		/// <summary>
		/// Every StateChange message in arrival order, always added and read under a lock on the
		/// list, since the handler and WaitState may run on different threads.
		/// </summary>
		readonly List<string> states = new List<string>();
		/// <summary>
		/// sipp's standard output lines, appended by the asynchronous reader and used only in
		/// failure messages.
		/// </summary>
		readonly StringBuilder sippOut = new StringBuilder();
		/// <summary>
		/// form, sp and sipp stay null until the matching Start method runs; Dispose checks each
		/// one before using it.
		/// </summary>
		MainForm form;
		Softphone sp;
		Process sipp;

		public SIPTests()
		{
			Environment.SetEnvironmentVariable("BELBEVO_SOUND_LOG", soundLog);
			// A first start: no settings left by other tests.
			Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("Software\\Welvotec\\BelbeVo\\settings", false);
			Reflect.FreshSettings();
		}

		public void Dispose()
		{
			// A test that fails before sipp exits leaves it running; it is killed and awaited so
			// its port is released.
			if (sipp != null && !sipp.HasExited) {
				sipp.Kill();
				sipp.WaitForExit();
			}
			// Only one of the two is torn down: the window through its exit menu handler, a bare
			// Softphone through Cleanup.
			if (form != null)
				Reflect.Call(form, "miExit_Click", null, EventArgs.Empty);
			else if (sp != null)
				sp.Cleanup(null, null);
			// The three ring players are stopped in both cases, so no tone keeps repeating after
			// the test.
			if (sp != null) {
				sp.InbRing.StopRing();
				sp.OutbRing.StopRing();
				sp.BusyRing.StopRing();
			}
			// The variable is cleared before the log is deleted, so nothing started later in the
			// process writes to this test's log.
			Environment.SetEnvironmentVariable("BELBEVO_SOUND_LOG", null);
			File.Delete(soundLog);
		}

		/// <summary>
		/// Builds the phone on a throwaway Form and adds PCMU to the UA's codecs; config is changed
		/// only between Lock and Unlock.
		/// </summary>
		void StartPhone()
		{
			sp = new Softphone();
			sp.initSoftPhone(new Form(), true);
			sp.SipUA.Lock();
			sp.SipUA.config.AddCodec(RTP.AVP.PCMU, 1);
			sp.SipUA.Unlock();
			// Attached after initSoftPhone, so states raised during initialisation are not
			// recorded.
			sp.StateChange += (s, a) => { lock (states) states.Add(a.Message); };
		}

		void StartWindow()
		{
			// MainForm builds its own Softphone; the test reads the private field sp and listens
			// to that same instance.
			form = new MainForm();
			sp = (Softphone)Reflect.Get(form, "sp");
			sp.StateChange += (s, a) => { lock (states) states.Add(a.Message); };
		}

		// Types the address and presses the green button in PC mode.
		void Dial(string address)
		{
			((Display)Reflect.Get(form, "display")).ClearNumberArea();
			// Each character goes through the keyboard handler, just as a typed key would.
			foreach (char c in address)
				Reflect.Call(form, "MainForm_KeyPress", form, new KeyPressEventArgs(c));
			// The mode is switched to PC on every dial, before the green button is pressed.
			Reflect.Call(Reflect.Get(form, "mulitButton1"), "imgPc_Click", null, EventArgs.Empty);
			Reflect.Call(form, "callButton_Click", null, EventArgs.Empty);
		}

		void Red()
		{
			Reflect.Call(form, "redPhoneButton_Click", null, EventArgs.Empty);
		}

		void StartSipp(string args)
		{
			// -m 1 ends sipp after one call, so its exit code reports whether the scenario passed;
			// -nostdin is needed because standard input is not redirected.
			ProcessStartInfo si = new ProcessStartInfo("/usr/bin/sipp", "-i 127.0.0.1 -p 5070 -m 1 -nostdin " + args);
			si.WorkingDirectory = dir;
			si.UseShellExecute = false;
			si.RedirectStandardOutput = si.RedirectStandardError = true;
			sipp = Process.Start(si);
			// The handler is attached before BeginOutputReadLine, so no line is missed.
			sipp.OutputDataReceived += (s, e) => { lock (sippOut) sippOut.AppendLine(e.Data); };
			sipp.BeginOutputReadLine();
			// Standard error is read and dropped so sipp cannot block on a full pipe.
			sipp.BeginErrorReadLine();
			// Bound to its port (5070 = 0x13CE) before the phone sends to it.
			Assert.True(Until(() => File.ReadAllText("/proc/net/udp").Contains(":13CE ")), "sipp did not start: " + sippOut);
		}

		void SippSucceeds()
		{
			// The failure message keeps at most the last 3000 characters: with 5000 buffered it
			// reads ToString(2000, 3000), and with 1200 it reads ToString(0, 1200).
			bool exited = sipp.WaitForExit(15000);
			string output;
			lock (sippOut) output = sippOut.ToString(Math.Max(0, sippOut.Length - 3000), Math.Min(3000, sippOut.Length));
			Assert.True(exited && sipp.ExitCode == 0, "sipp " + (exited ? "failed" : "timed out") + ":\n" + output);
		}

		static bool Until(Func<bool> ok)
		{
			// Polls up to 100 times at 100 ms, about 10 s in all, then checks once more so the
			// result reflects the latest state.
			for (int i = 0; i < 100 && !ok(); i++)
				Thread.Sleep(100);
			return ok();
		}

		void WaitState(string s)
		{
			// A state must equal a recorded message exactly, not just contain it; on failure every
			// state seen so far is listed.
			Assert.True(Until(() => { lock (states) return states.Contains(s); }), "no \"" + s + "\" in: " + string.Join(" | ", states));
		}

		int Played(string name)
		{
			// Each play writes one log line, so the count is the number of lines that contain the
			// name; the file is read afresh on each call.
			int n = 0;
			foreach (string l in File.ReadAllLines(soundLog))
				if (l.Contains(name)) n++;
			return n;
		}

		// A message as it comes from the network, read by the program's parser.
		static SIP.Message Received(params string[] lines)
		{
			// Lines are joined with CRLF; the trailing "" and "" give "Content-Length: 0\r\n\r\n",
			// the blank line that ends the headers.
			return SIP.Message.Parse(Encoding.ASCII.GetBytes(string.Join("\r\n", lines)));
		}

		[Fact]
		public void PcModeCallRingsConnectsAndRedSendsBye()
		{
			StartWindow();
			StartSipp("-sn uas");
			Dial("service@127.0.0.1:5070");
			WaitState("SIP Connected");
			// The ringback must have played at least once before the call connected.
			Assert.True(Played("outBeep.wav") > 0);
			// sipp's Contact is sip:127.0.0.1:5070;transport=UDP; the BYE must reach that port.
			Red();
			SippSucceeds();
		}

		[Fact]
		public void PcModeCallAnswersTheProxyDigestChallengeWithQop()
		{
			RegistrySetting settings = RegistrySetting.GetInstance();
			// The registry settings outlive the test, so the account is saved here and restored in
			// finally.
			string address = settings.SipAddress, pw = settings.Password;
			settings.SipAddress = "user@127.0.0.1:5070";
			settings.Password = "secret";
			// No REGISTER at the window's start: sipp here is the callee.
			settings.UseSipAuth = false;
			try {
				StartWindow();
				StartSipp("-sf sipp/uas_proxy_auth.xml");
				Dial("service@127.0.0.1:5070");
				WaitState("SIP Connected");
				Red();
				SippSucceeds();
			} finally {
				settings.SipAddress = address;
				settings.Password = pw;
				settings.UseSipAuth = true;
			}
		}

		[Fact]
		public void BusyToneAfter486StopsOnRedAndNoRingbackIsLeft()
		{
			StartWindow();
			StartSipp("-sf sipp/uas_busy.xml");
			Dial("service@127.0.0.1:5070");
			WaitState("SIP Busy Here");
			SippSucceeds();
			Assert.True(Until(() => Played("busyBeep.wav") > 0));
			Red();
			// The 180 and the 183 each started the ringback; a ring thread left over would repeat
			// it 4.5 s after the 180, and the busy tone repeats every 0.7 s until stopped.
			int busy = Played("busyBeep.wav"), rings = Played("outBeep.wav");
			// Five seconds covers the 4.5 s ringback repeat and several 0.7 s busy periods.
			Thread.Sleep(5000);
			Assert.Equal(busy, Played("busyBeep.wav"));
			Assert.Equal(rings, Played("outBeep.wav"));
		}

		[Fact]
		public void DeclinedCallStopsTheRingbackAndTheNextIncomingCallRings()
		{
			StartWindow();
			StartSipp("-sf sipp/uas_decline.xml");
			Dial("service@127.0.0.1:5070");
			WaitState("SIP Decline");
			SippSucceeds();
			int rings = Played("outBeep.wav");
			// A second sipp, now the caller, sends to the phone's UA on port 5060.
			StartSipp("-sf sipp/uac_decline.xml 127.0.0.1:5060");
			WaitState("sipp<sip:sipp@127.0.0.1:5070>");
			Red();
			SippSucceeds();
			// The ringback repeats 4.5 s after the 180 if it was left playing.
			Thread.Sleep(4500);
			Assert.Equal(rings, Played("outBeep.wav"));
		}

		// A host that does not resolve, and a port that the socket refuses to send to.
		[Theory]
		[InlineData("service@nosuchhost.invalid")]
		[InlineData("service@127.0.0.1:0")]
		public void CallThatCannotBeSentShowsTheErrorAndTheNextCallWorks(string address)
		{
			StartWindow();
			Dial(address);
			// Line breaks from the display's wrapping are removed before the text is compared.
			Assert.StartsWith("Error calling sip:" + address, ((Display)Reflect.Get(form, "display")).Output.Replace("\n", ""));
			// After the failed call, a normal call must still reach sipp.
			StartSipp("-sf sipp/uas_busy.xml");
			Dial("service@127.0.0.1:5070");
			WaitState("SIP Busy Here");
			SippSucceeds();
		}

		[Fact]
		public void CallNobodyAnswersTimesOutAndTheNextCallWorks()
		{
			// T1 is static and shared by all tests, so it is restored in finally.
			int t1 = SIP.Timer.T1;
			// 64*T1 (3.2 s here) is the INVITE's timer.
			SIP.Timer.T1 = 50;
			try {
				StartWindow();
				StartSipp("-sf sipp/uas_noanswer.xml");
				Dial("service@127.0.0.1:5070");
				WaitState("SIP No answer");
				SippSucceeds();
				StartSipp("-sf sipp/uas_busy.xml");
				Dial("service@127.0.0.1:5070");
				WaitState("SIP Busy Here");
				SippSucceeds();
			} finally {
				SIP.Timer.T1 = t1;
			}
		}

		[Fact]
		public void RedWhileRingingPastTheInviteTimerSendsCancel()
		{
			int t1 = SIP.Timer.T1;
			// 64*T1 (3.2 s here) is the INVITE's timer; a ringing call must outlive it.
			SIP.Timer.T1 = 50;
			try {
				StartWindow();
				StartSipp("-sf sipp/uas_cancel.xml");
				Dial("service@127.0.0.1:5070");
				WaitState("SIP Ringing");
				// 4000 ms is past the 3200 ms INVITE timer.
				Thread.Sleep(4000);
				Red();
				SippSucceeds();
			} finally {
				SIP.Timer.T1 = t1;
			}
		}

		[Fact]
		public void RedBeforeAnyResponseSendsCancelOnTheFirstProvisional()
		{
			StartWindow();
			// The callee waits 1.5 s before its 180.
			StartSipp("-sf sipp/uas_cancel.xml");
			Dial("service@127.0.0.1:5070");
			// Red comes right after Dial, before the delayed 180 arrives.
			Red();
			SippSucceeds();
		}

		[Fact]
		public void IncomingCallRingsShowsTheCallerGreenAnswersRemoteByeEnds()
		{
			StartWindow();
			StartSipp("-sn uac -d 500 127.0.0.1:5060");
			WaitState("sipp <sip:sipp@127.0.0.1:5070>");
			// The incoming ring must be heard before the call is answered.
			Assert.True(Played("ring.wav") > 0);
			Reflect.Call(form, "callButton_Click", null, EventArgs.Empty);
			WaitState("SIP Connected");
			WaitState("SIP Disconnected");
			SippSucceeds();
		}

		[Fact]
		public void IncomingCallWithoutOfferIsAnsweredWithOurOfferAndTakesTheAnswerFromTheAck()
		{
			StartWindow();
			StartSipp("-sf sipp/uac_late_offer.xml 127.0.0.1:5060");
			WaitState("sipp<sip:sipp@127.0.0.1:5070>");
			Reflect.Call(form, "callButton_Click", null, EventArgs.Empty);
			WaitState("SIP Connected");
			// The remote RTP port must be the one from the SDP the caller sent in its ACK.
			Assert.Equal(6000, sp.Call.rtpChannel.remotePort);
			WaitState("SIP Disconnected");
			SippSucceeds();
		}

		[Fact]
		public void IncomingCallThroughAProxyIsHungUpAlongItsRecordRoute()
		{
			StartWindow();
			StartSipp("-sf sipp/uac_route.xml 127.0.0.1:5060");
			WaitState("sipp<sip:sipp@127.0.0.1:5070>");
			Reflect.Call(form, "callButton_Click", null, EventArgs.Empty);
			WaitState("SIP Connected");
			Red();
			SippSucceeds();
		}

		[Fact]
		public void IncomingCallRejectedWithRedGets603()
		{
			StartWindow();
			StartSipp("-sf sipp/uac_decline.xml 127.0.0.1:5060");
			WaitState("sipp<sip:sipp@127.0.0.1:5070>");
			Red();
			SippSucceeds();
		}

		[Fact]
		public void IncomingCallCancelledByTheCallerIsInViewMissedCalls()
		{
			StartWindow();
			StartSipp("-sf sipp/uac_cancel.xml 127.0.0.1:5060");
			WaitState("MISSED CALL");
			SippSucceeds();
			Reflect.Call(form, "menuItem2_Click", null, EventArgs.Empty);
			// The window is read through its private field and closed before the asserts; the list
			// control stays readable after Close.
			Form missed = (Form)Reflect.Get(form, "missedCallsFrm");
			ListView list = (ListView)missed.Controls[0];
			missed.Close();
			Assert.Single(list.Items);
			Assert.Equal("sipp", list.Items[0].SubItems[0].Text);
			Assert.Equal("sip:sipp@127.0.0.1:5070", list.Items[0].SubItems[1].Text);
		}

		[Fact]
		public void AnInviteThroughTwoProxiesKeepsBothViaEntries()
		{
			// One Via header carries two comma-separated entries; entries[1] is the second of
			// them.
			SIP.Message m = Received("INVITE sip:service@127.0.0.1:5060 SIP/2.0",
				"Via: SIP/2.0/UDP 127.0.0.1:5080;branch=z9hG4bK-a, SIP/2.0/UDP 127.0.0.1:5070;branch=z9hG4bK-b",
				"From: <sip:sipp@127.0.0.1:5070>;tag=1", "To: <sip:service@127.0.0.1:5060>",
				"Call-ID: 1@127.0.0.1", "CSeq: 1 INVITE", "Content-Length: 0", "", "");
			SIP.ViaHeader via = (SIP.ViaHeader)m.FindHeader(SIP.Header.HeaderType.Via, 1);
			Assert.Equal(2, via.entries.Length);
			Assert.Equal("5070", via.entries[1].hostPort);
		}

		[Fact]
		public void AnOfferWhoseLastLineHasNoLineBreakIsRead()
		{
			string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 6000 RTP/AVP 0";
			SIP.Message m = null;
			// Parsing runs on a background thread, so a parser that keeps waiting for a final line
			// break fails the test after 5 s instead of hanging it.
			Thread t = new Thread(() => m = Received("INVITE sip:service@127.0.0.1:5060 SIP/2.0",
				"Via: SIP/2.0/UDP 127.0.0.1:5070;branch=z9hG4bK-a", "From: <sip:sipp@127.0.0.1:5070>;tag=1",
				"To: <sip:service@127.0.0.1:5060>", "Call-ID: 1@127.0.0.1", "CSeq: 1 INVITE",
				"Content-Type: application/sdp", "Content-Length: " + sdp.Length, "", sdp)) { IsBackground = true };
			t.Start();
			Assert.True(t.Join(5000), "the offer was still being read after 5 s");
			Assert.Equal("6000", ((SIP.SDPItemMedia)m.sdp.FindItem('m', 1)).port);
		}

		[Fact]
		public void OptionsFromAPeerGets200AndRegisterGets405()
		{
			StartWindow();
			StartSipp("-sf sipp/uac_options.xml 127.0.0.1:5060");
			SippSucceeds();
		}

		[Fact]
		public void CancelCrossingTheRefusalOfAnIncomingCallGets481()
		{
			StartWindow();
			StartSipp("-sf sipp/uac_cancel_late.xml 127.0.0.1:5060");
			SippSucceeds();
		}

		// The registrar checks that the REGISTER goes to its domain; reg_auth_qop.xml challenges
		// with qop="auth", reg_auth_int.xml with qop="auth-int" only, which is not answered.
		[Theory]
		[InlineData("secret", "reg_auth.xml", true)]
		[InlineData("wrong", "reg_auth.xml", false)]
		[InlineData("secret", "reg_auth_qop.xml", true)]
		[InlineData("secret", "reg_auth_int.xml", false)]
		public void RegistrationAnswersTheDigestChallengeWithTheAccountPassword(string password, string scenario, bool registers)
		{
			RegistrySetting settings = RegistrySetting.GetInstance();
			string address = settings.SipAddress, pw = settings.Password;
			settings.SipAddress = "user@127.0.0.1:5070";
			settings.Password = password;
			try {
				StartPhone();
				StartSipp("-sf sipp/" + scenario);
				// What the window's addSIPAuthentication does at its start.
				sp.SipUA.Lock();
				// Registration is started under the UA lock, like the config change in StartPhone.
				sp.SipUA.Register("sip:" + settings.SipAddress);
				sp.SipUA.Unlock();
				SippSucceeds();
				// A registration state of 1 is taken as registered.
				if (registers)
					Assert.True(Until(() => sp.SipUA.FindRegistration("sip:user@127.0.0.1:5070").state == 1));
				else
					WaitState("Register failed.");
			} finally {
				settings.SipAddress = address;
				settings.Password = pw;
			}
		}

		[Theory]
		[InlineData("401 Unauthorized", "WWW-Authenticate")]
		[InlineData("407 Proxy Authentication Required", "Proxy-Authenticate")]
		public void AChallengeWithAQuotedQopListKeepsEveryValue(string status, string header)
		{
			// The quoted qop value contains a comma that must not split the parameter list.
			SIP.Message m = Received("SIP/2.0 " + status, "Via: SIP/2.0/UDP 127.0.0.1:5060;branch=z9hG4bK-a",
				"From: <sip:user@127.0.0.1:5070>;tag=1", "To: <sip:user@127.0.0.1:5070>;tag=2",
				"Call-ID: 1@127.0.0.1", "CSeq: 1 REGISTER",
				header + ": Digest realm=\"127.0.0.1:5070\", qop=\"auth,auth-int\", nonce=\"n1\", algorithm=MD5",
				"Content-Length: 0", "", "");
			SIP.Header h = m.FindHeader(header == "WWW-Authenticate" ? SIP.Header.HeaderType.WWWAuthenticate : SIP.Header.HeaderType.ProxyAuthenticate, 1);
			Assert.Equal("127.0.0.1:5070", Reflect.Get(h, "realm"));
			Assert.Equal("auth,auth-int", Reflect.Get(h, "qop"));
			Assert.Equal("n1", Reflect.Get(h, "nonce"));
			Assert.Equal("MD5", Reflect.Get(h, "algorithm"));
		}
	}
}
