/*
 * Parses Max-Forwards as an integer, raising HeaderException for non-numeric text, and writes it
 * back as "Max-Forwards: n".
 */
using System;

namespace SIP
{
  public class MaxForwardsHeader : Header
  {
    private int maxForwards;

    public MaxForwardsHeader(string data)
    {
      type = Header.HeaderType.MaxForwards;
      try
      {
        maxForwards = int.Parse(data);
      }
      catch (FormatException)
      {
        throw new HeaderException("Invalid Max-Forwards header");
      }
    }

    public override string ToString() 
    {
      return "Max-Forwards: " + maxForwards;
    }
  }
}
