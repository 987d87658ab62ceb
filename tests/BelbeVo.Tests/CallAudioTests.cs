/*
 * Runs SIP calls between the phone window and a sipp process whose RTP goes to a UDP echo owned by
 * the test. The constructor writes a tone file for capture, names the capture and playback files
 * through environment variables, and starts the echo thread. Start creates the phone and launches
 * sipp with one scenario. Call or Connected waits for the call to come up. Types lists the payload
 * types the echo saw, and Played reads the samples written to the playback file. Dispose ends
 * sipp, waits for the call to clear, exits the phone and clears the variables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BelbeVo.Tests
{
	/// <summary>
	/// Calls between the phone window and sipp (scenarios in sipp/) whose media goes to this test's
	/// echo: it sends every RTP packet back and keeps them. The DirectSound stand-in captures a
	/// 400 Hz tone and writes what is played to a file.
	/// </summary>
	public class CallAudioTests : IDisposable
	{
		/// <summary>
		/// Both temp files are reused for every test of the instance.
		/// </summary>
		string capture = Path.GetTempFileName(), playback = Path.GetTempFileName();
		/// <summary>
		/// Port 0 lets the system pick a free loopback port; Start hands that port to sipp.
		/// </summary>
		UdpClient echo = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		List<byte[]> packets = new List<byte[]>();
		MainForm form;
		Softphone sp;
		Process sipp;

		public CallAudioTests()
		{
			// The tone's bytes follow a 44-byte header written next, whose size fields are
			// computed from tone.Length.
			byte[] tone = Audio.Bytes(Audio.Sine(400, 16000), 0, 16000);
			using (BinaryWriter w = new BinaryWriter(File.Create(capture)))
			{
				w.Write(new byte[] {82, 73, 70, 70}); w.Write(36 + tone.Length);
				w.Write(new byte[] {87, 65, 86, 69, 102, 109, 116, 32, 16, 0, 0, 0, 1, 0, 1, 0});
				w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
				w.Write(new byte[] {100, 97, 116, 97}); w.Write(tone.Length); w.Write(tone);
			}
			// These are set before Start creates MainForm.
			Environment.SetEnvironmentVariable("BELBEVO_CAPTURE_WAV", capture);
			Environment.SetEnvironmentVariable("BELBEVO_PLAYBACK_FILE", playback);
			// A background thread, so a blocked Receive does not keep the test process alive.
			new Thread(Echo) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			// sipp gets up to 10 seconds to finish its single call.
			if (!sipp.WaitForExit(10000))
				sipp.Kill();
			// Exit takes the phone's lock before the UA's, the BYE handler the other way round.
			for (int i = 0; i < 100 && sp.Call != null; i++)
				Thread.Sleep(50);
			Reflect.Call(form, "miExit_Click", null, EventArgs.Empty);
			echo.Close();
			Environment.SetEnvironmentVariable("BELBEVO_CAPTURE_WAV", null);
			Environment.SetEnvironmentVariable("BELBEVO_PLAYBACK_FILE", null);
		}

		/// <summary>
		/// Receives until Dispose closes the socket; the resulting exception ends the loop and is
		/// swallowed.
		/// </summary>
		void Echo()
		{
			IPEndPoint from = null;
			try
			{
				while (true)
				{
					byte[] p = echo.Receive(ref from);
					// Locked because Types and the key test read the list from the test thread
					// while this thread adds to it.
					lock (packets) packets.Add(p);
					// Each packet goes back to whoever sent it, so the phone receives its own
					// audio.
					echo.Send(p, p.Length, from);
				}
			}
			catch (Exception) { }
		}

		void Start(string codecs, string scenario)
		{
			// The codec list is stored before MainForm is built, so the new phone uses it.
			Reflect.FreshSettings().Codecs = codecs;
			form = new MainForm();
			sp = (Softphone)Reflect.Get(form, "sp");
			string dir = Path.GetDirectoryName(typeof(CallAudioTests).Assembly.Location);
			// sipp uses port 5070, runs one call, and gets the echo's port as mport. Only the
			// offer scenario is pointed at the phone's port 5060; the answer scenario waits for
			// the phone's call.
			ProcessStartInfo psi = new ProcessStartInfo("sipp", "-sf " + Path.Combine(dir, "../../../sipp/" + scenario) +
				" -p 5070 -m 1 -set mport " + ((IPEndPoint)echo.Client.LocalEndPoint).Port + " 127.0.0.1" + (scenario == "audio_offer.xml" ? ":5060" : ""));
			psi.UseShellExecute = false;
			psi.RedirectStandardInput = psi.RedirectStandardOutput = true;
			sipp = Process.Start(psi);
			// Gives sipp time to start before the test calls it.
			Thread.Sleep(300);
		}

		// Starts a call from the keypad in PC mode as the green button does; returns once connected.
		void Call()
		{
			// The mode button is switched to PC before the SIP address is typed.
			Reflect.Call(Reflect.Get(form, "mulitButton1"), "imgPc_Click", null, EventArgs.Empty);
			foreach (char c in "service@127.0.0.1:5070")
				((Display)Reflect.Get(form, "display")).Input = c;
			Reflect.Call(form, "callButton_Click", null, EventArgs.Empty);
			Connected();
		}

		void Connected()
		{
			// Polls for up to 5 seconds; the assertion fails if the call never connected.
			for (int i = 0; i < 100 && (sp.Call == null || !sp.Call.connected); i++)
				Thread.Sleep(50);
			Assert.True(sp.Call.connected);
		}

		/// <summary>
		/// Waits for sipp to end the call first, so every packet has arrived. Types are taken from
		/// the low seven bits of the second byte of each packet, the RTP payload type, and kept in
		/// first-seen order.
		/// </summary>
		List<int> Types()
		{
			Assert.True(sipp.WaitForExit(10000));
			List<int> types = new List<int>();
			lock (packets)
				foreach (byte[] p in packets)
					if (!types.Contains(p[1] & 0x7F))
						types.Add(p[1] & 0x7F);
			return types;
		}

		short[] Played()
		{
			byte[] b = File.ReadAllBytes(playback);
			// The first 44 bytes are skipped and the rest is read as 16-bit samples; an odd
			// trailing byte is ignored.
			short[] s = new short[(b.Length - 44) / 2];
			Buffer.BlockCopy(b, 44, s, 0, s.Length * 2);
			return s;
		}

		/// <summary>
		/// Each case pairs a codec setting string with the one payload type expected on the wire.
		/// </summary>
		[Theory]
		[InlineData("uLAW&GSM", 0)]
		[InlineData("aLAW&uLAW", 8)]
		[InlineData("!iLBC&GSM&uLAW", 3)]
		[InlineData("iLBC&uLAW", 97)]
		public void EchoedCallPlaysTheCapturedToneThroughTheFirstCodecOfTheSettings(string codecs, int type)
		{
			Start(codecs, "audio_answer.xml");
			Call();
			Assert.Equal(new List<int> {type}, Types());
			// The played audio must contain the 400 Hz tone with a correlation above 0.9.
			Assert.True(Audio.BestCorrelation(Audio.Sine(400, 1600), Played(), 4000) > 0.9);
		}

		[Fact]
		public void KeyFiveDuringACallSendsItsEventAndPlaysItsTone()
		{
			// The capture variable is cleared before the phone starts, so the tone file written in
			// the constructor is not named to it.
			Environment.SetEnvironmentVariable("BELBEVO_CAPTURE_WAV", null);
			Start("uLAW", "audio_answer.xml");
			Call();
			// The key is pressed once the call's audio flows.
			for (int i = 0; i < 100 && packets.Count == 0; i++)
				Thread.Sleep(20);
			Reflect.Call(form, "numberButton_Click", Reflect.Get(form, "fiveButton"), EventArgs.Empty);
			// Audio packets come first, then the key's event packets.
			Assert.Equal(new List<int> {0, 101}, Types());
			byte[] last = null;
			lock (packets)
				foreach (byte[] p in packets)
					if ((p[1] & 0x7F) == 101)
						last = p;
			// The first four payload bytes after the 12-byte header must be 5, 0xA0, and 1600 as a
			// big-endian 16-bit value.
			Assert.Equal(new byte[] {5, 0xA0, 1600 >> 8, 1600 & 0xFF}, new byte[] {last[12], last[13], last[14], last[15]});
			byte[] tone = new byte[3200];
			// 3200 bytes from the DTMF source are 1600 16-bit samples, the reference searched for
			// in the playback.
			new SIP.AudioStreams.DTMF('5', 1600).Read(tone, 0, tone.Length);
			short[] reference = new short[1600];
			Buffer.BlockCopy(tone, 0, reference, 0, tone.Length);
			short[] played = Played();
			Assert.True(Audio.BestCorrelation(reference, played, played.Length) > 0.9);
		}

		[Fact]
		public void IncomingOfferOfStaticFormatsIsAnsweredAndSentInTheSettingsOrderWithoutEvents()
		{
			Start("GSM&aLAW&uLAW", "audio_offer.xml");
			// Waits for sipp's incoming call to show up on the phone.
			for (int i = 0; i < 100 && sp.Call == null; i++)
				Thread.Sleep(50);
			// With a call waiting, the green button answers it.
			Reflect.Call(form, "callButton_Click", null, EventArgs.Empty);
			Connected();
			Reflect.Call(form, "numberButton_Click", Reflect.Get(form, "fiveButton"), EventArgs.Empty);
			// Only type 3 appears, so pressing the key during this call sent no event packets.
			Assert.Equal(new List<int> {3}, Types());
		}
	}
}
