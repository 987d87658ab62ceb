/*
 * Parses an Accept header value into type/subtype pairs and writes them back out. AcceptHeader
 * passes the raw value to AcceptType.ParseAll, which splits it at commas, trims each piece and
 * parses it with Parse. ToString joins the stored pairs with ", ". Media-type parameters after ';'
 * are dropped during parsing, so they never reach the output.
 */
using System;
using System.Collections;

namespace SIP
{
  public class AcceptType
  {
    public string type;
    public string subType;

    public AcceptType(string type, string subType)
    {
      this.type = type;
      this.subType = subType;
    }

    /// <summary>
    /// Splits one entry at its first '/'. For example, "application/sdp;level=1" gives type
    /// "application" and subtype "sdp". An entry with no slash throws HeaderException. A ';'
    /// directly after the slash is not treated as a separator, because the check is semi &gt; 0.
    /// </summary>
    private static AcceptType Parse(string str)
    {
      String type, subType;

      int slash = str.IndexOf('/');
      if (slash < 0) { throw new HeaderException("Invalid Accept type"); }
      type = str.Substring(0, slash);
      str = str.Substring(slash + 1);
      int semi = str.IndexOf(';');
      if (semi > 0)
      {
        subType = str.Substring(0, semi);
      }
      else
      {
        subType = str;
      }

      return new AcceptType(type, subType);
    }

    /// <summary>
    /// Peels off one comma-separated piece per pass and stops after the pass that finds no comma,
    /// so the last piece is parsed once pos is -1. A malformed entry throws from Parse and aborts
    /// the whole list. The pieces are then copied into an array in their original order.
    /// </summary>
    public static AcceptType[] ParseAll(string str)
    {
      int pos;
      AcceptType at;
      AcceptType[] tmp;
      ArrayList arr = new ArrayList();
      do
      {
        pos = str.IndexOf(',');
        if (pos < 0)
        {
          at = Parse(Util.trimSpaces(str));
        }
        else
        {
          at = Parse(Util.trimSpaces(str.Substring(0, pos)));
          str = str.Substring(pos + 1);
        }
        if (at == null)
        {
          break;
        }
        arr.Add(at);
      }
      while (pos >= 0);

      tmp = new AcceptType[arr.Count];
      for (pos = 0; arr.Count > 0; pos++)
      {
        tmp[pos] = (AcceptType)(arr[0]);
        arr.RemoveAt(0);
      }

      return tmp;
    }
  }

  public class AcceptHeader : Header
  {
    private AcceptType[] types;

    public AcceptHeader(string data)
    {
      type = Header.HeaderType.Accept;

      types = AcceptType.ParseAll(data);
    }

    public override string ToString()
    {
      // Parameters were discarded in parsing, so "text/plain;q=0.5, application/sdp" comes back as
      // "Accept: text/plain, application/sdp".
      string str = "Accept: "; 
      for (int i = 0; i < types.Length; i++)
      {
	if(i > 0)
  	  str += ", ";
        str += types[i].type + "/" + types[i].subType;
      }
      return str;
    }
  }
}
