// Stand-in for the DirectSound sound card API (assembly Microsoft.DirectX.DirectSound). This is
// not DirectX and drives no sound card: it has only the members that src/BelbeVo/Softphone.cs,
// src/SIP/AudioCapture.cs and src/SIP/AudioPlayback.cs call, and imitates the card with the clock.
//
// - CaptureBuffer: after Start, the capture cursor advances with the wall clock at the format's
//   byte rate and wraps at the buffer size. The bytes it passes over are filled with the next
//   bytes of the "data" chunk of the WAV file named by the environment variable
//   BELBEVO_CAPTURE_WAV (meant to be 8 kHz 16-bit mono PCM; other formats get a warning on stderr
//   and are copied as they are). Unset variable, missing file or end of file give silence.
// - Buffer: after Play, the play cursor advances the same way, and every byte it passes over is
//   appended to the file named by the environment variable BELBEVO_PLAYBACK_FILE (nothing is
//   written when it is unset). That file is a WAV file whose header (PCM in the buffer's format,
//   8 kHz 16-bit mono for AudioPlayback) has its sizes fixed up on every append, so it is valid
//   at any moment. It is created afresh, once per Buffer, when the cursor first moves.
// - Notify: when a cursor passes a notification offset, the event whose handle was given is set.
// - One background thread advances every running buffer about every 5 ms.
// Every buffer loops whatever flags are given. GetCurrentPosition returns the same value for both
// cursors, as there is no hardware between them.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.DirectX.DirectSound
{
	public enum CooperativeLevel
	{
		Priority = 2
	}

	public enum WaveFormatTag
	{
		Pcm = 1
	}

	public enum LockFlag
	{
		None = 0
	}

	public enum BufferPlayFlags
	{
		Looping = 1
	}

	public struct WaveFormat
	{
		public WaveFormatTag FormatTag { get; set; }
		public short Channels { get; set; }
		public int SamplesPerSecond { get; set; }
		public int AverageBytesPerSecond { get; set; }
		public short BlockAlign { get; set; }
		public short BitsPerSample { get; set; }
	}

	public struct BufferPositionNotify
	{
		public int Offset { get; set; }
		public IntPtr EventNotifyHandle { get; set; }
	}

	public class BufferDescription
	{
		public WaveFormat Format { get; set; }
		public int BufferBytes { get; set; }
		public bool ControlVolume { get; set; }
		public bool ControlPan { get; set; }
		public bool ControlFrequency { get; set; }
		public bool ControlPositionNotify { get; set; }
		public bool GlobalFocus { get; set; }
		public bool DeferLocation { get; set; }
		public bool CanGetCurrentPosition { get; set; }
	}

	public class CaptureBufferDescription
	{
		public WaveFormat Format { get; set; }
		public int BufferBytes { get; set; }
		public bool WaveMapped { get; set; }
	}

	public class Device
	{
		public Device()
		{
		}

		public void SetCooperativeLevel(Control owner, CooperativeLevel level)
		{
		}
	}

	public class Capture
	{
		public Capture()
		{
		}
	}

	/// <summary>
	/// Playback buffer; see the top of the file.
	/// </summary>
	public class Buffer
	{
		internal readonly Ring ring;

		public Buffer(BufferDescription desc, Device device)
		{
			ring = new PlaybackRing(desc.Format, desc.BufferBytes);
		}

		public void Play(int priority, BufferPlayFlags flags)
		{
			ring.Start();
		}

		public void Stop()
		{
			ring.Stop();
		}

		public void SetCurrentPosition(int newPosition)
		{
			lock( ring ) {
				ring.position = newPosition % ring.data.Length;
			}
		}

		public void GetCurrentPosition(out int playPosition, out int writePosition)
		{
			lock( ring ) {
				playPosition = writePosition = ring.position;
			}
		}

		/// <summary>
		/// Writes the bytes of a primitive array (byte[] or short[]), wrapping at the buffer end.
		/// </summary>
		public void Write(int bufferStartingLocation, Array data, LockFlag flag)
		{
			byte[] bytes = new byte[System.Buffer.ByteLength(data)];
			System.Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
			ring.CopyIn(bufferStartingLocation, bytes, bytes.Length);
		}

		/// <summary>
		/// Writes up to count bytes read from the stream, wrapping at the buffer end.
		/// </summary>
		public void Write(int bufferStartingLocation, Stream data, int count, LockFlag flag)
		{
			byte[] bytes = new byte[count];
			int done = 0, n;
			while( done < count && (n = data.Read(bytes, done, count - done)) > 0 ) {
				done += n;
			}
			ring.CopyIn(bufferStartingLocation, bytes, done);
		}
	}

	/// <summary>
	/// Capture buffer; see the top of the file.
	/// </summary>
	public class CaptureBuffer
	{
		internal readonly Ring ring;

		public CaptureBuffer(CaptureBufferDescription desc, Capture device)
		{
			ring = new CaptureRing(desc.Format, desc.BufferBytes);
		}

		public void Start(bool looping)
		{
			ring.Start();
		}

		public void Stop()
		{
			ring.Stop();
		}

		public void GetCurrentPosition(out int capturePosition, out int readPosition)
		{
			lock( ring ) {
				capturePosition = readPosition = ring.position;
			}
		}

		/// <summary>
		/// Returns count bytes from the offset on, wrapping at the buffer end; only byte is supported.
		/// </summary>
		public Array Read(int offset, Type returnedDataType, LockFlag flag, int count)
		{
			if( returnedDataType != typeof(byte) ) {
				throw new NotSupportedException("The DirectSound stand-in only reads bytes.");
			}
			byte[] bytes = new byte[count];
			lock( ring ) {
				for( int i = 0; i < count; i++ ) {
					bytes[i] = ring.data[(offset + i) % ring.data.Length];
				}
			}
			return bytes;
		}
	}

	public class Notify
	{
		private readonly Ring ring;

		public Notify(CaptureBuffer buffer)
		{
			ring = buffer.ring;
		}

		/// <summary>
		/// Offsets outside the buffer (such as a stop notification) are ignored.
		/// </summary>
		public void SetNotificationPositions(BufferPositionNotify[] positions)
		{
			Dictionary<IntPtr, EventWaitHandle> events = new Dictionary<IntPtr, EventWaitHandle>();
			EventWaitHandle[] table = new EventWaitHandle[ring.data.Length];
			foreach( BufferPositionNotify p in positions ) {
				if( p.Offset < 0 || p.Offset >= table.Length ) {
					continue;
				}
				EventWaitHandle ev;
				if( ! events.TryGetValue(p.EventNotifyHandle, out ev) ) {
					// There is no public way to set an event known only by its handle, so a wrapper
					// event takes the caller's handle; it does not own it and never closes it.
					ev = new EventWaitHandle(false, EventResetMode.AutoReset);
					SafeWaitHandle own = ev.SafeWaitHandle;
					ev.SafeWaitHandle = new SafeWaitHandle(p.EventNotifyHandle, false);
					own.Dispose();
					events[p.EventNotifyHandle] = ev;
				}
				table[p.Offset] = ev;
			}
			lock( ring ) {
				ring.notify = table;
			}
		}
	}

	/// <summary>
	/// Circular buffer whose cursor runs with the clock while started. Its members are used under
	/// lock on the instance; the clock thread takes the lock on the running list first.
	/// </summary>
	internal abstract class Ring
	{
		private static readonly List<Ring> running = new List<Ring>();
		private static Thread clockThread;

		internal readonly byte[] data;
		internal int position;
		internal EventWaitHandle[] notify;
		protected readonly WaveFormat format;
		private readonly int rate, align;
		private readonly Stopwatch clock = new Stopwatch();
		private long passed; // bytes passed since the clock was started

		protected Ring(WaveFormat format, int size)
		{
			this.format = format;
			data = new byte[size];
			align = Math.Max(1, (int)format.BlockAlign);
			rate = format.AverageBytesPerSecond > 0 ? format.AverageBytesPerSecond : format.SamplesPerSecond * align;
		}

		// The cursor has just passed data[offset] to data[offset + count - 1].
		protected abstract void Pass(int offset, int count);

		internal void CopyIn(int offset, byte[] bytes, int count)
		{
			lock( this ) {
				for( int i = 0; i < count; i++ ) {
					data[(offset + i) % data.Length] = bytes[i];
				}
			}
		}

		internal void Start()
		{
			lock( running ) {
				if( running.Contains(this) ) {
					return;
				}
				lock( this ) {
					passed = 0;
					clock.Restart();
				}
				running.Add(this);
				if( clockThread == null ) {
					clockThread = new Thread(new ThreadStart(Tick));
					clockThread.Name = "DirectSound stand-in clock";
					clockThread.IsBackground = true;
					clockThread.Start();
				}
			}
		}

		internal void Stop()
		{
			lock( running ) {
				if( running.Remove(this) ) {
					lock( this ) {
						Advance();
						clock.Stop();
					}
				}
			}
		}

		private static void Tick()
		{
			while( true ) {
				Thread.Sleep(5);
				lock( running ) {
					foreach( Ring r in running ) {
						lock( r ) {
							r.Advance();
						}
					}
				}
			}
		}

		// Moves the cursor to where the clock says it is, filling or draining the bytes on the way and
		// setting the events of the offsets passed.
		private void Advance()
		{
			long due = clock.Elapsed.Ticks * rate / TimeSpan.TicksPerSecond;
			due -= due % align;
			long left = due - passed;
			passed = due;
			while( left > 0 ) {
				int start = position;
				int count = (int)Math.Min(left, data.Length - start);
				Pass(start, count);
				position = (start + count) % data.Length;
				left -= count;
				if( notify != null ) {
					for( int i = start; i < start + count; i++ ) {
						if( notify[i] != null ) {
							notify[i].Set();
						}
					}
				}
			}
		}
	}

	internal class CaptureRing : Ring
	{
		private readonly byte[] samples; // the capture file's data chunk, empty for silence
		private int next;

		internal CaptureRing(WaveFormat format, int size) : base(format, size)
		{
			samples = ReadWavData(Environment.GetEnvironmentVariable("BELBEVO_CAPTURE_WAV"));
		}

		protected override void Pass(int offset, int count)
		{
			for( int i = offset; i < offset + count; i++ ) {
				data[i] = next < samples.Length ? samples[next++] : (byte)0;
			}
		}

		// Returns the bytes of the data chunk of a RIFF WAVE file; none when path is unset, the file
		// is missing or it is not a WAVE file.
		private static byte[] ReadWavData(string path)
		{
			if( string.IsNullOrEmpty(path) || ! File.Exists(path) ) {
				return new byte[0];
			}
			using( BinaryReader r = new BinaryReader(File.OpenRead(path)) ) {
				Stream s = r.BaseStream;
				string riff = s.Length < 12 ? "" : Id(r);
				s.Position = Math.Min(8, s.Length); // skips the RIFF size
				if( riff != "RIFF" || s.Length < 12 || Id(r) != "WAVE" ) {
					Console.Error.WriteLine("DirectSound stand-in: " + path + " is not a WAV file; capturing silence.");
					return new byte[0];
				}
				while( s.Position + 8 <= s.Length ) {
					string id = Id(r);
					long size = r.ReadUInt32();
					long end = s.Position + size + (size & 1);
					if( id == "fmt " && size >= 16 ) {
						int tag = r.ReadInt16(), channels = r.ReadInt16(), rate = r.ReadInt32();
						r.ReadInt32();
						r.ReadInt16();
						int bits = r.ReadInt16();
						if( tag != 1 || channels != 1 || rate != 8000 || bits != 16 ) {
							Console.Error.WriteLine("DirectSound stand-in: " + path + " is not 8 kHz 16-bit mono PCM; its bytes are used as they are.");
						}
					} else if( id == "data" ) {
						return r.ReadBytes((int)Math.Min(size, s.Length - s.Position));
					}
					s.Position = end;
				}
			}
			Console.Error.WriteLine("DirectSound stand-in: " + path + " has no data chunk; capturing silence.");
			return new byte[0];
		}

		private static string Id(BinaryReader r)
		{
			return Encoding.ASCII.GetString(r.ReadBytes(4));
		}
	}

	internal class PlaybackRing : Ring
	{
		private string path = Environment.GetEnvironmentVariable("BELBEVO_PLAYBACK_FILE");
		private FileStream file;

		internal PlaybackRing(WaveFormat format, int size) : base(format, size)
		{
		}

		protected override void Pass(int offset, int count)
		{
			if( string.IsNullOrEmpty(path) ) {
				return;
			}
			try {
				if( file == null ) {
					file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
				}
				file.Seek(0, SeekOrigin.End);
				if( file.Length == 0 ) {
					file.Write(new byte[44], 0, 44);
				}
				file.Write(data, offset, count);
				WriteHeader((int)file.Length - 44);
				file.Flush();
			} catch( IOException e ) {
				Console.Error.WriteLine("DirectSound stand-in: cannot write " + path + ": " + e.Message);
				path = null;
			} catch( UnauthorizedAccessException e ) {
				Console.Error.WriteLine("DirectSound stand-in: cannot write " + path + ": " + e.Message);
				path = null;
			}
		}

		// 44-byte header of a PCM WAV file holding dataBytes bytes.
		private void WriteHeader(int dataBytes)
		{
			BinaryWriter w = new BinaryWriter(file);
			file.Seek(0, SeekOrigin.Begin);
			w.Write(Encoding.ASCII.GetBytes("RIFF"));
			w.Write(36 + dataBytes);
			w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			w.Write(16);
			w.Write((short)1);
			w.Write(format.Channels);
			w.Write(format.SamplesPerSecond);
			w.Write(format.SamplesPerSecond * format.BlockAlign);
			w.Write(format.BlockAlign);
			w.Write(format.BitsPerSample);
			w.Write(Encoding.ASCII.GetBytes("data"));
			w.Write(dataBytes);
			w.Flush();
		}
	}
}
