using System;
using System.Text;
using System.Threading;
using System.Net;
using System.Collections;
using System.Security.Cryptography;

namespace SIP
{

public class UA {
	public UAS uas;
	public UAC uac;
	public UAConfig config;
	UICallback uiCallback;
	public Transactions transactions;
	ArrayList transports;	// list of Transport (multiple per UA)
	ArrayList calls;
	int callId;
	DateTime created;
	public Resolver resolver;
	public bool running;
	public Scheduler sched;
	Mutex mutex;
	ArrayList regs;
	static RandomNumberGenerator rng = new RNGCryptoServiceProvider();


public UA( UAConfig config, UICallback uiCallback)
{
	this.config = config;
	this.uiCallback = uiCallback;
	uas = new UAS( this);
	uac = new UAC( this);
	transports = new ArrayList();
	transactions = new Transactions( this);
	calls = new ArrayList();
	created = DateTime.Now;
	resolver = new Resolver();
	running = false;
	sched = new Scheduler();
	mutex = new Mutex();
	regs = new ArrayList();
}


public void Lock()
{
	mutex.WaitOne();
}


public void Unlock()
{
	mutex.ReleaseMutex();
}


public void Start()
{
	sched.Start( this);	// start scheduler
	foreach (Transport transport in transports)
		transport.Start();
	running = true;
}


public void Stop()
{
	if ( !running)
		return;
	// running is cleared before hanging up, so callbacks that arrive during shutdown skip the UI.
	running = false;
	// HangUp removes the call from the list, so index 0 advances until the list is empty.
	while ( calls.Count > 0)
		HangUp( (Call) calls[0]);
	foreach (Transport transport in transports)
		transport.Stop();
	// Transports and calls are torn down first because their threads may still schedule or cancel
	// events.
	sched.Stop();	// must be last since threads may access the scheduler
}


public string AdvertiseAddress()
{
	if ( config.natIP != null)
		return config.natIP;
	return TransportUDP.DiscoverLocalAddr( "0.0.0.0");
}


public int NextCallId()
{
	return callId++;
}


public void DumpTransactions()
{
	transactions.Dump();
}


public void DumpRegistrations()
{
}


private static byte[] RandomBytes( int len)
{
	byte[] b = new byte[len];
	// The shared crypto generator is locked because several threads create tags, sequence numbers
	// and Call-IDs.
	lock ( rng) {
		rng.GetBytes( b);
	}
	return b;
}


public string CreateTag()
{
	return Util.ToHex( RandomBytes( 8));
}


public uint CreateSeq()
{
	// The top bit is masked so the starting CSeq fits in 31 bits and leaves room to increment.
	return BitConverter.ToUInt32( RandomBytes( 4), 0) & 0x7FFFFFFF;
}


public string CreateCallId()
{
	// 16 random bytes give 32 hex characters, and the advertised address is appended as the host
	// part.
	return Util.ToHex( RandomBytes( 16)) + "@" + AdvertiseAddress();
}


public void AddCall( Call call)
{
	if ( call.id < 0)
		call.id = NextCallId();
	calls.Add( call);
}

public void RemoveCall( Call call)
{
	calls.Remove( call);
}



public Call FindCallByTransaction( int id)
{
	int pos;
	Call call;

	for ( pos = 0; pos < calls.Count; pos++) {
		call = (Call) calls[pos];
		if ( call.transactionId == id)
			return call;
	}
	return null;
}


public Call FindCall( string callId, string remoteTag, string localTag)
{
	int pos;
	Call call;

	for ( pos = 0; pos < calls.Count; pos++) {
		call = (Call) calls[pos];
		// A null field matches only a null field on the other side. Call-ID, remote tag and local
		// tag must all match.
		if ( call.callId == null && callId != null)
			continue;
		if ( call.callId != null && callId == null)
			continue;
		if ( ( call.callId != null || callId != null) && !call.callId.Equals( callId))
			continue;

		if ( call.remoteTag == null && remoteTag != null)
			continue;
		if ( call.remoteTag != null && remoteTag == null)
			continue;
		if ( ( call.remoteTag != null || remoteTag != null) && !call.remoteTag.Equals( remoteTag))
			continue;

		if ( call.localTag == null && localTag != null)
			continue;
		if ( call.localTag != null && localTag == null)
			continue;
		if ( ( call.localTag != null || localTag != null) && !call.localTag.Equals( localTag))
			continue;
		return call;
	}
	return null;
}


public bool AddTransport( Transport t)
{
	transports.Add( t);
	return true;
}

/// <summary>
/// Only the protocol is compared, case-insensitively. The first transport of that protocol wins,
/// and ip and port have no effect.
/// </summary>
public Transport FindTransport( IPAddress ip, string port, string proto)
{
	int pos;
	Transport transport;

	for ( pos = 0; pos < transports.Count; pos++) {
		transport = (Transport) transports[pos];
		if ( transport.GetProtocol().ToLower().Equals( proto.ToLower()))
			return transport;
	}
	return null;
}


public Registration AddRegistration( string uri)
{
	int pos;

	// Adding an existing URI returns the same Registration object, so repeated calls never
	// duplicate entries.
	for ( pos = 0; pos < regs.Count; pos++)
		if ( ((Registration) regs[pos]).uri.Equals( uri))
			return (Registration) regs[pos];

	Registration r = new Registration( uri);
	regs.Add( r);
	return r;
}


public Registration FindRegistration( string uri)
{
	int pos;

	Logger.Debug( "Searching for '" + uri + "'");
	for ( pos = 0; pos < regs.Count; pos++) {
		Logger.Debug( "Comparing with '" + ((Registration) regs[pos]).uri);
		if ( ((Registration) regs[pos]).uri.Equals( uri))
			return (Registration) regs[pos];
	}
	return null;
}


public Registration FindRegistration( Registration reg)
{
	int pos;

	for ( pos = 0; pos < regs.Count; pos++)
		if ( (Registration) regs[pos] == reg)
			return (Registration) regs[pos];

	return null;
}


public void RemoveRegistration( Registration reg)
{
	// A pending renewal is cancelled before removal, so a removed registration is never re-sent.
	if ( reg.schedId >= 0) {
		sched.Cancel( reg.schedId);
		reg.schedId = -1;
	}

	regs.Remove( reg);
}


public string BuildFrom( string display, string uri)
{
	if ( display != null)
		return "\"" + display + "\" <" + uri + ">";
	return "<" + uri + ">";
}


public string BuildContact( string uri)
{
	int pos;
	string username;
	Transport transport = FindTransport( null, null, "udp");

	// With no UDP transport, the given URI is returned unchanged.
	if ( transport == null)
		return uri;

	// Without a user part, or with '@' as the last character, the contact is just the advertised
	// address and UDP port.
	pos = uri.IndexOf( '@');
	if ( pos < 0 || pos+1 >= uri.Length)
		return AdvertiseAddress() + ":" + transport.LocalPort;

	username = uri.Substring( 0, pos);
	return username + "@" + AdvertiseAddress() + ":" + transport.LocalPort;
}


/// <summary>
/// Only algorithm "md5" (any case) with qop "auth" (or absent, or a list that offers it) produces
/// a header. Every other combination returns null, so callers must treat null as "cannot answer
/// this challenge".
/// </summary>
public ProxyAuthorizationHeader BuildProxyAuthorizationHeader(
		Authorization auth, string alg, string qop,
		string nonce, string method, string requestUri)
{
	string algorithm = "md5";
	string A1 = "";
	string A2 = "";
	string response = "";
	string q = "auth";
	MD5 md5 = new MD5CryptoServiceProvider();

	if ( alg != null)
		algorithm = alg.ToLower();
	if ( algorithm.Equals("md5")) {
		A1 = auth.username + ":" + auth.realm + ":" + auth.passphrase;
	} else if ( algorithm.Equals("md5-sess")) {
		return null;
	} else {
		return null;
	}

	if ( qop != null)
		q = qop.ToLower();
	// The challenge may offer a list, such as "auth,auth-int"; "auth" is answered.
	if ( Array.IndexOf( q.Replace( " ", "").Split( ','), "auth") >= 0) {
		q = "auth";
		A2 = method + ":" + requestUri;
	} else if ( q.Equals("auth-int")) {
		Logger.Debug( "No support for auth-int");
		return null;
	} else {
		return null;
	}

	// response = md5( md5(A1):nonce:md5(A2)), or with a qop
	// md5( md5(A1):nonce:nc:cnonce:qop:md5(A2)) (RFC 2617)
	string nc = "00000001";
	string cnonce = Util.ToHex( RandomBytes( 8));
	if ( algorithm.Equals("md5")) {
		// Digest response is MD5(hex(MD5(A1)) ":" nonce ":" hex(MD5(A2))), where A1 is
		// user:realm:pass and A2 is method:uri; a challenge with qop adds nc, cnonce and qop
		// before hex(MD5(A2)). Algorithm and qop are lowercased first, so they compare
		// case-insensitively.
		string s = 
			Util.ToHex( md5.ComputeHash( Encoding.ASCII.GetBytes( A1))) 
			+ ":" 
			+ nonce
			+ ":" 
			+ ( qop != null ? nc + ":" + cnonce + ":" + q + ":" : "")
			+ Util.ToHex( md5.ComputeHash( Encoding.ASCII.GetBytes( A2)));

		byte[] r = md5.ComputeHash( Encoding.ASCII.GetBytes( s));
		response = Util.ToHex( r);
	}

	string result = "Proxy-Authorization: Digest";
	result += " username=\"" + auth.username + "\"";
	result += ", realm=\"" + auth.realm + "\"";
	result += ", nonce=\"" + nonce +"\"";
	result += ", uri=\"" + requestUri + "\"";
	result += ", response=\"" + response + "\"";
	if ( qop != null)
		result += ", cnonce=\"" + cnonce + "\", qop=" + q + ", nc=" + nc;

	return (ProxyAuthorizationHeader) Header.Parse( result);
}


// Adds a Proxy-Authorization header to the request
// if that request should be authenticated against the server
public void AddProxyAuthenticate( Call call, RequestMessage req)
{
	if ( !call.srvProxyAuth)
		return;
	
	config.Lock();
	Authorization auth = config.FindAuthorization( call.srvRealm);
	if ( auth == null) {
		config.Unlock();
		return;
	}

	// Reuse the authentication header from above on an ACK
	ProxyAuthorizationHeader head;
	// An ACK reuses the header already placed on the INVITE, so it must keep the INVITE's
	// credentials rather than compute new ones for the ACK method.
	if ( req.method.Equals("ACK")) {
		head = (ProxyAuthorizationHeader) call.invite.FindHeader( Header.HeaderType.ProxyAuthorization, 1);
	} else {
		head = BuildProxyAuthorizationHeader( auth, call.srvAlg, call.srvQop,
			call.srvNonce, req.method, req.reqURI);
	}
	config.Unlock();
	if ( head != null)
		req.AddHeaderLast( head);
}


// On 407 responses we will try to authenticate ourselves if we know how
public bool ProxyAuthenticate( UACTrans trans, ResponseMessage res)
{
	Authorization auth;

	// A request that already carries credentials is not retried. This stops an endless 407 loop
	// when the server rejects the credentials.
	if ( trans.initReq.FindHeader( Header.HeaderType.ProxyAuthorization, 1) != null) {
		Logger.Debug( "Already tried to authenticate");
		return false;
	}

	Call call = null;
	// Only INVITE transactions are tied to a call. For other requests, call stays null and only
	// the single retry is made.
	if ( trans.invite) {
		call = FindCallByTransaction( trans.id);
		if ( call == null) {
			Logger.Debug( "Could not find call for transaction");
			return false;
		}
	}

	ProxyAuthenticateHeader pa = (ProxyAuthenticateHeader) res.FindHeader( Header.HeaderType.ProxyAuthenticate, 1);
	if ( pa == null) {
		Logger.Debug( "No ProxyAuthenticate header to authenticate against");
		return false;
	}
	if ( pa.authType != ProxyAuthenticateHeader.Type.Digest) {
		Logger.Log( LogLevel.NOTICE, "Don't know how to handle proxy authenticate type: " + 
			pa.authType);
		return false;
	}

	ProxyAuthenticateDigestHeader header = (ProxyAuthenticateDigestHeader) pa;
	string realm = "";
	string nonce = "";
	string algorithm = "";
	string qop = "";

	algorithm = header.algorithm;
	nonce = header.nonce;
	qop = header.qop;
	realm = header.realm;

	config.Lock();
	auth = config.FindAuthorization( realm);
	if ( auth == null) {
		config.Unlock();
		return false;
	}
	ProxyAuthorizationHeader pah = BuildProxyAuthorizationHeader( auth, algorithm,
		qop, nonce, trans.initReq.method, trans.initReq.reqURI);
	config.Unlock();
	if ( pah == null)
		return false;

	// Remind the call that it has to add authentication headers to every
	// request it sends out
	if ( call != null) {
		call.srvProxyAuth = true;
		call.srvAlg = header.algorithm;
		call.srvNonce = header.nonce;
		call.srvQop = header.qop;
		// The challenge is kept on the call so that later requests in the same dialog, such as
		// BYE, are authenticated without another round trip.
		call.srvRealm = header.realm;
		// Also modify CSeq to give the call on the next request
		CSeqHeader cseq= (CSeqHeader) trans.initReq.FindHeader( Header.HeaderType.CSeq, 1);
		// The resent request must carry a new CSeq, because the server has already seen the old
		// number in the challenged request.
		cseq.seq = call.IncLocalSeq();
	} else {
		// A request outside a call, such as REGISTER, takes the next number too.
		((CSeqHeader) trans.initReq.FindHeader( Header.HeaderType.CSeq, 1)).seq++;
	}
	// The resent request is a new transaction with a branch of its own, so a repeated challenge
	// to the old request no longer matches it.
	Param branch = ((ViaHeader) trans.initReq.FindHeader( Header.HeaderType.Via, 1)).entries[0].FindParameter( "branch");
	branch.val = "z9hG4bK" + Util.GenerateGUID( branch.val);

	// The transaction is reset and the same request object is resent with the new header appended.
	trans.Reset();
	trans.initReq.AddHeaderLast( pah);
	trans.LocalRequest( trans.initReq);
	return true;
}


/// <summary>
/// Same digest rules as the proxy variant.
/// </summary>
public AuthorizationHeader BuildAuthorizationHeader(
		Authorization auth, string alg, string qop,
		string nonce, string method, string requestUri)
{
	string algorithm = "md5";
	string A1 = "";
	string A2 = "";
	string response = "";
	string q = "auth";
	MD5 md5 = new MD5CryptoServiceProvider();

	if ( alg != null)
		algorithm = alg.ToLower();
	if ( algorithm.Equals("md5")) {
		A1 = auth.username + ":" + auth.realm + ":" + auth.passphrase;
	} else if ( algorithm.Equals("md5-sess")) {
		Logger.Debug( "No support for md5-sess");
		return null;
	} else {
		return null;
	}

	if ( qop != null)
		q = qop.ToLower();
	// The challenge may offer a list, such as "auth,auth-int"; "auth" is answered.
	if ( Array.IndexOf( q.Replace( " ", "").Split( ','), "auth") >= 0) {
		q = "auth";
		A2 = method + ":" + requestUri;
	} else if ( q.Equals("auth-int")) {
		Logger.Debug( "No support for auth-int");
		return null;
	} else {
		return null;
	}

	// response = md5( md5(A1):nonce:md5(A2)), or with a qop
	// md5( md5(A1):nonce:nc:cnonce:qop:md5(A2)) (RFC 2617)
	string nc = "00000001";
	string cnonce = Util.ToHex( RandomBytes( 8));
	if ( algorithm.Equals("md5")) {
		string s = 
			Util.ToHex( md5.ComputeHash( Encoding.ASCII.GetBytes( A1))) 
			+ ":" 
			+ nonce
			+ ":" 
			+ ( qop != null ? nc + ":" + cnonce + ":" + q + ":" : "")
			+ Util.ToHex( md5.ComputeHash( Encoding.ASCII.GetBytes( A2)));

		byte[] r = md5.ComputeHash( Encoding.ASCII.GetBytes( s));
		response = Util.ToHex( r);
	}

	string result = "Authorization: Digest";
	result += " username=\"" + auth.username + "\"";
	result += ", realm=\"" + auth.realm + "\"";
	result += ", nonce=\"" + nonce +"\"";
	result += ", uri=\"" + requestUri + "\"";
	result += ", response=\"" + response + "\"";
	if ( qop != null)
		result += ", cnonce=\"" + cnonce + "\", qop=" + q + ", nc=" + nc;

	return (AuthorizationHeader) Header.Parse( result);
}


// Adds an Authorization header to the request if that request
// should be authenticated against the server
public void WWWAuthenticate( Call call, RequestMessage req)
{
	if ( !call.srvWWWAuth)
		return;
	
	config.Lock();
	Authorization auth = config.FindAuthorization( call.srvRealm);
	if ( auth == null) {
		config.Unlock();
		return;
	}

	AuthorizationHeader head;
	// Same ACK rule as for Proxy-Authorization: the INVITE's header is copied, not rebuilt.
	if ( req.method.Equals("ACK")) {
		head = (AuthorizationHeader) call.invite.FindHeader( Header.HeaderType.Authorization, 1);
	} else {
		head = BuildAuthorizationHeader( auth, call.srvAlg, call.srvQop,
			call.srvNonce, req.method, req.reqURI);
	}
	config.Unlock();
	if ( head != null)
		req.AddHeaderLast( head);
}


// On 401 responses we will try to authenticate ourselves if we know how
public bool WWWAuthenticate( UACTrans trans, ResponseMessage res)
{
	Authorization auth;

	// Same one-retry rule as the proxy case, keyed on the Authorization header.
	if ( trans.initReq.FindHeader( Header.HeaderType.Authorization, 1) != null) {
		Logger.Debug( "Already tried to WWW-authenticate");
		return false;
	}

	Call call = null;
	if ( trans.invite) {
		call = FindCallByTransaction( trans.id);
		if ( call == null) {
			Logger.Debug( "Could not find call for transaction");
			return false;
		}
	}

	WWWAuthenticateHeader wa = (WWWAuthenticateHeader) res.FindHeader( Header.HeaderType.WWWAuthenticate, 1);
	if ( wa == null) {
		Logger.Debug( "No WWWAuthenticate header to authenticate against");
		return false;
	}
	if ( wa.authType != WWWAuthenticateHeader.Type.Digest) {
		Logger.Log( LogLevel.NOTICE, "Don't know how to handle WWW authenticate type: " + 
			wa.authType);
		return false;
	}

	WWWAuthenticateDigestHeader header = (WWWAuthenticateDigestHeader) wa;
	string realm = "";
	string nonce = "";
	string algorithm = "";
	string qop = "";

	algorithm = header.algorithm;
	nonce = header.nonce;
	qop = header.qop;
	realm = header.realm;

	config.Lock();
	auth = config.FindAuthorization( realm);
	if ( auth == null) {
		config.Unlock();
		return false;
	}
	AuthorizationHeader ah = BuildAuthorizationHeader( auth, algorithm,
		qop, nonce, trans.initReq.method, trans.initReq.reqURI);
	config.Unlock();
	if ( ah == null)
		return false;

	// Remind the call that it has to add authentication headers to every
	// request it sends out
	if ( call != null) {
		call.srvWWWAuth = true;
		call.srvAlg = header.algorithm;
		call.srvNonce = header.nonce;
		call.srvQop = header.qop;
		call.srvRealm = header.realm;
		// Also modify CSeq to give the call on the next request
		CSeqHeader cseq= (CSeqHeader) trans.initReq.FindHeader( Header.HeaderType.CSeq, 1);
		// Same CSeq rule as for 407: the retried request needs a fresh sequence number.
		cseq.seq = call.IncLocalSeq();
	} else {
		((CSeqHeader) trans.initReq.FindHeader( Header.HeaderType.CSeq, 1)).seq++;
	}
	Param branch = ((ViaHeader) trans.initReq.FindHeader( Header.HeaderType.Via, 1)).entries[0].FindParameter( "branch");
	branch.val = "z9hG4bK" + Util.GenerateGUID( branch.val);

	trans.Reset();
	trans.initReq.AddHeaderLast( ah);
	trans.LocalRequest( trans.initReq);
	return true;
}


public void OutboundRedirect( UACTrans trans, ResponseMessage res)
{
	ContactHeader ct = (ContactHeader) res.FindHeader( Header.HeaderType.Contact, 1);
	// A redirect with no Contact to follow is completed as a normal final response.
	if ( ct == null || ct.contacts.Length == 0) {
		OutboundCompleted( trans.id, res);
		return;
	}

	Call origCall = FindCallByTransaction( trans.id);
	if ( origCall == null) {
		Logger.Log( LogLevel.ERROR, "Could not find call to redirect");
		OutboundCompleted( trans.id, res);
		return;
	}
	// Each redirected call carries a count from its predecessor, and a chain is stopped at five
	// hops.
	if ( origCall.redirect >= 5) {
		Logger.Log( LogLevel.NOTICE, "Too many redirects");
		OutboundCompleted( trans.id, res);
		return;
	}

	Logger.Log( LogLevel.NOTICE, "Redirecting call to " + ct.contacts[0].contact.uri);
	// Only the first Contact is tried, and the original call is handed to the UI together with the
	// new one.
	Call newCall = uac.StartCall( ct.contacts[0].contact.uri);
	newCall.redirect = origCall.redirect+1;
	uiCallback.OutboundRedirect( origCall, newCall);
}


// To interface between SDP and other fields
public void ProcessSDP( Call call, SDP sdp)
{
}


public byte[] BuildSDP( Call call)
{
	return BuildSDP( null, call);
}


// To build an SDP message for an outgoing call
// Goes through the supported media and formats and build the SDP 
// based on config info
// If there is a remote SDP the media list only contains
// the formats from the remote list that we support.
// For now it assumes that we are using the RTP/AVP transport only in
// a first version

public byte[] BuildSDP( SDP remoteSDP, Call call)
{
	string name;
	SDPItemSessionName remoteName = null;

	if ( remoteSDP != null) {
		// The remote session name is echoed back when present.
		remoteName = (SDPItemSessionName) remoteSDP.FindItem( 's', 1);
		if ( remoteName == null) {
			Logger.Debug( "Missing session name in remote SDP");
		}
	}
	if ( remoteName == null) {
		name = "Welvotec";
	} else {
		name = remoteName.name;
	}

	string rtpMaps = "";
	string result = "";
	result += "v=0\r\n";	// version
	result += "o=none 0 0 IN IP4 " + AdvertiseAddress() + "\r\n";
	result += "s=" + name + "\r\n";	// session name
	result += "c=IN IP4 " + AdvertiseAddress() + "\r\n";
	result += "t=0 0\r\n";	// time

	// m=audio mediaport RTP/AVP fmt fmt fmt
	result += "m=audio " + call.rtpChannel.localPort + " RTP/AVP";

	// When answering an offer, only codecs from the remote m= line that we also support are
	// listed, in the remote order.
	if ( remoteSDP != null) {
		// If there is a remote SDP we select the codecs from their list that we support
		SDPItemMedia media = (SDPItemMedia) remoteSDP.FindItem( 'm', 1);
		Tokenizer toker = new Tokenizer( media.fmts);
		while ( toker.HasMore()) {
			string fmt = toker.next( ' ');
			// Get the rtpmap for this fmt if there is one
			SDPItemAttribute.AttrRtpmap rtpm = remoteSDP.FindMediaRTPMapAttr( media, fmt);
			// Dynamic payload types are matched by encoding name. Static ones are matched by
			// number when there is no rtpmap.
			if ( rtpm != null) {
				// If there is we find out if we support that encoding
				config.Lock();
				RTP.AVP avp = config.FindAVP( rtpm.encoding);
				if ( avp != null) {
					result += " " + (int) avp.type;
					rtpMaps += "a=rtpmap:" + (int) avp.type + " " + 
						avp.name + "/" + avp.freq + "\r\n";
				}
				config.Unlock();
			} else {
				// If there is no rtpmap we expect a static encoding type
				config.Lock();
				try {
					RTP.AVP avp = config.FindAVP( int.Parse( fmt));
					if ( avp != null) {
						result += " " + (int) avp.type;
						rtpMaps += "a=rtpmap:" + (int) avp.type + " " + 
							avp.name + "/" + avp.freq + "\r\n";
					}
				} catch ( FormatException) {
					Logger.Log( LogLevel.NOTICE, "Invalid RTP/AVP codec: " + fmt);
				} catch ( OverflowException) {
					Logger.Log( LogLevel.NOTICE, "Invalid RTP/AVP codec: " + fmt);
				}
				config.Unlock();
			}
		}

		// The m= line is closed only after the loop, because the formats are appended to it one by
		// one.
		result += "\r\n" + rtpMaps;
	} else {
		// If there is no remote SDP we insert all our supported codecs
		// list m= line fmt fields
		config.Lock();
		result += " " + config.CodecTypeString() + "\r\n";

		// list a=rtpmap: lines for encoding types
		result += config.CodecRTPMapString();
		config.Unlock();
	}

	return Encoding.ASCII.GetBytes( result);
}


public void Connected( int transId)
{
	Call call = FindCallByTransaction( transId);
	if ( call == null) {
		Logger.Debug( "Connected unknown call with transaction id " + transId);
		return;
	}
	Connected( call);
}


public void Connected( Call call)
{
	call.connected = true;
	if ( running) {
		uiCallback.Connected( call);
	} else {
		// A call that connects after Stop is hung up straight away instead of being shown.
		uac.HangUp( call);
		RemoveCall( call);
	}
}


public bool Ring( Call call)
{
	if ( !running)
		return false;
	return uiCallback.Ring( call);
}


public void RemoteHangup( Call call)
{
	RemoveCall( call);
	call.rtpChannel.inStream.Stop();
	if ( running)
		uiCallback.Hangup( call);
}


// This function updates the RTP channel information based
// on an (inbound or outbound) SDP
public bool UpdateRTP( Call call, SDP sdp)
{
	// Remember SDP for (re-)invites
	call.remoteSDP = sdp;

	SDPItemConnectionData cd = (SDPItemConnectionData) sdp.FindItem( 'c', 1);
	SDPItemMedia media = (SDPItemMedia) sdp.FindItem( 'm', 1);
	if ( cd == null || media == null) {
		Logger.Log( LogLevel.NOTICE, "Missing connection data or media in SDP");
		return false;
	}

	try {
		// The remote RTP address and port come from the first c= and m= lines.
		call.rtpChannel.UpdateRemote( cd.addr, int.Parse( media.port));
	} catch ( FormatException) {
		Logger.Log( LogLevel.NOTICE, "Invalid remote media port: " + media.port);
		return false;
	} catch ( OverflowException) {
		Logger.Log( LogLevel.NOTICE, "Invalid remote media port: " + media.port);
		return false;
	}


	// Map the codec type (selected to be sent to from the other end) to an rtp packet to be 
	// sent from us. Really we don't need to know if what this type means encoding-wise,
	// since we are just passing the packets along, we only need to decide which
	// codec to use internally so that we can tell it how to decode packets
	Tokenizer toker = new Tokenizer( media.fmts);
	while ( toker.HasMore()) {
		string fmt = toker.next( ' ');
		// Get the rtpmap for this fmt if there is one
		SDPItemAttribute.AttrRtpmap rtpm = sdp.FindMediaRTPMapAttr( media, fmt);
		int type = -1;
		// A format without an rtpmap is a static payload type, found by its number as in BuildSDP.
		if ( rtpm != null || int.TryParse( fmt, out type)) {
			// If there is we find out if we support that encoding
			config.Lock();
			RTP.AVP avp = rtpm != null ? config.FindAVP( rtpm.encoding) : config.FindAVP( type);
			if ( avp != null) {
				try {
					call.rtpChannel.MapOutboundCodec( avp, int.Parse( fmt));
				} catch ( FormatException) {
					Logger.Log( LogLevel.NOTICE, "Invalid rtpmap for codec format " + rtpm.encoding);
				} catch ( OverflowException) {
					Logger.Log( LogLevel.NOTICE, "Invalid rtpmap for codec format " + rtpm.encoding);
				}
			}
			config.Unlock();
		}
	}
	return true;
}


// Called when we receive a 1XX response other than 100
public void OutboundProceeding( int transId, ResponseMessage res)
{
	Call call = FindCallByTransaction( transId);
	if ( call == null) {
		Logger.Debug( "Outbound proceeding on unknown call");
		return;
	}

	// Update remote tag for possibly forked INVITE
	if ( call.remoteTag == null) {
		ToHeader to = (ToHeader) res.FindHeader( Header.HeaderType.To, 1);
		call.remoteTag = to.tag;
	}

	// Update contact for future requests such as BYE
	ContactHeader ch = (ContactHeader) res.FindHeader( Header.HeaderType.Contact, 1);
	if ( ch != null && ch.contacts.Length > 0) {
		call.contact = ch.contacts[0].contact.uri;
	}

	// Record remote media address info
	if ( call.remoteSDP == null && res.sdp != null && !UpdateRTP( call, res.sdp))
		return;

	if ( running) {
		uiCallback.OutboundProceeding( call, res);
	}
}


// Called when we receive a 2XX response to an outbound call
public void OutboundConnected( int transId, ResponseMessage res)
{
	Call call = FindCallByTransaction( transId);
	if ( call == null) {
		Logger.Debug( "Outbound connect on unknown call");
		return;
	}

	// A 2xx that arrives after our CANCEL is ignored here.
	if ( call.canceled) {
		Logger.Debug( "Outbound connect on canceled call");
		return;
	}

	// Update remote tag for possibly forked INVITE
	if ( call.remoteTag == null) {
		ToHeader to = (ToHeader) res.FindHeader( Header.HeaderType.To, 1);
		call.remoteTag = to.tag;
	}

	// Update contact for future requests such as BYE
	ContactHeader ch = (ContactHeader) res.FindHeader( Header.HeaderType.Contact, 1);
	if ( ch != null && ch.contacts.Length > 0) {
		call.contact = ch.contacts[0].contact.uri;
	}

	// Record new route-Set
	RecordRouteHeader rr;
	int n = 1;
	while ( true) {
		rr = (RecordRouteHeader) res.FindHeader( Header.HeaderType.RecordRoute, n);
		if ( rr == null)
			break;
		// Iterate over list in case of a RecordRoute with a comma separated list of addresses
		for ( int pos = 0; pos < rr.routes.Count; pos++) {
			call.AddRoute( (Address) rr.routes[pos]);
		}
		n++;
	}
	// The route set is built from every Record-Route header in order and is then frozen.
	call.routeFinal = true;

	// Record remote media address info
	if ( call.remoteSDP == null && res.sdp != null && !UpdateRTP( call, res.sdp))
		return;
	call.connected = true;

	if ( running) {
		uiCallback.OutboundConnected( call);
	}
}


public void OutboundTimeout( int transId)
{
	Call call = FindCallByTransaction( transId);
	if ( call == null) {
		// Probably a canceled call.
		return;
	}

	if ( call.canceled) {
		Logger.Debug( "Canceled call timed out");
		return;
	}

	call.End();
	RemoveCall( call);
	if ( running) {
		uiCallback.OutboundTimeout( call);
	}
}


public void OutboundCompleted( int transId, ResponseMessage res)
{
	Call call = FindCallByTransaction( transId);
	if ( call == null) {
		Logger.Debug( "Outbound completed on unknown call, (transaction ID " + transId);
		return;
	}
	if ( call.canceled) {
		Logger.Debug( "Canceled call completed");
	}

	call.End();
	RemoveCall( call);
	if ( running) {
		uiCallback.OutboundCompleted( call, res);
	}
}


// Store the completion of a REGISTER request
public void RegisterCompleted( UACTrans trans, ResponseMessage res)
{
	int expiration = 3600;
	Registration reg;

	ContactHeader ch = (ContactHeader) trans.initReq.FindHeader( Header.HeaderType.Contact, 1);
	if ( ch == null) {
		Logger.Log( LogLevel.ERROR, "REGISTER request without initial Contact header");
		return;
	}
	ContactHeader resch = (ContactHeader) res.FindHeader( Header.HeaderType.Contact, 1);
	ToHeader to = (ToHeader) trans.initReq.FindHeader( Header.HeaderType.To, 1);
	if ( to == null) {
		Logger.Log( LogLevel.ERROR, "REGISTER request without To header");
		return;
	}

	reg = FindRegistration( to.to.uri);
	if ( reg == null) {
		Logger.Log( LogLevel.NOTICE, "REGISTER response to unknown URI");
		return;
	}

	if ( res.status.Equals( "200")) {
		reg.state = 1;
		// first and last both start at the first success, and later renewals move only last.
		if ( reg.registrations == 0) {
			reg.first = DateTime.Now;
			reg.last = reg.first;
		} else {
			reg.last = DateTime.Now;
		}
		reg.registrations++;

		// An expires=0 sent in our own Contact means this REGISTER was an un-registration. That
		// takes priority over whatever lifetime the server echoes back.
		Param e = ch.contacts[0].FindParam( "expires");
		if ( e != null && e.val.Equals( "0")) {
			// Remove
			expiration = 0;
		} else if ( resch != null) {
			e = resch.contacts[0].FindParam( "expires");
			if ( e != null) {
				try {
					// An unparsable expires value keeps the 3600 s default rather than failing the
					// registration.
					expiration = int.Parse( e.val);
				} catch ( FormatException) {
					Logger.Log( LogLevel.NOTICE, "Invalid expires parameter: " + e.val);
				}
			}
		}

		if ( expiration == 0) {
			// a.) Expires == 0 schedule for removal
			Logger.Debug( "Removing registration for " + reg.uri);
			RemoveRegistration( reg);
		} else {
			// b.) Expires > 0 schedule for re-registration
			// Enforce minimum rereg interval
			if ( expiration < 10)
				expiration = 10;
			// Re-registration is scheduled at half the granted lifetime, counted from the last
			// success, so it is renewed before it lapses. For example, expires=3600 gives a
			// renewal 1800 s later, and expires=4 is raised to 10 and gives 5 s.
			reg.next = reg.last.AddSeconds( expiration/2);
			Logger.Debug( "Next registration: " + reg.next);
			reg.schedId = sched.ScheduleEvent( reg.next, new ReRegister(), reg);
		}
	} else {
		// Any final status other than 200 drops the registration and its pending renewal.
		RemoveRegistration( reg);
	}

	// The UI hears about failures and about the first success only. Periodic renewals stay silent.
	if ( !res.status.Equals( "200") || reg.registrations == 1) {
		uiCallback.RegisterCompleted( to.to.uri, res);
	}
}


// Take appropriate action when a sent method times out
public void RequestTimeout( UACTrans trans)
{
	switch ( trans.initReq.method) {
	case "REGISTER":
		ToHeader th = (ToHeader) trans.initReq.FindHeader( Header.HeaderType.To, 1);
		if ( th == null) {
			Logger.Debug( "Missing To header in REGISTER request");
			return;
		}

		Registration reg = FindRegistration( th.to.uri);
		if ( reg == null) {
			Logger.Debug( "No registration for timed out user " + th.to.uri );
			return;
		}

		RemoveRegistration( reg);
		uiCallback.RegisterTimeout( th.to.uri);
		break;
	default:
		Logger.Debug( "Nothing to do on " + trans.initReq.method + " timeout");
		break;
	}
}


public void Canceled( Call call)
{
	// Repeated cancel notifications are ignored, so the UI is told once.
	if ( call.canceled)
		return;
	call.canceled = true;
	call.End();
	RemoveCall( call);
	if ( running) {
		uiCallback.Canceled( call);
	}
}


// Call from application to accept an incoming call
public bool AcceptCall( Call call)
{
	if ( !running)
		return false;
	UASTrans trans = transactions.FindUASTrans( call.transactionId);
	if ( trans == null)
		return false;
	return uas.AcceptCall( call, trans);
}


// Call from application to reject an incoming call
public bool RejectCall( Call call)
{
	if ( !running)
		return false;
	return uas.RejectCall( call);
}


// Call from application to close an outgoing call
public bool HangUp( Call call)
{
	// The call is removed and its inbound audio stopped before the BYE is sent.
	RemoveCall( call);
	call.rtpChannel.inStream.Stop();
	return uac.HangUp( call);
}


public Call StartCall( string remoteAddr)
{
	if ( !running)
		return null;
	return uac.StartCall( remoteAddr);
}


public bool CancelCall( Call call)
{
	if ( !running)
		return false;
	// The call is removed before CANCEL is sent, so a late final response finds no call.
	call.End();	// Will not be hung up if canceled in time
	RemoveCall( call);
	return uac.CancelCall( call);
}


// Perform registration of this user's location, roaming etc.
// Currently performs only registration for local user
public int Register( string addr)
{
	if ( !running)
		return -1;
	Registration reg = AddRegistration( addr);
	// state is negative when no registration is active or pending, 0 while waiting for the OK, and
	// 1 after success.
	if ( reg.state >= 0) {
		Logger.Debug( "Active registration already exists");
		return 0;
	}

	int result = uac.Register( addr);
	if ( result < 0) {
		RemoveRegistration( reg);
	}
	// On a send failure the registration has already been dropped, so this only marks the detached
	// object.
	reg.state = 0;	// A registration is pending while we are waiting for the OK
	return result;
}


// Perform un-registration of this user's location
// Currently performs only un-registration for local user
public int UnRegister( string addr)
{
	if ( !running)
		return -1;
	// AddRegistration creates an entry if none exists, so this lookup never returns null.
	Registration reg = AddRegistration( addr);
	if ( reg.state < 0) {
		Logger.Debug( "No active registration for: " + addr);
		return 0;

	}

	// Send REGISTER request to un-register us with the specific registrar
	// Nothing more we need to do here unless we want to maintain state about
	// the un-registrations
	return uac.UnRegister( addr);
}
}
}
