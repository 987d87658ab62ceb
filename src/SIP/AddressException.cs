/*
 * An exception whose Message returns the text passed to its constructor.
 */
using System;

namespace SIP
{
	public class AddressException: Exception
	{
		private string msg;
		
		public AddressException(string msg)
		{
			this.msg = msg;
		}
		
		public override string Message 
		{
			get
			{
				return msg;
			}
		}
	}
}
