/*
 * Owns one RTP/RTCP UDP socket pair for a call: RTP on a local port and RTCP on the next port up,
 * sending to the remote port and to the remote port plus one. Start resolves the remote endpoints,
 * binds the pair and arms one asynchronous receive per socket. Each completed receive filters by
 * source, hands RTP to the input stream or parses RTCP, then re-arms itself while the channel is
 * up. The codec list is shared with the streams, which look up payload types through it under its
 * own lock. The `up` flag and the channel's own monitor gate every send and re-arm against Stop.
 */
namespace RTP
{
   using System;
   using System.Collections;

   using System.Net;
   using System.Net.Sockets;

   // RTPChannel
   //
   // This class implements the RTPChannel. It includes all of the
   // UDP sockets and the input/output streams.
   public class RTPChannel
   {
      /// <summary>
      /// Local RTP port. Zero at Start means the system picks one. Start overwrites it with the
      /// port actually bound, which can differ from the request after bind retries.
      /// </summary>
      public int            localPort;
      public string         remoteIP;
      public int            remotePort;

      public RTPInputStream inStream;
      public RTPOutStream   outStream;

      public ArrayList      codecs;

      /// <summary>
      /// True between a successful Start and Stop. While it is false, sends return 0 and receives
      /// are not re-armed. It is read and written under lock(this).
      /// </summary>
      public bool           up;

      /// <summary>
      /// Built from remoteIP and remotePort by Start or UpdateRemote. RTCP always targets the RTP
      /// port plus one.
      /// </summary>
      private EndPoint               remoteRTP = null;
      private EndPoint               remoteRTCP = null;
      private Socket                 rtpSock = null;
      private Socket                 rtcpSock = null;
      /// <summary>
      /// One delegate, reused for every BeginReceiveFrom on both sockets.
      /// </summary>
      private AsyncCallback          recvCallback;

      /// <summary>
      /// Neither constructor opens sockets, so Start must run before anything is sent or received.
      /// Both streams get a back reference to this channel.
      /// </summary>
      public RTPChannel(int localPort, string remoteIP, int remotePort)
      {
         this.localPort = localPort;
         this.remoteIP = remoteIP;
         this.remotePort = remotePort;

         recvCallback = new AsyncCallback(AsyncRecvCallback);

         codecs = new ArrayList();
         inStream = new RTPInputStream(this);
         outStream = new RTPOutStream(this);
         up = false;
      }

      /// <summary>
      /// Same as the other constructor with localPort 0, so Start binds an ephemeral port.
      /// </summary>
      public RTPChannel(string remoteIP, int remotePort)
      {
     localPort = 0;
         this.remoteIP = remoteIP;
         this.remotePort = remotePort;

         recvCallback = new AsyncCallback(AsyncRecvCallback);

         codecs = new ArrayList();
         inStream = new RTPInputStream(this);
         outStream = new RTPOutStream(this);
         up = false;
      }

      /// <summary>
      /// If ip does not parse as an address, both endpoints fall back to address 0 (any) with the
      /// given ports. Incoming datagrams are filtered against these endpoints, so the change
      /// affects receiving as well as sending.
      /// </summary>
      public void UpdateRemote(string ip, int port)
      {
     this.remoteIP = ip;
     this.remotePort = port;

         try {
        this.remoteRTP = new IPEndPoint(IPAddress.Parse(this.remoteIP),
               this.remotePort);
        this.remoteRTCP = new IPEndPoint(IPAddress.Parse(this.remoteIP),
               this.remotePort + 1);
         } catch (System.FormatException) {
        this.remoteRTP = new IPEndPoint(0, port);
        this.remoteRTCP = new IPEndPoint(0, port + 1);
         }
      }

      public void AddCodec(RTPCodec codec)
      {
         lock (this.codecs) {
            codecs.Add(codec);
         }
      }

      /// <summary>
      /// Sets the outbound payload type on the first codec whose encoding exactly equals avp.name,
      /// case-sensitive. With no match nothing changes and nothing is logged.
      /// </summary>
      public void MapOutboundCodec(AVP avp, int type)
      {
         RTPCodec        codec;
         int             i;

         lock (this.codecs) {
            for (i = 0; i < this.codecs.Count; i++) {
               codec = (RTPCodec)this.codecs[i];
               if (codec.encoding.Equals(avp.name)) {
                  codec.outboundType = type;
                  SIP.Logger.Debug("Mapped outbound codec " + avp.name +
                        " to " + type);
                  break;
               }
            }
         }
      }

