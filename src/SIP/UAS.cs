/*
 * Implements the server side of SIP for a user agent. UASTrans is one server transaction:
 * RemoteRequest receives each request that matches it and, while the transaction is in Start,
 * passes the request by method to a UAS handler. The handlers build replies with BuildResponse and
 * send them back through the transaction's LocalResponse. LocalResponse moves the transaction's
 * state, stores the last response for retransmission, schedules removal and sends through
 * SendMessage. The shared UA owns the call list, the transaction table, the scheduler, the
 * resolver and the codec configuration. An INVITE that passes its checks is left ringing until
 * AcceptCall or RejectCall sends the final answer on the stored INVITE transaction.
 */
namespace SIP
{
	using System;
	using System.Text;
	using System.Collections;
	using RTP;

	/// <summary>
	/// Has no state of its own beyond the UA; every handler reads and changes calls and
	/// transactions through it.
	/// </summary>
	public class UAS
	{
		public UA	ua;
		
		public UAS(UA ua)
		{
			this.ua = ua;
		}

		/// <summary>
		/// Shortcut for a response without a body; contentType and content are not used by the full
		/// overload.
		/// </summary>
		public ResponseMessage BuildResponse(string status, string reason, RequestMessage req)
		{
			return BuildResponse(status, reason, req, null, null);
		}

		/// <summary>
		/// Builds a response whose dialog headers come from the request: every Via in order, then
		/// To, From, Call-ID and CSeq. Callers add Allow, Accept, Warning, route or body headers
		/// afterwards.
		/// </summary>
		public ResponseMessage BuildResponse(string status, string reason,
							 RequestMessage req, string contentType, byte[] content)
		{
			Header header;
			int seq;

			ResponseMessage res = new ResponseMessage("SIP/2.0", status, reason);
			// Header indexes start at 1; the loop stops at the first index for which FindHeader
			// returns null, so all Via headers are kept in their order.
			seq = 1;
			while ((header = req.FindHeader(Header.HeaderType.Via, seq)) != null) {
				res.AddHeaderLast(header);
				seq++;
			}
			res.AddHeaderLast(req.FindHeader(Header.HeaderType.To, 1));
			res.AddHeaderLast(req.FindHeader(Header.HeaderType.From, 1));
			res.AddHeaderLast(req.FindHeader(Header.HeaderType.CallId, 1));
			res.AddHeaderLast(req.FindHeader(Header.HeaderType.CSeq, 1));
			// A fixed Max-Forwards of 70 is added to every response built here.
			res.AddHeaderLast(Header.Parse("Max-Forwards: 70"));

			return res;
		}

		/// <summary>
		/// Checks an incoming INVITE in a fixed order: re-INVITE, then, when it has a body type,
		/// SDP type, media line, RTP/AVP transport and a shared audio codec. Any failure sends a
		/// final error and returns before a Call is created.
		/// </summary>
		public void HandleInvite(RequestMessage req, UASTrans trans)
		{
			CallIdHeader callIdHeader;
			CSeqHeader  cseqHeader;
			ContactHeader contactHeader;
			ContentTypeHeader contentTypeHeader;
			FromHeader fromHeader;
			ResponseMessage res;
			RecordRouteHeader recRouteHdr;
			SDP sdp;
			SDPItemMedia media;
			string fmt;
			SDPItemAttribute.AttrRtpmap rtpmap;
			RTP.AVP avp;
			Call call;
			SubjectHeader subjHeader;
			ToHeader toHeader;
			ViaHeader viaHeader;
			bool supported;

			callIdHeader = (CallIdHeader)req.FindHeader(Header.HeaderType.CallId, 1);
			fromHeader = (FromHeader)req.FindHeader(Header.HeaderType.From, 1);
			toHeader = (ToHeader)req.FindHeader(Header.HeaderType.To, 1);
			cseqHeader = (CSeqHeader)req.FindHeader(Header.HeaderType.CSeq, 1);
			viaHeader = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 1);
			subjHeader = (SubjectHeader)req.FindHeader(Header.HeaderType.Subject, 1);
			contentTypeHeader = (ContentTypeHeader)req.FindHeader(Header.HeaderType.ContentType, 1);

