/*
 * A placeholder codec for telephone events: it reports no inbound, outbound or audio use, returns
 * null from every conversion and zero for every size.
 */
namespace RTP.Codecs
{
	public class TelephoneEvent : Codec
	{
		public bool Outbound() { return false; }
		public bool Inbound() { return false; }

		public short[] ToLinear(byte[] data)
		{
			return null;
		}

		public byte[] FromLinear(short[] data)
		{
			return null;
		}

		public byte[] FromLinear(byte[] data)
		{
			return null;
		}
		public int EncoderFrameSize() 
		{
			return 0;
		}

		public int ConvertedSize(int length)
		{
			return 0;
		}

		public bool Audio()
		{
			return false;
		}
	}
}
