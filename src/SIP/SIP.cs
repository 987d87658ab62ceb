using System;
using System.Net;
using System.Collections;
using System.Text;


namespace SIP {

	/// <summary>User-Agent SIP header</summary>
	public class UserAgentHeader : Header {

		private string product = null;
		private string version = null;
		private string comment = null;

		public UserAgentHeader (string data) {
			this.type = HeaderType.UserAgent;
			
			int i = data.IndexOf ('/');
			if (i < 0) {
				product = data;
				return;
			}
			product = data.Substring (0, i);

			data = data.Substring (i+1);
			i = data.IndexOf ('/');
			if (i < 0) {
				version = data;
				return;
			}
			version = data.Substring (0, i);
			comment = data.Substring (i+1);
		}

	
		public override string ToString () {
			string s = "User-Agent: ";
			if (product != null)
				s += product;
			if (version != null)
				s += "/" + version;
			if (comment != null)
				s += "/" + comment;

			return s;
		}

	}

	public class Param {
		public string	name;
		public string	val;

		public static Param Parse (string s) {
			int	i = s.IndexOf ('=');

			Param p = new Param();
			if (i >= 0) {
				p.name = s.Substring (0, i).Trim();
				p.val = s.Substring (i+1).Trim();
			} else {
				p.name = s;
				p.val = null;
			}

			return p;
		}

		public static bool IsParam (string s) {
			int	i = s.IndexOf ('=');

			if (i > 0)
				return true;

			return false;
		}
	}

	public class ViaEntry {

		public string		proto = null;
		public string		ver = null;
		public string		trans = null;
		public string		host = null;
		public string		hostPort = null;
		public ArrayList	parameters = new ArrayList ();

		public ViaEntry () {}

		public ViaEntry (string proto, string ver, string trans, string host, string hostPort) {
			this.proto = proto;
			this.ver = ver;
			this.trans = trans;
			this.host = host;
			this.hostPort = hostPort;
		}

		public static ViaEntry Parse (string data) {


			ViaEntry e = new ViaEntry();
			Tokenizer tok = new Tokenizer (data);

			e.proto = tok.next('/');
			e.ver = tok.next('/');
			e.trans = tok.next(' ');

			tok.trim();
			string	ho = tok.next(';').Trim();
			int i = ho.IndexOf (':');
			if ( i > 0) {
				e.host = ho.Substring (0, i);
				e.hostPort = ho.Substring (i+1);
			} else
				e.host = ho;

			e.parameters = new ArrayList ();

			while (tok.HasMore()) {
				e.parameters.Add (Param.Parse (tok.next(';')));
			}

			return e;
		}

		public void AddParameter (string name, string val) {
			Param	p = new Param();

			p.name = name;
			p.val = val;
			parameters.Add (p);
		}

		public Param FindParameter (string name) {

			if (parameters == null)
				return null;

			for (int i=0; i<parameters.Count; i++) {
				Param p = (Param) parameters [i];

				if (p.name.Equals (name))
					return p;
			}
			return null;
		}
		
		public override string ToString () {
		
			string result = "";
			
			if (proto != null)
				result += proto;
			
			if (ver != null)
				result += "/" + ver;

			if (trans != null)
				result += "/" + trans;

			if (host != null)
				result += " " + host;

			if (hostPort != null)
				result += ":" + hostPort;

			for (int i=0; i<parameters.Count; i++) {
				Param p = (Param) parameters [i];

				result += ";" + p.name;
				if (p.val != null)
					result += "=" + p.val;
			}
			return result;
		}

	}
	
	/// <summary>Via SIP header</summary>
	public class ViaHeader : Header {

		public ViaEntry[] entries;

		public ViaHeader (string data) {
			type = HeaderType.Via;

			Tokenizer tok = new Tokenizer (data);
			ArrayList	v = new ArrayList();
			while (tok.HasMore()) {
				ViaEntry e = ViaEntry.Parse (tok.next(','));
				v.Add (e);
			}
			int i;

			entries = new ViaEntry[v.Count];
			for (i=0; v.Count > 0; i++) {
				entries[i] = (ViaEntry) v[0];
				v.RemoveAt (0);
			}
		}

		public override string ToString () {
			string s = "Via: ";
			for (int i=0; i<entries.Length; i++) {
				if (i > 0)
					s += ", ";
				s += entries[i].ToString();
			}
			return s;
		}
	}

