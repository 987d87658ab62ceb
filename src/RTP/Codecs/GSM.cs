/*
 * Wraps a native GSM library. The constructor creates separate decoder and encoder states, and the
 * finalizer destroys them. ToLinear decodes 33-byte frames into 160 samples each. It returns null
 * on a bad length or a nonzero decode result. The FromLinear overloads encode exactly one
 * 160-sample frame into 33 bytes, taking it either as shorts or as 320 little-endian bytes.
 */
using System;
using System.Runtime.InteropServices;
using SIP;

namespace RTP.Codecs
{
	public unsafe class GSM : Codec
	{
		[DllImport("codec/gsm.dll")]
		private static extern void * gsm_create();

		[DllImport("codec/gsm.dll")]
		private static extern void gsm_destroy(void * p);

		[DllImport("codec/gsm.dll")]
		private static extern void gsm_encode(void * vars, short[] signal, byte[] data);

		[DllImport("codec/gsm.dll")]
		private static extern int gsm_decode(void * vars, byte[] data, short[] signal);

		/// <summary>
		/// Native state handles that this instance owns and reuses for every frame it converts.
		/// </summary>
		void * encoder = null;
		void * decoder = null;

		public GSM()
		{
			decoder = gsm_create();
			encoder = gsm_create();
		}

		~GSM()
		{
			if(encoder != null)
				gsm_destroy(encoder);
			if(decoder != null)
				gsm_destroy(decoder);
		}

		public short[] ToLinear(byte[] data)
		{
			short[] res;

			// Input must be one or more whole 33-byte frames. Any other length yields null.
			if(data.Length == 0 || data.Length % 33 != 0)
			{
				SIP.Logger.Debug("Need data multiple of 33");
				return null;
			}
			int n;
			n = data.Length / 33;

			res = new short[160 * n];
			// Several frames are copied one at a time through a 33-byte buffer, so each native
			// call sees a single frame. A lone frame is decoded straight into res.
			if(n > 1)
			{
				short[] temp = new short[160];
				byte[] frame = new byte[33];
				for(int i = 0; i < n; i++)
				{
					Array.Copy(data, i * 33, frame, 0, 33);
					if(gsm_decode(decoder, frame, temp) != 0)
					{
						SIP.Logger.Debug("Failed to decode GSM data");
						return null;
					}
					temp.CopyTo(res, i * 160);
				}
			}
			else
			{
				if(gsm_decode(decoder, data, res) != 0)
				{
					SIP.Logger.Debug("Failed to decode GSM data");
					return null;
				}
			}
			return res;
		}

		public int ConvertedSize(int s)
		{
			// Estimates decoded samples from encoded bytes. For example, 66 bytes gives 66 * 160 /
			// 33 = 320.
			return s * 160 / 33;
		}

		public byte[] FromLinear(byte[] data)
		{
			byte[] res;
			short[] temp;

			temp = new short[160];
			res = new byte[33];

			if(data.Length != 320)
			{
				SIP.Logger.Debug("Can only decode frames of 160 16-bit words");
				return null;
			}

			for(int i = 0; i < res.Length; i++)
				res[i] = 0;

			for(int i = 0; i < data.Length /2; i++)
			{
				temp[i] = (short)((data[i * 2 + 1] << 8) + data[i * 2]);
			}

			gsm_encode(encoder, temp, res);
			return res;
		}

		public byte[] FromLinear(short[] data)
		{
			byte[] res;

			res = new byte[33];

			if(data.Length != 160)
			{
				SIP.Logger.Debug("Can only decode frames of 160 16-bit words");
				return null;
			}
			
			gsm_encode(encoder, data, res);
			return res;
		}

		public int EncoderFrameSize() { return 160; }
		public bool Inbound() { return true;}
		public bool Outbound() { return true; }
		public bool Audio() { return true; }
	}
}
