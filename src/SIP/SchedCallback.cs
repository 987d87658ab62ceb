namespace SIP
{
	/// <summary>
	/// What a SchedEvent runs when it is due; the scheduler calls it with the UA lock held.
	/// </summary>
	public interface SchedCallback
	{
		void Callback(object arg, Scheduler scheduler);
	}
}
