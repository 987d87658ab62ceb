/******************************************************************
** UAC.cs
**
** User Agent Client (UAC) implementation
**
** Implements starting new calls and cancelling canceling the most
** recently started call.
**
*******************************************************************/

using System;
namespace SIP
{
	/// <summary>An object that handles a user agent client</summary>
	/// <remarks>
	/// The UAC class implements a user agent client. There is only one 
	/// UAC per UA, so a UA object keeps an instance of this object for
	/// the UAC. Here we build INVITE requests and prepare and initialize
	/// a call to be started. A call is given the necessary information
	/// to generate an INVITE request at a later distinct time, along 
	/// with a call-id and sequence number.
	/// 
	/// When a call is going to be started, we validate the INVITE and
	/// then create a call object for that call. The call object is
	/// then initialized by the UAC and then returned to the application.
	/// The UAC keeps the outbound call object in the list of active calls.
	/// 
	/// When we cancel a call, we lookup the the given call's UAC transaction,
	/// build a CANCEL request that matches the INVITE, and send the CANCEL.
	/// 
	/// This object should not be instantiated directly. There is a UAC object
	/// in the UA object, and should be accessed through the UA object.
	/// </remarks>
	public class UAC {
		public UA ua;
		
		public UAC(UA ua) {
			this.ua = ua;
		}
		
		/// <summary>Builds an INVITE request message</summary>
		/// <param name="remoteAddr">the destination address</param>
		/// <param name="trans">the UAC transaction for the INVITE</param>
		/// <returns>an initialized INVIT request message</returns>
		public RequestMessage BuildInvite(string remoteAddr, UACTrans trans, string callId, int seq, string tag) {
			// tport stays empty on the default port 5060, so the Via carries an explicit port only
			// otherwise; for example, local port 5070 gives ":5070".
			string tport = "";
			string rport = "";
			// The address and rport flag are read under the config lock so both come from one
			// snapshot. The lock is released before the transport lookup.
			ua.config.Lock();
			Address from = ua.config.address;
			if(ua.config.rport) {
				rport = ";rport";
			}
			ua.config.Unlock();
			
			int port = ua.FindTransport(null, null,"udp").LocalPort;
			if (port != 5060)
				tport = ":" + port;
			
			RequestMessage inv = new RequestMessage("INVITE", remoteAddr, "SIP/2.0");
			// The branch starts with the RFC 3261 magic cookie "z9hG4bK". The rest comes from the
			// call-id, remote address and tag, so the same three inputs always give the same
			// branch.
			inv.AddHeaderLast(Header.Parse("Via: SIP/2.0/UDP " + 
											ua.AdvertiseAddress() + 
											tport + 
											";branch=z9hG4bK" + 
											Util.GenerateGUID(callId + remoteAddr + tag) +
											rport));
			
			inv.AddHeaderLast(Header.Parse("From: " + from + ";tag=" + tag));
			inv.AddHeaderLast(Header.Parse("To: <" + remoteAddr + ">"));
			inv.AddHeaderLast(Header.Parse("CSeq: " + seq + " INVITE"));
			inv.AddHeaderLast(Header.Parse("Call-ID: " + callId));
			inv.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			
			inv.AddHeaderLast(Header.Parse("Contact: <" + ua.BuildContact(from.uri) + ">"));
			inv.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, CANCEL, BYE, OPTIONS"));
			
			return inv;
		}
		
