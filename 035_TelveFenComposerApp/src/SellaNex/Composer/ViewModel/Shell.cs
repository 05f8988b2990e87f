/*
 * Builds the view model behind the main window: it creates the shell's commands and menus, sets up
 * the player perspective from the command line, and owns the state manager whose transitions it
 * follows. Each exposed member goes through the same setter chain of validate, store, handle,
 * notify and raise, so bindings and typed change events stay in step. Construction order matters:
 * the commands must exist before the menus capture them, and the state manager is attached last,
 * which subscribes the shell to its state changes and exit event. Those handlers swap the
 * workspace layout, pass update-window requests on to the view, and on exit dispose the shell
 * before raising DoExitEvent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Common;
using SellaNex.Licensing;
using SellaNex.Network;
using SellaNex.Monitoring;
using SellaNex.Composer.Common.States;
using SellaNex.Composer.Common.Workspace;
using SellaNex.Composer.ViewServices;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Presentation.InterfaceAssets.JavaScript.Embedded;

namespace SellaNex.Composer.ViewModel
{
    /// <summary>
    /// ViewModel for Composer shell.
    /// </summary>
    public class Shell : IFWViewModel, IIFWServicesClient
    {

        #region Properties

        /// <summary>
        /// Public and writable, so it can be replaced or cleared after construction. The command
        /// handlers check it for null before resolving optional services, but the menu builders
        /// resolve IMainMenuService from it without a check, so it must be set and hold that
        /// service when the menus are built.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        #region StateManager

        /// <summary>
        /// Protected so subclasses can read it. Writing the field directly skips
        /// HandleStateManagerChanged, which would leave event subscriptions and the
        /// AddReference/RemoveReference pairing out of step with the stored manager.
        /// </summary>
        protected ComposerStateManagerVM m_refStateManager;

        /// <summary>
        /// Every property in this class follows this setter chain. Example: assigning the instance
        /// already held makes Validate return false, so nothing runs. Assigning null over a live
        /// manager detaches it and then raises the change with (old, null).
        /// </summary>
        public ComposerStateManagerVM StateManager
        {
            get { return m_refStateManager; }
            set
            {
                var oldValue = m_refStateManager;
                if (ValidateStateManagerChange(oldValue, value))
                {
                    m_refStateManager = value;
                    // Handle runs after the field is stored, so anything it calls already sees the
                    // new manager through the getter.
                    HandleStateManagerChanged(oldValue, m_refStateManager);
                    // The untyped property notification goes out before the typed event. Both run
                    // only after the handlers have been moved to the new manager.
                    NotifyPropertyChanged("StateManager");
                    RaiseStateManagerChanged(oldValue, m_refStateManager);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ComposerStateManagerVM> StateManagerChanged;

        /// <summary>
        /// Copies the delegate to a local before the null check, so a subscriber leaving between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        protected void RaiseStateManagerChanged(ComposerStateManagerVM refOldValue, ComposerStateManagerVM refNewValue)
        {
            var handler = StateManagerChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<ComposerStateManagerVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Virtual veto point. The default rejects only a reference-identical value, and an
        /// override can refuse other changes; a refused change leaves the field, subscriptions and
        /// events untouched.
        /// </summary>
        protected virtual bool ValidateStateManagerChange(ComposerStateManagerVM refOldValue, ComposerStateManagerVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Moves the shell's subscriptions from the old manager to the new one. The old manager is
        /// always detached first, and Validate has already ruled out old and new being the same
        /// instance.
        /// </summary>
        protected virtual void HandleStateManagerChanged(ComposerStateManagerVM refOldValue, ComposerStateManagerVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.CurrentStateChanged -= OnComposerStateChanged;
                refOldValue.ExitEvent -= OnComposerStateExitEvent;
                // Releases the reference this shell took when it attached this manager, after its
                // handlers have been removed.
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                // Takes a reference before subscribing. It is balanced by the RemoveReference call
                // when this manager is later replaced or cleared, including through Dispose.
                refNewValue.AddReference(null);
                refNewValue.CurrentStateChanged += OnComposerStateChanged;
                refNewValue.ExitEvent += OnComposerStateExitEvent;
            }
        }

        #endregion

        #region WorkspaceManager

        /// <summary>
        /// Assigned from OnComposerStateChanged whenever the state manager enters a WorkspaceState,
        /// and cleared in Dispose.
        /// </summary>
        protected WorkspaceLayoutManager m_refWorkspaceManager;

        public WorkspaceLayoutManager WorkspaceManager
        {
            get { return m_refWorkspaceManager; }
            set
            {
                var oldValue = m_refWorkspaceManager;
                if (ValidateWorkspaceManagerChange(oldValue, value))
                {
                    m_refWorkspaceManager = value;
                    HandleWorkspaceManagerChanged(oldValue, m_refWorkspaceManager);
                    NotifyPropertyChanged("WorkspaceManager");
                    RaiseWorkspaceManagerChanged(oldValue, m_refWorkspaceManager);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<WorkspaceLayoutManager> WorkspaceManagerChanged;

        protected void RaiseWorkspaceManagerChanged(WorkspaceLayoutManager refOldValue, WorkspaceLayoutManager refNewValue)
        {
            var handler = WorkspaceManagerChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<WorkspaceLayoutManager>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateWorkspaceManagerChange(WorkspaceLayoutManager refOldValue, WorkspaceLayoutManager refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook that subclasses can override to react when the workspace layout manager is
        /// swapped.
        /// </summary>
        protected virtual void HandleWorkspaceManagerChanged(WorkspaceLayoutManager refOldValue, WorkspaceLayoutManager refNewValue)
        {
        }

        #endregion

        #region MainMenu

        protected MainMenuVM m_refMainMenu;

        public MainMenuVM MainMenu
        {
            get { return m_refMainMenu; }
            // Protected setter: within this class it is only assigned in InitializeMainMenu, so
            // outside code can observe the main menu but not replace it.
            protected set
            {
                var oldValue = m_refMainMenu;
                if (ValidateMainMenuChange(oldValue, value))
                {
                    m_refMainMenu = value;
                    HandleMainMenuChanged(oldValue, m_refMainMenu);
                    NotifyPropertyChanged("MainMenu");
                    RaiseMainMenuChanged(oldValue, m_refMainMenu);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<MainMenuVM> MainMenuChanged;

        protected void RaiseMainMenuChanged(MainMenuVM refOldValue, MainMenuVM refNewValue)
        {
            var handler = MainMenuChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<MainMenuVM>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateMainMenuChange(MainMenuVM refOldValue, MainMenuVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleMainMenuChanged(MainMenuVM refOldValue, MainMenuVM refNewValue)
        {
        }

        #endregion

        #region PopupMenu

        /// <summary>
        /// Created alongside the main menu in InitializeMainMenu. Unlike MainMenu, its setter is
        /// public.
        /// </summary>
        protected PopUpMenuVM m_refPopupMenu;

        public PopUpMenuVM PopupMenu
        {
            get { return m_refPopupMenu; }
            set
            {
                var oldValue = m_refPopupMenu;
                if (ValidatePopupMenuChange(oldValue, value))
                {
                    m_refPopupMenu = value;
                    HandlePopupMenuChanged(oldValue, m_refPopupMenu);
                    NotifyPropertyChanged("PopupMenu");
                    RaisePopupMenuChanged(oldValue, m_refPopupMenu);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PopUpMenuVM> PopupMenuChanged;

        protected void RaisePopupMenuChanged(PopUpMenuVM refOldValue, PopUpMenuVM refNewValue)
        {
            var handler = PopupMenuChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<PopUpMenuVM>(refOldValue, refNewValue));
        }

        protected virtual bool ValidatePopupMenuChange(PopUpMenuVM refOldValue, PopUpMenuVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandlePopupMenuChanged(PopUpMenuVM refOldValue, PopUpMenuVM refNewValue)
        {
        }

        #endregion

        #region ExitCommand

        protected IFWDelegateCommand m_refExitCommand;

        /// <summary>
        /// Bound to ExecuteExitCommand and placed in the File menu. The menu item stores this
        /// command instance when it is built, so assigning a new command later does not change the
        /// item already registered.
        /// </summary>
        public IFWDelegateCommand ExitCommand
        {
            get { return m_refExitCommand; }
            set
            {
                var oldValue = m_refExitCommand;
                if (ValidateExitCommandChange(oldValue, value))
                {
                    m_refExitCommand = value;
                    HandleExitCommandChanged(oldValue, m_refExitCommand);
                    NotifyPropertyChanged("ExitCommand");
                    RaiseExitCommandChanged(oldValue, m_refExitCommand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ExitCommandChanged;

        protected void RaiseExitCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            var handler = ExitCommandChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateExitCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleExitCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #region FAQCommand

        protected IFWDelegateCommand m_refFAQCommand;

        /// <summary>
        /// Bound to ExecuteFAQCommand. The "Documentation" help item uses it, and that item also
        /// carries the F1 shortcut.
        /// </summary>
        public IFWDelegateCommand FAQCommand
        {
            get { return m_refFAQCommand; }
            set
            {
                var oldValue = m_refFAQCommand;
                if (ValidateFAQCommandChange(oldValue, value))
                {
                    m_refFAQCommand = value;
                    HandleFAQCommandChanged(oldValue, m_refFAQCommand);
                    NotifyPropertyChanged("FAQCommand");
                    RaiseFAQCommandChanged(oldValue, m_refFAQCommand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> FAQCommandChanged;

        protected void RaiseFAQCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            var handler = FAQCommandChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateFAQCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleFAQCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #region SupportCommand

        protected IFWDelegateCommand m_refSupportCommand;

        /// <summary>
        /// Bound to ExecuteSupportCommand and used by the "Support discussions" child of the help
        /// parent item.
        /// </summary>
        public IFWDelegateCommand SupportCommand
        {
            get { return m_refSupportCommand; }
            set
            {
                var oldValue = m_refSupportCommand;
                if (ValidateSupportCommandChange(oldValue, value))
                {
                    m_refSupportCommand = value;
                    HandleSupportCommandChanged(oldValue, m_refSupportCommand);
                    NotifyPropertyChanged("SupportCommand");
                    RaiseSupportCommandChanged(oldValue, m_refSupportCommand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> SupportCommandChanged;

        protected void RaiseSupportCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            var handler = SupportCommandChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateSupportCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleSupportCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #region TutorialCommand

        protected IFWDelegateCommand m_refTutorialCommand;

        /// <summary>
        /// Bound to ExecuteTutorialCommand and used by the "Tutorial" child of the help parent
        /// item.
        /// </summary>
        public IFWDelegateCommand TutorialCommand
        {
            get { return m_refTutorialCommand; }
            set
            {
                var oldValue = m_refTutorialCommand;
                if (ValidateTutorialCommandChange(oldValue, value))
                {
                    m_refTutorialCommand = value;
                    HandleTutorialCommandChanged(oldValue, m_refTutorialCommand);
                    NotifyPropertyChanged("TutorialCommand");
                    RaiseTutorialCommandChanged(oldValue, m_refTutorialCommand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> TutorialCommandChanged;

        protected void RaiseTutorialCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            var handler = TutorialCommandChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateTutorialCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleTutorialCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #region InstructionalVideosCommand

        protected IFWDelegateCommand m_refInstructionalVideosCommand;

        /// <summary>
        /// Bound to ExecuteInsctructionalVideosCommand and used by the "Instructional videos" child
        /// of the help parent item.
        /// </summary>
        public IFWDelegateCommand InstructionalVideosCommand
        {
            get { return m_refInstructionalVideosCommand; }
            set
            {
                var oldValue = m_refInstructionalVideosCommand;
                if (ValidateInstructionalVideosCommandChange(oldValue, value))
                {
                    m_refInstructionalVideosCommand = value;
                    HandleInstructionalVideosCommandChanged(oldValue, m_refInstructionalVideosCommand);
                    NotifyPropertyChanged("InstructionalVideosCommand");
                    RaiseInstructionalVideosCommandChanged(oldValue, m_refInstructionalVideosCommand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> InstructionalVideosCommandChanged;

        protected void RaiseInstructionalVideosCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            var handler = InstructionalVideosCommandChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateInstructionalVideosCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleInstructionalVideosCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #region MyTelveFenCommand

        protected IFWDelegateCommand m_refMyTelveFenCommand;

        /// <summary>
        /// Bound to ExecuteMyTelveFenCommand, which opens the configured server URL. Its menu item
        /// is registered as its own top-level help entry, not as a child.
        /// </summary>
        public IFWDelegateCommand MyTelveFenCommand
        {
            get { return m_refMyTelveFenCommand; }
            set
            {
                var oldValue = m_refMyTelveFenCommand;
                if (ValidateMyTelveFenCommandChange(oldValue, value))
                {
                    m_refMyTelveFenCommand = value;
                    HandleMyTelveFenCommandChanged(oldValue, m_refMyTelveFenCommand);
                    NotifyPropertyChanged("MyTelveFenCommand");
                    RaiseMyTelveFenCommandChanged(oldValue, m_refMyTelveFenCommand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> MyTelveFenCommandChanged;

        protected void RaiseMyTelveFenCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            var handler = MyTelveFenCommandChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateMyTelveFenCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleMyTelveFenCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #region DataTrackingDashboardCommand

        protected IFWDelegateCommand m_refDataTrackingDashboardCommand;

        /// <summary>
        /// Bound to ExecuteDataTrackingDashboardCommand, which builds a per-user URL from
        /// configuration and the licensed user id.
        /// </summary>
        public IFWDelegateCommand DataTrackingDashboardCommand
        {
            get { return m_refDataTrackingDashboardCommand; }
            set
            {
                var oldValue = m_refDataTrackingDashboardCommand;
                if (ValidateDataTrackingDashboardCommandChange(oldValue, value))
                {
                    m_refDataTrackingDashboardCommand = value;
                    HandleDataTrackingDashboardCommandChanged(oldValue, m_refDataTrackingDashboardCommand);
                    NotifyPropertyChanged("DataTrackingDashboardCommand");
                    RaiseDataTrackingDashboardCommandChanged(oldValue, m_refDataTrackingDashboardCommand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> DataTrackingDashboardCommandChanged;

        protected void RaiseDataTrackingDashboardCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            var handler = DataTrackingDashboardCommandChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateDataTrackingDashboardCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleDataTrackingDashboardCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #region SendDiagnosticCommand

        protected IFWDelegateCommand m_refSendDiagnosticCommand;

        /// <summary>
        /// Bound to ExecuteSendDiagnostic, which launches an executable found beside this assembly.
        /// </summary>
        public IFWDelegateCommand SendDiagnosticCommand
        {
            get { return m_refSendDiagnosticCommand; }
            set
            {
                var oldValue = m_refSendDiagnosticCommand;
                if (ValidateSendDiagnosticCommandChange(oldValue, value))
                {
                    m_refSendDiagnosticCommand = value;
                    HandleSendDiagnosticCommandChanged(oldValue, m_refSendDiagnosticCommand);
                    NotifyPropertyChanged("SendDiagnosticCommand");
                    RaiseSendDiagnosticCommandChanged(oldValue, m_refSendDiagnosticCommand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> SendDiagnosticCommandChanged;

        protected void RaiseSendDiagnosticCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            var handler = SendDiagnosticCommandChanged;
            if (handler != null) handler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateSendDiagnosticCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleSendDiagnosticCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// The step order is required. Commands are created before the menus because menu items
        /// copy the command references when they are built; reversing the order would register
        /// items holding null commands. The state manager is initialized and attached last.
        /// </summary>
        public Shell(IIFWServicesLocator servicesLocator)
        {
            ServicesLocator = servicesLocator;

            // get the perspective value from the command line
            var commandLineArguments = Environment.GetCommandLineArgs();
            // Used when no perspective switch appears among the process arguments.
            var perspective = "DOTNET";
            // Matches the switch prefix without regard to case but keeps the value's original
            // case. For example, "/perspective:Web" yields "Web". When several switches are given,
            // only the first one counts.
            var perspectiveSelected = commandLineArguments
                .Where(item => item.ToUpper().StartsWith("/PERSPECTIVE:"))
                .Select(item => item.Substring("/PERSPECTIVE:".Length))
                .FirstOrDefault();
            // Any matching switch replaces the default, even one with nothing after the colon.
            if (perspectiveSelected != null) perspective = perspectiveSelected;


            // Registered before the menus are built, so the service is already in the locator when
            // items flagged AutoRegisterShortcut are added.
            ServicesLocator.Add<IKeyShortCutService>(new KeyShortCutService());

            // Initialize commands
            InitializeCommands();

            // Initialize main menu
            InitializeMainMenu();
            // The perspective provider is registered, then configured with the parsed value, and
            // only then switched on. Each step resolves the service again from the locator rather
            // than keeping a local reference.
            servicesLocator.Add<IPlayerPerspectiveProviderService>(new PlayerPerspectiveProviderService(servicesLocator));
            servicesLocator.Resolve<IPlayerPerspectiveProviderService>().ConfigurePlayerPerspectiveProvider(perspective);
            servicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.SwitchToPerspective();

            //Create state manager
            var stateManager = new ComposerStateManagerVM();
            stateManager.Initialize(servicesLocator, new ComposerStatesContext());
            StateManager = stateManager;

            Logger.Info("TelveFen Composer started, let's start the show ");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs when the state manager raises ExitEvent. Dispose clears StateManager, which
        /// unsubscribes this handler and releases the manager. Only after that are DoExitEvent
        /// listeners told to close.
        /// </summary>
        private void OnComposerStateExitEvent(object sender, EventArgs eventArgs)
        {
            Dispose();
            RaiseDoExitEvent();
        }

        /// <summary>
        /// Keeps the shell's side subscriptions in line with the active state. Handlers are removed
        /// from an outgoing auto-update state before any are added to an incoming one, so a state
        /// is never subscribed twice.
        /// </summary>
        private void OnComposerStateChanged(object sender, IFWPropertyChangedEventArgs<ComposerState> args)
        {
            var oldAutoUpdateState = args.OldValue as AutoUpdateState;
            if (oldAutoUpdateState != null)
            {
                oldAutoUpdateState.ShowUpdateWindowRequested -= OnStateRequestShowUpdateWindow;
                oldAutoUpdateState.HideUpdateWindowRequested -= OnStateRequestHideUpdateWindow;
            }

            // Only a WorkspaceState updates the layout manager. Moving to any other state leaves
            // the previous WorkspaceManager in place. Re-entering a state that holds the same
            // manager is a no-op because of the validate step.
            var workspaceState = args.NewValue as WorkspaceState;
            if (workspaceState != null)
            {
                WorkspaceManager = workspaceState.WorkspaceManager;
            }

            var newAutoUpdateState = args.NewValue as AutoUpdateState;
            if (newAutoUpdateState != null)
            {
                newAutoUpdateState.ShowUpdateWindowRequested += OnStateRequestShowUpdateWindow;
                newAutoUpdateState.HideUpdateWindowRequested += OnStateRequestHideUpdateWindow;
            }

            // Asks WPF's CommandManager to re-query CanExecute on bound commands, since
            // availability can depend on the new state.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Passes the state's request on through the shell's own event, with the shell as sender,
        /// so the view only needs to listen to the shell.
        /// </summary>
        private void OnStateRequestShowUpdateWindow(object sender, EventArgs eventArgs)
        {
            RequestShowUpdateWindow();
        }

        private void OnStateRequestHideUpdateWindow(object sender, EventArgs eventArgs)
        {
            RequestHideUpdateWindow();
        }

        /// <summary>
        /// Initialize left menu commands
        /// </summary>
        private void InitializeCommands()
        {
            // Every command is wrapped around a private handler that ignores its parameter. The
            // setters raise change notifications even during construction.
            ExitCommand = new IFWDelegateCommand(ExecuteExitCommand);

            FAQCommand = new IFWDelegateCommand(ExecuteFAQCommand);
            InstructionalVideosCommand = new IFWDelegateCommand(ExecuteInsctructionalVideosCommand);
            TutorialCommand = new IFWDelegateCommand(ExecuteTutorialCommand);
            SupportCommand = new IFWDelegateCommand(ExecuteSupportCommand);
            MyTelveFenCommand = new IFWDelegateCommand(ExecuteMyTelveFenCommand);
            DataTrackingDashboardCommand = new IFWDelegateCommand(ExecuteDataTrackingDashboardCommand);
            SendDiagnosticCommand = new IFWDelegateCommand(ExecuteSendDiagnostic);

        }
        private void ExecuteSendDiagnostic(object o)
        {
            // Builds the path from the directory of the executing assembly, so the diagnostic tool
            // is expected next to it regardless of the current working directory.
            var fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TelveFenDiagnostic.exe");
            Process.Start(fileName);
        }

        private void ExecuteMyTelveFenCommand(object o)
        {

            try
            {
                // Starts from the server URL in the application configuration.
                var url = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl;

                // When the optional client service is registered, the URL is rewritten into an
                // auto-login form. Otherwise the plain configured URL is opened.
                if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                {
                    url = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(url);
                }

                // Hands the URL to Process.Start, which opens it through the operating system
                // shell.
                Process.Start(url);
            }
            catch (Exception exc)
            {
                // Any failure, whether in configuration, URL rewriting or launch, is logged with
                // only its message at high priority. Nothing is shown to the user.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message, IFWLogPriority.High);
            }
        }
        private void ExecuteDataTrackingDashboardCommand(object o)
        {
            try
            {
                // Example: a configured base B and user id U give B/data-tracking/?uid=U before
                // any auto-login rewrite.
                var url = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl + "/data-tracking/";
                url += "?uid=" + IFWLicenseService.Instance.UserId;

                if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                {
                    url = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(url);
                }

                Process.Start(url);
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Open Support web page
        /// </summary>
        /// <param name="o"></param>
        private void ExecuteSupportCommand(object o)
        {
            try
            {
                // The page is opened first. If Process.Start throws, the catch logs it and no
                // monitoring report is sent.
                Process.Start("http://support.vendor.example/discussions");

                if (ServicesLocator != null && ServicesLocator.HasService<IIFWMonitoringService>())
                {
                    // The report is sent only when a monitoring service is registered. All four
                    // online-help handlers send the same event name and differ only in the label
                    // ("Support", "Tutorial", "Videos", "Documentation").
                    ServicesLocator.Resolve<IIFWMonitoringService>()
                        .SendIFSReport("GET_ONLINE_HELP_MENU_ITEM_CLICKED", 0, "Support", true);
                }
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Open Tutorial web page
        /// </summary>
        /// <param name="o"></param>
        private void ExecuteTutorialCommand(object o)
        {
            try
            {
                // Same flow as the support handler: open a fixed page, then report with the
                // "Tutorial" label.
                Process.Start("http://support.vendor.example/kb/getting-started/tutorial-introduction");

                if (ServicesLocator != null && ServicesLocator.HasService<IIFWMonitoringService>())
                {
                    ServicesLocator.Resolve<IIFWMonitoringService>()
                        .SendIFSReport("GET_ONLINE_HELP_MENU_ITEM_CLICKED", 0, "Tutorial", true);
                }
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Open video web page
        /// </summary>
        /// <param name="o"></param>
        private void ExecuteInsctructionalVideosCommand(object o)
        {
            try
            {
                // Same flow as the support handler, reporting with the "Videos" label.
                Process.Start("http://www.vendor.example/learn/instructional-videos/");

                if (ServicesLocator != null && ServicesLocator.HasService<IIFWMonitoringService>())
                {
                    ServicesLocator.Resolve<IIFWMonitoringService>()
                        .SendIFSReport("GET_ONLINE_HELP_MENU_ITEM_CLICKED", 0, "Videos", true);
                }
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Open FAQ web page
        /// </summary>
        /// <param name="o"></param>
        private void ExecuteFAQCommand(object o)
        {
            try
            {
                // Backs the "Documentation" menu item and F1, and reports with the "Documentation"
                // label rather than the command's own name.
                Process.Start("http://support.vendor.example/kb");

                if (ServicesLocator != null && ServicesLocator.HasService<IIFWMonitoringService>())
                {
                    ServicesLocator.Resolve<IIFWMonitoringService>()
                        .SendIFSReport("GET_ONLINE_HELP_MENU_ITEM_CLICKED", 0, "Documentation", true);
                }
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Exit application command method
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteExitCommand(object param)
        {
            // Does not close anything itself. It asks the state context to exit, and the shell's
            // teardown happens in OnComposerStateExitEvent when the manager raises ExitEvent.
            // After Dispose has cleared StateManager, this does nothing.
            if (StateManager != null) StateManager.Context.RequestExit();
        }

        #endregion

        #region Main menu methods

        /// <summary>
        /// Initialize the main menu
        /// </summary>
        /// <remarks>
        /// Should not be done there. This information should be retrieved from the service locator in order to let the plugin add items in the main menu.
        /// We will be doing it this way, because of the time constraint.
        /// </remarks>
        private void InitializeMainMenu()
        {
            // Both menu view models are created before any items are added, with the same locator
            // they read services from.
            MainMenu = new MainMenuVM(ServicesLocator);

            PopupMenu = new PopUpMenuVM(ServicesLocator);

            // The File and Help items are built from command properties that InitializeCommands
            // must already have set.
            CreateFileMenuItem();
            CreateHelpMenuItem();
        }

        private void CreateFileMenuItem()
        {
            // Resolved without a check, so the menu service must already be registered in the
            // locator.
            var mainMenuService = ServicesLocator.Resolve<IMainMenuService>();

            // The collection initializer calls Add on the Commands collection the object already
            // owns instead of replacing it. This item therefore holds the ExitCommand instance
            // that exists at this moment.
            var parentMenu = new MainMenuItemInfos
            {
                Header = "Exit",
                MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu,
                IndexInMenu = 601,
                Commands =
                {
                    ExitCommand,
                }
            };

            mainMenuService.AddMenuItem(parentMenu);
        }

        private void CreateHelpMenuItem()
        {

            var mainMenuService = ServicesLocator.Resolve<IMainMenuService>();

            // Carries no command of its own. It only groups the four online-help children, whose
            // IndexInMenu values 1 to 4 set their positions within it.
            var parentMenu = new MainMenuItemInfos
            {
                Header = "Get online help",
                MenuCategory = MainMenuItemInfos.MenuCategories.HelpMenu,
                IndexInMenu = 1,
            };

            // F1 is given to this item with AutoRegisterShortcut set, so the shortcut runs
            // FAQCommand along with the menu entry.
            var documentationMenuItem = new MainMenuItemInfos
            {
                Header = "Documentation",
                MenuCategory = MainMenuItemInfos.MenuCategories.HelpMenu,
                InputKey = Key.F1,
                AutoRegisterShortcut = true,
                IndexInMenu = 1
            };
            documentationMenuItem.Commands.Add(FAQCommand);

            parentMenu.Items.Add(documentationMenuItem);


            var supportMenuItem = new MainMenuItemInfos
            {
                Header = "Support discussions",
                MenuCategory = MainMenuItemInfos.MenuCategories.HelpMenu,
                IndexInMenu = 2
            };
            supportMenuItem.Commands.Add(SupportCommand);

            parentMenu.Items.Add(supportMenuItem);

            var tutorialMenuItem = new MainMenuItemInfos
            {
                Header = "Tutorial",
                MenuCategory = MainMenuItemInfos.MenuCategories.HelpMenu,
                IndexInMenu = 3
            };
            tutorialMenuItem.Commands.Add(TutorialCommand);

            parentMenu.Items.Add(tutorialMenuItem);

            var onlineVideosMenuItem = new MainMenuItemInfos
            {
                Header = "Instructional videos",
                MenuCategory = MainMenuItemInfos.MenuCategories.HelpMenu,
                IndexInMenu = 4
            };
            onlineVideosMenuItem.Commands.Add(InstructionalVideosCommand);

            parentMenu.Items.Add(onlineVideosMenuItem);

            // One AddMenuItem call registers the parent together with the four children already
            // added to its Items.
            mainMenuService.AddMenuItem(parentMenu);


            // Added as a separate help-menu entry rather than a child of the online-help group.
            // Its IndexInMenu places it apart from that group.
            var myTelveFenMenuItem = new MainMenuItemInfos
            {
                Header = "Visit \"My TelveFen\" website",
                MenuCategory = MainMenuItemInfos.MenuCategories.HelpMenu,
                IndexInMenu = 102,
            };
            myTelveFenMenuItem.Commands.Add(MyTelveFenCommand);

            mainMenuService.AddMenuItem(myTelveFenMenuItem);

            // Also a separate help-menu entry, placed by its own IndexInMenu next to the previous
            // one.
            var dataTrackingDashboardMenuItem = new MainMenuItemInfos
            {
                Header = "Consult Data Tracking dashboard",
                MenuCategory = MainMenuItemInfos.MenuCategories.HelpMenu,
                IndexInMenu = 103,
            };
            dataTrackingDashboardMenuItem.Commands.Add(DataTrackingDashboardCommand);

            mainMenuService.AddMenuItem(dataTrackingDashboardMenuItem);
            // The last of the separate help-menu entries, added the same way as the two before it.
            var sendDiagnosticMenuItem = new MainMenuItemInfos
            {
                Header = "Send diagnostic",
                MenuCategory = MainMenuItemInfos.MenuCategories.HelpMenu,
                IndexInMenu = 105,
            };
            sendDiagnosticMenuItem.Commands.Add(SendDiagnosticCommand);

            mainMenuService.AddMenuItem(sendDiagnosticMenuItem);

        }

        #endregion


        #region IFWDisposableObject implementation

        /// <summary>
        /// Called from OnComposerStateExitEvent. Clearing WorkspaceManager and StateManager goes
        /// through their setters, so the state manager's handlers are detached and its reference
        /// released, and both changes are announced. Repeating either assignment on an already-null
        /// field does nothing.
        /// </summary>
        override public void Dispose()
        {

            WorkspaceManager = null;
            StateManager = null;

            // Releases the shared Bluetooth LE service singleton as part of shell teardown.
            BluetoothLowEnergyService.DisposeSingleton();
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised only after the shell has disposed itself in response to the state manager's exit,
        /// so listeners receive a shell that no longer holds a state manager.
        /// </summary>
        public event EventHandler DoExitEvent;
        private void RaiseDoExitEvent()
        {
            var handler = DoExitEvent;
            if (handler != null) handler(this, new EventArgs());
        }

        /// <summary>
        /// Passed on from the active auto-update state, for the view to open its update window.
        /// </summary>
        public event EventHandler ShowUpdateWindowRequested;
        protected void RequestShowUpdateWindow()
        {
            var handler = ShowUpdateWindowRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Counterpart to ShowUpdateWindowRequested, passed on from the same auto-update state.
        /// </summary>
        public event EventHandler HideUpdateWindowRequested;
        protected void RequestHideUpdateWindow()
        {
            var handler = HideUpdateWindowRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

    }
}
