/*
 * Keeps two lists, UAS and UAC transactions, and routes each SIP message to one of them. The top
 * Via branch and the CSeq method pick the lookup: a branch starting with SIP's magic cookie
 * "z9hG4bK" is matched by branch and method, any other by each transaction's own Matches. Incoming
 * requests and outgoing responses go to UAS transactions; outgoing requests and incoming responses
 * go to UAC transactions. An unmatched request gets a new transaction, an unmatched response is
 * dumped and dropped, and a transaction whose send fails is removed.
 */
using System;
using System.Diagnostics;
using System.Collections;

namespace SIP
{
	// Class responsible for maintaining all transactions
	public class Transactions
	{
		// For assigning new ids
		int id;
		ArrayList uasTrans; // uas transactions
		ArrayList uacTrans; // uac transactions
		UA ua;

		public Transactions(UA ua)
		{
			this.ua = ua;
			this.id = 0;
			uasTrans = new ArrayList();
			uacTrans = new ArrayList();
		}

		public void Dump()
		{}

		/// <summary>
		/// Post-increment: the first call returns 0, the next 1.
		/// </summary>
		public int NextTransId()
		{
			return id++;
		}

		public void Remove(UASTrans trans)
		{
			uasTrans.Remove(trans);
		}

		public void Remove(UACTrans trans)
		{
			uacTrans.Remove(trans);
		}

		public void Insert(UASTrans trans)
		{
			uasTrans.Add(trans);
		}

		public void Insert(UACTrans trans)
		{
			uacTrans.Add(trans);
		}

		public UASTrans FindUASTrans(int id)
		{
			for(int i=0; i<uasTrans.Count; i++) {
				UASTrans cand = (UASTrans)uasTrans[i];
				if(cand.id == id) {
					return cand;
				}
			}
			return null;
		}

