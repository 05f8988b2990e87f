using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SellaNex.Converters;
using SellaNex.Events;
using SellaNex.Extensibility;
using SellaNex.Extensibility.PlugIns;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Network.Datasets;
using SellaNex.Network.Services;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Settings;
using System.Text.RegularExpressions;
using SellaNex.Licensing;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Network;
using SellaNex.Monitoring;
using SellaNex.ServicesLocator.Interfaces.PlugIns;

namespace SellaNex.Common
{
    /// <summary>
    /// General class for an application. This abstract class is made to store
    /// useful informations for IFW which differ from the default concept of an application that
    /// is provided by .NET.
    /// </summary>
    public class IFWApplication : IFWTreeViewModel, IIFWServicesClient
    {
        #region Private constants

        private const string c_strGENERAL_LOGS = "General";
        private const string c_strWARNING_LOGS = "Warning";
        private const string c_strDEBUG_LOGS = "Debug";
        private const string c_strERROR_LOGS = "Error";

        #endregion

        #region Fields

        /// <summary>
        /// Assemblies loaded in the current domain, by full name.
        /// </summary>
        protected Dictionary<string, Assembly> m_dicAssemblies;

        /// <summary>
        /// File filters used to find plugin assemblies.
        /// </summary>
        protected static readonly string[] DefaultPluginsFilters;

        /// <summary>
        /// True when the application is exiting.
        /// </summary>
        protected bool m_bShuttingDown;

        /// <summary>
        /// Lock held on the session file.
        /// </summary>
        protected FileStream m_refSessionFileLock;

        /// <summary>
        /// Root instance of services.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        private string m_refApplicationUID;
        private string m_refDeviceUID;
        private string m_refOldDeviceUID;
        private IFWApplicationConfiguration m_refConfiguration;
        private string m_strApplicationDataPath;

        /// <summary>
        /// Whether this application has been rendered.
        /// </summary>
        protected bool m_refIsRendered;

        private PropertyInfo m_sNamePropertyInfo;
        private Dictionary<DispatcherOperation, Stopwatch> m_refCounters;

        private bool m_bIsMouseDisplayed = true;
        private string m_strCrashLogPath = "crash.log";
        private string m_strArchivedCrashLogPath = "crashes.log";
        private bool m_bHasToLogWarnings = true;
        private bool m_bHasToLogErrors = true;
        private bool m_bHasToLogDebugInfos = true;
        private bool m_bHasToLogGeneralInfos = true;

        #endregion

        #region Properties

