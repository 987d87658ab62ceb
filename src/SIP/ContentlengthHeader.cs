/*
 * Parses Content-Length as an integer, turns non-numeric text into HeaderException, and writes it
 * back as "Content-Length: n".
 */
using System;

namespace SIP
{
  public class ContentLengthHeader : Header
  {
    public int length;

    public ContentLengthHeader(string data)
    {
      type = Header.HeaderType.ContentLength;
      try
      {
        this.length = int.Parse(data);
      }
      catch (FormatException)
      {
        throw new HeaderException("Invalid Content-Length header");
      }
    }

    public override string ToString() 
    {
      return "Content-Length: " + length;
    }
  }
}
