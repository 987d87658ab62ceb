/*
 * Maps host names to one IP address each and caches every answer in a hashtable shared under a
 * lock. On any lookup failure it logs the exception and returns null.
 */
using System;
using System.Collections;
using System.Net;
//For Marshal class
using System.Runtime.InteropServices;

namespace SIP
{
	public class Resolver
	{
		private Hashtable table;
		public Resolver()
		{
			table = new Hashtable();
		}

		public IPAddress Resolve(string host)
		{
			lock(table) {
				if( table[host] != null ) {
					return (IPAddress)table[host];
				}
			}
			// Check for an explicit IP address, otherwise do a DNS lookup
			try {
				lock(table) {
					table[host] = IPAddress.Parse(host);
					return (IPAddress)table[host];
				}
			} catch (FormatException){
			}
			try 
			{
				IPHostEntry dns = Dns.Resolve(host);
				IPAddress[] addr = dns.AddressList;
				string[] aliases = dns.Aliases;
				lock(table) {
					// Another thread may have cached this host while the lookup ran outside the
					// lock; its entry is kept, otherwise the first address is stored under the
					// host and each alias.
					if( table[host] != null ) {
						return (IPAddress)table[host];
					}
					table[host] = addr[0];
					for(int i=0; i<aliases.Length; i++) {
						table[aliases[i]] = addr[0];
					}
					return (IPAddress)table[host];
				}
			}
			catch(Exception e)
			{
				Logger.Debug("Exception caught!!!");
				Logger.Debug("Source : " + e.Source );
				Logger.Debug("Message : " + e.Message );
			}
			return null;
		}
	}
}
