/*
 * Parses SDP text into an ordered list of typed items and searches it. SDP.Parse cuts the text at
 * CRLF and passes each line to SDPItem.Parse, which picks a subclass by the letter before '=';
 * each subclass constructor splits its value into fields with a Tokenizer. FindItem and
 * FindMediaRTPMapAttr then walk the stored list in order, the latter only over the attributes that
 * follow one media line.
 */
using System;
using System.Collections;

namespace SIP
{
	public class SDPItem
	{
		/// <summary>
		/// Line kind letter, set by each subclass constructor; SDPItemUnknown leaves it at the
		/// default '\0', so no letter search finds such items.
		/// </summary>
		public char type;

		/// <summary>
		/// The key must be exactly one character followed by '='. A line with no '=' leaves the
		/// tokenizer empty and throws, as do "ab=x" and an empty line. An unknown letter keeps the
		/// whole line, not just the value.
		/// </summary>
		public static SDPItem Parse(string data)
		{
			Tokenizer tok = new Tokenizer(data);

			string first = tok.next('=');
			if( first == null || first.Length != 1 || ! tok.HasMore() ) {
				throw new Exception("Invalid SDP item");
			}
			switch(first[0]) {
				case 'v':
					return new SDPItemVersion( tok.rest() );
				case 'o':
					return new SDPItemOrigin( tok.rest() );					
				case 's':
					return new SDPItemSessionName( tok.rest() );					
				case 'i':
					return new SDPItemInformation( tok.rest() );					
				case 'u':
					return new SDPItemURI( tok.rest() );					
				case 'e':
					return new SDPItemEmail( tok.rest() );					
				case 'p':
					return new SDPItemPhone( tok.rest() );					
				case 'c':
					return new SDPItemConnectionData( tok.rest() );					
				case 'b':
					return new SDPItemBandwidth( tok.rest() );					
				case 't':
					return new SDPItemTime( tok.rest() );					
				case 'r':
					return new SDPItemRepeat( tok.rest() );					
				case 'z':
					return new SDPItemTimezone( tok.rest() );					
				case 'k':
					return new SDPItemEncryptionKey( tok.rest() );					
				case 'm':
					return new SDPItemMedia( tok.rest() );					
				case 'a':
					return new SDPItemAttribute( tok.rest() );					
				default:
					return new SDPItemUnknown( data );
			}
		}
	}

	public class SDPItemVersion : SDPItem
	{	
		public int version;// of SDP

		public SDPItemVersion(string data)
		{
			type = 'v';
			// Int32.Parse throws on a non-numeric value, so "v=x" aborts the whole SDP parse.
			version = Int32.Parse(data);
		}
	}
	
	public class SDPItemOrigin : SDPItem
	{
		public string username;
		public string sessionId;
		public string version;
		public string netType;
		public string addrType;
		public string addr;

		/// <summary>
		/// With fewer than six space-separated fields the tokenizer is used up before rest(), so
		/// addr is null and this throws. The first five fields are trimmed; the address is taken as
		/// it stands.
		/// </summary>
		public SDPItemOrigin(string data)
		{
			type = 'o';
			Tokenizer tok = new Tokenizer(data);
			username = tok.next(' ', true);
			sessionId = tok.next(' ', true);
			version = tok.next(' ', true);
			netType = tok.next(' ', true);
			addrType = tok.next(' ', true);
			addr = tok.rest();
			if( username==null || sessionId==null || version==null ||
				netType==null || addrType==null || addr==null) {
				throw new Exception("Invalid SDP origin item");
			}
		}
	}
	
	public class SDPItemSessionName : SDPItem 
	{
		public string name;
		public SDPItemSessionName(string data)
		{
			type = 's';
			name = data;
		}
	}
	
	public class SDPItemInformation : SDPItem
	{
		public string info;
		public SDPItemInformation(string data)
		{
			type = 'i';
			info = data;
		}
	}
	
	public class SDPItemURI : SDPItem
	{
		public string uri;
		public SDPItemURI(string data)
		{
			type = 'u';
			uri = data;
		}
	}
	
