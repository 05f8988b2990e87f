/*
 * Drives the composer's login step from the license service's current check status. Depending on
 * that status it shows a login dialog, shows an error message box whose actions can exit, retry,
 * log out or check for updates, or moves on to the auto-update state or the previous state once
 * the status is OK. Initialize subscribes to the service's check-code event, so later status
 * changes run ExecuteState again while this state is active, or re-enter this state while it is
 * not. Initialize also scans the command line for a url-protocol argument carrying a credential
 * key and logs in with it. A logout goes through a confirmation box, then a switch into LoginState
 * with IsLogoutRequired set, which makes ExecuteState call Logout. Both dialog view models live in
 * properties whose setters release the old dialog and wire up and show the new one; exit, idle and
 * dispose set both to null.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using SellaNex.Composer.Common.Dialogs;
using SellaNex.Composer.Common.States.Arguments;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Monitoring;
using SellaNex.SystemCore;
using SellaNex.Presentation.Common;
using System.Windows;

namespace SellaNex.Composer.Common.States
{
    public class LoginState : ComposerState
    {
        #region windowcontent

        #region loginDialog

        /// <summary>
        /// Backing field for LoginDialog. Assign through the property so the previous dialog is
        /// cancelled and released and the new one is shown.
        /// </summary>
        protected SellaNex.Composer.Common.Dialogs.LoginDialogVM m_refLoginDialog;

        #region LoginDialog property
		public SellaNex.Composer.Common.Dialogs.LoginDialogVM LoginDialog
        {
            get
            {
                return this.m_refLoginDialog;
            }

            set
            {
                SellaNex.Composer.Common.Dialogs.LoginDialogVM refOldValue = this.m_refLoginDialog;
                // The check is reference inequality, so assigning the dialog that is already
                // current, or null when none is set, does nothing. It neither shows the dialog
                // again nor cancels it.
                if (this.ValidateLoginDialogChange(refOldValue, value))
                {
                    this.m_refLoginDialog = value;
                    // The handler runs after the field is updated but before the notification and
                    // the event, so listeners see a dialog that has already been shown or
                    // cancelled.
                    this.HandleLoginDialogChanged(refOldValue, this.m_refLoginDialog);
                    this.NotifyPropertyChanged("LoginDialog");
                    this.RaiseLoginDialogChanged(refOldValue, this.m_refLoginDialog);
                }
            }
        }
        #endregion // End of LoginDialog property

        #region LoginDialogChanged event

        /// <summary>
        /// LoginDialogChanged Event
        /// </summary>
        public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.Dialogs.LoginDialogVM> LoginDialogChanged;

        /// <summary>
        /// Raised after NotifyPropertyChanged, passing the old and the new dialog. A null old or
        /// new value means a dialog was first set or was cleared.
        /// </summary>
        protected void RaiseLoginDialogChanged(SellaNex.Composer.Common.Dialogs.LoginDialogVM refOldValue, SellaNex.Composer.Common.Dialogs.LoginDialogVM refNewValue)
        {
            if (null != this.LoginDialogChanged)
            {
                this.LoginDialogChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Composer.Common.Dialogs.LoginDialogVM>(refOldValue, refNewValue));
            }
        }
        #endregion // End of LoginDialogChanged event

        #region Methods

        protected virtual bool ValidateLoginDialogChange(SellaNex.Composer.Common.Dialogs.LoginDialogVM refOldValue, SellaNex.Composer.Common.Dialogs.LoginDialogVM refRequestedValue)
        {
            // Change value if old is different from new
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Tears down the outgoing dialog and sets up the incoming one. Setting the property to
        /// null therefore runs only the first half.
        /// </summary>
        protected virtual void HandleLoginDialogChanged(SellaNex.Composer.Common.Dialogs.LoginDialogVM refOldValue, SellaNex.Composer.Common.Dialogs.LoginDialogVM refNewValue)
        {
            if (null != refOldValue)
            {
                // The old dialog's CancelCommand runs before its reference is removed. Replacing
                // or clearing the dialog thus goes through the same cancel path as the user's
                // cancel.
                refOldValue.CancelCommand.Execute(null);
                refOldValue.RemoveReference();
            }

            if (null != refNewValue)
            {
                refNewValue.AddReference();
                // These are this state's command instances, so the dialog's buttons run
                // ExecuteEnterLicenseKeyCommand and ExecuteForgotPasswordCommand. The constructor
                // creates them before any dialog can be assigned.
                refNewValue.EnterLicenseKeyCommand = EnterLicenseKeyCommand;
                refNewValue.ForgotPasswordCommand = ForgotPasswordCommand;

                // Unlike the license key dialog, this one is shown directly on the calling thread,
                // not through InvokeOnUIThread.
                ServicesLocator.Resolve<IDialogService>().ShowDialog(refNewValue, false);
            }
        }
        #endregion
        #endregion // End of loginDialog

        #region licenseKeyDialog

        /// <summary>
        /// Backing field for LicenseKeyDialog. Assign through the property so event subscriptions
        /// and references stay balanced.
        /// </summary>
        protected SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM m_refLicenseKeyDialog;

        #region LicenseKeyDialog property
		public SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM LicenseKeyDialog
        {
            get
            {
                return this.m_refLicenseKeyDialog;
            }

            set
            {
                SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM refOldValue = this.m_refLicenseKeyDialog;
                if (this.ValidateLicenseKeyDialogChange(refOldValue, value))
                {
                    this.m_refLicenseKeyDialog = value;
                    this.HandleLicenseKeyDialogChanged(refOldValue, this.m_refLicenseKeyDialog);
                    this.NotifyPropertyChanged("LicenseKeyDialog");
                    this.RaiseLicenseKeyDialogChanged(refOldValue, this.m_refLicenseKeyDialog);
                }
            }
        }
        #endregion // End of LicenseKeyDialog property

        #region LicenseKeyDialogChanged event

        /// <summary>
        /// LicenseKeyDialogChanged Event
        /// </summary>
        public event IFWPropertyChangedEventHandler<SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM> LicenseKeyDialogChanged;

        /// <summary>
        /// Raised last in the setter, with the old and the new license key dialog.
        /// </summary>
        protected void RaiseLicenseKeyDialogChanged(SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM refOldValue, SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM refNewValue)
        {
            if (null != this.LicenseKeyDialogChanged)
            {
                this.LicenseKeyDialogChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM>(refOldValue, refNewValue));
            }
        }
        #endregion // End of LicenseKeyDialogChanged event

        #region Methods

        protected virtual bool ValidateLicenseKeyDialogChange(SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM refOldValue, SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM refRequestedValue)
        {
            // Change value if old is different from new
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Keeps the event subscriptions paired. Each dialog that gets AddReference and the two
        /// handlers loses both handlers and its reference when it is replaced or cleared.
        /// </summary>
        protected virtual void HandleLicenseKeyDialogChanged(SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM refOldValue, SellaNex.Presentation.Common.Interfaces.Dialogs.LicenseKeyDialogVM refNewValue)
        {
            if (null != refOldValue)
            {
                // The handlers are removed before RemoveReference, so a dialog that has been
                // released can no longer clear the property through OnLicenseKeyDialogExited.
                refOldValue.SubmitEvent -= OnLicenseKeyDialogExited;
                refOldValue.CancelEvent -= OnLicenseKeyDialogExited;

                refOldValue.RemoveReference();
            }

            if (null != refNewValue)
            {
                refNewValue.AddReference();
                // Submit and Cancel both go to the same handler, because the state only needs to
                // drop the dialog when it closes, whichever way it closed.
                refNewValue.SubmitEvent += OnLicenseKeyDialogExited;
                refNewValue.CancelEvent += OnLicenseKeyDialogExited;

                // The dialog is shown through InvokeOnUIThread, so the setter can be used from
                // code that is not on the UI thread.
                this.InvokeOnUIThread(() =>
                {
                    ServicesLocator.Resolve<IDialogService>().ShowDialog(refNewValue, true);
                });
            }
        }

        private void OnLicenseKeyDialogExited(object sender, IFWGenericEventArgs<object> args)
        {
            // Clearing through the setter runs HandleLicenseKeyDialogChanged with this dialog as
            // the old value, which unsubscribes and releases it. The submitted key is not read
            // here.
            LicenseKeyDialog = null;
        }
        #endregion
        #endregion // End of licenseKeyDialog
        #endregion // End of windowcontent

        #region commands

        #region LogoutCommand

        /// <summary>
        /// Backing field for LogoutCommand. The constructor sets it once through the property.
        /// </summary>
        protected IFWDelegateCommand m_refLogoutCommand;

        #region LogoutCommand property
		public IFWDelegateCommand LogoutCommand
        {
            get
            {
                return this.m_refLogoutCommand;
            }

            set
            {
                IFWDelegateCommand refOldValue = this.m_refLogoutCommand;
                if (this.ValidateLogoutCommandChange(refOldValue, value))
                {
                    this.m_refLogoutCommand = value;
                    this.HandleLogoutCommandChanged(refOldValue, this.m_refLogoutCommand);
                    this.NotifyPropertyChanged("LogoutCommand");
                    this.RaiseLogoutCommandChanged(refOldValue, this.m_refLogoutCommand);
                }
            }
        }
        #endregion // End of LogoutCommand property

        #region LogoutCommandChanged event

        /// <summary>
        /// LogoutCommandChanged Event
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> LogoutCommandChanged;

        protected void RaiseLogoutCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (null != this.LogoutCommandChanged)
            {
                this.LogoutCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }
        #endregion // End of LogoutCommandChanged event

        #region Methods

        protected virtual bool ValidateLogoutCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            // Change value if old is different from new
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Left empty; replacing the command has no side effects here besides the notification and
        /// the event.
        /// </summary>
        protected virtual void HandleLogoutCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }
        #endregion
        #endregion // End of LogoutCommand

        #region EnterLicenseKeyCommand

		/// <summary>
		/// Created in the constructor and handed to each new LoginDialog in
		/// HandleLoginDialogChanged.
		/// </summary>
		public IFWDelegateCommand EnterLicenseKeyCommand { get; protected set; }
        #endregion // End of EnterLicenseKeyCommand

        #region ForgotPasswordCommand

		/// <summary>
		/// Also passed to each new LoginDialog. Its handler expects LoginDialog to be set when it
		/// runs.
		/// </summary>
		public IFWDelegateCommand ForgotPasswordCommand { get; protected set; }
        #endregion // End of ForgotPasswordCommand

        #endregion // End of commands

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public LoginState()
        {
            // LogoutCommand gets a can-execute predicate, so the menu item added in
            // InitializeMenusAndShortcuts follows CanExecuteLogoutCommand. The other two commands
            // are always executable.
            LogoutCommand = new IFWDelegateCommand(ExecuteLogoutCommand, CanExecuteLogoutCommand);
            EnterLicenseKeyCommand = new IFWDelegateCommand(ExecuteEnterLicenseKeyCommand);
            ForgotPasswordCommand = new IFWDelegateCommand(ExecuteForgotPasswordCommand);
        }
        #endregion // End of Constructors

        #region ComposerState methods

        /// <summary>
        /// The state has been set on InStates
        /// </summary>
        protected override void Initialize()
        {
            // The subscription comes before the argument scan, so a LicenseCheckCodeChanged raised
            // by the credential login below is already handled by OnLicenseCheckCodeChanged.
            SellaNex.Licensing.IFWLicenseService.Instance.LicenseCheckCodeChanged += OnLicenseCheckCodeChanged;
            // GetCommandLineArgs also returns the program path as its first element. That element
            // fails the prefix test and is skipped.
            var args = Environment.GetCommandLineArgs();
            // This early return skips only the scan; the event subscription above is already in
            // place.
            if (args == null || args.Length == 0) return;
            try
            {
                foreach (var arg in args)
                {
                    // The prefix is matched case-insensitively under the current culture. Other
                    // arguments are ignored.
                    if (arg.StartsWith("/url-protocol", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var url = new Uri(arg.Replace("/url-protocol=", ""));
                        var lastSegment = url.Segments.Last();
                        var parameters = lastSegment.Split('&');
                        foreach (var parameter in parameters)
                        {
                            if (parameter.Contains("credentialKey="))
                            {
                                // Cutting at the parameter name drops any text in front of it, so
                                // "zcredentialKey=abc" becomes "credentialKey=abc". LastOrDefault
                                // then takes the text after the last '='.
                                var deviceKeyParameter = parameter.Substring(parameter.IndexOf("credentialKey="));
                                var deviceKeyParameterParts = deviceKeyParameter.Split('=');
                                var deviceKeyValue = deviceKeyParameterParts.LastOrDefault();
                                // This inner try keeps a decrypt or login failure for one
                                // parameter from ending the loop; the error is logged and the next
                                // parameter is checked.
                                try
                                {
                                    var decryptedKey = SellaNex.Licensing.IFWLicenseService.Instance.DecryptKey(deviceKeyValue);

                                    // A decrypt result equal to Guid.Empty is logged and not used
                                    // for LoginWithCredential.
                                    if (decryptedKey != Guid.Empty)
                                    {
                                        SellaNex.Licensing.IFWLicenseService.Instance.LoginWithCredential(decryptedKey);
                                    }
                                    else
                                    {
                                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Try to log with invalid key.",
                                            IFWLogPriority.High);

                                    }
                                }
                                catch (Exception exception)
                                {
                                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error trying to login with key.", exception,
                                            IFWLogPriority.High);

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator,"Error while searching for key arguments in url-protocol", ex,
                                            IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Initialize ui elements for this state
        /// </summary>
        public override void InitializeMenusAndShortcuts()
	    {
            // Adds a "Logout" entry to the help menu at index 101, bound to LogoutCommand.
            MainMenuItemInfos menuItem = new MainMenuItemInfos();
            menuItem.Header = "Logout";
            menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.HelpMenu;

            menuItem.Commands.Add(LogoutCommand);

            menuItem.IndexInMenu = 101;

            this.ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(menuItem);
	    }

        /// <summary>
        /// Entering state
        /// </summary>
        protected override void EnterOverride()
        {
        }

        /// <summary>
        /// Runs both when the state is entered and again from OnLicenseCheckCodeChanged while the
        /// state is active, so each pass must be safe to repeat with whatever status the service
        /// now holds.
        /// </summary>
        public override void ExecuteState()
        {
            // The status is read once here, and the switch below uses this copy.
            var currentLicenseCheckStatus = SellaNex.Licensing.IFWLicenseService.Instance.CurrentLicenseCheckStatus;
            var loginStateArgs = Arguments as LoginStateArguments;
			// A pending logout is skipped when the code is already Error_301. In that case
			// execution falls through to the switch, which shows the login dialog.
			if (loginStateArgs != null && (loginStateArgs.IsLogoutRequired && currentLicenseCheckStatus.ReturnCode != LicenseCheckCodes.Error_301))
            {
                // Important: logout shall be done before updating arguments
                Logout();
                return;
            }

            //close wainting login dialog
            if (ServicesLocator.HasService<IWaitingDialogService>())
            {
                // Closes any open waiting dialog, such as the ones shown by Logout or
                // RetryLicenseCheckActionDelegate, before a result dialog is shown.
                ServicesLocator.Resolve<IWaitingDialogService>().Close();
            }

            // The default action of every error box: it shuts the application down through
            // ExitMessageBoxActionDelegate.
            var exitAction = new MessageBoxAction
            {
                Name = "Exit",
                DisplayName = "Exit",
                IsDefaultAction = true,
                Action = ExitMessageBoxActionDelegate
            };

            // Offered only for the group of codes that starts with Error_105. It starts a new
            // license check instead of closing the box's flow.
            var retryActionAction = new MessageBoxAction
            {
                Name = "Retry",
                DisplayName = "Retry",
                Action = RetryLicenseCheckActionDelegate
            };

            // Labelled "Log out". It runs Logout on the UI thread and returns true.
            var forceLoginAction = new MessageBoxAction
            {
                Name = "Logout",
                DisplayName = "Log out",
                Action = () =>
                {
                    this.InvokeOnUIThread(Logout);
                    return true;
                }
            };

            // Labels stacked together share one message box. Only Error_301 and
            // LICENSE_NOT_ACTIVATED_YET return from the method; every other case, including OK and
            // default, continues to the status check after the switch.
            switch (currentLicenseCheckStatus.ReturnCode)
            {
                case LicenseCheckCodes.Error_305:
                // case LicenseServerNoValidServiceClientId: same member (Error_Other) as a label below
                // case LicenseServerNoValidServiceApplicationId: same member (Error_Other) as a label below
                case LicenseCheckCodes.SERVER_ERROR:
                case LicenseCheckCodes.Error_206:
                // case LicenseServerInvalidHttpStatusCode: same member (Error_Other) as a label below
                // case AllLicenseKeysNotApplicableIsActive: same member (Error_Other) as a label below
                case LicenseCheckCodes.LICENSE_IS_BANNED:
                    // The title and message are looked up by return code for the Composer
                    // application. The box offers Exit or Log out and carries the status's
                    // exception in its details.
                    ServicesLocator.Resolve<IDialogService>()
                        .ShowMessageBox(
                            ErrorRessourcesHelper.GetTitle(currentLicenseCheckStatus.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                            ErrorRessourcesHelper.GetMessage(currentLicenseCheckStatus.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                            "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                            new MessageBoxDetails
                            {
                                ErrorCode = currentLicenseCheckStatus.ReturnCode.ToString(),
                                Exception = currentLicenseCheckStatus.ErrorException
                            },
                            exitAction, forceLoginAction);
                    break;


                case LicenseCheckCodes.Error_106:
                    // Built only for this code. It switches to AutoUpdateState on the UI thread.
                    var checkUpdateAction = new MessageBoxAction
                    {
                        Name = "CheckUpdate",
                        DisplayName = "Check for update",
                        Action = () =>
                        {
                            this.InvokeOnUIThread(() => RequestSwitchState(typeof(AutoUpdateState),false));
                            return true;
                        }
                    };

                    ServicesLocator.Resolve<IDialogService>()
                        .ShowMessageBox(
                            ErrorRessourcesHelper.GetTitle(currentLicenseCheckStatus.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                            ErrorRessourcesHelper.GetMessage(currentLicenseCheckStatus.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                            "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                            new MessageBoxDetails
                            {
                                ErrorCode = currentLicenseCheckStatus.ReturnCode.ToString(),
                                Exception = currentLicenseCheckStatus.ErrorException
                            },
                            exitAction, checkUpdateAction);
                    break;

                // This code shows a resource-based box that offers only Exit.
                case LicenseCheckCodes.Error_402:
                // case LicenseServerIncorrectBackendConfig: same member (Error_402) as a label above
                // case LicenseServerInstanceMigration: same member (Error_402) as a label above
                // case LicenseServerInvalidBackendInformation: same member (Error_402) as a label above
                // case LicenseServerMessageQueueingError: same member (Error_402) as a label above
                // case LicenseServerMQConnectionLost: same member (Error_402) as a label above
                // case LicenseServerQueueNotFound: same member (Error_402) as a label above
                // case LicenseServerQueueWithoutConsumers: same member (Error_402) as a label above
                // case LicenseServerUnAuthorizedAction: same member (Error_402) as a label above
                    ServicesLocator.Resolve<IDialogService>()
                        .ShowMessageBox(
                            ErrorRessourcesHelper.GetTitle(currentLicenseCheckStatus.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                            ErrorRessourcesHelper.GetMessage(currentLicenseCheckStatus.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                            "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                            new MessageBoxDetails
                            {
                                ErrorCode = currentLicenseCheckStatus.ReturnCode.ToString(),
                                Exception = currentLicenseCheckStatus.ErrorException
                            },
                            exitAction);
                    break;

                case LicenseCheckCodes.Error_Other:
	                // Unlike the other cases, the title and message come from the status itself,
	                // not from the ErrorRessourcesHelper lookup.
	                ServicesLocator.Resolve<IDialogService>()
	                    .ShowMessageBox(
	                        currentLicenseCheckStatus.ErrorTitle,
	                        currentLicenseCheckStatus.ErrorMessage,
	                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
	                        new MessageBoxDetails
	                        {
	                            ErrorCode = currentLicenseCheckStatus.ReturnCode.ToString(),
	                            Exception = currentLicenseCheckStatus.ErrorException
	                        },
	                        exitAction, forceLoginAction);
                    break;
           
                // case LicenseKeyInactiveMissingInformation: same member (Error_Other) as a label above
                case LicenseCheckCodes.Error_105:
                // This group offers Exit and Retry, and its details carry only the error code,
                // without the exception.
                case LicenseCheckCodes.LICENSE_NOT_ENOUGH_AVAILABLE:
                case LicenseCheckCodes.MACHINE_HAS_EXCEEDED_ACTIVATION_LIMIT:
                case LicenseCheckCodes.Error_202:
                case LicenseCheckCodes.Error_103:
                // case LicenseKeyInactiveNonLinked: same member (Error_Other) as a label above
                // case LicenseKeyInactiveStopped: same member (Error_Other) as a label above
                    ServicesLocator.Resolve<IDialogService>()
                        .ShowMessageBox(
                            ErrorRessourcesHelper.GetTitle(currentLicenseCheckStatus.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                            ErrorRessourcesHelper.GetMessage(currentLicenseCheckStatus.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                            "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                            new MessageBoxDetails
                            {
                                ErrorCode = currentLicenseCheckStatus.ReturnCode.ToString(),
                            },
                            exitAction, retryActionAction);
                    break;


                case LicenseCheckCodes.Error_301:
                    // A new LoginDialogVM assigned through the setter gets the commands and is
                    // shown. The return leaves the state active without the OK check below.
                    LoginDialog = new LoginDialogVM(Context, ServicesLocator);
                    return;

                case LicenseCheckCodes.LICENSE_NOT_ACTIVATED_YET:
                    // No dialog is shown and no state switch is requested for this code.
                    return;

                // OK shows nothing here and leads to the state switch below.
                case LicenseCheckCodes.OK:
                // case LicenseCheckInProgress: same member (Error_Other) as a label above
                    break;

                default:
                    // Any code not listed above gets a resource-based box that offers only Exit.
                    ServicesLocator.Resolve<IDialogService>()
                        .ShowMessageBox(
                            ErrorRessourcesHelper.GetTitle(currentLicenseCheckStatus.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                            ErrorRessourcesHelper.GetMessage(currentLicenseCheckStatus.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                            "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                            new MessageBoxDetails
                            {
                                ErrorCode = currentLicenseCheckStatus.ReturnCode.ToString(),
                                Exception = currentLicenseCheckStatus.ErrorException
                            },
                            exitAction);
                    break;
            }

            // This reads the service's current status again instead of using the copy taken at the
            // top of the method.
            if (SellaNex.Licensing.IFWLicenseService.Instance.CurrentLicenseCheckStatus.ReturnCode == LicenseCheckCodes.OK)
            {
                // IsRuntimeLicenseChanged is set by OnLicenseCheckCodeChanged when the license
                // changed while another state was active. Once the status is OK again, control
                // goes back to that previous state instead of to AutoUpdateState.
                if (loginStateArgs == null || !loginStateArgs.IsRuntimeLicenseChanged)
                {
                    RequestSwitchState(typeof (AutoUpdateState),false);
                }
                else
                {
                    RequestGoToPrevious(false);
                }
            }
        }

        /// <summary>
        /// Exitting state
        /// </summary>
        /// <returns></returns>
        protected override bool ExitOverride()
        {
            // Clearing both dialogs through their setters cancels or unsubscribes and releases
            // each one. The method then returns true.
            LoginDialog = null;
            LicenseKeyDialog = null;
            return true;
        }

        /// <summary>
        /// Idling state
        /// </summary>
        protected override void IdleOverride()
        {
            // Idling drops both dialogs the same way exiting does.
            LoginDialog = null;
            LicenseKeyDialog = null;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // The dialogs are released before base.Dispose runs.
            LoginDialog = null;
            LicenseKeyDialog = null;
            base.Dispose();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Performs the license logout and reports its result. It is reached from ExecuteState when
        /// IsLogoutRequired is set, and from the Log out and Retry actions.
        /// </summary>
        private void Logout()
        {
            IWaitingDialogService waitingService = null;
            if (ServicesLocator.HasService<IWaitingDialogService>())
            {
                waitingService = ServicesLocator.Resolve<IWaitingDialogService>();
                waitingService.Show();
                waitingService.SetState("Logging out...");
            }

            // The status is captured before logging out, because the close button offered below
            // depends on whether the user was at OK before.
            var oldLicenseCheckStatus = SellaNex.Licensing.IFWLicenseService.Instance.CurrentLicenseCheckStatus;

            var res = SellaNex.Licensing.IFWLicenseService.Instance.Logout();

            // When the result is Error_301, no box is shown here and the waiting dialog stays
            // open. Any other result closes the waiting dialog and explains the code.
            if (res.ReturnCode != LicenseCheckCodes.Error_301)
            {
                if (waitingService != null)
                {
                    waitingService.Close();
                }

                var closeAction = MessageBoxAction.OK;

                // When the status before logout was not OK, the close action is replaced by an
                // Exit action that shuts the application down.
                if (oldLicenseCheckStatus.ReturnCode != LicenseCheckCodes.OK)
                {
                    closeAction = new MessageBoxAction()
                    {
                        Name = "Exit",
                        Action = ExitMessageBoxActionDelegate
                    };
                }

                var value = ServicesLocator.Resolve<IDialogService>()
                    .ShowMessageBox(
                        ErrorRessourcesHelper.GetTitle(res.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                        ErrorRessourcesHelper.GetMessage(res.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        new MessageBoxDetails
                        {
                            ErrorCode = res.ReturnCode.ToString()
                        }, closeAction, new MessageBoxAction
                        {
                            Name = "Retry",
                            DisplayName = "Retry",
                            Action = () =>
                            {
                                // Retry runs Logout again on the UI thread, which shows the
                                // waiting dialog again and repeats this whole check.
                                this.InvokeOnUIThread(Logout);
                                return true;
                            }
                        });

                // The returned action name is compared with OK's name. Only that choice moves to
                // XPPanelState; Retry and Exit take their own paths.
                if (value == MessageBoxAction.OK.Name)
                {
                    RequestSwitchState(typeof(XPPanelState), false);
                }
            }

            // Arguments are cleared on every path, so a later ExecuteState, for example one
            // triggered by the check-code event, does not see IsLogoutRequired and log out again.
            Arguments = null;
        }

        private bool ExitMessageBoxActionDelegate()
        {
            // Application.Current is null when no WPF Application object exists; the shutdown is
            // then skipped, but the method still returns true.
            if (Application.Current != null)
            {
                Application.Current.Shutdown();
            }

            return true;
        }

        /// <summary>
        /// Opens a new license key dialog through the setter, the same way
        /// ExecuteEnterLicenseKeyCommand does.
        /// </summary>
        private bool EnterLicenseKeyActionDelegate()
        {
            LicenseKeyDialog = new LicenseKeyDialogVM(ServicesLocator);
            return true;
        }

        /// <summary>
        /// Shows a topmost waiting dialog when the service is registered, then dispatches
        /// CheckLicense(null) to the UI thread. The check result is not read here.
        /// </summary>
        private bool RetryLicenseCheckActionDelegate()
        {
			IWaitingDialogService waitingService = null;
			if (ServicesLocator.HasService<IWaitingDialogService>())
			{
				waitingService = ServicesLocator.Resolve<IWaitingDialogService>();
				waitingService.Show();
				waitingService.SetTopMost(true);
				waitingService.SetState("Retry connection...");
			}
			this.InvokeOnUIThread(() =>
			{
				SellaNex.Licensing.IFWLicenseService.Instance.CheckLicense(null);
			});
				

            return true;
        }
        #endregion

        #region Events handler

        /// <summary>
        /// Handler for LicenseCheckCode changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnLicenseCheckCodeChanged(object sender, EventArgs args)
        {
            // When the state is active, it re-evaluates the new status in place.
            if (IsActivated)
            {
                ExecuteState();
            }
            else
            {
				// When the state is not active, only a status other than OK pulls the application
				// back into this state.
				if (SellaNex.Licensing.IFWLicenseService.Instance.CurrentLicenseCheckStatus.ReturnCode != LicenseCheckCodes.OK)
				{
					// Requests this same state type with IsRuntimeLicenseChanged set, so once the
					// license is OK again ExecuteState calls RequestGoToPrevious.
					RequestSwitchState(this.GetType(), true, new LoginStateArguments { IsRuntimeLicenseChanged = true }, false);
				}
            }
        }
        #endregion

        #region Commands

        private bool CanExecuteLogoutCommand(object o)
        {
            // The command is enabled only while the service instance exists and its status is OK,
            // so the Logout menu item is disabled during any error status.
            return SellaNex.Licensing.IFWLicenseService.Instance != null && SellaNex.Licensing.IFWLicenseService.Instance.CurrentLicenseCheckStatus.ReturnCode == LicenseCheckCodes.OK;
        }

        /// <summary>
        /// Asks for confirmation before logging out. The logout itself happens later, in
        /// ExecuteState.
        /// </summary>
        private void ExecuteLogoutCommand(object o)
        {
            var value = ServicesLocator.Resolve<IDialogService>()
                    .ShowMessageBox("Log out?", "Are you sure you want to log out?",
                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png",
                        null, MessageBoxAction.OK,
                        MessageBoxAction.Cancel);

            // Only OK continues with the logout; Cancel or closing the box keeps the user signed in.
            if (value != MessageBoxAction.OK.Name)
            {
                return;
            }

			// Switching into LoginState with IsLogoutRequired set makes ExecuteState call Logout
			// before any status dialog is shown.
			RequestSwitchState(typeof(LoginState), false, new LoginStateArguments { IsLogoutRequired = true }, true);
        }

        /// <summary>
        /// Each run assigns a new dialog, and the setter releases any license key dialog that is
        /// still open.
        /// </summary>
        private void ExecuteEnterLicenseKeyCommand(object o)
        {
            LicenseKeyDialog = new LicenseKeyDialogVM(ServicesLocator);
        }

        /// <summary>
        /// Called from the login dialog's button; it dereferences LoginDialog without a null check,
        /// so LoginDialog must be set.
        /// </summary>
        private void ExecuteForgotPasswordCommand(object o)
        {
            LoginDialog.GoToForgottenPasswordLink();

            // The monitoring report is sent only when that service is registered. The link is
            // opened either way.
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWMonitoringService>())
            {
                ServicesLocator.Resolve<IIFWMonitoringService>()
                    .SendIFSReport("LOGIN_FORGOT_PASSWORD_CLICKED", 0, string.Empty);
            }
        }
        #endregion
    }
}