			// A To tag together with a From tag marks a request inside an existing dialog, so this
			// INVITE is a re-INVITE. It is answered at once with 481 if the dialog is unknown and
			// with 488 if it is known, because changing a session is not supported.
			if (toHeader.tag != null && fromHeader.tag != null) {
				call = ua.FindCall(callIdHeader.callId, fromHeader.tag, toHeader.tag);
				if (call == null) {
					res = BuildResponse("481", "Call/Transaction Does Not Exist", req);
					res.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, OPTIONS, CANCEL, BYE"));
				} else {
					res = BuildResponse("488", "Not Acceptable Here", req);
					res.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, OPTIONS, CANCEL, BYE"));
				}
				trans.LocalResponse(res);
				return;
			}

			// An INVITE without a body type carries no offer: the SDP checks are skipped, and
			// AcceptCall makes the offer in the 200.
			if (contentTypeHeader != null) {
				// A case-insensitive exact match; any other body type gets 415 with an Accept
				// header naming SDP.
				if (contentTypeHeader.content.ToLower().CompareTo("application/sdp") != 0) {
					res = BuildResponse("415", "Unsupported Media Type", req);
					res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
					trans.LocalResponse(res);
					return;
				}

				// The body is read as ASCII text before parsing; only the first m= line is checked
				// below.
				sdp = SDP.Parse(Encoding.ASCII.GetString(req.body));
				media = (SDPItemMedia)sdp.FindItem('m', 1);
				if (media == null) {
					res = BuildResponse("488", "Not Acceptable Here", req);
					res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
					res.AddHeaderLast(Header.Parse("Warning: Missing media item ('m') in SDP"));
					trans.LocalResponse(res);
					return;
				}
				if (media.transport.ToLower().CompareTo("rtp/avp") != 0) {
					res = BuildResponse("488", "Not Acceptable Here", req);
					res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
					res.AddHeaderLast(Header.Parse("Warning: Only supported SDP media type is RTP/AVP"));
					trans.LocalResponse(res);
					return;
				}

				// Codecs are accepted if any payload format in the m= line matches a configured audio
				// AVP: by its rtpmap, or by number for a static type without one. The first match is
				// enough.
				Tokenizer fmtTokenizer = new Tokenizer(media.fmts);
				supported = false;
				while (fmtTokenizer.HasMore()) {
					// fmts is split on spaces. For example, with formats "97 0", where 97 has an
					// rtpmap whose encoding is not configured, 0 has no rtpmap and parses as an
					// int, so FindAVP(0) decides. When an rtpmap exists, TryParse is not evaluated
					// and type stays -1 unused.
					fmt = fmtTokenizer.next(' ');
					rtpmap = sdp.FindMediaRTPMapAttr(media, fmt);
					int type = -1;
					if (rtpmap != null || int.TryParse(fmt, out type)) {
						avp = rtpmap != null ? ua.config.FindAVP(rtpmap.encoding) : ua.config.FindAVP(type);
						if (avp != null && avp.audio == true) {
							supported = true;
							break;
						}
					}
				}
				if (supported == false) {
					res = BuildResponse("488", "Not Acceptable Here", req);
					res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
					res.AddHeaderLast(Header.Parse("Warning: No common codecs for session"));
					trans.LocalResponse(res);
					return;
				}
			}
			// 100 Trying goes out only after every check has passed, so a rejected INVITE gets its
			// error as the first response.
			res = BuildResponse("100", "Trying", req);
			res.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, OPTIONS, CANCEL, BYE"));
			res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
			trans.LocalResponse(res);

			call =  new Call(req);
			// Every inbound call starts on the configured first RTP port.
			call.rtpChannel.localPort = ua.config.rtpStartPort;

