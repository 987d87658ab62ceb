using System;
using System.Globalization;

namespace BelbeVo.Settings
{
	/// <summary>
	/// The trial period, kept (encrypted) in RegistrySetting.Expire.
	/// </summary>
	internal class Licence
	{
		/// <summary>
		/// Returns the licence date that applies: the stored one, or on the first run the
		/// candidate, which is then stored. A damaged record means the time is up.
		/// </summary>
		public static DateTime createLicenceReg(DateTime candidate)
		{
			RegistrySetting settings = RegistrySetting.GetInstance();
			string stored = settings.Expire;
			if (stored == null)
			{
				return DateTime.MinValue;
			}
			if (stored.Length == 0)
			{
				settings.Expire = candidate.ToString("o", CultureInfo.InvariantCulture);
				return candidate;
			}
			DateTime expire;
			if (!DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out expire))
			{
				return DateTime.MinValue;
			}
			return expire;
		}
	}
}
