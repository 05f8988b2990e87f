/*
 * Shows a splash screen on its own background thread with a dedicated dispatcher, so it keeps
 * running while the calling thread is busy. ShowSplash blocks until the splash is shown; the other
 * methods forward calls through that dispatcher under the same lock and do nothing when no splash
 * exists. Closing the splash shuts its dispatcher down and clears the shared fields, so ShowSplash
 * can run again.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace SellaNex.Helpers
{
    public static class IFWSplashScreenHelper
    {
        #region Fields

        private static Object syncObj = new Object();
        private static SplashScreen splashScreen = null;
        private static Dispatcher waitingDispatcher = null;
        private static AutoResetEvent threadWaiter;
        private static Thread waitingWindowThread = null;

        #endregion Fields

        #region Methods

        public static void ShowSplash<T>(Uri splashscreenUri = null) where T : SplashScreen
        {
            lock (syncObj)
            {
                threadWaiter = new AutoResetEvent(false);

                if (splashScreen != null)
                    return;

                waitingWindowThread = new Thread(new ThreadStart(() =>
                {
                    splashScreen = Activator.CreateInstance<T>();
                    if (splashscreenUri != null)
                        splashScreen.Uri = splashscreenUri;

                    waitingDispatcher = splashScreen.Dispatcher;

                    splashScreen.Show();

                    splashScreen.Closed += (sender2, e2) =>
                    {
                        splashScreen.Dispatcher.InvokeShutdown();
                        splashScreen = null;
                        waitingWindowThread = null;
                        waitingDispatcher = null;
                    };

                    // Signalled only after Show and the Closed hook, so the caller's WaitOne
                    // returns with splashScreen and waitingDispatcher already set; Dispatcher.Run
                    // then pumps messages until shutdown.
                    threadWaiter.Set();
                    Dispatcher.Run();
                }));
                waitingWindowThread.IsBackground = true;
                // The thread is STA, as the dispatcher-hosted splash needs; marking it background
                // keeps it from holding the process open.
                waitingWindowThread.SetApartmentState(ApartmentState.STA);
                waitingWindowThread.Start();
                threadWaiter.WaitOne();
                threadWaiter = null;
            }
        }

        public static void Close()
        {
            lock (syncObj)
            {
                if (splashScreen != null)
                    waitingDispatcher.Invoke(new Action(() => splashScreen.RequestClose()));
            }
        }

        public static void PushToTop()
        {
            lock (syncObj)
            {
                if (splashScreen != null)
                    waitingDispatcher.BeginInvoke(new Action(() => splashScreen.Activate()));
            }
        }

        public static void SetMessage(String message)
        {
            lock (syncObj)
            {
                if (splashScreen != null)
                    waitingDispatcher.BeginInvoke(new Action(() => splashScreen.SetMessage(message)));
            }
        }

        public static void SetLoadedAssemblyCount(Int32 progress)
        {
            lock (syncObj)
            {
                if (splashScreen != null)
                    waitingDispatcher.BeginInvoke(new Action(() => splashScreen.SetLoadedAssemblyCount(progress)));
            }
        }

        public static void SetTotalAssemblyCount(Int32 total)
        {
            lock (syncObj)
            {
                if (splashScreen != null)
                    waitingDispatcher.BeginInvoke(new Action(() => splashScreen.SetTotalAssemblyCount(total)));
            }
        }

        #endregion Methods
    }
}
