/*
 * Holds the host name and port number given to the constructor.
 */
namespace SIP
{
	public class Proxy
	{
		public string host;
		public int port;

		public Proxy(string host, int port)
		{
			this.host = host;
			this.port = port;
		}
	}
}