	/// <summary>Allow SIP header</summary>
	public class AllowHeader : Header {

		private string	allowed;

		public AllowHeader (string data) {
			allowed = data;
		}

		public override string ToString () {
			return "Allow: " + allowed;
		}
	}

	/// <summary>Subject SIP header</summary>
	public class SubjectHeader : Header {

		public string	subject;

		public SubjectHeader (string subject) {
			type = Header.HeaderType.Subject;
			this.subject = subject;
		}

		public override string ToString () {
			return "Subject: " + subject;
		}
	}

		// 7.3.3 Compact Form

	/// <summary>Unsupported SIP header</summary>
	public class UnsupportedHeader : Header {

		private string	name;

		public UnsupportedHeader (string name) {
			this.name = name;
			this.type = Header.HeaderType.Unsupported;
		}

		public override string ToString () {
			return "Unknown header: " + name;
		}
	}

	/// <summary>Proxy-authenticate SIP header</summary>
	public class ProxyAuthenticateHeader : Header {

		public enum Type {
			Unknown,
			Digest
		}

		public Type	authType;

		public ProxyAuthenticateHeader () {}
		public ProxyAuthenticateHeader (string data) {
			authType = Type.Unknown;
		}

		public static ProxyAuthenticateHeader ParseHeader (string data) {
			int i = data.IndexOf (" ");
			if (i < 0)
				throw new HeaderException ("Invalid proxy-authenticate header");
			 
			switch (data.Substring (0, i).Trim ()) {
				case "Digest":
					return new ProxyAuthenticateDigestHeader (data.Substring (i).Trim ());
			}
			return new ProxyAuthenticateHeader (data);
		}
	
	}

	/// <summary>Proxy-authenticate SIP header digest scheme</summary>
	public class ProxyAuthenticateDigestHeader : ProxyAuthenticateHeader {

		public	string	realm;
		public	string	domain;
		public	string	uri;
		public	string	nonce;
		public	string	opaque;
		public	string	stale;
		public	string	algorithm;
		public	string	qop;

		public ProxyAuthenticateDigestHeader (string data) {

			type = HeaderType.ProxyAuthenticate;
			authType = Type.Digest;
			orig = data;

			int i;
			string var, content;

			string s = data;
			
			while (s != null) {
				var = (Util.NextQuotedOrNot (s, out s));
				i = var.IndexOf ('=');
				if (i >= 0) {
					if (i + 1 >= var.Length)
						content = "";
					else
						content = var.Substring (i+1).Trim('"');
					switch (var.Substring (0, i).Trim().ToLower())
					{
						case "realm":
							realm = content;
							break;
						case "domain":
							domain = content;
							break;
						case "uri":
							uri = content;
							break;
						case "nonce":
							nonce = content;
							break;
						case "opaque":
							opaque = content;
							break;
						case "stale":
							stale = content;
						    break;
						case "algorithm":
							algorithm = content;
							break;
						case "qop":
							qop = content;
							break;
						default:
							Logger.Debug ("Unrecognized proxy-auth value: " + var);
							break;
					}
				}
			}

			if (realm == null)
				throw new HeaderException ("Missing realm in Proxy-Authenticate");
		}
	

		public override string ToString () {
			string s = "Proxy-Authenticate: Digest ";
			
			if (realm != null)
				s += "realm=\"" + realm + "\"";
			if (domain != null)
				s += ", domain=\"" + domain + "\"";
			if (uri != null)
				s += ", uri=\"" + uri + "\"";
			if (nonce != null)
				s += ", nonce=" + nonce;
			if (opaque != null)
				s += ", opaque=\"" + opaque + "\"";
			if (stale != null)
				s += ", stale=" + stale;
			if (algorithm != null)
				s += ", algorithm=" + algorithm;
			if (qop != null)
				s += ", qop=" + qop;
			return s;
		}
	}

	/// <summary>Proxy-authorization SIP header</summary>
	public class ProxyAuthorizationHeader : Header {

		public enum Type {
			Unknown,
			Digest
		}

		public Type	authType;

		public ProxyAuthorizationHeader () {}
		public ProxyAuthorizationHeader (string data) {
			authType = Type.Unknown;
		}

