/*
 * Mixes several 16-bit little-endian streams into one read-only stream. The streams sit in a list
 * guarded by a lock. AddStream, RemoveStream, ClearStreams, Length and Read all take that lock, so
 * streams can be changed from another thread while reading. Length is the shortest remaining
 * length, or Int32.MaxValue when the list is empty.
 */
using System;
using System.IO;
using System.Collections;

namespace SIP.AudioStreams
{
	public class Mixer : Stream
	{
		ArrayList streams;
		Silence  silence;

		public Mixer()
		{
			streams = new ArrayList();
			silence = new Silence();
		}

		public void AddStream(Stream newStream)
		{
			lock(streams)
			{
				streams.Add(newStream);
			}
		}

		public void RemoveStream(Stream stream)
		{
			lock(streams)
			{
				streams.Remove(stream);
			}
		}

		public void ClearStreams()
		{
			lock(streams)
			{
				while(streams.Count > 0)
					streams.RemoveAt(0);
			}
		}

		public override bool CanWrite
		{
			get
			{
				Console.WriteLine("CanWrite");
				return false; 
			}
		}

		public override bool CanSeek
		{
			get
			{
				Console.WriteLine("CanSeek");
				return false; 
			}
		}
		public override bool CanRead
		{
			get { return true; }
		}

		public override long Length
		{
			get {
				int shortest;
				shortest = Int32.MaxValue;
				lock(streams)
				{
					for(int i = 0; i < streams.Count; i++)
					{
						if(((Stream)streams[i]).Length < shortest)
                            shortest = (int)((Stream)streams[i]).Length;
					}
				}
				return shortest;
			}
		}

		public long RealLength
		{
			get { return Int32.MaxValue; }
		}

		public override long Position
		{
			set{	;	}
			get	{
				Console.WriteLine("Position");
				return 0; }
		}

		public override void Flush()
		{
			return;
		}
		
		public override long Seek(long pos, SeekOrigin orig)
		{
			throw(new NotSupportedException());
		}

		/// <summary>
		/// Sums the 16-bit samples of every stream, clamped to the short range; a stream that has
		/// nothing left is dropped. With no streams this reads silence.
		/// </summary>
		public override int Read(byte[] buf, int offset, int length)
		{
			int[] sum = new int[length / 2];
			byte[] tmp = new byte[length];
			lock(streams)
			{
				// Iterating backwards lets RemoveAt drop a stream without skipping the next one.
				for(int i = streams.Count - 1; i >= 0; i--)
				{
					Stream s = (Stream)streams[i];
					int n = s.Read(tmp, 0, length);
					// Only whole byte pairs that a stream actually returned are summed. A short
					// read leaves the rest of its contribution at zero.
					for(int j = 0; j + 1 < n; j += 2)
						sum[j / 2] += (short)(tmp[j] | (tmp[j + 1] << 8));
					if(s.Length <= 0)
						streams.RemoveAt(i);
				}
			}
			for(int j = 0; j < sum.Length; j++)
			{
				// Example: two streams at 20000 each sum to 40000, which is clamped to 32767.
				int v = Math.Max(-32768, Math.Min(32767, sum[j]));
				buf[offset + j * 2] = (byte)(v & 0xFF);
				buf[offset + j * 2 + 1] = (byte)((v >> 8) & 0xFF);
			}
			// The full requested length is reported even when every stream returned fewer bytes.
			return length;
		}

		public override void Write(byte[] buf, int offset, int length)
		{
			throw(new NotSupportedException());
		}

		public override void SetLength(long len)
		{
			Console.WriteLine("SetLength");
		}
	}
}
