/*
 * Holds the state of one SIP dialog: tags, addresses, CSeq counters, route set and authentication
 * challenge data, together with the RTP channel for its media. Inbound calls are built from the
 * received INVITE; outbound calls are built from values the caller supplies. Both start inactive,
 * and Start and End switch the RTP channel on and off while holding a lock on the call object.
 * Route entries accumulate through AddRoute until routeFinal is set, and GetRoute renders them as
 * a Route line.
 */
using System;
using System.Collections;

using RTP;

namespace SIP
{
  public class Call
  {
    public int id, transactionId;
    public RequestMessage invite;
    public RTPChannel rtpChannel;
    public string callId;
    public string remoteTag;
    public string localTag;
    public string remoteAddr;
    public string contact;
    public string localAddr;
    public int localSeq;
    public int remoteSeq;
    public bool canceled;
    public SDP remoteSDP;
    public bool active;
    public bool inbound;
    public bool connected;
    public ArrayList route;
    public bool routeFinal;
    public int redirect;
    public bool accepted;
    public bool srvProxyAuth, srvWWWAuth;
    public string srvNonce, srvAlg, srvQop, srvRealm;

    /// <summary>
    /// Builds an inbound call from a received INVITE. It requires To, From, Call-ID and CSeq
    /// headers; an SDP body, when there is one, needs an IN IP4 'c' line and an 'm' line, else it
    /// throws. Without an offer the RTP channel starts with a placeholder endpoint.
    /// </summary>
    public Call(RequestMessage invite)
    {
      ToHeader to = (ToHeader)(invite.FindHeader(Header.HeaderType.To, 1));
      FromHeader from = (FromHeader)(invite.FindHeader(Header.HeaderType.From, 1));
      CallIdHeader cid = (CallIdHeader)(invite.FindHeader(Header.HeaderType.CallId, 1));
      CSeqHeader cseq = (CSeqHeader)(invite.FindHeader(Header.HeaderType.CSeq, 1));
      ContactHeader contact = (ContactHeader)(invite.FindHeader(Header.HeaderType.Contact, 1));

      this.localSeq = -1;
      // The remote counter comes from the INVITE's CSeq. The local counter starts at -1, so the
      // first IncLocalSeq returns 0.
      this.remoteSeq = cseq.seq;
      this.id = -1;
      this.transactionId = -1;
      this.localTag = null;
      // For an inbound call the To URI is the local side and the From URI is the remote side.
      this.localAddr = to.to.uri;
      this.remoteTag = from.tag;
      this.remoteAddr = from.from.uri;
      this.route = null;
      this.routeFinal = false;
      this.redirect = 0;
      this.accepted = false;
      this.callId = cid.callId;
      this.canceled = false;
      this.active = false;
      this.inbound = true;
      this.connected = false;
      this.srvProxyAuth = false;
      this.srvWWWAuth = false;
      this.srvNonce = null;
      this.srvAlg = null;
      this.srvQop = null;
      this.srvRealm = null;
      // Only the first Contact address is kept.
      if (contact != null && contact.contacts.Length > 0)
      {
        this.contact = contact.contacts[0].contact.uri;
      }

      if (invite.sdp == null)
      {
        // No offer: the remote media comes with the answer in the ACK.
        this.rtpChannel = new RTPChannel(0, "0.0.0.0", 0);
        this.invite = invite;
        return;
      }
      this.remoteSDP = invite.sdp;
      SDPItemConnectionData conn = (SDPItemConnectionData)invite.sdp.FindItem('c', 1);
      if (conn == null)
      {
        throw new Exception("Missing SDP 'c'-item");
      }
      if (!conn.addrType.ToLower().Equals("ip4"))
      {
        throw new Exception("Unsupported SDP connetion address type");
      }
      if (!conn.netType.ToLower().Equals("in"))
      {
        throw new Exception("Unsupported SDP net type");
      }
      SDPItemMedia media = (SDPItemMedia)invite.sdp.FindItem('m', 1);
      if (media == null)
      {
        throw new Exception("Missing SDP media type");
      }
      // A non-numeric media port makes int.Parse throw here.
      this.rtpChannel = new RTPChannel(0, conn.addr, int.Parse(media.port));
      this.invite = invite;
    }

    /// <summary>
    /// Outbound call: the remote tag stays null until one is learned, and the RTP channel starts
    /// with a placeholder endpoint.
    /// </summary>
    public Call(int transactionId, string localAddr, string localTag, string remoteAddr, string callId, int localSeq)
    {
      this.remoteSeq = -1;
      this.id = -1;
      this.transactionId = transactionId;
      this.localAddr = localAddr;
      this.remoteAddr = remoteAddr;
      this.localTag = localTag;
      this.callId = callId;
      this.localSeq = localSeq;
      this.remoteTag = null;
      this.remoteSDP = null;
      this.canceled = false;
      this.active = false;
      this.inbound = false;
      this.connected = false;
      this.contact = null;
      this.srvProxyAuth = false;
      this.srvWWWAuth = false;
      this.srvNonce = null;
      this.srvAlg = null;
      this.srvQop = null;
      this.srvRealm = null;
      this.accepted = false;
      this.rtpChannel = new RTPChannel(0, "0.0.0.0", 0);
    }

    /// <summary>
    /// After routeFinal is set, new entries are logged and ignored. The list is created on the
    /// first call, outside the lock.
    /// </summary>
    public void AddRoute(Address route)
    {
      if(routeFinal)
      {
        Logger.Log(LogLevel.INFO, "Remote tried to change locked route");
	return;
      }

      if(this.route == null)
      {
        this.route = new ArrayList();
      }
      lock(this.route)
      {
        this.route.Add(route); 
      }
    }

    /// <summary>
    /// True as soon as any route has been added, since the list is only ever created by AddRoute.
    /// </summary>
    public bool HasRoute()
    {
      return !(route == null);
    }

    /// <summary>
    /// Joins each route's original text with ", ", giving for example "Route: &lt;sip:p1&gt;,
    /// &lt;sip:p2&gt;". With no route it returns just "Route: ".
    /// </summary>
    public string GetRoute()
    {
      string s = "Route: ";

      if(this.route == null)
      {
	      return s;
      }

      lock (this.route)
      {
        for (int i = 0; i < route.Count; i++)
        {
          Address addr = (Address)this.route[i];

          if (i > 0) s += ", ";
          s += addr.original;
        }
      }
      return s;
    }

    /// <summary>
    /// Increments under the call lock, so concurrent callers get distinct values. An outbound call
    /// created with localSeq 5 returns 6 first.
    /// </summary>
    public int IncLocalSeq()
    {
      int seq;
      
      lock(this)
      {
        seq = localSeq += 1;
      }

      return seq;
    }

    /// <summary>
    /// Starting an active call does nothing, so the RTP channel is started at most once per
    /// activation.
    /// </summary>
    public void Start()
    {
      lock(this)
      {
        if(!active)
        {
          active = true;
          rtpChannel.Start();
        }
      }
    }

    /// <summary>
    /// Stops the RTP channel even when the call was never started.
    /// </summary>
    public void End()
    {
      lock(this)
      {
        rtpChannel.Stop();
        active = false;
      }
    }

    /// <summary>
    /// The key is dropped silently while the call is inactive.
    /// </summary>
    public void SendDTMF(char key, int duration)
    {
      lock(this)
      {
        if(active)
        {
          rtpChannel.SendDTMF(key, duration);
        }
      }
    }
  }
}