		public static ProxyAuthorizationHeader ParseHeader (string data) {
			int i = data.IndexOf (" ");
			if (i < 0)
				throw new HeaderException ("Invalid proxy-authorization header");
			 
			switch (data.Substring (0, i).Trim ()) {
				case "Digest":
					return new ProxyAuthorizationDigestHeader (data.Substring (i).Trim ());
			}
			Logger.Log (LogLevel.NOTICE, "Don't know how to handle proxy authorization '" + data.Substring (0, i).Trim () + "'");
			return new ProxyAuthorizationHeader (data);
		}
	}

	/// <summary>Proxy-authorization SIP header digest scheme</summary>
	public class ProxyAuthorizationDigestHeader : ProxyAuthorizationHeader {
		public	string	username;
		public	string	realm;
		public	string	nonce;
		public	string	uri;
		public	string	response;
		public	string	algorithm;
		public	string	cnonce;
		public	string	opaque;
		public	string	qop;
		public	string	nonceCount;

//		username-value = qdstr-val
//  realm-value    = qdstr-val
//  nonce-value    = qdstr-val
//  digest-uri-value  =  rquest-uri ; Equal to request-uri as specified by HTTP/1.1
//  dresponse      = 32LHEX
//  algorithm      = "algorithm" EQUAL ( "MD5" / "MD5-sess" / token )
//  cnonce         = "cnonce" EQUAL qdstr-val
//  opaque         = "opaque" EQUAL quoted-string
//  message-qop    = "qop" EQUAL qop-value
//  cnonce-value   = nonce-value
//  nonce-count    = "nc" EQUAL nc-value
//  nc-value       = 8LHEX
//  dig-resp       = username / realm / nonce / digest-uri
//                     / dresponse / [ algorithm ] / [ cnonce ]
//                     / [opaque] / [message-qop]
//                       / [nonce-count]

		public ProxyAuthorizationDigestHeader (string data) {

			type = HeaderType.ProxyAuthorization;
			orig = data;

			int i;
			string var, content;

			string s = data;
			
			while (s != null) {

				var = (Util.NextQuotedOrNot (s, out s));

				i = var.IndexOf ('=');
				if (i >= 0) {

					if (i + 1 >= var.Length)
						content = "";
					else
						content = var.Substring (i+1).Trim('"');

					switch (var.Substring (0, i).Trim().ToLower())
					{
						case "username":
							username = content;
							break;
						case "realm":
							realm = content;
							break;
						case "nonce":
							nonce = content;
							break;
						case "uri":
							uri = content;
							break;
						case "response":
							response = content;
							break;
						case "algorithm":
							algorithm = content;
							break;
						case "cnonce":
							cnonce = content;
							break;
						case "opaque":
							opaque = content;
							break;
						case "qop":
							qop = content;
							break;
						case "nc":
							nonceCount = content;
						    break;
						default:
							Logger.Debug ("Unrecognized proxy-auth value: " + var);
							break;
					}
				}
			}

			if (realm == null)
				throw new HeaderException ("Missing realm in Proxy-Authenticate");
			if (username == null)
				throw new HeaderException ("Missing username");
			if (nonce == null)
				throw new HeaderException ("Missing nonce");
			if (uri == null)
				throw new HeaderException ("Missing uri");
			if (response == null)
				throw new HeaderException ("Missing response");
		}

		public override string ToString () {
			string s = "Proxy-Authorization: Digest";

			s += " username=\"" + username + "\"";
			s += ", realm=\"" + realm + "\"";
			s += ", nonce=\"" + nonce + "\"";
			s += ", uri=\"" + uri + "\"";
			s += ", response=\"" + response + "\"";
			if (algorithm != null)
				s += ", algorithm=\"" + algorithm + "\"";
			if (cnonce != null)
				s += ", cnonce=\"" + cnonce + "\"";
			if (opaque != null)
				s += ", opaque=\"" + opaque + "\"";
			if (qop != null)
				s += ", qop=" + qop;
			if (nonceCount != null)
				s+= ", nc=" +  nonceCount;
			return s;
		}
	}



	/// <summary>WWW-authenticate SIP header</summary>
	public class WWWAuthenticateHeader : Header {

		public enum Type {
			Unknown,
			Digest
		}

		public Type	authType;

		public WWWAuthenticateHeader () {}

		public WWWAuthenticateHeader (string data) {
			authType = Type.Unknown;
		}

