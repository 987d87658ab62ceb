namespace RTP
{
	/// <summary>
	/// Where RTPInputStream delivers decoded audio.
	/// </summary>
	public interface RTPCallback
	{
		void DataDelivery(short[] data);
		/// <summary>
		/// Samples queued and not yet played.
		/// </summary>
		int BufferSize();
		/// <summary>
		/// Samples the player wants queued ahead.
		/// </summary>
		int BufferDelay();
	}
}
