using System;

namespace SIP
{
	/// <summary>
	/// Retransmission timers; the constants are in milliseconds.
	/// </summary>
	public abstract class Timer
	{
		public static int T1 = 500; // initial timeout
		public static int T2 = 4000; // maximum timeout
		public static int T4 = 5000; // lifetime of a message state

		protected Timer()
		{
		}

		public abstract DateTime Next();
		public abstract bool Expired();
	}
		
	public class ExpNonExpireTimer : Timer
	{
		public int current;
		public int roof;

		// Exponential timer that scales up but never expires
		public ExpNonExpireTimer(int start, int roof)
		{
			current = start;
			this.roof = roof;
		}

		public override bool Expired()
		{
			return false;
		}

		/// <summary>
		/// The delay doubles per call up to the roof, then stays at the roof: with 500 and 4000 it
		/// gives 500, 1000, 2000, 4000, 4000, and with 3000 and 4000 it gives 3000, 4000, 4000.
		/// </summary>
		public override DateTime Next()
		{
			DateTime res = DateTime.Now.AddMilliseconds(current);
			if( current < roof ) {
				current = Math.Min(current * 2, roof);
			} else {
				current = roof;
			}
			return res;
		}
	}

	public class ExpExpireTimer : Timer
	{
		public int current;
		public int expire;

		public ExpExpireTimer(int start, int expire)
		{
			current = start;
			this.expire = expire;
		}

		/// <summary>
		/// Doubles without a cap; with start 500 and expire 32000 the delays are 500 through 16000,
		/// then Expired is true after the 16000 step.
		/// </summary>
		public override DateTime Next()
		{
			DateTime res = DateTime.Now.AddMilliseconds(current);
			current = current * 2;
			return res;
		}

		public override bool Expired()
		{
			return current >= expire;
		}
	}

	public class SingleTimer : Timer
	{
		public DateTime when;
		public SingleTimer(int ms)
		{
			when = DateTime.Now.AddMilliseconds(ms);
		}

		public override DateTime Next()
		{
			return when;
		}

		public override bool Expired()
		{
			return DateTime.Now >= when;
		}
	}
}
