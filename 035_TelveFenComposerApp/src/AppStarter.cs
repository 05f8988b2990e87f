/*
 * Entry point that signals a named event, scans command-line arguments, optionally suppresses
 * Surface input, shows a splash screen, then builds the application, whose constructor blocks
 * while it runs. An install or uninstall switch ends startup before any window appears. Startup
 * failures are logged at high priority and rethrown.
 */
using Touchtech.Surface;
using System;
using System.Diagnostics;
using System.Threading;
using SellaNex.Helpers;
using System.Windows.Threading;
using System.Reflection;
using SellaNex.Common;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace TelveFenComposerApp
{
    class AppStarter
    {
        private const string Unique = "My_Unique_Application_String";

        [STAThread]
        static void Main()
        {
            try
            {
                // Unblocking Startup
                using (EventWaitHandle wait =
                    new EventWaitHandle(false, EventResetMode.ManualReset,
                      "CloseSplashScreenWithoutFadeEventSplashScreenStarter"))
                {
                    // The handle is named and manual-reset, so setting it lets any process waiting
                    // on that name proceed until it is reset; disposing only closes this process's
                    // handle.
                    wait.Set();
                }


                bool forceSurface2App = false;

                string[] args = Environment.GetCommandLineArgs();
                // Index 0 is the executable path, so scanning starts at 1.
                for (int i = 1; i < args.Length; ++i)
                {
                    string curArg = args[i];
                    // Do not display the Composer when calling Installed or UnInstalled
                    if (curArg.ToLowerInvariant() == "/installed" || curArg.ToLowerInvariant() == @"\installed" ||
                        curArg.ToLowerInvariant() == "/uninstalled" || curArg.ToLowerInvariant() == @"\uninstalled")
                    {
                        return;
                    }

                    // Debug
                    if (curArg.ToLower() == "/forcesurface2" || curArg.ToLower() == @"\forcesurface2")
                    {
                        forceSurface2App = true;
                    }
                }

                // If not startup with "/forceSurface2"
                if (!forceSurface2App)
                {
                    // Suppress input if running on non-surface hardware.
                    SurfaceEnvironmentHelper.TrySuppressSurfaceInputOnNonSurfaceHardware();
                }

                // The splash must be shown before RealApp is built, since OnStartup schedules its
                // close.
                SellaNex.Helpers.IFWSplashScreenHelper.ShowSplash<ComposerSplashScreen>(null);

                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                IFWSplashScreenHelper.SetMessage(IFWApplicationDetails.ProductVersion);

                RealApp app = new RealApp();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, ex.Message, ex, IFWLogPriority.High);
                // Rethrowing keeps the original stack trace after logging.
                throw;
            }
        }
    }
}
