/*
 * Runs a process-wide manager that launches external application executables and tracks each one
 * by a string ID. The manager learns of these applications through its own local TCP server.
 * StartApplication registers a wrapper under a new ID, starts the executable found next to the
 * .ifu file, and passes it that ID and the server port. A background thread then moves the new
 * window off screen and hands its handle back on the UI thread. When a client connects with a
 * registered ID, the component is marked running and sent its initial data. A disconnect or
 * StopApplication clears that state, and the map of IDs to wrappers links all of these steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Farseers.Toolkit.Networking.Tcp;
using Farseers.Toolkit.Networking.Tcp.Server;

namespace SellaNex.Assets.Applications.DomainComponents
{
    /// <summary>
    /// Links one launch ID to its process and to the domain component whose loading and running
    /// state the manager updates.
    /// </summary>
    public class IFWUnityApplicationWrapper
    {
        public string ClientID { get; set; }

        /// <summary>
        /// Stays null in debug mode, where no process is started by the manager.
        /// </summary>
        public Process Process { get; set; }

        public IFWUnityApplicationDCVM DomainComponent { get; set; }
    }

    /// <summary>
    /// One shared instance, created on first use of Instance, owns the TCP server and the map of
    /// IDs to wrappers.
    /// </summary>
    public class IFWUnityApplicationsManager
    {
        #region Protected members

        protected static IFWUnityApplicationsManager s_refInstance = null;

        /// <summary>
        /// Supplies the numeric suffix of launch IDs: the first normal launch gets "UNITY_APP_0",
        /// the next "UNITY_APP_1".
        /// </summary>
        protected int m_nNextApplicationID = 0;

        /// <summary>
        /// Keys are the same strings that are passed as +experience_name, so a connecting client is
        /// matched only when its ClientID equals one of them; the TCP and dispatcher callbacks lock
        /// on this map.
        /// </summary>
        protected Dictionary<string, IFWUnityApplicationWrapper> m_mapApplicationIDToWrappers = new Dictionary<string, IFWUnityApplicationWrapper>();

        /// <summary>
        /// Passed to each launched process as +port, so it must match the port the server is
        /// started on in the constructor.
        /// </summary>
        protected int m_nServerPort = 5005;

        #endregion

        #region Win32 Imports

        /// <summary>
        /// Handle value 1 is the Win32 HWND_BOTTOM insert-after value for SetWindowPos.
        /// </summary>
        private IntPtr HWND_BOTTOM = new System.IntPtr(1);

        private const int GWL_EX_STYLE = -20;
        private const int WS_EX_APPWINDOW = 0x00040000;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;
        private const int SW_MINIMIZE = 6;

        public const uint SWP_HIDEWINDOW = 0x0080;
        public const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOOWNERZORDER = 0x0200;

        /// <summary>
        /// X coordinate, in pixels, used to park a launched window beyond the visible desktop.
        /// </summary>
        public const int c_nOutOfScreenScreenPosition = 10000;

        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool ShowWindow(IntPtr hwnd, int nCommand);

        [DllImport("User32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
        int nX, int nY, int nWidth, int nHeight, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        #endregion

        #region Public properties

        /// <summary>
        /// Creates the manager, and with it the running TCP server, on first access.
        /// </summary>
        public static IFWUnityApplicationsManager Instance
        {
            get
            {
                if (s_refInstance == null)
                {
                    s_refInstance = new IFWUnityApplicationsManager();
                }
                return s_refInstance;
            }
        }

        public TcpServerService TcpServer { get; protected set; }

        #endregion

        #region Constructor TcpServer

        /// <summary>
        /// Must run with a WPF Application present, since it subscribes to Application.Current.Exit
        /// to stop the server on shutdown.
        /// </summary>
        protected IFWUnityApplicationsManager()
        {
            TcpServer = new TcpServerService();
            TcpServer.ClientConnected += OnClientConnected;
            TcpServer.ClientDisconnected += OnClientDisconnected;

            m_nServerPort = 5005;
            // Listens on localhost only; launched processes reach it through the port given in
            // their arguments.
            TcpServer.Start("localhost", m_nServerPort, true);

            Application.Current.Exit += OnApplicationExit;
        }

        #endregion

        #region Application callbacks

        /// <summary>
        /// Unsubscribes from the server events before stopping it, so late connect or disconnect
        /// events do not act on components during shutdown.
        /// </summary>
        protected void OnApplicationExit(object sender, ExitEventArgs e)
        {
            TcpServer.ClientConnected -= OnClientConnected;
            TcpServer.ClientDisconnected -= OnClientDisconnected;
           Stop();
            Application.Current.Exit -= OnApplicationExit;
        }

        #endregion

        #region TcpServer callbacks

        /// <summary>
        /// The TCP event is handed to the dispatcher, so the component's state and initial data are
        /// updated on the UI thread. If no application or dispatcher exists, the event is dropped.
        /// </summary>
        protected void OnClientConnected(object sender, ClientConnectedEventArgs e)
        {

            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    lock (m_mapApplicationIDToWrappers)
                    {
                        // Clients whose ID was never registered are ignored.
                        if (m_mapApplicationIDToWrappers.ContainsKey(e.ClientID))
                        {
                            IFWUnityApplicationWrapper refAppWrapper = m_mapApplicationIDToWrappers[e.ClientID];
                            refAppWrapper.DomainComponent.UnityApplicationID = e.ClientID;
                            refAppWrapper.DomainComponent.IsLoading = false;
                            refAppWrapper.DomainComponent.IsRunning = true;
                            // Initialization is marked complete before SendInitialData, so the
                            // server treats the client as ready when the first data goes out.
                            TcpServer.SetInitializationCompleted(e.ClientID);
                            refAppWrapper.DomainComponent.SendInitialData();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Mirrors the connect handler: it runs on the UI thread, clears the component's state and
        /// forgets the wrapper. An ID already removed by StopApplication is ignored here.
        /// </summary>
        protected void OnClientDisconnected(object sender, ClientDisconnectedEventArgs e)
        {

            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {

                    lock (m_mapApplicationIDToWrappers)
                    {
                        if (m_mapApplicationIDToWrappers.ContainsKey(e.ClientID))
                        {
                            IFWUnityApplicationWrapper refAppWrapper = m_mapApplicationIDToWrappers[e.ClientID];
                            refAppWrapper.DomainComponent.UnityApplicationID = null;
                            refAppWrapper.DomainComponent.IsLoading = false;
                            refAppWrapper.DomainComponent.IsRunning = false;
                            m_mapApplicationIDToWrappers.Remove(e.ClientID);
                        }
                    }
                }));
            }
        }

        #endregion

        #region Server methods

        /// <summary>
        /// TcpServer is assigned in the constructor; the null test only guards the call.
        /// </summary>
        protected void Stop()
        {
            if (TcpServer != null)
            {
                TcpServer.Stop();
            }
        }

        #endregion

        #region Applications management

        /// <summary>
        /// Does nothing unless the component is idle and its descriptor path ends in ".ifu". The
        /// ".ifu" check ignores letter case, so "Demo.IFU" qualifies.
        /// </summary>
        public void StartApplication(IFWUnityApplicationDCVM refUnityAppDomainComponent)
        {

            // application should not be loaded nor running
            // application has a descriptor, and is an ifu file
            if (!refUnityAppDomainComponent.IsLoading && !refUnityAppDomainComponent.IsRunning && refUnityAppDomainComponent.ApplicationDescriptor != null
                && refUnityAppDomainComponent.ApplicationDescriptor.LocalPath.ToLower().EndsWith(".ifu"))
            {

                // In debug mode no process is launched: the wrapper waits under a fixed ID for a
                // client that was started some other way and connects with "UNITY_APP_DEBUG".
                if (refUnityAppDomainComponent.IsInDebugMode)
                {
                    lock (m_mapApplicationIDToWrappers)
                    {
                        // Add a wrapper to the list of running apps
                        string strAppID = "UNITY_APP_DEBUG";
                        m_nNextApplicationID++;
                        IFWUnityApplicationWrapper refAppWrapper = new IFWUnityApplicationWrapper();
                        refAppWrapper.ClientID = strAppID;
                        refAppWrapper.DomainComponent = refUnityAppDomainComponent;

                        // Set the state to "LOADING"
                        refUnityAppDomainComponent.IsLoading = true;
                        // Clears any earlier handle, because no window will be found or sent back
                        // for a debug session.
                        refUnityAppDomainComponent.UnityWindowHandle = System.IntPtr.Zero;
                        m_mapApplicationIDToWrappers[strAppID] = refAppWrapper;
                    }
                }
                else
                {

                    string strExeFileName = refUnityAppDomainComponent.ApplicationDescriptor.LocalPath;
                    // Cuts the last three characters and appends "exe", keeping the rest of the
                    // path as written: "C:\Apps\Demo.IFU" becomes "C:\Apps\Demo.exe".
                    string strFileName = strExeFileName.Substring(0, strExeFileName.Length - "ifu".Length) + "exe";
                    // If the executable is missing, nothing is registered and the component stays
                    // idle.
                    if (!String.IsNullOrEmpty(strFileName) && File.Exists(strFileName))
                    {
                        lock (m_mapApplicationIDToWrappers)
                        {
                            // Add a wrapper to the list of running apps
                            string strAppID = "UNITY_APP_" + m_nNextApplicationID.ToString(CultureInfo.InvariantCulture);
                            m_nNextApplicationID++;
                            IFWUnityApplicationWrapper refAppWrapper = new IFWUnityApplicationWrapper();
                            refAppWrapper.ClientID = strAppID;
                            refAppWrapper.DomainComponent = refUnityAppDomainComponent;

                            // Set the state to "LOADING" before creating a thread that will actually start the process
                            refUnityAppDomainComponent.IsLoading = true;
                            // The wrapper is registered before the process starts, so a client
                            // that connects quickly is already found by OnClientConnected.
                            m_mapApplicationIDToWrappers[strAppID] = refAppWrapper;

                            // Start the process

                            string strArguments = "";
                            // Asks for a small 100 by 100 windowed popup and passes the launch ID
                            // and server port that the process uses to connect back.
                            strArguments += "-screen-fullscreen 0 ";
                            strArguments += "-screen-width 100 ";
                            strArguments += "-screen-height 100 ";
                            strArguments += "-popupwindow ";
                            strArguments += "+experience_name:" + strAppID + " ";
                            strArguments += "+port:" + m_nServerPort.ToString(CultureInfo.InvariantCulture) + " ";
                            strArguments += "+capture_intervale:20";
                            ProcessStartInfo processInfo = new ProcessStartInfo(strFileName, strArguments);
                            // The working directory is the executable's own folder, so relative
                            // paths inside the launched process resolve next to it.
                            processInfo.WorkingDirectory = Path.GetDirectoryName(strFileName);
                            Process process = Process.Start(processInfo);
                            refAppWrapper.Process = process;

                            // WaitForInputIdle blocks until the process is ready for input, so
                            // this waiting is kept off the UI thread.
                            Thread thread = new Thread(delegate()
                            {

                                process.WaitForInputIdle();

                                IntPtr _appWin = process.MainWindowHandle;

                                // Moves the main window to x = 10000 at 100 by 100 pixels and
                                // hides it without activating it.
                                SetWindowPos(_appWin, HWND_BOTTOM, c_nOutOfScreenScreenPosition, 0, 100, 100, SWP_HIDEWINDOW | SWP_NOACTIVATE | SWP_NOZORDER | SWP_NOOWNERZORDER);
                                // Adding WS_EX_TOOLWINDOW and removing WS_EX_APPWINDOW keeps the
                                // window off the taskbar; the current style is read first so its
                                // other bits are kept.
                                SetWindowLong(_appWin, GWL_EX_STYLE, (GetWindowLong(_appWin, GWL_EX_STYLE) | WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW);
                                // Shows the window again at its off-screen position.
                                ShowWindow(_appWin, SW_SHOW);

                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                            (Action)(() =>
                                                                            {


                                                                                // Gives focus back to the host's main window after
                                                                                // the launch.
                                                                                Application.Current.MainWindow.Activate();

                                                                                // The component may have been disposed while the
                                                                                // process started; in that case the process is
                                                                                // killed and the component reset instead of
                                                                                // receiving the handle.
                                                                                if (!refUnityAppDomainComponent.HasBeenDisposed)
                                                                                {
                                                                                    refUnityAppDomainComponent.UnityWindowHandle = _appWin;
                                                                                }
                                                                                else
                                                                                {
                                                                                    process.Kill();
                                                                                    refUnityAppDomainComponent.IsLoading = false;
                                                                                    refUnityAppDomainComponent.IsRunning = false;
                                                                                }
                                                                            }));
                            });

                            thread.Start();

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only once a client has connected and set UnityApplicationID, so a launch still
        /// loading is not stopped here. The wrapper is removed before "EXIT" is sent, so the
        /// disconnect that follows finds no entry and changes nothing.
        /// </summary>
        public void StopApplication(IFWUnityApplicationDCVM refUnityAppDomainComponent)
        {

            if (refUnityAppDomainComponent.UnityApplicationID != null)
            {
                string strUnityApplicationID = refUnityAppDomainComponent.UnityApplicationID;
                refUnityAppDomainComponent.UnityApplicationID = null;
                refUnityAppDomainComponent.IsLoading = false;
                refUnityAppDomainComponent.IsRunning = false;

                if (m_mapApplicationIDToWrappers.ContainsKey(strUnityApplicationID))
                {
                    m_mapApplicationIDToWrappers.Remove(strUnityApplicationID);
                }
                Instance.TcpServer.SendMessage(strUnityApplicationID, "EXIT");
            }
        }

        #endregion
    }
}
