using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Principal;

using SellaNex.MVVM.ViewModel;
using SellaNex.Output;
using SellaNex.Presentation.Common.Interfaces.Controllers;
using SellaNex.Utils.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.CoreServices;
using SellaNex.Presentation.Common.Services.ManagerLinkHander;
using SellaNex.Licensing;
using SellaNex.Network;
using SellaNex.Network.WCFLocal;
using SellaNex.Network.WCFLocal.Services;
using SellaNex.Network.WCFLocal.Interfaces;
using SellaNex.MarketPlace.Services.AdvertisingService;
using SellaNex.Presentation.Common.Properties;

using SellaNex.MarketPlace.Contracts.Advertising;
using SellaNex.SystemCore.DataContracts;



using LandeRa;
using LandeRa.Interfaces;

using System.IO.Compression;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.MarketPlace.Contracts.Licensing;
using SellaNex.Events;
using Ionic.Zip;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    #region Behavior
    public partial class StartupPanelVM : IFWViewModel
    {
        private const string TEMPLATES_URL = "http://data.vendor.example/startuppanel/5.2/templates.xml";
        private const string DOWNLOAD_ERROR_MESSAGE = "Error while downloading project file, please check your Internet Connection and try again";
        private const string DECOMPRESS_ERROR_MESSAGE = "Error while decompresssing project file";
        protected WebClient m_refClient;
        private string m_strTemplateProject;
        private string m_srtCurrentDownloadUrl;
        private bool m_bLastOpenedItemsListChanging = false;
        Stopwatch watch = new Stopwatch();

        private LandeRa.ExperienceClient m_refWebExperienceClient;
        private RecentProjectItem m_refExperienceToBeDownloaded;
        private RecentProjectItem m_refExperienceToBeUploaded;
        private BackgroundWorker m_refDownloadBackgroundWorker;
        private BackgroundWorker m_refUploadBackgroundWorker;
        private BackgroundWorker m_refRetreveExperiencesBackgroundWorker;
        string strTemporaryDirectoryPath;

        private bool m_bIsWelcomePlayOnlyMessageShown = false;
        private bool m_bIsPlayOnlyPending = false;

        public bool IsStartedFromMail = false;
        public bool HasCommandArgsFromMail = false;
        public bool IsWaitingForActions = false;

        private bool m_bShouldStayOnTheXPPanel;

        #region Commands

        protected IFWDelegateCommand m_cmdGettingStartedCommand;
        protected IFWDelegateCommand m_cmdGoToMCCommand;
        protected IFWDelegateCommand m_cmdShowTutorialCommand;
        protected IFWDelegateCommand m_cmdShowVideosCommand;
        protected IFWDelegateCommand m_cmdShowDocumentationCommand;
        protected IFWDelegateCommand m_cmdShowSupportDiscussionsCommand;
        protected IFWDelegateCommand m_cmdDownloadIPPlayerCommand;
        protected IFWDelegateCommand m_cmdOpenHighlightsCommand;
        protected IFWDelegateCommand m_cmdDownloadSamplePresentationsCommand;
        protected IFWDelegateCommand m_cmdImportFromPowerpointCommand;
        protected IFWDelegateCommand m_cmdFolderImportCommand;
        protected IFWDelegateCommand m_cmdFileOpenCommand;
        protected IFWDelegateCommand m_cmdFileNewCommand;

        protected IFWDelegateCommand m_cmdUpdateLicenseStatusCommand;
        protected IFWDelegateCommand m_cmdPurchaseLicenseCommand;
        protected IFWDelegateCommand m_cmdSelectLicenseFileCommand;
        protected IFWDelegateCommand m_cmdSwitchToManualActivationCommand;

        protected IFWDelegateCommand m_cmdSkipWelcomeCommand;
        protected IFWDelegateCommand m_cmdCloseCommand;
        protected IFWDelegateCommand m_cmdNavigatingCommand;
        protected IFWDelegateCommand m_cmdRefreshCommand;
        protected IFWDelegateCommand m_cmdLogoutCommand;

        #endregion

        protected IIFWServicesLocator m_refServicesLocator;

        #region LastOpenedItems [Bindable Property]
        public IFWObservableCollection<RecentProjectItem> LastOpenedItems
        {
            get
            {
                return m_refLastOpenedItems;
            }
            set
            {
                var refOldValue = m_refLastOpenedItems;
                if (m_refLastOpenedItems != value)
                {
                    m_refLastOpenedItems = value;
                    HandleLastOpenedItemsChanged(refOldValue, m_refLastOpenedItems);
                    NotifyPropertyChanged("LastOpenedItems");
                }
            }
        }

        /// <summary>
        /// Re-subscribing and rebuilding happen together, so the three tab lists are always a fresh
        /// partition of the new collection; replacing LastOpenedItems discards any items added to
        /// the old tab lists.
        /// </summary>
        protected void HandleLastOpenedItemsChanged(IFWObservableCollection<RecentProjectItem> refOldValue, IFWObservableCollection<RecentProjectItem> refNewValue)
        {
            // Detach from the old collection first, otherwise its add and remove events would keep
            // updating this panel after it was replaced.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= LastOpenedItems_ItemAdded;
                refOldValue.ItemRemoved -= LastOpenedItems_ItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += LastOpenedItems_ItemAdded;
                refNewValue.ItemRemoved += LastOpenedItems_ItemRemoved;

                // The tab lists are replaced rather than cleared, so bindings see one property
                // change per list instead of one event per removed item.
                MyExperiencesItems = new IFWObservableCollection<RecentProjectItem>();
                SharedWithMeItems = new IFWObservableCollection<RecentProjectItem>();
                MarketPlaceItems = new IFWObservableCollection<MarketPlaceItem>();
                // Each item lands in exactly one list. A MarketPlaceItem goes to the marketplace
                // tab, an item shared by the user that is not a "create my XP" entry goes to the
                // shared tab, and everything else goes to my experiences.
                foreach (var item in refNewValue)
                {
                    if (item is MarketPlaceItem)
                    {
                        // The adds are marshalled to the UI thread because the tab lists are bound
                        // to the view. With no application or dispatcher, as under a test host,
                        // the item is skipped and its list stays empty.
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            // Invoke is synchronous, so the items keep the order of the source
                            // collection in each tab.
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            { MarketPlaceItems.Add(item as MarketPlaceItem); });
                        }
                    }
                    else if (item.IsSharedByUser && !item.IsCreateMyXP)
                    {
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            { SharedWithMeItems.Add(item); });
                        }
                    }
                    else
                    {
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            { MyExperiencesItems.Add(item); });
                        }
                    }
                }
            }
        }
        #endregion

        #region MyExperiencesItems [Bindable Property]
        public IFWObservableCollection<RecentProjectItem> MyExperiencesItems
        {
            get
            {
                return m_refMyExperiencesItems;
            }
            set
            {
                if (m_refMyExperiencesItems != value)
                {
                    m_refMyExperiencesItems = value;
                    NotifyPropertyChanged("MyExperiencesItems");
                }
            }
        }
        #endregion

        #region SharedWithMeItems [Bindable Property]
        public IFWObservableCollection<RecentProjectItem> SharedWithMeItems
        {
            get
            {
                return m_refSharedWithMeItems;
            }
            set
            {
                if (m_refSharedWithMeItems != value)
                {
                    m_refSharedWithMeItems = value;
                    NotifyPropertyChanged("SharedWithMeItems");
                }
            }
        }
        #endregion

        #region MarketPlaceItems [Bindable Property]
        public IFWObservableCollection<MarketPlaceItem> MarketPlaceItems
        {
            get
            {
                return m_refMarketPlaceItems;
            }
            set
            {
                if (m_refMarketPlaceItems != value)
                {
                    m_refMarketPlaceItems = value;
                    NotifyPropertyChanged("MarketPlaceItems");
                }
            }
        }
        #endregion

        #region IsVisible [Bindable Property]
        public virtual bool IsVisible
        {
            get
            {
                return m_refIsVisible;
            }
            set
            {
                // The change only goes ahead when ValidateIsVisibleChange accepts it. The handler
                // runs before the property notification, and the typed IsVisibleChanged event is
                // raised last, after bindings have updated.
                if (ValidateIsVisibleChange(m_refIsVisible, value))
                {
                    bool refOldValue = m_refIsVisible;
                    m_refIsVisible = value;
                    HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                    NotifyPropertyChanged("IsVisible");
                    RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region IsCloseable [Bindable Property]
        private bool m_refIsCloseable;

        public bool IsCloseable
        {
            get
            {
                return m_refIsCloseable;
            }
            set
            {
                m_refIsCloseable = value;
                NotifyPropertyChanged("IsCloseable");
            }
        }
        #endregion

        #region IsInFirstRunMode [Bindable Property]
        private bool m_refIsInFirstRunMode;

        public bool IsInFirstRunMode
        {
            get
            {
                return m_refIsInFirstRunMode;
            }
            set
            {
                m_refIsInFirstRunMode = value;
                NotifyPropertyChanged("IsInFirstRunMode");
            }
        }
        #endregion

        #region LicenseStatus [ReadOnly Property]
        /// <summary>
        /// This reads the license service singleton on every get and raises no notification of its
        /// own, so bindings only refresh when a change notification is raised for this name.
        /// </summary>
        public LicenseActivationStatus LicenseStatus
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                    return IFWLicenseService.Instance.LicenseActivationStatus;
                else
                    return LicenseActivationStatus.Unknown;
            }
        }
        #endregion

        #region LicenseId [ReadOnly Property]
        /// <summary>
        /// LicenseId is the form meant for display; TrueLicenseId below gives the raw identifier as
        /// text.
        /// </summary>
        public string LicenseId
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                    return IFWLicenseService.Instance.GetDisplayableLicenseId();
                else
                    return "<Unknown>";
            }
        }
        #endregion

        #region TrueLicenseId [ReadOnly Property]
        public string TrueLicenseId
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                    return IFWLicenseService.Instance.LicenseId.ToString();
                else
                    return "<Unknown>";
            }
        }
        #endregion

        #region UserId [ReadOnly Property]
        public string UserId
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                    return IFWLicenseService.Instance.UserId.ToString();
                else
                    return "<Unknown>";
            }
        }
        #endregion

        #region ApplicationName [ReadOnly Property]
        public string ApplicationName
        {
            get
            {
                // The service is resolved on every read, so these values follow whichever
                // IIFSClientService is registered at that moment. When there is no locator or no
                // service, the text "<Unknown>" is returned.
                if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                    return ServicesLocator.Resolve<IIFSClientService>().ApplicationName;
                else
                    return "<Unknown>";
            }
        }
        #endregion

        #region DeviceId [ReadOnly Property]
        public string DeviceId
        {
            get
            {
                if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                    return ServicesLocator.Resolve<IIFSClientService>().DeviceId;
                else
                    return "<Unknown>";
            }
        }
        #endregion

        #region Version [ReadOnly Property]
        public string Version
        {
            get
            {
                if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                    return ServicesLocator.Resolve<IIFSClientService>().Version;
                else
                    return "<Unknown>";
            }
        }
        #endregion

        #region EditionLevel [ReadOnly Property]
        public string EditionLevel
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                    return LicenseEditionLevel.GetLicenseEditionFormatted(IFWLicenseService.Instance.EditionLevel);
                else
                    return "<Unknown>";
            }
        }
        #endregion

        public string CustomerDescription
        {
            get
            {
                return "";
            }
        }

        #region RemainingTrial [ReadOnly Property]
        /// <summary>
        /// This always reports zero days; it is kept only for bindings that still refer to it.
        /// </summary>
        [System.Obsolete("No more trial version")]
        public string RemainingTrial
        {
            get
            {
                string remainingTrial = "0 day.";
                return remainingTrial;
            }
        }
        #endregion

        /// <summary>
        /// Unlike the other license fields, a missing license service gives an empty string here
        /// rather than "&lt;Unknown&gt;", so a binding shows nothing.
        /// </summary>
        public string CustomerEmail
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                    return IFWLicenseService.Instance.CustomerEmail;
                else
                    return string.Empty;
            }
        }

        #region TemplatesUrl [Bindable Property]
        public string TemplatesUrl
        {
            get
            {
                return m_refTemplatesUrl;
            }
            set
            {
                if (m_refTemplatesUrl != value)
                {
                    m_refTemplatesUrl = value;
                    NotifyPropertyChanged("TemplatesUrl");
                }
            }
        }
        #endregion

        #region SamplesUrl [Bindable Property]
        public string SamplesUrl
        {
            get
            {
                return m_refSamplesUrl;
            }
            set
            {
                if (m_refSamplesUrl != value)
                {
                    m_refSamplesUrl = value;
                    NotifyPropertyChanged("SamplesUrl");
                }
            }
        }
        #endregion

        #region IsDownloading [Bindable Property]
        protected bool m_refIsDownloading = false;

        public bool IsDownloading
        {
            get
            {
                return m_refIsDownloading;
            }
            set
            {
                if (m_refIsDownloading != value)
                {
                    m_refIsDownloading = value;
                    NotifyPropertyChanged("IsDownloading");
                }
            }
        }
        #endregion

        #region IsExperienceDownloading [Bindable Property]
        protected bool m_refIsExperienceDownloading = false;

        public bool IsExperienceDownloading
        {
            get
            {
                return m_refIsExperienceDownloading;
            }
            set
            {
                if (m_refIsExperienceDownloading != value)
                {
                    m_refIsExperienceDownloading = value;
                    NotifyPropertyChanged("IsExperienceDownloading");
                }
            }
        }
        #endregion

        #region IsUploading [Bindable Property]
        protected bool m_refIsUploading = false;

        public bool IsUploading
        {
            get
            {
                return m_refIsUploading;
            }
            set
            {
                if (m_refIsUploading != value)
                {
                    m_refIsUploading = value;
                    NotifyPropertyChanged("IsUploading");
                }
            }
        }
        #endregion

        #region IsEnabled [Bindable Property]
        public event IFWPropertyChangedEventHandler<bool> IsEnabledChanged;

        public bool IsEnabled
        {
            get
            {
                return m_refIsEnabled;
            }
            set
            {
                var refOldValue = m_refIsEnabled;

                if (m_refIsEnabled != value)
                {
                    m_refIsEnabled = value;
                    NotifyPropertyChanged("IsEnabled");
                    RaiseIsEnabledChanged(refOldValue, m_refIsEnabled);
                }
            }
        }

        protected void RaiseIsEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsEnabledChanged != null)
            {
                IsEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region SelectedLastOpenedItem [Bindable Property]
        protected RecentProjectItem m_refSelectedLastOpenedItem;

        public RecentProjectItem SelectedLastOpenedItem
        {
            get
            {
                return m_refSelectedLastOpenedItem;
            }
            set
            {
                var refOldValue = m_refSelectedLastOpenedItem;

                if (m_refSelectedLastOpenedItem != value)
                {
                    m_refSelectedLastOpenedItem = value;
                    HandleSelectedLastOpenedItemChanged(refOldValue, m_refSelectedLastOpenedItem);
                    NotifyPropertyChanged("SelectedLastOpenedItem");
                }
            }
        }
        #endregion

        #region SelectedTab [Bindable Property]
        public int SelectedTab
        {
            get
            {
                return m_refSelectedTab;
            }
            set
            {
                var refOldValue = m_refSelectedTab;

                if (m_refSelectedTab != value)
                {
                    m_refSelectedTab = value;
                    HandleSelectedTabChanged(refOldValue, m_refSelectedTab);
                    NotifyPropertyChanged("SelectedTab");
                }
            }
        }

        /// <summary>
        /// The tab index is persisted only when it differs from the stored value, which avoids a
        /// settings write when the stored tab is restored at start-up.
        /// </summary>
        protected virtual void HandleSelectedTabChanged(int oldValue, int newValue)
        {
            if (Settings.Default.SelectedTabXPPanel != newValue)
            {
                Settings.Default.SelectedTabXPPanel = newValue;
                SaveSettings();
            }

            // Tabs 1, 2 and 3 show experience lists that are refreshed every time one of them is
            // chosen. Tab 0 and any other index do not trigger a refresh.
            if (newValue == 1 || newValue == 2 || newValue == 3)
            {
                RefreshExperiencesPanel();
            }
        }
        #endregion

        #region SelectedTemplateItem [Bindable Property]
        protected TemplateItem m_refSelectedTemplateItem;

        public TemplateItem SelectedTemplateItem
        {
            get
            {
                return m_refSelectedTemplateItem;
            }
            set
            {
                var refOldValue = m_refSelectedTemplateItem;

                if (m_refSelectedTemplateItem != value)
                {
                    m_refSelectedTemplateItem = value;
                    HandleSelectedTemplateItemChanged(refOldValue, m_refSelectedTemplateItem);
                    NotifyPropertyChanged("SelectedTemplateItem");
                }
            }
        }

        /// <summary>
        /// The template list acts as a set of action buttons. A disabled item, or one still
        /// loading, does nothing and stays selected.
        /// </summary>
        protected virtual void HandleSelectedTemplateItemChanged(TemplateItem refOldValue, TemplateItem refNewValue)
        {
            if (refNewValue != null && refNewValue.IsEnabled && !refNewValue.IsLoading)
            {
                // An empty template creates a new file, and the PowerPoint entry starts an import.
                // Any other template downloads its link, but only if no download is already
                // running; otherwise the click is dropped.
                if (refNewValue is EmptyTemplate)
                {
                    FileNewCommand.Execute(null);
                }
                else if (refNewValue is ImportPPTTemplate)
                {
                    RaiseImportFromPowerpoint(null);
                }
                else if (!IsDownloading)
                    Download(refNewValue.Link);

                // Clearing the selection lets the same template be clicked again. This re-enters
                // the setter with null, which the null check above turns into a no-op.
                SelectedTemplateItem = null;
            }
        }
        #endregion

        #region TemplateItems [Bindable Property]
        public TemplateCollection TemplateItems
        {
            get
            {
                return m_refTemplateItems;
            }
            set
            {
                var refOldValue = m_refTemplateItems;

                if (m_refTemplateItems != value)
                {
                    m_refTemplateItems = value;
                    HandleTemplateItemsChanged(refOldValue, m_refTemplateItems);
                    NotifyPropertyChanged("TemplateItems");
                }
            }
        }
        #endregion

        #region IsOnline [Bindable Property]
        public bool IsOnline
        {
            get
            {
                return m_refIsOnline;
            }
            set
            {
                if (m_refIsOnline != value)
                {
                    m_refIsOnline = value;
                    NotifyPropertyChanged("IsOnline");
                }
            }
        }
        #endregion

        #region IsAlphabeticallySorted [Bindable Property]
        protected bool m_refIsAlphabeticallySorted;

        public bool IsAlphabeticallySorted
        {
            get
            {
                return m_refIsAlphabeticallySorted;
            }
            set
            {
                var refOldValue = m_refIsAlphabeticallySorted;

                if (m_refIsAlphabeticallySorted != value)
                {
                    m_refIsAlphabeticallySorted = value;
                    HandleIsAlphabeticallySortedChanged(refOldValue, m_refIsAlphabeticallySorted);
                    NotifyPropertyChanged("IsAlphabeticallySorted");
                }
            }
        }

        /// <summary>
        /// Sorting runs before the choice is saved, so the list reflects the new order even if
        /// saving the settings fails.
        /// </summary>
        protected virtual void HandleIsAlphabeticallySortedChanged(bool refOldValue, bool refNewValue)
        {
            SortProjects(refNewValue);

            Settings.Default.IsAlpabeticallySorted = refNewValue;
            SaveSettings();
        }
        #endregion

        #region MarketPlaceSorting [Bindable Property]
        protected MarketPlaceSortingOption m_refMarketPlaceSorting;

        public MarketPlaceSortingOption MarketPlaceSorting
        {
            get
            {
                return m_refMarketPlaceSorting;
            }
            set
            {
                var refOldValue = m_refMarketPlaceSorting;

                if (m_refMarketPlaceSorting != value)
                {
                    m_refMarketPlaceSorting = value;
                    HandleMarketPlaceSortingChanged(refOldValue, m_refMarketPlaceSorting);
                    NotifyPropertyChanged("MarketPlaceSorting");
                }
            }
        }

        protected virtual void HandleMarketPlaceSortingChanged(MarketPlaceSortingOption refOldValue, MarketPlaceSortingOption refNewValue)
        {
            SortMarketPlaceProjects(refNewValue);

            // The option is stored by its enum name, so renaming an enum member breaks the restore
            // of values saved earlier.
            Settings.Default.MarketPlaceSortingOption = refNewValue.ToString();
            SaveSettings();
        }
        #endregion

        #region IsFilterAllChecked [Bindable Property]
        protected bool m_refIsFilterAllChecked;

        public bool IsFilterAllChecked
        {
            get
            {
                return m_refIsFilterAllChecked;
            }
            set
            {
                var refOldValue = m_refIsFilterAllChecked;

                if (m_refIsFilterAllChecked != value)
                {
                    m_refIsFilterAllChecked = value;
                    HandleIsFilterAllCheckedChanged(refOldValue, m_refIsFilterAllChecked);
                    NotifyPropertyChanged("IsFilterAllChecked");
                }
            }
        }

        /// <summary>
        /// Checking "All" unhides every item and clears the specific filters. Unchecking it does
        /// nothing by itself; it is cleared as a side effect when a specific filter is checked.
        /// </summary>
        protected virtual void HandleIsFilterAllCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                if (LastOpenedItems != null)
                {
                    foreach (RecentProjectItem refItem in LastOpenedItems)
                    {
                        refItem.IsHidden = false;
                    }
                }
                // Each of these setters calls Filter() only when its value really changes. With
                // "All" already true, their handlers do not set it back, so there is no loop.
                IsFilterOnThisComputerChecked = false;
                IsFilterInTheCloudChecked = false;
                IsFilterToBeDownloadedChecked = false;
                IsFilterToBePublishedChecked = false;
            }
        }
        #endregion

        #region IsFilterOnThisComputerChecked [Bindable Property]
        protected bool m_refIsFilterOnThisComputerChecked;

        public bool IsFilterOnThisComputerChecked
        {
            get
            {
                return m_refIsFilterOnThisComputerChecked;
            }
            set
            {
                var refOldValue = m_refIsFilterOnThisComputerChecked;

                if (m_refIsFilterOnThisComputerChecked != value)
                {
                    // The field is set before the handler runs, so when the handler clears "All",
                    // that clearing, which touches only the specific flags, cannot undo this one.
                    m_refIsFilterOnThisComputerChecked = value;
                    HandleIsFilterOnThisComputerCheckedChanged(refOldValue, m_refIsFilterOnThisComputerChecked);
                    NotifyPropertyChanged("IsFilterOnThisComputerChecked");

                    // Filter runs after the handler, so it sees the final state of both "All" and
                    // this flag.
                    Filter();
                }
            }
        }

        /// <summary>
        /// Checking a specific location filter turns "All" off; unchecking it leaves "All" off,
        /// even if no filter remains checked.
        /// </summary>
        protected virtual void HandleIsFilterOnThisComputerCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsFilterAllChecked = false;
            }
        }
        #endregion

        #region IsFilterInTheCloudChecked [Bindable Property]
        protected bool m_refIsFilterInTheCloudChecked;

        public bool IsFilterInTheCloudChecked
        {
            get
            {
                return m_refIsFilterInTheCloudChecked;
            }
            set
            {
                var refOldValue = m_refIsFilterInTheCloudChecked;

                if (m_refIsFilterInTheCloudChecked != value)
                {
                    m_refIsFilterInTheCloudChecked = value;
                    HandleIsFilterInTheCloudCheckedChanged(refOldValue, m_refIsFilterInTheCloudChecked);
                    NotifyPropertyChanged("IsFilterInTheCloudChecked");

                    Filter();
                }
            }
        }

        /// <summary>
        /// This follows the same rule as the "on this computer" filter: checking it clears "All".
        /// </summary>
        protected virtual void HandleIsFilterInTheCloudCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsFilterAllChecked = false;
            }
        }
        #endregion

        protected bool m_refIsFilterToBeDownloadedChecked;
        protected bool m_refIsFilterToBePublishedChecked;

        protected bool m_refIsSharedFilterAllChecked;
        protected bool m_refIsSharedFilterOnThisComputerChecked;
        protected bool m_refIsSharedFilterInTheCloudChecked;
        protected bool m_refIsSharedFilterToBeDownloadedChecked;
        protected bool m_refIsSharedFilterToBePublishedChecked;

        #region MarketPlace Filters [Bindable Property]

        protected bool m_refIsMarketPlaceFilterFreeChecked;
        protected bool m_refIsMarketPlaceFilterPurchasedChecked;
        protected bool m_refIsMarketPlaceFilterPremiumChecked;
        protected bool m_refIsMarketPlaceFilterWindowsChecked;
        protected bool m_refIsMarketPlaceFilterIpadChecked;
        protected bool m_refIsMarketPlaceFilterAndroidChecked;
        protected bool m_refIsMarketPlaceFilterChromeChecked;
        protected bool m_refIsMarketPlaceFilterLGWebOSChecked;
        protected bool m_refIsMarketPlaceFilterSSSPChecked;

        #endregion

        protected LandeRa.TelveFenMCConfiguration m_refMCConfiguration;

        protected int m_refCloudMyXPNumber;
        protected int m_refCloudSharedWithMeXPNumber;
        protected int m_refCloudMarketPlaceNumber;

        protected double m_refSize;

        protected bool m_refIsIntegrationServer;
    }
    #endregion
}
