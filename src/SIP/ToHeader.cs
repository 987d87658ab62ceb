/*
 * Holds a To header's address and optional tag, either parsed from text or built from given
 * values. The parsing constructor splits at the ';' found by Util.indexOfBareChar, scans the
 * parameters until "tag" appears, and rethrows AddressException as HeaderException. ToString
 * writes the display name, the URI in angle brackets and the tag when one is set.
 */
using System;

namespace SIP
{
  public class ToHeader : Header
  {
    public Address to;
    public string tag = null;

    public ToHeader(string data)
    {
      try
      {
        type = Header.HeaderType.To;

        int pos = Util.indexOfBareChar(data, ';');
        
        if (pos < 0)
        {
          // Passed untrimmed; Address.Parse trims its input itself.
          this.to = Address.Parse(data);
        }
        else
        {
          this.to = Address.Parse(Util.trimSpaces(data.Substring(0, pos)));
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
        throw new HeaderException("Invalid To header: " + e.Message);
      }
    }

    /// <summary>
    /// Used when building a To header.
    /// </summary>
    public ToHeader(Address to, string tag) 
    {
      type = Header.HeaderType.To;
      this.to = to;
      this.tag = tag;
    }

    public override string ToString()
    {
      string s = "To: ";
      if (to.displayName != null)
      {
        s += "\"" + to.displayName + "\" ";
      }

      // Written from the raw uri text, so its port and parameters appear exactly as received or
      // supplied.
      s += "<" + to.uri + ">";

      if (tag != null)
      { 
        s += ";tag=" + tag;
      }

      return s;
    }
  }
}
