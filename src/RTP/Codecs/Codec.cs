namespace RTP.Codecs
{
	/// <summary>
	/// An RTP payload codec: 16-bit linear samples to payload bytes and back.
	/// </summary>
	public interface Codec
	{
		bool Outbound();
		bool Inbound();
		short[] ToLinear(byte[] data);
		byte[] FromLinear(short[] data);
		/// <summary>
		/// Takes little-endian 16-bit samples as bytes.
		/// </summary>
		byte[] FromLinear(byte[] data);
		int ConvertedSize(int length);
		/// <summary>
		/// Samples in one encoded frame; RTPOutStream sends one frame a packet.
		/// </summary>
		int EncoderFrameSize();
		bool Audio();
	}
}
