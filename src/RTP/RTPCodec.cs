/*
 * Holds the codec negotiated for a session: separate inbound and outbound payload type numbers,
 * the codec object that converts samples, and the encoding name, clock rate and channel count.
 */
using RTP.Codecs;

namespace RTP
{
	/// <summary>
	/// RTP Session codec information
	/// </summary>
	public class RTPCodec
	{
		public int inboundType;
		public int outboundType;
		public Codec codec;
		public string encoding;
		public int freq;
		public int channels;

		public RTPCodec(int inboundType, int outboundType, Codec codec, string encoding, int freq, int channels)
		{
			this.inboundType = inboundType;
			this.outboundType = outboundType;
			this.codec = codec;
			this.encoding = encoding;
			this.freq = freq;
			this.channels = channels;
		}
	}
}
