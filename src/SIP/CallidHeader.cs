/*
 * Stores a Call-ID value verbatim and writes it back as a "Call-ID: " line.
 */
namespace SIP
{
  public class CallIdHeader : Header
  {
    public string callId;

    public CallIdHeader(string data)
    {
      type = Header.HeaderType.CallId;
      this.callId = data;
    }

    public override string ToString() {
      return "Call-ID: " + callId;
    }
  }
}
