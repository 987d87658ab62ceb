/******************************************************************
** UACTrans.cs
**
** SIP UAC Transaction state machine
**
*******************************************************************/

using System;

namespace SIP {
	/// <summary>A UA Client Transaction state machine</summary>
	/// <remarks>
	/// Manages a UA client transaction sending an INVITE. This class
	/// follows the implementation defined in RFC 3261, see the RFC
	/// for more information.
	/// 
	/// In particular, a UA Client is sending outbound INVITEs to other UAs
	/// or servers, and interacts with the transaction in an asynchronous manner.
	/// </remarks>
	public class UACTrans {
		/// <summary>An enumeration of the possible states this object can be in</summary>
		public enum State {
			Start=0,
			Calling,
			Trying,
			Proceeding,
			Completed,
			Terminated,
		}
		
		/// <summary>
		/// origId starts equal to id.
		/// </summary>
		public int					id;					// UAClient transaction id
		public int					origId;				// The client transaction id of the original message
		public bool					invite;				// Are they sending an invite
		public RequestMessage		initReq;			// The original request in the transaction
		public RequestMessage		retransmitMsg;		// Request message to retransmit
		public RequestMessage		cancel;				// A cancel request waiting on a Provisional Response
		public State 				state;				// Current state of the transaction
		private int 				retransmitId;		// An id for the current retransmit scheduled event
		private int					terminateId;		// An id for the current scheduled terminate
		private UA					ua;					// Reference to the UA
		public string				branch;				// The value of the branch parameter
		public bool					termSchedule;		// Is this transaction scheduled for termination?
		public Timer				retransmitTimer;	// Object used to time retransmissions
		
		/// <summary>Constructor</summary>
		/// <param name="ua">the owner user agent</param>
		public UACTrans(UA ua) {
			this.ua = ua;
			invite = false;
			state = State.Start;
			initReq = null;
			retransmitId = -1;
			terminateId = -1;
			id = ua.transactions.NextTransId();
			origId = id;
			branch = null;
			termSchedule = false;
			retransmitMsg = null;
			retransmitTimer = null;
			cancel = null;
		}
		
		/// <summary>Resets the state of the transaction, clears original request</summary>
		public void Reset() {
			CancelTerminate();
			CancelRetransmit();
			state = State.Start;
			invite = false;
			retransmitMsg = null;
			cancel = null;
		}
		
		/// <summary>Schedules the transaction to terminate after a number of seconds</summary>
		/// <remarks>Schedules an event with the scheduler for terminating this object.</remarks>
		/// <param name="ms">ms to wait before terminating</param>
		public void ScheduleTerminate(int ms) {
			// This overwrites terminateId without cancelling an earlier event. Callers that
			// reschedule call CancelTerminate first.
			terminateId = ua.sched.ScheduleEvent(DateTime.Now.AddMilliseconds(ms), new TerminateTimer(), this);
		}
		
		public class TerminateTimer : SchedCallback {
			public void Callback(object obj, Scheduler scheduler) {
				// On expiry, the UA is told of a timeout only if no final response was seen; an
				// INVITE reports via OutboundTimeout, others via RequestTimeout. The transaction
				// is always removed from the table.
				UACTrans t = (UACTrans)obj;
				t.CancelRetransmit();
				t.terminateId = -1;
				if (t.state != State.Completed && t.state != State.Terminated) {
					// If we are not completed, then we must send some signal to 
					// indicate we failed to make the transaction happen. 
					if (t.invite)
						t.ua.OutboundTimeout(t.id);
					else
						t.ua.RequestTimeout(t);
				}
				t.state = State.Terminated;
				t.ua.transactions.Remove(t);
			}
		}
		
		/// <summary>Schedules the transaction to attempt to retransmit</summary>
		/// <remarks>Schedules an event with the scheduler for retransmitting the message</remarks>
		/// <param name="start">start time</param>
		/// <param name="expire">expire time</param>
		/// <param name="msg">message to retransmit</param>
		public void ScheduleRetransmit(int start, int expire, RequestMessage msg) {
			// The interval grows from start and stops once expire is reached.
			retransmitTimer = new ExpExpireTimer(start, expire);
			retransmitMsg = msg;
			retransmitId = ua.sched.ScheduleEvent(retransmitTimer.Next(), new RetransmitTimer(), this);
		}
		
