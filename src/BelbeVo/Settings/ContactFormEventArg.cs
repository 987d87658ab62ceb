using System;

namespace BelbeVo.Settings
{
	internal delegate void ContactFormHandler(object sender, ContactFormEventArg arg);

	/// <summary>
	/// The number a contact's context menu hands to the phone's display.
	/// </summary>
	internal class ContactFormEventArg : EventArgs
	{
		private string number = string.Empty;

		public string Number
		{
			get { return number; }
			set { number = value; }
		}
	}
}