		public static WWWAuthenticateHeader ParseHeader (string data) {
			int i = data.IndexOf (" ");
			if (i < 0)
				throw new HeaderException ("Invalid WWW-authenticate header");
			 
			switch (data.Substring (0, i).Trim ()) {
				case "Digest":
					return new WWWAuthenticateDigestHeader (data.Substring (i).Trim ());
			}
			Logger.Log (LogLevel.NOTICE, "Don't know how to handle WWW-Authenticate '" + data.Substring (0, i).Trim () + "'");
			return new WWWAuthenticateHeader (data);
		}
	
	}

	/// <summary>WWW-authenticate SIP header digest scheme</summary>
	public class WWWAuthenticateDigestHeader : WWWAuthenticateHeader {

		public	string	realm;
		public	string	domain;
		public	string	uri;
		public	string	nonce;
		public	string	opaque;
		public	string	stale;
		public	string	algorithm;
		public	string	qop;

		public WWWAuthenticateDigestHeader (string data) {

			type = HeaderType.WWWAuthenticate;
			authType = Type.Digest;
			orig = data;

			int i;
			string var, content;

			string s = data;
			
			while (s != null) {
				var = (Util.NextQuotedOrNot (s, out s));
				i = var.IndexOf ('=');
				if (i >= 0) {
					if (i + 1 >= var.Length)
						content = "";
					else
						content = var.Substring (i+1).Trim('"');
					switch (var.Substring (0, i).Trim().ToLower())
					{
						case "realm":
							realm = content;
							break;
						case "domain":
							domain = content;
							break;
						case "uri":
							uri = content;
							break;
						case "nonce":
							nonce = content;
							break;
						case "opaque":
							opaque = content;
							break;
						case "stale":
							stale = content;
						    break;
						case "algorithm":
							algorithm = content;
							break;
						case "qop":
							qop = content;
							break;
						default:
							Logger.Debug ("Unrecognized WWW-auth value: " + var);
							break;
					}
				}
			}

			if (realm == null)
				throw new HeaderException ("Missing realm in WWW-Authenticate");
		}
	

		public override string ToString () {
			string s = "WWW-Authenticate: Digest ";
			
			if (realm != null)
				s += "realm=\"" + realm + "\"";
			if (domain != null)
				s += ", domain=\"" + domain + "\"";
			if (uri != null)
				s += ", uri=\"" + uri + "\"";
			if (nonce != null)
				s += ", nonce=" + nonce;
			if (opaque != null)
				s += ", opaque=\"" + opaque + "\"";
			if (stale != null)
				s += ", stale=" + stale;
			if (algorithm != null)
				s += ", algorithm=" + algorithm;
			if (qop != null)
				s += ", qop=" + qop;
			return s;
		}
	}


	/// <summary>Authorization SIP header</summary>
	public class AuthorizationHeader : Header {

		public enum Type {
			Unknown,
			Digest
		}

		public Type	authType;

		public AuthorizationHeader () {}
		public AuthorizationHeader (string data) {
			authType = Type.Unknown;
		}

		public static AuthorizationHeader ParseHeader (string data) {
			int i = data.IndexOf (" ");
			if (i < 0)
				throw new HeaderException ("Invalid authorization header");
			 
			switch (data.Substring (0, i).Trim ()) {
				case "Digest":
					return new AuthorizationDigestHeader (data.Substring (i).Trim ());
			}
			Logger.Debug ("Can not handle: " + data.Substring (0, i).Trim ());
			return new AuthorizationHeader (data);
		}
	}

		
	/// <summary>Authorization SIP header digest scheme</summary>
	public class AuthorizationDigestHeader : AuthorizationHeader {
		public	string	username;
		public	string	realm;
		public	string	nonce;
		public	string	uri;
		public	string	response;
		public	string	algorithm;
		public	string	cnonce;
		public	string	opaque;
		public	string	qop;
		public	string	nonceCount;

//		username-value = qdstr-val
//  realm-value    = qdstr-val
//  nonce-value    = qdstr-val
//  digest-uri-value  =  rquest-uri ; Equal to request-uri as specified by HTTP/1.1
//  dresponse      = 32LHEX
//  algorithm      = "algorithm" EQUAL ( "MD5" / "MD5-sess" / token )
//  cnonce         = "cnonce" EQUAL qdstr-val
//  opaque         = "opaque" EQUAL quoted-string
//  message-qop    = "qop" EQUAL qop-value
//  cnonce-value   = nonce-value
//  nonce-count    = "nc" EQUAL nc-value
//  nc-value       = 8LHEX
//  dig-resp       = username / realm / nonce / digest-uri
//                     / dresponse / [ algorithm ] / [ cnonce ]
//                     / [opaque] / [message-qop]
//                       / [nonce-count]

