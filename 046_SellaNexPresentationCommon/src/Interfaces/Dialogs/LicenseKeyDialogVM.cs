/*
 * Backs a license-key entry dialog. It builds guidance texts that link to the license dashboard
 * and pricing pages, validates the typed key as a GUID through IDataErrorInfo, and on submit asks
 * IFWLicenseService for the license matching that key. The indexer records failing properties in
 * the errors list, and the submit command can run only while that list is empty and the key is not
 * blank, so validation must run before CanExecute can answer true. A successful check raises the
 * submit event. A failure shows a message box from IDialogService, which offers a retry for server
 * errors and an exit that shuts the application down for the other listed codes.
 */
namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Input;
    using SellaNex.Common;
    using SellaNex.Licensing;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Network;
    using SellaNex.Presentation.Common.Helpers;
    using SellaNex.Presentation.Common.Services.Dialogs;
    using SellaNex.ServicesLocator.Interfaces;

    /// <summary>
    /// View model of a <see cref="LicenseKeyDialogVM"/>.
    /// </summary> 
    public class LicenseKeyDialogVM : WindowContent, IDataErrorInfo
    {
        /// <summary>
        /// Source of the waiting dialog, the dialog service and the client service. The constructor
        /// checks it for null before use, but ExecuteSubmitInfosCommand calls it directly, so
        /// submitting needs a non-null locator.
        /// </summary>
        private IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// Chooses what ExitPlayerCommand does: true raises the submit event, and false, the
        /// default, shuts the WPF application down.
        /// </summary>
        public bool IsClosable = false;

        #region Private/Protected attributes

        /// <summary>
        /// Stocks the current license key.
        /// </summary>
        protected string m_refLicenseKey = null;

        /// <summary>
        /// Stocks the current player guidance text.
        /// </summary>
        protected string m_refPlayerGuidanceText = null;

        /// <summary>
        /// Stocks the current composer guidance text.
        /// </summary>
        protected string m_refComposerGuidanceText = null;

        /// <summary>
        /// The SubmitInfos command.
        /// </summary>
        protected IFWDelegateCommand m_cmdSubmitInfosCommand = null;

        /// <summary>
        /// The ExitPlayer command.
        /// </summary>
        protected IFWDelegateCommand m_cmdExitPlayerCommand = null;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the license key.
        /// </summary>
        public string LicenseKey
        {
            get { return m_refLicenseKey; }
            set
            {
                m_refLicenseKey = value;
                NotifyPropertyChanged("LicenseKey");
                // Asks WPF's CommandManager to raise RequerySuggested so that commands listening
                // to it query CanExecute again. This is what enables or disables
                // SubmitInfosCommand as the key changes, since its predicate reads LicenseKey and
                // the errors list.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Gets or sets the Player Guidance Text.
        /// </summary>
        public string PlayerGuidanceText
        {
            get { return m_refPlayerGuidanceText; }
            set
            {
                m_refPlayerGuidanceText = value;
                NotifyPropertyChanged("PlayerGuidanceText");
            }
        }

        /// <summary>
        /// Gets or sets the Composer Guidance Text.
        /// </summary>
        public string ComposerGuidanceText
        {
            get { return this.m_refComposerGuidanceText; }
            set
            {
                this.m_refComposerGuidanceText = value;
                this.NotifyPropertyChanged("ComposerGuidanceText");
            }
        }

        /// <summary>
        /// Gets the SubmitInfos command.
        /// </summary>
        public virtual IFWDelegateCommand SubmitInfosCommand
        {
            get { return m_cmdSubmitInfosCommand; }
        }

        /// <summary>
        /// Gets the ExitPlayer command.
        /// </summary>
        public virtual IFWDelegateCommand ExitPlayerCommand
        {
            get { return m_cmdExitPlayerCommand; }
        }

        #endregion

        /// <summary>
        /// Names of properties whose last validation through the indexer failed. Each name appears
        /// at most once and is removed when the property passes; CanExecuteSubmitInfosCommand
        /// requires this list to be empty.
        /// </summary>
        List<string> errors = new List<string>();

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyDialogVM"/> class.
        /// </summary>
        public LicenseKeyDialogVM(IIFWServicesLocator refServicesLocator)
        {
            this.Title = "Enter a license key";

            this.m_refServicesLocator = refServicesLocator;

            // Both links start from the McUrl of the server configuration with a fixed page path
            // appended: for a McUrl value X, the dashboard link is X followed by
            // /licenses/dashboard.aspx.
            string baseMCURL = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl + "/licenses/dashboard.aspx";
            string buyMcUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl + "/pricing.aspx";

            // When a client service is registered, each link is passed through GetMCAutoLoginUrl
            // and replaced by what it returns; without the service, or with a null locator, the
            // plain links are kept.
            if (m_refServicesLocator != null && m_refServicesLocator.HasService<IIFSClientService>())
            {
                baseMCURL = m_refServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(baseMCURL);
                buyMcUrl = m_refServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(buyMcUrl);
            }

            // The guidance texts embed the links in [url=...]...[/url] markup; the player text
            // carries both links, the composer text only the dashboard link.
            this.PlayerGuidanceText = " 1) Connect to your [url=" + baseMCURL + "]license dashboard[/url], or open your purchase confirmation email to get a license key, or head to the [url=" + buyMcUrl + "]Pricing Page[/url] to purchase a new license.";
            this.ComposerGuidanceText = " 1) Connect to your [url=" + baseMCURL + "]license dashboard[/url] or open your purchase confirmation email & to get a license key ";

            // Each command gets a delegate to run and a predicate that decides whether it can run.
            this.m_cmdSubmitInfosCommand = new IFWDelegateCommand
            (
                new Action<object>(this.ExecuteSubmitInfosCommand),
                new Predicate<object>(this.CanExecuteSubmitInfosCommand)
            );

            this.m_cmdExitPlayerCommand = new IFWDelegateCommand
            (
                new Action<object>(this.ExecuteExitPlayerCommand),
                new Predicate<object>(this.CanExecuteExitPlayerCommand)
            );
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Executes the SubmitInfos command.
        /// </summary>
        /// <param name="objArguments">The parameters of the SubmitInfos command.</param>
        protected void ExecuteSubmitInfosCommand(object objArguments)
        {
            // The waiting dialog is optional; the reference is kept so the same dialog can be
            // closed once the license call returns.
            IWaitingDialogService refWaitingDialogService = null;
            if (m_refServicesLocator.HasService<IWaitingDialogService>())
            {
                refWaitingDialogService = m_refServicesLocator.Resolve<IWaitingDialogService>();
                refWaitingDialogService.Show();
                refWaitingDialogService.SetState("Checking license");
            }

            Guid licenseKey;
            // The key is trimmed before parsing, while the indexer validates the untrimmed text.
            // The Boolean from TryParse is not read, so whatever Guid value parsing left is what
            // GetLicenseFromKey receives. Trim needs a non-null key, which the command predicate
            // ensures.
            string keyFromTb = LicenseKey.Trim();
            Guid.TryParse(keyFromTb, out licenseKey);

            // The call returns before the waiting dialog is closed, so that dialog stays up for
            // the whole license check.
            IFWLicenseCheckResult licenseKeyGetResult = IFWLicenseService.Instance.GetLicenseFromKey(licenseKey);
            if (refWaitingDialogService != null)
                refWaitingDialogService.Close();

            // Shared Exit button for the failure message boxes below: it shuts the WPF application
            // down when one exists and returns true.
            MessageBoxAction refActionClose = new MessageBoxAction()
            {
                Name = "Exit",
                DisplayName = "Exit",
                Action = () =>
                {
                    if (System.Windows.Application.Current != null)
                        System.Windows.Application.Current.Shutdown();

                    return true;
                }
            };

            // Each return code picks one reaction; a code matched by no case shows nothing and
            // does nothing further.
            switch (licenseKeyGetResult.ReturnCode)
            {
                case LicenseCheckCodes.OK:
                    {
                        // Success only raises the submit event; no message is shown.
                        RaiseSubmitEvent(null);
                        break;
                    }

                // A server error offers Cancel or Retry, and only when a dialog service is
                // registered; without one nothing is shown.
                case LicenseCheckCodes.SERVER_ERROR:
                    {
                        if (m_refServicesLocator.HasService<IDialogService>())
                        {
                            // The Retry button's delegate, RetryGetLicenseAction, runs the whole
                            // submission again, including a new waiting dialog and a new license
                            // call.
                            MessageBoxAction refRetryAction = new MessageBoxAction()
                            {
                                Name = "Retry", 
                                DisplayName = "Retry", 
                                Action = RetryGetLicenseAction
                            };

                            var refResult = m_refServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                                ErrorRessourcesHelper.GetTitle(licenseKeyGetResult.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Player),
                                ErrorRessourcesHelper.GetMessage(licenseKeyGetResult.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Player),
                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                new MessageBoxDetails()
                                {
                                    ErrorCode = licenseKeyGetResult.ReturnCode.ToString(),
                                },
                                MessageBoxAction.Cancel, refRetryAction);

                            // ShowMessageBox returns the name of the chosen button; when it is
                            // Retry, the submit event is raised here in addition to whatever the
                            // retried submission did.
                            if (refResult == refRetryAction.Name)
                                RaiseSubmitEvent(null);
                        }

                        break;
                    }

                // These codes share one message box whose title and text come from
                // ErrorRessourcesHelper for the Player application, offering Cancel or Exit. This
                // branch needs IDialogService to be registered, since it is resolved directly.
                case LicenseCheckCodes.LOCAL_ERROR:
                case LicenseCheckCodes.NO_INTERNET_CONNECTION:
                case LicenseCheckCodes.LICENSE_NOT_ENOUGH_AVAILABLE:
                case LicenseCheckCodes.LICENSE_OFFLINE_PERIOD_ENDED:
                case LicenseCheckCodes.LICENSE_FLOATING_AWAY_FROM_HOST:
                case LicenseCheckCodes.LICENSE_OFFLINE_TOO_OLD:
                case LicenseCheckCodes.LICENSE_HAS_EXPIRED:
                case LicenseCheckCodes.LICENSE_NOT_ACTIVATED_YET:
                case LicenseCheckCodes.LICENSE_IS_INVALID:
                case LicenseCheckCodes.LICENSE_IS_BANNED:
                case LicenseCheckCodes.MACHINE_HAS_EXCEEDED_ACTIVATION_LIMIT:
                case LicenseCheckCodes.LICENSE_REACHED_TRIAL_USAGE_LIMIT:
                case LicenseCheckCodes.MEDIA_NOT_ACTIVATED_YET:
                case LicenseCheckCodes.MEDIA_UNINSTALLED:
                case LicenseCheckCodes.MEDIA_HAS_EXPIRED:
                case LicenseCheckCodes.EXPERIENCE_INVALID:
                case LicenseCheckCodes.EXPERIENCE_MAX_USAGE_REACHED:
                case LicenseCheckCodes.EXPERIENCE_NOT_ACTIVATED_YET:
                case LicenseCheckCodes.EXPERIENCE_HAS_EXPIRED:
                case LicenseCheckCodes.LICENSE_NOT_PORTABLE:
                case LicenseCheckCodes.COMPOSER_LICENSE_ISSUE:
                case LicenseCheckCodes.MACHINE_CODE_ERROR:
                case LicenseCheckCodes.IFS_CONNECTION_ERROR:
                    m_refServicesLocator.Resolve<IDialogService>().ShowMessageBox
                        (
                            ErrorRessourcesHelper.GetTitle(licenseKeyGetResult.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Player),
                            ErrorRessourcesHelper.GetMessage(licenseKeyGetResult.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Player),
                            "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                            null,
                            MessageBoxAction.Cancel, refActionClose
                        );

                    break;

                // For a wrong license mode, the message box shows the title and message carried by
                // the check result itself instead of the resource helper's texts.
                case LicenseCheckCodes.WRONG_LICENSE_MODE_USED:
                    m_refServicesLocator.Resolve<IDialogService>().ShowMessageBox
                        (
                            licenseKeyGetResult.ErrorTitle,
                            licenseKeyGetResult.ErrorMessage,
                            "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                            null,
                            MessageBoxAction.Cancel, refActionClose
                        );
                    break;
            }
        }

        /// <summary>
        /// Executes the ExitPlayer command.
        /// </summary>
        /// <param name="objArguments">The parameters of the ExitPlayer command.</param>
        protected void ExecuteExitPlayerCommand(object objArguments)
        {
            // IsClosable decides whether exiting only raises the submit event or shuts down the
            // whole application.
            if (IsClosable)
            {
                RaiseSubmitEvent(null);
            }
            else
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Delegate for the Retry button: it runs the submission again synchronously and then
        /// returns true.
        /// </summary>
        private bool RetryGetLicenseAction()
        {
            ExecuteSubmitInfosCommand(null);
            return true;
        }

        /// <summary>
        /// Determines whether the SubmitInfos command is executable.
        /// </summary>
        /// <param name="objArguments">The parameters of the SubmitInfos command.</param>
        /// <returns>True if the command is executable, false otherwise.</returns>
        protected virtual bool CanExecuteSubmitInfosCommand(object objArguments)
        {
            // Example: after the indexer has seen the key "abc", errors holds "LicenseKey", so
            // this returns false. A whitespace-only key also returns false even when errors is
            // empty.
            return errors.Count == 0 && !string.IsNullOrWhiteSpace(LicenseKey);
        }

        /// <summary>
        /// Determines whether the ExitPlayer command is executable.
        /// </summary>
        /// <param name="objArguments">The parameters of the ExitPlayer command.</param>
        /// <returns>True if the command is executable, false otherwise.</returns>
        protected virtual bool CanExecuteExitPlayerCommand(object objArguments)
        {
            return true;
        }

        #endregion
        #region Debug support

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        public string Error
        {
            // No object-level error is reported; all validation happens per property in the
            // indexer.
            get { return null; }
        }

        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>
        /// <param name="columnName">The name of the property whose error message to get.</param>
        public string this[string columnName]
        {
            get
            {
                // Only LicenseKey is validated. Null or empty text gives "Please enter a license
                // key." and text that Guid.TryParse rejects, such as "abc", gives "Please enter a
                // valid license key."; either way the name is added to errors once. A parseable
                // key falls through to the removal below.
                if (columnName == "LicenseKey")
                {
                    if (String.IsNullOrEmpty(LicenseKey))
                    {
                        if (!errors.Contains(columnName))
                        {
                            errors.Add(columnName);
                        }
                        return "Please enter a license key.";
                    }

                    Guid result;
                    if (!Guid.TryParse(LicenseKey, out result))
                    {
                        if (!errors.Contains(columnName))
                        {
                            errors.Add(columnName);
                        }
                        return "Please enter a valid license key.";
                    }
                }

                // Reached for a valid key or for any other property name; removing a name that is
                // absent leaves the list unchanged.
                errors.Remove(columnName);
                return null;
            }
        }

        #endregion
    }
}