	public class SDPItemEmail : SDPItem
	{
		public string email;
		public SDPItemEmail(string data)
		{
			type = 'e';
			email = data;
		}
	}
	
	public class SDPItemPhone : SDPItem
	{
		public string phone;
		public SDPItemPhone(string data)
		{
			type = 'p';
			phone = data;
		}
	}
	
	public class SDPItemConnectionData : SDPItem
	{
		public string netType; // typically "IN"
		public string addrType; // typically "IP4"
		public string addr;
		/// <summary>
		/// Three space-separated fields, the last taking the rest; nothing is trimmed, so a doubled
		/// space yields an empty field and shifts the address text.
		/// </summary>
		public SDPItemConnectionData(string data)
		{
			type = 'c';
			Tokenizer tok = new Tokenizer(data);
			netType = tok.next(' ');
			addrType = tok.next(' ');
			addr = tok.rest();
			if( netType==null || addrType==null || addr==null) {
				throw new Exception("Invalid SDP connection data item");
			}
		}
	}
	
	public class SDPItemBandwidth : SDPItem
	{
		public string modifier;
		public string bandwidth;
		/// <summary>
		/// Only the part after the first space is checked: "AS" with no space leaves modifier "AS"
		/// and bandwidth null, which throws.
		/// </summary>
		public SDPItemBandwidth(string data)
		{
			type = 'b';
			Tokenizer tok = new Tokenizer(data);
			modifier = tok.next(' ');
			bandwidth = tok.rest();
			if( bandwidth == null ) {
				throw new Exception("Invalid SDP bandwidth item");
			}
		}
	}
	
	public class SDPItemTime : SDPItem
	{
		public string start;
		public string stop;
		/// <summary>
		/// "0 0" gives start "0" and stop "0"; a single value leaves stop null and throws.
		/// </summary>
		public SDPItemTime(string data)
		{
			type = 't';
			Tokenizer tok = new Tokenizer(data);
			start = tok.next(' ');
			stop = tok.rest();
			if( stop == null) {
				throw new Exception("Invalid SDP time item");
			}
		}
	}
	
	public class SDPItemRepeat : SDPItem
	{
		public string interval;
		public string duration;
		public string offsets;
		/// <summary>
		/// No check here: missing fields stay null, and offsets keeps every remaining value as one
		/// string, so "7d 1h 0 25h" gives offsets "0 25h".
		/// </summary>
		public SDPItemRepeat(string data)
		{
			type = 'r';
			Tokenizer tok = new Tokenizer(data);
			interval = tok.next(' ');
			duration = tok.next(' ');
			offsets = tok.rest();
		}
	}
	
	public class SDPItemTimezone : SDPItem
	{
		public string value;
		public SDPItemTimezone(string data)
		{
			type = 'z';
			value = data;
		}
	}
	
	public class SDPItemEncryptionKey : SDPItem
	{
		public string method;
		public string key;
		public SDPItemEncryptionKey(string data)
		{
			// Splits at the first colon: "clear:abc" gives method "clear" and key "abc". With no
			// colon next consumes everything, HasMore is false and key is null; "clear:" gives an
			// empty key.
			type = 'k';
			Tokenizer tok = new Tokenizer(data);
			method = tok.next(':');
			if( tok.HasMore() ) {
				key = tok.rest();
			} else {
				key = null;
			}
		}
	}
	
	public class SDPItemMedia : SDPItem
	{
		public string media;
		public string port;
		public string transport;
		public string fmts;
		/// <summary>
		/// "audio 49170 RTP/AVP 0 8" gives media, port, transport and fmts "0 8"; the format list
		/// stays one string. Fewer than four fields leaves fmts null and throws.
		/// </summary>
		public SDPItemMedia(string data)
		{
			type = 'm';
			Tokenizer tok = new Tokenizer(data);
			media = tok.next(' ', true);
			port = tok.next(' ', true);
			transport = tok.next(' ', true);
			fmts = tok.rest();
			if( media==null || port==null ||
				transport==null || fmts==null ) {
				throw new Exception("Invalid SDP media item");
			}
		}
	}

	public class SDPItemAttribute : SDPItem
	{
		public class SubAttr
		{
			public string type;
		}