        /// <summary>
        /// Root instance of services
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                if (!ReferenceEquals(m_refServicesLocator, value))
                {
                    m_refServicesLocator = value;
                    NotifyPropertyChanged("ServicesLocator");
                }
            }
        }

        /// <summary>
        /// Application unique identifier
        /// </summary>
        public string ApplicationUID
        {
            get { return m_refApplicationUID; }
            private set 
            { 
                m_refApplicationUID = value;
                NotifyPropertyChanged("ApplicationUID");
            }
        }

        /// <summary>
        /// Device unique identifier
        /// </summary>
        public string DeviceUID
        {
            get { return m_refDeviceUID; }
            private set
            {
                m_refDeviceUID = value;
                NotifyPropertyChanged("DeviceUID");
            }
        }

        /// <summary>
        /// Previous device unique identifier
        /// </summary>
        public string OldDeviceUID
        {
            get { return m_refOldDeviceUID; }
            private set
            {
                m_refOldDeviceUID = value;
                NotifyPropertyChanged("OldDeviceUID");
            }
        }

        /// <summary>
        /// Gets or sets whether mouse is displayed.
        /// </summary>
        public bool IsMouseDisplayed
        {
            get { return m_bIsMouseDisplayed; }
            set
            {
                var refOldValue = m_bIsMouseDisplayed;
                if (m_bIsMouseDisplayed != value)
                {
                    m_bIsMouseDisplayed = value;
                    HandleIsMouseDisplayedChanged(refOldValue, value);
                    NotifyPropertyChanged("IsMouseDisplayed");
                }
            }
        }

        /// <summary>
        /// Hides or shows the mouse cursor.
        /// </summary>
        /// <param name="bOldValue">Previous value.</param>
        /// <param name="bNewValue">New value.</param>
        private void HandleIsMouseDisplayedChanged(bool bOldValue, bool bNewValue)
        {
            // Setting OverrideCursor to null restores the normal cursor; Cursors.None hides it
            // across the whole application.
            Mouse.OverrideCursor = !bNewValue ? Cursors.None : null;
        }

        /// <summary>
        /// Gets or sets the application configuration
        /// </summary>
        public IFWApplicationConfiguration Configuration
        {
            get { return m_refConfiguration; }
            protected set { m_refConfiguration = value; }
        }

        /// <summary>
        /// Gets or sets the relative or complete path of crash log
        /// </summary>
        public string CrashLogPath
        {
            get { return m_strCrashLogPath; }
            set { m_strCrashLogPath = Environment.ExpandEnvironmentVariables(value); NotifyPropertyChanged("CrashLogPath"); }
        }

        /// <summary>
        /// Gets or sets the relative or complete path of archived crash log
        /// </summary>
        public string ArchivedCrashLogPath
        {
            get { return m_strArchivedCrashLogPath; }
            set { m_strArchivedCrashLogPath = Environment.ExpandEnvironmentVariables(value); NotifyPropertyChanged("ArchivedCrashLogPath"); }
        }

        /// <summary>
        /// Gets whether this IFW Application has previously crashed.
        /// </summary>
        public bool HasPreviouslyCrashed
        {
            get { return File.Exists(CrashLogPath); }
        }

        /// <summary>
        /// Gets whether this IFW Application has been unproperly closed.
        /// </summary>
        public bool HasUnproperlyExited
        {
            get { return CheckHasUnproperlyExited(); }
        }

        /// <summary>
        /// Is IFW has to log warnings
        /// </summary>
        public bool HasToLogWarnings
        {
            get { return m_bHasToLogWarnings; }
            set
            {
                var refOldValue = m_bHasToLogWarnings;
                if (m_bHasToLogWarnings != value)
                {
                    m_bHasToLogWarnings = value;
                    HandleHasToLogWarningsChanged(refOldValue, value);
                    NotifyPropertyChanged("HasToLogWarnings");
                }
            }
        }

        private void HandleHasToLogWarningsChanged(bool bOldValue, bool bNewValue)
        {
        }

        /// <summary>
        /// Is IFW has to log errors
        /// </summary>
        public bool HasToLogErrors
        {
            get { return m_bHasToLogErrors; }
            set
            {
                var refOldValue = m_bHasToLogErrors;
                if (m_bHasToLogErrors != value)
                {
                    m_bHasToLogErrors = value;
                    HandleHasToLogErrorsChanged(refOldValue, value);
                    NotifyPropertyChanged("HasToLogErrors");
                }
            }
        }

        private void HandleHasToLogErrorsChanged(bool bOldValue, bool bNewValue)
        {
        }

        /// <summary>
        /// Is IFW has to log debug infos
        /// </summary>
        public bool HasToLogDebugInfos
        {
            get { return m_bHasToLogDebugInfos; }
            set
            {
                var refOldValue = m_bHasToLogDebugInfos;
                if (m_bHasToLogDebugInfos != value)
                {
                    m_bHasToLogDebugInfos = value;
                    HandleHasToLogDebugInfosChanged(refOldValue, value);
                    NotifyPropertyChanged("HasToLogDebugInfos");
                }
            }
        }

        private void HandleHasToLogDebugInfosChanged(bool bOldValue, bool bNewValue)
        {
        }

        /// <summary>
        /// Is IFW has to log general infos
        /// </summary>
        public bool HasToLogGeneralInfos
        {
            get { return m_bHasToLogGeneralInfos; }
            set
            {
                var refOldValue = m_bHasToLogGeneralInfos;
                if (m_bHasToLogGeneralInfos != value)
                {
                    m_bHasToLogGeneralInfos = value;
                    HandleHasToLogGeneralInfosChanged(refOldValue, value);
                    NotifyPropertyChanged("HasToLogGeneralInfos");
                }
            }
        }

        private void HandleHasToLogGeneralInfosChanged(bool bOldValue, bool bNewValue)
        {
        }

        /// <summary>
        /// The path where app specific data will be stored.
        /// </summary>
        public string ApplicationDataPath
        {
            get { return m_strApplicationDataPath; }
            set
            {
                m_strApplicationDataPath = value;
                NotifyPropertyChanged("ApplicationDataPath");
            }
        }

        /// <summary>
        /// Gets or sets true if this application has been rendered.
        /// </summary>
        public bool IsRendered
        {
            get { return m_refIsRendered; }
            set
            {
                var refOldValue = m_refIsRendered;
                if (ValidateIsRenderedChange(refOldValue, value))
                {
                    m_refIsRendered = value;
                    HandleIsRenderedChanged(refOldValue, m_refIsRendered);
                    NotifyPropertyChanged("IsRendered");

                    RaiseIsRenderedChanged(refOldValue, m_refIsRendered);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event raised when IsRendered changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsRenderedChanged;

        /// <summary>
        /// Raises IsRenderedChanged event.
        /// </summary>
        /// <param name="refOldValue">Previous value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseIsRenderedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsRenderedChanged != null)
            {
                IsRenderedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the IsRendered change request.
        /// </summary>
        /// <param name="refOldValue">Previous value.</param>
        /// <param name="refRequestedValue">New value request.</param>
        /// <returns>True if new value setting is allowed, false otherwise.</returns>
        protected virtual bool ValidateIsRenderedChange(bool refOldValue, bool refRequestedValue)
        {
            // By default, only a real change is accepted, so the handler and events fire once per
            // transition.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles IsRendered changed.
        /// </summary>
        /// <param name="refOldValue">Previous value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleIsRenderedChanged(bool refOldValue, bool refNewValue)
        {

        }
        #endregion

        #region Merge Resource Request

        /// <summary>
        /// Event raised to request a resource merge.
        /// </summary>
        public event EventHandler MergeResourceRequest;

        /// <summary>
        /// Calls MergeResourceRequest
        /// </summary>
        public void RaiseMergeResourceRequest()
        {
            if (MergeResourceRequest != null)
            {
                MergeResourceRequest(this, new EventArgs());
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes plugin filters and the regex type converter.
        /// </summary>
        static IFWApplication()
        {
            DefaultPluginsFilters = new string[] { "IFW*.dll", "*SellaNex*.dll", "*Plugin*.dll" };
            // This registers a converter so Regex values can be converted from strings, for
            // example by SetParameters.
            TypeDescriptor.AddAttributes(typeof(Regex), new Attribute[] { new TypeConverterAttribute(typeof(IFWRegexTypeConverter)) });
        }

        /// <summary>
        /// Creates a new tree view model for this application Object.
        /// </summary>
        protected IFWApplication()
        {
            ServicesLocator = new IFWServicesLocator();
            // Configuration and the logger must come first, because every later step, including
            // session cleanup, writes through the logger registered here.
            InitializeConfiguration();

            // Old session temp folders are deleted before this session opens, so the new session's
            // folders are not removed.
            CleanSessionTempFolders();
            // The lock file is held with FileShare.None for the whole run.
            // CheckHasUnproperlyExited treats any other lock file that can still be opened as a
            // sign of an earlier session that ended without closing.
            OpenSession();

            // Add the Handler on UnhandledException event
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            m_dicAssemblies = new Dictionary<string, Assembly>();
            // Assemblies loaded before this handler is attached are never recorded, so the resolve
            // handler below cannot return them. Plug-ins are loaded later, in InitializeServices,
            // so they are recorded.
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomainOnAssemblyLoad;
            // The resolve handler reads m_dicAssemblies, so the dictionary must exist before
            // either handler is attached.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;

            // Example: with CommonApplicationData at C:\ProgramData, the result is
            // C:\ProgramData\<CompanyName>\<ProductFamily>\<ProductName>. Only the protected
            // constructor sets this path; the public constructor leaves it null.
            ApplicationDataPath = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                                IFWApplicationDetails.CompanyName, 
                                                                IFWApplicationDetails.ProductFamily, 
                                                                IFWApplicationDetails.ProductName));

            AddTreeEventHandler(IFWCommonEvents.CloseApplicationRequestedTreeEvent, new IFWTreeEventHandler(OnCloseApplicationRequested));

            // Services are initialized after the assembly handlers are attached, so plug-in
            // assemblies loaded here are recorded for resolution.
            InitializeServices();
            // The monitoring service only exists if InitializeNetworkServices registered it, so
            // StartMonitor must run after InitializeServices; otherwise it does nothing.
            StartMonitor();

            // Here, the ".Current" is null only when in C++ interaction.
            if (Application.Current != null)
            {
                Application.Current.Exit += OnApplicationExit;
            }
        }

        /// <summary>
        /// Creates a new tree view model for this application Object, with a given services locator.
        /// </summary>
        /// <param name="refServicesLocator">The services locator for this application.</param>
        public IFWApplication(IIFWServicesLocator refServicesLocator)
        {
            // A null locator is replaced with a new one, so ServicesLocator is never null after
            // construction.
            ServicesLocator = refServicesLocator;
            if (ServicesLocator == null)
            {
                ServicesLocator = new IFWServicesLocator();
            }
            InitializeConfiguration();

            CleanSessionTempFolders();
            OpenSession();

            // Add the Handler on UnhandledException event
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            m_dicAssemblies = new Dictionary<string, Assembly>();
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomainOnAssemblyLoad;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;

            AddTreeEventHandler(IFWCommonEvents.CloseApplicationRequestedTreeEvent, new IFWTreeEventHandler(OnCloseApplicationRequested));
            
            InitializeServices();
            StartMonitor();

            // Here, the ".Current" is null only when in C++ interaction.
            if (Application.Current != null)
            {
                Application.Current.Exit += OnApplicationExit;
            }
        }

        #endregion

        #region IIFWClient Implementation

        /// <summary>
        ///   Sets the given parameters
        /// </summary>
        /// <param name="dicParameters">
        ///   A dictionary containing the parameters to set.
        /// </param>
        public void SetParameters(Dictionary<string, string> dicParameters)
        {
            foreach (var kvp in dicParameters)
            {
                // Each key names a property on this object, and the value is given as a string for
                // conversion.
                IFWReflection.SetValueOfProperty(this, kvp.Key, kvp.Value);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sends the crash report to the server.
        /// </summary>
        /// <param name="crashInformations">The crash informations.</param>
        /// <param name="isAutomaticReport">If set to true, a automatic report is sent.</param>
        /// <param name="comment">The content.</param>
        public void SendCrashReport(IFWCrashInformations crashInformations, bool isAutomaticReport, string comment)
        {
            string ifxContent = null;
            // With no runtime file in the crash information, the content is taken from the runtime
            // service's current file instead.
            if (!string.IsNullOrEmpty(crashInformations.RuntimeFile))
            {
                try
                {
                    string tempFileName = crashInformations.RuntimeFile;
                    string recoveryFile = tempFileName + ".recovery";

                    // Having a RECOVERY FILE may mean that for a reason, we didnt reach the end of execution. 
                    // In this case, this file will contain our last and accurate layout
                    if (File.Exists(recoveryFile) && new FileInfo(recoveryFile).LastWriteTime > new FileInfo(tempFileName).LastWriteTime)
                    {
                        tempFileName = recoveryFile;
                    }

                    ifxContent = File.ReadAllText(tempFileName);
                }
                catch (Exception ex)
                {
                    // A read failure is logged, and the report is still sent with null layout
                    // content.
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to read IFX content", ex, IFWLogPriority.Medium);
                }
            }
            else
            {
                ifxContent = ReadRuntimeFileContent();
            }

            SendCrashReport(crashInformations, isAutomaticReport, comment, ifxContent);
        }

        /// <summary>
        /// Notifies that application is exiting.
        /// </summary>
        /// <remarks>This prevents a "CRASH" signal being sent if a crash is possible on exit.</remarks>
        public void NotifyExitState()
        {
            m_bShuttingDown = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes resources.
        /// </summary>
        public override void Dispose()
        {
            // Setting this flag first means any crash during teardown is classified as OnExit by
            // GenerateCrashInformationsFor.
            m_bShuttingDown = true;

            CloseSession();
            StopMonitor();

            if (m_dicAssemblies != null)
            {
                m_dicAssemblies.Clear();
            }

            // Propagate to descendants
            base.Dispose();
        }

        /// <summary>
        /// Starts monitoring service.
        /// </summary>
        protected void StartMonitor()
        {
            if (ServicesLocator.HasService<IIFWMonitoringService>())
            {
                var refMonitoringService = ServicesLocator.Resolve<IIFWMonitoringService>();
                refMonitoringService.Start();
            }
        }

        /// <summary>
        /// Stops monitoring service.
        /// </summary>
        protected void StopMonitor()
        {
            if(ServicesLocator.HasService<IIFWMonitoringService>())
            {
                var refMonitoringService = ServicesLocator.Resolve<IIFWMonitoringService>();
                refMonitoringService.Stop();
            }
        }
        
        /// <summary>
        /// Opens the session by locking session file.
        /// </summary>
        protected void OpenSession()
        {
            string strTempFile = Path.Combine(IFWFileHelper.GetPermanentTempDirectory(IFWApplicationDetails.ProductName), Path.GetRandomFileName() + ".lock");
            try
            {
                m_refSessionFileLock = File.Open(strTempFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            }
            catch(Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to create lock session file '" + strTempFile + "'.", ex, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Closes the session, releasing session file lock.
        /// </summary>
        protected void CloseSession()
        {
            if (m_refSessionFileLock != null)
            {
                string strFilePath = m_refSessionFileLock.Name;
                m_refSessionFileLock.Close();
                m_refSessionFileLock.Dispose();
                // The field is cleared so that a second call, from OnApplicationExit and then
                // Dispose, does nothing.
                m_refSessionFileLock = null;
                // The stream must be closed before the delete, or the FileShare.None lock would
                // make File.Delete fail.
                File.Delete(strFilePath);
            }
        }

        /// <summary>
        /// Checks if this IFW app has been unproperly closed in previous session.
        /// </summary>
        /// <returns>True if previous session has been unproperly closed, false otherwise.</returns>
        protected bool CheckHasUnproperlyExited()
        {
            // Every other lock file that can be opened for writing belongs to a session that is no
            // longer running. That file is deleted, and the method returns true at the first such
            // file. A file still held by a live process throws and is skipped. Because stale locks
            // are deleted as they are found, a second call may return false.
            string[] lockFiles = Directory.GetFiles(IFWFileHelper.GetPermanentTempDirectory(IFWApplicationDetails.ProductName), "*.lock");
            foreach (var strLockFile in lockFiles)
            {
                // Ignores our own lock
                if (m_refSessionFileLock == null || m_refSessionFileLock.Name != strLockFile)
                {
                    try
                    {
                        // Try to lock write
                        FileStream lockFile = File.Open(strLockFile, FileMode.Append, FileAccess.Write);
                        lockFile.Close();
                        lockFile.Dispose();

                        File.Delete(strLockFile);

                        return true;
                    }
                    catch (Exception)
                    {
                        // can't access file, so another session is running
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Cleans session temporary folders.
        /// </summary>
        protected void CleanSessionTempFolders()
        {
            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Cleaning session folders...");

            var lstSessionFolders = IFWFileHelper.GetSessionTempDirectories();
            if ((lstSessionFolders != null) && lstSessionFolders.Any())
            {
                foreach (var strFolderPath in lstSessionFolders)
                {
                    try
                    {
                        Directory.Delete(strFolderPath, true);
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Unable to delete old temp directory " + strFolderPath + " : " +
                                    ex.Message + " / " + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes configuration, logger and device identifiers.
        /// </summary>
        protected virtual void InitializeConfiguration()
        {
            // INIT CONFIGURATON
            Configuration = IFWApplicationConfiguration.GetConfig();

            // INIT LOGGER
            if (Configuration != null)
            {
                IsMouseDisplayed = Configuration.IsMouseDisplayed;
                // ConsoleLogs is matched by case-insensitive substring, so a value such as
                // "warning,error" turns on both of those flags. A null ConsoleLogs would throw
                // here.
                HasToLogWarnings = Configuration.ConsoleLogs.ToLowerInvariant().Contains(c_strWARNING_LOGS.ToLowerInvariant());
                HasToLogErrors = Configuration.ConsoleLogs.ToLowerInvariant().Contains(c_strERROR_LOGS.ToLowerInvariant());
                HasToLogDebugInfos = Configuration.ConsoleLogs.ToLowerInvariant().Contains(c_strDEBUG_LOGS.ToLowerInvariant());
                HasToLogGeneralInfos = Configuration.ConsoleLogs.ToLowerInvariant().Contains(c_strGENERAL_LOGS.ToLowerInvariant());

                // These setters expand environment variables, so a value like %TEMP%\crash.log
                // becomes an absolute path.
                CrashLogPath = Configuration.CrashLogPath;
                ArchivedCrashLogPath = Configuration.ArchivedCrashLogPath;
            }

            // INIT SERVICES
            InitializeLogger();

            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Starting application initialization");

            //fill device UID and application UID
            try
            {
                // A failure here leaves DeviceUID and ApplicationUID null. The server client later
                // receives a null DeviceId.
                DeviceUID = IFWUIDHelper.GetDeviceID();
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Device ID is " + DeviceUID);
                ApplicationUID = GetApplicationUID();
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Application ID is " + ApplicationUID);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error getting Device ID", ex);
                IFWServerNotificationHelper.NotifyException(ServicesLocator, ex);
            }
        }

        /// <summary>
        /// Initializes plugins, user settings and network services.
        /// </summary>
        protected virtual void InitializeServices()
        {
            var refCallingAssembly = Assembly.GetEntryAssembly();
            if (refCallingAssembly != null)
            {
                var refName = Assembly.GetEntryAssembly().GetName();
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Running " + refName.Name + " " + refName.Version);
            }
			
            // We then initialize plugins
            InitializePlugins();

            InitializeUserSettings();
            InitializeNetworkServices();
        }

        /// <summary>
        /// Initializes logger.
        /// </summary>
        protected virtual void InitializeLogger()
        {
            if (ServicesLocator != null)
            {
                // Any logger already registered is replaced by a fresh multiplexer, so log entries
                // written before this point go to the old logger.
                ServicesLocator.Remove<IIFWLoggerService>(); // wipe IIFWLoggerService

                //sets the IIFWLoggerService loggerMultiplexer
                ServicesLocator.Add<IIFWLoggerService>(new SellaNex.ServicesLocator.Loggers.IFWLoggerMultiplexerService()); 
            }

        }

        /// <summary>
        /// Initializes plugins.
        /// </summary>
        protected virtual void InitializePlugins()
        {
            ServicesLocator.Add<IIFWPlugInsService>(new IFWPlugInsService(ServicesLocator));

            // GetCallingAssembly is the assembly of the method that called InitializePlugins. For
            // a derived class in another assembly, that changes the folder searched.
            var m_strPath = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);

            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Initializing plugins from " + m_strPath);
            IFWPlugInsHelper.LoadAssemblies(ServicesLocator, m_strPath, DefaultPluginsFilters);

            // If the path is empty, the Plugins suffix is not added, and the same empty path is
            // searched a second time.
            if(!String.IsNullOrEmpty(m_strPath))
            {
                m_strPath += @"\Plugins";
            }

            IFWPlugInsHelper.LoadAssemblies(ServicesLocator, m_strPath, DefaultPluginsFilters);
        }

        /// <summary>
        /// Initializes user setting.
        /// </summary>
        protected virtual void InitializeUserSettings()
        {
            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Initializing user settings...");

            var refSettingsService = new IFWUserSettingService(Application.Current);

            ServicesLocator.Add<IIFWUserSettingService>(refSettingsService);
        }

        /// <summary>
        /// Initializes network services.
        /// </summary>
        protected virtual void InitializeNetworkServices()
        {
            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Initializing network services...");
            
            // Default downloading network service (needed by other network services)
            if (!ServicesLocator.HasService<IIFWDownloaderService>())
            {
                ServicesLocator.Add<IIFWDownloaderService>(new IFWDownloaderService());
            }

            if (Configuration != null && Configuration.TelveFenServerConfiguration != null)
            {
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Initializing IFS client services...");
                var refIFSService = new IFSClientService(ServicesLocator, Configuration.TelveFenServerConfiguration);
                Dictionary<string, string> dicFallbackEnpoints = GetFallbackEndpoints();
                foreach (var kvp in dicFallbackEnpoints)
                {
                    refIFSService.AddFallbackEndpoint(kvp.Key, kvp.Value);
                }

                refIFSService.DeviceId = DeviceUID;

                try
                {
                    refIFSService.OldDeviceIds = IFWUIDHelper.GetOldDeviceIDs();
                }
                catch (Exception)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Unable to get old device IDs");
                }

                refIFSService.Version = IFWApplicationDetails.ProductVersion;
                ServicesLocator.Add<IIFSClientService>(refIFSService);

                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Initializing monitoring services...");
                var refMoninitoringService = new IFWDefaultMonitoringService(ServicesLocator, Configuration.MonitoringHeartBeat);
                ServicesLocator.Add<IIFWMonitoringService>(refMoninitoringService);

                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Initializing license services...");
                IFWLicenseService.Initialize(ServicesLocator);
                var value = GetOverrideLicensePath();
                // The true argument and the override paths go to the licence check. When the
                // virtual returns null, both paths are null.
                var checkResult = IFWLicenseService.Instance.CheckLicense(value != null ? value.Item1 : null, value != null ? value.Item2 : null, true);
                // License and user IDs are copied only when the check returns OK. Otherwise the
                // server client keeps its defaults until a crash report refreshes them.
                if (checkResult.ReturnCode == LicenseCheckCodes.OK)
                {
                    refIFSService.LicenseId = IFWLicenseService.Instance.LicenseId;
                    refIFSService.UserId = IFWLicenseService.Instance.UserId;
                }

                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Initializing auto-update services...");
                if (Configuration.TelveFenServerConfiguration.AutoUpdate != null && Configuration.TelveFenServerConfiguration.AutoUpdate.IsEnabled)
                {
                    var refAutoUpdateService = new Network.AutoUpdate.IFWAutoUpdateService(ServicesLocator, Configuration.TelveFenServerConfiguration.AutoUpdate);
                    refAutoUpdateService.StatusChanged += OnAutoUpdateStatusChanged;
                    refAutoUpdateService.RequestFailed += OnAutoUpdateRequestFailed;
                    refAutoUpdateService.DownloadFailed += OnAutoUpdateDownloadFailed;

                    ServicesLocator.Add<IIFWAutoUpdateService>(refAutoUpdateService);
                    refAutoUpdateService.Initialize();
                }

                // Unlike AutoUpdate, DataSets is not checked for null, so the configuration must
                // always provide it.
                if (Configuration.TelveFenServerConfiguration.DataSets.IsEnabled)
                {
                    IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Initializing data set services...");
                    var refDataSetsService = new IFWDatasetsService(ServicesLocator, Configuration.TelveFenServerConfiguration.DataSets);
                    ServicesLocator.Add<IIFWDatasetsService>(refDataSetsService);
                    refDataSetsService.StatusChanged += OnDatasetsStatusChanged;
                }
            }

            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Network services initialized");
        }

        /// <summary>
        /// Gets the list of fallback endpoints to use in order to contact php services in case IFS could not be reached.
        /// </summary>
        /// <returns>List of additional endpoints.</returns>
        protected virtual Dictionary<string, string> GetFallbackEndpoints()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Method used to check for a license root path and a license overriden path
        /// </summary>
        /// <returns>License path</returns>
        protected virtual Tuple<string, string> GetOverrideLicensePath()
        {
            return null;
        }

        /// <summary>
        /// Read file if we have a runtime service
        /// </summary>
        /// <returns></returns>
        protected virtual string ReadRuntimeFileContent()
        {
            // IFX content
            if (ServicesLocator == null)
            {
                return null;
            }

            try
            {
                string tempFileName = ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeFilePath;
                string recoveryFile = tempFileName + ".recovery";

                // Having a RECOVERY FILE may mean that for a reason, we didnt reach the end of execution. 
                // In this case, this file will contain our last and accurate layout
                if (File.Exists(recoveryFile) && new FileInfo(recoveryFile).LastWriteTime > new FileInfo(tempFileName).LastWriteTime)
                {
                    tempFileName = recoveryFile;
                }

                return File.ReadAllText(tempFileName); 
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to read IFX content", ex);
            }

            return null;
        }


        /// <summary>
        /// Sends the crash report to the server.
        /// </summary>
        /// <param name="crashInformations">The crash informations.</param>
        /// <param name="isAutomaticReport">If set to true, a automatic report is sent.</param>
        /// <param name="comment">The content.</param>
        /// <param name="ifxContent">The current layout.</param>
        protected virtual void SendCrashReport(IFWCrashInformations crashInformations, bool isAutomaticReport, string comment, string ifxContent)
        {
            if (ServicesLocator == null)
            {
                throw new Exception("No Services Locator defined");
            }

            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "State is CRASH");

            var ifsService = ServicesLocator.Resolve<IIFSClientService>();

            // Update license and user IDs
            ifsService.LicenseId = IFWLicenseService.Instance.LicenseId;
            ifsService.UserId = IFWLicenseService.Instance.UserId;

            // The Instance null check here comes after Instance has already been used on the two
            // lines above.
            var customerEmail = IFWLicenseService.Instance != null ? IFWLicenseService.Instance.CustomerEmail : string.Empty;

            ifsService.SendCrashReport(crashInformations.Id,
                                        crashInformations.CrashType,
                                        isAutomaticReport, 
                                        crashInformations.RunningTime,
                                        crashInformations.SystemVersion,
                                        crashInformations.SystemArch,
                                        crashInformations.Exception, 
                                        customerEmail + " Computer : " + crashInformations.ComputerName,
                                        comment, 
                                        crashInformations.ProductVersion,
                                        crashInformations.SystemInfos,
                                        ifxContent,
                                        crashInformations.Details);
        }

        /// <summary>
        /// Generate the CrashInformations object with the application's specifics SystemInfos.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <returns>The crash informations.</returns>
        protected virtual IFWCrashInformations GenerateCrashInformationsFor(Exception ex)
        {
            var refCrashInformations = IFWCrashLogHelper.GenerateCrashInformationsFor(ServicesLocator, ex);

            // A crash after NotifyExitState, Dispose or Application.Exit is reported as OnExit,
            // not as a normal crash.
            if (m_bShuttingDown)
            {
                refCrashInformations.CrashType = IFWCrashType.OnExit;
            }

            return refCrashInformations;
        }

        /// <summary>
        /// Called when the application exits.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The arguments.</param>
        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            m_bShuttingDown = true;
            CloseSession();
        }

        private string GetApplicationUID()
        {
            // The application ID depends only on the device ID and product title, so it stays the
            // same across restarts on the same device.
            return IFWHashHelper.GetHash(DeviceUID + IFWApplicationDetails.ProductTitle);
        }
 
        private void NotifyCrash(Exception e)
        {
            // Crash reports need the server client, which is registered only when the
            // configuration has a server section.
            if (ServicesLocator.HasService<IIFSClientService>())
            {
                try
                {
                    ServicesLocator.Resolve<IIFSClientService>();

                    var crashInformations = GenerateCrashInformationsFor(e);

                    string comment = null;

                    // The edition level only changes the comment text. Any edition other than FREE
                    // is sent as "Anonymous".
                    if (IFWLicenseService.Instance.EditionLevel == "FREE")
                    {
                        comment = "Automatic crash report";
                    }
                    // Anonymous
                    else
                    {
                        comment = "Anonymous";
                    }

                    SendCrashReport(crashInformations, true, comment);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Cannot set state to CRASH", ex, IFWLogPriority.Medium);
                }
            }
        }

        /// <summary>
        /// Handles IFWTreeEventHandler received by event path.
        /// </summary>
        /// <param name="source">Event sender.</param>
        /// <param name="args">Event args.</param>
        protected virtual void OnCloseApplicationRequested(IFWTreeViewModel source, IFWTreeEventArgs args)
        {
            Application.Current.Shutdown();
        }

        private void OnDatasetsStatusChanged(object sender, IFWPropertyChangedEventArgs<IFWDataSetsServiceStatus> args)
        {
            if (Application.Current != null)
            {
                // Service events may arrive on worker threads. The override is queued on the UI
                // dispatcher, and it is dropped when there is no WPF application.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    OnDatasetsStatusChangedOverride(sender, args);
                }));
            }
        }

        private void OnAutoUpdateRequestFailed(object sender, IFWNetworkRequestFailedEventArgs e)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    OnAutoUpdateRequestFailedOverride(sender, e);
                }));
            }
        }

        private void OnAutoUpdateStatusChanged(object sender, IFWPropertyChangedEventArgs<IFWAutoUpdateStatus> args)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    OnAutoUpdateStatusChangedOverride(sender, args);
                }));
            }
        }

        private void OnAutoUpdateDownloadFailed(object sender, IFWDownloadCompletedEventArgs args)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    OnAutoUpdateDownloadFailedOverride(sender, args);
                }));
            }
        }


        /// <summary>
        /// When an error occured during autoupdate process
        /// </summary>
        /// <param name="sender">the monitoring service</param>
        /// <param name="e">details</param>
        protected virtual void OnAutoUpdateDownloadFailedOverride(object sender, IFWDownloadCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Called when datasets status changes.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="args">Event args.</param>
        protected virtual void OnDatasetsStatusChangedOverride(object sender, IFWPropertyChangedEventArgs<IFWDataSetsServiceStatus> args)
        {

        }

        /// <summary>
        /// When a request failed to IFS/OPS during autoupdate process
        /// </summary>
        /// <param name="sender">the monitoring service</param>
        /// <param name="e">details</param>
        protected virtual void OnAutoUpdateRequestFailedOverride(object sender, IFWNetworkRequestFailedEventArgs e)
        {

        }

        /// <summary>
        /// When autoupdate status changes
        /// </summary>
        /// <param name="sender">the monitoring service</param>
        /// <param name="args">new value details</param>
        protected virtual void OnAutoUpdateStatusChangedOverride(object sender, IFWPropertyChangedEventArgs<IFWAutoUpdateStatus> args)
        {

        }

        /// <summary>
        /// Called when an unhandled exception is detected.
        /// </summary>
        /// <param name="sender">
        /// Event sender.
        /// </param>
        /// <param name="e">
        /// The exception informations.
        /// </param>
        protected virtual void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Unsubscribing first prevents re-entry if reporting the crash itself throws an
            // unhandled exception.
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;

            // The report is sent before the crash log is written. A failure inside NotifyCrash is
            // caught and logged there, so the log write below still happens.
            NotifyCrash(e.ExceptionObject as Exception);

            try
            {
                // A crash log file at CrashLogPath makes HasPreviouslyCrashed true on the next
                // start.
                IFWCrashLogHelper.WriteLog(ServicesLocator, CrashLogPath, GenerateCrashInformationsFor((Exception)e.ExceptionObject));
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error writing crash log", ex);
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Original (crash) exception was ", e.ExceptionObject as Exception);
            }
        }

        /// <summary>
        /// Resolve assembly if not found.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        /// <returns>
        /// Resolved assembly if not null.
        /// </returns>
        protected virtual Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly refValue = null;
            // The lookup uses the assembly's full display name. A request with a different
            // version, culture or key token returns null, and normal resolution continues.
            m_dicAssemblies.TryGetValue(args.Name, out refValue);
            return refValue;
        }

        /// <summary>
        /// Keep a trace of assemblies loaded.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The arguments.
        /// </param>
        protected virtual void CurrentDomainOnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            var refAssembly = args.LoadedAssembly;
            // The indexer overwrites the entry, so an assembly loaded twice under the same full
            // name keeps the latest instance.
            m_dicAssemblies[refAssembly.FullName] = refAssembly;
        }

        #endregion

        #region Dispatcher Hooks
        /// <summary>
        /// Initializes Dispatcher hooks.
        /// </summary>
        protected void InitDispatcherHooks()
        {
            // This reads a non-public Name property through reflection. If it is not found,
            // LogOperationEvent throws when an operation is present.
            m_sNamePropertyInfo = typeof(DispatcherOperation).GetProperty("Name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
            m_refCounters = new Dictionary<DispatcherOperation, Stopwatch>();

            if(Application.Current != null && Application.Current.Dispatcher != null)
            {
                DispatcherHooks hooks = Application.Current.Dispatcher.Hooks;
                hooks.OperationAborted += HandleOperationAborted;
                hooks.OperationCompleted += HandleOperationCompleted;
                hooks.OperationPosted += HandleOperationPosted;
                hooks.OperationPriorityChanged += HandleOperationPriorityChanged;
            }
        }

        /// <summary>
        /// Disposes Dispatcher hooks.
        /// </summary>
        protected void DisposeDispatcherHooks()
        {
            // This assumes Application.Current and its dispatcher exist, unlike
            // InitDispatcherHooks, which checks for them.
            DispatcherHooks hooks = Application.Current.Dispatcher.Hooks;
            hooks.OperationAborted -= HandleOperationAborted;
            hooks.OperationCompleted -= HandleOperationCompleted;
            hooks.OperationPosted -= HandleOperationPosted;
            hooks.OperationPriorityChanged -= HandleOperationPriorityChanged;
        }

        private void HandleDispatcherInactive(object sender, EventArgs e)
        {
        }

        private void HandleOperationAborted(object sender, DispatcherHookEventArgs e)
        {
            LogOperationEvent("Aborted", e.Operation);

            lock (m_refCounters)
            {
                if (m_refCounters.ContainsKey(e.Operation))
                {
                    m_refCounters.Remove(e.Operation);
                }
            }
        }

        private void HandleOperationCompleted(object sender, DispatcherHookEventArgs e)
        {
            Stopwatch refCounter = null;
            lock (m_refCounters)
            {
                if (m_refCounters.TryGetValue(e.Operation, out refCounter))
                {
                    m_refCounters.Remove(e.Operation);
                }
            }
            if (refCounter != null)
            {
                refCounter.Stop();
                LogOperationEvent("Completed " + refCounter.ElapsedMilliseconds + "ms", e.Operation);
            }
            else
            {
                LogOperationEvent("Completed", e.Operation);
            }
        }

        private void HandleOperationPosted(object sender, DispatcherHookEventArgs e)
        {
            var refCounter = new Stopwatch();
            // Counters are keyed by operation and removed on Completed or Aborted. An operation
            // that never raises either stays in the dictionary.
            lock (m_refCounters)
            {
                m_refCounters[e.Operation] = refCounter;
            }
            refCounter.Start();
            LogOperationEvent("Posted", e.Operation);
        }

        private void HandleOperationPriorityChanged(object sender, DispatcherHookEventArgs e)
        {
            LogOperationEvent("PriorityChanged", e.Operation);
        }

        private void LogOperationEvent(string eventName, DispatcherOperation operation)
        {
            var sAppendString = new StringBuilder();
            // The event name is padded to 32 characters and the priority to 16, so the log entries
            // line up in columns.
            sAppendString.AppendFormat("{0,-32}", eventName);
            if (operation != null)
            {
                var refViewValue = m_sNamePropertyInfo.GetValue(operation, new object[0]);
                // Only operations whose name contains "SellaNex" and not "Logger" are logged.
                // Logger operations are left out so that writing a log entry does not log its own
                // dispatcher work.
                if (!IsSellaNexOperation(refViewValue.ToString()))
                    return;
                sAppendString.AppendFormat("{0,-16}", operation.Priority);
                sAppendString.Append(refViewValue + " [" + operation.GetHashCode() + "]");
            }
            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, sAppendString.ToString());
        }

        private static bool IsSellaNexOperation(string name)
        {
            return name.Contains("SellaNex") && !name.Contains("Logger");
        }

        #endregion
    }
}
