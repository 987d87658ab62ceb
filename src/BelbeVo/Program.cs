/*
 * Entry point that enforces a trial period, then runs the registration and login dialogs before
 * starting the main window. It gets an expiry date from Licence.createLicenceReg, stops with a
 * message if that date is not in the future, and otherwise shows the time left. A two-argument
 * install command line starts another program and exits. Without a stored PIN the registration
 * dialog runs first, and cancelling it or a failure skips the login. The main form runs only when
 * the login dialog returns OK.
 */
using System;
using System.Windows.Forms;
using BelbeVo.Settings;

namespace BelbeVo
{
    public class Program
    {
        const int validDays = 20;

        [STAThread]
        static void Main(String[] args)
        {
            DateTime treatyDateTime = DateTime.Now;
            // The date handed on is now plus validDays, which is 20 days ahead.
            treatyDateTime = treatyDateTime.AddDays(validDays);
            DateTime licenceDate = Licence.createLicenceReg(treatyDateTime);
            // Taken once, so the remaining-time message and the expiry test below use the same
            // reference time.
            DateTime now = DateTime.Now;
            TimeSpan ts = licenceDate.Subtract(now);

            Console.WriteLine("Time left: " + licenceDate.ToString() + "(expire) - " + DateTime.Now.ToString() + "(now) = " + licenceDate.Subtract(DateTime.Now).ToString());
            Console.WriteLine("Compare return: " + DateTime.Compare(DateTime.Now, licenceDate));

            // Compare returns zero or less when the licence date is at or before now, so an expiry
            // equal to this instant already counts as expired.
            if (DateTime.Compare(licenceDate, now) <= 0)
            {
                MessageBox.Show("This trial version of Welvotec is no longer valid. To download a licenced version, please log in to your Welvotec account pages and follow the instructions.");
                return;
            }

            // Days and Hours are whole components of the span, so 3 days, 5 hours and 40 minutes
            // is shown as 3 days and 5 hours, with the minutes dropped.
            MessageBox.Show("This is a trial version of Welvotec. It will expire in " + ts.Days + " days and " + ts.Hours + " hours.\n\nTo download a licenced version, please log in to your Welvotec account pages and follow the instructions.");

            // Checked only after the trial test, so an expired trial never starts the given
            // program. This path skips registration and login entirely.
            if (args.Length == 2 && args[0].Equals("installLauncher"))
            {
                try
                {
                    // args[1] is started as a file or program, and a failure is reported but not
                    // rethrown.
                    System.Diagnostics.Process.Start(args[1]);
                }
                catch (Exception exception)
                {
                    MessageBox.Show("Error installing application: " + exception.Message);
                }

                return;
            }

            bool shouldExit = false;

            RegistrySetting settings = RegistrySetting.GetInstance();
            WebServiceHandler sh = WebServiceHandler.GetInstance();

            // An empty Pin means the settings hold no PIN, so registration must run before login.
            if (settings.Pin.Length == 0)
            {
                frmRegister form = new frmRegister();
                
                try
                {
                    DialogResult result = form.ShowDialog();
                    // Any result other than OK, including closing the window, ends the program
                    // without logging in.
                    if (result != DialogResult.OK)
                    {
                        shouldExit = true;						
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("An error occured, could not register to service.");
                    shouldExit = true;
                }
            }


            if (shouldExit == false)
            {
                try
                {
                    // Pin and Password are read again from the shared settings instance, so a
                    // value set through it during registration is passed in.
                    frmLogin loginForm = new frmLogin(settings.Pin, settings.Password);
                    DialogResult result = loginForm.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        Application.Run(new MainForm());
                    }
                }
                catch (Exception e)
                {
                    // Exceptions that propagate out of the login dialog or Application.Run are
                    // shown with their stack trace instead of ending the process unhandled.
                    MessageBox.Show("An internal error occured, please contact us and describe the error: \n" + e.StackTrace);
                }
            }
        }
    }
}
