using System;
using SIP.Components;
using SIP.Components.RtpSession.RTCP.Message;
using SIP.Components.RtpSession.RTP;
using SIP.Message;
using SIP.Message.Header;
using SIP.Utils;
using SIP.Components.RtpSession.RTP.Send;
using System.Windows.Forms;

#region SIPManager
#pragma warning disable 169
#pragma warning disable 168
namespace BelbeVo
{
	/// <summary>
	/// Summary description for SIPManager.
	/// </summary>
	struct SIPStateChangeEventArg 
	{
		String message;

		public String Message 
		{
			get 
			{
				return this.message;
			}
			set 
			{
				this.message = value;
			}
		}
	}
}
#pragma warning restore 169
#pragma warning restore 168
#endregion
