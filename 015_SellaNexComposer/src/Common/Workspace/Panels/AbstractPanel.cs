/*
 * Base view model for a workspace panel. It holds the panel's visibility, enabled, focus, docking
 * and notification state, and turns that state into dock, undock, minimize, show, hide and toggle
 * commands plus a Window-menu entry. Most properties share one setter pattern: a virtual
 * Validate…Change gate that by default rejects an unchanged value, then the field assignment, a
 * virtual Handle…Changed hook, NotifyPropertyChanged and finally a typed …Changed event, so
 * derived panels can veto or react at each step. Visibility is kept in step with the PanelSettings
 * object in both directions, while WorkspaceState decides whether the panel may be shown or
 * enabled at all. The constructor installs settings and commands. Load must then be given a
 * services locator to register the menu entry and the Tab key, and Dispose releases the settings
 * subscriptions and the help object.
 */
using System.Windows;
using System.Windows.Input;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.States;
using SellaNex.Composer.Common.Workspace.States;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Common.Workspace.Help;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;

namespace SellaNex.Composer.Common.Workspace.Panels
{
    /// <summary>
    /// Derived classes supply Name and the settings defaults. They may set Controller to get a
    /// Window-menu entry in Load, and may turn on IsDockingEnabled and IsTemporaryModeEnabled to
    /// make the docking and minimize commands available.
    /// </summary>
    public abstract class AbstractPanel : IFWTreeViewModel, IPanel
    {
        #region Fields & Properties

        #region Name
        /// <summary>
        /// Used to build the Window-menu header, so it should already return a value when Load
        /// runs.
        /// </summary>
        public abstract string Name { get; }
        #endregion

        #region Abstract settings management
        /// <summary>
        /// Called from the base constructor right after a fresh PanelSettings has been installed.
        /// It runs before the derived constructor body, so the override must not rely on anything
        /// that body sets up.
        /// </summary>
        public abstract void SetDefaultSettingsValues();

        public abstract void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion);
        #endregion

        #region ServicesLocator
        public IIFWServicesLocator ServicesLocator { get; set; }
        #endregion

        #region Controller
        /// <summary>
        /// Never assigned in this class. A derived panel must set it before Load for the
        /// Window-menu entry and its shortcut to be registered, and for later visibility changes to
        /// rename that entry.
        /// </summary>
        public PanelControllerVM Controller { get; protected set; }
        #endregion

        #region Settings
        protected PanelSettings m_refSettings = null;

        public PanelSettings Settings
        {
            get { return m_refSettings; }
            set
            {
                // The old value is captured before assignment so that the hook and the event both
                // receive the replaced settings object.
                PanelSettings refOldValue = m_refSettings;

                // Re-assigning the current instance is rejected here, so event handlers are never
                // detached and attached twice for the same object.
                if (ValidateSettingsChange(refOldValue, value))
                {
                    m_refSettings = value;
                    // The hook runs after the field is assigned, so inside it the Settings getter
                    // already returns the new object.
                    HandleSettingsChanged(refOldValue, m_refSettings);
                    NotifyPropertyChanged("Settings");
                    // The event is raised last, after rewiring and NotifyPropertyChanged, so
                    // subscribers see the new settings fully connected.
                    RaiseSettingsChanged(refOldValue, m_refSettings);
                }
            }
        }
        #region Event SettingsChanged

        public event IFWPropertyChangedEventHandler<PanelSettings> SettingsChanged;