		public class AttrRtpmap : SubAttr
		{
			public string payload; // string with int value
			public string encoding;
			public string rate;
			public string encParam;
			/// <summary>
			/// "0 PCMU/8000" gives payload "0", encoding "PCMU", rate "8000" and encParam null; a
			/// third part after a second '/', as in "97 L16/8000/2", lands in encParam.
			/// </summary>
			public AttrRtpmap(Tokenizer tok)
			{
				type = "rtpmap";
				payload = tok.next(' ', true);
				encoding = tok.next('/', true);
				rate = tok.next('/', true);
				encParam = tok.rest();
			}
		}

		public class AttrUnknown : SubAttr
		{
			public string val;
			public AttrUnknown(Tokenizer tok)
			{
				type = "unknown";
				val = tok.rest();
			}
		}

		public SubAttr subAttr;

		/// <summary>
		/// The name before the first colon picks the sub-attribute; only "rtpmap" is decoded. A
		/// flag attribute such as "recvonly" has no colon, so the tokenizer is used up and
		/// AttrUnknown.val is null.
		/// </summary>
		public SDPItemAttribute(string data)
		{
			type = 'a';
			Tokenizer tok = new Tokenizer(data);
			string attr = tok.next(':', true);
			switch(attr) {
				case "rtpmap":
					subAttr = new AttrRtpmap(tok);
					break;
				default:
					subAttr = new AttrUnknown(tok);
					break;
			}
		}
	}

	public class SDPItemUnknown : SDPItem
	{
		private string data;
		public SDPItemUnknown(string data)
		{
			this.data = data;
		}
	}

	public class SDP
	{
		/// <summary>
		/// Parsed SDPItems in line order; null until Parse fills it, as the constructor creates no
		/// list.
		/// </summary>
		public ArrayList items; // SDPItems
   
		public SDP() 
		{
		}
    
		/// <summary>
		/// Empty input throws, since the loop parses at least one line. A trailing CRLF ends the
		/// loop cleanly, but a doubled CRLF yields an empty line that throws. Lines split by a bare
		/// LF stay in one item, and any item error aborts the whole parse.
		/// </summary>
		public static SDP Parse(string data) 
		{
			SDP result = new SDP();
			result.items = new ArrayList();
			int index;
			do {
				index = data.IndexOf("\r\n");
				SDPItem item;
				if( index >= 0 ) {
					item = SDPItem.Parse(data.Substring(0, index));
					data = data.Substring(index + 2);
				} else {
					item = SDPItem.Parse(data);
					data = "";
				}
				result.items.Add(item);
			} while(data.Length > 0);
			
			return result;
		}
		
		// Occurances count from 1
		public SDPItem FindItem(char type, int occur)
		{
			// Counts matches in list order: with items v, o, m, a, m, type 'm' and occur 2 return
			// the last item. An occur of 0 or less never matches and gives null.
			int count = 0;
			for(int i=0; i<items.Count; i++) {
				SDPItem it = (SDPItem) items[i];
				if( it.type == type ) {
					if(++count == occur ) {
						return it;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Scans the items after the given media line, stopping at the next 'm', for an rtpmap
		/// whose payload string equals type, so "8" does not match "08". If item is not in the
		/// list, IndexOf gives -1 and the scan starts at the beginning.
		/// </summary>
		public SDPItemAttribute.AttrRtpmap FindMediaRTPMapAttr(SDPItem item, string type)
		{
			for(int i=items.IndexOf(item)+1; i<items.Count; i++) {
				SDPItem cand = (SDPItem) items[i];
				if( cand.type == 'a' ) {
					SDPItemAttribute attrItem = (SDPItemAttribute) cand;
					if( attrItem.subAttr.type.Equals("rtpmap") ) {
						SDPItemAttribute.AttrRtpmap rtpmap = (SDPItemAttribute.AttrRtpmap)
							attrItem.subAttr;
						if( rtpmap.payload != null && rtpmap.payload.Equals(type) ) {
							return rtpmap;
						}
					}
				} else if( cand.type == 'm' ) {
					// found the media descr again - return
					break;
				}
			}
			return null;
		}
	}
}
