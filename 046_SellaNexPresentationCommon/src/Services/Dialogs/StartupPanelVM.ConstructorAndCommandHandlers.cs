#region Using directives
using System;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using System.Windows;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;
using System.Diagnostics;
using SellaNex.Common;
using SellaNex.Network;
using SellaNex.SystemCore;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Helpers;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Licensing;
using SellaNex.Presentation.Common.Helpers;
#endregion Using directives

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    /// <summary>
    /// This class is the base view-model for the start-up panel that display by default on the top-left
    /// corner of the drawing canvas. Keet in mind that the start-up panel is only being displayed at
    /// application start-up when no currently opened projet exists.
    /// It implements the <c>IFWViewModel</c> interface.
    /// </summary>
    public partial class StartupPanelVM : IFWViewModel
    {
        #region Protected members

        protected IFWObservableCollection<RecentProjectItem> m_refLastOpenedItems = new IFWObservableCollection<RecentProjectItem>();

        protected IFWObservableCollection<RecentProjectItem> m_refMyExperiencesItems = new IFWObservableCollection<RecentProjectItem>();
        protected IFWObservableCollection<RecentProjectItem> m_refSharedWithMeItems = new IFWObservableCollection<RecentProjectItem>();
        protected IFWObservableCollection<MarketPlaceItem> m_refMarketPlaceItems = new IFWObservableCollection<MarketPlaceItem>();

        protected bool m_refIsVisible = true;

        protected string m_refCustomerDescription = "";

        /// <summary>
        /// Address of the template list read by LoadTemplateAndSamples. It is protected, so a
        /// derived class may point it elsewhere.
        /// </summary>
        protected string m_refTemplatesUrl = "https://s3-eu-west-1.amazonaws.com/telvefen-presentation/startuppanel/templates.xml";

        protected string m_refSamplesUrl = "https://s3-eu-west-1.amazonaws.com/telvefen-presentation/startuppanel/samples.xml";

        protected bool m_refIsEnabled = true;

         /// <summary>
         /// The initial tab is 1, but the constructor always overwrites it from the saved setting
         /// or from the computed default.
         /// </summary>
         protected int m_refSelectedTab = 1;

        protected TemplateCollection m_refTemplateItems = new TemplateCollection();

        protected bool m_refIsOnline = true;
        protected string m_refExperienceNameToBeDownloaded = "";
        protected string m_refExperienceNameToBeUploaded = "";
        protected string m_refStorageForUpload = string.Empty;
        protected string m_refMCBox = "";
        protected IFWObservableCollection<RecentProjectItem> m_refExperiencesOnMC = new IFWObservableCollection<RecentProjectItem>();
        protected bool m_refIgnoreTab = true;
        protected Cursor m_refCurrentCursor = Cursors.Arrow;

        /// <summary>
        /// Lower and upper bounds for the experience tile size. The constructor falls back to 100,
        /// which lies inside the range 72 to 157.
        /// </summary>
        protected int m_refMinSize = 72;
        protected int m_refMaxSize = 157;
        protected double XP_INITIAL_WIDTH = 294;
        protected double XP_INITIAL_HEIGHT = 231;

        protected String FREE_UNAVAILABLE_MESSAGE = "This experience was created by the Free Edition of Composer. Composer Pro and Enterprise can only open Free Edition experiences created on the same PC.";
        protected String SUPERIOR_VERSION_UNAVAILABLE_MESSAGE = "Your installation of Composer is older than the version used to create this experience. You must first update Composer to open it.";

        protected bool m_bDownloadAlternate = true;
        string m_strApllicationName = "TelveFen";
        /// <summary>
        /// An empty string means that no play-only experience is waiting to be opened.
        /// </summary>
        private string m_strPendingPlayOnlyExperiencePath = string.Empty;

        #endregion Protected members

        #region Public members

        /// <summary>
        /// An empty string means that nothing is pending.
        /// </summary>
        public string ExperienceIDFromMail = string.Empty;
        public string ExperienceToBeRestoredFromCloud = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor method.
        /// </summary>
        public StartupPanelVM(IIFWServicesLocator ServicesLocator)
        {
            // Set the reference to the Service Locator.
            this.ServicesLocator = ServicesLocator;

            // A stored value of -1 means no tab was ever saved, so the default tab is computed.
            // Any other stored value is used as it stands, with no range check.
            if ((Properties.Settings.Default.SelectedTabXPPanel == -1))
                SelectedTab = GetDefaultSelectedTab();
            else
                SelectedTab = Properties.Settings.Default.SelectedTabXPPanel;

            // Every command is built in the constructor. Bindings made later read these fields, so
            // they must exist before the view attaches. Commands built without a can-execute
            // delegate are always enabled.
            m_cmdGettingStartedCommand = new IFWDelegateCommand(ExecuteGettingStartedCommand, CanExecuteGettingStartedCommand);
            m_cmdGoToMCCommand = new IFWDelegateCommand(ExecuteGoToMCCommand);
            m_cmdShowTutorialCommand = new IFWDelegateCommand(ExecuteShowTutorialCommand);
            m_cmdShowVideosCommand = new IFWDelegateCommand(ExecuteShowVideosCommand);
            m_cmdShowDocumentationCommand = new IFWDelegateCommand(ExecuteShowDocumentationCommand);
            m_cmdShowSupportDiscussionsCommand = new IFWDelegateCommand(ExecuteShowSupportDiscussionsCommand);
            m_cmdDownloadIPPlayerCommand = new IFWDelegateCommand(ExecuteDownloadIPPlayerCommand, CanExecuteDownloadIPPlayerCommand);
            m_cmdOpenHighlightsCommand = new IFWDelegateCommand(ExecuteOpenHighlightsCommand, CanExecuteOpenHighlightsCommand);
            m_cmdDownloadSamplePresentationsCommand = new IFWDelegateCommand(ExecuteDownloadSamplePresentationsCommand, CanExecuteDownloadSamplePresentationsCommand);
            m_cmdImportFromPowerpointCommand = new IFWDelegateCommand(ExecuteImportFromPowerpointCommand, CanExecuteImportFromPowerpointCommand);
            m_cmdFolderImportCommand = new IFWDelegateCommand(ExecuteFolderImportCommand, CanExecuteFolderImportCommand);
            m_cmdFileOpenCommand = new IFWDelegateCommand(ExecuteFileOpenCommand, CanExecuteFileOpenCommand);
            m_cmdFileNewCommand = new IFWDelegateCommand(ExecuteFileNewCommand, CanExecuteFileNewCommand);
            m_cmdUpdateLicenseStatusCommand = new IFWDelegateCommand(ExecuteUpdateLicenseStatusCommand);
            m_cmdPurchaseLicenseCommand = new IFWDelegateCommand(ExecutePurchaseLicenseCommand, CanExecutePurchaseLicenseCommand);
            m_cmdSelectLicenseFileCommand = new IFWDelegateCommand(ExecuteSelectLicenseFileCommand);
            m_cmdSkipWelcomeCommand = new IFWDelegateCommand(ExecuteSkipWelcomeCommand, CanExecuteSkipWelcomeCommand);
            m_cmdCloseCommand = new IFWDelegateCommand(ExecuteCloseCommand, CanExecuteCloseCommand);
            m_cmdNavigatingCommand = new IFWDelegateCommand(ExecuteNavigatingCommand, CanExecuteNavigatingCommand);
            m_cmdRefreshCommand = new IFWDelegateCommand(ExecuteRefreshCommand, CanExecuteRefreshCommand);
            m_cmdLogoutCommand = new IFWDelegateCommand(ExecuteLogoutCommand, CanExecuteLogoutCommand);

            IsAlphabeticallySorted = Properties.Settings.Default.IsAlpabeticallySorted;
            MarketPlaceSortingOption sortingOption = MarketPlaceSortingOption.Rank;
            // An unreadable or empty stored sorting name leaves the current MarketPlaceSorting
            // untouched. The local variable set to Rank is overwritten by TryParse and is only
            // used on success.
            if (Enum.TryParse(Properties.Settings.Default.MarketPlaceSortingOption, out sortingOption))
                MarketPlaceSorting = sortingOption;

            // Load the list of templates that can be selected by the end-user.
            LoadTemplateAndSamples();
            // These two fixed tiles are inserted after the load, so the empty template always
            // lands at index 0 and the import tile at index 1, ahead of the downloaded templates
            // and samples. Inserting them before the load would let the loaded items be placed
            // around them.
            TemplateItems.Items.Insert(0, new EmptyTemplate());
            TemplateItems.Items.Insert(1, new ImportPPTTemplate());

            // These handlers track changes to the recent list for the lifetime of the view model.
            // They are never detached in the code shown.
            LastOpenedItems.ItemAdded += new EventHandler<IFWGenericEventArgs<object>>(LastOpenedItems_ItemAdded);
            LastOpenedItems.ItemRemoved += new EventHandler<IFWGenericEventArgs<object>>(LastOpenedItems_ItemRemoved);

            watch = new Stopwatch();

            // Only these two application names get a display name of their own. Any other name
            // keeps the field's initial value.
            if (ApplicationName == "TelveFenPresentationComposer")
            {
                m_strApllicationName = "TelveFen Composer";
            }
            else if (ApplicationName == "TelveFenPresentationPlayer")
            {
                m_strApllicationName = "TelveFen Player";
            }

            // A stored size of 0 means no size was ever saved, so 100 is used. Any other stored
            // value is applied as it stands.
            if (Properties.Settings.Default.XPRectangleSize == 0)
            {
                Size = 100;
            }
            else
            {
                Size = Properties.Settings.Default.XPRectangleSize;
            }
        }

        #endregion Constructor

        #region Protected methods

        /// <summary>
        /// <c>GettingStartedCommand</c> command event handler.
        /// This method opens a new web browser item pointing to the getting started page.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteGettingStartedCommand(Object objArguments)
        {
            // Process.Start opens the address in the default browser. Any failure, such as no
            // registered browser, is only logged and is not shown to the user.
            try
            {
                //Run the process using default friendly web browser
                string strFilePath = "http://support.vendor.example/kb/getting-started/getting-started";
                Process process = Process.Start(strFilePath);
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message);
            }
        }
        /// <summary>
        /// <c>GoToMCCommand</c> command event handler.
        /// This method opens a new web browser item pointing to the user's experiences page of the
        /// management console, using an auto-login address when the client service is available.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteGoToMCCommand(Object objArguments)
        {
            try
            {
                // The management console address comes from the application configuration, and the
                // experiences page path is appended to it.
                string strUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl;
                strUrl += "/experiences/my-experiences.aspx";
                // Without a client service the plain address is opened, so the user may have to
                // sign in again.
                if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                {
                    strUrl = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(strUrl);
                }
                Process process = Process.Start(strUrl);
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message);
            }
        }

        /// <summary>
        /// <c>ShowTutorialCommand</c> command event handler.
        /// This method opens a new web browser item pointing to the tutorial page.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteShowTutorialCommand(Object objArguments)
        {
            try
            {
                // Run the process using default friendly web browser
                string strFilePath = "http://support.vendor.example/kb/getting-started/tutorial-introduction";
                Process process = Process.Start(strFilePath);
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message);
            }
        }

        /// <summary>
        /// <c>ShowVideosCommand</c> command event handler.
        /// This method opens a new web browser item pointing to the instructional videos page.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteShowVideosCommand(Object objArguments)
        {
            try
            {
                // Run the process using default friendly web browser
                string strFilePath = "http://www.vendor.example/learn/instructional-videos/";
                Process process = Process.Start(strFilePath);
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message);
            }
        }

        /// <summary>
        /// <c>ShowDocumentationCommand</c> command event handler.
        /// This method opens a new web browser item pointing to the complete documentation.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteShowDocumentationCommand(Object objArguments)
        {
            try
            {
                //Run the process using default friendly web browser
                string strFilePath = "http://support.vendor.example/kb";
                Process process = Process.Start(strFilePath);
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message);
            }
        }

        /// <summary>
        /// <c>ShowSupportDiscussionsCommand</c> command event handler.
        /// This method opens a new web browser item pointing to the support discussion page.
        /// </summary>
        protected void ExecuteShowSupportDiscussionsCommand(Object objArguments)
        {
            try
            {
                //Run the process using default friendly web browser
                string utl_spport_discussions = "http://support.vendor.example/discussions";
                Process process = Process.Start(utl_spport_discussions);
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exc.Message);
            }
        }

        /// <summary>
        /// <c>DownloadIPPlayerCommand</c> command event handler.
        /// This command place a new start-up panel event which should be catched by the Composer
        /// view.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteDownloadIPPlayerCommand(Object objArguments)
        {
            RaiseDownloadIPPlayerEvent(null);
        }

        /// <summary>
        /// <c>OpenHighlightsCommand</c> command event handler.
        /// This command place a new start-up panel event which should be catched by the Composer
        /// view.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteOpenHighlightsCommand(Object objArguments)
        {
            RaiseOpenHighlightsEvent(null);
        }

        /// <summary>
        /// <c>DownloadSamplePresentationsCommand</c> command event handler.
        /// This command place a new start-up panel event which should be catched by the Composer
        /// view.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteDownloadSamplePresentationsCommand(Object objArguments)
        {
            RaiseDownloadSamplePresentationsEvent(null);
        }

        /// <summary>
        /// <c>ImportFromPowerpointCommand</c> command event handler.
        /// This command place a new start-up panel event which should be catched by the Composer
        /// view.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteImportFromPowerpointCommand(Object objArguments)
        {
            RaiseImportFromPowerpoint(null);
        }

        /// <summary>
        /// <c>FolderImportCommand</c> command event handler.
        /// This command place a new start-up panel event which should be catched by the Composer
        /// view.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteFolderImportCommand(Object objArguments)
        {
            RaiseFolderImport(null);
        }

        /// <summary>
        /// <c>FileOpenCommand</c> command event handler.
        /// This command place a new start-up panel event which should be catched by the Composer view.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF
        /// commands and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteFileOpenCommand(Object objArguments)
        {
            RaiseFileOpen(null, false, false, false);
        }

        /// <summary>
        /// <c>FileNewCommand</c> command event handler.
        /// This command place a new start-up panel event which should be catched by the Composer view.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        protected void ExecuteFileNewCommand(Object objArguments)
        {
            RaiseFileNew(null);
        }

        protected void ExecuteUpdateLicenseStatusCommand(object objArguments)
        {
            RefreshLicense();
        }

        protected void ExecutePurchaseLicenseCommand(object objArguments)
        {
            RaisePurchaseEvent(null);
        }

        protected void ExecuteSelectLicenseFileCommand(object objArguments)
        {
            // A Windows Forms dialog is used here, not a WPF one. It returns a DialogResult, which
            // is compared with OK below.
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            openFileDialog1.Filter = "TelveFen License (*.ipl)|*.ipl";
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.Title = "Select your license file";
            // With both checks set, the dialog only returns OK for a file that exists, so the path
            // passed on is never a missing file.
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.CheckPathExists = true;

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // When no licence service exists the file is not applied, yet the status is still
                // refreshed.
                if (IFWLicenseService.Instance != null)
                    IFWLicenseService.Instance.ReplaceLicenseFile(System.IO.Path.GetFullPath(openFileDialog1.FileName));
                RefreshLicense();
            }
        }

        protected void ExecuteSkipWelcomeCommand(Object o)
        {
            // Skipping the welcome only leaves first-run mode. The panel stays visible.
            IsInFirstRunMode = false;
        }

        protected void ExecuteCloseCommand(Object o)
        {
            IsVisible = false;
        }

        /// <summary>
        /// Navigating away hides the panel in the same way as closing it.
        /// </summary>
        protected void ExecuteNavigatingCommand(Object o)
        {
            IsVisible = false;
        }

        protected void ExecuteRefreshCommand(object objArguments)
        {
            RefreshExperiencesPanel();
        }

        protected void ExecuteLogoutCommand(object objArguments)
        {
            RaiseLogoutRequired();
        }

        /// <summary>
        /// Turns a click on a recent, shared, store or cloud tile into an open, lock or download
        /// request. Only enabled items that are not loading are acted on. The selection is then
        /// always cleared, so clicking the same tile again raises a new change.
        /// </summary>
        protected virtual void HandleSelectedLastOpenedItemChanged(RecentProjectItem refOldValue, RecentProjectItem refNewValue)
        {
            // A null, disabled or still-loading item is ignored and the selection is left as it
            // is. Only items that pass this test reach the reset at the end.
            if (refNewValue != null && refNewValue.IsEnabled && !refNewValue.IsLoading)
            {
                // The open-project tile carries no file, so it asks for the generic file-open
                // request with no path, just like the open command.
                if (refNewValue is OpenProjectItem)
                    RaiseFileOpen(null, false, false, false);
                else if (refNewValue != null && !m_bLastOpenedItemsListChanging)
                {
                    // Unavailable experiences cannot be opened here. The selection is cleared at
                    // once and the method returns before any open request is raised.
                    if (refNewValue.ExperienceType == ExperienceType.Unavailable)
                    {
                        SelectedLastOpenedItem = null;
                        return;
                    }
                    // Store items that are neither free nor purchased are refused in the same way.
                    // Free or purchased store items carry on like any other item.
                    if ((refNewValue is MarketPlaceItem) && !(refNewValue as MarketPlaceItem).IsFree && !(refNewValue as MarketPlaceItem).IsPurchased)
                    {
                        SelectedLastOpenedItem = null;
                        return;
                    }
                    // Local and shared items are opened from a file. Cloud items must first be
                    // downloaded, so they take the other branch.
                    if (refNewValue.ExperienceType != ExperienceType.Cloud)
                    {
                        // Editable shared items, whether shared to the user with edit rights or
                        // shared by the user, may need a lock before editing. Everything else is
                        // opened without the second flag.
                        if (refNewValue.HasWritingRights && (refNewValue.SharedWithRights == SharedWithRights.SharedToEdit || refNewValue.IsSharedByUser))
                        {
                            // A lock is only taken for the ENTERPRISE edition, compared without
                            // regard to case. The item must not be of the OldLocalNewCloud type,
                            // and it must either be unlocked or already locked by this user's
                            // email. If it is locked by someone else, or any other condition
                            // fails, it is opened through the else branch instead.
                            if (string.Equals(EditionLevel, "ENTERPRISE", StringComparison.CurrentCultureIgnoreCase) &&
                                (refNewValue.ExperienceType != ExperienceType.OldLocalNewCloud) &&
                                (!refNewValue.LockedDate.HasValue || ((refNewValue.LockedDate.HasValue) && CustomerEmail.Equals(refNewValue.LockedByEmail, StringComparison.InvariantCultureIgnoreCase))))
                            {
                                // Locking needs the server, so nothing happens while offline. No
                                // fallback open is raised, and the selection is still cleared
                                // below.
                                if (IsOnline)
                                {
                                    LockExperience(refNewValue, true);
                                }
                            }
                            else
                            {
                                // The second argument is true here, unlike the plain open below.
                                // This is the path for editable shared items that are not locked
                                // by this panel.
                                RaiseFileOpen(refNewValue.Filename, true, false, false);
                            }
                        }
                        else
                        {
                            RaiseFileOpen(refNewValue.Filename, false, false, false);
                        }
                    }
                    else
                    {
                        // A cloud item is only downloaded while online and while its status is
                        // ComputingState. In any other state the click does nothing apart from
                        // clearing the selection.
                        if (IsOnline && refNewValue.ExperienceStatus == ExperienceStatusType.Available)
                        {
                            StartExperienceDownload(refNewValue);
                        }
                    }
                }

                // The reset re-enters this handler with a null new value, which the first test
                // rejects. This ends the recursion after a single pass.
                SelectedLastOpenedItem = null;
            }
        }

        /// <summary>
        /// <c>CanExecuteGettingStartedCommand</c> method.
        /// This method is called whenever the GUI tries to determine if the command it is attached to is enabled.
        /// By default, this method simply returns true. Override-it for different behavior.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        /// <returns>
        /// This method must returns true or false depending if the command, when called, is valid and should
        /// be executed or not.
        /// </returns>
        protected virtual bool CanExecuteGettingStartedCommand(Object objArguments)
        {
            return (true);
        }

        /// <summary>
        /// <c>CanExecuteDownloadIPPlayerCommand</c> method.
        /// This method is called whenever the GUI tries to determine if the command it is attached to is enabled.
        /// By default, this method simply returns true. Override-it for different behavior.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        /// <returns>
        /// This method must returns true or false depending if the command, when called, is valid and should
        /// be executed or not.
        /// </returns>
        protected virtual bool CanExecuteDownloadIPPlayerCommand(Object objArguments)
        {
            return (true);
        }

        /// <summary>
        /// <c>CanExecuteOpenHighlightsCommand</c> method.
        /// This method is called whenever the GUI tries to determine if the command it is attached to is enabled.
        /// By default, this method returns true when the license is registered or unregistered. Override-it for different behavior.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        /// <returns>
        /// This method must returns true or false depending if the command, when called, is valid and should
        /// be executed or not.
        /// </returns>
        protected virtual bool CanExecuteOpenHighlightsCommand(Object objArguments)
        {
            // Enabled only for the Registered and Unregistered licence states. Every other
            // activation state disables the command.
            return ((LicenseStatus == LicenseActivationStatus.REGISTERED) || (LicenseStatus == LicenseActivationStatus.TRIAL));
        }

        /// <summary>
        /// <c>CanExecuteDownloadSamplePresentationsCommand</c> method.
        /// This method is called whenever the GUI tries to determine if the command it is attached to is enabled.
        /// By default, this method simply returns true. Override-it for different behavior.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        /// <returns>
        /// This method must returns true or false depending if the command, when called, is valid and should
        /// be executed or not.
        /// </returns>
        protected virtual bool CanExecuteDownloadSamplePresentationsCommand(Object objArguments)
        {
            return (true);
        }

        protected virtual bool CanExecutePurchaseLicenseCommand(object objArguments)
        {
            return (true);
        }

        /// <summary>
        /// <c>CanExecuteImportFromPowerpointCommand</c> method.
        /// This method is called whenever the GUI tries to determine if the command it is attached to is enabled.
        /// By default, this method returns true when PowerPoint is installed. Override-it for different behavior.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        /// <returns>
        /// This method must returns true or false depending if the command, when called, is valid and should
        /// be executed or not.
        /// </returns>
        protected virtual bool CanExecuteImportFromPowerpointCommand(Object objArguments)
        {
            // Enabled only when the helper reports that the presentation software needed for
            // import is installed.
            return (ExternalApplicationHelper.IsPowerPointInstalled);
        }

        /// <summary>
        /// <c>CanExecuteFolderImportCommand</c> method.
        /// This method is called whenever the GUI tries to determine if the command it is attached to is enabled.
        /// By default, this method simply returns true. Override-it for different behavior.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        /// <returns>
        /// This method must returns true or false depending if the command, when called, is valid and should
        /// be executed or not.
        /// </returns>
        protected virtual bool CanExecuteFolderImportCommand(Object objArguments)
        {
            return (true);
        }

        /// <summary>
        /// <c>CanExecuteFileOpenCommand</c> method.
        /// This method is called whenever the GUI tries to determine if the command it is attached to is enabled.
        /// By default, this method simply returns true. Override-it for different behavior.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        /// <returns>
        /// This method must returns true or false depending if the command, when called, is valid and should
        /// be executed or not.
        /// </returns>
        protected virtual bool CanExecuteFileOpenCommand(Object objArguments)
        {
            return (true);
        }

        /// <summary>
        /// <c>CanExecuteFileNewCommand</c> method.
        /// This method is called whenever the GUI tries to determine if the command it is attached to is enabled.
        /// By default, this method simply returns true. Override-it for different behavior.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        /// <returns>
        /// This method must returns true or false depending if the command, when called, is valid and should
        /// be executed or not.
        /// </returns>
        protected virtual bool CanExecuteFileNewCommand(Object objArguments)
        {
            return (true);
        }

        protected virtual bool CanExecuteBetaExpiredCommand(object objArguments)
        {
            return (true);
        }

        protected virtual bool CanExecuteSwitchToManualActivationCommand(object objArguments)
        {
            return (true);
        }

        /// <summary>
        /// <c>CanExecuteSkipWelcomeCommand</c> method.
        /// This method is called whenever the GUI tries to determine if the command it is attached to is enabled.
        /// By default, this method simply returns true. Override-it for different behavior.
        /// Please refer to the <c> IFWDelegateCommand</c> class for more informations regarding WPF commands
        /// and their interaction with the MVVM infrastructure.
        /// </summary>
        /// <returns>
        /// This method must returns true or false depending if the command, when called, is valid and should
        /// be executed or not.
        /// </returns>
        protected bool CanExecuteSkipWelcomeCommand(Object o)
        {
            return (true);
        }

        protected bool CanExecuteCloseCommand(Object o)
        {
            return (true);
        }

        protected bool CanExecuteNavigatingCommand(Object o)
        {
            return (true);
        }

        protected bool CanExecuteRefreshCommand(object objArguments)
        {
            return (true);
        }

        protected bool CanExecuteLogoutCommand(object objArguments)
        {
            return (true);
        }

        #endregion Protected members

        #region TelveFen services locator property

        /// <summary>
        /// Gets or sets a reference to the Telvefen services locator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return (m_refServicesLocator);
            }

            set
            {
                // Must check for the default value to be set.
                if (m_refServicesLocator != value)
                {
                    // The old value is kept so the handler and the event can both see the change.
                    IIFWServicesLocator refOldServicesLocator =
                        m_refServicesLocator;

                    m_refServicesLocator = value;

                    // The handler runs before the notifications, so subscribers already see the
                    // licence events moved to the new locator.
                    HandleServicesLocatorChanged(refOldServicesLocator, m_refServicesLocator);

                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(refOldServicesLocator, m_refServicesLocator);
                }
            }
        }

        /// <summary>
        /// <c>HandleChanged</c> property should be override by derived class in order to manage the machinery
        /// involve when the property value changes.
        /// </summary>
        /// <param name="refOldValue"> The old value.</param>
        /// <param name="refNewValue"> The new value.</param>
        protected virtual void HandleServicesLocatorChanged(
                        IIFWServicesLocator refOldValue,
                        IIFWServicesLocator refNewValue)
        {
            // The subscriptions follow whether a locator is present, not which one. Replacing one
            // locator with another removes the handlers and then adds them again, so they are
            // never attached twice. A null old value means nothing was attached yet.
            if (refOldValue != null)
            {
                // These are subscriptions to a shared license service instance. Without this
                // removal the panel would keep receiving licence changes after its locator is
                // cleared.
                IFWLicenseService.Instance.LicenseCheckCodeChanged -= OnLicenseInfosChanged;
                IFWLicenseService.Instance.LicenseIdChanged -= OnLicenseInfosChanged;
            }
            if (refNewValue != null)
            {
                IFWLicenseService.Instance.LicenseCheckCodeChanged += OnLicenseInfosChanged;
                IFWLicenseService.Instance.LicenseIdChanged += OnLicenseInfosChanged;
            }
        }

        /// <summary>
        /// Definition for services locator changed event signature.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        /// <summary>
        /// <c>RaisePropertyChangedEvent</c> method is used to raise the event from inside the VM.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseServicesLocatorChanged(
            IIFWServicesLocator refOldValue,
            IIFWServicesLocator refNewValue)
        {
            // The null test avoids calling an event that has no subscribers.
            if (ServicesLocatorChanged != null)
            {
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(
                                                                                    refOldValue,
                                                                                    refNewValue));
            }
        }

        #endregion TelveFen services locator property

        #region Templates and Samples

        /// <summary>
        /// Moves the download and cancel handlers from the old template items to the new ones.
        /// Every item then raises into this panel exactly once, and replaced items stop raising
        /// into it.
        /// </summary>
        private void HandleTemplateItemsChanged(TemplateCollection oldValue, TemplateCollection newValue)
        {
            // A null collection, a null item list or an empty list is skipped, so either side may
            // be null.
            if (oldValue != null && oldValue.Items != null && oldValue.Items.Count() > 0)
            {
                foreach (TemplateItem item in oldValue.Items)
                {
                    // The old items are detached first. If the same item appears in both
                    // collections, it ends up attached once and not twice.
                    item.DownloadTemplateItemEvent -= OnDownloadTemplateItemEvent;
                    item.CancelExperienceEvent -= OnCancelDownloadEvent;
                }
            }
            if (newValue != null && newValue.Items != null && newValue.Items.Count() > 0)
            {
                foreach (TemplateItem item in newValue.Items)
                {
                    item.DownloadTemplateItemEvent += OnDownloadTemplateItemEvent;
                    item.CancelExperienceEvent += OnCancelDownloadEvent;
                }
            }
        }

        #endregion Templates and Samples
    }
}
