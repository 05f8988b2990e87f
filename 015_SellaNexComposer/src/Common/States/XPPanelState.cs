using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LandeRa;
using SellaNex.Composer.Common.States.Arguments;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Services.Dialogs;
using System.Windows.Input;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Helpers;

namespace SellaNex.Composer.Common.States
{
    /// <summary>
    /// Class that represents XPPanelState
    /// </summary>
    public class XPPanelState : ComposerState
    {
        #region Properties

        #region StartupPanel

        /// <summary>
        /// Instance of startupPanel
        /// </summary>
        private static StartupPanelVM _startuptPanelInstance;

        /// <summary>
        /// Attribute of <see cref="StartupPanel" />
        /// </summary>
        protected StartupPanelVM m_refStartupPanel;

        /// <summary>
        /// Gets or sets the <see cref="StartupPanel" /> property value
        /// </summary>
        /// <value>The <see cref="StartupPanel" /> property value</value>
        public StartupPanelVM StartupPanel
        {
            get { return this.m_refStartupPanel; }
            set
            {
                // Keeps the previous panel so that the handler can detach its event subscriptions
                // and the change event can report both the old and the new value.
                var refOldValue = this.m_refStartupPanel;

                // The change is applied only when a different instance is requested. Assigning the
                // same reference, including null over null, does nothing, so no handler is rewired
                // and no event is raised.
                if (this.ValidateStartupPanelChange(refOldValue, value))
                {
                    this.m_refStartupPanel = value;
                    // Mirrors the value into the static field read by GetCurrentStartupPanel. The
                    // last panel assigned by any instance of this state is therefore visible
                    // class-wide, and assigning null clears it as well.
                    _startuptPanelInstance = value;
                    // Event rewiring runs before any listener is notified. By the time
                    // PropertyChanged and StartupPanelChanged fire, the new panel already routes
                    // its events into this state.
                    this.HandleStartupPanelChanged(refOldValue, this.m_refStartupPanel);
                    this.NotifyPropertyChanged("StartupPanel");
                    this.RaiseStartupPanelChanged(refOldValue, this.m_refStartupPanel);
                }
            }
        }

        /// <summary>
        /// Occurs when the <see cref="StartupPanel" /> property value changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<StartupPanelVM> StartupPanelChanged;

        /// <summary>
        /// Raises the <see cref="StartupPanelChanged" /> event
        /// </summary>
        protected void RaiseStartupPanelChanged(StartupPanelVM refOldValue, StartupPanelVM refNewValue)
        {
            if (this.StartupPanelChanged != null)
            {
                this.StartupPanelChanged(this,
                    new IFWPropertyChangedEventArgs<StartupPanelVM>(refOldValue, refNewValue));
            }
        }

        #region Validation

        /// <summary>
        /// Validates a change on <see cref="StartupPanel" /> property value
        /// </summary>
        protected virtual bool ValidateStartupPanelChange(StartupPanelVM refOldValue, StartupPanelVM refRequestedValue)
        {
            // Reference inequality is the only test. An override that returns false vetoes the
            // change, and the field, the static mirror and both notifications then stay untouched.
            return refRequestedValue != refOldValue;
        }

        #endregion

        #region Handling

        /// <summary>
        /// Handles a change on <see cref="StartupPanel" /> property value
        /// </summary>
        protected virtual void HandleStartupPanelChanged(StartupPanelVM refOldValue, StartupPanelVM refNewValue)
        {
            // Every handler attached below is first detached from the previous panel, so a
            // replaced panel can no longer trigger state switches on this instance. The detach and
            // attach lists must stay in step whenever an event is added or removed.
            if (refOldValue != null)
            {
                refOldValue.ImportFromPowerpointEvent -= OnImportFromPowerpointRequired;
                refOldValue.FolderImportEvent -= OnFolderImportRequired;
                refOldValue.FileOpenEvent -= OnOpenFileRequired;
                refOldValue.FileNewEvent -= OnCreateNewProjectRequired;
                refOldValue.LogoutRequired -= OnLogoutRequired;
                refOldValue.UnlockClosedExperienceEvent -= OnUnlockClosedExperienceRequired;
                refOldValue.IsVisibleChanged -= OnStartupPanelIsVisibleChanged;
                refOldValue.FileNotFoundWhenUploadingEvent -= OnFileNotFoundWhenUploading;
                refOldValue.RetrieveExperiencesCompleted -= OnRetrieveExperiencesCompleted;
                refOldValue.ExperiencePublished -= OnExperiencePublished;
                refOldValue.PublishCanceled -= OExperiencePublishCanceled;
                refOldValue.WriteAccessProcessingFinished -= OnWriteAccessProcessingFinished;
            }

            // Null is accepted. Dispose relies on this to unsubscribe from the old panel without
            // attaching to a new one.
            if (refNewValue != null)
            {
                refNewValue.ImportFromPowerpointEvent += OnImportFromPowerpointRequired;
                refNewValue.FolderImportEvent += OnFolderImportRequired;
                refNewValue.FileOpenEvent += OnOpenFileRequired;
                refNewValue.FileNewEvent += OnCreateNewProjectRequired;
                refNewValue.LogoutRequired += OnLogoutRequired;
                refNewValue.UnlockClosedExperienceEvent += OnUnlockClosedExperienceRequired;
                refNewValue.IsVisibleChanged += OnStartupPanelIsVisibleChanged;
                refNewValue.FileNotFoundWhenUploadingEvent += OnFileNotFoundWhenUploading;
                refNewValue.RetrieveExperiencesCompleted += OnRetrieveExperiencesCompleted;
                refNewValue.ExperiencePublished += OnExperiencePublished;
                refNewValue.PublishCanceled += OExperiencePublishCanceled;
                refNewValue.WriteAccessProcessingFinished += OnWriteAccessProcessingFinished;
            }
        }

        #endregion

        #endregion

        #region ShowXPPanelCommand

        /// <summary>
        /// Attribute of <see cref="ShowXPPanelCommand" />
        /// </summary>
        protected IFWDelegateCommand m_refShowXPPanelCommand;

