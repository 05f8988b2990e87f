/*
 * Collects analytics events for a presentation, adds user, license, device, application and timing
 * fields to each one, and passes it to a background handler thread for delivery.
 * InitExperienceListening decides once whether analytics are available: the player must not be in
 * HTML5 play mode, and the edition must not be "FREE" unless the product name contains "Composer".
 * When they are available, it starts the handler thread. If the presentation also carries an
 * "EnterpriseAnalytics" contract, it sends ExperienceStarted and SceneEntered and follows screen
 * changes. Three stopwatches time the experience, the scene and the session, and their whole
 * seconds go into the matching stop events. Every event passes through SendRecord, which drops it
 * when analytics are unavailable or paused, or when it is a navigation record and navigation
 * tracking is off.
 */
namespace SellaNex.Presentation.Services
{
    using SellaNex.Common;
    using SellaNex.Diagnostics;
    using SellaNex.Helpers;
    using SellaNex.Interfaces;
    using SellaNex.Licensing;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using SellaNex.Presentation.Visuals.Presentation;
    using System.Threading;
    using System.IO;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using SellaNex.Presentation.Model.Services;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Visuals.Screen;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Model.Contracts;
    using SellaNex.Presentation.Model.Visuals;

    /// <summary>
    /// Holds a public list of analytics records that starts out empty.
    /// </summary>
    public class AnalyticsRecords
    {
        public List<IxreLio.AnalyticsRecord> Records = new List<IxreLio.AnalyticsRecord>();
    }

    public class EnterpriseAnalyticsService : IEnterpriseAnalyticsServices, IIFWService, IDisposable
    {
        #region Fields
        /// <summary>
        /// A change to a different value first closes the previous session, if there was one, by
        /// sending SessionStopped with its elapsed whole seconds. It then opens the new session if
        /// the new value is non-empty. Assigning the same value does nothing, and assigning null or
        /// an empty string only closes the session.
        /// </summary>
        public string SessionId { 
            get {
                return m_strSessionId;
            }
            set
            {
                if (m_strSessionId != value)
                {
                    if (!string.IsNullOrEmpty(m_strSessionId))
                    {
                        // stop session timer
                        m_refSessionWatch.Stop();
                        // send SessionStopped Event
                        SendRecord(new Dictionary<string, object>()
                            {
                                { "EventName", "SessionStopped" },
                                { "SessionId", m_strSessionId },
                                { "ElapsedTime", (int)m_refSessionWatch.Elapsed.TotalSeconds }
                            }
                        , false);
                    }
                    // The assignment sits between the two events because SendRecord stamps
                    // SessionId from this property, so SessionStopped carries the old id and
                    // SessionStarted carries the new one.
                    m_strSessionId = value;
                    if (!string.IsNullOrEmpty(m_strSessionId))
                    {
                        // start session timer
                        m_refSessionWatch.Restart();
                        // send SessionStarted Event
                        SendRecord(new Dictionary<string, object>()
                        {
                            { "EventName", "SessionStarted" },
                            { "SessionId", m_strSessionId }
                        }
                        , false);
                    }
                }
            }
        }

        // used to measure the time spent on a scene
        protected Stopwatch m_refSceneWatch = new Stopwatch();
        /// <summary>
        /// Restarted when an analytics experience starts listening and stopped in
        /// DisposeExperienceListening, where its elapsed seconds go into ExperienceStopped.
        /// </summary>
        protected Stopwatch m_refExperienceWatch = new Stopwatch();
        /// <summary>
        /// Restarted by each new non-empty SessionId and stopped when that session is replaced or
        /// cleared.
        /// </summary>
        protected Stopwatch m_refSessionWatch = new Stopwatch();

        private bool m_bPaused = false;
        /// <summary>
        /// Set by Pause and cleared by Resume; while it is true, SendRecord discards every record,
        /// including navigation records.
        /// </summary>
        public bool Paused
        {
            get
            {
                return m_bPaused;
            }
        }

