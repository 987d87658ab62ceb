/*
 * Groups a realm, user name and passphrase into public fields, with no validation.
 */
using System.Windows.Forms;

namespace SIP
{
  public class Authorization
  {
    public string realm;
    public string username;
    public string passphrase;

    public Authorization(string realm, string username, string passphrase)
    {
        this.realm = realm;
        this.username = username;
        this.passphrase = passphrase;
    }
  }
}
