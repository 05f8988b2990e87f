/*
 * Opens the configuration window only for a user in the Administrators role, and otherwise shows a
 * message and returns.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;

namespace PlayerConnectorConfig
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its main thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (IsUserAdministrator() == true)
            {
                // Both settings must be applied before the first window is created.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
            else
            {
                MessageBox.Show("You must have Administrator rights to run this program. " +
                    "Please log in to an account with Administrator rights and run this program again.",
                     "Admnistrator rights required");
            }
        }

        /// <summary>
        /// Check the permissions of the current user
        /// </summary>
        /// <returns>True if the current user is an Administrator, otherwize returns false</returns>
        public static bool IsUserAdministrator()
        {
            bool isAdmin;
            // Any failure is shown and then treated as not being an administrator, so Main also
            // shows its rights message.
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                // Under UAC, an administrator who runs the program without elevation gets false
                // here.
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException ex)
            {
                isAdmin = false;
                MessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                isAdmin = false;
                MessageBox.Show(ex.Message);
            }
            return isAdmin;
        }
    }

}