      /// <summary>
      /// Linear search for the first codec whose inbound type matches and whose codec reports it
      /// can decode. Returns null if none does.
      /// </summary>
      public RTPCodec InboundCodec(int type)
      {
         RTPCodec        codec;
         int             i;

         lock (codecs) {
            for (i = 0; i < codecs.Count; i++) {
               codec = (RTPCodec)codecs[i];
               if (codec.inboundType == type && codec.codec.Inbound()) {
                  return codec;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Returns the first codec, in insertion order, that has a non-negative outbound type and can
      /// encode, so AddCodec order acts as the preference. A null result means RTPOutStream.Write
      /// drops its audio.
      /// </summary>
      public RTPCodec OutboundCodec()
      {
         RTPCodec        codec;
         int             i;

         lock (codecs) {
            for (i = 0; i < codecs.Count; i++) {
               codec = (RTPCodec)codecs[i];
               if (codec.outboundType >= 0 && codec.codec.Outbound()) {
                  return codec;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Matches the encoding name case-insensitively, e.g. "Telephone-Event" finds
      /// "telephone-event". It does not check inbound or outbound types.
      /// </summary>
      public RTPCodec SpecificCodec(string encoding)
      {
         RTPCodec        codec;
         int             i;

         lock (codecs) {
            for (i = 0; i < codecs.Count; i++) {
               codec = (RTPCodec)codecs[i];
               if (codec.encoding.ToLower().Equals(encoding.ToLower())) {
                  return codec;
               }
            }
         }
         return null;
      }

      public void SendDTMF(char key, int duration)
      {
         if (outStream != null) {
            outStream.SendDTMF(key, duration);
         }
      }

      /// <summary>
      /// Returns false only when binding fails. The whole setup runs under lock(this), so no send
      /// or receive callback sees half-built sockets.
      /// </summary>
      public bool Start()
      {
         lock (this) {
            try {
               remoteRTP = new IPEndPoint(IPAddress.Parse(remoteIP), remotePort);
               remoteRTCP = new IPEndPoint(IPAddress.Parse(remoteIP), remotePort +
                     1);
            } catch (System.FormatException) {
               remoteRTP = new IPEndPoint(0, remotePort);
               remoteRTCP = new IPEndPoint(0, remotePort + 1);
            }
            rtpSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram,
               ProtocolType.Udp);
            rtcpSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram,
                  ProtocolType.Udp);
            // With a requested port, error code 10048 is retried up to 100 times, moving the pair
            // up by two each time. If 10000/10001 fails, 10002/10003 is tried, then 10004/10005.
            // Any other socket error closes both sockets and returns false.
            if (localPort > 0) {
               int     retry = 100;

               while (retry > 0) {
                  try {
                     rtpSock.Bind(new IPEndPoint(IPAddress.Any, localPort));
                     rtcpSock.Bind(new IPEndPoint(IPAddress.Any, localPort + 1));
                     break;
                  } catch (SocketException e) {
                     if (e.ErrorCode == 10048) {
                        retry--;
                        localPort += 2;
                        // If RTP bound but RTCP failed, the bound RTP socket is replaced with a
                        // fresh one so the next attempt can bind it to the new port.
                        if (rtpSock.IsBound) {
                           rtpSock.Close();
                           rtpSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram,
                              ProtocolType.Udp);
                        }
                     } else {
                        SIP.Logger.Debug("Failed to bind socket: " + e.Message);
                        rtpSock.Close();
                        rtcpSock.Close();
                        return false;
                     }
                  }
               }
               if (retry == 0) {
                  rtpSock.Close();
                  rtcpSock.Close();
                  return false;
               }
            } else {
               // Without a requested port, RTP takes an ephemeral port and RTCP is bound to that
               // port plus one. A failure here is not retried.
               try {
                  rtpSock.Bind(new IPEndPoint(IPAddress.Any, 0));
                  localPort = ((IPEndPoint)rtpSock.LocalEndPoint).Port;
                  rtcpSock.Bind(new IPEndPoint(IPAddress.Any, localPort + 1));
               } catch (SocketException e) {
                  SIP.Logger.Debug("Failed to bind socket: " + e.Message);
                  rtpSock.Close();
                  rtcpSock.Close();
                  return false;
               }
            }
        // Re-reads the bound port so localPort reflects the final port after retries or ephemeral
        // assignment.
        localPort = ((IPEndPoint)rtpSock.LocalEndPoint).Port;
            SIP.Logger.Debug("RTP channel bound to port " + localPort);
            this.up = true;

        // `up` must already be true, because AsyncRecvStart only issues a receive while up is set.
        AsyncRecvStart(rtpSock);
            AsyncRecvStart(rtcpSock);
         }
         return true;
      }

      /// <summary>
      /// Closing the sockets makes pending receives complete with ObjectDisposedException, which
      /// ends the receive loop. A second call does nothing because `up` guards the close.
      /// </summary>
      public void Stop()
      {
         lock (this) {
            if (this.up) {
               this.up = false;
          this.rtpSock.Close();
               this.rtcpSock.Close();
            }
         }
      }

      /// <summary>
      /// Returns the number of bytes sent, or 0 when the channel is down. Holding lock(this) keeps
      /// Stop from closing the socket mid-send.
      /// </summary>
      public int SendRTP(byte []data)
      {
         lock (this) {
            if (up == false) {
               return 0;
            }
            return rtpSock.SendTo(data, remoteRTP);
         }
      }

      public int SendRTCP(byte []data)
      {
         lock (this) {
            if (up == false) {
               return 0;
            }
            return rtcpSock.SendTo(data, remoteRTCP);
         }
      }

      /// <summary>
      /// Completion handler for both sockets, told apart by comparing the state's socket to
      /// rtpSock. Every path that continues re-arms exactly one receive on the same socket, so each
      /// socket has at most one receive outstanding.
      /// </summary>
      public void AsyncRecvCallback(IAsyncResult ar)
      {
          int       size = 0;
          byte[]    data;
          bool      exception = false;
          AsyncUDPSocket sock = (AsyncUDPSocket)ar.AsyncState;

          try {
             lock (this) {
                // EndReceiveFrom fills sock.remote with the sender's endpoint, which the source
                // filter below compares against.
                size = sock.sock.EndReceiveFrom(ar, ref sock.remote);
             }

         if (sock.sock == rtpSock) {
                if (! this.remoteIP.Equals("0.0.0.0") &&
                    ! sock.remote.Equals(this.remoteRTP)) {
                    SIP.Logger.Log(SIP.LogLevel.ERROR, "RTP packet from unknown remote");
                    lock (this) {
                       AsyncRecvStart(this.rtpSock);
                    }
             return;
                }
              } else {
                if (! this.remoteIP.Equals("0.0.0.0") &&
                    ! sock.remote.Equals(this.remoteRTCP)) {
           SIP.Logger.Log(SIP.LogLevel.ERROR, "RTCP packet from unknown remote");
                    lock (this) {
                       AsyncRecvStart(this.rtcpSock);
                    }
             return;
                }
              }
          } catch (ObjectDisposedException) {
          SIP.Logger.Debug("Socket closed");

          // No re-arm here: the socket was closed, normally by Stop.
          return;
          } catch (SocketException e) {
        SIP.Logger.Debug(e.Message);
        exception = true;
        // No return here as we could need to start another recv
          } 
      if (!exception) {
          // Copies only the received bytes out of the 64 KiB buffer, because the parsers take the
          // array length as the datagram size.
          data = new byte[size];
          Array.Copy(sock.buffer, data, size);

          if (sock.sock == rtpSock) {
           // Parse returns null for datagrams too short for the header, and those are dropped
           // without further notice.
           RTPPacket pkt = RTPPacket.Parse(data);

              if (pkt != null) {
              inStream.Process(pkt);
             pkt = null;
             data = null;
              }
          } else {
                try {
          int       off = 0;

          // Sometimes there are multiple RTCP
          // packets in a datagram so we need
          // to parse them all.
                    while (off < data.Length) {
               // Parse advances off past each packet. An RTCPException stops the loop and discards
               // the rest of the datagram.
               RTCPPacket rtcp = RTCPPacket.Parse(data, ref off,
                     data.Length);

               System.Console.WriteLine("Got {0} RTCP packet {1} ({2})",
                rtcp.type, off, data.Length);
            }
                } catch (RTCPException e) {
         System.Console.WriteLine("Failed to parse RTCP packet: " +
                     e.message);
                }
              }
      } else {
        SIP.Logger.Debug("Exception");
      }

          // Re-arms after normal processing or a SocketException, but only while up, so Stop ends
          // the loop.
          lock (this) {
             if (this.up) {
                if (sock.sock == this.rtpSock) {
                   AsyncRecvStart(this.rtpSock);
                } else {
                   AsyncRecvStart(this.rtcpSock);
                }
             }
          }
      }

      /// <summary>
      /// Each call allocates a fresh AsyncUDPSocket, giving every outstanding receive its own
      /// buffer and endpoint. The endpoint only seeds BeginReceiveFrom; the actual sender
      /// overwrites it. Returns false when the socket is already disposed.
      /// </summary>
      private bool AsyncRecvStart(Socket socket)
      {
     AsyncUDPSocket     sock;

         if (socket == rtpSock) {
           sock = new AsyncUDPSocket(remoteIP, remotePort);
         } else {
           sock = new AsyncUDPSocket(remoteIP, remotePort + 1);
         }
         sock.sock = socket;
         while (true) {
            try {
               lock (this) {
                  if (this.up) {
                     socket.BeginReceiveFrom(sock.buffer, 0, sock.buffer.Length,
                           SocketFlags.None, ref sock.remote, recvCallback,
                           sock);
                  }
               }
            } catch (System.ObjectDisposedException) {
           return false;
            } catch (SocketException e) {
           // Error code 10054 from BeginReceiveFrom is retried immediately. Any other socket error
           // is swallowed and leaves no receive pending.
           if (e.ErrorCode == 10054) {
               continue;
           }
               }
            break;
         }
      return true;
      }

      /// <summary>
      /// Per-receive state passed as AsyncState: the socket, a 65536-byte buffer that can hold any
      /// UDP datagram, and the endpoint the sender is written into.
      /// </summary>
      public class AsyncUDPSocket
      {
     public Socket         sock;
     public byte[]         buffer;
         public EndPoint       remote;

         public AsyncUDPSocket(string remoteIP, int remotePort)
         {
             buffer = new byte[65536];
             try {
                this.remote = new IPEndPoint(IPAddress.Parse(remoteIP), remotePort);
             } catch (System.FormatException) {
                this.remote = new IPEndPoint(0, remotePort);
             }
         }
      }
   }
}
