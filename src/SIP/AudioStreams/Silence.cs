/*
 * A read-only stream of endless zero bytes. Read fills the requested range and returns the full
 * length, and Length reports Int64.MaxValue. Seek and Write throw NotSupportedException. CanWrite,
 * CanSeek, Length, the Position getter and SetLength print their own name to the console.
 */
using System;
using System.IO;

namespace SIP.AudioStreams
{
	public class Silence : Stream
	{
		public Silence()
		{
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
				Console.WriteLine("Length");
				// Mixer drops a stream when its Length is 0 or less, so this stream would never be
				// dropped there.
				return Int64.MaxValue;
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
		
		public override int Read(byte[] buf, int offset, int length)
		{
			for(int i = offset; i < offset + length; i++)
				buf[i] = 0;
				

			return length;
		}

		public override long Seek(long pos, SeekOrigin orig)
		{
			throw(new NotSupportedException());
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
