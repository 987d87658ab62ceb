namespace SIP
{
	/// <summary>
	/// The UA reports calls and registrations to the user interface through this.
	/// </summary>
	public interface UICallback
	{
		void OutboundRedirect(Call orig, Call redirected);
		void Connected(Call call);
		bool Ring(Call call);
		void Hangup(Call call);
		void OutboundProceeding(Call call, ResponseMessage res);
		void OutboundConnected(Call call);
		void OutboundTimeout(Call call);
		void OutboundCompleted(Call call, ResponseMessage res);
		void RegisterCompleted(string id, ResponseMessage res);
		void RegisterTimeout(string id);
		void Canceled(Call call);
	}
}
