/*
 * Parses SIP name-addr strings such as "\"Alice\" <sip:alice@host:5070;transport=tcp>" into a
 * display name, scheme, user part, port and transport, and formats them back. Parse finds quoted
 * names and angle-bracketed URIs with a three-mode scanner, then ParseURI splits the URI. Parse2
 * is a simpler variant that accepts only a leading quoted name with a bracketed URI, or a bare
 * URI. Port defaults to 5060 and transport to "udp", and ToString leaves out either one when it
 * holds its default.
 */
using System;

namespace SIP
{
  public class Address
  {
    public string original;
    public string displayName;
    public string uri;
    public string type;
    public string user;
    public int port;
    public string transport;

	  /// <summary>
	  /// Walks the ';'-separated parameters and returns the value of the first "transport=..."
	  /// entry. The key match is case-sensitive. Entries without '=' or with an empty value are
	  /// skipped. Falls back to "udp" when nothing matches.
	  /// </summary>
	  private string FindTransport(string s)
	  {
      string tmp;
      int pos;
      Tokenizer tokenizer = new Tokenizer(s);

      while (tokenizer.HasMore())
      {
        tmp = tokenizer.next(';');
        pos = tmp.IndexOf('=');
        if (pos >= 0 && pos + 1 < tmp.Length)
        {
          string key = tmp.Substring(0, pos);

          if (key.Equals("transport"))
          {
            return tmp.Substring(pos + 1);
          }
        }
      }

      return "udp";
	  }

    /// <summary>
    /// Splits a URI into scheme, parameters, port and user, trimming s from the front and back as
    /// it goes. For "sip:alice@host:5070;transport=tcp" the result is type "sip", transport "tcp"
    /// and port 5070. The user is "alice@host", so the host stays inside the user field.
    /// </summary>
    private void ParseURI(string s)
    {
      int pos;

      pos = s.IndexOf(':');
      if (pos < 0)
      {
	      type = "sip";
      }
      else
      {
	      // The scheme is read from this.uri rather than s, so uri must already hold the same
	      // string; both callers set it before calling.
	      type = this.uri.Substring(0, pos);
	      if (pos + 1 < s.Length) s = s.Substring(pos + 1);
	      else s = "";
      }

      pos = s.IndexOf(';');
      // Parameters are cut off before the port is looked for, so a ':' inside a parameter cannot
      // be taken as the port separator.
      if (pos >= 0 && pos + 1 < s.Length)
      {
        transport = FindTransport(s.Substring(pos + 1));
        s = s.Substring(0, pos);
      }
      else
      {
        this.transport = "udp";
      }

      pos = s.IndexOf(':');
      if (pos >= 0 && pos + 1 < s.Length)
      {
	      try
	      {
	        // Non-numeric text becomes AddressException. An out-of-range number raises
	        // OverflowException, which is not caught here.
	        this.port = int.Parse(s.Substring(pos + 1));
	      }
	      catch (FormatException)
	      {
	        throw new AddressException("Invalid URI port specification");
	      }
	      s = s.Substring(0, pos);
      }
      else
      {
	      this.port = 5060;
      }

      this.user = s;
    }