        /// <summary>
        /// When false, which is the default, SendRecord drops records flagged as navigation logs,
        /// such as SceneEntered and SceneLeft. The scene stopwatch keeps running regardless.
        /// </summary>
        public bool EnableSceneNavigationDataTracking { get; set; }

        protected PresentationVM m_refPresentationVM;
        protected string m_strCurrentExperienceName = null;
        protected AnalyticsClientThreadHandler m_refThreadClientHandler;
        protected Thread m_refThread;
        private string m_strSessionId;
        /// <summary>
        /// Stays false until InitExperienceListening sets it, so SendRecord and Dispose do nothing
        /// before initialization.
        /// </summary>
        protected bool m_bAreAnalyticsAvailable = false;

        #endregion

        #region Constructors
        /// <summary>
        /// Only stores the locator; no thread starts and no record is sent until
        /// InitExperienceListening runs.
        /// </summary>
        public EnterpriseAnalyticsService(IIFWServicesLocator servicesLocator)
        {
            ServicesLocator = servicesLocator;
        }
        #endregion

        #region IEnterpriseAnalyticsServices implementation

        public void InitExperienceListening(PresentationVM refPresentation)
        {
            m_refPresentationVM = refPresentation;
            // Stays false when the view model or its runtime service is missing, and availability
            // then depends only on edition and product name. For example, a "FREE" edition with a
            // product name containing "Composer" is enabled, while a "FREE" edition with any other
            // product name is not.
            bool isInHTML5 = false;
            if (m_refPresentationVM != null && m_refPresentationVM.ServicesLocator != null && m_refPresentationVM.ServicesLocator.HasService<IIFWRuntimeService>())
            {
                isInHTML5 = m_refPresentationVM.ServicesLocator.Resolve<IIFWRuntimeService>().IsInHTML5PlayMode;
            }
            // enable analytics if it's not HTML5 and if it's not a FREE license or in composer mode
            m_bAreAnalyticsAvailable = (!isInHTML5
                && (IFWLicenseService.Instance.EditionLevel != "FREE" || IFWApplicationDetails.ProductName.Contains("Composer")));

            // start connection/disconnection watcher thread
            if (m_bAreAnalyticsAvailable)
            {
                // The handler must exist before the first SendRecord below, because SendRecord
                // pushes every accepted record into it.
                m_refThreadClientHandler = new AnalyticsClientThreadHandler();
                m_refThread = new Thread(new ThreadStart(m_refThreadClientHandler.Run));
                m_refThread.Start();

                // start experience & scene duration watch
                if (m_refPresentationVM != null && IsAnalyticsExperience())
                {
                    m_refExperienceWatch.Restart();
                    SendRecord(new Dictionary<string, object>()
                        {
                            { "EventName", "ExperienceStarted" }
                        }
                    , false);

                    m_refPresentationVM.CurrentScreenChanged += OnCurrentScreenChanged;
                    // A screen that is already current produces no CurrentScreenChanged event, so
                    // its SceneEntered is sent here as a navigation record.
                    if (m_refPresentationVM.CurrentScreen != null)
                    {
                        m_refSceneWatch.Restart();
                        SendRecord(new Dictionary<string, object>()
                            {
                                { "EventName", "SceneEntered"},
                            }
                        , true);
                    }
                }
            }            
        }

        public void Pause()
        {
            if (!m_bPaused)
            {
                // LoggingPaused is sent before the flag is set, because SendRecord drops
                // everything once Paused is true.
                SendRecord(new Dictionary<string, object>()
                {
                    { "EventName", "LoggingPaused" }
                }
                , false);
                m_bPaused = true;
            }
        }

        public void Resume()
        {
            if (m_bPaused)
            {
                // The flag is cleared before sending, so that LoggingResumed itself gets through
                // SendRecord.
                m_bPaused = false;
                SendRecord(new Dictionary<string, object>()
                {
                    { "EventName", "LoggingResumed" }
                }
                , false);
            }
        }


