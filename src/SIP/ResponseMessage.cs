/*
 * Holds a SIP response as a start line of version, status code and reason, plus the headers and
 * body inherited from Message, and turns it into bytes or parses the start line.
 */
using System;

namespace SIP
{
	/// <summary>
	/// Represents a SIP ResponseMessage. Converts ResponseMessage from/into bytes.
	/// </summary>
	public class ResponseMessage : Message
	{
		/// <summary>
		/// The SIP version
		/// </summary>
		public string sipVer = null; // e.g. SIP/2.0

		/// <summary>
		/// The SIP status code, should be a 3 digit string code, e.g. 200
		/// </summary>
		public string status = null;
		
		/// <summary>
		/// The SIP reason phrase associated with the status code, e.g. OK
		/// </summary>
		public string reason = null;
		
		public ResponseMessage()
		{
			type = Message.MessageType.Response;
		}

		public ResponseMessage(string sipVer, string status, string reason)
		{
			type = Message.MessageType.Response;
			this.sipVer = sipVer;
			this.status = status;
			this.reason = reason;
		}
		
		/// <summary>
		/// Splits at the first two spaces, so the reason keeps inner spaces: "SIP/2.0 183 Session
		/// Progress" gives "SIP/2.0", "183" and "Session Progress". With no space the status is
		/// null; with one space the reason is null; both throw.
		/// </summary>
		public static ResponseMessage ParseStartline(string startLine)
		{
			ResponseMessage msg = new ResponseMessage();
			Tokenizer tok = new Tokenizer(startLine);
			if( (msg.sipVer=tok.next(' ')) == null ) {
				throw new Exception("Invalid response start line 1");
			}
			if( (msg.status=tok.next(' ')) == null ) {
				throw new Exception("Invalid response start line 2");
			}
			if( (msg.reason=tok.rest()) == null ) {
				throw new Exception("Invalid response start line 3");
			}
			return msg;
		}

		public override void Dump()
		{
			Console.WriteLine(sipVer + " " + status + " " + reason);
			base.Dump();
		}
		
		/// <summary>
		/// Writes its own Content-Length from the body after the other headers; a null body is
		/// replaced by an empty array, so the field is non-null afterwards.
		/// </summary>
		public override byte[] Assemble()
		{
			System.Text.Encoding enc = System.Text.Encoding.ASCII;
			int bodyLen;
			if( body == null ) {
				body = new byte[0];
				bodyLen = 0;
			} else {
				bodyLen = body.Length;
			}
			string msg = sipVer + " " + status + " " + reason + "\r\n" +
				AssembleHeaders() +
				"Content-Length: " + (bodyLen) + "\r\n" +
				"\r\n";
			// ASCII gives one byte per character, so msg.Length is both the header byte count and
			// the offset where the body starts.
			byte[] res = new byte[msg.Length + body.Length];
			enc.GetBytes(msg).CopyTo(res, 0);
			body.CopyTo(res, msg.Length);
			return res;
		}

		/// <summary>
		/// Compares only the three start-line fields; headers and body are ignored.
		/// </summary>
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
		/// <summary>
		/// Sums the hashes of the same three fields Equals compares, so equal responses hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return status.GetHashCode() + reason.GetHashCode() + sipVer.GetHashCode();
		}
	}
}