		public AuthorizationDigestHeader (string data) {

			type = HeaderType.Authorization;
			orig = data;

			int i;
			string var, content;

			string s = data;
			
			while (s != null) {

				var = (Util.NextQuotedOrNot (s, out s));

				i = var.IndexOf ('=');
				if (i >= 0) {

					if (i + 1 >= var.Length)
						content = "";
					else
						content = var.Substring (i+1).Trim('"');

					switch (var.Substring (0, i).Trim().ToLower())
					{
						case "username":
							username = content;
							break;
						case "realm":
							realm = content;
							break;
						case "nonce":
							nonce = content;
							break;
						case "uri":
							uri = content;
							break;
						case "response":
							response = content;
							break;
						case "algorithm":
							algorithm = content;
							break;
						case "cnonce":
							cnonce = content;
							break;
						case "opaque":
							opaque = content;
							break;
						case "qop":
							qop = content;
							break;
						case "nc":
							nonceCount = content;
						    break;
						default:
							Logger.Debug ("Unrecognized auth value: " + var);
							break;
					}
				}
			}

			if (realm == null)
				throw new HeaderException ("Missing realm in Authroization");
			if (username == null)
				throw new HeaderException ("Missing username");
			if (nonce == null)
				throw new HeaderException ("Missing nonce");
			if (uri == null)
				throw new HeaderException ("Missing uri");
			if (response == null)
				throw new HeaderException ("Missing response");
		}

		public override string ToString () {
			string s = "Authorization: Digest";

			s += " username=\"" + username + "\"";
			s += ", realm=\"" + realm + "\"";
			s += ", nonce=\"" + nonce + "\"";
			s += ", uri=\"" + uri + "\"";
			s += ", response=\"" + response + "\"";
			if (algorithm != null)
				s += ", algorithm=\"" + algorithm + "\"";
			if (cnonce != null)
				s += ", cnonce=\"" + cnonce + "\"";
			if (opaque != null)
				s += ", opaque=\"" + opaque + "\"";
			if (qop != null)
				s += ", qop=" + qop;
			if (nonceCount != null)
				s+= ", nc=" +  nonceCount;
			return s;
		
		}
	}

	/// <summary>Warning SIP header</summary>
	public class WarningHeader : Header {
		private string warning;

		public WarningHeader(string data) {
			warning = data;
		}

		public override string ToString() {
			return "Warning: " + warning;
		}
	}

	/// <summary>Route SIP header</summary>
	public class RouteHeader : Header {

		public ArrayList routes;

		/// <summary>
		///     @param data  is the right hand side of the : in the header line
		/// </summary>
		public RouteHeader(string data) {
			this.type = HeaderType.Route;
			routes = new ArrayList ();

			Tokenizer t = new Tokenizer (data);
			while (t.HasMore()) {
				Address a = Address.Parse(t.next(',').Trim());
				routes.Add(a);
			}
		}

		public override string ToString() {
			string s = "Route: ";
			for (int i=0; i<routes.Count; i++) {
				Address a = (Address) routes[i];
				if (i>0)
					s += ", ";
				s += a;
			}
			return s;
		}
	}

		// 7.3.1 Header Field Format
		/// <summary>Record-route SIP header</summary>
	public class RecordRouteHeader : Header {

		public ArrayList routes;

		/// <summary>
		///     @param data  is the right hand side of the "Record-Route:" header 
		///                  declaration, a comma separated list of addresses.
		/// </summary>
		public RecordRouteHeader(string data) {
			this.type = HeaderType.RecordRoute;
			routes = new ArrayList ();

			Tokenizer t = new Tokenizer (data);
			while (t.HasMore()) {
				Address a = Address.Parse(t.next(',').Trim());
				routes.Add(a);
			}
		}

		public override string ToString() {
			string s = "Record-Route: ";
			for (int i=0; i<routes.Count; i++) {
				Address a = (Address) routes[i];
				if (i>0)
					s += ", ";
				s += a;
			}
			return s;
		}
	}



	/// <summary>The SIP protocol Library 
	/// <para>Implementation of the SIP (RFC3261) protocol</para></summary>
	public class Message {

		public enum MessageType {
			Request,
			Response
		}

		public MessageType type;