        /// <summary>
        /// Applies the three drop checks, then builds an AnalyticsRecord from the caller's entries,
        /// stamps the common fields and queues the result on the handler thread. It requires
        /// InitExperienceListening to have enabled analytics, which also guarantees that the
        /// handler exists.
        /// </summary>
        public void SendRecord(Dictionary<string, object> record, bool bIsNavigationLog)
        {
            // can't use analytics, exit
            if (!m_bAreAnalyticsAvailable)
                return;

            // logging paused, exit
            if (m_bPaused)
                return;

            // Navigation data tracking is disabled, exit
            if (bIsNavigationLog && !EnableSceneNavigationDataTracking)
                return;

            // The fields below are assigned through the indexer, so they replace same-named caller
            // entries. ExperienceName and SceneName are the exceptions: they are only added when
            // missing, which lets callers such as the SceneLeft senders supply them explicitly.
            IxreLio.AnalyticsRecord refServicesRecord = new IxreLio.AnalyticsRecord(record);
            // A missing or empty EventName is stored as the literal text "null".
            if (!refServicesRecord.ContainsKey("EventName") || string.IsNullOrEmpty(refServicesRecord["EventName"].ToString()))
            {
                refServicesRecord["EventName"] = "null";
            }
            refServicesRecord["UserId"] = IFWLicenseService.Instance.UserId.ToString();
            refServicesRecord["CreatorId"] = IFWLicenseService.Instance.GetCurrentExperienceCreator();
            refServicesRecord["LicenseId"] = IFWLicenseService.Instance.LicenseId.ToString();

            refServicesRecord["DeviceName"] = Environment.MachineName;
            refServicesRecord["Application"] = GetCompleteApplicationName();
            refServicesRecord["ApplicationVersion"] = GetApplicationVersion();
            refServicesRecord["OS"] = "Windows";
            // GetOSVersion runs its WMI query again for every record that reaches this point.
            refServicesRecord["OSVersion"] = GetOSVersion();

            // This is Unix time in milliseconds; for example, 1970-01-01 00:00:01 UTC gives 1000.
            long nowms = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds;
            refServicesRecord["Timestamp"] = nowms;
            if (TimeZoneInfo.Local != null)
            {
                // The offset is in minutes at the current instant, so UTC+02:00 gives 120 and
                // UTC-05:00 gives -300.
                refServicesRecord["TimezoneOffset"] = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes;
            }

            if (!refServicesRecord.ContainsKey("ExperienceName"))
            {
                // This can be null when no naming service or presentation model is available.
                refServicesRecord["ExperienceName"] = GetCurrentExperienceName();
            }
            if (!refServicesRecord.ContainsKey("SceneName"))
            {
                // SceneName is left out entirely, rather than set to null, when there is no
                // navigation service or the name is empty.
                string strSceneName = GetCurrentSpaceName();
                if (!string.IsNullOrEmpty(strSceneName))
                {
                    refServicesRecord["SceneName"] = strSceneName;
                }
            }

            if (!string.IsNullOrEmpty(SessionId))
            {
                refServicesRecord["SessionId"] = SessionId;
            }

            // Delivery happens on the handler thread; this call only hands the record over.
            m_refThreadClientHandler.PushRecord(refServicesRecord);
        }

        #endregion

        #region other public methods

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// Removes the monitored event
        /// </summary>
        public void Dispose()
        {
            // if analytics are not used, no need to remove handlers
            if (!m_bAreAnalyticsAvailable)
                return;

            // The closing records are sent first, while the handler still exists to take them.
            DisposeExperienceListening();

            // Stop analytics thread
            Thread.Sleep(200);
            if (m_refThreadClientHandler != null)
            {
                m_refThreadClientHandler.Stop();
                m_refThreadClientHandler = null;
            }
            if (m_refThread != null)
            {
                m_refThread.Abort();
                m_refThread = null;
            }
        }

        /// <summary>
        /// Requires m_refPresentationVM to be non-null; both callers check this first.
        /// </summary>
        protected bool IsAnalyticsExperience()
        {
            return m_refPresentationVM.GetSharedContractByDomain("EnterpriseAnalytics") != null;
        }