        /// <summary>
        /// Gets or sets the <see cref="ShowXPPanelCommand" /> property value
        /// </summary>
        /// <value>The <see cref="ShowXPPanelCommand" /> property value</value>
        public IFWDelegateCommand ShowXPPanelCommand
        {
            get { return this.m_refShowXPPanelCommand; }
            protected set
            {
                var refOldValue = this.m_refShowXPPanelCommand;

                // Follows the same pattern as StartupPanel: the value is applied only for a
                // different reference, then the empty virtual hook, the property notification and
                // the change event run in that order.
                if (this.ValidateShowXPPanelCommandChange(refOldValue, value))
                {
                    this.m_refShowXPPanelCommand = value;
                    this.HandleShowXPPanelCommandChanged(refOldValue, this.m_refShowXPPanelCommand);
                    this.NotifyPropertyChanged("ShowXPPanelCommand");
                    this.RaiseShowXPPanelCommandChanged(refOldValue, this.m_refShowXPPanelCommand);
                }
            }
        }

        /// <summary>
        /// Occurs when the <see cref="ShowXPPanelCommand" /> property value changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowXPPanelCommandChanged;

        /// <summary>
        /// Raises the <see cref="ShowXPPanelCommandChanged" /> event
        /// </summary>
        protected void RaiseShowXPPanelCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (this.ShowXPPanelCommandChanged != null)
            {
                this.ShowXPPanelCommandChanged(this,
                    new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        #region Validation

        /// <summary>
        /// Validates a change on <see cref="ShowXPPanelCommand" /> property value
        /// </summary>
        protected virtual bool ValidateShowXPPanelCommandChange(IFWDelegateCommand refOldValue,
            IFWDelegateCommand refRequestedValue)
        {
            return refRequestedValue != refOldValue;
        }

        #endregion

        #region Handling

        /// <summary>
        /// Handles a change on <see cref="ShowXPPanelCommand" /> property value
        /// </summary>
        protected virtual void HandleShowXPPanelCommandChanged(IFWDelegateCommand refOldValue,
            IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #endregion

        #endregion

        #region Attributes

        /// <summary>
        /// Indicates whether visibility changes of the startup panel must be ignored
        /// </summary>
        private bool m_bIgnoreVisibilityChanges;

        /// <summary>
        /// Indicates whether the panel must be skipped to open a project given on the command line
        /// </summary>
        private bool m_bSkipXPPanel;

        /// <summary>
        /// Composites using the missing font being processed
        /// </summary>
        private List<CompositeModel> m_lstCompositesUsingMissingFontFiles = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Construct a new <see cref="XPPanelState"/> instance
        /// </summary>
        public XPPanelState()
        {
            // The command is created once per instance, before Initialize. Its CanExecute depends
            // on IsInitialized, so it reports false until this state has been initialized. The
            // parameter reaches ExecuteShowXPPanel unchanged, either as an int tab or as the
            // MainMenuItemInfos of the clicked item.
            this.ShowXPPanelCommand = new IFWDelegateCommand((param) => ExecuteShowXPPanel(param)
                                                            , (param) => CanExecuteShowXPPanel(param));
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Initializes the state
        /// </summary>
        protected override void Initialize()
        {
            // The dialog service creates the panel. Assigning it through the property subscribes
            // this state to all of the panel's events before anything below can raise them.
            this.StartupPanel = this.ServicesLocator.Resolve<IDialogService>().ShowComposerStartupPanel();
            // The panel is hidden while the ignore flag is raised, so
            // OnStartupPanelIsVisibleChanged returns at once and never treats this programmatic
            // hide as a request to go back. The panel stays hidden until ExecuteState shows it.
            this.m_bIgnoreVisibilityChanges = true;
            this.StartupPanel.IsVisible = false;
            this.m_bIgnoreVisibilityChanges = false;

            // First-run mode is copied from the context only once, during initialization.
            this.StartupPanel.IsInFirstRunMode = Context.IsFirstRun;

            // The first element is the program's own path. It goes through the same file test as
            // every other argument and is kept only if its name ends with one of the project
            // extensions.
            var args = Environment.GetCommandLineArgs();
            if (args.Length > 0)
            {
                foreach (string strCmdLineArg in args)
                {
                    // Arguments without a leading '/' are treated as file paths and anything
                    // starting with '/' as a switch. Of the switches, only '/url-protocol' is
                    // handled; all others are ignored.
                    if (!strCmdLineArg.StartsWith("/"))
                    {
                        try
                        {
                            // FileInfo resolves a relative argument against the current directory,
                            // so File.Exists checks the full path rather than the raw argument.
                            var fileInfo = new System.IO.FileInfo(strCmdLineArg);
                            if (File.Exists(fileInfo.FullName))
                            {
                                // The extension test is case-sensitive, so a file named "deck.IP3"
                                // is not picked up.
                                if (fileInfo.Name.EndsWith(".ip3") || fileInfo.Name.EndsWith(".ipx") ||
                                    fileInfo.Name.EndsWith(".ifx") || fileInfo.Name.EndsWith(".ifxp"))
                                {
                                    // Only the first matching file is kept. A project name already
                                    // present in the context, whether from an earlier argument or
                                    // set elsewhere, blocks any later one, so "a.ip3 b.ipx" opens
                                    // a.ip3.
                                    if (string.IsNullOrWhiteSpace(this.Context.ProjectFileName))
                                    {
                                        // ExecuteState consumes this flag and switches straight to
                                        // the workspace instead of showing the panel.
                                        this.m_bSkipXPPanel = true;
                                        this.Context.ProjectFileName = strCmdLineArg;
                                    }
                                }
                            }
                        }
                        catch(System.IO.PathTooLongException ex)
                        {
                            // A path too long for the file system is reported in a message box,
                            // with the exception and the offending argument attached. The loop
                            // then moves on to the next argument.
                            this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox("TelveFen Composer", "Unable to open project.",
                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", new MessageBoxDetails() { Exception = ex, ProjectFilePath = strCmdLineArg },
                                     MessageBoxAction.OK);
                        }
                    }
                    else if (strCmdLineArg.StartsWith("/url-protocol", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Everything after "/url-protocol=" must be an absolute URI, or the
                        // argument is skipped. The last path segment holds the '&'-separated
                        // parameters. For example, ".../open/id=42&credentialKey=k" gives "id=42"
                        // and "credentialKey=k".
                        Uri url;
                        if (!Uri.TryCreate(strCmdLineArg.Replace("/url-protocol=", ""), UriKind.Absolute, out url))
                        {
                            continue;
                        }
                        // Anything after a '?' belongs to the URI query, not to Segments, so the
                        // '&'-separated parameters must sit in the path itself.
                        var option = url.Segments.Last(); // param is always the last part
                        var tab = option.Split('&');
                        foreach(var parameter in tab)
                        {
                            // Contains matches "id=" anywhere in the parameter, so
                            // "experienceid=42" also qualifies. Substring starts at "id=", giving
                            // "id=42", and the last '='-separated piece, "42", becomes the
                            // experience ID.
                            if (parameter.Contains("id="))
                            {
                                var id = parameter.Substring(parameter.IndexOf("id="));
                                var segments = id.Split('=');
                                var experienceID = segments.LastOrDefault();
                                
                                // An empty value, as in "id=", leaves the panel untouched.
                                if (!string.IsNullOrEmpty(experienceID))
                                {
                                    // this property launch a check if experience is on the cloud
                                    this.StartupPanel.IsStartedFromMail = true;
                                    // store experience id from mail
                                    this.StartupPanel.ExperienceIDFromMail = experienceID;
                                }
                            }
                            // download from remote direct - click on link
                            if (parameter.Contains("credentialKey="))
                            {
                                // A credential key only changes the selected tab; its value is not
                                // read here.
                                this.StartupPanel.SelectedTab = 1; // startup panel Open From Cloud tab
                            }
                        }
                        // download from remote indirect - reading an experience thank to a read credential
                        if (strCmdLineArg.Contains("market"))
                        {
                            // This test runs on the whole argument after the parameter loop.
                            // "market" anywhere in the argument therefore overrides the tab 1
                            // chosen for a credential key.
                            this.StartupPanel.SelectedTab = 3; // startup panel Asorthment tab
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Run when entering the state
        /// </summary>
        protected override void EnterOverride()
        {
        }

        /// <summary>
        /// Contains the processing of the state
        /// </summary>
        public override void ExecuteState()
        {
            // This flag is set only when Initialize found a project file on the command line. It
            // is cleared before the switch so that a later run of this state shows the panel
            // normally.
            if (m_bSkipXPPanel)
            {
                m_bSkipXPPanel = false;
                // The command-line path is handed to the workspace as ProjectPath, with
                // OpenMode.WindowsExplorer as its open mode.
                RequestSwitchState(typeof(WorkspaceState), true, new WorkspaceArguments()
                {
                    ProjectPath = Context.ProjectFileName,
                    OpenMode = OpenMode.WindowsExplorer
                });
            }
            else if (this.Arguments is XPPanelDownloadArguments)
            {
                // Download arguments resume a cloud restore. The experience is unlocked, the panel
                // waits for further actions until OnWriteAccessProcessingFinished clears the flag,
                // and the ID to restore is handed over before the panel is shown.
                var args = this.Arguments as XPPanelDownloadArguments;

                StartupPanel.UnlockExperience(args.ExperienceId);

                StartupPanel.IsWaitingForActions = true;
                StartupPanel.ExperienceToBeRestoredFromCloud = args.ExperienceId;
                StartupPanel.IsVisible = true;
            }
            else
            {
                // Only one of these casts decides the tab. Publish arguments are checked first,
                // then play-only arguments, then plain panel arguments. Null or any other
                // Arguments type leaves the tab at -1.
                var commonArgs = this.Arguments as XPPanelArguments;
                var publishArgs = this.Arguments as XPPanelPublishArguments;
                var playOnlyArgs = this.Arguments as XPPanelPlayOnlyArguments;

                var tabToSelect = -1;

                if (publishArgs != null)
                {
                    // A publish request opens tab 2 when the experience is already shared, and tab
                    // 1 otherwise.
                    if (StartupPanel.IsExperienceShared(publishArgs.ExperienceId))
                    {
                        tabToSelect = 2;
                    }
                    else
                    {
                        tabToSelect = 1;
                    }
                }
                else if (playOnlyArgs != null)
                {
                    // Play-only arguments always open tab 2.
                    tabToSelect = 2;
                }
                else if (commonArgs != null)
                {
                    tabToSelect = commonArgs.SelectedTab;
                }

                // -1 means no explicit tab. If no tab is requested, or the requested tab is
                // already selected, the list is refreshed directly; in the no-tab case IgnoreTab
                // is cleared first. Otherwise only SelectedTab is assigned. Example: with current
                // tab 1 and arguments asking for 2, SelectedTab becomes 2 and
                // RefreshExperiencesPanel is not called here.
                if (tabToSelect == -1 || tabToSelect == StartupPanel.SelectedTab)
                {
                    if (tabToSelect == -1)
                        StartupPanel.IgnoreTab = false;

                    StartupPanel.RefreshExperiencesPanel();
                }
                else
                {
                    StartupPanel.SelectedTab = tabToSelect;
                }

                StartupPanel.IsVisible = true;

                // The panel can be closed only when a presentation service is registered and holds
                // a loaded presentation model. Without a loaded presentation, it is shown as not
                // closeable.
                if (this.ServicesLocator != null
                    && this.ServicesLocator.HasService<IPresentationService>()
                    && this.ServicesLocator.Resolve<IPresentationService>().PresentationModel != null)
                {
                    StartupPanel.IsCloseable = true;
                }
                else
                {
                    StartupPanel.IsCloseable = false;
                }

                // The play-only error dialog is raised after the panel is shown. Its Retry action
                // starts the download of the same experience again, and both actions return true.
                if (playOnlyArgs != null && playOnlyArgs.PlayOnlyError)
                {
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Unable to Play - Mismatch Error",
                                                                                "Unable to run this Play Only experience. It appears to have either been changed or corrupted after download. Please try again.",
                                                                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                                                                null,
                                                                                new MessageBoxAction()
                                                                                {
                                                                                    Name = "RetryDownloadPlayOnly",
                                                                                    DisplayName = "Retry",
                                                                                    Action = () =>
                                                                                    {
                                                                                        // StartupPanel may have been set to null, for
                                                                                        // example by Dispose, before the user clicks Retry,
                                                                                        // so the lambda checks it at click time.
                                                                                        if (StartupPanel != null)
                                                                                        {
                                                                                            StartupPanel.StartExperienceDownload(playOnlyArgs.ExperienceId);
                                                                                        }
                                                                                        return true;
                                                                                    }
                                                                                },
                                                                                new MessageBoxAction()
                                                                                {
                                                                                    Name = "Cancel",
                                                                                    DisplayName = "Cancel",
                                                                                    Action = () =>
                                                                                    {
                                                                                        return true;
                                                                                    }
                                                                                }
                                                                            );
                }
            }
        }

        /// <summary>
        /// Allows to skip exit process
        /// </summary>
        /// <returns>False to skip exit process</returns>
        protected override bool ExitOverride()
        {
            // The panel is hidden with the ignore flag raised, so OnStartupPanelIsVisibleChanged
            // does not request the previous state while this state is being left. Returning true
            // lets the exit go ahead.
            this.m_bIgnoreVisibilityChanges = true;
            this.StartupPanel.IsVisible = false;
            this.m_bIgnoreVisibilityChanges = false;
            return true;
        }

        /// <summary>
        /// Contains the code that occurs on idle
        /// </summary>
        protected override void IdleOverride()
        {
            // Going idle hides the panel in the same suppressed way. The state stays subscribed to
            // the panel's events while idle.
            this.m_bIgnoreVisibilityChanges = true;
            this.StartupPanel.IsVisible = false;
            this.m_bIgnoreVisibilityChanges = false;
        }

        /// <summary>
        /// Initializes the menu items and the shortcut of the menu items
        /// </summary>
        public override void InitializeMenusAndShortcuts()
        {
            //New
            MainMenuItemInfos miNewMenu = new MainMenuItemInfos();
            // "New" uses Ctrl+N and passes NEWFILE_TAB. ExecuteShowXPPanel accepts that tab either
            // as a bare int or inside the menu item info that carries it.
            miNewMenu.Header = "New...";
            miNewMenu.InputKey = Key.N;
            miNewMenu.InputModifierKeys = ModifierKeys.Control;
            miNewMenu.AutoRegisterShortcut = true;
            miNewMenu.MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu;
            miNewMenu.IndexInMenu = 1;
            // All three menu items share ShowXPPanelCommand; only their CommandParameter tells
            // them apart.
            miNewMenu.Commands.Add(ShowXPPanelCommand);
            miNewMenu.CommandParameter = StartupPanelVM.NEWFILE_TAB;
            this.ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(miNewMenu);

            //Open
            MainMenuItemInfos miOpenMenu = new MainMenuItemInfos();
            // "Open" uses Ctrl+O and passes OPEN_TAB, handled the same way as "New".
            miOpenMenu.Header = "Open...";
            miOpenMenu.InputKey = Key.O;
            miOpenMenu.InputModifierKeys = ModifierKeys.Control;
            miOpenMenu.AutoRegisterShortcut = true;
            miOpenMenu.MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu;
            miOpenMenu.IndexInMenu = 101;
            miOpenMenu.Commands.Add(ShowXPPanelCommand);
            miOpenMenu.CommandParameter = StartupPanelVM.OPEN_TAB;
            this.ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(miOpenMenu);

            //Show Experiences(XP) Panel
            MainMenuItemInfos miShowXPMenu = new MainMenuItemInfos();
            // This item has no shortcut and no CommandParameter, so the command resolves to tab
            // -1. ExecuteShowXPPanel then always requests a switch to this state, where
            // ExecuteState refreshes the current tab.
            miShowXPMenu.Header = "Show Experiences panel";
            miShowXPMenu.MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu;
            miShowXPMenu.IndexInMenu = 501;
            miShowXPMenu.Commands.Add(ShowXPPanelCommand);
            this.ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(miShowXPMenu);
        }

        public override void Dispose()
        {
            // Assigning null detaches every panel event handler through HandleStartupPanelChanged
            // and clears the static instance returned by GetCurrentStartupPanel, both before base
            // disposal runs.
            this.StartupPanel = null;

            base.Dispose();
        }

        /// <summary>
        ///     Allows major services to get access of <see cref="StartupPanel"/> singleton.
        /// </summary>
        /// <returns>The startup panel instance</returns>
        public static StartupPanelVM GetCurrentStartupPanel()
        {
            // Returns the panel most recently assigned through any instance's StartupPanel setter.
            // It is null before the first Initialize and after Dispose.
            return _startuptPanelInstance;
        }

        #endregion

        #region Commands

        #region ShowXPPanel

        /// <summary>
        /// Executes the <see cref="ShowXPPanelCommand" /> command
        /// </summary>
        /// <param name="commandParameter"></param>
        private void ExecuteShowXPPanel(object commandParameter)
        {
            // -1 means no tab was requested. An int parameter, or an int stored as the
            // CommandParameter of a MainMenuItemInfos parameter, replaces it; any other parameter,
            // including null, keeps -1.
            var tabToSelect = -1;

            if (commandParameter is int)
            {
                tabToSelect = (int)commandParameter;
            }
            else if (commandParameter is MainMenuItemInfos)
            {
                var mnuInfo = commandParameter as MainMenuItemInfos;

                if (mnuInfo.CommandParameter != null && (mnuInfo.CommandParameter is int))
                {
                    tabToSelect = (int)mnuInfo.CommandParameter;
                }
            }

            //Just switch tab if composer already running and panel not visible when you click on 'New' or 'Open' menu item
            if (IsActivated && !IsIdle && tabToSelect != -1)
            {
                // While this state is active and not idle, a requested tab is applied in place,
                // without any state switch.
                this.StartupPanel.SelectedTab = tabToSelect;
            }
            else
            {
                // Otherwise a switch to this same state is requested, with arguments only for an
                // explicit tab. Ctrl+O while another state is active gives XPPanelArguments
                // carrying OPEN_TAB. The panel item passes null arguments, so ExecuteState
                // refreshes the current tab.
                XPPanelArguments args = null;

                if (tabToSelect != -1)
                {
                    args = new XPPanelArguments()
                    {
                        SelectedTab = tabToSelect
                    };
                }

                RequestSwitchState(typeof(XPPanelState), true, args);
            }
        }

        /// <summary>
        /// Checks if the <see cref="ShowXPPanelCommand" /> command can be executed
        /// </summary>
        /// <param name="commandParameter"></param>
        /// <returns></returns>
        private bool CanExecuteShowXPPanel(object commandParameter)
        {
            // The command can run only once the state is initialized; the parameter plays no part
            // in this.
            return this.IsInitialized;
        }

        #endregion

        #endregion

        #region Events callbacks

        /// <summary>
        /// Callback of <see cref="StartupPanelVM.FileNewEvent" />
        /// </summary>
        private void OnCreateNewProjectRequired(object sender, IFWGenericEventArgs<object> e)
        {
            // The panel's new-file request becomes a switch to project creation, with no
            // arguments.
            RequestSwitchState(typeof(CreateProjectState), true);
        }

        /// <summary>
        /// Callback of <see cref="StartupPanelVM.FileOpenEvent" />
        /// </summary>
        private void OnOpenFileRequired(string filePath, bool isReadOnly, bool isPlayOnly, bool isTemplate)
        {
            // An empty or whitespace path means no file was chosen, so the open-project state is
            // entered instead, with ImportPowerpointMode off.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                RequestSwitchState(typeof(OpenProjectState), true, new OpenProjectArguments()
                {
                    ImportPowerpointMode = false
                });
            }
            else
            {
                var openMode = OpenMode.None;
                // The mail or web-link origin is consumed here. The flag is read once and reset,
                // so only the first open after such a link uses OpenMode.MailOrWebLink; later
                // opens use OpenMode.None.
                if (this.StartupPanel != null && this.StartupPanel.HasCommandArgsFromMail)
                {
                    openMode = OpenMode.MailOrWebLink;
                    // mail downloading must be unique for each use, so reinit value
                    this.StartupPanel.HasCommandArgsFromMail = false;
                }

                // The panel's read-only, play-only and template flags are passed to the workspace
                // unchanged, together with the chosen path.
                RequestSwitchState(typeof(WorkspaceState), true, new WorkspaceArguments()
                {
                    IsReadOnly = isReadOnly,
                    IsPlayOnly = isPlayOnly,
                    ProjectPath = filePath,
                    IsTemplate = isTemplate,
                    OpenMode = openMode
                });
            }
        }

        /// <summary>
        /// Callback of <see cref="StartupPanelVM.ImportFromPowerpointEvent" />
        /// </summary>
        private void OnImportFromPowerpointRequired(object sender, IFWGenericEventArgs<object> e)
        {
            // Both import requests go to the open-project state and differ only in the mode flag
            // they set: ImportPowerpointMode here, ImportFolderMode for a folder import.
            RequestSwitchState(typeof(OpenProjectState), true, new OpenProjectArguments()
            {
                ImportPowerpointMode = true
            });
        }

        /// <summary>
        /// Callback of <see cref="StartupPanelVM.FolderImportEvent" />
        /// </summary>
        private void OnFolderImportRequired(object sender, IFWGenericEventArgs<object> e)
        {
            RequestSwitchState(typeof(OpenProjectState), true, new OpenProjectArguments()
            {
                ImportFolderMode = true
            });
        }

        /// <summary>
        /// Once the panel has loaded the experience list, a pending publish request from the
        /// arguments is started. Without publish arguments, or with an empty ID, nothing happens.
        /// Arguments are not cleared here, so the later published, canceled or upload-failure
        /// callback still finds them.
        /// </summary>
        private void OnRetrieveExperiencesCompleted(object sender, IFWGenericEventArgs<object> args)
        {
            var publishArgs = this.Arguments as XPPanelPublishArguments;

            if (publishArgs != null && !string.IsNullOrWhiteSpace(publishArgs.ExperienceId))
            {
                this.StartupPanel.PublishCurrentExperience(publishArgs.ExperienceId);
            }
        }

        /// <summary>
        /// Ends a publish started from publish arguments. Arguments are cleared first, so a second
        /// published event for the same request does nothing.
        /// </summary>
        private void OnExperiencePublished(object sender, System.EventArgs args)
        {
            var publishArgs = this.Arguments as XPPanelPublishArguments;

            if (publishArgs != null && !string.IsNullOrWhiteSpace(publishArgs.ExperienceId))
            {
                this.Arguments = null;

                // Going back to the previous state returns immediately, skipping both the unlock
                // and the exit check below. Otherwise the experience is unlocked, and the composer
                // exits if the arguments ask for it.
                if (publishArgs.ReturnToPreviousStateAfterPublish)
                {
                    this.RequestGoToPrevious(true);
                    return;
                }

                this.StartupPanel.UnlockExperience(publishArgs.ExperienceId);

                if (publishArgs.CloseComposerAfterPublish)
                {
                    this.Context.RequestExit();
                }
            }
        }

        /// <summary>
        /// Performs the same cleanup as OnExperiencePublished, except that the experience is not
        /// unlocked. It returns to the previous state if requested, and otherwise exits if
        /// requested.
        /// </summary>
        private void OExperiencePublishCanceled(object sender, System.EventArgs e)
        {
            var publishArgs = this.Arguments as XPPanelPublishArguments;

            if (publishArgs != null && !string.IsNullOrWhiteSpace(publishArgs.ExperienceId))
            {
                this.Arguments = null;

                if (publishArgs.ReturnToPreviousStateAfterPublish)
                {
                    this.RequestGoToPrevious(true);
                    return;
                }

                if (publishArgs.CloseComposerAfterPublish)
                {
                    this.Context.RequestExit();
                }
            }
        }

        /// <summary>
        /// Reports an upload that failed on missing files. Each font resource of the loaded
        /// presentation whose dependency path appears inside one of the missing URIs has the items
        /// using that font collected under that path. The wording of the dialog depends on how many
        /// paths ended up with items, and a pending publish request is closed afterwards.
        /// </summary>
        private void OnFileNotFoundWhenUploading(object sender, IFWGenericEventArgs<ExperienceException> e)
        {
            // Keys are dependency paths of missing font files, and values are the composites using
            // the font. A later match on the same path replaces the earlier list.
            var errors = new Dictionary<string, List<CompositeModel>>();

            // Without a presentation service or a loaded model, nothing is collected and the
            // generic message from the event is shown.
            var ps = ServicesLocator.Resolve<IPresentationService>();
            if (ps != null && ps.PresentationModel != null)
            {
                // ErrorData of any type other than List<Uri>, or an empty list, also leads to the
                // generic message, as does a model without resources.
                var uris = e.Param.ErrorData as List<Uri>;
                var presentationModel = ps.PresentationModel;
                if (uris != null && uris.Count > 0 && presentationModel.Resources != null && presentationModel.Resources.Count > 0)
                {
                    var missingFonts = new List<string>();

                    foreach (var uri in uris)
                    {
                        if (uri != null)
                        {
                            // Missing URIs are compared in their string form, and null entries are
                            // dropped.
                            missingFonts.Add(uri.ToString());
                        }
                    }

                    foreach (var resource in presentationModel.Resources)
                    {
                        if (resource != null && resource.Type == "font")
                        {
                            foreach (var dependency in resource.Dependencies)
                            {
                                var uriPath = string.Empty;

                                // The dependency path depends on the URI kind: the absolute path
                                // of an explicit URI, or the relative path of a data or local URI.
                                // Any other kind leaves the path empty, and the empty-path guard
                                // below then skips the dependency.
                                if (dependency.URI is ExplicitUriValueModel)
                                {
                                    uriPath = ((dependency.URI as ExplicitUriValueModel).ExplicitUri.AbsolutePath);
                                }
                                else if (dependency.URI is DataUriValueModel)
                                {
                                    uriPath = ((dependency.URI as DataUriValueModel).DataRelativePath);
                                }
                                else if (dependency.URI is LocalUriValueModel)
                                {
                                    uriPath = ((dependency.URI as LocalUriValueModel).LocalRelativePath);
                                }

                                var missingFontPath = missingFonts.Where(path => path.Contains(uriPath)).FirstOrDefault();
                                
                                if (!string.IsNullOrEmpty(uriPath) && !string.IsNullOrEmpty(missingFontPath))
                                {
                                    // The font resource's default value supplies the font name
                                    // that items refer to.
                                    var fontValue = (resource.DefaultValue as ValuePropertyValueModel).Data.ToString();
                                    if (!string.IsNullOrEmpty(fontValue))
                                    {
                                        // check if the current font matches the missing font
                                        var fontInfo = IFWFontHelper.GetFontInfo(fontValue);
                                        // A value not recognised as it stands but starting with
                                        // "./#" is retried without that prefix, so "./#Lato"
                                        // becomes "Lato". If neither lookup yields font info, the
                                        // dependency is skipped.
                                        if (fontInfo == null && fontValue.StartsWith("./#"))
                                        {
                                            fontInfo = IFWFontHelper.GetFontInfo(fontValue.Remove(0, 3));
                                        }

                                        if (fontInfo != null)
                                        {
                                            // The shared list field is replaced for every matched
                                            // dependency because PopulateAssetsUsingFontList
                                            // appends to it, so each dictionary entry keeps its
                                            // own list. The walk starts at the presentation model
                                            // itself.
                                            m_lstCompositesUsingMissingFontFiles = new List<CompositeModel>();
                                            PopulateAssetsUsingFontList(presentationModel, fontInfo);

                                            // A path whose font is used by no item is left out of
                                            // the dictionary and therefore counts toward the
                                            // generic case.
                                            if (m_lstCompositesUsingMissingFontFiles.Count > 0)
                                            {
                                                errors[uriPath] = m_lstCompositesUsingMissingFontFiles;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // display a MessageBox showing the list of Experienceitems that reference each missing file

            // Singular case, one file, few experience item that references the file
            if (errors.Count == 1)
            {
                // With one missing path, the message names its file and lists either the single
                // item or up to 50 items.
                var e1 = errors.First();
                var title = "";
                // file has a single reference
                if (e1.Value.Count == 1)
                {
                    var currentName = string.Join("/", e1.Value[0].GetFullPath().Replace("player://visuals/", "").Split('/').Skip(1));
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                        e.Param.ErrorTitle,
                        "Your experience references a file, \"" + Path.GetFileName(e1.Key) + "\", that cannot be found. This font is used by the following item:\n" + currentName + "\nEnsure the file is present then try again. If the problem persists, please contact Technical Support.",
                                          "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                          null,
                                          MessageBoxAction.OK);
                }
                else
                {
                    // up to 50 references, list them all
                    if (e1.Value.Count <= 50)
                    {
                        foreach (var composite in e1.Value)
                        {
                            var currentName = string.Join("/", composite.GetFullPath().Replace("player://visuals/", "").Split('/').Skip(1));
                            title += "- " + currentName + "\n";
                        }
                    }
                    // more than 50 references, only take the 50 first 'lines' as reference
                    else
                    {

                        // Only the first 50 items are listed, followed by a count of the rest. For
                        // example, 73 items give 50 lines and then "and 23 others.".
                        for (int i = 0; i < 50; i++)
                        {
                            var currentName = string.Join("/", e1.Value[i].GetFullPath().Replace("player://visuals/", "").Split('/').Skip(1));
                            title += "- " + currentName + "\n";
                        }
                        title += "and " + (e1.Value.Count - 50) + " others.\n";
                    }

                    // show message
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                                                                e.Param.ErrorTitle,
                                                                "Your experience references a file, \"" + Path.GetFileName(e1.Key) + "\", that cannot be found. This font is used by the following items:\n" + title + "Ensure the file is present then try again. If the problem persists, please contact Technical Support.",
                                                                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                                                                null,
                                                                                MessageBoxAction.OK);
                }
            }
            // more than 1 missing file
            else if (errors.Count > 1)
            {
                // Every file name is added in quotes followed by ", ", and the sentence relies on
                // that trailing separator: two files read "\"a.ttf\", \"b.ttf\", that cannot be
                // found". The items of all paths go into one shared list, with each path capped at
                // 50 lines as in the single-path case.
                var title = "";                
                var message = "";

                foreach (var detailedError in errors)
                {
                    title += "\"" + Path.GetFileName(detailedError.Key) + "\", ";

                    if (detailedError.Value.Count <= 50)
                    {
                        foreach (var composite in detailedError.Value)
                        {
                            message += "- " + string.Join("/", composite.GetFullPath().Replace("player://visuals/", "").Split('/').Skip(1)) + "\n";
                        }
                    }
                    else
                    {

                        for (int i = 0; i < 50; i++)
                        {
                            var currentName = string.Join("/", detailedError.Value[i].GetFullPath().Replace("player://visuals/", "").Split('/').Skip(1));
                            message += "- " + currentName + "\n";
                        }
                        message += "and " + (detailedError.Value.Count - 50) + " others.\n";
                    }
                }

                ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                                                              e.Param.ErrorTitle,
                                                              "Your experience references files, " + title + "that cannot be found. This fonts are used by the following asset(s):\n" + message + "Ensure the files are present then try again. If the problem persists, please contact Technical Support.",
                                                                              "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                                                              null,
                                                                              MessageBoxAction.OK);
            }
            // missing fonts not used in an actual widget, no referenced item and generic message
            else if (errors.Count == 0)
            {
                // ErrorTitle and ErrorMessage from the event are shown unchanged when no item
                // could be linked to a missing font.
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                                                                e.Param.ErrorTitle,
                                                                e.Param.ErrorMessage,
                                                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                                                null,
                                                                MessageBoxAction.OK);
            }

            // Once the dialog call returns, a pending publish request is closed exactly as on a
            // canceled publish: the state returns to the previous one or exits if the arguments
            // ask for it, and the experience stays locked.
            var publishArgs = this.Arguments as XPPanelPublishArguments;

            if (publishArgs != null && !string.IsNullOrWhiteSpace(publishArgs.ExperienceId))
            {
                this.Arguments = null;

                if (publishArgs.ReturnToPreviousStateAfterPublish)
                {
                    this.RequestGoToPrevious(true);
                    return;
                }

                if (publishArgs.CloseComposerAfterPublish)
                {
                    this.Context.RequestExit();
                }
            }
        }

        /// <summary>
        /// Callback of <see cref="StartupPanelVM.UnlockClosedExperienceEvent" />
        /// </summary>
        private void OnUnlockClosedExperienceRequired(object sender, IFWGenericEventArgs<string> e)
        {
            // Without a services locator the request is dropped.
            if (this.ServicesLocator == null)
            {
                return;
            }

            IPresentationService presentationService = this.ServicesLocator.Resolve<IPresentationService>();

            if (this.StartupPanel != null && presentationService != null)
            {
                // The requested experience is unlocked unless it is the presentation currently
                // loaded, which keeps its lock. With no loaded presentation, any ID is unlocked.
                // Nothing happens while there is no panel or no presentation service.
                if (presentationService.PresentationModel == null || (presentationService.PresentationModel != null && presentationService.PresentationModel.Id != e.Param))
                {
                    this.StartupPanel.UnlockExperience(e.Param);
                }
            }
        }

        /// <summary>
        /// Ends a cloud download started from download arguments. The panel stops waiting for
        /// actions in every case. Arguments are cleared, and the composer may exit, only when they
        /// are download arguments with a non-empty ID.
        /// </summary>
        private void OnWriteAccessProcessingFinished(object sender, System.EventArgs args)
        {
            StartupPanel.IsWaitingForActions = false;

            var args_cast = this.Arguments as XPPanelDownloadArguments;
            if (args_cast != null && !string.IsNullOrWhiteSpace(args_cast.ExperienceId))
            {
                this.Arguments = null;

                if (args_cast.CloseComposerAfterDownload)
                {
                    this.Context.RequestExit();
                }
            }
        }

        /// <summary>
        /// Callback of <see cref="StartupPanelVM.LogoutRequired" />
        /// </summary>
        private void OnLogoutRequired(object sender, EventArgs e)
        {
            // ShowMessageBox returns the Name of the chosen action, which is compared below
            // against the name of OK.
            var logout = ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                "Log out?",
                "Are you sure you want to log out?",
                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png",
                                              null,
                MessageBoxAction.OK, MessageBoxAction.Cancel);

            if (logout != MessageBoxAction.OK.Name)
            {
                return;
            }

            // Log out is done only after the user confirms it with OK; Cancel or closing the
            // dialog keeps the user signed in.
            this.RequestSwitchState(typeof(LoginState), false, new LoginStateArguments()
                    {
                        IsLogoutRequired = true
                    }
                    ,true);
        }

        /// <summary>
        /// Callback of <see cref="StartupPanelVM.IsVisibleChanged" />
        /// </summary>
        private void OnStartupPanelIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Visibility changes that this state makes itself, with the ignore flag raised, stop
            // here.
            if (this.m_bIgnoreVisibilityChanges)
            {
                return;
            }

            // Any other hide of the panel while this state is active and not idle requests a
            // return to the previous state. Becoming visible, or hiding while inactive or idle,
            // does nothing.
            if (!args.NewValue && this.IsActivated && !this.IsIdle)
            {
                this.RequestGoToPrevious(true);
            }
        }

        /// <summary>
        /// Walks the model tree depth-first and appends to m_lstCompositesUsingMissingFontFiles
        /// each space, collection or asset that uses the given font, either through a SetFont
        /// trigger action or, for assets, through font properties. The list must exist before the
        /// call. The Contains checks keep each composite in it at most once, even when it matches
        /// in several ways.
        /// </summary>
        private void PopulateAssetsUsingFontList(CompositeModel refComposite, IFWFontInfo refIFWFontInfo)
        {
            if (refComposite is PresentationModel)
            {
                PresentationModel presentationModel = refComposite as PresentationModel;

                if (presentationModel.Spaces != null)
                {
                    // A presentation is never added itself; only its spaces are searched.
                    foreach (var space in presentationModel.Spaces)
                    {
                        this.PopulateAssetsUsingFontList(space, refIFWFontInfo);                        
                    }
                }
            }
            else if (refComposite is SpaceModel)
            {
                SpaceModel spaceModel = refComposite as SpaceModel;

                // add the font actions
                if (this.HasSetFontAction(spaceModel, refIFWFontInfo) && !this.m_lstCompositesUsingMissingFontFiles.Contains(spaceModel))
                {
                    this.m_lstCompositesUsingMissingFontFiles.Add(spaceModel);
                }

                // Each layer is passed back into this method, so it is examined only if it is one
                // of the model types handled here; anything else is ignored.
                if (spaceModel.Layers != null)
                {
                    foreach (var layerModel in spaceModel.Layers)
                    {
                        this.PopulateAssetsUsingFontList(layerModel, refIFWFontInfo);
                    }
                }
            }
            else if (refComposite is CollectionModel)
            {
                CollectionModel collectionModel = refComposite as CollectionModel;

                // add the font actions
                if (this.HasSetFontAction(collectionModel, refIFWFontInfo) && !this.m_lstCompositesUsingMissingFontFiles.Contains(collectionModel))
                {
                    this.m_lstCompositesUsingMissingFontFiles.Add(collectionModel);
                }

                if (collectionModel.Providers != null)
                {
                    foreach (var itemProviderModel in collectionModel.Providers)
                    {
                        // Only visual item providers are followed, through their Visual; other
                        // provider kinds are not searched.
                        if (itemProviderModel is VisualCollectionItemProviderModel)
                        {
                            this.PopulateAssetsUsingFontList((itemProviderModel as VisualCollectionItemProviderModel).Visual, refIFWFontInfo);
                        }
                    }
                }
            }
            else if (refComposite is AssetModel)
            {
                AssetModel assetModel = refComposite as AssetModel;

                // add the font actions
                if (this.HasSetFontAction(assetModel, refIFWFontInfo) && !this.m_lstCompositesUsingMissingFontFiles.Contains(assetModel))
                {
                    this.m_lstCompositesUsingMissingFontFiles.Add(assetModel);
                }

                // An asset counts when its value-typed "Font" property resolves to the same font
                // info. The DefaultRichText fallback list is checked only when that property is
                // absent or has no value data.
                if (assetModel.Properties != null)
                {
                    // Add the text widget properties that would contain missing fonts
                    var fontProperty = assetModel.Properties.FirstOrDefault(property => property.Name == "Font" && property.Type == PartEnumType.Value);
                    if (fontProperty != null && fontProperty.Value is ValuePropertyValueModel && (fontProperty.Value as ValuePropertyValueModel).Data != null)
                    {
                        var fontValue = (fontProperty.Value as ValuePropertyValueModel).Data.ToString();
                        if(!string.IsNullOrEmpty(fontValue))
                        {
                            var fontInfo = IFWFontHelper.GetFontInfo(fontValue);
                            if (fontInfo == refIFWFontInfo && !this.m_lstCompositesUsingMissingFontFiles.Contains(assetModel))
                            {
                                this.m_lstCompositesUsingMissingFontFiles.Add(assetModel);
                            }
                        }
                    }
                    else if(assetModel.Visual == "DefaultRichText") // font fallback case, widget with DefaultRichText visual
                    {
                        // FontFamiliesList holds comma-separated family names, and each one is
                        // compared after any "./#" prefix is removed. For example, "./#Lato,Arial"
                        // checks "Lato" and then "Arial", and the asset is added on the first
                        // match.
                        var fontFamiliesList = assetModel.Properties.FirstOrDefault(property => property.Name == "FontFamiliesList" && property.Type == PartEnumType.LIST);
                        if (fontFamiliesList != null && fontFamiliesList.Value is ValuePropertyValueModel && (fontFamiliesList.Value as ValuePropertyValueModel).Data != null)
                        {
                            var fontValue = (fontFamiliesList.Value as ValuePropertyValueModel).Data.ToString();
                            if (!string.IsNullOrEmpty(fontValue))
                            {
                                var fonts = fontValue.Split(',');
                                foreach (var font in fonts)
                                {
                                    var fontName = font.ToString();
                                    if (fontName.StartsWith("./#"))
                                    {
                                        fontName = fontName.Substring(3);
                                    }
                                    var fontInfoFontFallback = IFWFontHelper.GetFontInfo(fontName);
                                    if (fontInfoFontFallback == refIFWFontInfo && !this.m_lstCompositesUsingMissingFontFiles.Contains(assetModel))
                                    {
                                        this.m_lstCompositesUsingMissingFontFiles.Add(assetModel);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as a trigger attached to the composite invokes a service named
        /// "SetFont" or "SetFontAction" with a value parameter whose data resolves to the given
        /// font info. A null composite, empty collections, and every other attachment, action or
        /// parameter kind lead to false.
        /// </summary>
        private bool HasSetFontAction(CompositeModel refCompositeModel, IFWFontInfo refIFWFontInfo)
        {
            if (refCompositeModel != null && refCompositeModel.Attachments != null && refCompositeModel.Attachments.Count > 0)
            {
                foreach (var attachment in refCompositeModel.Attachments)
                {
                    if (attachment is TriggerModel)
                    {
                        var trigger = attachment as TriggerModel;
                        if (trigger.Actions != null && trigger.Actions.Count > 0)
                        {
                            foreach (var action in trigger.Actions)
                            {
                                if (action is InvokeServiceModel)
                                {
                                    var serviceAction = action as InvokeServiceModel;
                                    if (serviceAction.Name == "SetFont" || serviceAction.Name == "SetFontAction")
                                    {
                                        if (serviceAction.Parameters != null && serviceAction.Parameters.Count > 0)
                                        {
                                            foreach (var param in serviceAction.Parameters)
                                            {
                                                if (param != null && param.Parameter is ValueParameterModel)
                                                {
                                                    var p = param.Parameter as ValueParameterModel;
                                                    if (p != null && p.Value is ValuePropertyValueModel && (p.Value as ValuePropertyValueModel).Data != null)
                                                    {
                                                        // Each parameter value is looked up exactly as it is
                                                        // stored; the "./#" prefix handling used for
                                                        // resources and fallback lists is not applied here.
                                                        var fontValue = (p.Value as ValuePropertyValueModel).Data.ToString();
                                                        if (!string.IsNullOrEmpty(fontValue))
                                                        {
                                                            var fontInfo = IFWFontHelper.GetFontInfo(fontValue);
                                                            if (fontInfo == refIFWFontInfo)
                                                            {
                                                                return true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