		/// <summary>
		/// Needs the same branch and request method, except that an ACK matches the INVITE
		/// transaction it belongs to; transactions with no branch are skipped. Branch b with method
		/// ACK finds the transaction whose initial request was an INVITE on branch b.
		/// </summary>
		public UASTrans FindUASTrans(string branch, string method)
		{
			for(int i=0; i<uasTrans.Count; i++) {
				UASTrans cand = (UASTrans)uasTrans[i];
				if( cand.branch != null ) {
					if( branch.Equals(cand.branch) ) {
						if( (! method.Equals("ACK") && cand.initReq.method.Equals(method)) ||
							(method.Equals("ACK") && cand.initReq.method.Equals("INVITE")))
						{
							return cand;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Casts by message type and asks each transaction in insertion order whether it matches;
		/// the first match wins.
		/// </summary>
		public UASTrans FindUASTrans(Message msg)
		{
			UASTrans trans;
			if( msg.type == Message.MessageType.Request ) {
				for(int i=0; i<uasTrans.Count; i++) {
					trans = (UASTrans)uasTrans[i];
					if( trans.Matches((RequestMessage)msg) ) {
						return trans;
					}
				}
			} else {
				for(int i=0; i<uasTrans.Count; i++) {
					trans = (UASTrans)uasTrans[i];
					if( trans.Matches((ResponseMessage)msg) ) {
						return trans;
					}
				}
			}
			return null;
		}

		public UACTrans FindUACTrans(int id)
		{
			for(int i=0; i<uacTrans.Count; i++) {
				UACTrans cand = (UACTrans)uacTrans[i];
				if(cand.id == id) {
					return cand;
				}
			}
			return null;
		}

		public UACTrans FindUACTrans(ResponseMessage msg)
		{
			for(int i=0; i<uacTrans.Count; i++) {
				UACTrans cand = (UACTrans)uacTrans[i];
				if( cand.Matches(msg) ) {
					return cand;
				}
			}
			return null;
		}

		public UACTrans FindUACTrans(RequestMessage msg)
		{
			for(int i=0; i<uacTrans.Count; i++) {
				UACTrans cand = (UACTrans)uacTrans[i];
				if( cand.Matches(msg) ) {
					return cand;
				}
			}
			return null;
		}

		/// <summary>
		/// Same branch-and-method rule as the UAS lookup, applied to the UAC list.
		/// </summary>
		public UACTrans FindUACTrans(string branch, string method)
		{
			for(int i=0; i<uacTrans.Count; i++) {
				UACTrans cand = (UACTrans)uacTrans[i];
				if( cand.branch != null ) {
					if( branch.Equals(cand.branch) ) {
						if( (! method.Equals("ACK") && cand.initReq.method.Equals(method)) ||
							(method.Equals("ACK") && cand.initReq.method.Equals("INVITE")))
						{
							return cand;
						}
					}
				}
			}
			return null;
		}

		public void HandleRemoteMessage(Message msg)
		{
			ViaHeader via;
			CSeqHeader cseq;
			Param branch = null;
			bool branchStdConf = false;
		
			// Only the first entry of the first Via header is examined.
			via = (ViaHeader)msg.FindHeader(Header.HeaderType.Via, 1);
			if( via != null ) {
				branch = via.entries[0].FindParameter("branch");
				// The length check keeps the character tests within range; only branches carrying
				// the cookie are used as transaction keys, others fall back to full matching.
				if( branch != null && branch.val != null && branch.val.Length >= 7 &&
					branch.val[0] == 'z' && branch.val[1] == '9' && branch.val[2] == 'h' &&
					branch.val[3] == 'G' && branch.val[4] == '4' && branch.val[5] == 'b' &&
					branch.val[6] == 'K' ) {
					branchStdConf = true;
				}
			}
				
			cseq = (CSeqHeader)msg.FindHeader(Header.HeaderType.CSeq, 1);
			// The branch lookup needs the CSeq method, so a remote message without it is dropped
			// before any transaction is touched.
			if( cseq == null || cseq.method == null ) {
				Logger.Debug("Remote message without CSeq header, discarding");
				return;
			}

			if( msg.type == Message.MessageType.Request ) {
				RequestMessage req = (RequestMessage)msg;
				UASTrans trans = null;
				if( branchStdConf ) {
					trans = FindUASTrans(branch.val, cseq.method);
				} else {
					trans = FindUASTrans(req);
				}
				// A request no transaction claims starts a new UAS transaction, which is listed
				// before it handles the request.
				if( trans == null ) {
					trans = new UASTrans(ua);
					Insert(trans);
				}
				trans.RemoteRequest(req);
			} else {
				UACTrans trans = null;
				if( branchStdConf ) {
					trans = FindUACTrans(branch.val, cseq.method);
				} else {
					trans = FindUACTrans((ResponseMessage)msg);
				}
				// A response for no known transaction is only dumped; nothing is created.
				if( trans == null ) {
					msg.Dump();
					return;
				}
				trans.RemoteResponse((ResponseMessage)msg);
			}
		}

		/// <summary>
		/// Mirror of HandleRemoteMessage for messages sent from this side. It reads the Via branch
		/// and CSeq without null or length checks, so the caller must supply both headers and a
		/// branch of at least seven characters when one is present.
		/// </summary>
		public void HandleLocalMessage(Message msg)
		{
			ViaHeader via;
			CSeqHeader cseq;
			Param branch;
			bool branchStdConf = false;
		
			via = (ViaHeader)msg.FindHeader(Header.HeaderType.Via, 1);
			branch = via.entries[0].FindParameter("branch");
			if( branch != null && branch.val[0] == 'z' && branch.val[1] == '9' && branch.val[2] == 'h' &&
				branch.val[3] == 'G' && branch.val[4] == '4' && branch.val[5] == 'b' &&
				branch.val[6] == 'K' ) {
				branchStdConf = true;
			}

			cseq = (CSeqHeader)msg.FindHeader(Header.HeaderType.CSeq, 1);

			{
				if( msg.type == Message.MessageType.Request ) {
					RequestMessage req = (RequestMessage)msg;
					UACTrans trans = null;
					if( branchStdConf ) {
						trans = FindUACTrans(branch.val, cseq.method);
					} else {
						trans = FindUACTrans(req);
					}
					if( trans == null ) {
						trans = new UACTrans(ua);
						Insert(trans);
					}
					// If LocalRequest reports failure the new or found UAC transaction is taken
					// off the list again.
					if( ! trans.LocalRequest(req) ) {
						Remove(trans);
						Logger.Log(LogLevel.NOTICE, "Could not send request: Transport failure");
					}
				} else {
					UASTrans trans = null;
					if( branchStdConf ) {
						trans = FindUASTrans(branch.val, cseq.method);
					} else {
						trans = FindUASTrans((ResponseMessage)msg);
					}
					if( trans == null ) {
						msg.Dump();
						Logger.Debug("Local response message to unknown transaction, discarding");
						return;
					}
					// When sending the response fails, the UAS transaction is dropped from the
					// list.
					if( ! trans.LocalResponse((ResponseMessage)msg) ) {
						Remove(trans);
						Logger.Log(LogLevel.NOTICE, "Could not send response: Transport failure");
					}
				}
			}
		}
	}
}
