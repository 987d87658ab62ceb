/*
 * Parses a From header into an address and its tag parameter. The address ends at the ';' found by
 * Util.indexOfBareChar. The parameters after it are scanned until "tag" appears, and any
 * AddressException is rethrown as HeaderException. ToString writes the display name, the URI in
 * angle brackets and the tag.
 */
using System;

namespace SIP
{
  public class FromHeader : Header
  {
    public Address from;
    public string tag = null;

    public FromHeader(string data) 
    {
      try
      {
        type = Header.HeaderType.From;

        int pos = Util.indexOfBareChar(data, ';');

        if (pos < 0)
        {
          this.from = Address.Parse(data);
        }
        else
        {
          this.from = Address.Parse(Util.trimSpaces(data.Substring(0, pos)));
          Tokenizer tokenizer = new Tokenizer(data.Substring(pos + 1));
          Param p;

          // Stops at the first tag parameter; the parameters after it are not parsed.
          do
          {
            p = Param.Parse(tokenizer.next(';', true));
            if (p.name.CompareTo("tag") == 0)
            {
              tag = p.val;
              break;
            }
          }
          while (tokenizer.HasMore());
        }
      }
      catch (AddressException e)
      {
        throw new HeaderException("Invalid From header: " + e.Message);
      }
    }

    public override string ToString()
    {
      string s = "From: ";
      if (from.displayName != null)
      {
        s += "\"" + from.displayName + "\" ";
      }

      // Written from the raw uri text, so its port and parameters appear exactly as received.
      s += "<" + from.uri + ">";

      if (tag != null)
      {
        s += ";tag=" + tag;
      }

      return s;
    }
  }
}