    /// <summary>
    /// Scans the trimmed input with modes 0 (outside), 1 (inside quotes) and 2 (inside angle
    /// brackets), recording where the display name ends and where the URI starts and ends. For
    /// "\"Bob\" &lt;sip:bob@h&gt;", the quotes at 0 and 4 give display name "Bob", and '&lt;' at 6
    /// starts the URI at 7. Unclosed quotes or brackets, an empty input, or a missing URI throw
    /// AddressException.
    /// </summary>
    public static Address Parse(string data)
    {
      if (data == null || data.Trim().Equals(""))
      {
        throw new AddressException("Empty address");
      }

      int mode = 0;
      String s = data.Trim();
      int first = 0;

      int displayEnd = -1;
      int uriStart = -1, uriEnd = -1;
      int i;

      first = 0;
      for (i = 0; i < s.Length; i++)
      {
        switch (mode)
        {
          case 0:
	        if (s[i] == '"')
	        {
	          // A quote after the URI has been opened is rejected.
	          if (uriStart >= 0)
	          {
	            throw new AddressException("Invalid quotation");
	          }
		        first = i + 1;
		        mode = 1;
	        }
	        else if (s[i] == '<')
	        {
	          // For an unquoted name such as "Bob <sip:b@h>", the name runs up to the character
	          // before '<'. That makes the display name "Bob " with its trailing space.
	          if (displayEnd < 0)
	          {
		          displayEnd = i - 1;
	          }
		        uriStart = i + 1;
		        mode = 2;
	        }
          break;

          case 1:
            if (s[i] == '"')
            {
		          displayEnd = i - 1;
              mode = 0;
            }
          break;

          case 2:
            if (s[i] == '>')
            {
              mode = 0;
              uriEnd = i - 1;
            }
          break;
        }
      }

      // If there is no >< and "" then the value is untokenized
      if (displayEnd < 0 && uriStart < 0)
      {
        // With neither quotes nor brackets, the whole string is marked here and then moved into
        // the URI range below.
        displayEnd = i - 1;
      }

      if (mode == 1)
      {
        throw new AddressException("Invalid quotation");
      }
      else if (mode == 2)
      {
        throw new AddressException("Invalid enclosure of URI");
      }

      // Make the result
      if (uriStart < 0)
      {
        uriStart = first;
        uriEnd = displayEnd;
        first = displayEnd = -1;
      }

      Address a = new Address();
      a.original = s;
      // The strict comparisons drop one-character ranges: a display name of "\"A\"" comes out
      // null, and a one-character URI is reported as missing.
      if (displayEnd > first)
      {
            a.displayName = s.Substring(first, displayEnd - first + 1);
      }
      else
      {
        a.displayName = null;
      }
      if (uriEnd > uriStart)
      {
          a.uri = s.Substring(uriStart, uriEnd - uriStart + 1);
	  a.ParseURI(a.uri);
	  if (a.user == null) throw new AddressException("Missing user part in URI");
      }
      else
      {
        throw new AddressException("Missing URI");
      }

      return a;
    }

    /// <summary>
    /// Empty input yields an empty URI with defaults: scheme "sip", port 5060, transport "udp" and
    /// an empty user. A leading quote requires a closing quote and then a &lt;...&gt; URI, or it
    /// throws HeaderException. Any other input, parameters included, is taken as the URI as-is.
    /// </summary>
    public static Address Parse2(string data)
    {
      Address addr = new Address();
      int start, first;

      if (data.Length == 0)
      {
        addr.uri = "";
        addr.displayName = "";
        addr.ParseURI(addr.uri);
        return addr;
      }

      if (data[0] == '"')
      {
        first = 1;
        for (start = 1; start < data.Length; start++)
        {
          if (data[start] == '"')
          {
            break;
          }
        }
        if (start == data.Length)
        {
          throw new HeaderException("Unterminated quote in Contact");
        }
        addr.displayName = data.Substring(first, start - first);

        for (; start < data.Length && data[start] != '<'; start++)
        {
        }
        if (start >= data.Length || data[start] != '<')
        {
          throw new HeaderException("SIP address without URI");
        }
        first = start + 1;

        for (; start < data.Length && data[start] != '>'; start++)
        {
        }
        if (start >= data.Length || data[start] != '>')
        {
          throw new HeaderException("Unterminated brackets in SIP address");
        }
        addr.uri = data.Substring(first, start - first);
      }
      else
      {
        for (start = 0; start < data.Length && data[start] != ';'; start++)
        {
        }
        addr.displayName = null;
        addr.uri = (data);
      }
      addr.ParseURI(addr.uri);

      return addr;
    }

    /// <summary>
    /// Rebuilds the address from the parsed parts rather than from uri, so parameters other than
    /// transport are not reproduced.
    /// </summary>
    public override string ToString()
    {
      String s = "";

      if (displayName != null)
      {
        s += "\"" + displayName + "\" ";
      }

      s += "<" + type + ":" + user;
      if (port != 5060)
      {
        s += ":" + port;
      }
      if (!transport.Equals("udp"))
      {
        s += ";transport=" + transport;
      }
      s += ">";

      return s;
    }
  }
}
