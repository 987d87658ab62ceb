/*
 * Exception for RTCP errors; it also keeps its text in the public message field.
 */
using System;

namespace RTP
{
	public class RTCPException : Exception
	{
		public string message;

		public RTCPException(string message) : base(message)
		{
			this.message = message;
		}
	}
}
