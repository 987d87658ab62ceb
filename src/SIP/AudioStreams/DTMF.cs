/*
 * Generates a dual tone as a read-only stream of 16-bit little-endian samples. The constructor
 * takes the two frequencies directly, or picks them from a keypad character and throws for any
 * other character. Read produces samples until the given count runs out, and returns zeros on
 * every later call.
 */
using System;
using System.IO;

namespace SIP.AudioStreams
{
	public class DTMF : Stream
	{
		int pos;
		int freq1, freq2;
		int samples;

		public DTMF(int freq1, int freq2, int samples)
		{
			pos = 0;
			this.samples = samples;
			this.freq1 = freq1;
			this.freq2 = freq2;
		}

		public DTMF(char c, int samples)
		{
			pos = 0;
			this.samples = samples;
			switch(c)
			{
				case '1':
					freq1 = 1209;
					freq2 = 697;
					break;
				case '2':
					freq1 = 1336;
					freq2 = 697;
					break;
				case '3':
					freq1 = 1477;
					freq2 = 697;
					break;
				case 'A':
					freq1 = 1633;
					freq2 = 697;
					break;
				case '4':
					freq1 = 1209;
					freq2 = 770;
					break;
				case '5':
					freq1 = 1336;
					freq2 = 770;
					break;
				case '6':
					freq1 = 1477;
					freq2 = 770;
					break;
				case 'B':
					freq1 = 1633;
					freq2 = 770;
					break;
				case '7':
					freq1 = 1209;
					freq2 = 852;
					break;
				case '8':
					freq1 = 1336;
					freq2 = 852;
					break;
				case '9':
					freq1 = 1477;
					freq2 = 852;
					break;
				case 'C':
					freq1 = 1633;
					freq2 = 852;
					break;
				case '*':
					freq1 = 1209;
					freq2 = 941;
					break;
				case '0':
					freq1 = 1336;
					freq2 = 941;
					break;
				case '#':
					freq1 = 1477;
					freq2 = 941;
					break;
				case 'D':
					freq1 = 1633;
					freq2 = 941;
					break;
				default:
					throw(new Exception("Unsupported DTMF"));
			}
		}

		public override bool CanWrite
		{
			get	{	return false; }
		}

		public override bool CanSeek
		{
			get	{	return false; }
		}

		public override bool CanRead
		{
			get	{	return true; }
		}

		public override long Length
		{
			// Counts samples, not bytes. A fresh stream of 800 samples reports 800 here, though
			// Read yields 1600 bytes.
			get {	return samples - pos; }
		}

		public long RealLength
		{
			get { return samples; }
		}

		public override long Position
		{
			set {	;	}
			get	{  return 0; }
		}

		public override void Flush()
		{			
		}
		
		public override int Read(byte[] buf, int offset, int length)
		{
			// Once the tone is exhausted, the buffer is zero-filled and the full length is
			// returned, so a caller never sees end of stream.
			if(pos >= samples)
			{
				int i;
				for(i = 0; i < length; i++)
					buf[offset + i] = 0;

				return i;
			}

			if(length % 2 != 0)
			{
				throw(new Exception("Need word aligned reads"));
			}
			int x;
			x = 0;
			// Stops early when the samples run out, so x can be less than length.
			while(x < length && pos < samples)
			{
				double pv1, pv2;
				double fv;
				int it;
			
				// Phase pos * pi * f / 4000 equals 2 * pi * f * pos / 8000, which places the
				// samples at 8000 per second.
				pv1 = pos * Math.PI * freq1 / 4000;
				pv2 = pos * Math.PI * freq2 / 4000;
				fv = Math.Sin(pv1) + Math.Sin(pv2);
				// Two sines sum to at most 2 in magnitude, so the scaled value stays within
				// ±16382.
				it = (int)(8191 * fv);
				if(it > 32767)
					it = 32767; 
				else if(it < -32768)
					it = -32768; 
				buf[offset + x++] = (byte)(it & 0xFF);
				buf[offset + x++] = (byte)((it >> 8) & 0xFF);
				pos++;
			}
			return x;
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
		}
	}
}
