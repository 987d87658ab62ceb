/*
 * Declares the delegate used for SIP state-change notifications and the small value type it
 * passes, which carries only a settable message string.
 */
using System;
using System.Windows.Forms;

#region SIPManager
#pragma warning disable 169
#pragma warning disable 168
namespace BelbeVo
{
	/// <summary>
	/// Summary description for SIPManager.
	/// </summary>
	internal delegate void SIPStateChangeHandler(object sender, SIPStateChangeEventArg arg);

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