			call.inbound = true;
			call.localTag = ua.CreateTag();
			// The local tag goes on the INVITE's To, which BuildResponse copies, so the 180, 486,
			// 487 and 603 carry it too.
			toHeader.tag = call.localTag;
			ua.AddCall(call);
			call.transactionId = trans.id;
			call.invite = req;
			// Only the first address of the first Contact header becomes the call's remote target.
			contactHeader = (ContactHeader)req.FindHeader(Header.HeaderType.Contact, 1);
			if (contactHeader != null && contactHeader.contacts.Length > 0) {
				call.contact = contactHeader.contacts[0].contact.uri;
			}
			int hdrIdx = 1;
			// The route set is every Record-Route of the INVITE, in order.
			while ((recRouteHdr = (RecordRouteHeader)req.FindHeader(Header.HeaderType.RecordRoute, hdrIdx)) != null) {
				foreach (Address route in recRouteHdr.routes) {
				  call.AddRoute(route);
				}
				hdrIdx++;
			}
			// Marks the route set as settled; later messages in the dialog do not change it.
			call.routeFinal = true;

			// UA.Ring decides between ringing and busy. The 180 keeps the transaction in
			// Proceeding; the 486 is final and moves it to Completed.
			if (ua.Ring(call) == true) {
				res = BuildResponse("180", "Ringing", req);
				res.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, OPTIONS, CANCEL, BYE"));
				res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
				trans.LocalResponse(res);
			} else {
				res = BuildResponse("486", "Busy Here", req);
				res.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, OPTIONS, CANCEL, BYE"));
				trans.LocalResponse(res);
			}
		}

		/// <summary>
		/// Answers a BYE and ends the matching call. The dialog is looked up by Call-ID and both
		/// tags, and an unknown one gets 481.
		/// </summary>
		public void HandleBye(RequestMessage req, UASTrans trans)
		{
			Call call;
			CallIdHeader callIdHeader;
			FromHeader fromHeader;
			ResponseMessage res;
			ToHeader toHeader;

			fromHeader = (FromHeader)req.FindHeader(Header.HeaderType.From, 1);
			toHeader = (ToHeader)req.FindHeader(Header.HeaderType.To, 1);
			callIdHeader = (CallIdHeader)req.FindHeader(Header.HeaderType.CallId, 1);
			call = ua.FindCall(callIdHeader.callId, fromHeader.tag, toHeader.tag);
			if (call == null) {
				res = BuildResponse("481", "Call/Transaction Does Not Exist", req);
				trans.LocalResponse(res);
				return;
			}

			res = BuildResponse("200", "OK", req);
			if (call.HasRoute() == true) {
				// The call's route set, as built from the INVITE's Record-Route headers, goes back
				// on the 200.
				res.AddHeaderLast(Header.Parse(call.GetRoute()));
			}
			trans.LocalResponse(res);

			// The UA is told of the hangup only after the 200 has been passed to the transaction.
			ua.RemoteHangup(call);
		}

		/// <summary>
		/// Completes the three-way handshake of an accepted INVITE. An ACK for an unknown dialog
		/// gets 481, although no response is normally sent for an ACK.
		/// </summary>
		public void HandleAck(RequestMessage req, UASTrans trans)
		{
			Call call;
			CallIdHeader callIdHeader;
			FromHeader fromHeader;
			ResponseMessage res;
			ToHeader toHeader;
			UASTrans inviteTrans;

			fromHeader = (FromHeader)req.FindHeader(Header.HeaderType.From, 1);
			toHeader = (ToHeader)req.FindHeader(Header.HeaderType.To, 1);
			callIdHeader = (CallIdHeader)req.FindHeader(Header.HeaderType.CallId, 1);
			call = ua.FindCall(callIdHeader.callId, fromHeader.tag, toHeader.tag);
			if (call == null) {
				res = BuildResponse("481", "Call/Transaction Does Not Exist", req);
				trans.LocalResponse(res);
				return;
			}

			// The ACK's own transaction and the INVITE transaction stored on the call are both
			// removed, so later retransmits of either no longer match them.
			ua.transactions.Remove(trans);			
			inviteTrans = ua.transactions.FindUASTrans(call.transactionId);
			if (inviteTrans != null) {
				ua.transactions.Remove(inviteTrans);
			}
			// The answer to an offer made in the 200 comes in the ACK.
			if (call.remoteSDP == null && req.sdp != null) {
				ua.UpdateRTP(call, req.sdp);
			}
			// Connected is signalled only for a call already answered by AcceptCall; an ACK for a
			// 486 or 603 leaves the call as it is.
			if (call.accepted == true) {
				ua.Connected(call);
			}

		}