        /// <summary>
        /// Unsubscribes first so that no further scene events arrive. It then ends the session,
        /// reports the current scene and finally reports the experience. Each closing record goes
        /// through SendRecord, so all of them are dropped while paused, and SceneLeft is also
        /// dropped when navigation tracking is off.
        /// </summary>
        protected void DisposeExperienceListening()
        {
            if (m_refPresentationVM != null && IsAnalyticsExperience())
            {
                m_refPresentationVM.CurrentScreenChanged -= OnCurrentScreenChanged;

                // end session
                if (!string.IsNullOrEmpty(SessionId))
                {
                    // Going through the setter sends SessionStopped with the session's elapsed
                    // time.
                    SessionId = null;
                }
                
                if (m_refPresentationVM.CurrentScreen != null)
                {
                    // stop scene chrono
                    m_refSceneWatch.Stop();
                    // send SceneLeft Event
                    SendRecord(new Dictionary<string, object>()
                        {
                            { "EventName", "SceneLeft"},
                            { "SceneName", m_refPresentationVM.CurrentScreen.Name},
                            { "ElapsedTime", (int)m_refSceneWatch.Elapsed.TotalSeconds }
                        }
                    , true);
                }

                // stop experience chrono
                m_refExperienceWatch.Stop();

                // send experience stopped record
                SendRecord(new Dictionary<string, object>()
                        {
                            { "EventName", "ExperienceStopped" },
                            { "ElapsedTime", (int)m_refExperienceWatch.Elapsed.TotalSeconds }
                        }
                    , false);

                // Cleared only after ExperienceStopped, so that record still carries the cached
                // name; the next lookup resolves the name again.
                m_strCurrentExperienceName = null;
            }
        }

        #endregion

        #region EventHandlers callbacks

        /// <summary>
        /// For a move from scene A to scene B, this sends SceneLeft with A's name and the seconds
        /// spent on A, then restarts the stopwatch and sends SceneEntered. The old name is given
        /// explicitly, while SendRecord fills in the new one from the navigation service.
        /// </summary>
        protected void OnCurrentScreenChanged(object sender, IFWPropertyChangedEventArgs<ScreenVM> args)
        {
            if (args.OldValue != null)
            {
                // stop scene chrono
                m_refSceneWatch.Stop();
                // send SceneLeft Event
                SendRecord(new Dictionary<string, object>()
                        {
                            { "EventName", "SceneLeft"},
                            { "SceneName", args.OldValue.Name},
                            { "ElapsedTime", (int)m_refSceneWatch.Elapsed.TotalSeconds }
                        }
                , true);
            }

            if (args.NewValue != null)
            {
                // start new scene chrono
                m_refSceneWatch.Restart();

                // The SceneName parameter will be added by the SendRecord method
                // send SceneEntered Event
                SendRecord(new Dictionary<string, object>()
                    {
                        { "EventName", "SceneEntered"},
                    }
                , true);
            }
        }

        #endregion

        /// <summary>
        /// Caches the first non-null name it finds. While the naming service or its model is
        /// missing, it returns null and tries again on the next call.
        /// </summary>
        public string GetCurrentExperienceName()
        {
            if (m_strCurrentExperienceName == null && ServicesLocator.HasService<IPlayerNamingService>())
            {
                IPlayerNamingService namingService = ServicesLocator.Resolve<IPlayerNamingService>();
                if (namingService.CurrentPresentationModel != null)
                {
                    m_strCurrentExperienceName = namingService.CurrentPresentationModel.Name;
                }
            }
            return m_strCurrentExperienceName;
        }

        /// <summary>
        /// Returns null when no navigation service is registered.
        /// </summary>
        protected string GetCurrentSpaceName()
        {
            if (ServicesLocator.HasService<IPlayerNavigationService>())
            {
                IPlayerNavigationService navigationService = ServicesLocator.Resolve<IPlayerNavigationService>();
                return navigationService.GetCurrentSpaceName();
            }
            return null;
        }

        public string GetCompleteApplicationName()
        {
            string appName = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.ApplicationName;
            // Any configured name containing "Player" maps to "PlayerForWindows"; every other
            // name, whatever it is, maps to "Composer".
            if (appName.Contains("Player"))
                return "PlayerForWindows";
            else
                return "Composer";
        }