		/// <summary>Builds a REGISTER request message</summary>
		/// <param name="addr">location address</param>
		/// <returns>an initialized REGISTER request message</returns>
		public RequestMessage BuildRegister(string addr, string callId, string tag, int seq, bool unregister) {
			string tport = "";
			string rport = "";
			int atPos;
			ua.config.Lock();
			Address from = ua.config.address;
			// An expires of 0 in the Contact asks the registrar to drop the binding. Otherwise the
			// configured regTimeout in seconds is used (3600 by default).
			int expires = 0;
			if (!unregister)
				expires = ua.config.regTimeout;
			if(ua.config.rport) {
				rport = ";rport";
			}
			ua.config.Unlock();
			
			// Returns null when nothing follows the '@'. For example, "user@" has atPos 4 and
			// length 5, so 5 <= 5 gives null. With no '@', atPos is -1, so only an empty addr
			// returns null. Callers treat null as a build failure.
			atPos = addr.IndexOf("@");
			if (addr.Length <= atPos + 1)
				 return null;
			
			// The request-URI is the registrar's domain; the To keeps the address registered.
			string reqUri = addr;
			if (atPos >= 0)
				reqUri = "sip:" + addr.Substring(atPos+1);
			
			int port = ua.FindTransport(null, null, "udp").LocalPort;
			
			if (port != 5060)
				tport = ":" + port;
			
			RequestMessage reg = new RequestMessage("REGISTER", reqUri);
			reg.AddHeaderLast(Header.Parse("Via: SIP/2.0/UDP "
											+ ua.AdvertiseAddress()
											+ tport
											+ ";branch=z9hG4bK"
											+ Util.GenerateGUID(callId + addr + tag)
											+ rport));
			reg.AddHeaderLast(Header.Parse("From: " + from + ";tag=" + tag));
			reg.AddHeaderLast(Header.Parse("To: <" + addr + ">"));
			reg.AddHeaderLast(Header.Parse("CSeq: " + seq + " REGISTER"));
			reg.AddHeaderLast(Header.Parse("Call-ID: " + callId));
			reg.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			reg.AddHeaderLast(Header.Parse("Contact: <" + ua.BuildContact(from.uri) + ">;expires=" + expires));
			reg.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, CANCEL, BYE, OPTIONS"));
			
			return reg;
		}
		
		/// <summary>Builds a CANCEL request message</summary>
		/// <param name="call">the call being canceled</param>
		/// <returns>an initialized CANCEL request message</returns>
		public RequestMessage BuildCancel(Call call) {
			RequestMessage ret;
			// The CANCEL copies the INVITE's first Via, Call-ID, From and CSeq number so the far
			// end can match it to the INVITE. Only the CSeq method changes.
			CSeqHeader icseq = (CSeqHeader)call.invite.FindHeader(Header.HeaderType.CSeq, 1);
			ViaHeader iVia = (ViaHeader)call.invite.FindHeader(Header.HeaderType.Via, 1);
			string tport = "";
			
			ua.config.Lock();
			Address from = ua.config.address;
			ua.config.Unlock();
			
			ToHeader to = (ToHeader)call.invite.FindHeader(Header.HeaderType.To, 1);
			// The remote tag is put on the To header only once the far end has supplied one.
			if (call.remoteTag != null)
				to.tag = call.remoteTag;
			
			int port = ua.FindTransport(null, null, "udp").LocalPort;
			
			if (port != 5060)
				tport = ":" + port;
				
			ret = new RequestMessage("CANCEL", call.invite.reqURI);
			
			// The route header, when the call has one, goes ahead of the Via.
			if (call.HasRoute())
				ret.AddHeaderLast(Header.Parse(call.GetRoute()));
				
			ret.AddHeaderLast(iVia);
			ret.AddHeaderLast(call.invite.FindHeader(Header.HeaderType.CallId, 1));
			ret.AddHeaderLast(to);
			ret.AddHeaderLast(Header.Parse("CSeq: " + icseq.seq + " CANCEL"));
			ret.AddHeaderLast(call.invite.FindHeader(Header.HeaderType.From, 1));
			ret.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			ret.AddHeaderLast(Header.Parse("Contact: <" + ua.BuildContact(from.uri) + ">"));
			ret.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, CANCEL, BYE, OPTIONS"));
			
			return ret;
		}
		