		public class RetransmitTimer : SchedCallback {
			public void Callback(object obj, Scheduler scheduler) {
				UACTrans t = (UACTrans)obj;
				// Retransmission continues only while an INVITE is in Calling or another request
				// is in Trying. Any other state ends the chain without rescheduling.
				if (t.invite && t.state != State.Calling || 
					!t.invite && t.state != State.Trying) {
					Logger.Debug("State changed before retransmit");
					return;
				}
				
				if (t.Retransmit()) {
					// Once the timer has expired, no further retransmit is scheduled.
					if (t.retransmitTimer.Expired()) {
						t.retransmitId = -1;
						return;
					}
					t.retransmitId = t.ua.sched.ScheduleEvent(t.retransmitTimer.Next(), new RetransmitTimer(), t);
				} else {
					// A transport failure also ends the chain; later retransmits are not
					// attempted.
					t.retransmitId = -1;
					Logger.Log(LogLevel.NOTICE, "Retransmit of message failed: Transport error");
				}
			}
		}
	
		/// <summary>Cancels a scheduled retransmit</summary>
		public void CancelRetransmit() {
			if (retransmitId < 0)
				return;
			ua.sched.Cancel(retransmitId);
			retransmitId = -1;
		}
		
		/// <summary>Cancels a scheduled termination</summary>
		public void CancelTerminate() {
			if (terminateId < 0)
				return;
			ua.sched.Cancel(terminateId);
			terminateId = -1;
		}

		/// <summary>Schedules a retransmit with no expiration</summary>
		/// <remarks>Schedules a retransmit with no expiration but a roof</remarks>
		public void ScheduleNonExpireRetransmit(int start, int roof) {
			// This does not set retransmitMsg. LocalRequest sets it before calling here.
			retransmitTimer = new ExpNonExpireTimer(start, roof);
			retransmitId = ua.sched.ScheduleEvent(retransmitTimer.Next(), new RetransmitTimer(), this);
			Logger.Debug("Retransmit ID: " + retransmitId);
		}
		
		/// <summary>Sends a request via the user agent</summary>
		/// <param name="msg">the message to send</param>
		/// <returns>whether it was successfully sent or false if there is a transport error</returns>
		public bool SendMessage(RequestMessage msg) {
			string host;
			int port = 5060, start = 0;
			Transport trans;
			System.Net.IPAddress addr;
			
			// With no proxy configured, the destination comes from the first Route, else from the
			// request URI. With a proxy, every request goes to the proxy host and port.
			if (ua.config.proxy == null) {
				RouteHeader rh = (RouteHeader)msg.FindHeader(Header.HeaderType.Route, 1);
				if (rh != null && rh.routes.Count > 0) {
					host = ((Address)rh.routes[0]).uri;
				} else {
					host = msg.reqURI;
				}
				start = host.IndexOf(":");
				if (start < 0)
					start = 0;
				else
					start++;
				int s = host.IndexOf("@", start);
				if (s < 0) {
					host = host.Substring(start);
				} else {
					host = host.Substring(s + 1);
				}
	
				s = host.IndexOf(";");
				if (s >= 0)
					host = host.Substring(0, s);
				s = host.IndexOf(":");
				if (s >= 0) {
					try {
						port = int.Parse(host.Substring(s + 1));
					} catch (System.FormatException) {
						Logger.Debug("Address format error, trying 5060");
					}				
					host = host.Substring(0, s);
				}
				addr = ua.resolver.Resolve(host);
				// An unresolvable host is reported as a send failure.
				if (addr == null)
					return false;
			} else {
				addr = ua.resolver.Resolve(ua.config.proxy.host);
				if (addr == null)
					return false;
				port = ua.config.proxy.port;
			}
			
			trans = ua.FindTransport(addr, "5060","udp");
			
			return trans.Send(addr, port, msg);
		}
		