		protected ArrayList	headers;
		public byte[] body = null;
		public SDP sdp = null;

		#if DEBUG
		public static ArrayList debugMessages = new ArrayList();
		#endif

		public Message () {
			headers = new ArrayList ();
		}

		public ArrayList GetHeaders () {
			return headers;
		}

		public void SetHeaders(Header[] a)
		{
			headers.Clear();
			for (int i=0; i != a.Length; ++i)
			{
				headers.Add(a[i]);
			}
		}

		public static Message Parse (byte[] bytes) {

			ArrayList braw = new ArrayList ();
			int i;

			ASCIIEncoding e = new ASCIIEncoding ();

			string s = e.GetString (bytes);

			i = s.IndexOf ("\r\n\r\n");
			if (i < 0)
				return null;

			int bodyStart = i + 4;
			int bodyLength = bytes.Length - bodyStart;

			i = s.IndexOf ("\r\n");
			if (i < 0)
				return null;

			string startLine = s.Substring (0, i);

			s = s.Substring (i+2);

			i = startLine.IndexOf (" ");
			if (i < 0)
				return null;
			
			string token = startLine.Substring (0, i);
			Message msg;
			if (token.Equals ("SIP/2.0"))
				msg = ResponseMessage.ParseStartline (startLine);
			else
				msg = RequestMessage.ParseStartline (startLine);

			i = 0;	
			do {
				i = s.IndexOf ("\r\n", i);

				if (s.Length > i+3) {
					if (s[i+2] == ' ' || s[i+2] == '\t') {
						i += 2;
						continue;
					}
				}

				if (i <= 0)
					break;

				string headerLine = s.Substring (0, i).Trim();
				if (headerLine.Length > 0)
					try {
						Header.Parse (headerLine);
						msg.headers.Add (Header.Parse (headerLine));
					} catch (HeaderException he) {
						Logger.Debug ("Header exception: " + he.Message);
					}

				s = s.Substring (i+2);
				i = 0;	

			} while (i >= 0);

			// Check mandatory fields.

			if (!msg.HasMandatoryHeaders())
				return null;

			if (bodyLength > 0) {
				msg.body = new byte[bodyLength];

				for (i=0; i<bodyLength; i++)
					msg.body[i] = bytes[i + bodyStart];
			}
			ContentLengthHeader cl = (ContentLengthHeader) msg.FindHeader(Header.HeaderType.ContentLength, 1);
			ContentTypeHeader ct = (ContentTypeHeader) msg.FindHeader(Header.HeaderType.ContentType, 1);

			// Content-Length is mandatory when sending over TCP:
			if (cl != null) {
				if (msg.body == null && cl.length != 0) {
					Logger.Log(LogLevel.NOTICE, "Content-Length > 0 but no message body");
					return null;
				}
				if (msg.body != null && cl.length != msg.body.Length) {
					Logger.Log(LogLevel.NOTICE, "Content-Length did not match length of message body");
					return null;
				}
			}
				
			if (bodyLength > 0) {
				if (ct != null && ct.content.Equals ("application/sdp")) {
					msg.sdp = SDP.Parse(new ASCIIEncoding().GetString(msg.body));
				}
			} else {
				msg.body = null;
				if (ct != null) {
					Logger.Log(LogLevel.NOTICE, "Content-Type header present but no body");
					return null;
				}
			}

			#if DEBUG
			debugMessages.Add(s);
			#endif

			return msg;
		}

		public bool HasMandatoryHeaders() {
	        // If its a response, we can't check for the Via mandatory header
			if (this.type == MessageType.Request) {
				ViaHeader vh = (ViaHeader) FindHeader(Header.HeaderType.Via, 1);
				if (vh == null || vh.entries.Length <= 0 ||
				   FindHeader(Header.HeaderType.To, 1) == null ||
				   FindHeader(Header.HeaderType.From, 1) == null ||
				   FindHeader(Header.HeaderType.CSeq, 1) == null ||
				   FindHeader(Header.HeaderType.CallId, 1) == null) {
					Logger.Log(LogLevel.NOTICE, "Missing vital header, discarding request");
					return false;
				}
			} else {
				if (FindHeader(Header.HeaderType.To, 1) == null ||
				   FindHeader(Header.HeaderType.From, 1) == null ||
				   FindHeader(Header.HeaderType.CSeq, 1) == null ||
				   FindHeader(Header.HeaderType.CallId, 1) == null) {
					return false;
				}	
			}
			return true;
		}

