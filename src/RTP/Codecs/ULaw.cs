/*
 * Converts between mu-law bytes and 16-bit linear samples, one byte per sample. ToLinear works
 * byte by byte. The FromLinear overloads take either shorts or little-endian byte pairs. Encoding
 * adds BIAS before finding the segment, and decoding subtracts it again.
 */
using System;

namespace RTP.Codecs
{
	public class ULaw : Codec
	{
		static byte SIGN_BIT = 0x80;
		static byte QUANT_MASK = 0xf;
		static byte SEG_SHIFT = 4;
		static byte SEG_MASK = 0x70;
		static byte BIAS = 0x84;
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

		private short ToLinear(byte u_val)
		{
			int		t;

			/* Complement to obtain normal u-law value. */
			u_val = (byte)~u_val;

			/*
			 * Extract and bias the quantization bits. Then
			 * shift up by the segment number and subtract out the bias.
			 */
			t = ((u_val & QUANT_MASK) << 3) + BIAS;
			// Example: the input 0xFF complements to 0x00, so t = 0x84 at segment 0, and the
			// result is 0x84 - BIAS = 0.
			t <<= ((u_val & SEG_MASK) >> SEG_SHIFT);

			return (short)((u_val & SIGN_BIT) != 0 ? (BIAS - t) : (t - BIAS));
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
				short sample = (short)((data[i * 2 + 1] << 8) + data[i * 2]);
				res[i] = FromLinear(sample);
			}

			return res;
		}

		static int Search(int val)
		{
			for (int i = 0; i < seg_end.Length; i++)
				if (val <= seg_end[i])
					return i;
			return seg_end.Length;
		}

		private static byte FromLinear(short sample)
		{
			short		mask;
			byte	seg;
			byte	aval;
			int val = sample;

			if(val < 0)
			{
				// A negative sample is made positive and biased in one step. Mask 0x7F leaves the
				// sign bit of the output clear.
				val = BIAS - val;
				mask = 0x7F;
			}
			else
			{
				val += BIAS;
				mask = 0xFF;
			}

			/* Convert the scaled magnitude to segment number. */
			seg = (byte)Search(val);
	
			if (seg >= 8) /* out of range, return maximum value. */
				return (byte)(0x7F ^ mask);
			else 
			{
				// Keeps the four quantization bits just above the segment's base. For example,
				// sample 0 biases to 0x84, which falls in segment 0 with quantization (0x84 >> 3)
				// & 0xF = 0, and 0xFF ^ 0 gives 0xFF.
				aval = (byte)((seg << SEG_SHIFT) | ((val >> (seg + 3)) & QUANT_MASK));
				return (byte)(mask ^ aval);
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