        public string GetApplicationVersion()
        {
            // This is the version of the assembly that contains this class, in
            // major.minor.build.revision form.
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public string GetTelveFenVersion()
        {
            return IFWApplicationDetails.ProductVersion;
        }

        public string GetOSVersion()
        {
            // "Unknown" is kept when WMI returns no operating system row or when both lookups
            // fail.
            string osVersionDetails = "Unknown";
            try
            {
                try
                {
                    // Takes the Caption of the first Win32_OperatingSystem instance.
                    var availableOS = (
                        from x in new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem")
                                                                 .Get()
                                                                 .OfType<ManagementObject>()
                        select x.GetPropertyValue("Caption")
                     ).FirstOrDefault();
                    if (availableOS != null)
                    {
                        osVersionDetails = availableOS.ToString();
                    }
                }
                catch
                {
                    // If we can't get the friendly name, fall back to the version stored in the environment
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Could not get \"friendly\" OS version. Trying to get the one stored in the Environment.", IFWLogPriority.High);
                    // If the WMI query throws, the environment's version string is used instead.
                    osVersionDetails = Environment.OSVersion.VersionString;
                }

                // remove the company name
                if (osVersionDetails.StartsWith("Microsoft"))
                {
                    // For example, "Microsoft Windows 10 Pro" becomes "Windows 10 Pro". Replace
                    // removes every occurrence of the word, not only the leading one.
                    osVersionDetails = osVersionDetails.Replace("Microsoft", "").Trim();
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Could not get any OS version.", ex, IFWLogPriority.High);
            }

            return osVersionDetails;
        }

        /// <summary>
        /// This is the static, model-level counterpart of IsAnalyticsExperience. It is true when
        /// any contract's Domain equals "EnterpriseAnalytics", and false for a null model or null
        /// Contracts.
        /// </summary>
        public static bool CheckAnalyticsNeeded(PresentationModel refPresentationModel)
        {
            if(refPresentationModel != null && refPresentationModel.Contracts != null)
            {
                return (refPresentationModel.Contracts.Where(item => item.Domain == "EnterpriseAnalytics").Count() > 0);
            }
            else
            {
                return false;
            }
        }

        // if no data transfer process is running (e.g. after a crash of another instance), this method starts one that transfers and purges the pending data
        public static void PurgePendingData()
        {
            Process[] processes = Process.GetProcessesByName("TelveFenDataTransfer");
            // A transfer process is launched only when no process named TelveFenDataTransfer is
            // running.
            if(processes.Count() == 0)
            {
                // The executable is expected in the same folder as the current process's main
                // module.
                string telveFenExeAssemblyPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                string telveFenDataTransferLocation = Path.Combine(telveFenExeAssemblyPath, "TelveFenDataTransfer.exe");
                ProcessStartInfo processStartInfo = new ProcessStartInfo(telveFenDataTransferLocation, "");
                processStartInfo.Arguments = "/agent-start /purge-pending";
                
                // target the integration environment if configured
                bool bIsDevEnvironment = false;
                IFWApplicationConfiguration config = IFWApplicationConfiguration.GetConfig();
                if(config != null && config.TelveFenServerConfiguration != null && !string.IsNullOrEmpty(config.TelveFenServerConfiguration.McUrl))
                {
                    // A server URL containing "integration" adds the " /integration" switch, which
                    // gives "/agent-start /purge-pending /integration".
                    bIsDevEnvironment = config.TelveFenServerConfiguration.McUrl.Contains("integration");
                }

                if(bIsDevEnvironment)
                {
                    processStartInfo.Arguments += " /integration";
                }

                // Failures while starting the process or waiting for it to become idle are logged
                // and not rethrown.
                try
                {
                    Process refDataTransferProcess = Process.Start(processStartInfo);
                    refDataTransferProcess.WaitForInputIdle();
                }
                catch(Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Fail to start " + telveFenDataTransferLocation + " purge data process.", ex, IFWLogPriority.High);
                }
            }
        }
    }
}
