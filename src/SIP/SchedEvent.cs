/*
 * One scheduled job: its id, due time, callback and argument.
 */
using System;

namespace SIP
{
	public class SchedEvent
	{
		public int id;
		public DateTime when;
		public SchedCallback callback;
		public object arg;
	}
}
