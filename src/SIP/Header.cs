/*
 * Base class for parsed SIP headers, and the dispatcher that builds them. Parse removes CRLF
 * pairs, splits at the first ':', lowercases and trims the name, and looks it up in a table of
 * full and compact names. The trimmed value then goes to the matching subclass, and unknown names
 * become UnsupportedHeader. Every result gets the unfolded header line in orig. The lookup table
 * is built on the first call and cached in a static field.
 */
using System;
using System.Collections;

namespace SIP
{
  public class Header
  {
    public enum HeaderType {
        Unknown,
        Accept,
        AcceptEncoding,
        AcceptLanguage,
        AlertInfo,
        Allow,
        AuthenticationInfo,
        Authorization,
        CallId, CallInfo,
        Contact,
        ContentDisposition,
        ContentEncoding,
        ContentLanguage, ContentLength, ContentType,
        CSeq,
        Date, ErrorInfo, Expires,
        From,
        InReplyTo,
        MaxForwards, MinExpires, MimeVersion,
        Organization,
        Priority,  ProxyAuthenticate, ProxyAuthorization, ProxyRequire,
        RecordRoute, ReplyTo, Require, RetryAfter, Route,
        Server, Subject, Supported,
        Timestamp, To, 
        Unsupported, UserAgent,
        Via, Warning, WWWAuthenticate, 
    }; 

    public HeaderType type;
    /// <summary>
    /// The header line with CRLFs removed, as assigned by Parse.
    /// </summary>
    public string orig;

    private static Hashtable headerTypeMap;

    public static Header Parse(string header)
    {
      // Translation table to map from lower case canonical
      // header name to HeaderType.
      if (headerTypeMap == null)
      {
        Hashtable table = new Hashtable(58, 0.5f);
        // Each value is a case number in the switch below, so supporting a new name needs both a
        // table entry and a matching case.
        table.Add("accept", 0);
        table.Add("call-id", 1);
        table.Add("i", 2); // short form of call-id
        table.Add("content-length", 3);
        table.Add("l", 4); // short form of content-length
        table.Add("contact", 5);
        table.Add("m", 6); // short form of contact
        table.Add("content-type", 7);
        table.Add("c", 8); // short form of content-type
        table.Add("cseq", 9);
        table.Add("from", 10);
        table.Add("f", 11); // short form of from
        table.Add("subject", 12);
        table.Add("s", 13); // short form of subject
        table.Add("to", 14);
        table.Add("t", 15); // short form of to
        table.Add("max-forwards", 16);
        table.Add("user-agent", 17);
        table.Add("via", 18);
        table.Add("v", 19); // short form of via
        table.Add("allow", 20);
        table.Add("proxy-authenticate", 21);
        table.Add("proxy-authorization", 22);
        table.Add("www-authenticate", 23);
        table.Add("authorization", 24);
        table.Add("warning", 25);
        table.Add("route", 26);
        table.Add("record-route", 27);

        headerTypeMap = table;
      }

      // Joins folded lines: "Via: a\r\n b" becomes "Via: a b", keeping the continuation's leading
      // space.
      header = header.Replace("\r\n", "");

      // Splits at the first colon because values such as "<sip:a@h:5060>" contain more colons.
      int pos = header.IndexOf(':');
      if (pos == -1)
      {
        throw new HeaderException("Invalid header value: " + header);
      }

      // Lowercasing lets "Call-ID" match "call-id" and "I" match "i". Only spaces are trimmed from
      // the name.
      String headerKey = header.Substring(0, pos).ToLower().Trim(' ');
      String value = Util.trimSpaces(header.Substring(pos + 1));

      Header result;
      object index = headerTypeMap[headerKey];

      // A name missing from the table gives -1 and falls to the default case.
      switch (index == null ? -1 : (int)index)
      {
        case 0: 
          result = new AcceptHeader(value);
          break;
        case 1:  
          result = new CallIdHeader(value);
          break;
        case 2:
          result = new CallIdHeader(value); // short form of call-id
          break;
        case 3:    
          result = new ContentLengthHeader(value);
          break;
        case 4:    
          result = new ContentLengthHeader(value); // short form of content-length
          break;
        case 5:    
          result = new ContactHeader(value);
          break;
        case 6:    
          result = new ContactHeader(value);  
          break;
        case 7:   
          result = new ContentTypeHeader(value);
          break;
        case 8:    
          result = new ContentTypeHeader(value); // short form of content-type
          break;
        case 9: 
          result = new CSeqHeader(value);
          break;
        case 10:  
          result = new FromHeader(value);
          break;
        case 11:  
          result = new FromHeader(value);
          break;
        case 12:   
          result = new SubjectHeader(value);
          break;
        case 13:    
          result = new SubjectHeader(value);
          break;
        case 14: 
          result = new ToHeader(value);
          break;
        case 15:  
          result = new ToHeader(value);
          break;
        case 16:   
          result = new MaxForwardsHeader(value);
          break;
        case 17:   
          result = new UserAgentHeader(value);
          break;
        case 18:    
          result = new ViaHeader(value);
          break;
        case 19:   
          result = new ViaHeader(value);
          break;
        case 20:    
          result = new AllowHeader(value);
          break;
        case 21:
          result = ProxyAuthenticateHeader.ParseHeader(value);
          break;
        case 22:
          result = ProxyAuthorizationHeader.ParseHeader(value);
          break;
        case 23:
          result = WWWAuthenticateHeader.ParseHeader(value);
          break;
        case 24:
          result = AuthorizationHeader.ParseHeader(value);
          break;
        case 25:
          result = new WarningHeader(value);
          break;
        case 26:
          result = new RouteHeader(value);
          break;
        case 27:
          result = new RecordRouteHeader(value);
          break;
        default:   
          // Unsupported headers receive the name rather than the value.
          result = new UnsupportedHeader(headerKey);
          break;
      }

      // Assigned after construction, so no subclass constructor can read orig.
      result.orig = header;
      return result;
    }
  }
}