		/// <summary>Builds a BYE request message</summary>
		/// <param name="call">the call being hung up</param>
		/// <returns>an initialized BYE request message</returns>
		public RequestMessage BuildBye(Call call) {
			RequestMessage ret;
			string tport = "";
			string rport = "";
			ua.config.Lock();
			Address from = ua.config.address;
			if(ua.config.rport) {
				rport = ";rport";
			}
			ua.config.Unlock();
			
			int port = ua.FindTransport(null, null, "udp").LocalPort;
			
			if (port != 5060)
				tport = ":" + port;
			
			// The BYE goes to the remote Contact learned from the dialog when there is one,
			// otherwise to the address originally called.
			if (call.contact != null)
				ret = new RequestMessage("BYE", call.contact);
			else
				ret = new RequestMessage("BYE", call.remoteAddr);
			
			if (call.HasRoute())
				ret.AddHeaderLast(Header.Parse(call.GetRoute()));
			
			ret.AddHeaderLast(Header.Parse("Via: SIP/2.0/UDP " 
										+ ua.AdvertiseAddress()
										+ tport
										+ ";branch=z9hG4bK"
										+ Util.GenerateGUID(call.remoteAddr + call.localTag + call.callId + call.remoteTag)
										+ rport));
										
			ret.AddHeaderLast(Header.Parse("From: " + from + ";tag=" + call.localTag));
			ret.AddHeaderLast(Header.Parse("To: <" + call.remoteAddr + ">" + ";tag=" + call.remoteTag));
			// The CSeq number comes from IncLocalSeq, so it follows the call's own local sequence.
			ret.AddHeaderLast(Header.Parse("CSeq: " + call.IncLocalSeq() + " BYE"));
			ret.AddHeaderLast(Header.Parse("Call-ID: " + call.callId));
			ret.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			ret.AddHeaderLast(Header.Parse("Contact: <" + ua.BuildContact(from.uri) + ">"));
			ret.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, CANCEL, BYE, OPTIONS"));
			
			// If the server challenged earlier in the call, credentials are added again to the
			// BYE.
			if (call.srvProxyAuth)
				ua.AddProxyAuthenticate(call, ret);
			if (call.srvWWWAuth)
				ua.WWWAuthenticate(call, ret);
			
			return ret;
		}
		
	 	/// <summary>Starts a call</summary>
		/// <param name="remoteAddr">the contact address to call</param>
		/// <returns>a new dialog for the call</returns>
		/// <exception cref="TransportException">thrown if the call could not be started</exception> 
		public Call StartCall(string remoteAddr) {
			// The transaction is inserted first so its id exists when the Call object is created
			// with it.
			UACTrans trans = new UACTrans(ua);
			ua.transactions.Insert(trans);
			Call call;
			RequestMessage msg;
			
			string tag = ua.CreateTag();
			string callId = ua.CreateCallId();
			int cseq = (int)ua.CreateSeq();
			msg = BuildInvite(remoteAddr, trans, callId, cseq, tag);
		
			ua.config.Lock();
			// cseq + 1 is handed to the call so that later in-dialog requests use a higher number
			// than the INVITE.
			call = new Call(trans.id, ua.config.address.uri, tag, remoteAddr, callId, cseq + 1);
			call.rtpChannel.localPort = ua.config.rtpStartPort;
			call.inbound = false;
			
			// The codecs are enumerated while the config lock is held. Enumerating an ArrayList
			// while another thread modifies it throws. The list is sorted by priority, so the
			// call's codecs are added in that order.
			System.Collections.IEnumerator e = ua.config.GetCodecs();
			while(e.MoveNext()) {
				UAConfigCodec c = (UAConfigCodec)e.Current;
				RTP.AVP avp = c.codec;
				RTP.RTPCodec rtpCodec = new RTP.RTPCodec((int)avp.type, -1, RTP.AVP.GetCodec(avp.type), avp.name, avp.freq, avp.channels);
				call.rtpChannel.AddCodec(rtpCodec);
			}
			ua.config.Unlock();
			// The call is started and registered with the UA before the INVITE goes out, so a
			// response arriving at once can find it.
			call.Start();
			ua.AddCall(call);
		
			msg.AddHeaderLast(Header.Parse("Content-Type: application/sdp"));
			// The SDP body is built after the call is started and its RTP channel configured.
			msg.body = ua.BuildSDP(call);
			call.invite = msg;
			
			// A false result from the first send is turned into a TransportException for the
			// caller.
			if (!trans.LocalRequest(msg))
				throw new TransportException("Transport Failure");
			
			return call;
		}
		
