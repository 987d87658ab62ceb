namespace SIP
{
	/// <summary>
	/// Logger compares the int values: a message is shown when its level is at or above the
	/// current one.
	/// </summary>
	public enum LogLevel
	{
		ERROR,
		NOTICE,
		INFO,
		WARN
	}
}
