/*
 * Splits a CSeq value at its first space, so "314 INVITE" gives 314 and "INVITE". A missing space
 * throws HeaderException, and a bad number throws from int.Parse.
 */
using System;

namespace SIP
{
  public class CSeqHeader : Header
  {
    public int seq;
    public string method;

    public CSeqHeader(string data)
    {
      type = Header.HeaderType.CSeq;

      int pos = data.IndexOf(' ');
      if (pos < 0)
      {
        throw new HeaderException("Invalid CSeq value");
      }

      seq = int.Parse(data.Substring(0, pos).Trim(' '));
      method = data.Substring(pos + 1).Trim(' ');
    }

    public override string ToString() 
    {
      return "CSeq: " + seq + " " + method;
    }
  }
}