		/// <summary>Cancels a call</summary>
		/// <param name="call">the call to cancel</param>
		/// <returns>true if the call was able to be canceled or false if an error occured</returns>
		public bool CancelCall(Call call) {
			// The call is ended and marked canceled before the transaction lookup, so it stays
			// ended even when false is returned.
			call.End();
			call.canceled = true;
			RequestMessage msg = BuildCancel(call);
			UACTrans trans = ua.transactions.FindUACTrans(call.transactionId);
			
			if (trans == null) {
				Logger.Debug("CANCEL on invalid transaction");
				return false;
			}
			
			// In Calling, no provisional response has arrived yet. The CANCEL is parked on the
			// transaction, INVITE retransmits stop, and RemoteResponse sends the CANCEL once a
			// response comes in.
			if (trans.state == UACTrans.State.Calling) {
				trans.cancel = msg;
				trans.CancelRetransmit();
			} else {
				// Otherwise the CANCEL runs as its own new client transaction.
				trans = new UACTrans(ua);
				ua.transactions.Insert(trans);
				trans.LocalRequest(msg);
			}
			
			return true;
		}
		
		/// <summary>Hangs up an established call</summary>
		/// <param name="call">the call to hangup</param>
		/// <returns>true if the call was able to be hung up or false if an error occured</returns>
		public bool HangUp(Call call) {
			// A call that was never answered has no dialog to BYE, so it is canceled instead.
			if (!call.connected) {
				Logger.Debug("Call not connected, canceling");
				return CancelCall(call);
			}
			call.End();
			RequestMessage msg = BuildBye(call);
			ua.transactions.HandleLocalMessage(msg);
			
			return true;
		}
		
		/// <summary>Start a registration</summary>
		/// <param name="addr">the URI to register</param>
		/// <returns>An id representing the registration for GetRegisterStatus, or -1 for error</returns>
		public int Register(string addr) {
			// The returned id is the transaction id. On a build or send failure the transaction is
			// removed again and -1 is returned.
			UACTrans trans = new UACTrans(ua);
			ua.transactions.Insert(trans);
			string tag = ua.CreateTag();
			string callId = ua.CreateCallId();
			int cseq = (int)ua.CreateSeq();
			RequestMessage msg = BuildRegister(addr, callId, tag, cseq, false);
			
			if (msg == null) {
				Logger.Debug("Failed to build REGISTER packet");
				ua.transactions.Remove(trans);
				return -1;
			}
			
			if (!trans.LocalRequest(msg)) {
				ua.transactions.Remove(trans);
				return -1;
			}
			
			return trans.id;
		}
		
		/// <summary>Removes a registration</summary>
		/// <param name="addr">the URI to unregister</param>
		/// <returns>An id representing the registration for GetRegisterStatus, or -1 for error</returns>
		public int UnRegister(string addr) {
			// This works the same as Register, but the REGISTER carries expires=0.
			UACTrans trans = new UACTrans(ua);
			ua.transactions.Insert(trans);
			string tag = ua.CreateTag();
			string callId = ua.CreateCallId();
			int cseq = (int)ua.CreateSeq();
			RequestMessage msg = BuildRegister(addr, callId, tag, cseq, true);
			
			if (msg == null) {
				Logger.Debug("Failed to build REGISTER packet");
				ua.transactions.Remove(trans);
				return -1;
			}
			
			if (!trans.LocalRequest(msg)) {
				ua.transactions.Remove(trans);
				return -1;
			}
			
			return trans.id;
		}
	}
}
