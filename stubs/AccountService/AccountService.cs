// Stand-in for the welvotec account/billing/callback web service (sign-in and billing
// stand-in), not the real service. It answers only the SOAP 1.1 rpc/encoded calls that
// src/BelbeVo/com/welvotec/www/ServiceService.cs makes: register, validateAccount, getCredits,
// getExchangeRate and dial. Any other method (changeNumber too) is a SOAP fault. As a billing
// stand-in it answers unpaid: dial on an account whose credits are 0 or less is refused with the
// fault com.welvotec.NoCredits and records nothing. Credits are only set by the admin call below;
// a dial costs nothing.
//
// Run: mono AccountService.exe [prefix] [datafile]
//   prefix    HttpListener prefix, default http://127.0.0.1:8089/soap/welvotec/
//   datafile  default accounts.txt beside the exe
//
// Data file: plain text, one record a line, tab-separated; blank lines and lines starting
// with '#' are skipped. It is loaded at start and rewritten after each change.
//   account <TAB> PIN <TAB> PASSWORD <TAB> EMAIL <TAB> MOBILE <TAB> LANDLINE <TAB> SIP
//           <TAB> DEFNUMBER <TAB> WANTSMS <TAB> CREDITS
//   dial <TAB> PIN <TAB> MODE <TAB> NUMBER <TAB> TIME (UTC, yyyy-MM-ddTHH:mm:ssZ)
//
// Test-only endpoints (not SOAP), on the same listener under http://HOST:PORT/admin/:
//   POST /admin/credits?pin=PIN&credits=N  sets an account's credits (new accounts have 0);
//                                          send a body, even empty (curl -d ''), as Mono's
//                                          listener answers 411 to a POST without Content-Length
//   GET  /admin/dials                      recorded dials, one a line: PIN MODE NUMBER TIME
//   GET  /admin/accounts                   accounts, one a line: EMAIL PIN PASSWORD CREDITS
//
// The log goes to stdout, one line per event, flushed at once. register writes
// "mail to EMAIL: pin PIN password PASSWORD" in place of the mail the real service sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace AccountService
{
	class Account
	{
		public string Pin, Password, Email, Mobile, Landline, Sip;
		public int DefNumber, Credits;
		public bool WantSMS;
	}

	class DialRecord
	{
		public string Pin, Mode, Number, Time;
	}

	class SoapFault : Exception
	{
		public string Code;

		public SoapFault(string code, string message) : base(message)
		{
			Code = code;
		}

		public SoapFault(string message) : this("soapenv:Server", message)
		{
		}
	}

	class Program
	{
		const string SoapEnvNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string SoapEncNs = "http://schemas.xmlsoap.org/soap/encoding/";
		const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
		const string XsdNs = "http://www.w3.org/2001/XMLSchema";
		// RequestNamespace and ResponseNamespace of the proxy's SoapRpcMethodAttribute.
		const string RequestNs = "http://welvotec.com";
		const string ResponseNs = "https://www.welvotec.com/soap/welvotec";

		static readonly Regex EmailForm = new Regex(@"^[A-Za-z0-9._%+-]+@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)+$");
		static readonly Regex PhoneForm = new Regex(@"^\+?[0-9]+$");
		static readonly Regex SipForm = new Regex(@"^(sip:)?[^@\s:]+@[^@\s]+$", RegexOptions.IgnoreCase);
		static readonly Regex SipUriForm = new Regex(@"^sip:[^@\s:]+@[^@\s]+$", RegexOptions.IgnoreCase);

		static string dataFile;
		static List<Account> accounts = new List<Account>();
		static List<DialRecord> dials = new List<DialRecord>();
		static Random random = new Random();
		static Dictionary<string, double> rates = new Dictionary<string, double>();

		static int Main(string[] args)
		{
			string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8089/soap/welvotec/";
			if(!prefix.EndsWith("/"))
				prefix += "/";
			dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt");

			// Units of the service's currency (USD) per unit of the given one's display.
			rates["USD"] = 1.0;
			rates["EUR"] = 0.92;
			rates["GBP"] = 0.79;
			rates["SEK"] = 10.45;

			Load();

			// The admin prefix is the root of the same host and port.
			int hostStart = prefix.IndexOf("://") + 3;
			int pathStart = prefix.IndexOf('/', hostStart);
			string adminPrefix = prefix.Substring(0, pathStart) + "/admin/";

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			if(adminPrefix != prefix)
				listener.Prefixes.Add(adminPrefix);
			try {
				listener.Start();
			} catch(Exception e) {
				Log("cannot listen on " + prefix + ": " + e.Message);
				return 1;
			}
			Log("AccountService stand-in listening on " + prefix + " (admin " + adminPrefix + "), data file " + dataFile + ", " + accounts.Count + " accounts, " + dials.Count + " dials");

			// One request at a time, so the lists need no locking.
			while(true) {
				HttpListenerContext ctx = listener.GetContext();
				try {
					Handle(ctx);
				} catch(ObjectDisposedException) {
					// Mono's HttpListener has already answered, e.g. 411 to a POST without a
					// Content-Length (curl -X POST with no -d).
					Log("request already answered by HttpListener: " + ctx.Request.HttpMethod + " " + ctx.Request.Url);
				} catch(Exception e) {
					Log("error: " + e);
					try {
						ctx.Response.Abort();
					} catch(Exception) {
					}
				}
			}
		}

		static void Log(string message)
		{
			Console.WriteLine(message);
			Console.Out.Flush();
		}

		static void Handle(HttpListenerContext ctx)
		{
			HttpListenerRequest req = ctx.Request;
			string path = req.Url.AbsolutePath;
			if(path.StartsWith("/admin/")) {
				HandleAdmin(ctx, path.Substring("/admin/".Length).TrimEnd('/'));
				return;
			}
			if(req.HttpMethod != "POST") {
				Reply(ctx, 405, "text/plain; charset=utf-8", "AccountService stand-in: POST SOAP 1.1 requests here\n");
				return;
			}

			string method = "?";
			int status = 200;
			string body;
			try {
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using(XmlReader reader = XmlReader.Create(req.InputStream, settings))
					doc.Load(reader);

				XmlElement call = null;
				XmlElement env = doc.DocumentElement;
				if(env != null && env.LocalName == "Envelope" && env.NamespaceURI == SoapEnvNs) {
					foreach(XmlNode n in env.ChildNodes) {
						if(n is XmlElement && n.LocalName == "Body" && n.NamespaceURI == SoapEnvNs) {
							call = FirstElement(n);
							break;
						}
					}
				}
				if(call == null)
					throw new SoapFault("soapenv:Client", "No SOAP 1.1 Envelope with a Body element");
				method = call.LocalName;

				List<string> args = new List<string>();
				foreach(XmlNode n in call.ChildNodes) {
					XmlElement e = n as XmlElement;
					if(e == null)
						continue;
					args.Add(e.GetAttribute("nil", XsiNs) == "true" ? null : e.InnerText);
				}
				if(call.NamespaceURI != RequestNs)
					throw new SoapFault("soapenv:Client", "No such operation '" + method + "'");

				body = Call(method, args);
			} catch(SoapFault f) {
				Log(method + ": fault " + f.Message);
				status = 500;
				body = FaultEnvelope(f.Code, f.Message);
			} catch(XmlException e) {
				Log(method + ": bad request: " + e.Message);
				status = 500;
				body = FaultEnvelope("soapenv:Client", "Malformed request: " + e.Message);
			} catch(Exception e) {
				Log(method + ": internal error: " + e);
				status = 500;
				body = FaultEnvelope("soapenv:Server", "com.welvotec.SystemFailure");
			}
			Reply(ctx, status, "text/xml; charset=utf-8", body);
		}

		static XmlElement FirstElement(XmlNode parent)
		{
			foreach(XmlNode n in parent.ChildNodes) {
				if(n is XmlElement)
					return (XmlElement)n;
			}
			return null;
		}

		static string Arg(List<string> args, int i)
		{
			if(i >= args.Count || args[i] == null)
				return string.Empty;
			return args[i].Trim();
		}

		static string Call(string method, List<string> args)
		{
			switch(method) {
				case "register":
					return Response(method, "xsd:string", Register(args));
				case "validateAccount":
					bool ok = FindAccount(Arg(args, 0), Arg(args, 1)) != null;
					Log("validateAccount pin " + Arg(args, 0) + ": " + (ok ? "true" : "false"));
					return Response(method, "xsd:boolean", ok ? "true" : "false");
				case "getCredits":
					Account a = Login(Arg(args, 0), Arg(args, 1));
					Log("getCredits pin " + a.Pin + ": " + a.Credits);
					return Response(method, "xsd:int", a.Credits.ToString(CultureInfo.InvariantCulture));
				case "getExchangeRate":
					Login(Arg(args, 0), Arg(args, 1));
					double rate;
					if(!rates.TryGetValue(Arg(args, 2).ToUpperInvariant(), out rate))
						throw new SoapFault("com.welvotec.SystemFailure");
					Log("getExchangeRate " + Arg(args, 2) + ": " + rate.ToString("R", CultureInfo.InvariantCulture));
					return Response(method, "xsd:double", rate.ToString("R", CultureInfo.InvariantCulture));
				case "dial":
					Dial(args);
					return Response(method, null, null);
			}
			throw new SoapFault("soapenv:Client", "No such operation '" + method + "'");
		}

		static string Register(List<string> args)
		{
			string email = Arg(args, 0), mobile = Arg(args, 1), landline = Arg(args, 2), sip = Arg(args, 3);
			int defNumber;
			bool wantSMS;
			try {
				defNumber = XmlConvert.ToInt32(Arg(args, 4));
				wantSMS = XmlConvert.ToBoolean(Arg(args, 5));
			} catch(Exception) {
				throw new SoapFault("soapenv:Client", "in4 must be an int and in5 a boolean");
			}

			if(!EmailForm.IsMatch(email))
				throw new SoapFault("com.welvotec.InvalidEmail");
			foreach(Account a in accounts) {
				if(string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase))
					throw new SoapFault("com.welvotec.DuplicateUser");
			}
			if((mobile.Length > 0 && !PhoneForm.IsMatch(mobile)) || (landline.Length > 0 && !PhoneForm.IsMatch(landline)))
				throw new SoapFault("com.welvotec.InvalidPhoneNumber");
			if(sip.Length > 0 && !SipForm.IsMatch(sip))
				throw new SoapFault("com.welvotec.InvalidSIP");

			Account acc = new Account();
			acc.Pin = NewPin();
			acc.Password = NewPassword();
			acc.Email = email;
			acc.Mobile = mobile;
			acc.Landline = landline;
			acc.Sip = sip;
			acc.DefNumber = defNumber;
			acc.WantSMS = wantSMS;
			acc.Credits = 0;
			accounts.Add(acc);
			Save();
			Log("register " + email + ": pin " + acc.Pin);
			Log("mail to " + email + ": pin " + acc.Pin + " password " + acc.Password);
			return acc.Pin;
		}

		static void Dial(List<string> args)
		{
			// The client appends the callback mode letter (M, H or I) to the PIN; a PIN sent
			// without one is taken as it is, with an empty mode.
			string pin = Arg(args, 0), mode = string.Empty, number = Arg(args, 2);
			if(pin.Length > 0 && "MHI".IndexOf(pin[pin.Length - 1]) >= 0) {
				mode = pin.Substring(pin.Length - 1);
				pin = pin.Substring(0, pin.Length - 1);
			}
			if(Login(pin, Arg(args, 1)).Credits <= 0)
				throw new SoapFault("com.welvotec.NoCredits");
			if(!PhoneForm.IsMatch(number) && !SipUriForm.IsMatch(number))
				throw new SoapFault("com.welvotec.InvalidPhoneNumber");

			DialRecord d = new DialRecord();
			d.Pin = pin;
			d.Mode = mode;
			d.Number = number;
			d.Time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
			dials.Add(d);
			Save();
			Log("dial pin " + pin + " mode " + (mode.Length > 0 ? mode : "-") + " number " + number + " at " + d.Time);
		}

		static Account FindAccount(string pin, string password)
		{
			foreach(Account a in accounts) {
				if(a.Pin == pin && a.Password == password)
					return a;
			}
			return null;
		}

		static Account Login(string pin, string password)
		{
			Account a = FindAccount(pin, password);
			if(a == null)
				throw new SoapFault("com.welvotec.PermissionDenied");
			return a;
		}

		static string NewPin()
		{
			while(true) {
				string pin = random.Next(10000000, 100000000).ToString(CultureInfo.InvariantCulture);
				bool used = false;
				foreach(Account a in accounts) {
					if(a.Pin == pin)
						used = true;
				}
				if(!used)
					return pin;
			}
		}

		static string NewPassword()
		{
			const string chars = "abcdefghjkmnpqrstuvwxyz23456789";
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < 8; i++)
				sb.Append(chars[random.Next(chars.Length)]);
			return sb.ToString();
		}

		// The rpc/encoded response: METHODResponse in the response namespace holding
		// METHODReturn with an xsi:type, or nothing for a void method.
		static string Response(string method, string xsdType, string value)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
			sb.Append("<soapenv:Envelope xmlns:soapenv=\"" + SoapEnvNs + "\" xmlns:xsd=\"" + XsdNs + "\" xmlns:xsi=\"" + XsiNs + "\">");
			sb.Append("<soapenv:Body>");
			sb.Append("<ns1:" + method + "Response soapenv:encodingStyle=\"" + SoapEncNs + "\" xmlns:ns1=\"" + ResponseNs + "\">");
			if(xsdType != null)
				sb.Append("<" + method + "Return xsi:type=\"" + xsdType + "\">" + Escape(value) + "</" + method + "Return>");
			sb.Append("</ns1:" + method + "Response>");
			sb.Append("</soapenv:Body></soapenv:Envelope>");
			return sb.ToString();
		}

		static string FaultEnvelope(string code, string message)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
			sb.Append("<soapenv:Envelope xmlns:soapenv=\"" + SoapEnvNs + "\" xmlns:xsd=\"" + XsdNs + "\" xmlns:xsi=\"" + XsiNs + "\">");
			sb.Append("<soapenv:Body><soapenv:Fault>");
			sb.Append("<faultcode>" + Escape(code) + "</faultcode>");
			sb.Append("<faultstring>" + Escape(message) + "</faultstring>");
			sb.Append("<detail/>");
			sb.Append("</soapenv:Fault></soapenv:Body></soapenv:Envelope>");
			return sb.ToString();
		}

		static string Escape(string s)
		{
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		static void HandleAdmin(HttpListenerContext ctx, string what)
		{
			HttpListenerRequest req = ctx.Request;
			StringBuilder sb = new StringBuilder();
			if(what == "credits" && req.HttpMethod == "POST") {
				string pin = req.QueryString["pin"];
				int credits;
				if(!int.TryParse(req.QueryString["credits"], NumberStyles.Integer, CultureInfo.InvariantCulture, out credits)) {
					Reply(ctx, 400, "text/plain; charset=utf-8", "credits must be an integer\n");
					return;
				}
				foreach(Account a in accounts) {
					if(a.Pin == pin) {
						a.Credits = credits;
						Save();
						Log("admin: credits of pin " + pin + " set to " + credits);
						Reply(ctx, 200, "text/plain; charset=utf-8", "ok\n");
						return;
					}
				}
				Reply(ctx, 404, "text/plain; charset=utf-8", "no account with pin " + pin + "\n");
			} else if(what == "dials" && req.HttpMethod == "GET") {
				foreach(DialRecord d in dials)
					sb.Append(d.Pin + "\t" + d.Mode + "\t" + d.Number + "\t" + d.Time + "\n");
				Reply(ctx, 200, "text/plain; charset=utf-8", sb.ToString());
			} else if(what == "accounts" && req.HttpMethod == "GET") {
				foreach(Account a in accounts)
					sb.Append(a.Email + "\t" + a.Pin + "\t" + a.Password + "\t" + a.Credits + "\n");
				Reply(ctx, 200, "text/plain; charset=utf-8", sb.ToString());
			} else {
				Reply(ctx, 404, "text/plain; charset=utf-8", "POST /admin/credits?pin=&credits=, GET /admin/dials, GET /admin/accounts\n");
			}
		}

		static void Reply(HttpListenerContext ctx, int status, string contentType, string body)
		{
			byte[] bytes = new UTF8Encoding(false).GetBytes(body);
			HttpListenerResponse res = ctx.Response;
			res.StatusCode = status;
			res.ContentType = contentType;
			res.ContentLength64 = bytes.Length;
			res.OutputStream.Write(bytes, 0, bytes.Length);
			res.Close();
		}

		static void Load()
		{
			if(!File.Exists(dataFile))
				return;
			foreach(string line in File.ReadAllLines(dataFile, Encoding.UTF8)) {
				if(line.Trim().Length == 0 || line.StartsWith("#"))
					continue;
				string[] f = line.Split('\t');
				if(f[0] == "account" && f.Length >= 10) {
					Account a = new Account();
					a.Pin = f[1];
					a.Password = f[2];
					a.Email = f[3];
					a.Mobile = f[4];
					a.Landline = f[5];
					a.Sip = f[6];
					a.DefNumber = int.Parse(f[7], CultureInfo.InvariantCulture);
					a.WantSMS = f[8] == "true";
					a.Credits = int.Parse(f[9], CultureInfo.InvariantCulture);
					accounts.Add(a);
				} else if(f[0] == "dial" && f.Length >= 5) {
					DialRecord d = new DialRecord();
					d.Pin = f[1];
					d.Mode = f[2];
					d.Number = f[3];
					d.Time = f[4];
					dials.Add(d);
				} else {
					Log("data file: skipped line: " + line);
				}
			}
		}

		// Only validated values are stored, so none holds a tab or a line break.
		static void Save()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("# AccountService stand-in data: account PIN PASSWORD EMAIL MOBILE LANDLINE SIP DEFNUMBER WANTSMS CREDITS; dial PIN MODE NUMBER TIME\n");
			foreach(Account a in accounts) {
				sb.Append("account\t" + a.Pin + "\t" + a.Password + "\t" + a.Email + "\t" + a.Mobile + "\t" + a.Landline + "\t" + a.Sip + "\t"
					+ a.DefNumber.ToString(CultureInfo.InvariantCulture) + "\t" + (a.WantSMS ? "true" : "false") + "\t"
					+ a.Credits.ToString(CultureInfo.InvariantCulture) + "\n");
			}
			foreach(DialRecord d in dials)
				sb.Append("dial\t" + d.Pin + "\t" + d.Mode + "\t" + d.Number + "\t" + d.Time + "\n");
			string tmp = dataFile + ".tmp";
			File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
			if(File.Exists(dataFile))
				File.Delete(dataFile);
			File.Move(tmp, dataFile);
		}
	}
}
