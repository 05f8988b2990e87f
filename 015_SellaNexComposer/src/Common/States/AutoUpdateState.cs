/*
 * Runs an application update check through the optional auto-update service and chooses what the
 * Composer shows next. ExecuteState takes one of two paths. A manual check re-checks with the
 * service, or shows a message if there is no service. Otherwise it runs a normal check and, from
 * the resulting status, asks for the update window, waits, or switches to MessagingWindowState.
 * While it waits, OnAutoUpdateStatusChanged completes that choice; it is subscribed to whatever
 * service the AutoUpdateService property holds. The Help menu command re-enters this same state
 * with ManualCheck arguments, and Resume then returns to the previous state or moves on to
 * MessagingWindowState.
 */
using SellaNex.Composer.Common.States.Arguments;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network.Services;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.ComponentModel;
using SellaNex.Helpers;
using System.Windows;

namespace SellaNex.Composer.Common.States
{
    public class AutoUpdateState : ComposerState
    {
        #region fields
        /// <summary>
        /// The setter acts only when the reference actually changes. It stores the new value, moves
        /// the StatusChanged subscription, then raises property notification and
        /// AutoUpdateServiceChanged with both old and new values. Setting null therefore only
        /// detaches the handler.
        /// </summary>
        protected IIFWAutoUpdateService m_refAutoUpdateService = null; public IIFWAutoUpdateService AutoUpdateService { get { return m_refAutoUpdateService; } set { var refOldValue = m_refAutoUpdateService; if (ValidateAutoUpdateServiceChange(refOldValue, value)) { m_refAutoUpdateService = value; HandleAutoUpdateServiceChanged(refOldValue, m_refAutoUpdateService); NotifyPropertyChanged("AutoUpdateService"); RaiseAutoUpdateServiceChanged(refOldValue, m_refAutoUpdateService); } } } public event IFWPropertyChangedEventHandler<IIFWAutoUpdateService> AutoUpdateServiceChanged; protected void RaiseAutoUpdateServiceChanged(IIFWAutoUpdateService refOldValue, IIFWAutoUpdateService refNewValue) { if (AutoUpdateServiceChanged != null) AutoUpdateServiceChanged(this, new IFWPropertyChangedEventArgs<IIFWAutoUpdateService>(refOldValue, refNewValue)); } protected virtual bool ValidateAutoUpdateServiceChange(IIFWAutoUpdateService refOldValue, IIFWAutoUpdateService refRequestedValue) { return (refOldValue != refRequestedValue); } protected virtual void HandleAutoUpdateServiceChanged(IIFWAutoUpdateService refOldValue, IIFWAutoUpdateService refNewValue)
        {
            // Detaching from the replaced service keeps its later status changes from triggering
            // show-window requests or state switches here.
            if (refOldValue != null)
            {
                refOldValue.StatusChanged -= OnAutoUpdateStatusChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.StatusChanged += OnAutoUpdateStatusChanged;
            }
        }
        