        protected void RaiseSettingsChanged(PanelSettings refOldValue, PanelSettings refNewValue)
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(this, new IFWPropertyChangedEventArgs<PanelSettings>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSettingsChange(PanelSettings refOldValue, PanelSettings refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Moves the IsVisibleChanged and ZoneChanged subscriptions from the old settings object to
        /// the new one. A null on either side skips that half, which is how Dispose unsubscribes
        /// without subscribing anything new.
        /// </summary>
        protected virtual void HandleSettingsChanged(PanelSettings refOldValue, PanelSettings refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.IsVisibleChanged -= OnSettingsIsVisibleChanged;
                refOldValue.ZoneChanged -= OnSettingsZoneChanged;
            }

            if (refNewValue != null)
            {
                // The copy goes through the IsVisible setter, so a true value is refused unless
                // WorkspaceState is WorkspaceNormalState. In the constructor WorkspaceState is
                // still null, so the panel stays hidden whatever the defaults say.
                IsVisible = Settings.IsVisible;
                refNewValue.IsVisibleChanged += OnSettingsIsVisibleChanged;
                refNewValue.ZoneChanged += OnSettingsZoneChanged;
                // The zone of the new settings decides CanBeMinimized, so it is recomputed now
                // instead of waiting for a ZoneChanged event.
                SetCanBeMinimized();
            }
        }

        #endregion Event SettingsChanged
        #endregion Settings

        #region Workspace state
        protected ComposerState m_refWorkspaceState = null;

        /// <summary>
        /// Drives visibility and enablement. Normal state restores both, any other state disables
        /// the panel and hides it if floating.
        /// </summary>
        public ComposerState WorkspaceState
        {
            get { return m_refWorkspaceState; }
            set
            {
                ComposerState refOldValue = m_refWorkspaceState;

                if (ValidateWorkspaceStateChange(refOldValue, value))
                {
                    m_refWorkspaceState = value;
                    HandleWorkspaceStateChanged(refOldValue, m_refWorkspaceState);
                    NotifyPropertyChanged("WorkspaceState");
                    RaiseWorkspaceStateChanged(refOldValue, m_refWorkspaceState);
                }
            }
        }
        #region event WorkspaceStateChanged

        public event IFWPropertyChangedEventHandler<ComposerState> WorkspaceStateChanged;

        protected void RaiseWorkspaceStateChanged(ComposerState refOldValue, ComposerState refNewValue)
        {
            if (WorkspaceStateChanged != null)
            {
                WorkspaceStateChanged(this, new IFWPropertyChangedEventArgs<ComposerState>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateWorkspaceStateChange(ComposerState refOldValue, ComposerState refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleWorkspaceStateChanged(ComposerState refOldValue, ComposerState refNewValue)
        {
            // Null is what Dispose assigns. In that case IsVisible, IsEnabled and the notification
            // count are left untouched.
            if (refNewValue == null)
            {
                return;
            }

            // On return to the normal state the stored visibility wins. For example, a floating
            // panel hidden when the workspace left the normal state, whose Settings.IsVisible is
            // still true, becomes visible again here.
            if (refNewValue is WorkspaceNormalState)
            {
                if (Settings != null)
                {
                    IsVisible = Settings.IsVisible;
                }

                IsEnabled = true;
            }
            else
            {
                // Only floating panels are hidden; docked panels keep their IsVisible value.
                // HandleIsVisibleChanged writes Settings.IsVisible only in the normal state, so
                // this hide is not stored in the settings, which lets the normal-state branch
                // restore it.
                if (IsFloating)
                {
                    IsVisible = false;
                }

                IsEnabled = false;

                // Notifications are discarded only when the workspace is closing or loading. Other
                // non-normal states keep the count.
                if ((refNewValue is WorkspaceClosedState) || (refNewValue is WorkspaceLoadingState))
                {
                    ClearNotification();
                }
            }
        }

        #endregion event WorkspaceStateChanged
        #endregion Workspace state

        #region Help
        protected PanelHelpVM m_refHelp = null;

        public PanelHelpVM Help
        {
            get { return m_refHelp; }
            // The setter is protected, so only the panel itself chooses its help object.
            protected set
            {
                PanelHelpVM refOldValue = m_refHelp;

                if (ValidateHelpChange(refOldValue, value))
                {
                    m_refHelp = value;
                    HandleHelpChanged(refOldValue, m_refHelp);
                    NotifyPropertyChanged("Help");
                    RaiseHelpChanged(refOldValue, m_refHelp);
                }
            }
        }
        #region event HelpChanged

        public event IFWPropertyChangedEventHandler<PanelHelpVM> HelpChanged;

        protected void RaiseHelpChanged(PanelHelpVM refOldValue, PanelHelpVM refNewValue)
        {
            if (HelpChanged != null)
            {
                HelpChanged(this, new IFWPropertyChangedEventArgs<PanelHelpVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateHelpChange(PanelHelpVM refOldValue, PanelHelpVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// The panel owns each Help object it is given. Replacing it, or setting null as Dispose
        /// does, disposes the previous one. Re-assigning the same instance is rejected by
        /// ValidateHelpChange, so a help object still in use is never disposed.
        /// </summary>
        protected virtual void HandleHelpChanged(PanelHelpVM refOldValue, PanelHelpVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Dispose();
            }
        }

        #endregion event HelpChanged

        #endregion Help

        #region IsVisible
        /// <summary>
        /// Starts false. The panel can only become visible once WorkspaceState is
        /// WorkspaceNormalState.
        /// </summary>
        protected bool m_refIsVisible = false;

        public bool IsVisible
        {
            get { return m_refIsVisible; }
            set
            {
                bool refOldValue = m_refIsVisible;

                if (ValidateIsVisibleChange(refOldValue, value))
                {
                    m_refIsVisible = value;
                    HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                    NotifyPropertyChanged("IsVisible");
                    RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
                }
            }
        }
        #region Event IsVisibleChanged;

        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Showing is refused in every state other than WorkspaceNormalState, including a null
        /// state. Hiding is allowed in any state as long as the value actually changes. For
        /// example, IsVisible false, WorkspaceState a loading state, request true: the method
        /// returns false and no hook, notification or event runs.
        /// </summary>
        protected virtual bool ValidateIsVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            if (refRequestedValue && !(WorkspaceState is WorkspaceNormalState))
            {
                return false;
            }

            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            // Visibility is written back to the settings only in the normal state. If the settings
            // object then raises IsVisibleChanged, OnSettingsIsVisibleChanged assigns the same
            // value again, ValidateIsVisibleChange rejects it, and the round trip stops after one
            // pass.
            if (Settings != null && WorkspaceState is WorkspaceNormalState)
            {
                Settings.IsVisible = refNewValue;
                // In the normal state, any show or hide resets the notification count to zero.
                ClearNotification();
            }

            // Both values are null until Load has run with a Controller set, so no header change
            // is attempted before the menu entry exists. The token string must match the one built
            // in Load exactly.
            if (Controller != null && ServicesLocator != null)
            {
                // Re-register menu item with new menu header
                this.ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader(
                    this.GetType().ToString() + "_MenuVisibilityToken", GetAwaitedVisibilityMenuItemHeader());
            }
        }
        #endregion Event IsVisibleChanged;
        #endregion IsVisible

        #region IsEnabled
        /// <summary>
        /// Starts true. It is switched off only by a non-normal WorkspaceState or by a derived
        /// class.
        /// </summary>
        protected bool m_refIsEnabled = true;

        public bool IsEnabled
        {
            get { return m_refIsEnabled; }
            set
            {
                bool refOldValue = m_refIsEnabled;

                if (ValidateIsEnabledChange(refOldValue, value))
                {
                    m_refIsEnabled = value;
                    HandleIsEnabledChanged(refOldValue, m_refIsEnabled);
                    NotifyPropertyChanged("IsEnabled");
                    RaiseIsEnabledChanged(refOldValue, m_refIsEnabled);
                }
            }
        }
        #region Event IsEnabledChanged;

        public event IFWPropertyChangedEventHandler<bool> IsEnabledChanged;

        protected void RaiseIsEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsEnabledChanged != null)
            {
                IsEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsEnabledChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion Event IsEnabledChanged;
        #endregion IsEnabled

        #region IsFocused
        protected bool m_refIsFocused = false;

        public bool IsFocused
        {
            get { return m_refIsFocused; }
            set
            {
                bool refOldValue = m_refIsFocused;

                if (ValidateIsFocusedChange(refOldValue, value))
                {
                    m_refIsFocused = value;
                    HandleIsFocusedChanged(refOldValue, m_refIsFocused);
                    NotifyPropertyChanged("IsFocused");
                    RaiseIsFocusedChanged(refOldValue, m_refIsFocused);
                }
            }
        }
        #region Event IsFocusedChanged;

        public event IFWPropertyChangedEventHandler<bool> IsFocusedChanged;

        protected void RaiseIsFocusedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsFocusedChanged != null)
            {
                IsFocusedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsFocusedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Only gaining focus is reported to the shortcut service. Losing focus leaves FocusedPanel
        /// pointing at this panel until another panel claims it. HasService is checked first, so a
        /// locator without the service is tolerated here.
        /// </summary>
        protected virtual void HandleIsFocusedChanged(bool refOldValue, bool refNewValue)
        {
            if (ServicesLocator != null && ServicesLocator.HasService<IKeyShortCutService>())
            {
                var keyShortcutService = ServicesLocator.Resolve<IKeyShortCutService>();

                if (refNewValue)
                    keyShortcutService.FocusedPanel = this;
            }
        }
        #endregion Event IsFocusedChanged;
        #endregion IsFocused

        #region IsDockingEnabled
        /// <summary>
        /// Starts false. A derived panel must switch it on for the dock, undock and toggle-dock
        /// commands to be available, except docking out of the Temporary zone.
        /// </summary>
        protected bool m_refIsDockingEnabled = false;
        
        public bool IsDockingEnabled
        {
            get { return m_refIsDockingEnabled; }
            protected set
            {
                bool refOldValue = m_refIsDockingEnabled;

                if (ValidateIsDockingEnabledChange(refOldValue, value))
                {
                    m_refIsDockingEnabled = value;
                    HandleIsDockingEnabledChanged(refOldValue, m_refIsDockingEnabled);
                    NotifyPropertyChanged("IsDockingEnabled");
                    RaiseIsDockingEnabledChanged(refOldValue, m_refIsDockingEnabled);
                }
            }
        }
        #region Event IsDockingEnabledChanged;

        public event IFWPropertyChangedEventHandler<bool> IsDockingEnabledChanged;

        protected void RaiseIsDockingEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsDockingEnabledChanged != null)
            {
                IsDockingEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsDockingEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Docking availability feeds both CanBeMinimized and the can-execute checks of the docking
        /// commands. InvalidateRequerySuggested makes WPF query every command's CanExecute again so
        /// buttons and menu items refresh.
        /// </summary>
        protected virtual void HandleIsDockingEnabledChanged(bool refOldValue, bool refNewValue)
        {
            SetCanBeMinimized();

            // Notify that the state of related commands might have changed.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion Event IsDockingEnabledChanged;
        #endregion IsDockingEnabled

        #region IsFloating
        /// <summary>
        /// Computed from Settings.Zone on every read, and false when there are no settings. It
        /// raises no change notification of its own.
        /// </summary>
        public bool IsFloating
        {
            get { return (Settings != null) ? Settings.Zone == PanelZone.Floating : false; }
        }
        #endregion IsFloating

        #region NotificationCount
        protected int m_refNotificationCount = 0;

        /// <summary>
        /// The setter is protected; outside code changes the count through PushNotification and
        /// ClearNotification.
        /// </summary>
        public int NotificationCount
        {
            get { return m_refNotificationCount; }
            protected set
            {
                int refOldValue = m_refNotificationCount;

                if (ValidateNotificationCountChange(refOldValue, value))
                {
                    m_refNotificationCount = value;
                    HandleNotificationCountChanged(refOldValue, m_refNotificationCount);
                    NotifyPropertyChanged("NotificationCount");
                    RaiseNotificationCountChanged(refOldValue, m_refNotificationCount);
                }
            }
        }
        #region Event NotificationCountChanged;

        public event IFWPropertyChangedEventHandler<int> NotificationCountChanged;

        protected void RaiseNotificationCountChanged(int refOldValue, int refNewValue)
        {
            if (NotificationCountChanged != null)
            {
                NotificationCountChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateNotificationCountChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleNotificationCountChanged(int refOldValue, int refNewValue)
        {
        }

        #endregion Event NotificationCountChanged;
        #endregion NotificationCount

        #region IsTemporary
        /// <summary>
        /// Like IsFloating, this is computed on each read from Settings.Zone and is false without
        /// settings. The Temporary zone is where ExecuteMinimizeCommand puts the panel.
        /// </summary>
        public bool IsTemporary
        {
            get { return (Settings != null) ? Settings.Zone == PanelZone.Temporary : false; }
        }
        #endregion IsTemporary

        #region IsTemporaryModeEnabled
        protected bool m_refIsTemporaryModeEnabled = false;

        public bool IsTemporaryModeEnabled
        {
            get { return m_refIsTemporaryModeEnabled; }
            protected set
            {
                bool refOldValue = m_refIsTemporaryModeEnabled;

                if (ValidateIsTemporaryModeEnabledChange(refOldValue, value))
                {
                    m_refIsTemporaryModeEnabled = value;
                    HandleIsTemporaryModeEnabledChanged(refOldValue, m_refIsTemporaryModeEnabled);
                    NotifyPropertyChanged("IsTemporaryModeEnabled");
                    RaiseIsTemporaryModeEnabledChanged(refOldValue, m_refIsTemporaryModeEnabled);
                }
            }
        }
        #region Event IsTemporaryModeEnabledChanged;

        public event IFWPropertyChangedEventHandler<bool> IsTemporaryModeEnabledChanged;

        protected void RaiseIsTemporaryModeEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsTemporaryModeEnabledChanged != null)
            {
                IsTemporaryModeEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsTemporaryModeEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Enabling or disabling temporary mode changes whether the panel can be minimized and
        /// whether MinimizeCommand can run, so both are refreshed.
        /// </summary>
        protected virtual void HandleIsTemporaryModeEnabledChanged(bool refOldValue, bool refNewValue)
        {
            SetCanBeMinimized();

            // Notify that the state of related commands might have changed.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion Event IsTemporaryModeEnabledChanged;
        #endregion IsTemporaryModeEnabled

        #region CanBeMinimized
        protected bool m_refCanBeMinimized = false;

        /// <summary>
        /// Recomputed only by SetCanBeMinimized, on settings replacement, zone changes, and changes
        /// to docking or temporary mode.
        /// </summary>
        public bool CanBeMinimized
        {
            get { return m_refCanBeMinimized; }
            protected set
            {
                bool refOldValue = m_refCanBeMinimized;

                if (ValidateCanBeMinimizedChange(refOldValue, value))
                {
                    m_refCanBeMinimized = value;
                    HandleCanBeMinimizedChanged(refOldValue, m_refCanBeMinimized);
                    NotifyPropertyChanged("CanBeMinimized");
                    RaiseCanBeMinimizedChanged(refOldValue, m_refCanBeMinimized);
                }
            }
        }
        #region Event CanBeMinimizedChanged;

        public event IFWPropertyChangedEventHandler<bool> CanBeMinimizedChanged;

        protected void RaiseCanBeMinimizedChanged(bool refOldValue, bool refNewValue)
        {
            if (CanBeMinimizedChanged != null)
            {
                CanBeMinimizedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCanBeMinimizedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Refreshes the can-execute state of commands whenever minimize availability flips.
        /// </summary>
        protected virtual void HandleCanBeMinimizedChanged(bool refOldValue, bool refNewValue)
        {
            // Notify that the state of related commands might have changed.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion Event CanBeMinimizedChanged;
        #endregion CanBeMinimized

        #region HideTemporaryPanelsWhenClicked
        protected bool m_refHideTemporaryPanelsWhenClicked = true;

        /// <summary>
        /// This setter has no change check and no event; it notifies on every assignment, even of
        /// the same value.
        /// </summary>
        public bool HideTemporaryPanelsWhenClicked
        {
            get { return m_refHideTemporaryPanelsWhenClicked; }
            protected set
            {
                m_refHideTemporaryPanelsWhenClicked = value;
                NotifyPropertyChanged("HideTemporaryPanelsWhenClicked");
            }
        }
        #endregion HideTemporaryPanelsWhenClicked

        #region AnimateVisibility

        protected bool m_refAnimateVisibility = false;

        /// <summary>
        /// The commands and the settings handler set this true only while they change visibility or
        /// zone, then set it false again. Listeners to those changes can therefore tell them apart
        /// from changes applied directly, such as those WorkspaceState causes.
        /// </summary>
        public bool AnimateVisibility
        {
            get { return m_refAnimateVisibility; }
            set
            {
                bool refOldValue = m_refAnimateVisibility;

                if (ValidateAnimateVisibilityChange(refOldValue, value))
                {
                    m_refAnimateVisibility = value;
                    HandleAnimateVisibilityChanged(refOldValue, m_refAnimateVisibility);
                    NotifyPropertyChanged("AnimateVisibility");
                    RaiseAnimateVisibilityChanged(refOldValue, m_refAnimateVisibility);
                }
            }
        }
        #region Event AnimateVisibilityChanged;

        public event IFWPropertyChangedEventHandler<bool> AnimateVisibilityChanged;

        protected void RaiseAnimateVisibilityChanged(bool refOldValue, bool refNewValue)
        {
            if (AnimateVisibilityChanged != null)
            {
                AnimateVisibilityChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateAnimateVisibilityChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAnimateVisibilityChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion Event AnimateVisibilityChanged
        #region AllowResize
        /// <summary>
        /// Starts true. Like the command properties below, its setter notifies on every assignment
        /// without a change check or event.
        /// </summary>
        protected bool m_refAllowResize = true;

        public bool AllowResize
        {
            get { return m_refAllowResize; }
            protected set
            {
                m_refAllowResize = value;
                NotifyPropertyChanged("AllowResize");
            }
        }
        #endregion AllowResize
        #endregion AnimateVisibility

        #region DockCommand
        protected IFWDelegateCommand m_refDockCommand;

        /// <summary>
        /// Assigned once in the constructor. A derived panel may replace it through the protected
        /// setter.
        /// </summary>
        public IFWDelegateCommand DockCommand
        {
            get { return m_refDockCommand; }
            protected set
            {
                m_refDockCommand = value;
                NotifyPropertyChanged("DockCommand");
            }
        }
        #endregion DockCommand

        #region UndockCommand
        protected IFWDelegateCommand m_refUndockCommand;

        public IFWDelegateCommand UndockCommand
        {
            get { return m_refUndockCommand; }
            protected set
            {
                m_refUndockCommand = value;
                NotifyPropertyChanged("UndockCommand");
            }
        }
        #endregion UndockCommand

        #region ToggleDockCommand
        protected IFWDelegateCommand m_refToggleDockCommand;

        public IFWDelegateCommand ToggleDockCommand
        {
            get { return m_refToggleDockCommand; }
            protected set
            {
                m_refToggleDockCommand = value;
                NotifyPropertyChanged("ToggleDockCommand");
            }
        }
        #endregion ToggleDockCommand

        #region ShowCommand

        protected IFWDelegateCommand m_refShowCommand;

        /// <summary>
        /// Unlike the docking commands, replacing ShowCommand goes through the guarded pattern and
        /// raises ShowCommandChanged.
        /// </summary>
        public IFWDelegateCommand ShowCommand
        {
            get { return m_refShowCommand; }
            protected set
            {
                IFWDelegateCommand refOldValue = m_refShowCommand;

                if (ValidateShowCommandChange(refOldValue, value))
                {
                    m_refShowCommand = value;
                    HandleShowCommandChanged(refOldValue, m_refShowCommand);
                    NotifyPropertyChanged("ShowCommand");
                    RaiseShowCommandChanged(refOldValue, m_refShowCommand);
                }
            }
        }
        #region Event ShowCommandChanged;

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowCommandChanged;

        protected void RaiseShowCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (ShowCommandChanged != null)
            {
                ShowCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateShowCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleShowCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion Event ShowCommandChanged;
        #endregion ShowCommand

        #region HideCommand

        protected IFWDelegateCommand m_refHideCommand;

        public IFWDelegateCommand HideCommand
        {
            get { return m_refHideCommand; }
            protected set
            {
                IFWDelegateCommand refOldValue = m_refHideCommand;

                if (ValidateHideCommandChange(refOldValue, value))
                {
                    m_refHideCommand = value;
                    HandleHideCommandChanged(refOldValue, m_refHideCommand);
                    NotifyPropertyChanged("HideCommand");
                    RaiseHideCommandChanged(refOldValue, m_refHideCommand);
                }
            }
        }
        #region Event HideCommandChanged;

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> HideCommandChanged;

        protected void RaiseHideCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (HideCommandChanged != null)
            {
                HideCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateHideCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleHideCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion Event HideCommandChanged;
        #endregion HideCommand

        #region ToggleVisibilityCommand

        protected IFWDelegateCommand m_refToggleVisibilityCommand;

        public IFWDelegateCommand ToggleVisibilityCommand
        {
            get { return m_refToggleVisibilityCommand; }
            protected set
            {
                IFWDelegateCommand refOldValue = m_refToggleVisibilityCommand;

                if (ValidateToggleVisibilityCommandChange(refOldValue, value))
                {
                    m_refToggleVisibilityCommand = value;
                    HandleToggleVisibilityCommandChanged(refOldValue, m_refToggleVisibilityCommand);
                    NotifyPropertyChanged("ToggleVisibilityCommand");
                    RaiseToggleVisibilityCommandChanged(refOldValue, m_refToggleVisibilityCommand);
                }
            }
        }
        #region Event ToggleVisibilityCommandChanged

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ToggleVisibilityCommandChanged;

        protected void RaiseToggleVisibilityCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (ToggleVisibilityCommandChanged != null)
            {
                ToggleVisibilityCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateToggleVisibilityCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleToggleVisibilityCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion Event ToggleVisibilityCommandChanged
        #endregion ToggleVisibilityCommand

        #region MoveFocusCommand
        private IFWDelegateCommand m_refMoveFocusCommand;

        /// <summary>
        /// Created on first read and cached. It has no setter, so Load always registers the same
        /// instance with the Tab key.
        /// </summary>
        public IFWDelegateCommand MoveFocusCommand
        {
            get
            {
                return m_refMoveFocusCommand ??
                    (m_refMoveFocusCommand = new IFWDelegateCommand(OnMoveFocusCommand, CanExecuteMoveFocusCommand));
            }
        }

        #endregion MoveFocusCommand

        #region MinimizeCommand

        protected IFWDelegateCommand m_refMinimizeCommand;

        public IFWDelegateCommand MinimizeCommand
        {
            get { return m_refMinimizeCommand; }
            protected set
            {
                m_refMinimizeCommand = value;
                NotifyPropertyChanged("MinimizeCommand");
            }
        }
        #endregion MinimizeCommand

        #endregion Fields & Properties

        #region Constructor
        protected AbstractPanel()
        {
            // Settings is assigned before SetDefaultSettingsValues so the override has an object
            // to fill in. Events raised while the defaults are set already reach this panel's
            // handlers.
            Settings = new PanelSettings();
            SetDefaultSettingsValues();

            DockCommand = new IFWDelegateCommand(ExecuteDockCommand, CanExecuteDockCommand);
            UndockCommand = new IFWDelegateCommand(ExecuteUndockCommand, CanExecuteUndockCommand);
            ToggleDockCommand = new IFWDelegateCommand(ExecuteToggleDockCommand, CanExecuteToggleDockCommand);
            MinimizeCommand = new IFWDelegateCommand(ExecuteMinimizeCommand, CanExecuteMinimizeCommand);

            ShowCommand = new IFWDelegateCommand(ExecuteShow, CanExecuteShow);
            HideCommand = new IFWDelegateCommand(ExecuteHide, CanExecuteHide);
            // This is the command attached to the Window-menu entry in Load. It has no can-execute
            // delegate, but ExecuteToggle still cannot show the panel outside the normal workspace
            // state.
            ToggleVisibilityCommand = new IFWDelegateCommand(ExecuteToggle);
        }
        #endregion Constructor

        #region Load

        /// <summary>
        /// Must run after construction and before the panel is used. It stores the locator that the
        /// visibility and focus hooks check for, and registers the menu entry and the Tab shortcut.
        /// </summary>
        public virtual void Load(IIFWServicesLocator services)
        {
            ServicesLocator = services;

            if (Controller != null)
            {
                // The token is the runtime type name plus a fixed suffix. Each panel type gets one
                // menu token, so two instances of the same type would use the same one.
                var awaitedMenuItem = new MainMenuItemInfos
                {
                    Header = GetAwaitedVisibilityMenuItemHeader(),
                    Token = this.GetType().ToString() + "_MenuVisibilityToken",
                    MenuCategory = MainMenuItemInfos.MenuCategories.WindowMenu,
                    IndexInMenu = GetVisibilityMenuIndex(),
                };

                // Key.None means the controller defines no shortcut. Otherwise its key and
                // modifiers are attached to the menu entry and registered automatically with it.
                if (Controller.ShortcutKey != Key.None)
                {
                    awaitedMenuItem.InputKey = Controller.ShortcutKey;
                    awaitedMenuItem.InputModifierKeys = Controller.ShortcutModifierKeys;
                    awaitedMenuItem.AutoRegisterShortcut = true;
                }

                // Choosing the menu entry runs ToggleVisibilityCommand, and HandleIsVisibleChanged
                // then rewrites the entry's header to match.
                awaitedMenuItem.Commands.Add(ToggleVisibilityCommand);

                this.ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(awaitedMenuItem);
            }

            // Registered for every panel, with or without a Controller. Unlike
            // HandleIsFocusedChanged, this resolves the shortcut service without checking
            // HasService.
            this.ServicesLocator.Resolve<IKeyShortCutService>()
                .RegisterKey(Key.Tab, MoveFocusCommand, this);
        }

        /// <summary>
        /// Default position of the entry in the Window menu. Derived panels override this to order
        /// their entries.
        /// </summary>
        protected virtual int GetVisibilityMenuIndex()
        {
            return 0;
        }

        /// <summary>
        /// Reflects the state at call time. A visible panel named Output yields "Hide Output", and
        /// a hidden one "Show Output".
        /// </summary>
        protected virtual string GetAwaitedVisibilityMenuItemHeader()
        {
            return (this.IsVisible ? "Hide " : "Show ") + this.Name;
        }
        #endregion Load

        #region Notification

        /// <summary>
        /// Adds the delta to the current count without clamping, so a negative delta lowers it. A
        /// delta of 0 leaves the value unchanged and therefore raises no event.
        /// </summary>
        public virtual void PushNotification(int newNotifications)
        {
            NotificationCount += newNotifications;
        }

        /// <summary>
        /// Does nothing when the count is zero or below, so ClearNotificationOverride runs only
        /// when there is something to clear. It runs before the reset, so an override can still
        /// read the old count.
        /// </summary>
        public void ClearNotification()
        {
            if (NotificationCount > 0)
            {
                ClearNotificationOverride();
                NotificationCount = 0;
            }
        }

        protected virtual void ClearNotificationOverride()
        {
        }

        #endregion Notification

        #region Utilities
        /// <summary>
        /// True only when temporary mode is enabled and the zone is not Temporary. For example,
        /// with temporary mode on, a move to Temporary (as ExecuteMinimizeCommand does) gives
        /// false; with temporary mode off the result is false whatever the zone.
        /// </summary>
        protected void SetCanBeMinimized()
        {
            if (IsTemporaryModeEnabled && !IsTemporary)
            {
                CanBeMinimized = true;
            }
            else
            {
                CanBeMinimized = false;
            }
        }

        /// <summary>
        /// Order matters. Setting WorkspaceState to null makes its hook return immediately, Help
        /// null disposes the current help object, and Settings null detaches from the old settings
        /// events without attaching new ones; only then does the base disposal run.
        /// </summary>
        public override void Dispose()
        {
            WorkspaceState = null;
            Help = null;
            Settings = null;
            
            base.Dispose();
        }
        #endregion Utilities

        #region EventsManagement
        /// <summary>
        /// Applies a visibility change that came from the settings object, with AnimateVisibility
        /// set during the change. The request still passes ValidateIsVisibleChange, so settings
        /// turning visible outside the normal state do not show the panel.
        /// </summary>
        protected virtual void OnSettingsIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            AnimateVisibility = true;
            IsVisible = args.NewValue;
            AnimateVisibility = false;
        }

        /// <summary>
        /// Any zone change, whether from the commands below or from elsewhere, may flip
        /// CanBeMinimized.
        /// </summary>
        protected void OnSettingsZoneChanged(object sender, IFWPropertyChangedEventArgs<PanelZone> args)
        {
            SetCanBeMinimized();
        }
        #endregion EventManagement

        #region CommandsManagement
        #region DockCommand

        /// <summary>
        /// Available for a floating panel when docking is enabled, or for a panel in the Temporary
        /// zone regardless of IsDockingEnabled.
        /// </summary>
        protected virtual bool CanExecuteDockCommand(object o)
        {
            return (IsDockingEnabled && IsFloating) || IsTemporary;
        }

        /// <summary>
        /// Hides the panel, moves it to Settings.PreviousDockZone, then restores its previous
        /// visibility. For example, a visible floating panel goes invisible (and, in the normal
        /// state, Settings.IsVisible goes false), moves to the dock zone, then becomes visible
        /// again. A hidden panel stays hidden.
        /// </summary>
        protected virtual void ExecuteDockCommand(object o)
        {
            AnimateVisibility = true;
            var isVisible = IsVisible;
            IsVisible = false;
            Settings.Zone = Settings.PreviousDockZone;
            IsVisible = isVisible;
            AnimateVisibility = false;
        }

        #endregion DockCommand

        #region UndockCommand

        /// <summary>
        /// Only a docked panel can be undocked: not one that is already floating and not one in the
        /// Temporary zone.
        /// </summary>
        protected virtual bool CanExecuteUndockCommand(object o)
        {
            return IsDockingEnabled && (!IsFloating && !IsTemporary);
        }

        /// <summary>
        /// Only the zone changes; visibility is left as it is.
        /// </summary>
        protected virtual void ExecuteUndockCommand(object o)
        {
            AnimateVisibility = true;
            Settings.Zone = PanelZone.Floating;
            AnimateVisibility = false;
        }
        #endregion Undock Command

        #region ToggleDockCommand

        /// <summary>
        /// Refused for Temporary panels; those are docked through DockCommand instead.
        /// </summary>
        protected virtual bool CanExecuteToggleDockCommand(object o)
        {
            return IsDockingEnabled && !IsTemporary;
        }

        /// <summary>
        /// Flips between Floating and Settings.PreviousDockZone without hiding the panel first,
        /// unlike ExecuteDockCommand.
        /// </summary>
        protected virtual void ExecuteToggleDockCommand(object o)
        {
            AnimateVisibility = true;
            if (IsFloating)
            {
                Settings.Zone = Settings.PreviousDockZone;
            }
            else
            {
                Settings.Zone = PanelZone.Floating;
            }
            AnimateVisibility = false;
        }
        #endregion Toggle Docking Command

        #region MinimizeCommand

        /// <summary>
        /// Available in every zone except Floating, including when the panel is already in the
        /// Temporary zone.
        /// </summary>
        protected virtual bool CanExecuteMinimizeCommand(object o)
        {
            return IsTemporaryModeEnabled && !IsFloating;
        }

        /// <summary>
        /// Hides the panel before the zone change, without setting AnimateVisibility. Moving to
        /// Temporary then clears CanBeMinimized through OnSettingsZoneChanged.
        /// </summary>
        protected virtual void ExecuteMinimizeCommand(object o)
        {
            IsVisible = false;
            Settings.Zone = PanelZone.Temporary;
        }

        #endregion MinimizeCommand

        #region ShowCommand

        /// <summary>
        /// Reads IsVisible directly, so it does not account for the workspace state that may still
        /// refuse the show.
        /// </summary>
        protected virtual bool CanExecuteShow(object o)
        {
            return !IsVisible;
        }

        protected virtual void ExecuteShow(object o)
        {
            AnimateVisibility = true;
            IsVisible = true;
            AnimateVisibility = false;
        }

        #endregion ShowCommand

        #region HideCommand

        /// <summary>
        /// Hiding is never blocked by the workspace state, so this depends on IsVisible alone.
        /// </summary>
        protected virtual bool CanExecuteHide(object o)
        {
            return IsVisible;
        }

        protected virtual void ExecuteHide(object o)
        {
            AnimateVisibility = true;
            IsVisible = false;
            AnimateVisibility = false;
        }

        #endregion HideCommand

        #region ToggleCommand

        /// <summary>
        /// Making the panel visible outside the normal workspace state is refused by
        /// ValidateIsVisibleChange, so in that case the command has no effect.
        /// </summary>
        protected virtual void ExecuteToggle(object o)
        {
            AnimateVisibility = true;
            IsVisible = !IsVisible;
            AnimateVisibility = false;
        }

        #endregion ToggleCommand

        #region MoveFocusCommand

        /// <summary>
        /// Moves keyboard focus to the next element in tab order, starting from whatever element
        /// currently has it. If nothing has focus, or the focused element is not a UIElement, the
        /// request is dropped.
        /// </summary>
        private void OnMoveFocusCommand(object param)
        {
            var direction = FocusNavigationDirection.Next;
            var request = new TraversalRequest(direction);

            var focusedElement = Keyboard.FocusedElement as UIElement;

            if (focusedElement != null)
                focusedElement.MoveFocus(request);
        }

        /// <summary>
        /// Only the panel currently marked as focused allows the Tab command to run.
        /// </summary>
        private bool CanExecuteMoveFocusCommand(object param)
        {
            return IsFocused;
        }

        #endregion Move Focus Command
        #endregion Commands Management
    }
}
