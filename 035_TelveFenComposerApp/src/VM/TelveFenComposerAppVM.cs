/*
 * Bootstraps the composer application and routes its lifetime through a Shell. Initialization
 * registers a dispatcher invocation service, starts the remote-control service, builds a
 * multiplexed logger and queues extraction of the packaged HTML5 player into a per-session temp
 * directory. Setting Shell subscribes this view model to the shell's exit and update-window
 * events. Closing the main window is cancelled and turned into an exit request on the shell's
 * state manager. The shell's exit event later deletes the temp directory, clears Shell and shuts
 * the application down. When the main window first renders, this view model checks for an earlier
 * crash or bad exit, updates the FIRSTRUN/VERSION registry values, moves the state manager to
 * InitializingState and shows any update window that was requested too early.
 */
using System;
using System.Linq;
using SellaNex.Common;
using System.Windows;
using System.Windows.Threading;
using SellaNex.ServicesLocator.Loggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.Error;
using System.Reflection;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Services;
using SellaNex.Controls.Common.Media;
using SellaNex.Presentation.View;
using SellaNex.Composer.ViewModel;
using SellaNex.Composer.ViewModel.Services;
using SellaNex.Presentation.ViewModel.Services.RemoteControl;

using System.Collections.Generic;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network;
using SellaNex.Network.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.Presentation.Common.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Composer.Common.States.Arguments;
using SellaNex.Composer.Common.States;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using System.Diagnostics;
using System.ComponentModel;

namespace TelveFenComposerApp.VM
{
    /// <summary>
    /// Main application view model.
    /// </summary>
    public class TelveFenComposerAppVM : IFWApplication
    {
        #region Constants

        /// <summary>
        /// Window's argument to set the TelveFen's stereotype.
        /// </summary>
        public const string c_strStereotypeArgument = "/STEREOTYPE:";

        #endregion

        #region Members

        /// <summary>
        /// Logger multiplexer service.
        /// </summary>
        private IFWLoggerMultiplexerService m_refMultiplexerLoggerService;
        
        /// <summary>
        /// Console logger.
        /// </summary>
        private IFWConsoleLoggerService m_refConsoleLogger;

        /// <summary>
        /// Enterprise Library logger.
        /// </summary>
        private IFWEnterpriseLibraryLoggerService m_refEnterpriseLogger;

        /// <summary>
        /// The one update window open at a time. It is non-null only while the dialog is alive, and
        /// OnClosed_UpdateWindow sets it back to null.
        /// </summary>
        private AutoUpdateWindow m_refUpdateWindow;
        /// <summary>
        /// True only around the programmatic Close in OnHideUpdateWindowRequested, so that
        /// OnClosed_UpdateWindow does not resume the state manager for a hide the shell asked for.
        /// </summary>
        private bool m_bIgnoreUpdateWindowClose;
        /// <summary>
        /// Copied from AutoUpdateWindowVM.ClosedByUser each time the update window closes.
        /// </summary>
        private bool m_bHasBeenClosedByUser_UpdateWindow;
        /// <summary>
        /// Set when an update window is requested before the main window is rendered.
        /// HandleIsRenderedChanged reads it, clears it and replays the request.
        /// </summary>
        private bool m_bMustShowUpdateWindow_WhenMainWindowWillBeRendered;

