using System;
using System.Web.Services.Protocols;

using BelbeVo.com.welvotec.www;

namespace BelbeVo.Settings
{
	internal class WebServiceHandler
	{
		static WebServiceHandler instance;
		ServiceService welvotec;

		public static WebServiceHandler GetInstance() {
			if (instance == null) {
				instance = new WebServiceHandler();
			}
			return instance;
		}

		private WebServiceHandler() {
			welvotec = new ServiceService();
		}
		/// <summary>
		/// Maps service fault messages to user text. An unknown message is returned as it is, so
		/// the failure is not taken for a success.
		/// </summary>
		private string parseSoapException(string message) {
			switch (message) {
				case "com.welvotec.SystemFailure":
					return "System failure, try again later.";
				case "com.welvotec.InvalidPhoneNumber":
					return "Invalid number, please try again.";
				case "com.welvotec.DuplicateUser":
					return "This address is already registered!";
				case "com.welvotec.InvalidEmail":
					return "Invalid email format.";
				case "com.welvotec.PermissionDenied":
					return "Wrong pin or password.";
				case "com.welvotec.NoCredits":
					return "Out of credits.";
				case "com.welvotec.Disabled":
					return "Account disabled.";
				case "com.welvotec.InvalidNumber":
					return "Invalid number format.";
				case "com.welvotec.InvalidSIP":
					return "Invalid SIP format.";
			}
			return message;
		}

    //used for verification that your pin is correct :)
		public bool Login(string pin, string password, ref string status) {
			status = "Error";
			bool result = false;
			if (pin == null || password == null || status == null) {
				return result;
			}

			try {		
				result = welvotec.validateAccount(pin, password);
				if (result!=true) {
					status = "Wrong pin or password";
				}else {
					status = string.Empty;
				}
			} catch (System.Net.WebException e){
				status = "Connect error, check your network.";
			} catch (SoapException se) {
				status = this.parseSoapException(se.Message);
			} catch (Exception) {
				status = "Internal error";
			}

			return result;
		}


		//IMPORTANT: Everytime the user dials from a soft client the call will be initialized and proccessed
		//through this class..
		public void InitializeCall(string number, string cMode, ref string status) {
			// Newlines are removed and the text is lower-cased. Anything with '.' or '@' but no
			// "sip:" gets the prefix, so "user@host" becomes "sip:user@host"; plain digits are
			// sent unchanged.
			number = number.Replace("\n", "").ToLower();
			if (number.IndexOf("sip:") == -1) {
				if (number.IndexOf(".") != -1 || number.IndexOf("@") != -1) {
					//makes sure that sip is enabled for all sip nrs...
					number = "sip:" + number;
				}
			}
			if (cMode.Length < 1) {
				cMode = string.Empty;
			}

			try {
				//we use a single rgistry values to settle this up using a singleton (design pattern)...
				RegistrySetting settings = RegistrySetting.GetInstance();
				// cMode is appended to the pin. On success status is left untouched.
				welvotec.dial(settings.Pin + cMode, settings.Password, number);
			} catch (System.Net.WebException e) {
				status = "No Network.";
			} catch (SoapException se) {
				status = this.parseSoapException(se.Message);
			}
		}
		//used for registering
		public string Register(string email, string mobile, string landline, string sip, int defNumber, bool wantSMS, ref string status) {
			if (status == null) {
				return string.Empty;
			}

			// Null fields are sent as empty strings; a null mobile also turns SMS off.
			if (landline == null) {
				landline = "";
			}
			if (mobile == null) {
				mobile = "";
				wantSMS = false;
			}
			if (sip == null) {
				sip = "";
			}

			Console.WriteLine("User want sms? " + wantSMS + " NOT YET SUPPORTED IN REGISTER WEB SERVICE!");

			try {
			  // On failure status is set and an empty string is returned.
			  return welvotec.register(email, mobile, landline, sip, defNumber, wantSMS);
			} catch (System.Net.WebException e) {
				status = "Could not connect to server, check your network.";
			} catch (SoapException se) {
				status = this.parseSoapException(se.Message);
			}
			return string.Empty;
		}
		/**
		 * Informs the user about their current balance. This number will be divided by 100 so it will be correct.
		 */
		[Obsolete("This method is obsolete, use AsyncGetBalance", false)]
		public int GetBalance(string pin, string password, string currency, ref string status) {
			if (pin == null || password == null || status == null) {
				return -1;
			}
			try {
				// Integer division drops the fraction: 1234 becomes 12. -1 means null input or a
				// failed call.
				return welvotec.getCredits(pin, password)/100;
			} catch (System.Net.WebException e) {
				status = "Could not connect to server, check your network.";
			} catch (SoapException se) {
				status = this.parseSoapException(se.Message);
			}
			return -1;
		}

		//this is for Asyncrhonous calls - meaning it performs like a normal .. but will not "hang" the application
		//until finished since it runs in ita own thread... it also make use of a callback function...
		public IAsyncResult AsyncDial(string number, AsyncCallback callback) {
			RegistrySetting settings = RegistrySetting.GetInstance();
			// Uses the stored pin without any mode suffix. The proxy is the async state so the
			// callback can call the matching End method on it.
			return welvotec.Begindial(settings.Pin, settings.Password, number, callback, welvotec);
		}
	
		public IAsyncResult AsyncGetBalance(string pin, string password, string currency, AsyncCallback callback) {
			try {
				// Null means the request could not be started.
				return welvotec.BegingetCredits(pin, password, callback, welvotec);
			} catch (System.Net.WebException e) {
			} catch (SoapException) {
			}
			return null;
		}

    //gets the current exchangerate for the user...
		public double GetExchangeRate(string pin, string password, string currency) {
			try {
				// -1 means any failure.
				return welvotec.getExchangeRate(pin, password, currency);
			} catch (Exception) {
				return -1;
			}
		}

		public IAsyncResult AsyncGetExchangeRate(string pin, string password, string currency, AsyncCallback callback) {
			return welvotec.BegingetExchangeRate(pin, password, currency, callback, welvotec);
		}
	}
}