		/// <summary>Sends an ACK request</summary>
		/// <param name="res"> the response that prompted sending an ACK</param>
		public bool SendAck(ResponseMessage res) {
			RequestMessage ack;
			// The ACK reuses the INVITE's Via (and so its branch), Call-ID, From and CSeq number.
			// The To comes from the response, so it carries the remote tag.
			ViaHeader iVia = (ViaHeader)initReq.FindHeader(Header.HeaderType.Via, 1);
			CSeqHeader icseq = (CSeqHeader)initReq.FindHeader(Header.HeaderType.CSeq, 1);
			CallIdHeader iCall = (CallIdHeader)initReq.FindHeader(Header.HeaderType.CallId, 1);
			FromHeader iFrom = (FromHeader)initReq.FindHeader(Header.HeaderType.From, 1);
			
			ToHeader rTo = (ToHeader)res.FindHeader(Header.HeaderType.To, 1);
			
			ack = new RequestMessage("ACK", initReq.reqURI, "SIP/2.0");
			ack.AddHeaderLast(iVia);
			ack.AddHeaderLast(Header.Parse("CSeq: " + icseq.seq + " ACK"));
			ack.AddHeaderLast(iCall);
			ack.AddHeaderLast(iFrom);
			ack.AddHeaderLast(rTo);
			ack.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			ack.AddHeaderLast(Header.Parse("Contact: <" + ua.BuildContact(ua.config.address.uri) + ">"));
			ack.AddHeaderLast(Header.Parse("Allow: INVITE, ACK, CANCEL, BYE, OPTIONS"));

			// The ACK replaces retransmitMsg, so any later Retransmit sends the ACK rather than
			// the INVITE.
			retransmitMsg = ack;			
			if (!SendMessage(ack))
				return false;
			return true;
		}
		
		
		/// <summary>Retransmits the request</summary>
		/// <returns>whether it was successfully sent or false if there is a transport error</returns>
		public bool Retransmit() {
			// Calling this with nothing queued is treated as a programming error and throws.
			if (retransmitMsg == null) {
				throw new Exception("Retransmit without message to retransmit");
			}
			return SendMessage(retransmitMsg);
		}
		
		/// <summary>Checks if a given message matches this transaction</summary>
		/// <param name="msg">the message to check</param>
		public bool Matches(ResponseMessage msg) {
			return Matches((Message)msg);
		}
		
		/// <summary>Checks if a given message matches this transaction</summary>
		/// <param name="msg">the message to check</param>
		public bool Matches(RequestMessage msg) {
			if (initReq == null)
				return false;
			if (!msg.reqURI.Equals(initReq.reqURI))
				return false;
			return Matches((Message)msg);
		}
		
		/// <summary>Checks if a given message matches this transaction</summary>
		/// <remarks>Request and response URIs are not compared, as it seems that some
		/// implementations don't work well when it is done</remarks>
		/// <param name="msg">the message to check</param>
		public bool Matches(Message msg) {
			if (initReq == null)
				return false;
			// Call-Id
			CallIdHeader id1 = (CallIdHeader)msg.FindHeader(Header.HeaderType.CallId, 1);
			CallIdHeader id2 = (CallIdHeader)initReq.FindHeader(Header.HeaderType.CallId, 1);
			if (!id1.callId.Equals(id2.callId))
				return false;
			// Cseq
			CSeqHeader cseq1 = (CSeqHeader)msg.FindHeader(Header.HeaderType.CSeq, 1);
			CSeqHeader cseq2 = (CSeqHeader)initReq.FindHeader(Header.HeaderType.CSeq, 1);
			// CSeq numbers must be equal and methods must match, except that an ACK matches an
			// INVITE.
			if (cseq1.seq != cseq2.seq || 
			   (!(cseq1.method.Equals("ACK") && cseq2.method.Equals("INVITE")) &&
			    !cseq1.method.Equals(cseq2.method)))
				return false;
			// From
			FromHeader from1 = (FromHeader)msg.FindHeader(Header.HeaderType.From, 1);
			FromHeader from2 = (FromHeader)initReq.FindHeader(Header.HeaderType.From, 1);
			// The From tags must be both absent or both present and equal.
			if ((from1.tag == null && from2.tag != null) || (from1.tag != null && from2.tag == null))
					return false;
			if (from1.tag != null && !from1.tag.Equals(from2.tag))
				return false;
			return true;
		}
		
