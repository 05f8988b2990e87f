/*
 * Reports the application's running state to the IFS client service resolved from the services
 * locator. Start sends a RUNNING report with the screen's touch capacity and, when the delay is
 * positive, starts a timer that sends ALIVE every heartBeatDelay seconds. Stop disposes that timer
 * and sends STOP with the seconds since start and StopSource. Before each report, the license and
 * user ids from IFWLicenseService.Instance are copied onto the client service. The started flag
 * makes a repeated Start or Stop do nothing.
 */
using SellaNex.Helpers;
using SellaNex.Licensing;
using SellaNex.Network;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;

namespace SellaNex.Monitoring
{
    /// <summary>
    /// Default implementation of the IIFWMonitoringService interface
    /// </summary>
    internal class IFWDefaultMonitoringService : IIFWMonitoringService
    {
        #region Variables/Properties

        /// <summary>
        /// Created by Start and disposed by Stop; it stays null while stopped or when
        /// heartBeatDelay is zero or negative.
        /// </summary>
        private Timer heartBeatTimer;
        /// <summary>
        /// Heartbeat period in seconds, also sent as the value of each ALIVE report.
        /// </summary>
        private int heartBeatDelay;
        private bool started;

        /// <summary>
        /// Set in NotifyStart only when the client service is registered; NotifyStop subtracts it
        /// from the current time to get the run duration.
        /// </summary>
        private DateTime startTime;

        // Touch Capacity
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        static extern int GetSystemMetrics(int nIndex);
        /// <summary>
        /// Index passed to GetSystemMetrics to read the maximum number of touch points the system
        /// supports.
        /// </summary>
        private const int SM_MAXIMUMTOUCHES = 95;
        // -end- Touch Capacity

        protected IIFWServicesLocator m_refServicesLocator;
        public virtual IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            protected set
            {
                IIFWServicesLocator oldRef = m_refServicesLocator;
                if (oldRef != value)
                {
                    m_refServicesLocator = value;
                }
            }
        }

        /// <summary>
        /// Sent as the text of the STOP report and reset to null afterwards, so each stop must set
        /// it again.
        /// </summary>
        protected string m_refStopSource; // player, studio
        public virtual string StopSource
        {
            get { return m_refStopSource; }
            set
            {
                var oldRef = m_refStopSource;
                if (oldRef != value)
                {
                    m_refStopSource = value;
                }
            }
        }

        #endregion

        #region Construction/Destruction

        /// <param name="heartBeatDelay">seconds</param>
        public IFWDefaultMonitoringService(IIFWServicesLocator refServiceLocator, int heartBeatDelay)
        {
            ServicesLocator = refServiceLocator;
            this.heartBeatDelay = heartBeatDelay;
        }


        #endregion Construction/Destruction

        #region Methods

        /// <summary>
        /// Start the monitoring
        /// </summary>
        public void Start()
        {
            if (!started)
            {
                started = true;

                NotifyStart();

                // A delay of zero or less disables heartbeats, so only RUNNING and STOP are sent.
                if (heartBeatDelay > 0)
                {
                    // A due time of 0 fires the first ALIVE immediately, then every
                    // heartBeatDelay*1000 ms; for example, 60 gives 60000 ms. The callback runs on
                    // a thread-pool thread.
                    heartBeatTimer = new Timer(OnTimerEllapsed, null, 0, heartBeatDelay * 1000);
                }
            }
        }

        /// <summary>
        /// Stop the monitoring
        /// </summary>
        public void Stop()
        {
            if (started)
            {
                started = false;

                // Stop timer
                if (heartBeatTimer != null)
                { heartBeatTimer.Dispose(); heartBeatTimer = null; }

                NotifyStop();
            }
        }

