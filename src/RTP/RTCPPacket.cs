namespace RTP
{
	/// <summary>
	/// One RTCP packet of a compound datagram (RFC 3550 6.4): its header and its body.
	/// </summary>
	public class RTCPPacket
	{
		public enum RTCPType
		{
			SR = 200,
			RR = 201,
			SDES = 202,
			BYE = 203,
			APP = 204
		}

		public RTCPType type;
		public int count;
		public uint ssrc;
		public byte[] body;

		/// <summary>
		/// Parses the packet at off and moves off past it; a packet that does not fit in len
		/// throws RTCPException.
		/// </summary>
		public static RTCPPacket Parse(byte[] data, ref int off, int len)
		{
			if (len - off < 8) {
				throw new RTCPException("Short RTCP packet: " + (len - off) + " bytes");
			}
			if ((data[off] >> 6) != 2) {
				throw new RTCPException("Invalid RTCP version " + (data[off] >> 6));
			}
			int size = (((data[off + 2] << 8) + data[off + 3]) + 1) * 4;
			if (off + size > len) {
				throw new RTCPException("RTCP length " + size + " past the datagram");
			}
			RTCPPacket pkt = new RTCPPacket();
			pkt.count = data[off] & 0x1F;
			pkt.type = (RTCPType)data[off + 1];
			pkt.ssrc = ((uint)data[off + 4] << 24) + ((uint)data[off + 5] << 16) +
				((uint)data[off + 6] << 8) + (uint)data[off + 7];
			pkt.body = new byte[size - 8];
			System.Array.Copy(data, off + 8, pkt.body, 0, size - 8);
			off += size;
			return pkt;
		}
	}
}