		public bool RemoteResponse(ResponseMessage res) {
			int seq = ((CSeqHeader)res.FindHeader(Header.HeaderType.CSeq, 1)).seq;
			
			switch(state) {
				case State.Start:
					Logger.Debug("Response in UAC start state, should not happen");
					break;
				
				/*In the trying state, the only response would be a provisional response
				 *making the state proceeding, or to a non-provisional response 
				 *(such as a failure) making the state completed. Non-provisional
				 *responses stop retransmission.
				 */
				case State.Trying:
					Logger.Debug("Response in trying");
					// A status starting with '1' is provisional; anything else is final.
					if (res.status[0] == '1') {
						state = State.Proceeding;
					} else {
						state = State.Completed;
						CancelRetransmit();
						if (res.status.Equals("407")) {
							// If the UA takes up the challenge, the REGISTER result is not
							// reported yet. It is reported only when authentication is not
							// attempted.
							if (!ua.ProxyAuthenticate(this, res) && initReq.method.Equals("REGISTER"))
								ua.RegisterCompleted(this, res);
						} else if (res.status.Equals("401")) {
							if (!ua.WWWAuthenticate(this, res) && initReq.method.Equals("REGISTER"))
								ua.RegisterCompleted(this, res);
						} else if (initReq.method.Equals("REGISTER")) {
							ua.RegisterCompleted(this, res);
						}
					}
					break;
					
				/*In the calling state, a provisional response makes the transition to
				 *proceeding, with a call to ua.OutboundProceeding.
				 *
				 *A non-provisional response stops any retransmits and moves the transaction
				 *to completed. A 200 Ok issues a call to ua.OutboundConnected(),
				 *a 3xx will call ua.OutboundRedirect(), a 407 will initiate authentication,
				 *and anything else will issue a call to ua.OutboundCompleted().
				 */
				case State.Calling:
					Logger.Debug("Response in calling");
					if (res.status[0] == '1') {
						state = State.Proceeding;
						CancelRetransmit();
						CancelTerminate();
						ua.OutboundProceeding(id, res);
					} else {
						CancelRetransmit();
						CancelTerminate();
						state = State.Completed;
						SendAck(res);
						// The transaction stays Completed for 32000 ms so retransmitted final
						// responses still get an ACK.
						ScheduleTerminate(32000);
						if (res.status[0] == '2') {
							if (this.cancel == null) {
								ua.OutboundConnected(id, res);
							}
						} else if (res.status[0] == '3') {
							if (this.cancel == null) {
								ua.OutboundRedirect(this, res);
							}
						} else if (res.status.Equals("407")) {
							if (!ua.ProxyAuthenticate(this, res)) {
								ua.OutboundCompleted(id, res);
							}
						} else if (res.status.Equals("401")) {
							if (!ua.WWWAuthenticate(this, res)) {
								ua.OutboundCompleted(id, res);
							}
						} else {
							ua.OutboundCompleted(id, res);
						}
					}
					// Any parked CANCEL is sent once, as its own client transaction. It is cleared
					// before sending so it cannot be sent twice.
					if (cancel != null) {
						RequestMessage m = cancel;
						cancel = null;
						ua.transactions.HandleLocalMessage(m);
					}
					break;
				
				/*In the proceeding state, a provisional response is sent to OutboundProceeding().
				 *
				 *A non provisional response is connected as with the calling state
				 *call to OutboundConnected,OutboundRedirect or OutboundCompleted,
				 *and or puts it in the completed state. 407 and WWWAuthenticate are the exceptions.
				 */
				case State.Proceeding:
					Logger.Debug("Response in proceeding: " + res.status);
					if (this.invite) {
						if (res.status[0] == '1') {
							ua.OutboundProceeding(id, res);
						} else {
							CancelRetransmit();
							CancelTerminate();
							state = State.Completed;
							SendAck(res);
							ScheduleTerminate(32000);
							if (res.status[0] == '2') {
								ua.OutboundConnected(id, res);
							} else if (res.status[0] == '3') {
								ua.OutboundRedirect(this, res);
							} else if (res.status.Equals("407")) {
								if (!ua.ProxyAuthenticate(this, res))
									ua.OutboundCompleted(id, res);
							} else if (res.status.Equals("401")) {
								if (!ua.WWWAuthenticate(this, res))
									ua.OutboundCompleted(id, res);
							} else {
								ua.OutboundCompleted(id, res);
							}
						}
					} else {
						if (res.status[0] != '1') {
							state = State.Completed;
							CancelRetransmit();
							CancelTerminate();
							// A non-INVITE request lingers for T4 after a final response before
							// removal.
							ScheduleTerminate(Timer.T4);
							if (res.status == "407") {
								// A handled challenge skips the REGISTER completion report.
								if (ua.ProxyAuthenticate(this, res))
									break;
							} else if (res.status.Equals("401")) {
								if (ua.WWWAuthenticate(this, res))
									break;
							}
							if (initReq.method.Equals("REGISTER")) {
								ua.RegisterCompleted(this, res);
							}
						}
					}
					break;
				
				/*If we are in the completed state and the message we recieved is a non
				 *provisional response (which it should be), then the only thing to do 
				 *is acknowledge the message. We stay in the completed state.
				 */
				case State.Completed:
					Logger.Debug("Response in completed");
					if (this.invite) {
						// A repeated final response to an INVITE is acknowledged again while in
						// Completed.
						SendAck(res);
					}
					break;
				
				/*In the terminated state, the transaction doesn't exist, so we don't respond.
				 * but this should never happen, as we remove the transaction
				 *after transitioning to the terminated state.
				 */
				case State.Terminated:
					break;
			}
			// The result is always true, whatever the state.
			return true;
		}
		
