/*
 * An exception that carries its text in the public error field rather than in Message.
 */
using System;

namespace SIP
{
	public class InvalidSDP : Exception
	{
		public string error;

		public InvalidSDP(string error)
		{
			this.error = error;
		}
	}
}
