using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CyleRex;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network;
using SellaNex.Network.Services;
using SellaNex.Presentation.View.AutoUpdate;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// Auto update window view model
    /// </summary>
    public class AutoUpdateWindowVM : IFWViewModel
    {
        #region Private fields

        /// <summary>
        /// Services locator
        /// </summary>
        private IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// Auto update service
        /// </summary>
        private IIFWAutoUpdateService m_refAutoUpdateService;

        /// <summary>
        /// Downloader service
        /// </summary>
        private IIFWDownloaderService m_refDownloaderService;

        /// <summary>
        /// Timer
        /// </summary>
        private DispatcherTimer m_refInstallTimer;

        /// <summary>
        /// The visibility of the update window
        /// </summary>
        private Visibility m_refWindowVisibility;

        /// <summary>
        /// Timeout in case the user has not answer the notification
        /// </summary>
        private int m_refTimeoutInstall;

        /// <summary>
        /// Status of the autoupdate engine
        /// </summary>
        private IFWAutoUpdateStatus m_refStatus;

        /// <summary>
        /// Net update list
        /// </summary>
        private ObservableCollection<NetUpdateVM> m_refNetUpdates = new ObservableCollection<NetUpdateVM>();

        /// <summary>
        /// The update to apply
        /// </summary>
        private NetUpdateApplication m_refSelectedUpdate;

        /// <summary>
        /// Title of the NetUpdate Window
        /// </summary>
        private string m_refTitle = "Update notification";

        /// <summary>
        /// True if the MSU started has expired
        /// </summary>
        private bool m_bHasMSUExpired = false;

        /// <summary>
        /// True if a valid version has been found, but has not been downloaded of installed yet
        /// </summary>
        private bool m_bForceUpgrade;

        /// <summary>
        /// Remind me later text
        /// </summary>
        private string m_strRemindMeLaterText = "REMIND ME LATER";

        /// <summary>
        /// Number of days remaining befor expiration date of the MSU
        /// </summary>
        private int m_nNbDaysRemaining;

        /// <summary>
        /// Can or cannot skip upgrade
        /// </summary>
        private bool m_bIsSkipUpgradeAllowed = true;

        /// <summary>
        /// True if the notification window has to display a count
        /// </summary>
        private bool m_refUseTimeout;

        /// <summary>
        /// Label of the "Install" button
        /// </summary>
        private string m_refButtonLabel;

        /// <summary>
        /// Label in the Description section
        /// </summary>
        private string m_refDescriptionLabel;

        /// <summary>
        /// Remaining time before automatic new version install
        /// </summary>
        private double m_refRemainingSeconds;

        /// <summary>
        /// Pourcentage of progress
        /// </summary>
        private int m_refProgressPercentage;

        /// <summary>
        /// True if the user has ignored the updates
        /// </summary>
        protected bool m_refClosedByUser;

        private ICommand m_refCancelCommand;

        private ICommand m_refInstallUpdateCommand;

        private ICommand m_refLaterCommand;

        private ICommand m_refClosePanelCommand;

        private ICommand m_refRefuseUnauthorizedUpdatesCommand;

        private ICommand m_refVersionHistoryDetailsCommand;

        private ICommand m_refMailToSupportCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of AutoUpdateWindowVM class
        /// </summary>
        /// <param name="servicesLocator">Services locator</param>
        public AutoUpdateWindowVM(IIFWServicesLocator servicesLocator)
        {
            this.m_refServicesLocator = servicesLocator;

            // The downloader service is optional; without it no progress is reported and
            // ProgressPercentage stays at zero.
            if (servicesLocator.HasService<IIFWDownloaderService>())
            {
                this.m_refDownloaderService = servicesLocator.Resolve<IIFWDownloaderService>();
                this.m_refDownloaderService.DownloadProgress += new EventHandler<IFWDownloadProgressChangedEventArgs>(OnDownloadProgress);
            }

            // The auto update service is resolved unconditionally; the rest of the class relies on
            // it being present until Dispose sets it to null.
            this.m_refAutoUpdateService = servicesLocator.Resolve<IIFWAutoUpdateService>();

            // Initialize commands
            this.m_refVersionHistoryDetailsCommand = new IFWDelegateCommand(this.VersionHistoryDetails, this.CanVersionHistoryDetails);
            this.m_refMailToSupportCommand = new IFWDelegateCommand(this.MailToSupport, this.CanMailToSupport);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the current version of the client
        /// </summary>
        public string CurrentVersion
        {
            get { return IFWApplicationDetails.ProductVersion; }
        }

        /// <summary>
        /// Gets or sets the selected update to apply
        /// </summary>
        public NetUpdateApplication SelectedUpdate 
        {
            get
            {
                return this.m_refSelectedUpdate;
            }

            set
            {
                this.m_refSelectedUpdate = value;
                base.NotifyPropertyChanged("SelectedUpdate");
            }
        }

        /// <summary>
        /// Gets the list of NetUpdate to apply
        /// </summary>
        public ObservableCollection<NetUpdateVM> NetUpdates
        {
            get
            {
                return this.m_refNetUpdates;
            }

            set
            {
                // Notification fires only when the reference changes; items added to or removed
                // from the same collection are reported by the collection itself.
                if (value != this.m_refNetUpdates)
                {
                    this.m_refNetUpdates = value;
                    base.NotifyPropertyChanged("NetUpdates");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Beta opt out checkbox is visible
        /// </summary>
        public Visibility BetaOptOutVisibility 
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Engineering Fix opt out checkbox is visible
        /// </summary>
        public Visibility EngineeringFixOptOutVisibility 
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// Gets or sets the visiblity of the Update Window
        /// </summary>
        public Visibility WindowVisibility
        {
            get
            {
                return this.m_refWindowVisibility;
            }

            set
            {
                this.m_refWindowVisibility = value;
                base.NotifyPropertyChanged("WindowVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the title of the autoupdate window
        /// </summary>
        public string Title
        {
            get
            {
                return this.m_refTitle;
            }

            set
            {
                this.m_refTitle = value;
                base.NotifyPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Gets or sets the timeout before install
        /// </summary>
        public int TimeoutInstall
        {
            get
            {
                return this.m_refTimeoutInstall;
            }

            set
            {
                this.m_refTimeoutInstall = value;
                base.NotifyPropertyChanged("TimeoutInstall");
            }
        }

        /// <summary>
        /// Gets or sets the status of the autoupdate engine
        /// </summary>
        public IFWAutoUpdateStatus Status
        {
            get
            {
                return this.m_refStatus;
            }

            set
            {
                this.m_refStatus = value;
                // OnStatusChanged runs before the Status notification, so titles, labels and the
                // timer are already updated when bindings react to the new status.
                this.OnStatusChanged(this.m_refStatus);
                base.NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Indicate wether the MSU start date has expired.
        /// It also means that the user will not be able to skip this upgrade.
        /// </summary>
        public bool HasMSUExpired
        {
            get
            {
                return m_bHasMSUExpired;
            }
            protected set
            {
                m_bHasMSUExpired = value;
                base.NotifyPropertyChanged("HasMSUExpired");
            }
        }

        /// <summary>
        /// Indicate wether the notification window appear without cancel and later button, forcing the upgrade
        /// </summary>
        public bool ForceUpgrade
        {
            get
            {
                return m_bForceUpgrade;
            }
            protected set
            {
                m_bForceUpgrade = value;
                base.NotifyPropertyChanged("ForceUpgrade");
            }
        }

        /// <summary>
        /// Number of days remaining before upgrade become mandatory
        /// </summary>
        public int NbDaysRemaining
        {
            get
            {
                return m_nNbDaysRemaining;
            }
            protected set
            {
                m_nNbDaysRemaining = value;
                base.NotifyPropertyChanged("NbDaysRemaining");
            }
        }

        /// <summary>
        /// Gets or sets the text
        /// </summary>
        public string RemindMeLaterText
        {
            get
            {
                return m_strRemindMeLaterText;
            }
            protected set
            {
                m_strRemindMeLaterText = value;
                base.NotifyPropertyChanged("RemindMeLaterText");
            }
        }

        /// <summary>
        /// Gets or sets True if the user can skip updates
        /// </summary>
        public bool IsSkipUpgradeAllowed
        { 
            get
            {
                return m_bIsSkipUpgradeAllowed;
            }
            protected set
            {
                m_bIsSkipUpgradeAllowed = value;
                base.NotifyPropertyChanged("IsSkipUpgradeAllowed");
            }
        }
        
        #endregion

        #region Properties
        
        /// <summary>
        /// Gets or sets True if the notification window has to display a count
        /// </summary>
        public bool UseTimeout
        {
            get
            {
                return this.m_refUseTimeout;
            }

            set
            {
                this.m_refUseTimeout = value;
                base.NotifyPropertyChanged("UseTimeout");
            }
        }

        /// <summary>
        /// Gets or sets the label of the "Install" button
        /// </summary>
        public string ButtonLabel
        {
            get
            {
                return this.m_refButtonLabel;
            }

            set
            {
                this.m_refButtonLabel = value;
                base.NotifyPropertyChanged("ButtonLabel");
            }
        }

        /// <summary>
        /// Gets or sets the label in the Description section
        /// </summary>
        public string DescriptionLabel
        {
            get
            {
                return this.m_refDescriptionLabel;
            }

            set
            {
                this.m_refDescriptionLabel = value;
                base.NotifyPropertyChanged("DescriptionLabel");
            }
        }

        /// <summary>
        /// Gets or sets the remaining time before automatic new version install
        /// </summary>
        public double RemainingSeconds
        {
            get
            {
                return this.m_refRemainingSeconds;
            }

            set
            {
                this.m_refRemainingSeconds = value;
                base.NotifyPropertyChanged("RemainingSeconds");
            }
        }

        /// <summary>
        /// Gets or sets the pourcentage of progress
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                return this.m_refProgressPercentage;
            }

            set
            {
                this.m_refProgressPercentage = value;
                base.NotifyPropertyChanged("ProgressPercentage");
            }
        }

        /// <summary>
        /// Gets or sets a value indicatif the user has ignored the updaates
        /// </summary>
        public bool ClosedByUser
        {
            get
            {
                return this.m_refClosedByUser;
            }
            set
            {
                // Notifies only on a real change, so setting the same value again raises no event.
                if (this.m_refClosedByUser != value)
                {
                    this.m_refClosedByUser = value;
                    base.NotifyPropertyChanged("ClosedByUser");
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the LaterCommand
        /// </summary>
        public ICommand LaterCommand
        {
            get
            {
                if (m_refLaterCommand == null)
                {
                    m_refLaterCommand = new IFWDelegateCommand(this.Later);
                }
                return m_refLaterCommand;
            }
        }

        /// <summary>
        /// Action to do when the button "Remind me later" is clicked
        /// </summary>
        /// <param name="o">not used</param>
        private void Later(object o)
        {
            // When skipping is not allowed, "later" is not an option and the whole application
            // shuts down instead of hiding the window.
            if (!IsSkipUpgradeAllowed)
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Shutdown();
                }
            }
            else
            {
                // Hiding the window triggers its IsVisibleChanged handler, which closes it.
                WindowVisibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Gets the CancelCommand
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (m_refCancelCommand == null)
                {
                    m_refCancelCommand = new IFWDelegateCommand(this.Cancel, this.CanCancel);
                }

                return m_refCancelCommand;
            }
        }

        /// <summary>
        /// Execute the CancelCommand
        /// </summary>
        /// <param name="o">parameter</param>
        private void Cancel(object o)
        {
            // The automatic-install countdown is stopped first so it cannot install after the user
            // cancelled.
            if (this.m_refInstallTimer != null)
            {
                this.m_refInstallTimer.Stop();
                this.m_refInstallTimer = null;
            }

            this.m_refAutoUpdateService.CancelUpdate();
        }

        /// <summary>
        /// Determines whether the CancelCommand command can be executed
        /// </summary>
        /// <param name="o">parameter</param>
        /// <returns>true if the CancelCommand command can be executed</returns>
        private bool CanCancel(object o)
        {
            return true;
        }

        /// <summary>
        /// Gets the RefuseUnauthorizedUpdatesCommand
        /// </summary>
        public ICommand RefuseUnauthorizedUpdatesCommand
        {
            get
            {
                if (m_refRefuseUnauthorizedUpdatesCommand == null)
                {
                    m_refRefuseUnauthorizedUpdatesCommand = new IFWDelegateCommand(this.RefuseUnauthorizedUpdates, this.CanRefuseUnauthorizedUpdatesCommand);
                }

                return m_refRefuseUnauthorizedUpdatesCommand;
            }
        }

        /// <summary>
        /// Execute the RefuseUnauthorizedUpdatesCommand
        /// </summary>
        /// <param name="o">parameter</param>
        private void RefuseUnauthorizedUpdates(object o)
        {
            this.m_refAutoUpdateService.RefuseAllNewerUpdates();

            this.Later(null);
        }

        /// <summary>
        /// Determines whether the RefuseUnauthorizedUpdatesCommand command can execute.
        /// </summary>
        /// <param name="o">Command parameter</param>
        /// <returns>True if the RefuseUnauthorizedUpdatesCommand command can execute</returns>
        private bool CanRefuseUnauthorizedUpdatesCommand(object o)
        {
            return true;
        }

        /// <summary>
        /// Gets the ClosePanelCommand
        /// </summary>
        public ICommand ClosePanelCommand
        {
            get
            {
                if (m_refClosePanelCommand == null)
                {
                    m_refClosePanelCommand = new IFWDelegateCommand(this.ClosePanel, this.CanClosePanel);
                }
                return m_refClosePanelCommand;
            }
        }

        /// <summary>
        /// Execute the ClosePanelCommand
        /// </summary>
        /// <param name="o">parameter</param>
        private void ClosePanel(object o)
        {
            // Closing the panel behaves differently per status; any status not listed here, such
            // as InstallationStarted, makes the close button do nothing.
            if (this.Status == IFWAutoUpdateStatus.NewVersion)// Case when click on "remind me later"
            {
                this.Later(null);
            }
            else if ( this.Status == IFWAutoUpdateStatus.UpToDate)    // Case when the update window is still closed, but user click on "skip upgrade" button
            {
                this.Later(null);
            }
            //when downloading or downloadcompleted : cancel.
            else if (this.Status == IFWAutoUpdateStatus.Downloading || this.Status == IFWAutoUpdateStatus.Downloaded)
            {
                // A download in progress or finished is cancelled before hiding, and ClosedByUser
                // records that the user dismissed it.
                this.Cancel(null);

                this.ClosedByUser = true;
                this.Later(null);
            }
            // On error
            else if (this.Status == IFWAutoUpdateStatus.Error)
            {
                this.Later(null);
            }
        }

        /// <summary>
        /// Determines whether the ClosePanelCommand command can execute.
        /// </summary>
        /// <param name="o">Command parameter</param>
        /// <returns>True if the ClosePanelCommand command can execute</returns>
        private bool CanClosePanel(object o)
        {
            return true;
        }

        /// <summary>
        /// Gets the InstallUpdateCommand
        /// </summary>
        public ICommand InstallUpdateCommand
        {
            get
            {
                if (m_refInstallUpdateCommand == null)
                {
                    m_refInstallUpdateCommand = new IFWDelegateCommand(this.InstallUpdate, this.CanInstallUpdate);
                }

                return m_refInstallUpdateCommand;
            }
        }

        /// <summary>
        /// Execute the InstallUpdateCommand
        /// </summary>
        /// <param name="o">parameter</param>
        private void InstallUpdate(object o)
        {
            // The countdown is stopped before installing so a tick cannot call InstallUpdate a
            // second time.
            if (this.m_refInstallTimer != null)
            {
                this.m_refInstallTimer.Stop();
                this.m_refInstallTimer = null;
            }

            if (this.m_refAutoUpdateService != null)
            {
                // The application shuts down only when the service reports the install was
                // launched; on false the window stays open.
                if (this.m_refAutoUpdateService.InstallUpdate())
                {
                    System.Windows.Application.Current.Shutdown();
                }
            }
        }
        
        /// <summary>
        /// Determines whether the InstallUpdateCommand command can execute.
        /// </summary>
        /// <param name="o">Command parameter</param>
        /// <returns>True if the InstallUpdateCommand command can execute</returns>
        private bool CanInstallUpdate(object o)
        {
            return true;
        }

        /// <summary>
        /// Gets the VersionHistoryDetailsCommand
        /// </summary>
        public ICommand VersionHistoryDetailsCommand
        {
            get
            {
                return this.m_refVersionHistoryDetailsCommand;
            }
        }

        /// <summary>
        /// Execute the VersionHistoryDetailsCommand
        /// </summary>
        /// <param name="o">parameter</param>
        private void VersionHistoryDetails(object o)
        {
            try
            {
                // The command parameter is started as a process, so a URL opens in the default
                // browser; a null parameter throws here and is only logged.
                System.Diagnostics.Process.Start(o.ToString());
            }
            catch (Exception e)
            {
                if (this.m_refServicesLocator != null)
                {
                    IFWLoggerHelper.WriteErrorEntry(this.m_refServicesLocator, e.Message, IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Determines whether the VersionHistoryDetailsCommand command can execute.
        /// </summary>
        /// <param name="o">Command parameter</param>
        /// <returns>True if the VersionHistoryDetailsCommand command can execute</returns>
        private bool CanVersionHistoryDetails(object o)
        {
            return true;
        }

        /// <summary>
        /// Gets the MailToSupportCommand
        /// </summary>
        public ICommand MailToSupportCommand
        {
            get
            {
                return this.m_refMailToSupportCommand;
            }
        }

        /// <summary>
        /// Execute the MailToCommand
        /// </summary>
        /// <param name="o">parameter</param>
        private void MailToSupport(object o)
        {
            try
            {
                // Prefixing "mailto:" makes the shell open the default mail client addressed to
                // the parameter; failures are logged, not shown.
                System.Diagnostics.Process.Start("mailto:" + o);
            }
            catch (Exception e)
            {
                if (this.m_refServicesLocator != null)
                {
                    IFWLoggerHelper.WriteErrorEntry(this.m_refServicesLocator, e.Message, IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Determines whether the MailToCommand command can execute.
        /// </summary>
        /// <param name="o">Command parameter</param>
        /// <returns>True if the MailToCommand command can execute</returns>
        private bool CanMailToSupport(object o)
        {
            return true;
        }

        #endregion


        /// <summary>
        /// Prepare wiew model informations
        /// </summary>
        public void Initiliaze()
        {
            // The list is filled before subscribing, and the Status setter runs OnStatusChanged,
            // which may fill the list a second time for CheckStartedWithUpdate.
            this.InitializeNetUpdatesList();
            if (this.m_refAutoUpdateService != null)
            {
                this.Status = this.m_refAutoUpdateService.Status;
                this.m_refAutoUpdateService.StatusChanged += new IFWPropertyChangedEventHandler<IFWAutoUpdateStatus>(this.OnAutoUpdateService_StatusChanged);
            }
        }

       

        /// <summary>
        /// Occurs when a progress is notifed
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event handler argument</param>
        private void OnDownloadProgress(object sender, IFWDownloadProgressChangedEventArgs e)
        {
            // The percentage is taken from the downloader event as is, with no clamping.
            this.ProgressPercentage = e.ProgressPercentage;
        }

        #region Events

        /// <summary>
        /// Occurs when the status of the service change
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="args">Event arguments</param>
        protected void OnAutoUpdateService_StatusChanged(object sender, IFWPropertyChangedEventArgs<IFWAutoUpdateStatus> args)
        {
            this.Status = this.m_refAutoUpdateService.Status;
        }

        /// <summary>
        /// Occurs when the status has changed
        /// </summary>
        /// <param name="status">The new status</param>
        protected void OnStatusChanged(IFWAutoUpdateStatus status)
        {
            switch (status)
            {
                case IFWAutoUpdateStatus.UpToDate:
                    this.Title = "Checking for update...";
                    break;

                case IFWAutoUpdateStatus.NewVersion:
                    this.Title = "A new version is available";
                    this.InitializeNetUpdatesList();
                    break;

                case IFWAutoUpdateStatus.Downloading:
                    this.Title = "Downloading new version...";
                    if (this.m_refAutoUpdateService != null)
                    {
                        this.SelectedUpdate = this.m_refAutoUpdateService.NetUpdate;
                    }

                    break;

                case IFWAutoUpdateStatus.Downloaded:
                    this.Title = "New version downloaded";
                    if (this.m_refAutoUpdateService != null)
                    {
                        this.SelectedUpdate = this.m_refAutoUpdateService.NetUpdate;

                        // Auto-install with a countdown needs a non-zero display duration;
                        // "00:00:00" or AutoInstall off leaves the user to install by hand.
                        if (this.m_refAutoUpdateService.Configuration != null && (this.m_refAutoUpdateService.Configuration.AutoInstall && this.m_refAutoUpdateService.Configuration.NotificationWindowDisplayDuration != "00:00:00"))
                        {
                            TimeSpan refTime;

                            // A duration such as "00:00:30" gives a 30 second countdown; a value
                            // that does not parse installs straight away without a countdown.
                            if (TimeSpan.TryParse(this.m_refAutoUpdateService.Configuration.NotificationWindowDisplayDuration, out refTime))
                            {
                                this.RemainingSeconds = refTime.TotalSeconds;
                                this.ButtonLabel = this.m_refAutoUpdateService.Configuration.NotificationWindowButtonLabel;
                                this.DescriptionLabel = this.m_refAutoUpdateService.Configuration.NotificationWindowLabel;
                                this.Title = this.m_refAutoUpdateService.Configuration.NotificationWindowTitle;
                                this.UseTimeout = true;

                                this.m_refInstallTimer = new DispatcherTimer();
                                // One tick per second, each removing one second from
                                // RemainingSeconds.
                                this.m_refInstallTimer.Interval = new TimeSpan(0, 0, 1);
                                this.m_refInstallTimer.Tick += new EventHandler(this.OnInstallTimer_Tick);
                                this.m_refInstallTimer.Start();
                            }
                            else
                            {
                                this.InstallUpdate(null);
                            }
                        }
                    }

                    break;
                case IFWAutoUpdateStatus.Installing:
                    this.Title = "Installing new version...";
                    break;
                case IFWAutoUpdateStatus.Error:
                    this.Title = "Check for updates";
                    break;
            }

            // These are read after every status change, whatever the status; this line throws if
            // the service was already cleared by Dispose.
            this.HasMSUExpired = this.m_refAutoUpdateService.HasMSUExpired;
            this.ForceUpgrade = this.m_refAutoUpdateService.ForceUpgrade;
            this.NbDaysRemaining = this.m_refAutoUpdateService.NbDaysRemaining;

            if (this.ForceUpgrade)
            {
                // E.g. 3 days gives "REMIND ME LATER (3 DAYS REMAINING)", 1 gives "(1 DAY
                // REMAINING)", 0 or less gives "(NO DAY REMAINING)".
                this.RemindMeLaterText = "REMIND ME LATER (" + (this.NbDaysRemaining > 0 ? this.NbDaysRemaining.ToString() : "NO") + " DAY" + (this.NbDaysRemaining <= 1 ? "" : "S") + " REMAINING)";

                // The demo MSU has expired => user is not allowed to skip upgrade
                if (this.NbDaysRemaining <= 0)
                {
                    // Once set to false it is never set back to true in this class, so the window
                    // keeps forcing the upgrade for its whole lifetime.
                    this.IsSkipUpgradeAllowed = false;
                }
            }
        }

        /// <summary>
        /// Occurs on timer tick
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void OnInstallTimer_Tick(object sender, EventArgs e)
        {
            // Counts down by one per tick; InstallUpdate is called once the value reaches zero or
            // goes below.
            this.RemainingSeconds--;
            if (this.RemainingSeconds <= 0)
            {
                if (this.m_refInstallTimer == null)
                {
                    this.m_refInstallTimer.Stop();
                    this.m_refInstallTimer = null;
                }

                this.InstallUpdate(null);
            }
        }

        /// <summary>
        /// Occurs when a NetUpdateApplication has refused
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">Event arguments</param>
        private void OnUpdateRefused_NetUpdateVM(object sender, EventArgs e)
        {
            // Stops the countdown so a refused update is not installed automatically afterwards.
            if (this.m_refInstallTimer != null)
            {
                this.m_refInstallTimer.Stop();
                this.m_refInstallTimer = null;
            }
            
            //check if autoUpdateSercive has correctly been set
            if (this.m_refAutoUpdateService.NetUpdates != null)
            {           
                if (this.m_refAutoUpdateService.NetUpdates.Updates != null && this.m_refAutoUpdateService.NetUpdates.Updates.Count > 0)
                {
                    // Refuse every available NetUpdateApplication
                    List<NetUpdateApplication> updates = this.m_refAutoUpdateService.NetUpdates.Updates.ToList<NetUpdateApplication>();

                    foreach (NetUpdateApplication refuse in updates)
                    {
                        // RefuseUpdate acts on the service's current NetUpdate, so each update is
                        // set as current before it is refused.
                        this.m_refAutoUpdateService.NetUpdate = refuse;
                        this.m_refAutoUpdateService.RefuseUpdate();
                    }
                }

                this.Later(null);
            }
        }


        /// <summary>
        /// Fills the list of net updates from the auto update service
        /// </summary>
        private void InitializeNetUpdatesList()
        {
            if (this.m_refAutoUpdateService != null && this.m_refAutoUpdateService.NetUpdates != null && System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                // The collection is bound to the view, so it is rebuilt on the UI thread; Invoke
                // blocks the caller until the rebuild is done.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (this.NetUpdates != null && this.m_refAutoUpdateService != null && this.m_refAutoUpdateService.NetUpdates != null)
                    {
                        foreach (NetUpdateVM updateVM in this.NetUpdates)
                        {
                            // Handlers are removed from the old items before clearing, so
                            // discarded view models no longer call back into this one.
                            updateVM.UpdateRefused -= OnUpdateRefused_NetUpdateVM;
                        }

                        this.NetUpdates.Clear();

                        NetUpdateVM updateVMTemp;
                        foreach (NetUpdateApplication update in this.m_refAutoUpdateService.NetUpdates.Updates)
                        {
                            updateVMTemp = new NetUpdateVM(this.m_refServicesLocator, update);
                            updateVMTemp.UpdateRefused += OnUpdateRefused_NetUpdateVM;
                            this.NetUpdates.Add(updateVMTemp);
                        }

                        if (this.NetUpdates.Count > 0)
                        {
                            // The first item is marked as the latest update, which assumes the
                            // service lists updates newest first; AreSeveralUpdates is set only
                            // when more than one update exists.
                            this.NetUpdates[0].IsLastUpdate = true;
                            if (this.NetUpdates.Count > 1)
                            {
                                this.NetUpdates[0].AreSeveralUpdates = true;
                            }
                        }
                    }
                }, DispatcherPriority.Normal);
            }
        }
        #endregion

        #region IDisposable Members
        
        /// <summary>
        /// IDisposable implementation
        /// </summary>
        public override void Dispose()
        {
            if (this.m_refAutoUpdateService != null)
            {
                // Detaching both services lets this view model be collected while the services
                // stay alive; fields set to null make later calls to methods that read the auto
                // update service unconditionally throw.
                this.m_refAutoUpdateService.StatusChanged -= new IFWPropertyChangedEventHandler<IFWAutoUpdateStatus>(this.OnAutoUpdateService_StatusChanged);
                this.m_refAutoUpdateService = null;
            }

            if (this.m_refDownloaderService != null)
            {
                this.m_refDownloaderService.DownloadProgress -= new EventHandler<IFWDownloadProgressChangedEventArgs>(this.OnDownloadProgress);
                this.m_refDownloaderService = null;
            }

            this.m_refServicesLocator = null;
        }

        #endregion
    }
}
