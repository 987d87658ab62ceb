/*
 * Base for transports that carry SIP messages, holding interface, port, protocol name and worker
 * thread. Start, Stop and Send return false unless a subclass overrides them; LocalPort must be
 * supplied.
 */
using System.Net;
using System.Net.Sockets;

namespace SIP
{
	public abstract class Transport
	{
		protected string iface;
		protected int port;
		protected string protocol;
		protected System.Threading.Thread thread;

		// The UA that we'll forward to
		protected UA ua;

		public Transport() {
			iface = null;
			protocol = null;
			port = 0;
		}

		public string GetProtocol() {
			return protocol;
		}

		public string Protocol
		{
			get
			{
				return protocol;
			}
		}

		public abstract int LocalPort { get; }

		public virtual bool Start() {
			return false;
		}

		public virtual bool Stop() {
			return false;
		}
		
		public virtual bool Send(IPAddress ip, int port, Message msg) {
			return false;
		}
	}
}
