/*
 * Wraps a native Speex library with one encoder and one decoder, created in the constructor and
 * released by the finalizer. The constructor also asks the library for frame sizes and bitrates.
 * ToLinear decodes a packet through a float buffer into exactly decodeSize samples. The FromLinear
 * overloads turn shorts or little-endian byte pairs into floats. They encode these into a
 * 1024-byte scratch buffer and return as many bytes as the native call reports.
 */
using System.Runtime.InteropServices;
using SIP;

namespace RTP.Codecs
{
	public unsafe class Speex : Codec
	{
		/// <summary>
		/// Samples per frame, as reported by the native decoder and encoder. ToLinear output always
		/// has decodeSize entries, whatever the packet length.
		/// </summary>
		int decodeSize;
		int encodeSize;
		int decodeBitrate;
		int encodeBitrate;

		[DllImport("codec/speex.dll")]
		private static extern void * speex_new_decoder();

		[DllImport("codec/speex.dll")]
		private static extern void * speex_new_encoder();

		[DllImport("codec/speex.dll")]
		private static extern void speex_destroy_decoder(void * d);

		[DllImport("codec/speex.dll")]
		private static extern void speex_destroy_encoder(void * e);

		[DllImport("codec/speex.dll")]
		private static extern void speex_decode_wr(void * decoder, byte[] data, int len, float[] result);

		[DllImport("codec/speex.dll")]
		private static extern int speex_encode_wr(void * encoder, float[] data, byte[] result, int len);

		[DllImport("codec/speex.dll")]
		private static extern int speex_decode_frame_size(void * d);

		[DllImport("codec/speex.dll")]
		private static extern int speex_encode_frame_size(void * d);

		[DllImport("codec/speex.dll")]
		private static extern int speex_decode_bitrate(void * d);

		[DllImport("codec/speex.dll")]
		private static extern int speex_encode_bitrate(void * e);

		void * encoder = null;
		void * decoder = null;

		public Speex()
		{
			decoder = speex_new_decoder();
			decodeSize = speex_decode_frame_size(decoder);

			encoder = speex_new_encoder();
			encodeSize = speex_encode_frame_size(encoder);

			encodeBitrate = speex_encode_bitrate(encoder);
			decodeBitrate = speex_decode_bitrate(decoder);
		}

		~Speex()
		{
			if(encoder != null)
				speex_destroy_encoder(encoder);
			if(decoder != null)
				speex_destroy_decoder(decoder);
		}

		public short[] ToLinear(byte[] data)
		{
			float[] dec;
			short[] res;

			dec = new float[decodeSize];
			speex_decode_wr(decoder, data, data.Length, dec);
			res = new short[decodeSize];
			// Casting each float to short drops its fraction toward zero.
			for(int i = 0; i < decodeSize; i++)
				res[i] = (short)dec[i];
			return res;
		}

		public byte[] FromLinear(short[] data)
		{
			byte[] res;
			float[] ld;
			
			ld = new float[data.Length];
			byte[] buffer = new byte[1024];
			for(int i = 0; i < ld.Length; i++ )
			{
				ld[i] = data[i];
			}
			int size = speex_encode_wr(encoder, ld, buffer, buffer.Length);
			// The scratch buffer is returned as it is only when the encoder reports exactly 1024
			// bytes. Otherwise the first size bytes are copied into a new array.
			if(size != buffer.Length)
			{
				res = new byte[size];
				for(int i = 0; i < size; i++)
					res[i] = buffer[i];
			}
			else
				res = buffer;

			return res;
		}

		public byte[] FromLinear(byte[] data)
		{
			byte[] res;
			float[] ld;
			
			ld = new float[data.Length / 2];
			byte[] buffer = new byte[1024];
			for(int i = 0; i < ld.Length; i++ )
			{
				ld[i] = (short)(data[i * 2] + (data[i * 2 + 1] << 8));
			}
			int size = speex_encode_wr(encoder, ld, buffer, buffer.Length);
			if(size != buffer.Length)
			{
				res = new byte[size];
				for(int i = 0; i < size; i++)
					res[i] = buffer[i];
			}
			else
				res = buffer;

			return res;
		}
		public int EncoderFrameSize() { return encodeSize; }
		/// <summary>
		/// Estimates samples from encoded bytes at 38 bytes per 160 samples. For example, 76 bytes
		/// gives 320.
		/// </summary>
		public int ConvertedSize(int len) { return len * 160 / 38; }
		public bool Outbound() { return true; }
		public bool Inbound() { return true; }
		public bool Audio() { return true; }
	}
}