		/// <summary>Handle an outbound request message</summary>
		/// <remarks>Outbound requests include outgoing BYE, REGISTER, CANCEL, etc...</remarks>
		/// <param name="req">the request message</param>
		/// <returns>true if the request was handled, false if something went wrong (Transport Error)</returns>
		public bool LocalRequest(RequestMessage req) {
			switch(state) {
				/*When starting a new transaction, set the orginal request
				 *message to this request and then the state depends on the method
				 *of the request.
				 *An INVITE request moves to the calling state and schedules a retransmit
				 *time and termination schedule.
				 */
				case State.Start:
					// The branch is taken from the first entry of the first Via and is left null
					// if absent.
					ViaHeader via = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 1);
					Param p = via.entries[0].FindParameter("branch");
					if (p != null)
						branch = p.val;
					initReq = req;
					if (req.method.Equals("INVITE")) {
						invite = true;
						// The state advances before the send, so on a transport failure the
						// transaction is left in Calling or Trying with nothing scheduled.
						state = State.Calling;
						if (!SendMessage(req))
							return false;
						retransmitMsg = req;
						ScheduleNonExpireRetransmit(Timer.T1, Timer.T2);
						// The transaction is given up after 64*T1 if no final response arrives.
						ScheduleTerminate(Timer.T1 * 64);
					} else if (req.method.Equals("BYE")) {
						state = State.Trying;
						if (!SendMessage(req))
							return false;
						retransmitMsg = req;
						ScheduleRetransmit(Timer.T1, Timer.T2, req);
						ScheduleTerminate(Timer.T1 * 64);
					} else if (req.method.Equals("CANCEL")) {
						state = State.Trying;
						if (!SendMessage(req))
							return false;
						retransmitMsg = req;
						ScheduleRetransmit(Timer.T1, Timer.T2, req);
						ScheduleTerminate(Timer.T1 * 64);
					} else {
						// REGISTER and any other request
						state = State.Trying;
						if (!SendMessage(req))
							return false;
						retransmitMsg = req;
						ScheduleRetransmit(Timer.T1, Timer.T2, req);
						ScheduleTerminate(Timer.T1 * 64);
					}
					break;

				// Once started, a transaction ignores further local requests and still returns
				// true.
				case State.Calling:
					break;
					
				case State.Trying:
					break;
					
				case State.Proceeding:
					break;
					
				case State.Completed:
					break;
				
				case State.Terminated:
					break;
			}
			return true;
		}
	}
}
