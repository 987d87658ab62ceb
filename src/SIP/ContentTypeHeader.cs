/*
 * Keeps only the media type of a Content-Type value, so "application/sdp;charset=x" is stored and
 * written back as "application/sdp".
 */
using System;

namespace SIP
{
  public class ContentTypeHeader : Header
  {
    public string content;

    public ContentTypeHeader(string data)
    {
      type = Header.HeaderType.ContentType;
      int i = data.IndexOf(';');
      if(i >= 0)
      {
        content = data.Substring(0, i);
      }
      else
      {
        content = data;
      }
    }

    public override string ToString() 
    {
      return "Content-Type: " + content;
    }
  }
}
