/*
 * An immutable record of a missed SIP call that holds the display name and address as given, plus
 * the local time at which the object was built.
 */
using System;

namespace BelbeVo.Utils
{
	/// <summary>
	/// Summary description for MissedSIPCall.
	/// </summary>
	public class MissedSIPCall
	{
		private String displayName;
		private String address;
		private DateTime when;

		public MissedSIPCall(String dn, String ad)
		{
			displayName = dn;
			address = ad;
			// The time is taken at construction, so the object should be created when the call is
			// missed.
			when = DateTime.Now;		
		}

		public String DisplayName
		{
			get
			{
				return displayName;
			}
		}

		public String Address
		{
			get
			{
				return address;
			}
		}

		public DateTime When
		{
			get
			{
				return when;
			}
		}

	}
}
