/*
 * Holds one registration's URI, attempt count, state and times; a new one starts at state -1 with
 * no scheduled event (schedId -1).
 */
using System;

namespace SIP
{
	public class Registration
	{
		public string uri;
		public int registrations; // number of registration attempts
		public int state;
		public DateTime first;
		public DateTime last;
		public DateTime next;	// next expected registration
		public int schedId;

		public Registration(string uri)
		{
			this.uri = uri;
			this.state = -1;
			this.registrations = 0;
			schedId = -1;
		}
	}
}