        /// <summary>
        /// Field for Shell property.
        /// </summary>
        protected Shell m_refShell;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the composer view model.
        /// </summary>
        public Shell Shell
        {
            get => m_refShell;
            set
            {
                Shell refOldValue = m_refShell;

                // Assigning the instance already held is rejected here, so handlers are not
                // subscribed twice and no change notifications fire for a no-op set.
                if (ValidateShellChange(refOldValue, value))
                {
                    m_refShell = value;

                    // The events are rewired before anyone is notified, so ShellChanged listeners
                    // see a new shell that already reports to this view model.
                    HandleShellChanged(refOldValue, m_refShell);

                    /// -------------------------------------------------------------------------------
                    /// Notify
                    NotifyPropertyChanged("Shell");
                    RaiseShellChanged(refOldValue, m_refShell);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// OnPropertyChanged event for Shell property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Shell> ShellChanged;

        /// <summary>
        /// Raises OnPropertyChanged event for Shell property.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseShellChanged(Shell refOldValue, Shell refNewValue)
        {
            ShellChanged?.Invoke(this, new IFWPropertyChangedEventArgs<Shell>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Determines whether a change in the Shell property is valid or not.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns> Returns <b>true</b> if the change is valid, <b>false</b> otherwise.</returns>
        protected virtual bool ValidateShellChange(Shell refOldValue, Shell refRequestedValue)
        {
            // Any different value, null included, counts as a valid change. Only reassigning the
            // current value is refused.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles a change in the Shell property.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleShellChanged(Shell refOldValue, Shell refNewValue)
        {
            // The three handlers are detached before RemoveReference, so the released shell no
            // longer calls into this view model.
            if (null != refOldValue)
            {
                refOldValue.DoExitEvent -= OnShellDoExitEvent;
                refOldValue.ShowUpdateWindowRequested -= OnShowUpdateWindowRequested;
                refOldValue.HideUpdateWindowRequested -= OnHideUpdateWindowRequested;

                refOldValue.RemoveReference();
            }

            if (null != refNewValue)
            {
                // AddReference pairs with the RemoveReference above, so each shell gains one
                // reference while this property holds it and loses it when replaced or cleared.
                refNewValue.AddReference();

                refNewValue.DoExitEvent += OnShellDoExitEvent;
                refNewValue.ShowUpdateWindowRequested += OnShowUpdateWindowRequested;
                refNewValue.HideUpdateWindowRequested += OnHideUpdateWindowRequested;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor
        /// </summary>
        public TelveFenComposerAppVM() : base(null)
        {
            // The assignment goes through the property so the shell's events get wired.
            // Application.Current.MainWindow must already exist when this constructor runs, or the
            // next line throws.
            Shell = new Shell(ServicesLocator);
            Application.Current.MainWindow.Closing += OnMainWindowClosing;
        }
        #endregion

        #region Methods

        /// <summary> 
        /// Services initialization. 
        /// </summary>
        protected override void InitializeServices()
        {
            // Call base method: the services must be initialized
            base.InitializeServices();

            // Registered right after the base services, before the steps below that may need to
            // invoke on the UI thread.
            ServicesLocator.Add<IIFWInvokationService>(new IFWDispatcherInvokationService());

            // Purge data for analytics
            EnterpriseAnalyticsService.PurgePendingData();

            // Replaces any registered remote-control service with a freshly started one.
            ExposeWebServices();

            // Registers the JavaScript player service type under its NAME with the embedded
            // JavaScript factory.
            SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded.IFWJavaScriptFactory.register(
                SellaNex.Presentation.InterfaceAssets.JavaScript.Embedded.IFWJavaScriptPlayerService.NAME,
                typeof(SellaNex.Presentation.InterfaceAssets.JavaScript.Embedded.IFWJavaScriptPlayerService));

            // Report DirectX availability.
            ServicesLocator.Resolve<IIFSClientService>().SendReport("DIRECTX", 0, IFWVlcVideoPlayer.IsDirectXRendererAvailable.ToString());

            // Only queues the extraction on the UI thread at Background priority, so it runs after
            // this method has returned.
            InitializeElectronApplication();

            // Handle licensing code changing
            IFWLicenseService.Instance.LicenseCheckCodeChanged += OnLicenseCheckStatusChanged;
        }
        
        /// <summary>
        /// A ReflectionTypeLoadException from any plug-in is shown to the user as a readable
        /// message and the application is asked to shut down. Other exception types are not caught
        /// here.
        /// </summary>
        protected override void InitializePlugins()
        {
            try
            {
                base.InitializePlugins();
            }
            catch (ReflectionTypeLoadException err)
            {
                string strMessageToUser = PlayerLoggerHelper.GetEndUserReadableException(err);
                Microsoft.Windows.Controls.MessageBox.Show(strMessageToUser, "Plug-in loading error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
            }
        }

        private void InitializeElectronApplication()
        {
            // Resolved before dispatching, so the queued work uses the executing assembly's folder
            // as the archive location.
            string strExecutingAssemblyPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            //it's crasching for an unknown reason if this code is not executed in the main thread. this make the splash screen crash on start up. 
            //moving this code to the main thread seems to resolve this crash. 
            this.InvokeOnUIThread(
                () =>
                {
                    // Stays empty if the session temp directory cannot be obtained. That failure
                    // is only passed to the error service, when one is registered, and is not
                    // rethrown.
                    string strTempLocation = "";
                    try
                    {
                        strTempLocation = IFWFileHelper.GetSessionTempDirectory("TelveFenPlayerHTML5");
                    }
                    catch (TemporaryDirectoryException err)
                    {
                        // can happen for non-local-admin user(inexistant temp folder)

                        if (ServicesLocator != null && ServicesLocator.HasService<IIFWErrorService>())
                        {
                            ServicesLocator.Resolve<IIFWErrorService>().NotifyError(err);
                        }
                    }

                    // The archive is expected next to the executing assembly. If it is missing, a
                    // warning is logged and a message box is shown, and nothing is thrown.
                    if (System.IO.File.Exists(strExecutingAssemblyPath + "\\TelveFenPlayer-InHouse.ele"))
                    {
                        try
                        {
                            // Every entry in the archive is extracted with the same password into
                            // the temp location. Any read or extract failure is logged and
                            // swallowed.
                            using (var zip = Ionic.Zip.ZipFile.Read(strExecutingAssemblyPath + "\\TelveFenPlayer-InHouse.ele"))
                                foreach (var ee in zip)
                                    ee.ExtractWithPassword(strTempLocation, "<zip-password>");
                        }
                        catch (Exception err)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, 
                                "Error while extract TelveFenPlayer-InHouse.", 
                                err);
                        }
                    }
                    else
                    {
                        var strErrorMessage = "Exception while loading HTML5 Player.";
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, strErrorMessage);
                        Microsoft.Windows.Controls.MessageBox.Show(strErrorMessage, "HTML5 Player error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                },
                DispatcherPriority.Background);
        }

        /// <summary>
        /// Recursively deletes the session temp directory that InitializeElectronApplication
        /// filled. It runs on the exit path, and errors are logged and never thrown, so shutdown
        /// continues.
        /// </summary>
        private void DisposeElectronApplication()
        {
            try
            {
                // delete html temp folder
                string strTempLocation = SellaNex.IO.IFWFileHelper.GetSessionTempDirectory("TelveFenPlayerHTML5");
                if (System.IO.Directory.Exists(strTempLocation))
                    System.IO.Directory.Delete(strTempLocation, true);
            }
            catch (Exception err)
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, 
                    "Error while delete TelveFenPlayer-InHouse.", 
                    err);
            }
        }


        /// <summary>
        /// Starts from the base endpoints and sets three keys to the same REST path on the
        /// configured cloud URL, adding the keys if absent. For example, McUrl "host" gives
        /// "host/ifs.svc/rests" for UPDATE, LICENSE and REPORT.
        /// </summary>
        protected override Dictionary<string, string> GetFallbackEndpoints()
        {
            Dictionary<string, string> dictionary = base.GetFallbackEndpoints();

            var cloudUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl;

            dictionary["UPDATE"] = $"{cloudUrl}/ifs.svc/rests";
            dictionary["LICENSE"] = $"{cloudUrl}/ifs.svc/rests";
            dictionary["REPORT"] = $"{cloudUrl}/ifs.svc/rests";

            return dictionary;
        }

        // Usefull for the remote effects
        protected void ExposeWebServices()
        {
            // Logs the port that remote actions are expected on before the service is started.
            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, $"Listening for remote actions on port {RemoteControlHelper.GetWebservicesPort()}", IFWLogPriority.High);

            // Expose remote  control WCF service
            ServicesLocator.Remove<IComposerRemoteControlService>();
            // The previous registration was removed on the line above, so resolving the interface
            // yields only this started instance.
            IComposerRemoteControlService refRemoteControlService = new ComposerRemoteControlService();
            refRemoteControlService.Start();
            ServicesLocator.Add(refRemoteControlService);
        }

        /// <summary>
        /// Initializes the logger service.
        /// </summary>
        protected override void InitializeLogger()
        {
            // Create and register the multiplexer logger service.
            m_refMultiplexerLoggerService = new IFWLoggerMultiplexerService();
            // The multiplexer replaces whatever logger the base registered, so logging through the
            // locator fans out to the three child loggers added below.
            ServicesLocator.Remove<IIFWLoggerService>();
            ServicesLocator.Add<IIFWLoggerService>(m_refMultiplexerLoggerService);

            // Create and register the "console" logger service.
            m_refConsoleLogger = new IFWConsoleLoggerService()
            {
                HasToLogWarnings = HasToLogWarnings,
                HasToLogErrors = HasToLogErrors,
                HasToLogDebugInfos = HasToLogDebugInfos,
                HasToLogGeneralInfos = HasToLogGeneralInfos
            };

            // The console logger takes the four HasToLog flags as they stand at this point.
            m_refMultiplexerLoggerService.AddLogger(m_refConsoleLogger);

            // Create and register the "Enterprise Library" logger service.
            m_refEnterpriseLogger = new IFWEnterpriseLibraryLoggerService()
            {
                HasToLogWarnings = HasToLogWarnings,
                HasToLogErrors = HasToLogErrors,
                HasToLogDebugInfos = HasToLogDebugInfos,
                HasToLogGeneralInfos = HasToLogGeneralInfos
            };

            // The Enterprise Library logger is configured with the same four flags as the console
            // logger.
            m_refMultiplexerLoggerService.AddLogger(m_refEnterpriseLogger);

            // Add the recorder
            m_refMultiplexerLoggerService.AddLogger(SellaNex.Composer.Utilities.Logger.Create(ServicesLocator, HasToLogErrors, HasToLogWarnings, HasToLogGeneralInfos, HasToLogDebugInfos));
        }

        /// <summary>
        /// Reads the content of the runtime file and returns it as a <see cref="string"/>.
        /// </summary>
        /// <returns> Returns the content of the runtime file.</returns>
        protected override string ReadRuntimeFileContent()
        {
            // Check if the Player's services are registered.
            if (ServicesLocator.HasService<IPlayerNavigationService>())
            {
                // Serialize the total Presentation's bucket.
                IPlayerNavigationService refPlayerNavigationService = ServicesLocator.Resolve<IPlayerNavigationService>();
                // Serializes the player's current IFX. An empty result falls through to the base
                // file content.
                string strTotalContext = refPlayerNavigationService.GetIFX().ToString();

                // Check if the total context has been loaded.
                if (!string.IsNullOrEmpty(strTotalContext))
                {
                    // Return the total Presentation's content.
                    return strTotalContext;
                }
            }

            // Case of failure: return base return value.
            return base.ReadRuntimeFileContent();
        }

        /// <summary>
        /// Generates the Crash informations for the provided exception and application's state.
        /// </summary>
        /// <param name="ex"> The exception.</param>
        /// <returns> Return the generated Crash informations.</returns>
        protected override IFWCrashInformations GenerateCrashInformationsFor(Exception ex)
        {
            // The base result is kept and only adjusted below.
            IFWCrashInformations refInfos = base.GenerateCrashInformationsFor(ex);

            bool isInDesignMode = false;
            if (ServicesLocator.HasService<IPlayerRuntimeStatusService>())
            {
                isInDesignMode = ServicesLocator.Resolve<IPlayerRuntimeStatusService>().IsInDesignMode;
            }

            // In design mode the crash is reclassified as GENERALE. Otherwise the base CrashType
            // is left as it is.
            if (isInDesignMode)
            {
                refInfos.CrashType = IFWCrashType.GENERALE;
            }
            // Details is replaced by the undo text and then the redo text is appended with no
            // separator, e.g. undo "A" and redo "B" give "Undo stack : ARedo stack : B". If the
            // undo text is null, the redo text is appended to the base Details.
            if (ServicesLocator.HasService<IUndoManagerService>()
                && ServicesLocator.HasService<IPresentationService>())
            {
                var presentationModel = ServicesLocator.Resolve<IPresentationService>().PresentationModel;

                if (presentationModel != null)
                {
                    var text = ServicesLocator.Resolve<IUndoManagerService>().GetUndoStackDescription(presentationModel);
                    if (text != null)
                        refInfos.Details = "Undo stack : " + text;

                    text = ServicesLocator.Resolve<IUndoManagerService>().GetRedoStackDescription(presentationModel);
                    if (text != null)
                        refInfos.Details += "Redo stack : " + text;
                }
            }

            return refInfos;
        }

        /// <summary>
        /// Handles a change in the is rendered property field.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleIsRenderedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsRenderedChanged(refOldValue, refNewValue);

            // Everything below runs only on a transition to rendered. A transition to false only
            // calls the base.
            if (refNewValue)
            {
                // From here on, an application crash shows the crash window and then kills the
                // process.
                IFWCrashLogHelper.ApplicationCrashed += IFWCrashLogHelper_ApplicationCrashed;

                // Launch the methods async because they might use a "MessageBox" and we don't want to break the methods called by the Bootstrapper.
                if (System.Windows.Threading.Dispatcher.CurrentDispatcher != null)
                {
                    // Queued at Background priority, so any message box it opens does not block
                    // this method. The registry and state-manager work below therefore runs first.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate
                    {
                        // Check if the application has been closed properly.
                        var bUnproperlyExited = HasUnproperlyExited;

                        // Case where the application has crashed before.
                        if (HasPreviouslyCrashed)
                        {
                            // Read Crash log.
                            var refCrashInfos = IFWCrashLogHelper.ReadLog(CrashLogPath);

                            // The crash window is shown only for a readable log written by this
                            // same product version whose type is neither LIBRARY nor
                            // LIBRARY_DOTNET.
                            if (refCrashInfos != null
                                && refCrashInfos.ProductVersion == IFWApplicationDetails.ProductVersion
                                && refCrashInfos.CrashType != IFWCrashType.LIBRARY
                                && refCrashInfos.CrashType != IFWCrashType.LIBRARY_DOTNET)
                            {
                                ShowCrashWindow(refCrashInfos);
                            }
                        }
                        // Case where the application has been killed badly.
                        else if (bUnproperlyExited)
                        {
                            // An improper exit without a crash log is only reported as DIED. A
                            // failed report is logged at high priority.
                            try
                            {
                                ServicesLocator.Resolve<IIFSClientService>().SendReport("DIED", 0, string.Empty);
                            }
                            catch (Exception err)
                            {
                                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to report unproper exit.", err, IFWLogPriority.High);
                            }
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background, null);
                }

                IFWRegistryHelper reg = new IFWRegistryHelper();
                bool hasFirstRunChanged = false;
                if (reg != null)
                {
                    if (reg.HasKey("FIRSTRUN"))
                    {
                        if (reg.HasKey("VERSION"))
                        {
                            var storedVersion = reg.Read("VERSION");
                            var currentVersion = IFWApplicationDetails.ProductVersion.ToString();
                            
                            if (storedVersion != currentVersion)
                            {
                                reg.Write("FIRSTRUN", "1");
                                reg.Write("VERSION", IFWApplicationDetails.ProductVersion.ToString());
                                hasFirstRunChanged = true;
                            }
                        }
                        else
                        {
                            reg.Write("FIRSTRUN", "1");
                            reg.Write("VERSION", IFWApplicationDetails.ProductVersion.ToString());
                            hasFirstRunChanged = true;
                        }
                    }
                    else
                    {
                        // Only this first-ever write is guarded. A failure is logged and leaves
                        // hasFirstRunChanged false.
                        try
                        {
                            reg.Write("FIRSTRUN", (2).ToString(System.Globalization.CultureInfo.InvariantCulture));
                            reg.Write("VERSION", IFWApplicationDetails.ProductVersion.ToString());
                            hasFirstRunChanged = true;
                        }
                        catch (Exception err)
                        {
                            Logger.Error("Exception to read 'FIRSTRUN' OR 'VERSION' registry key, StackMessage:" + err.StackTrace);
                        }
                    }
                }

                // The context receives the first-run flag before the move to InitializingState. If
                // the shell, state manager or context is missing, both steps are skipped.
                if (Shell != null && Shell.StateManager != null && Shell.StateManager.Context != null)
                {
                    Shell.StateManager.Context.IsFirstRun = hasFirstRunChanged;
                    Shell.StateManager.GoToState(typeof(InitializingState));
                }

                // Show the update window that was requested before the main window was rendered.
                if (m_bMustShowUpdateWindow_WhenMainWindowWillBeRendered)
                {
                    // The flag is cleared before replaying, so the deferred request is shown at
                    // most once.
                    m_bMustShowUpdateWindow_WhenMainWindowWillBeRendered = false;
                    OnShowUpdateWindowRequested(this, EventArgs.Empty);
                }
            }
        }

        // App exit is handled by shell state -> view model received event
        private void OnShellDoExitEvent(object sender, EventArgs e)
        {
            // The temp directory is removed and monitoring stopped while the shell is still set.
            // Setting Shell to null then unsubscribes and releases it through HandleShellChanged.
            DisposeElectronApplication();

            StopMonitor();

            Shell = null;

            // Shut down the application
            if (Application.Current != null
                && Application.Current.MainWindow != null)
            {
                // OnMainWindowClosing always cancels the close, so it is detached first; otherwise
                // Shutdown's closing of the main window would be cancelled.
                Application.Current.MainWindow.Closing -= OnMainWindowClosing;
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Marshals to the UI thread. If no auto-update service is registered, the request is
        /// silently dropped.
        /// </summary>
        private void OnShowUpdateWindowRequested(object sender, EventArgs eventArgs)
        {
            // UI switch to main thread
            this.InvokeOnUIThread(
                () =>
            {
                if (ServicesLocator != null && ServicesLocator.HasService<IIFWAutoUpdateService>())
                {
                    ShowUpdateWindow(ServicesLocator.Resolve<IIFWAutoUpdateService>());
                }
            },
            DispatcherPriority.Normal);
        }

        private void OnHideUpdateWindowRequested(object sender, EventArgs eventArgs)
        {
            // UI switch to main thread
            this.InvokeOnUIThread(() =>
            {
                if (m_refUpdateWindow != null)
                {
                    // The ignore flag is raised around Close, so the Closed handler it triggers
                    // does not resume the state manager.
                    m_bIgnoreUpdateWindowClose = true;
                    m_refUpdateWindow.Close();
                    m_bIgnoreUpdateWindowClose = false;
                }
            },
            DispatcherPriority.Normal);
        }

        /// <summary>
        /// The window never closes directly. The request goes to the state manager, and the actual
        /// shutdown happens in OnShellDoExitEvent. With no shell or state manager, the close is
        /// still cancelled.
        /// </summary>
        private void OnMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // cancel the default behaviour.
            e.Cancel = true;

            if (Shell != null && Shell.StateManager != null)
            {
                // ask the app to close
                Shell.StateManager.Context.RequestExit();
            }
        }

        /// <summary>
        /// ShowCrashWindow shows modal dialogs, so the process is killed only after the user
        /// dismisses them.
        /// </summary>
        void IFWCrashLogHelper_ApplicationCrashed(IFWCrashInformations crashInfos)
        {
            ShowCrashWindow(crashInfos);
            Process.GetCurrentProcess().Kill();
        }

        private void ShowCrashWindow(IFWCrashInformations crashInfos)
        {
            // A crash with both a non-blank cause and a non-blank title takes the specific path,
            // which logs an error id and reports it as VERY_BAD_CRASH. Any other crash gets the
            // generic CrashWindow.
            string cause = TelveFenCrashHelper.GetErrorMessageFor(crashInfos);
            string title = TelveFenCrashHelper.GetErrorTitleFor(crashInfos);

            if (!string.IsNullOrWhiteSpace(cause) &&
                !string.IsNullOrWhiteSpace(title))
            {
                var errorId = TelveFenCrashHelper.GetErrorIdFor(crashInfos);

                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Specific crash detected: " + errorId, IFWLogPriority.High);
                try
                {
                    if (ServicesLocator.HasService<IIFSClientService>())
                        ServicesLocator.Resolve<IIFSClientService>().SendReport("VERY_BAD_CRASH", 0, errorId);
                }
                catch (Exception err)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to report specific crash. " + errorId, err, IFWLogPriority.High);
                }

                Action actionAfterOk;
                // When true, the cause is shown in a topmost dialog from the dialog service. When
                // false, a plain MessageBox is shown and then the optional follow-up action runs.
                // The crash log is removed in both branches.
                if (TelveFenCrashHelper.GetUseDefaultCrashWindow(crashInfos, out actionAfterOk))
                {
                    var dialogService = ServicesLocator.Resolve<IDialogService>();
                    dialogService.ShowTopMostMessageBox(title, 
                        cause, 
                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", 
                        null, 
                        MessageBoxAction.OK);

                    IFWCrashLogHelper.RemoveLog(crashInfos.LogFile);
                }
                else
                {
                    MessageBox.Show(cause, title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    IFWCrashLogHelper.RemoveLog(crashInfos.LogFile);
                    
                    if (actionAfterOk != null)
                    {
                        actionAfterOk();
                    }
                }
            }
            else
            {
                // Create and show the Crash window.
                CrashWindowVM refCrashWindowViewModel = new CrashWindowVM(this, ArchivedCrashLogPath);
                refCrashWindowViewModel.CrashInformations = crashInfos;
                Window refCrashWindow = new CrashWindow()
                {
                    DataContext = refCrashWindowViewModel,
                    Topmost = true
                };
                // Blocks until the user closes the crash window.
                refCrashWindow.ShowDialog();
            }
        }

        /// <summary>
        /// In the FREE edition, each license check scans the loaded assemblies for names containing
        /// ManagedInjector or Snoop. If one is found, a LIBRARY_DOTNET crash report marked as
        /// snooped is sent and the process is killed. Report failures are ignored, so the kill
        /// always follows.
        /// </summary>
        private void OnLicenseCheckStatusChanged(object sender, EventArgs args)
        {
            if (IFWLicenseService.Instance.EditionLevel == "FREE")
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

                bool foundSnoop = assemblies.Any(assembly => assembly.FullName.Contains("ManagedInjector") || assembly.FullName.Contains("Snoop"));
                if (foundSnoop)
                {
                    try
                    {
                        if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                        {
                            string strCustomerEmail = IFWLicenseService.Instance != null ? IFWLicenseService.Instance.CustomerEmail : string.Empty;
                            ServicesLocator.Resolve<IIFSClientService>().SendCrashReport(Guid.NewGuid(), IFWCrashType.LIBRARY_DOTNET, true, Environment.TickCount, Environment.OSVersion.ToString(), Environment.Is64BitOperatingSystem ? "64 bits" : "32 bits", string.Empty, strCustomerEmail, "***** SNOOPED *****", string.Empty, IFWApplicationDetails.ProductVersion, null);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        /// <summary>
        /// Runs the same name check on each newly loaded assembly, also when no license service
        /// exists yet. A match kills the process before base handling, and any other assembly
        /// continues to the base.
        /// </summary>
        protected override void CurrentDomainOnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            if (IFWLicenseService.Instance == null || IFWLicenseService.Instance.EditionLevel == "FREE")
            {
                if (args.LoadedAssembly.FullName.Contains("ManagedInjector") || args.LoadedAssembly.FullName.Contains("Snoop"))
                {
                    try
                    {
                        if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                        {
                            string strCustomerEmail = IFWLicenseService.Instance != null ? IFWLicenseService.Instance.CustomerEmail : string.Empty;
                            ServicesLocator.Resolve<IIFSClientService>().SendCrashReport(Guid.NewGuid(), IFWCrashType.LIBRARY_DOTNET, true, Environment.TickCount, Environment.OSVersion.ToString(), Environment.Is64BitOperatingSystem ? "64 bits" : "32 bits", string.Empty, strCustomerEmail, "***** SNOOPED *****", string.Empty, IFWApplicationDetails.ProductVersion, null);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    Process.GetCurrentProcess().Kill();
                    return;
                }
            }

            base.CurrentDomainOnAssemblyLoad(sender, args);
        }

        protected override void OnAutoUpdateRequestFailedOverride(object sender, IFWNetworkRequestFailedEventArgs e)
        {
            // Only forwards to the base handler.
            base.OnAutoUpdateRequestFailedOverride(sender, e);
        }

        protected override void OnAutoUpdateDownloadFailedOverride(object sender, IFWDownloadCompletedEventArgs e)
        {
            // Replaces the base handling with a retry message, and the base handler is not called.
            Microsoft.Windows.Controls.MessageBox.Show("Unable to download the file, Please try again.", "AutoUpdate", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void ShowUpdateWindow(IIFWAutoUpdateService refIFWAutoUpdateService)
        {
            // Before the main window is rendered, or if it is missing, the request is recorded and
            // replayed from HandleIsRenderedChanged. While a window is already open, further
            // requests do nothing.
            if (IsRendered
                && Application.Current != null
                && Application.Current.MainWindow != null)
            {
                if (m_refUpdateWindow == null)
                {
                    m_refUpdateWindow = new AutoUpdateWindow();
                    m_refUpdateWindow.Title = "Auto-Update Window";
                    m_refUpdateWindow.Closed += OnClosed_UpdateWindow;

                    AutoUpdateWindowVM refUpdateWindowVM = new AutoUpdateWindowVM(ServicesLocator);

                    m_refUpdateWindow.Owner = Application.Current.MainWindow;
                    m_refUpdateWindow.AllowsTransparency = true;
                    // The window is created at a fixed size of 1440 by 849, owned by the main
                    // window.
                    m_refUpdateWindow.Width = 1440;
                    m_refUpdateWindow.Height = 849;
                    m_refUpdateWindow.DataContext = refUpdateWindowVM;
                    m_refUpdateWindow.Topmost = false;

                    // Modal: OnClosed_UpdateWindow runs before ShowDialog returns.
                    m_refUpdateWindow.ShowDialog();
                }
            }
            else
            {
                m_bMustShowUpdateWindow_WhenMainWindowWillBeRendered = true;
            }
        }

        /// <summary>
        /// Detaches itself, records whether the user closed the window and clears the reference so
        /// a later request can open a new window. The state manager is resumed only if the close
        /// was not the programmatic hide.
        /// </summary>
        private void OnClosed_UpdateWindow(object sender, EventArgs e)
        {
            if (m_refUpdateWindow != null)
            {
                m_refUpdateWindow.Closed -= OnClosed_UpdateWindow;

                AutoUpdateWindowVM refUpdateWindowVM = m_refUpdateWindow.DataContext as AutoUpdateWindowVM;
                if (refUpdateWindowVM != null)
                {
                    m_bHasBeenClosedByUser_UpdateWindow = refUpdateWindowVM.ClosedByUser;
                }

                m_refUpdateWindow = null;

                if (!m_bIgnoreUpdateWindowClose && Shell != null && Shell.StateManager != null)
                {
                    Shell.StateManager.Resume();
                }
            }
        }
        #endregion
    }
}