        /// <summary>
        /// Send Report to IFS server component
        /// </summary>
        /// <param name="strAction"></param>
        /// <param name="nValueInt"></param>
        /// <param name="strValueString"></param>
        /// <param name="bOnlyForFreeUsers"></param>
        public void SendIFSReport(string strAction, int nValueInt, string strValueString, bool bOnlyForFreeUsers = false)
        {
            // With bOnlyForFreeUsers false, the report goes out whenever the client service is
            // registered; with it true, it is sent only when the license service exists and its
            // edition is FREE.
            if (!bOnlyForFreeUsers || (bOnlyForFreeUsers && IFWLicenseService.Instance != null && IFWLicenseService.Instance.EditionLevel == "FREE"))
            {
                // Unlike the Notify methods, this checks for a null locator, so it does nothing
                // before a locator is set.
                if (this.ServicesLocator != null && this.ServicesLocator.HasService<IIFSClientService>())
                {
                    this.ServicesLocator.Resolve<IIFSClientService>().SendReport(strAction, nValueInt, strValueString);
                }
            }
        }

        /// <summary>
        /// Reminder
        /// </summary>
        /// <param name="stateInfo"></param>
        public void OnTimerEllapsed(object stateInfo)
        {
            // Called from the timer's thread-pool thread, so the logger and client service are
            // reached off the UI thread.
            NotifyIsAlive();
        }

        /// <summary>
        /// Notifies the monitoring server that the state is RUNNING
        /// </summary>
        private void NotifyStart()
        {
            if (this.ServicesLocator.HasService<IIFSClientService>())
            {
                IIFSClientService refMonitoringServer = this.ServicesLocator.Resolve<IIFSClientService>();

                // Log
                IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "State is RUNNING");

                // IFS monitoring identifier
                refMonitoringServer.LicenseId = IFWLicenseService.Instance.LicenseId;
                // The ids are copied again before each report, so every report carries the license
                // service's ids at the time it is sent.
                refMonitoringServer.UserId = IFWLicenseService.Instance.UserId;

                string touchCapacity = ComputeTouchCapacities();

                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, touchCapacity);

                startTime = DateTime.Now;
                // The string value carries the touch description, e.g. "Touch points:10" or "No
                // Touch screen".
                refMonitoringServer.SendReport("RUNNING", -666, touchCapacity);
            }
        }

        private System.String ComputeTouchCapacities()
        {
            // Windows is asked for the touch-point count only when WPF lists a touch tablet
            // device; otherwise a fixed text is returned.
            if (HasTouchInput())
            {
                return "Touch points:" + GetSystemMetrics(SM_MAXIMUMTOUCHES);
            }
            else
            {
                return "No Touch screen";
            }
        }
        private System.Boolean HasTouchInput()
        {
            // Any device of type Touch counts; a tablet device of another type does not.
            return Tablet.TabletDevices.Cast<TabletDevice>().Any(tabletDevice => tabletDevice.Type == TabletDeviceType.Touch);
        }

        /// <summary>
        /// Notifies the monitoring server that the state is STOP
        /// </summary>
        private void NotifyStop()
        {
            if (this.ServicesLocator.HasService<IIFSClientService>())
            {
                IIFSClientService refMonitoringServer = this.ServicesLocator.Resolve<IIFSClientService>();

                // Log
                IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "State is STOP");

                // IFS monitoring identifier
                refMonitoringServer.LicenseId = IFWLicenseService.Instance.LicenseId;
                refMonitoringServer.UserId = IFWLicenseService.Instance.UserId;

                var duration = (DateTime.Now - startTime);
                // The duration is truncated to whole seconds, e.g. 90.7 s is sent as 90.
                refMonitoringServer.SendReport("STOP", (int)duration.TotalSeconds, StopSource);

                // Cleared so the next stop reports null unless a new source is set.
                StopSource = null;
            }
        }

        /// <summary>
        /// Notifies the monitoring server that the state is ALIVE
        /// </summary>
        private void NotifyIsAlive()
        {
            if (this.ServicesLocator.HasService<IIFSClientService>())
            {
                IIFSClientService refMonitoringServer = this.ServicesLocator.Resolve<IIFSClientService>();

                // Log
                IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "State is ALIVE");

                // IFS monitoring identifier
                refMonitoringServer.LicenseId = IFWLicenseService.Instance.LicenseId;
                refMonitoringServer.UserId = IFWLicenseService.Instance.UserId;

                // The ALIVE value is the configured period, not the elapsed running time.
                refMonitoringServer.SendReport("ALIVE", heartBeatDelay, null);
            }
        }

        #endregion Methods
    }
}