        /// <summary>
        /// Same change-guarded pattern as AutoUpdateService, with no extra handling on change; the
        /// constructor assigns the command once.
        /// </summary>
        protected IFWDelegateCommand m_refCheckUpdateCommand = null; public IFWDelegateCommand CheckUpdateCommand { get { return m_refCheckUpdateCommand; } set { var refOldValue = m_refCheckUpdateCommand; if (ValidateCheckUpdateCommandChange(refOldValue, value)) { m_refCheckUpdateCommand = value; HandleCheckUpdateCommandChanged(refOldValue, m_refCheckUpdateCommand); NotifyPropertyChanged("CheckUpdateCommand"); RaiseCheckUpdateCommandChanged(refOldValue, m_refCheckUpdateCommand); } } } public event IFWPropertyChangedEventHandler<IFWDelegateCommand> CheckUpdateCommandChanged; protected void RaiseCheckUpdateCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue) { if (CheckUpdateCommandChanged != null) CheckUpdateCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue)); } protected virtual bool ValidateCheckUpdateCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue) { return (refOldValue != refRequestedValue); } protected virtual void HandleCheckUpdateCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue) { }

        /// <summary>
        /// Raised with null event args when this state wants the update window shown; the state
        /// never creates a window itself.
        /// </summary>
        public event EventHandler ShowUpdateWindowRequested;
        protected void RequestShowUpdateWindow()
        {
            if (ShowUpdateWindowRequested != null)
            {
                ShowUpdateWindowRequested(this, null);
            }
        }

        /// <summary>
        /// Counterpart of ShowUpdateWindowRequested, raised from ExitOverride every time the state
        /// is left.
        /// </summary>
        public event EventHandler HideUpdateWindowRequested;
        protected void RequestHideUpdateWindow()
        {
            if (HideUpdateWindowRequested != null)
            {
                HideUpdateWindowRequested(this, null);
            }
        }


        #endregion

        #region constructor
        /// <summary>
        /// Main constructor
        /// </summary>
        public AutoUpdateState()
        {
            // Command instantiation
            CheckUpdateCommand = new IFWDelegateCommand(ExecuteCheckUpdateCommand, CanExecuteCheckUpdateCommand);
        }
        #endregion

        #region IFWComposerState Members

        /// <summary>
        /// The service is optional; when it is not registered AutoUpdateService stays null, and
        /// ExecuteState falls back to a message box or to MessagingWindowState.
        /// </summary>
        protected override void Initialize()
        {
            if (ServicesLocator.HasService<IIFWAutoUpdateService>())
            {
                AutoUpdateService = ServicesLocator.Resolve<IIFWAutoUpdateService>();
            }
        }

        public override void InitializeMenusAndShortcuts()
        {
            MainMenuItemInfos miUpdate = new MainMenuItemInfos();
            miUpdate.Header = "Check for updates...";
            miUpdate.MenuCategory = SellaNex.Composer.Contracts.Services.MainMenuItemInfos.MenuCategories.HelpMenu;
            miUpdate.Commands.Add(CheckUpdateCommand);
            // Position of the entry within the Help menu, passed as is to the main menu service.
            miUpdate.IndexInMenu = 104;

            ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(miUpdate);
        }

        protected override void EnterOverride()
        {
        }

        /// <summary>
        /// Set when a normal check is still in the Checking status after CheckUpdate returns; the
        /// status handler clears it and makes the deferred choice.
        /// </summary>
        bool bWaitForAutoUpdateStatus = false;

        public override void ExecuteState()
        {
            AutoUpdateStateArguments aref = Arguments as AutoUpdateStateArguments;

            // ManualCheck is set only by ExecuteCheckUpdateCommand; any other entry, including
            // null or other argument types, takes the normal branch.
            if (aref != null && aref.ManualCheck)
            {
                //> if No auto update has been done on start we must reset the refusal of the user 
                if (AutoUpdateService != null)
                {
                    AutoUpdateService.ClearRefusedUpdate();
                    // Passing true requests a manual check. The status handler shows the window on
                    // Checking only when the service reports IsManualCheck.
                    AutoUpdateService.CheckUpdate(true);
                }
                else
                {
                    // Without a service, a manual check can only report error code 10004 in an
                    // information box before going back.
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                       ErrorRessourcesHelper.GetTitle(TelveFenErrorCode.Code_10004, ErrorRessourcesHelper.ApplicationEnum.Player),
                       ErrorRessourcesHelper.GetMessage(TelveFenErrorCode.Code_10004, ErrorRessourcesHelper.ApplicationEnum.Player),
                       @"pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png"
                    );

                    RequestGoToPrevious(); // Return to previous state
                }
            }
            else
            {
                if (AutoUpdateService != null)
                {
                    AutoUpdateService.CheckUpdate(false);

                    // Worked cases: NewVersion shows the window. UpToDate with HasMSUExpired true
                    // also shows it. UpToDate with HasMSUExpired false falls to the last branch
                    // and switches to MessagingWindowState.
                    if (AutoUpdateService.Status == IFWAutoUpdateStatus.NewVersion || (AutoUpdateService.Status == IFWAutoUpdateStatus.UpToDate && AutoUpdateService.HasMSUExpired))
                    {
                        RequestShowUpdateWindow();
                    }
                    else if (AutoUpdateService.Status == IFWAutoUpdateStatus.Checking)
                    {
                        // The check has not finished yet, so no switch is requested now;
                        // OnAutoUpdateStatusChanged makes the choice once a later status arrives.
                        bWaitForAutoUpdateStatus = true;
                    }
                    else
                    {
                        RequestSwitchState(typeof(MessagingWindowState));
                    }
                }
                else
                {
                    RequestSwitchState(typeof(MessagingWindowState));
                };
            }
        }

        protected override bool ExitOverride()
        {
            // Hiding on every exit means a window shown by this state does not stay open after a
            // switch.
            RequestHideUpdateWindow();
            return true;
        }

        protected override void IdleOverride()
        {
        }

        public override void Dispose()
        {
            // Assigning null goes through the setter, so StatusChanged is unsubscribed before the
            // base disposal runs.
            AutoUpdateService = null;

            base.Dispose();
        }

        public override void Resume()
        {
            // The same argument check as ExecuteState: a manual check goes back to where the user
            // came from, and a normal run continues to MessagingWindowState.
            AutoUpdateStateArguments aref = Arguments as AutoUpdateStateArguments;
            if (aref != null && aref.ManualCheck)
            {
                RequestGoToPrevious();
            }
            else
            {
                RequestSwitchState(typeof(MessagingWindowState));
            }
        }
        #endregion

        #region Events handling
        /// <summary>
        /// Logs each known status and, while bWaitForAutoUpdateStatus is set, finishes the choice
        /// ExecuteState deferred.
        /// </summary>
        private void OnAutoUpdateStatusChanged(object sender, IFWPropertyChangedEventArgs<IFWAutoUpdateStatus> args)
        {
            switch (args.NewValue)
            {
                case IFWAutoUpdateStatus.Checking:
                    {
                        // The window is shown as soon as checking starts only for manual checks;
                        // normal checks wait for the outcome.
                        if (AutoUpdateService != null && AutoUpdateService.IsManualCheck) RequestShowUpdateWindow();
                        IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Checking for update...");
                        break;
                    }
                case IFWAutoUpdateStatus.Downloading:
                    {
                        IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Downloading file from :" + AutoUpdateService.NetUpdate.Link);
                        break;
                    }
                case IFWAutoUpdateStatus.Installing:
                    {
                        IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Shutdown application because a new version is installing.", IFWLogPriority.High);
                        break;
                    }
                case IFWAutoUpdateStatus.NewVersion:
                    {
                        if (bWaitForAutoUpdateStatus)
                        {
                            // Clearing the flag before the final check below keeps this path from
                            // also switching to MessagingWindowState.
                            bWaitForAutoUpdateStatus = false;
                            RequestShowUpdateWindow();
                        }
                        IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "New version detected.");
                        break;
                    }
                case IFWAutoUpdateStatus.UpToDate:
                    {
                        // An up-to-date result opens the window only if HasMSUExpired is true,
                        // mirroring the condition in ExecuteState.
                        if (bWaitForAutoUpdateStatus && AutoUpdateService != null && AutoUpdateService.HasMSUExpired)
                        {
                            bWaitForAutoUpdateStatus = false;
                            RequestShowUpdateWindow();
                        }
                        IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Version up to date");
                        break;
                    }

                default:
                    break;
            }

            // Any status that reaches this point with the flag still set ends the wait with a
            // switch. For example, UpToDate with HasMSUExpired false, or another Checking
            // notification, both lead here.
            if (bWaitForAutoUpdateStatus == true)
            {
                bWaitForAutoUpdateStatus = false;
                // The switch is marshalled onto the application dispatcher with Invoke. If there
                // is no current application or dispatcher, the flag is still cleared but no switch
                // is requested.
                if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        RequestSwitchState(typeof(MessagingWindowState));
                    });
                }
            }
        }
        #endregion

        #region commands handling
        /// <summary>
        /// Evaluates if the Command for manual check of update check can be executed
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private bool CanExecuteCheckUpdateCommand(object o)
        {
            // The Help menu command stays disabled until the state has been initialized.
            return IsInitialized;
        }

        private void ExecuteCheckUpdateCommand(object param)
        {
            // Manual check
            RequestSwitchState(GetType(), true, new AutoUpdateStateArguments() { ManualCheck = true });
        }
        #endregion
    }
}
