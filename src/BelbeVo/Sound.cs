/*
 * Plays WAV files through the WinMM PlaySound call, either once for keypad beeps or as a repeating
 * ring. StartRing stops any earlier ring thread, stores the file and the interval, then starts
 * Ring on a background thread, which replays the file and sleeps until StopRing aborts it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using BelbeVo.Debug;

namespace BelbeVo
{
	//class that deals with handling various multimedia presets like ringtones..
	public class Sound
	{
		[DllImport("WinMM.dll")]
		public static extern bool PlaySound (byte[] wfname, int fuSound);

		private TimeSpan ts;		

		MyDebug D;


		public int 
			SND_SYNC = 0x0,
			SND_ASYNC = 0x1,
			SND_NODEFAULT= 0x2,
			SND_MEMORY = 0x4,
			SND_LOOP = 0x8,
			SND_NOSTOP = 0x10,
			SND_NOWAIT = 0x2000,
			SND_ALIAS = 0x10000,
			SND_ALIAS_ID = 0x110000,
			SND_FILENAME = 0x20000,
			SND_RESOURCE = 0x40004,
			SND_PURGE = 0x40,
			SND_APPLICATION = 0x80;

		private bool play = false;
		private string filename = null;

		private Thread ringThread = null;

		public Sound() {
			D = MyDebug.GetInstance();
		}


		//this should ring - async only...
		public void StartRing(string fname, int timeout) {
			// Stopping first keeps at most one ring thread per instance, so a new tone replaces
			// the old one.
			StopRing();
			this.filename = fname;
			this.ts = TimeSpan.FromMilliseconds(timeout);


			ringThread = new Thread(new ThreadStart(Ring));
			ringThread.IsBackground = true;
			ringThread.Start();
		}

		public void StopRing() {
			lock (this) {
				if (ringThread != null) {
				   D.Write("Killing thread 0x" + ringThread);
           ringThread.Abort();
				   ringThread = null;
				}
			}
		}


		//for keypad button sounds -for soft clients..
		public void Play (string wfname, int SoundFlags) {
			BelbeVo.Settings.RegistrySetting settings = BelbeVo.Settings.RegistrySetting.GetInstance();
			if (settings.KeyPressBeep) {
				// The ASCII bytes get a trailing NUL so the native call reads a terminated string.
				Byte[] nameByteArray = System.Text.Encoding.ASCII.GetBytes(wfname + "\0");
				Sound.PlaySound(nameByteArray, SoundFlags);
			}
		}

		public void Ring() {
			while (true ) {
				Byte[] nameByteArray = System.Text.Encoding.ASCII.GetBytes(filename + "\0");
				// SND_ASYNC returns at once, so the sleep sets the repeat period: a timeout of 700
				// replays every 0.7 s.
				Sound.PlaySound(nameByteArray, SND_FILENAME | SND_ASYNC);
				D.Write("playing "+filename);				
				Thread.Sleep(ts);
			}
		}
	}
}
