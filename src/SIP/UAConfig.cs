/******************************************************************
** UAConfig.cs
**
** Configuring a user agent
**
*******************************************************************/

using System;
using System.Net;
using System.Collections;
using System.Threading;

namespace SIP {
	/// <summary>Encapsulates an RTP codec in a configuration</summary>
	/// <remarks>
	/// The UAConfigCodec object is meant to hold a local codec with additional
	/// attributes for a configuration. We associate a priority with the codec
	/// for priorizing codec support in negotiation. The configuration object
	/// keeps a sorted list of the objects for every codec it supports.
	/// 
	/// This is meant for internal use by the UAConfig class.
	/// </remarks>
	public class UAConfigCodec {
		public RTP.AVP codec;
		/// <summary>
		/// A lower priority value sorts earlier and so is preferred.
		/// </summary>
		public int priority;
		
		public UAConfigCodec(RTP.AVP codec, int priority) {
			this.codec = codec;
			this.priority = priority;
		}
	}
	
	/// <summary>An object that handles configuration of a User Agent</summary>
	/// <remarks>
	/// The UAConfig is used to configure a user agent for sending and
	/// recieving calls. It configures the local user profile, the proxy
	/// to use, as well as the supported codecs.
	/// 
	/// This class is meant for internal use by the UA class.
	/// </remarks>
	
	public class UAConfig {
		public Address address;
		public string userAgent;
		public Proxy proxy;
		public ArrayList codecs;
		public ArrayList auths;
		public Mutex mutex;
		public string natIP;
		public int rtpStartPort;
		public bool rport;
		/// <summary>
		/// A value of 0 is sent when unregistering.
		/// </summary>
		public int regTimeout; 		// in seconds
		
		public UAConfig() {
			address = null;
			codecs = new ArrayList();
			auths = new ArrayList();
			// The mutex is created unowned. It may be reacquired by the thread that holds it, and
			// only that thread may release it, so every Lock must be paired with an Unlock on the
			// same thread.
			mutex = new Mutex(false);
			proxy = null;
			natIP = null;
			rtpStartPort = 0;
			rport = false;
			regTimeout = 3600;
		}
		
		/// <summary>Locks the config object and blocks on others</summary>
		/// <remarks>Call this function before making any modifications to any
		/// object in the config, and call Unlock() when done</remarks>
		public void Lock() {
			mutex.WaitOne();
		}
		
		/// <summary>Releases the lock on the config object</summary>
		public void Unlock() {
			mutex.ReleaseMutex();
		}
		
		/// <summary>Sets the local SIP address</summary>
		/// <param name="address">SIP address in uri notation</param>
		/// <exception cref="FormatException">Thrown if address is not well-formed</exception>
		public void SetAddress(string address) {
			this.address = Address.Parse(address);
		}
		
		/// <summary>Adds a codec to the configuration</summary>
		/// <param name="codec">the codec to add</param>
		/// <param name="priority">the priority of the codec</param>
		public void AddCodec(RTP.AVP codec, int priority) {
			// GetCodec probes the codec's native library. If the DLL is missing, the codec is
			// logged and not added at all.
			try {
				RTP.AVP.GetCodec(codec.type);
			} catch (DllNotFoundException) {
				Logger.Log(LogLevel.ERROR, "Could not find dll for codec " + codec.name);
				return;
			}
			
			UAConfigCodec config = new UAConfigCodec(codec, priority);
			// The insert keeps the list in ascending priority. A new codec goes before the first
			// one with a strictly higher value, so equal priorities keep insertion order; for
			// example, with priorities 1 and 3, adding another 3 lands after the existing 3.
			for(int k = 0; k < codecs.Count; k++) {
				UAConfigCodec cc = (UAConfigCodec)codecs[k];
				if (config.priority < cc.priority) {
					codecs.Insert(k, config);
					return;
				}
			}
			//Otherwise, right on the end
			codecs.Add(config);
		}
		
		/// <summary>Removes the codec from the configuration</summary>
		public void RemoveCodec(RTP.AVP codec) {
			for (int k = 0; k < codecs.Count; k++) {
				UAConfigCodec config = (UAConfigCodec)codecs[k];
				// This is a reference comparison, so only the same AVP instance that was added is
				// removed.
				if (config.codec == codec) {
					codecs.Remove(config);
					return;
				}
			}
		}
		
		/// <summary>Debugging hook for listing the codecs; currently does nothing</summary>
		public void DumpCodecs() {
		}
		
		/// <summary>Gets an list of config codecs</summary>
		/// <returns>an iterator over the config codecs</returns>
		public IEnumerator GetCodecs() {
			return codecs.GetEnumerator();
		}
		
		/// <summary>Finds an AVP by name in the config</summary>
		/// <param name="codec">the name of the codec to find</param>
		public RTP.AVP FindAVP(string codec) {
			for (int k = 0; k < codecs.Count; k++) {
				UAConfigCodec config = (UAConfigCodec)codecs[k];
				// The name match ignores case. Among duplicates, the one earliest in priority
				// order wins.
				if (config.codec.name.ToLower().Equals(codec.ToLower())) {
					return config.codec;
				}
			}
			return null;
		}
		
		/// <summary>Finds an AVP by type in the config</summary>
		/// <param name="codec">the type of the codec to find</param>
		public RTP.AVP FindAVP(int codec) {
			for (int k = 0; k < codecs.Count; k++) {
				UAConfigCodec config = (UAConfigCodec)codecs[k];
				if (config.codec.type == (RTP.AVP.AVPType)codec) {
					return config.codec;
				}
			}
			return null;			
		}
		
		/// <summary>Returns a string of the codec types for SDP</summary>
		public string CodecTypeString() {
			// This produces payload type numbers separated by single spaces in priority order; for
			// example, types 0 and 8 give "0 8". An empty list gives "".
			string s = "";
			for (int k = 0; k < codecs.Count; k++) {
				UAConfigCodec config = (UAConfigCodec)codecs[k];
				if (k > 0)
					s += " ";
				s += (int)config.codec.type;
			}
			return s;
		}
		
		/// <summary>Returns a string of the codec types for SDP rtpmap attribute</summary>
		public string CodecRTPMapString() {
			string s = "";
			for (int k = 0; k < codecs.Count; k++) {
				UAConfigCodec config = (UAConfigCodec)codecs[k];
				// Each rtpmap line ends with CRLF, as SDP lines require.
				s += "a=rtpmap:" + RTP.AVP.GetAVP(config.codec.type).GetString() + "\r\n";
			}
			return s;
		}
		
		/// <summary>Adds an authorization to the configuration</summary>
		/// <param name="realm">the realm this applies to</param>
		/// <param name="username">the username</param>
		/// <param name="passphrase">the passphrase to use for this username</param>
		public void AddAuthorization(string realm, string username, string passphrase) {
			Authorization auth = new Authorization(realm, username, passphrase);
			auths.Add(auth);
		}
		
		public Authorization FindAuthorization(string realm) {
			// The realm must match exactly, case included. If a realm was added twice, the first
			// added entry is returned. null means no credentials for that realm.
			for (int k = 0; k < this.auths.Count; k++) {
				if (((Authorization)auths[k]).realm == realm)
					return (Authorization)auths[k];
			}
			return null;
		}
	}
}