		/// <summary>
		/// Cancels a pending INVITE. The target transaction is found by branch when the top Via
		/// carries a branch with the fixed seven-character prefix z9hG4bK; otherwise FindUASTrans
		/// matches it by the request itself.
		/// </summary>
		public void HandleCancel(RequestMessage req, UASTrans trans)
		{
			bool newBranch = false;
			Call call;
			CallIdHeader callIdHeader;
			CSeqHeader  cseqHeader;
			FromHeader fromHeader;
			Param param = null;
			ResponseMessage res;
			ToHeader toHeader;
			UASTrans cancelledTrans;
			ViaHeader viaHeader;

			callIdHeader = (CallIdHeader)req.FindHeader(Header.HeaderType.CallId, 1);
			fromHeader = (FromHeader)req.FindHeader(Header.HeaderType.From, 1);
			toHeader = (ToHeader)req.FindHeader(Header.HeaderType.To, 1);
			cseqHeader = (CSeqHeader)req.FindHeader(Header.HeaderType.CSeq, 1);
			viaHeader = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 1);
			// Only the first entry of the top Via is checked for the branch parameter.
			if (viaHeader != null) {
				param = viaHeader.entries[0].FindParameter("branch");
				if (param != null && param.val != null
					&& param.val.Length >= 7
					&& param.val[0] == 'z'
					&& param.val[1] == '9'
					&& param.val[2] == 'h'
					&& param.val[3] == 'G'
					&& param.val[4] == '4'
					&& param.val[5] == 'b'
					&& param.val[6] == 'K') {
					newBranch = true;
				}
			}
			cseqHeader = (CSeqHeader)req.FindHeader(Header.HeaderType.CSeq, 1);

