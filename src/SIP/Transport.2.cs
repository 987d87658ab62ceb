using System;
using System.Net;
using System.Collections;
using System.Threading;
using System.Net.Sockets;

namespace SIP
{
	public class Message
	{
		public enum Type {REQ, RESP};
		public Type type;
		public ArrayList headers;
		public string body;

		public Message()
		{
			headers = new ArrayList();
		}

		public void SetHeaders(Header[] a)
		{
			headers.Clear();
			for (int i=0; i != a.Length; ++i)
			{
				headers.Add(a[i]);
			}
		}

		public byte[] Assemble()
		{
			string output = "";

			// Assemble first line
			if (type == Message.Type.REQ)
			{
				RequestMessage rm;
				
				rm = (RequestMessage)this;
				output += rm.method + " " + rm.reqURI + " " + rm.sipVer + "\r\n";
			}
			else
			{
				ResponseMessage rm;

				rm = (ResponseMessage)this;
				output += rm.sipVer + " " + rm.status + " " + rm.reason + "\r\n";
			}

			// Assemble headers
			foreach (Header h in headers)
			{
				output += h.Assemble() + "\r\n";
			}

			if (body != null)
			{
				output += "\r\n";
				output += body;
			}

			return System.Text.Encoding.ASCII.GetBytes(output);
		}

		public static Message Parse(byte[] data)
		{
			string str = System.Text.Encoding.ASCII.GetString(data);

			return Parse(str);
		}

		public static Message Parse(string data)
		{
			string[] lines;
			string[] l1;

			lines = data.Split(new string[] {"\r\n"}, StringSplitOptions.None);

			// Parse the first line of the message
			l1 = lines[0].Split(new char[] {' '}, 3);
			if (l1.Length != 3)
			{
				// bad
				Logger.Log(LogLevel.WARN, "Bad message first line: " + lines[0]);
				return null;
			}
			if (l1[0].StartsWith("SIP/2.0"))
			{
				return Message.ParseResponse(lines, l1);
			}
			else
			{
				return Message.ParseRequest(lines, l1);
			}
		}

		public static Message ParseResponse(string [] data, string [] l1)
		{
			Header h;
			ResponseMessage rmsg;

			rmsg = new ResponseMessage();

			rmsg.type = Message.Type.RESP;
			rmsg.sipVer = l1[0];
			rmsg.status = l1[1];
			rmsg.reason = l1[2];
			rmsg.headers = new ArrayList();
			rmsg.body = "";
			for (int i=1; i < data.Length; ++i)
			{
				if (data[i] == "")
				{
					if (i + 1 < data.Length)
					{
						rmsg.body = data[i + 1];
					}
					break;
				}
				else
				{
					h = Header.Parse(data[i]);
					rmsg.headers.Add(h);
				}
			}

			return rmsg;
		}

		public static Message ParseRequest(string[] data, string[] l1)
		{
			Header h;
			RequestMessage rmsg;

			rmsg = new RequestMessage();

			rmsg.method = l1[0];
			rmsg.reqURI = l1[1];
			rmsg.sipVer = l1[2];

			rmsg.type = Message.Type.REQ;
			rmsg.headers = new ArrayList();
			rmsg.body = "";

			for (int i=1; i < data.Length; ++i)
			{
				if (data[i] == "")
				{
					if (i + 1 < data.Length)
					{
						rmsg.body = data[i + 1];
						break;
					}
				}
				else
				{
					h = Header.Parse(data[i]);
					if (h != null)
					{
						rmsg.headers.Add(h);
					}
				}
			}
			return rmsg;
		}

		public Header FindHeader(Header.HeaderType ht, int occ)
		{
			foreach (Header h in headers)
			{
				if (h.type == ht)
				{
					if (occ == 1)
					{
						return h;
					}
					else
					{
						occ--;
					}
				}
			}
			return null;
		}
	}
	
	public enum HeaderEncoding {SEMI, COMMA}
	public class RequestMessage : Message
	{
		public string method;
		public string reqURI;
		public string sipVer;

		public override bool Equals(object obj)
		{
			if (obj.GetType() == typeof(ResponseMessage))
			{
				return false;
			}
			
			RequestMessage rm;
			rm = (RequestMessage)obj;
			if (this.method == rm.method &&
				this.reqURI == rm.reqURI &&
				this.sipVer == rm.sipVer)
			{
				return true;
			}

			return false;
		}
		public override int GetHashCode()
		{
			return method.GetHashCode() + reqURI.GetHashCode() + sipVer.GetHashCode();
		}
	}

	public class ResponseMessage : Message
	{
		public string sipVer;
		public string status;
		public string reason;

		public override bool Equals(object obj)
		{
			if (obj.GetType() == typeof(RequestMessage))
			{
				return false;
			}
			ResponseMessage rm;
			rm = (ResponseMessage)obj;
			if (this.status == rm.status && this.reason == rm.reason &&
				this.sipVer == rm.sipVer)
			{
				return true;
			}
			
			return false;
		}
		public override int GetHashCode()
		{
			return status.GetHashCode() + reason.GetHashCode() + sipVer.GetHashCode();
		}
	}

	public abstract class Transport
	{
		protected string iface;
		protected int port;
		protected string protocol;
		protected System.Threading.Thread thread;

		// The UA that we'll forward to
		protected UA ua;

		public string Protocol
		{
			get
			{
				return protocol;
			}
		}
		public abstract int LocalPort
		{
			get;
		}

		public abstract bool Send(System.Net.IPAddress ip, int port, Message msg);

		public abstract bool Start();
		public abstract bool Stop();
	}
}
