/*
 * Backs a license management dialog that shows the current license's id, customer email and
 * edition from the IFWLicenseService singleton. It lets the user choose between retain mode
 * (status 0) and floating mode (status 1). The constructor reads the floating status once,
 * preselects the matching option and subscribes to three license-change events; Dispose removes
 * those handlers, so each instance should be disposed. On submit, ChangeLicenseStatus is called
 * only when the chosen status differs from the one read at construction, a retry is offered for
 * some failures, and the submit event is raised at the end. The license-key command runs a
 * delegate supplied by the caller.
 */
namespace SellaNex.Presentation.Common.Services.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using SellaNex.Licensing;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Common.Helpers;
    using SellaNex.Presentation.Common.Interfaces.Dialogs;
    using SellaNex.ServicesLocator.Interfaces;

    /// <summary>
    /// View model of a <see cref="ManageLicenseDialogVM"/>.
    /// </summary>
    public class ManageLicenseDialogVM : WindowContent, IDataErrorInfo
    {
        List<string> errors = new List<string>();

        /// <summary>
        /// Floating status as read in the constructor, -1 until then. Submit compares the user's
        /// choice against this value to decide whether to call the service.
        /// </summary>
        private short m_refInitialFloatingStatus = -1;

        public bool IsClosable = true;

        private IIFWServicesLocator m_refServicesLocator;

        #region Private/Protected attributes
      
        /// <summary>
        /// Stocks the current selected retaining mode state.
        /// </summary>
        protected bool m_refIsRetainModeSelected;

        /// <summary>
        /// Stocks the current selected floating mode state.
        /// </summary>
        protected bool m_refIsFloatingModeSelected;

        /// <summary>
        /// The EnterLicenseKey command.
        /// </summary>
        protected IFWDelegateCommand m_cmdEnterLicenseKeyCommand = null;

        #endregion
        #region Public properties

        public override string Title
        {
            get { return "Manage license"; }
        }

        /// <summary>
        /// Gets the license identifier string.
        /// </summary>
        public string LicenseId
        {
            // The license getters fall back to a placeholder or empty text when the service
            // instance is null; OnLicenseInfosChanged notifies all of them again.
            get { return IFWLicenseService.Instance != null ? IFWLicenseService.Instance.GetDisplayableLicenseId() : "<Unknown>"; }
        }

        public string CustomerEmail
        {
            get { return IFWLicenseService.Instance != null ? IFWLicenseService.Instance.CustomerEmail : string.Empty; }
        }

        public string EditionLevel
        {
            get { return IFWLicenseService.Instance != null ? LicenseEditionLevel.GetLicenseEditionFormatted(IFWLicenseService.Instance.EditionLevel) : string.Empty; }
        }

        /// <summary>
        /// True only when a service instance exists and it reports that the license status can be
        /// managed.
        /// </summary>
        public bool CanManageLicenseMode
        {
            get { return IFWLicenseService.Instance != null && IFWLicenseService.Instance.CanManageLicenseStatus(); }
        }

        /// <summary>
        /// Gets or sets the selected retaining mode state.
        /// </summary>
        public bool IsRetainModeSelected
        {
            get { return m_refIsRetainModeSelected; }
            set
            {
                this.m_refIsRetainModeSelected = value;
                this.NotifyPropertyChanged("IsRetainModeSelected");
            }
        }

        /// <summary>
        /// Gets or sets the selected floating mode state.
        /// </summary>
        public bool IsFloatingModeSelected
        {
            get { return m_refIsFloatingModeSelected; }
            set
            {
                this.m_refIsFloatingModeSelected = value;
                this.NotifyPropertyChanged("IsFloatingModeSelected");
            }
        }

        /// <summary>
        /// Gets the EnterLicenseKey command.
        /// </summary>
        public virtual IFWDelegateCommand EnterLicenseKeyCommand
        {
            get { return this.m_cmdEnterLicenseKeyCommand; }
        }

        #endregion

        #region Ctor

        public ManageLicenseDialogVM(IIFWServicesLocator refServicesLocator, Action<object> executeEnterLicenseKeyCommand)
        {
            this.m_refServicesLocator = refServicesLocator;

            // Unlike the getters, the constructor needs IFWLicenseService.Instance to be non-null.
            this.m_refInitialFloatingStatus = IFWLicenseService.Instance.GetLicenseFloatingStatus();
            
            // Status 0 selects retain mode and 1 selects floating mode. Any other value leaves
            // both options unselected, which Submit then reads as -1.
            if (m_refInitialFloatingStatus == 0)
            {
                IsRetainModeSelected = true;
            }
            if (m_refInitialFloatingStatus == 1)
            {
                IsFloatingModeSelected = true;
            }

            // The command only wraps the caller's delegate; no predicate is passed.
            this.m_cmdEnterLicenseKeyCommand = new IFWDelegateCommand(executeEnterLicenseKeyCommand);

            // The singleton keeps references to these handlers until Dispose removes them, which
            // also keeps this view model reachable until then.
            IFWLicenseService.Instance.LicenseIdChanged += OnLicenseInfosChanged;
            IFWLicenseService.Instance.EditionLevelChanged += OnLicenseInfosChanged;
            IFWLicenseService.Instance.CustomerEmailChanged += OnLicenseInfosChanged;
        }
        

        #endregion

        #region Methods
        #region Overrided methods

        /// <summary>
        /// Executes the Submit command.
        /// </summary>
        /// <param name="objArguments">The parameters of the Submit command.</param>
        protected override void ExecuteSubmitCommand(object objArguments)
        {
            // Maps the options back to a status: retain gives 0, floating gives 1, and neither
            // gives -1. If both are true, floating wins because it is checked second. Example:
            // with 0 read at construction and floating selected, 1 differs from 0, so the service
            // is asked to change mode.
            short refNewLicenseFloatingStatus = -1;

            if (IsRetainModeSelected)
                refNewLicenseFloatingStatus = (short)0;

            if (IsFloatingModeSelected)
                refNewLicenseFloatingStatus = (short)1;

            // When the choice matches the initial status, no service call is made and the method
            // goes straight to the submit event.
            if (m_refInitialFloatingStatus != refNewLicenseFloatingStatus)
            {
                IWaitingDialogService refWaitingDialogService = null;
                if (m_refServicesLocator.HasService<IWaitingDialogService>())
                {
                    refWaitingDialogService = m_refServicesLocator.Resolve<IWaitingDialogService>();
                    refWaitingDialogService.Show();
                    refWaitingDialogService.SetState("Changing license mode");
                }

                IFWLicenseCheckResult licenseRefreshResult = IFWLicenseService.Instance.ChangeLicenseStatus(refNewLicenseFloatingStatus);

                if (refWaitingDialogService != null)
                    refWaitingDialogService.Close();

                // The Retry button's own delegate only returns true; the retry itself happens
                // below, when ShowMessageBox returns this button's name.
                MessageBoxAction refRetryAction = new MessageBoxAction()
                {
                    Name = "Retry",
                    DisplayName = "Retry",
                    IsDefaultAction = true,
                    Action = () =>
                    {
                        return true;
                    }
                };

                if (licenseRefreshResult.ReturnCode != LicenseCheckCodes.OK)
                {
                    string result = null;

                    // Only two failure groups show a message. Availability and activation limits
                    // use the Composer texts from ErrorRessourcesHelper, and a wrong license mode
                    // uses the result's own title and message. Other failing codes leave result
                    // null and fall through to the submit event.
                    switch (licenseRefreshResult.ReturnCode)
                    {
                        case LicenseCheckCodes.LICENSE_NOT_ENOUGH_AVAILABLE:
                        case LicenseCheckCodes.MACHINE_HAS_EXCEEDED_ACTIVATION_LIMIT:
                            result = m_refServicesLocator.Resolve<IDialogService>().ShowMessageBox
                               (
                                   ErrorRessourcesHelper.GetTitle(licenseRefreshResult.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                   ErrorRessourcesHelper.GetMessage(licenseRefreshResult.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                   "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                   new MessageBoxDetails()
                                   {
                                       ErrorCode = licenseRefreshResult.ReturnCode.ToString(),
                                       Exception = licenseRefreshResult.ErrorException
                                   },
                                   MessageBoxAction.Cancel, refRetryAction
                               );
                            
                            break;

                        case LicenseCheckCodes.WRONG_LICENSE_MODE_USED:
                            result = m_refServicesLocator.Resolve<IDialogService>().ShowMessageBox
                            (
                                licenseRefreshResult.ErrorTitle, 
                                licenseRefreshResult.ErrorMessage, 
                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                new MessageBoxDetails()
                                {
                                    ErrorCode = licenseRefreshResult.ReturnCode.ToString(),
                                    Exception = licenseRefreshResult.ErrorException
                                },
                                MessageBoxAction.Cancel, refRetryAction
                            );
                            break;
                    }

                    // Choosing Retry runs this whole method again, which reads the options afresh
                    // and may show the message again. After that nested call returns, execution
                    // still continues to the submit event below.
                    if (result == refRetryAction.Name)
                        ExecuteSubmitCommand(null);
                }
            }

            // Raised on every path: when the mode changed, when the change failed, and when no
            // change was needed.
            RaiseSubmitEvent(null);
        }
        #endregion
        #endregion
        #region Debug support

        #region IDataErrorInfo Members

        private void OnLicenseInfosChanged(object sender, EventArgs eventArgs)
        {
            // Posts the refresh to the WPF dispatcher with BeginInvoke, so property-changed events
            // are raised later on the UI thread; with no application or dispatcher, the change is
            // not passed on. All four dependent properties are refreshed whichever event fired.
            if (Application.Current != null && Application.Current.Dispatcher != null)
                Application.Current.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        this.NotifyPropertyChanged("LicenseId");
                        this.NotifyPropertyChanged("EditionLevel");
                        this.NotifyPropertyChanged("CustomerEmail");
                        this.NotifyPropertyChanged("CanManageLicenseMode");
                    })
                );
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        public string Error
        {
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
                // No property is validated; bindings always see no error.
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Detaches the three handlers from the long-lived license service before the base
        /// disposal, so later license changes stop reaching this instance.
        /// </summary>
        public override void Dispose()
        {
            IFWLicenseService.Instance.LicenseIdChanged -= OnLicenseInfosChanged;
            IFWLicenseService.Instance.EditionLevelChanged -= OnLicenseInfosChanged;
            IFWLicenseService.Instance.CustomerEmailChanged -= OnLicenseInfosChanged;

            base.Dispose();
        }
        #endregion
    }

}
