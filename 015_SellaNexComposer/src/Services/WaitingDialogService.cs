/*
 * Shows a borderless, transparent busy window on its own STA thread with its own dispatcher, so
 * the window keeps repainting while the caller's thread is busy. Show builds the window on that
 * thread and waits until it is displayed. It then hooks the main window's Activated event so the
 * busy window comes back to the front. Every other method queues its work on the busy window's
 * dispatcher. The fields are shared between the caller's thread and the window thread, and closing
 * the window clears them so a later Show starts a fresh thread and window.
 */
using SellaNex.Helpers;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.Threading;
using System.Windows;
using SellaNex.Maths;
using System.Windows.Threading;

namespace SellaNex.Composer.Services
{
    public class WaitingDialogService : IWaitingDialogService, IIFWService
    {
        #region Private Data
        /// <summary>
        /// Set by the window thread once the window is shown; being auto-reset, each signal
        /// releases exactly one wait in Show.
        /// </summary>
        AutoResetEvent threadWaiter;
        Window currentWindow;
        WaitingDialogVM refVM;
        Dispatcher waitingDispatcher;
        Thread waitingWindowThread;
        object syncObj = new object();
        #endregion
        public WaitingDialogService() { threadWaiter = new AutoResetEvent(false); }
        #region IWaitingDialogService
        public void Show()
        {
            // NaN means no centre is known, and in that case the window falls back to CenterOwner
            // placement.
            double locationX = Double.NaN; double locationY = Double.NaN;
            try
            {
                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    // Centre of the main window in its own coordinates, converted to screen
                    // coordinates; an 800x600 main window gives (400,300) before conversion.
                    var pointScreen = Application.Current.MainWindow.PointToScreen(new Point(Application.Current.MainWindow.ActualWidth / 2, Application.Current.MainWindow.ActualHeight / 2));
                    pointScreen = IFWVisualHelper.GetDpiSafeLocation(pointScreen);
                    locationX = pointScreen.X; 
                    locationY = pointScreen.Y; 
                }
            }
            catch (Exception _e)
            { IFWLoggerHelper.WriteWarningEntry(null, " Can't get center of main window. " + _e, IFWLogPriority.Medium); }

            // Creation and the wait for the window thread both run under the lock, so concurrent
            // Show calls cannot create two windows.
            lock (syncObj)
            {
                if (currentWindow != null)
                    return;

                // Everything in this lambda runs on the new thread, which owns the window and its
                // dispatcher, so other threads must reach them through waitingDispatcher.
                waitingWindowThread = new Thread(new ThreadStart(() =>
                    {
                        currentWindow = new Window();
                        waitingDispatcher = currentWindow.Dispatcher;
                        currentWindow.SizeToContent = SizeToContent.WidthAndHeight;
                        currentWindow.Content = refVM = new WaitingDialogVM();
                        currentWindow.WindowStyle = WindowStyle.None;
                        currentWindow.ResizeMode = ResizeMode.NoResize;
                        currentWindow.AllowsTransparency = true;
                        currentWindow.Background = null;
                        currentWindow.ShowInTaskbar = false;

                        if (IFWMathHelper.IsValidNumeric(locationX) && IFWMathHelper.IsValidNumeric(locationY))
                            currentWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                        else
                            currentWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        currentWindow.Show();

                        // Placement happens after Show because ActualWidth and ActualHeight are
                        // only known after layout; a centre of (500,400) and a 200x100 window give
                        // Left 400 and Top 350.
                        if (currentWindow.WindowStartupLocation == WindowStartupLocation.Manual)
                        {
                            currentWindow.Top = locationY - currentWindow.ActualHeight / 2;
                            currentWindow.Left = locationX - currentWindow.ActualWidth / 2;
                        }

                        currentWindow.Closed += new EventHandler((sender, e) =>
                            {
                                // Ends the message loop started by Dispatcher.Run so the thread
                                // can finish, then resets the fields so Show can build a new
                                // window.
                                currentWindow.Dispatcher.InvokeShutdown();
                                currentWindow = null;
                                waitingWindowThread = null;
                                waitingDispatcher = null;
                                refVM = null;

                                // The Activated handler was attached on the main thread, so it is
                                // detached there as well.
                                if (Application.Current != null && Application.Current.Dispatcher != null)
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            if (Application.Current.MainWindow != null)
                                                Application.Current.MainWindow.Activated -= Current_Activated;
                                        }
                                        ));
                            });

                        // Signalled only after the window is shown and the Closed handler is
                        // attached, so Show returns with a usable window.
                        threadWaiter.Set();

                        Dispatcher.Run();
                    }));
                // WPF windows need an STA thread, and a background thread does not keep the
                // process alive.
                waitingWindowThread.SetApartmentState(ApartmentState.STA);
                waitingWindowThread.IsBackground = true;
                waitingWindowThread.Start();

                // Blocks the caller until the window thread signals that the window is up.
                threadWaiter.WaitOne();

                if (Application.Current != null && Application.Current.Dispatcher != null && Application.Current.MainWindow != null)
                    Application.Current.MainWindow.Activated += Current_Activated;
            }
        }

        /// <summary>
        /// Runs on the main thread when the main window gains focus and reactivates the busy window
        /// on its own thread so it stays in front.
        /// </summary>
        void Current_Activated(object sender, EventArgs e)
        {
            if (currentWindow != null)
                waitingDispatcher.BeginInvoke(new Action(() =>
                    {
                        currentWindow.Activate();
                    }));
        }

        public void Close()
        {
            lock (syncObj)
            {
                // Invoke rather than BeginInvoke, so Close returns only after the window has
                // closed and the Closed handler has cleared the fields.
                if (currentWindow != null)
                    waitingDispatcher.Invoke(() =>
                        {
                            currentWindow.Close();
                        });
            }
        }

        /// <summary>
        /// Hides without closing, so the thread and dispatcher stay alive for Resume; the null
        /// check inside the queued action covers a window that closed first.
        /// </summary>
        public void Pause()
        {
            lock (syncObj)
            {
                if (waitingDispatcher != null)
                    waitingDispatcher.BeginInvoke(new Action(() =>
                        {
                            if (currentWindow != null)
                                currentWindow.Hide();
                        }));
            }
        }

        public void Resume()
        {
            lock (syncObj)
            {
                if (waitingDispatcher != null)
                    waitingDispatcher.BeginInvoke(new Action(() =>
                        {
                            if (currentWindow != null)
                                currentWindow.Show();
                        }));
            }
        }

        public void SetProgress(int progress)
        {
            lock (syncObj)
            {
                // The view model belongs to the window thread, so the value is queued there; the
                // property setter then notifies the bound view.
                if (currentWindow != null)
                    waitingDispatcher.BeginInvoke(new Action(() =>
                    {
                        refVM.Progress = progress;
                    }));
            }
        }

        public void SetProgressVisibility(bool bIsVisible)
        {
            lock (syncObj)
            {
                if (currentWindow != null)
                    waitingDispatcher.BeginInvoke(new Action(() =>
                    {
                        refVM.IsProgressShown = bIsVisible;
                    }));
            }
        }

        public void SetState(string state)
        {
            lock (syncObj)
            {
                if (currentWindow != null)
                    waitingDispatcher.BeginInvoke(new Action(() =>
                    {
                        refVM.State = state;
                    }));
            }
        }

        public void SetTopMost(bool isTopMost)
        {
            lock (syncObj)
            {
                if (currentWindow != null)
                    waitingDispatcher.BeginInvoke(new Action(() =>
                        {
                            currentWindow.Topmost = isTopMost;
                        }));
            }
        }
        #endregion
    }
}