		public void AddHeaderLast (Header header) {
			if (header == null)
				return;
			headers.Add(header);
		}

		public Header FindHeader (Header.HeaderType type, int occur) {
			
			int o = 0;
			for (int i=0; i<headers.Count; i++) {
				Header h = (Header) headers[i];
				if (h.type == type) {
					o++;
					if (o == occur)
						return h;
				}
			}
			return null;
		}

		public Header FindLastHeader (Header.HeaderType type) {

			for (int i=headers.Count-1; i>=0; i--) {
				Header h = (Header) headers[i];
				if (h.type == type)
					return h;
			}
			return null;
		}

		public bool InsertHeaderTypeLast (Header header) {

			if (header == null)
				return false;

			Header insertAfter = FindLastHeader(header.type);
			if (insertAfter != null) {
				headers.Insert(headers.IndexOf(insertAfter) + 1, header);
			} else {
				headers.Add(header);
			}
			return true;
		}

		public void InsertHeaderTypeFirst (Header header) {

			if (header == null)
				return;

			Header insertBefore = FindHeader(header.type, 1);
			if (insertBefore != null) {
				headers.Insert(headers.IndexOf(insertBefore) , header);
			} else {
				headers.Add(header);
			}
			return;
		}



		public bool RemoveHeader (Header header) {
			int i = headers.IndexOf (header);
			if (i < 0)
				throw new Exception ("Invalid header to remove");

			headers.RemoveAt (i);
			return true;
		}

		public virtual void Dump () {}

		public string AssembleHeaders () {
			string s = "";
			Encoding e = new ASCIIEncoding();
			for (int i=0; i<headers.Count; i++) {
				if (headers[i] != null && ((Header) headers[i]).type != Header.HeaderType.ContentLength)
					s += headers[i].ToString() + "\r\n";
			}
			return s;
		}

		public virtual byte[] Assemble() { return null; }

	}


	/// <summary>SIP request Message</summary>
	public class RequestMessage : Message {

		public string	method = null;

		public string	reqURI = null;

		public string	sipVer = null;

		public RequestMessage () : base() {
			this.type = MessageType.Request;
		}

		public RequestMessage (string method, string reqURI) : base() {
			this.type = MessageType.Request;
			this.method = method;
			this.reqURI = reqURI;
			this.sipVer = "SIP/2.0";
		}

		public RequestMessage (string method, string reqURI, string sipVer) : base() {
			this.type = MessageType.Request;
			this.method = method;
			this.reqURI = reqURI;
			this.sipVer = sipVer;
		}

		public static RequestMessage ParseStartline (string startLine) {

			RequestMessage m = new RequestMessage ();
			Tokenizer tok = new Tokenizer (startLine);

			if ((m.method = tok.next(' ')) == null)
				throw new Exception ("Invalid request start line 1");

			if ((m.reqURI = tok.next(' ')) == null)
				throw new Exception ("Invalid request start line 2");

			if ((m.sipVer = tok.rest()) == null)
				throw new Exception ("Invalid request start line 3");
			return m;
		}

		public override void Dump () {
			Console.WriteLine (method + " " + reqURI + " " + sipVer);
			base.Dump ();
		}

		public override byte[] Assemble () {

			string s = method + " " + reqURI + " " + sipVer + "\r\n"
					+ AssembleHeaders();

			int len;
			if (body == null) {
				body = new byte[0];
				len = 0;
			} else
				len = body.Length;
			s += "Content-Length: " + len + "\r\n\r\n";
			
			Encoding e = new ASCIIEncoding();
			byte[] message = new byte[s.Length+body.Length];
			e.GetBytes(s).CopyTo(message, 0);
			body.CopyTo(message, s.Length);
			return message;
		}

		public override bool Equals(object obj)
		{
			if (obj.GetType() == typeof(ResponseMessage))
			{
				return false;
			}
			
			RequestMessage rm;
			rm = (RequestMessage)obj;
			if (this.method == rm.method &&
				this.reqURI == rm.reqURI &&
				this.sipVer == rm.sipVer)
			{
				return true;
			}

			return false;
		}
		public override int GetHashCode()
		{
			return method.GetHashCode() + reqURI.GetHashCode() + sipVer.GetHashCode();
		}
	}
	
	public enum HeaderEncoding {SEMI, COMMA}
}
