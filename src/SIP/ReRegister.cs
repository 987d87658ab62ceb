/*
 * Scheduled callback that calls the UAC's Register for a registration's URI, but only while the UA
 * still finds it and its state is 1.
 */
namespace SIP
{
	public class ReRegister: SchedCallback
	{
		public void Callback(object obj, Scheduler scheduler)
		{
			Registration reg = (Registration) obj;
			// check reg hasn't disappeared!
			if( scheduler.ua.FindRegistration(reg) == null ||
				reg.state != 1 ) {
				Logger.Debug("Registration went away");
				return;
			}

			if(scheduler.ua.uac.Register(reg.uri) < 0) {
				Logger.Log(LogLevel.NOTICE, "Registration failed");
			}
		}
	}
}
