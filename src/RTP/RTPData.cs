namespace RTP
{
	/// <summary>
	/// Holder class for a deserialized RTP packet.
	/// </summary>
	public class RTPData {
		public uint seq, ts;
		public short[] data;
		public RTPPacket pkt;
		public int consumed;

		public ulong 
			delivery,
			received;


		public RTPData(RTPPacket pkt, short[] data, uint seqWrap) {
			this.pkt = pkt;
			this.data = data;
			// This is done because the server might restart and we will have an unfortunate sequence number.
			// We can then assume that r_seq will be grater then l_seq. This will introduce problems when
			// r_seq wraps around at max (65k), therefore we catch this problem by simply adding an additional
			// 16 bits as a counter.
			this.seq = pkt.seq + seqWrap * 65536;
			// It may be useful to save additional data in this packet as well for jitter buffering
			this.ts = pkt.timestamp;
			this.consumed = 0;
		}
	}
}
