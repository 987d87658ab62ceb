/*
 * Converts between A-law bytes and 16-bit linear samples, one byte per sample in each direction.
 * ToLinear expands each byte. The two FromLinear overloads take either shorts or little-endian
 * byte pairs, and compress each sample by finding its segment with Search.
 */
using System;
namespace RTP.Codecs
{
	public class ALaw : Codec
	{
		static byte SIGN_BIT = 0x80;      /* Sign bit for a A-law byte. */
		static byte QUANT_MASK =  15;	  /* Quantization field mask. */
		static byte SEG_SHIFT =   4;      /* Left shift for segment number. */
		static byte SEG_MASK = 0x70;      /* Segment field mask. */
		static short[] seg_end = new short[] {0xFF, 0x1FF, 0x3FF, 0x7FF,
			0xFFF, 0x1FFF, 0x3FFF, 0x7FFF};

		public bool Outbound() { return true; }
		public bool Inbound() { return true; }

		public short[] ToLinear(byte[] data)
		{
			short[] res;

			res = new short[data.Length];
			for(int i = 0; i < data.Length; i++)
			{
				res[i] = ToLinear(data[i]);
			}
			return res;
		}

		private short ToLinear(byte a_val)
		{
			int	t;
			int seg;
		
			// Undoes the alternate-bit inversion so the quantization and segment fields can be
			// read directly.
			a_val ^= 0x55;
			t = (a_val & QUANT_MASK) << 4;
			seg = (a_val & SEG_MASK) >> SEG_SHIFT;
			switch (seg)
			{
				case 0:
					t += 8;
					break;
				case 1:
					t += 0x108;
					break;
				default:
					t += 0x108;
					// Segments 2 to 7 double the base per step. For example, segment 3 with
					// quantization 0 gives 0x108 << 2 = 0x420.
					t <<= seg -1;
					break;
			}
			// In A-law a set sign bit means a positive value, so the magnitude is negated when the
			// bit is clear.
			return (short)((a_val & SIGN_BIT) != 0 ? t : -t);
		}

		public byte[] FromLinear(short[] data)
		{
			byte[] res;

			res = new byte[data.Length];
			for(int i = 0; i < data.Length; i++)
			{
				res[i] = FromLinear(data[i]);
			}
			return res;
		}

		public byte[] FromLinear(byte[] data)
		{
			byte[] res;

			res = new byte[data.Length / 2];
			for(int i = 0; i < res.Length; i++)
			{
				// The low byte comes first. An odd trailing byte is ignored, because res holds
				// Length/2 entries.
				short sample = (short)((data[i * 2 + 1] << 8) + data[i * 2]);
				res[i] = FromLinear(sample);
			}

			return res;
		}

		/// <summary>
		/// Returns the first segment whose upper bound holds val, or 8 when val is above 0x7FFF.
		/// </summary>
		static int Search(int val)
		{
			for (int i = 0; i < seg_end.Length; i++)
				if (val <= seg_end[i])
					return i;
			return seg_end.Length;
		}

		private static byte FromLinear(short sample)
		{
			byte	mask;
			byte	seg;
			byte	aval;
			short val = sample;

			if(val >= 0)
				mask = 0xD5;
			else
			{
				mask = 0x55;
				// A negative sample is mirrored to a positive magnitude less 8 before its segment
				// is looked up.
				val = (short)(-val - 8);
			}
	
			/* Convert the scaled magnitude to segment number. */
			seg = (byte)Search(val);
	
			if (seg >= 8) /* out of range, return maximum value. */
				return (byte)(0x7F ^ mask);
			else 
			{
				aval = (byte)(seg << SEG_SHIFT);
				if (seg < 2)
					aval |= (byte)((val >> 4) & QUANT_MASK);
				else
					aval |= (byte)((val >> (seg + 3)) & QUANT_MASK);
				return (byte)(aval ^ mask);
			}
		}

		public int ConvertedSize(int length)
		{
			return length * 2;
		}

		public int EncoderFrameSize()
		{
			return 160;
		}

		public bool Audio()
		{
			return true;
		}
	}
}
