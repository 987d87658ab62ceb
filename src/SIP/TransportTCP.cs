/*
 * Wraps a TCP socket, which the constructor stores as given.
 */
using System.Net.Sockets;

namespace SIP
{
	public class TransportTCP
	{
		private Socket sock;

		public TransportTCP(Socket sock)
		{
			this.sock = sock;
		}
	}
}
