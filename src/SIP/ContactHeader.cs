/*
 * Parses a Contact header value that can list several addresses separated by commas. The
 * constructor walks the value with a quote/bracket scanner so that commas inside quotes or angle
 * brackets do not split entries. For each entry it collects the ';' parameters and parses the
 * address with Address.Parse. Entries whose address fails are logged and skipped, while unclosed
 * quotes or brackets throw HeaderException. ToString returns the original text kept by
 * Header.Parse.
 */
using System;
using System.Collections;

namespace SIP
{
  public class ContactAddr
  {
    public Address contact;
    public ArrayList param;

    public ContactAddr() 
    {
      param = new ArrayList();
    }

    /// <summary>
    /// Linear, case-sensitive search that returns the first matching parameter, or null.
    /// </summary>
    public Param FindParam(string name)
    {
      for (int i = 0; i < param.Count; i++)
      {
        if (((Param)param[i]).name.Equals(name))
        {
          return (Param)param[i];
        }
      }

      return null;
    }
  }

  public class ContactHeader : Header
  {
    public ContactAddr[] contacts;

    public ContactHeader(string data)
    {
      int start, mode;
      ArrayList temp = new ArrayList();

      type = Header.HeaderType.Contact;

      // Parse comma seperated list of addr-specs
      while (data != null)
      {
        // Parse trough next addr-spec
        start = 0;
        mode = 0;
        // Stops at the first comma outside quotes and brackets, or at the end of the string,
        // leaving start on that comma.
        for (; start < data.Length; start++)
        {
          switch (mode)
          {
            case 0:
              if (data[start] == ',')
              {
              }
              else if (data[start] == '"')
              {
                mode = 1;
              }
              else if (data[start] == '<')
              {
                mode = 2;
              }
            break;

            case 1:
              if (data[start] == '"')
              {
                mode = 0; 
              }
            break; 
				   
            case 2:
              if (data[start] == '>')
              {
                mode = 0; 
              }
            break;
          }

          if (mode == 0 && data[start] == ',')
          {
            break;
          }
        }

        if (mode == 1)
        {
          throw new HeaderException("Unclosed quotes in Contacts");
        }
        else if (mode == 2)
        {
          throw new HeaderException("Unclosed bracket in Contacts");
        }

        try
        {
          string tmp = data.Substring(0, start);
          ContactAddr a = new ContactAddr();

          // Parse any parameters
          int pos = Util.indexOfBareChar(tmp, ';');
          // A ';' at position 0 is not treated as the start of parameters.
          if (pos > 0)
          {
            Tokenizer tokenizer = new Tokenizer(tmp.Substring(pos + 1));
            Param p;

            do
            {
              p = Param.Parse(tokenizer.next(';', true));
              a.param.Add(p);
            }
            while (tokenizer.HasMore());
          }

          // The address is parsed from the whole entry, parameters included. With a bracketed URI,
          // Address.Parse ignores text after '>', so "<sip:a@h>;expires=60" yields just the URI.
          a.contact = Address.Parse(Util.trimSpaces(data.Substring(0, start)));
          temp.Add(a);
        }
        catch (AddressException e)
        {
          Logger.Log(LogLevel.NOTICE, "Invalid contact address '" + data.Substring(0, start) + "' from peer: " + e.Message);
        }

        // Skips the comma, so "<sip:a@h>, <sip:b@h>" next parses " <sip:b@h>", which trimSpaces
        // cleans before Address.Parse.
        if (start < data.Length)
        {
          data = data.Substring(start + 1);
        }
        else
        {
          data = null;
        }
      }

      // Copy to a static array
      contacts = new ContactAddr[temp.Count];
      for (start = 0; temp.Count > 0; start++)
      {
        contacts[start] = (ContactAddr)temp[0];
        temp.RemoveAt(0);
      }
    }

    public override string ToString() 
    {
      return orig;
    }
  }
}
