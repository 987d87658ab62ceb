/*
 * Wraps a native iLBC library with one decoder and one encoder, both freed by the finalizer
 * through iLBC_Free. ToLinear splits its input into 50-byte frames and decodes each into 240 float
 * samples, truncated to shorts. FromLinear encodes exactly one 240-sample frame into 50 bytes,
 * taking it as shorts or as 480 little-endian bytes. It logs and returns null for any other size.
 */
using System.Runtime.InteropServices;
using SIP;

namespace RTP.Codecs
{
	public unsafe class iLBC : Codec
	{
		[DllImport("codec/iLBC.dll")]
		private static extern void *  iLBC_Free(void * p);

		[DllImport("codec/iLBC.dll")]
		private static extern void * iLBC_NewDecoder();

		[DllImport("codec/iLBC.dll")]
		private static extern void * iLBC_NewEncoder();

		[DllImport("codec/iLBC.dll")]
		private static extern void iLBC_decode(float[] decblock, byte[] bytes, void * iLBCdec_inst, int mode);
		[DllImport("codec/iLBC.dll")]
		private static extern void iLBC_encode(byte[] bytes, float[] block, void *iLBCenc_inst);

		/// <summary>
		/// Native state handles owned by this instance for its whole lifetime.
		/// </summary>
		void * encoder = null;
		void * decoder = null;

		public iLBC()
		{
			decoder = iLBC_NewDecoder();
			encoder = iLBC_NewEncoder();
		}

		~iLBC()
		{
			if(encoder != null)
				iLBC_Free(encoder);
			if(decoder != null)
				iLBC_Free(decoder);
		}

		public short[] ToLinear(byte[] data)
		{
			// A single float buffer is reused for every frame, and its contents are copied out
			// before the next decode.
			float[] dec = new float[240];
			short[] res;
			// Empty input passes this check and yields an empty array.
			if(data.Length % 50 != 0)
			{
				SIP.Logger.Debug("Need data multiple of 50");
				return null;
			}

			// Mode 1 is passed to the native decoder. Each 50-byte frame gives 240 samples.
			int n = data.Length / 50;
			byte[] frame = new byte[50];
			res = new short[240 * n];
			for(int f = 0; f < n; f++)
			{
				System.Array.Copy(data, f * 50, frame, 0, 50);
				iLBC_decode(dec, frame, decoder, 1);
				for(int i = 0; i < 240; i++)
					res[f * 240 + i] = (short)dec[i];
			}
			return res;
		}

		public int ConvertedSize(int s)
		{
			// Estimates samples from encoded bytes. For example, 100 bytes gives 100 * 240 / 50 =
			// 480.
			return s * 240 / 50;
		}

		public byte[] FromLinear(byte[] data)
		{
			byte[] res;
			float[] temp;

			temp = new float[240];
			res = new byte[50];

			if(data.Length != 480)
			{
				SIP.Logger.Debug("Can only decode frames of 240 16-bit words");
				return null;
			}

			for(int i = 0; i < data.Length /2; i++)
			{
				short val = (short)((data[i * 2 + 1] << 8) + data[i * 2]);
				temp[i] = val;
			}

			iLBC_encode(res, temp, encoder);
			return res;
		}

		public byte[] FromLinear(short[] data)
		{
			byte[] res;
			float[] temp;

			temp = new float[240];
			res = new byte[50];

			if(data.Length != 240)
			{
				SIP.Logger.Debug("Can only decode frames of 240 16-bit words");
				return null;
			}

			for(int i = 0; i < data.Length; i++)
				temp[i] = data[i];

			iLBC_encode(res, temp, encoder);
			return res;
		}

		public int EncoderFrameSize() { return 240; }
		public bool Inbound() { return true;}
		public bool Outbound() { return true; }
		public bool Audio() { return true; }
	}
}
