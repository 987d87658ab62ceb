/*
 * Runs a SIP transport over one UDP socket. Start binds the socket, searching upward from the
 * configured port, and posts an asynchronous receive. Each completed receive is parsed, and a
 * request gets its top Via entry stamped with the sender's address and port. The message is then
 * passed to the UA's transactions, and a new receive is posted. Send writes assembled messages to
 * a given endpoint. A mutex guards the socket between callers and the callback thread, and Stop
 * closes the socket, which ends the receive chain.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SIP
{
	public class TransportUDP : Transport
	{
		private System.Net.Sockets.Socket sock;

		public class AsyncUDPSocket
		{
			public System.Net.Sockets.Socket sock;
			/// <summary>
			/// Large enough for any UDP payload; each datagram is copied into an exact-length array
			/// before parsing.
			/// </summary>
			public byte[] buffer = new byte[65535];
			/// <summary>
			/// EndReceiveFrom overwrites this with the sender's endpoint.
			/// </summary>
			public System.Net.EndPoint remote = new IPEndPoint(0, 0);
		}

		private System.AsyncCallback recvCallback;

		/// <summary>
		/// Serialises use of sock between callers and receive callbacks; a Mutex can be re-acquired
		/// by the thread that owns it.
		/// </summary>
		private System.Threading.Mutex mutex;

		public TransportUDP(string iface, int port, UA ua)
		{
			this.iface = iface;
			this.port = port;
			protocol = "udp";
			this.ua = ua;
			sock = null;

			recvCallback = new System.AsyncCallback(AsyncRecvCallback);

			mutex = new System.Threading.Mutex(false);
		}

		public override int LocalPort
		{
			get
			{
				// Throws while sock is null, which is the case before Start and after Stop.
				return ((IPEndPoint)sock.LocalEndPoint).Port;
			}
		}

		public void Lock()
		{
			mutex.WaitOne();
		}
		public void Unlock()
		{
			mutex.ReleaseMutex();
		}

		public static string DiscoverLocalAddr(string remoteAddr)
		{
			IPHostEntry hep;
			hep = Dns.GetHostByName(Dns.GetHostName());
			// Returns the first address that the local host name resolves to, whatever remoteAddr
			// is.
			return hep.AddressList[0].ToString();
		}

		public void AsyncRecvCallback(IAsyncResult ar)
		{
			int recv = 0;
			bool error = false;

			Lock();
			AsyncUDPSocket s = (AsyncUDPSocket)ar.AsyncState;
			try
			{
				recv = s.sock.EndReceiveFrom(ar, ref s.remote);
				Logger.Debug("Remote endpoint: " + s.remote);
			}
			catch (SocketException se)
			{
				Logger.Debug("Exception: " + se);
				error = true;
			}
			catch (ObjectDisposedException)
			{
				// Raised once Stop has closed the socket; returning without posting another
				// receive ends the loop.
				Unlock();
				return;
			}
			if (!error)
			{
				byte [] data = new byte[recv];
				Array.Copy(s.buffer, data, recv);
				Message m;
				m = Message.Parse(data);

				if (m != null)
				{
					if (m.type == Message.MessageType.Request)
					{
						RequestMessage rm;

						rm = (RequestMessage)m;
						ViaHeader vh;
						vh = (ViaHeader)rm.FindHeader(Header.HeaderType.Via, 1);
						if (vh == null)
						{
							Logger.Debug("Request without Via header from remote");
							AsyncRecvStart();
							Unlock();
							return;
						}
						vh.entries[0].AddParameter("received", ((IPEndPoint)s.remote).Address.ToString());
						Param p;
						p = vh.entries[0].FindParameter("rport");
						if (p != null)
						{
							if (p.val == null)
							{
								p.val = ((IPEndPoint)s.remote).Port.ToString();
								Logger.Debug("Setting rport to '" + p.val + "'");
							}
						}
						Logger.Log(LogLevel.INFO, "---> " + rm.method + " " +
							rm.reqURI + " " + rm.sipVer);
					}
					else
					{
						ResponseMessage rm;

						rm = (ResponseMessage)m;
						Logger.Log(LogLevel.INFO, "---> " + rm.sipVer + " " +
							rm.status + " " + rm.reason);
					}

					// The transport lock is released before the UA lock is taken, so this thread
					// never waits on the UA while holding it.
					Unlock();
					// Forward the message to the UA
					ua.Lock();
					ua.transactions.HandleRemoteMessage(m);
					ua.Unlock();
					Lock();
				}
				else
				{
					Logger.Debug("Invalid message from remote");
				}
			}
			else
			{
				Logger.Debug("Receive exception");
			}

			// The next receive is posted on every path, including parse and socket errors, so one
			// bad datagram does not stop reception.
			AsyncRecvStart();

			Unlock();
		}

		/// <summary>
		/// Posts one BeginReceiveFrom with a fresh state object, retrying up to 10 times on
		/// SocketException; the result reports only whether a socket existed.
		/// </summary>
		private bool AsyncRecvStart()
		{
			AsyncUDPSocket s = new AsyncUDPSocket();
			s.sock = sock;
			int retries = 10;
			if (sock == null)
			{
				return false;
			}
			while (retries > 0)
			{
				try
				{
					sock.BeginReceiveFrom(s.buffer, 0, s.buffer.Length,
						0, ref s.remote, recvCallback, s);
					break;
				}
				catch (SocketException)
				{
					retries--;
				}
			}
			return true;
		}

		public override bool Start()
		{
			Lock();
			EndPoint ep;

			// Tries successive ports starting from the configured one; if sock already exists the
			// loop is skipped and only a receive is posted.
			while (sock == null && port <= 65535)
			{
				sock = new System.Net.Sockets.Socket(AddressFamily.InterNetwork,
					SocketType.Dgram, ProtocolType.Udp);
				ep = new IPEndPoint(IPAddress.Parse(iface), port);
				try
				{
					sock.Bind(ep);
				}
				catch (SocketException ise)
				{
					// Only for this error code is the next port tried; any other bind failure
					// makes Start return false.
					if (ise.ErrorCode == 10048)
					{
						port++;
						sock.Close();
						sock = null;
						continue;
					}
					Logger.Log(LogLevel.ERROR, "Failed to bind to local address: " +
						ise.Message + " - " + ise.ErrorCode);
					sock.Close();
					Unlock();
					return false;
				}
			}

			AsyncRecvStart();

			Unlock();
			return true;
		}
		public override bool Stop()
		{
			Lock();
			// Closing makes a pending receive end in ObjectDisposedException, which stops the
			// callback chain.
			if (sock != null)
			{
				sock.Close();
				sock = null;
			}
			Unlock();
			return true;
		}

		public override bool Send(IPAddress ip, int port, Message msg)
		{
			Lock();
			if (sock == null)
			{
				Unlock();
				return false;
			}
			if (msg.type == Message.MessageType.Request)
			{
				RequestMessage rm;
				
				rm = (RequestMessage)msg;

				Logger.Log(LogLevel.INFO, "<--- " + rm.method + " " +
					rm.reqURI + " " + rm.sipVer);
			}
			else
			{
				ResponseMessage rm;

				rm = (ResponseMessage)msg;

				Logger.Log(LogLevel.INFO, "<--- " + rm.sipVer + " " +
					rm.status + " " + rm.reason);
			}
			EndPoint ep;
			ep = new IPEndPoint(ip, port);
			// Failures are reported by returning false rather than by throwing.
			try
			{
				sock.SendTo(msg.Assemble(), ep);
			}
			catch (SocketException se)
			{
				Logger.Debug("Exception: " + se);
				Unlock();
				return false;
			}
			Unlock();
			return true;
		}
	}
}