			if (newBranch == true) {
				// Restricting the lookup to INVITE matters because a CANCEL carries the same
				// branch as the request it cancels.
				cancelledTrans = ua.transactions.FindUASTrans(param.val, "INVITE");
			} else {
				cancelledTrans = ua.transactions.FindUASTrans(req);
			}
			if (cancelledTrans == null) {
				res = BuildResponse("481", "Transaction Does Not Exist", req);
				trans.LocalResponse(res);
				return;
			}
			// Only an INVITE can be cancelled here; a CANCEL for any other method gets 405.
			if (cancelledTrans.initReq.method.Equals("INVITE")) {
				call = ua.FindCallByTransaction(cancelledTrans.id);
				if (call != null) {
					// The 487 is built from the cancelled INVITE, not from the CANCEL, and is sent
					// on the INVITE's own transaction, ending it as a final response.
					res = BuildResponse("487", "Request Terminated", cancelledTrans.initReq);
					if (call.HasRoute() == true) {
						res.AddHeaderLast(Header.Parse(call.GetRoute()));
					}
					cancelledTrans.LocalResponse(res);

					// The CANCEL itself is answered 200 on its own transaction.
					res = BuildResponse("200", "OK", req);
					if (call.HasRoute() == true) {
						res.AddHeaderLast(Header.Parse(call.GetRoute()));
					}
					trans.LocalResponse(res);

					// The call is given to the UA as cancelled only after both responses have been
					// passed on.
					ua.Canceled(call);
				} else {
					res = BuildResponse("481", "Call/Transaction Does Not Exist", req);
					trans.LocalResponse(res);
				}
			} else {
				res = BuildResponse("405", "Method Not Allowed", req);
				res.AddHeaderLast(Header.Parse("Warning: CANCEL only supported on INVITE requests"));
				trans.LocalResponse(res);
			}
		}

		/// <summary>
		/// Sends the given status with an Allow list; it serves both refusals and the 200 to
		/// OPTIONS.
		/// </summary>
		public void HandleUnsupported(RequestMessage req, UASTrans trans, string status, string reason)
		{
			ResponseMessage res;

			res = BuildResponse(status, reason, req);
			res.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, OPTIONS, CANCEL, BYE"));
			trans.LocalResponse(res);
		}

		/// <summary>
		/// Sends the 200 for an inbound call that is still ringing, with an SDP answer, or an SDP
		/// offer when the INVITE had no body. It also registers every configured codec with the
		/// call's RTP channel. It always returns true.
		/// </summary>
		public bool AcceptCall(Call call, UASTrans trans)
		{
			UAConfigCodec configCodec;
			RTPCodec rtpCodec;
			ResponseMessage res;
			ToHeader toHeader;

			// The tag is set again on the INVITE's To header, so the 200 carries the same local
			// tag as the earlier provisional responses.
			toHeader = (ToHeader)call.invite.FindHeader(Header.HeaderType.To, 1);
			toHeader.tag = call.localTag;

			res = BuildResponse("200", "OK", call.invite);
			if (call.HasRoute() == true) {
				res.AddHeaderLast(Header.Parse(call.GetRoute()));
			}
			// The call is started before the SDP is built from it.
			call.Start();
			// With no offer in the INVITE, this builds a fresh SDP offer.
			if (call.invite.body == null || call.invite.body.Length == 0) {
				res.body = ua.BuildSDP(call);
				res.AddHeaderLast(Header.Parse("Content-Type: application/sdp"));
			} else {
				res.body = ua.BuildSDP(SDP.Parse(Encoding.ASCII.GetString(call.invite.body)), call);
				res.AddHeaderLast(Header.Parse("Content-Type: application/sdp"));
			}

			IEnumerator e = ua.config.GetCodecs();
			while (e.MoveNext()) {
				configCodec = (UAConfigCodec)e.Current;
				AVP avp = configCodec.codec;
				// The payload type comes straight from the configured AVP type; every codec in the
				// configuration is added, not only those the caller offered.
				rtpCodec = new RTPCodec((int)avp.type,
										-1,
										AVP.GetCodec(avp.type),
										avp.name,
										avp.freq,
										avp.channels);
				call.rtpChannel.AddCodec(rtpCodec);
			}

			// With no offer in the INVITE, the remote media comes with the answer in the ACK.
			if (call.remoteSDP != null) {
				ua.UpdateRTP(call, call.remoteSDP);
			}
			// accepted is set before the 200 is sent, so a fast ACK already finds the call
			// answered and HandleAck signals Connected.
			call.accepted = true;
			trans.LocalResponse(res);
			return true;

		}

		/// <summary>
		/// Declines a ringing call with 603 on its INVITE transaction. It returns false when that
		/// transaction is gone, for example after a CANCEL ended it.
		/// </summary>
		public bool RejectCall(Call call)
		{
			ResponseMessage res;
			UASTrans inviteTrans;

			inviteTrans = ua.transactions.FindUASTrans(call.transactionId);
			if (inviteTrans == null) {
				Logger.Debug("Reject on unknown transaction");
				return false;
			}
			res = BuildResponse("603", "Decline", inviteTrans.initReq);
			if (call.HasRoute() == true) {
				res.AddHeaderLast(Header.Parse(call.GetRoute()));
			}
			inviteTrans.LocalResponse(res);
			return true;

		}

		/// <summary>
		/// Passes the transaction id to the UA, which finds the call by it.
		/// </summary>
		public void Connected(UASTrans trans)
		{
			ua.Connected(trans.id);
		}

	}
	
	/// <summary>
	/// One server transaction. It keeps the first request, the last response sent for
	/// retransmission, and its state. It removes itself from the UA's transaction table when the
	/// scheduled terminate timer fires.
	/// </summary>
	public class UASTrans
	{
		/// <summary>
		/// Start is only the state before the first request. The order of values follows the
		/// numbering, with Start at 0.
		/// </summary>
		public enum State
		{
			Start = 0,
			Proceeding,
			Trying,
			Completed,
			Confirmed,
			Terminated
		};

		/// <summary>
		/// Taken from the transaction table's counter in the constructor, so the UA must have its
		/// transaction table set before a UASTrans is created.
		/// </summary>
		public int	id;

		/// <summary>
		/// localSeq counts up from 0, so the first NextLocalSeq returns 1. remoteSeq stays -1 until
		/// an INVITE or BYE records its CSeq.
		/// </summary>
		int			localSeq;
		int			remoteSeq;

		public bool	invite;
		public string	branch;
		public RequestMessage initReq;
		public ResponseMessage lastRes;

		public State	state;
		/// <summary>
		/// -1 means no terminate event is pending; the timer callback sets it back to -1 when it
		/// fires.
		/// </summary>
		int			schedEventId;
		public bool			termSchedule;
		UA			ua;
		System.Threading.Mutex mutex;

		public UASTrans(UA ua)
		{
			this.ua = ua;
			this.invite = false;
			this.state = State.Start;
			this.initReq = null;
			this.localSeq = 0;
			this.remoteSeq = -1;
			this.schedEventId = -1;
			this.id = ua.transactions.NextTransId();
			this.branch = null;
			this.termSchedule = false;
			this.mutex = new System.Threading.Mutex();
		}

		public int NextLocalSeq()
		{
			localSeq++;
			return localSeq;
		}

		/// <summary>
		/// Schedules the terminate timer ms milliseconds from now on the UA's scheduler, with this
		/// transaction as the callback's object.
		/// </summary>
		public void ScheduleTerminate(int ms)
		{
			schedEventId = ua.sched.ScheduleEvent(System.DateTime.Now.AddMilliseconds(ms), new TerminateTimer(), this);
		}

		/// <summary>
		/// When it fires, it marks the transaction Terminated and removes it from the table, so no
		/// later request can match it.
		/// </summary>
		public class TerminateTimer : SchedCallback
		{
			public void Callback(object obj, Scheduler scheduler)
			{
				UASTrans uasTrans = (UASTrans)obj;
				uasTrans.schedEventId = -1;
				uasTrans.state = UASTrans.State.Terminated;
				uasTrans.ua.transactions.Remove(uasTrans);
			}
		}

		/// <summary>
		/// Sends a response to the address in the top Via. A received parameter replaces the Via
		/// host and an rport value replaces the port. It returns false when no transport is found
		/// or the address cannot be resolved.
		/// </summary>
		public bool SendMessage(ResponseMessage msg)
		{
			System.Net.IPAddress resolvedIpAddress;
			string             transport;
			int                           hostPort;
			Param                         param;
			Transport                     trans;
			ViaHeader             viaHeader;

			// 5060, the default SIP port, is used unless the Via gives a port or an rport value.
			transport = "udp";
			hostPort = 5060;

			trans = ua.FindTransport(null, null, transport);

			viaHeader = (ViaHeader)msg.FindHeader(Header.HeaderType.Via, 1);
			// Only the first entry of the top Via is used for transport, host and port.
			if (viaHeader.entries[0].trans != null) {
				transport = viaHeader.entries[0].trans.ToLower();
			}

			if (trans == null) {
				Logger.Debug("Could not find transport for message");
				return false;
			}

			if (viaHeader.entries[0].hostPort != null) {
				hostPort = int.Parse(viaHeader.entries[0].hostPort);
			}

			// The response is stored as the last one before the address is resolved, so a later
			// retransmit resends it even if this send fails.
			lastRes = msg;
			param = viaHeader.entries[0].FindParameter("received");
			if (param != null && param.val != null) {
				resolvedIpAddress = ua.resolver.Resolve(param.val);
				if (resolvedIpAddress == null) {
					return false;
				}
			} else {
				resolvedIpAddress = ua.resolver.Resolve(viaHeader.entries[0].host);
				if (resolvedIpAddress == null) {
					return false;
				}
			}
			// An rport without a value leaves the Via port in force.
			param = viaHeader.entries[0].FindParameter("rport");
			if (param != null && param.val != null) {
				hostPort = int.Parse(param.val);
			}

			return trans.Send(resolvedIpAddress, hostPort, msg);
		}

		/// <summary>
		/// Requests must also have the same Request-URI as the first request; the Message overload
		/// then compares the headers.
		/// </summary>
		public bool Matches(RequestMessage msg)
		{
			if (initReq == null) {
				return false;
			}
			if (msg.reqURI.Equals(initReq.reqURI) == false) {
				return false;
			}
			return Matches((Message)msg);
		}

		public bool Matches(ResponseMessage msg)
		{
			if (initReq == null) {
				return false;
			}
			return Matches((Message)msg);
		}

		/// <summary>
		/// Matches by Call-ID, CSeq number and method, and From tag; the To tag and Via branch are
		/// not compared. An ACK matches the INVITE with the same CSeq number.
		/// </summary>
		public bool Matches(Message msg)
		{
			CallIdHeader  callIdHeader;
			CallIdHeader  initCallIdHeader;
			CSeqHeader  cseqHeader;
			CSeqHeader  initCSeqHeader;
			FromHeader    fromHeader;
			FromHeader    initFromHeader;

			if (initReq == null) {
				return false;
			}

			callIdHeader = (CallIdHeader)msg.FindHeader(Header.HeaderType.CallId, 1);
			initCallIdHeader = (CallIdHeader)initReq.FindHeader(Header.HeaderType.CallId, 1);
			if (callIdHeader.callId.Equals(initCallIdHeader.callId) == false) {
				return false;
			}

			cseqHeader = (CSeqHeader)msg.FindHeader(Header.HeaderType.CSeq, 1);
			initCSeqHeader = (CSeqHeader)initReq.FindHeader(Header.HeaderType.CSeq, 1);
			// A message without CSeq never matches.
			if (cseqHeader == null || initCSeqHeader == null) {
				return false;
			}
			if (cseqHeader.seq != initCSeqHeader.seq) {
				return false;
			}
			if ((cseqHeader.method.Equals("ACK")
				 && initCSeqHeader.method.Equals("INVITE") == true)
				 || cseqHeader.method.Equals(initCSeqHeader.method) == true) {
				;
			} else {
				return false;
			}

			fromHeader = (FromHeader)msg.FindHeader(Header.HeaderType.From, 1);
			initFromHeader = (FromHeader)initReq.FindHeader(Header.HeaderType.From, 1);
			// The From tags must both be missing or both be present and equal; one present and one
			// missing is a mismatch.
			if (fromHeader.tag == null && initFromHeader.tag != null
				|| fromHeader.tag != null && initFromHeader.tag == null) {
				return false;
			}
			if (fromHeader.tag != null) {
				if (fromHeader.tag.Equals(initFromHeader.tag) == false) {
					return false;
				}
			}

			return true;

		}

		/// <summary>
		/// Receives a request for this transaction and acts on it according to the state. It
		/// returns false for a method it does not implement, which gets 501, and for a request in
		/// Confirmed; otherwise it returns true.
		/// </summary>
		public bool RemoteRequest(RequestMessage req)
		{
			CSeqHeader  cseqHeader;
			int           seq;
			ViaHeader             viaHeader;
			Param                         param;

			cseqHeader = (CSeqHeader)req.FindHeader(Header.HeaderType.CSeq, 1);
			seq = cseqHeader.seq;

			switch (this.state) {
			  case State.Start:
				// The branch of the first request is stored so that a later CANCEL can find this
				// transaction by it.
				viaHeader = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 1);
				param = viaHeader.entries[0].FindParameter("branch");
				if (param != null) {
					branch = param.val;
				}
				initReq = req;
				switch (req.method) {
				  // Any method not listed gets 501 and a false return. REGISTER, REFER and INFO
				  // are listed so that they get 405 instead.
				  default:
					state = State.Trying;
					ua.uas.HandleUnsupported(req, this, "501", "Not Implemented");
					return false;
				  case "INVITE":
					state = State.Proceeding;
					invite = true;
					// The CSeq is kept so that a retransmitted INVITE can be told apart below by
					// its number.
					remoteSeq = seq;
					ua.uas.HandleInvite(req, this);
					break;
				  case "ACK":
					// State stays Start here, and the ACK's transaction is removed by HandleAck.
					ua.uas.HandleAck(req, this); 
					break;
				  case "REGISTER":
					state = State.Trying;
					ua.uas.HandleUnsupported(req, this, "405", "Method Not Allowed");
					break;
				  case "OPTIONS":
					state = State.Trying;
					// Answered 200 with the Allow list that HandleUnsupported adds.
					ua.uas.HandleUnsupported(req, this, "200", "OK");
					break;
				  case "CANCEL":
					state = State.Trying;
					ua.uas.HandleCancel(req, this);
					break;
				  case "BYE":
					state = State.Trying;
					remoteSeq = seq;
					ua.uas.HandleBye(req, this);
					break;
				  case "REFER":
					state = State.Trying;
					ua.uas.HandleUnsupported(req, this, "405", "Method Not Allowed");
					break;
				  case "INFO":
					state = State.Trying;
					ua.uas.HandleUnsupported(req, this, "405", "Method Not Allowed");
					break;
				}
				break;

			  case State.Proceeding:
				if (req.method.Equals("INVITE")) {
					// A retransmitted INVITE is answered by resending the last response,
					// provisional or final, without running HandleInvite again.
					if (seq == remoteSeq) {
						if (lastRes != null) {
							SendMessage(lastRes);
						}
					}
				}
				else if (req.method.Equals("CANCEL")) {
					ua.uas.HandleCancel(req, this);
				}
				break;

			  case State.Trying:
				if (req.method.Equals("CANCEL")) {
					ua.uas.HandleCancel(req, this);
				}
				break;

			  case State.Completed:
				if (req.method.Equals("INVITE")) {
					if (seq == remoteSeq) {
						if (lastRes != null) {
							SendMessage(lastRes);
						}
					}
				}
				else if (req.method.Equals("ACK")) {
					// Only an ACK with the INVITE's CSeq number is handled; others are ignored.
					if (seq == remoteSeq) {
						ua.uas.HandleAck(req, this);
					}
				}
				break;

			  case State.Confirmed:
				if (termSchedule == false) {
					// The first request seen in Confirmed schedules removal after four times T4;
					// later ones change nothing.
					ScheduleTerminate(Timer.T4 * 4);
					termSchedule = true;
				}
				return false;

			  case State.Terminated:
				Logger.Debug("Packet in terminated state, should not happen");
				break;
			}
			return true;
		}

		/// <summary>
		/// Sends a response and moves the state. On INVITE, a 1xx keeps Proceeding and a final
		/// moves to Completed. On other methods, a 1xx goes to Proceeding and a final goes to
		/// Completed. Either way a final ends the transaction after 64*T1. A response in Trying
		/// for an INVITE transaction is dropped.
		/// </summary>
		public bool LocalResponse(ResponseMessage res)
		{
			CSeqHeader  cseqHeader;
			ResponseMessage    savedRes;

			Logger.Debug("Response " + res.status + " " + res.reason);
			Logger.Debug("State: " + state);
			// Start and Terminated only log or pass; Confirmed sends nothing.
			switch (state) {
			  case State.Start:
				Logger.Debug("UAS response in Start state");
				break;

			  case State.Proceeding:
				if (invite == false) {
					Logger.Debug("In Proceeding state on non-invite transaction");
					return false;
				}
				// Only the first character of the status is checked: "180" counts as provisional,
				// and "200" or "486" as final.
				if (res.status[0] == '1') {
					lastRes = res;
				} else {
					state = State.Completed;
					lastRes = res;
					ScheduleTerminate(Timer.T1 * 64);
				}
				if (SendMessage(res) == false) {
					return false;
				}
				break;

			  case State.Trying:
				// An INVITE transaction in Trying drops the response without sending it, yet still
				// returns true.
				if (invite == false) {
					if (res.status[0] == '1') {
						state = State.Proceeding;
						if (SendMessage(res) == false) {
							return false;
						}
					} else {
						state = State.Completed;
						ScheduleTerminate(Timer.T1 * 64);
						if (SendMessage(res) == false) {
							return false;
						}
					}
				}
				break;

			  case State.Completed:
				// In Completed only a 200 to a CANCEL is sent; lastRes stays the earlier final
				// response so that INVITE retransmits still get it.
				cseqHeader = (CSeqHeader)res.FindHeader(Header.HeaderType.CSeq, 1);
				if (cseqHeader.method.Equals("CANCEL")) {
					// Send OK, but don't update last response
					savedRes = lastRes;
					if (SendMessage(res) == false) {
						return false;
					}
					lastRes = savedRes;
				}
				break;

			  case State.Confirmed:
				break;
				
			  case State.Terminated:
				break;
			}
			return true;

		}

	}

}
