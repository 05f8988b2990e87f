/*
 * Backs the startup panel's view with bindable state: recent projects split into three category
 * lists, template items, license and client details, filter check flags and the display size of
 * project buttons. Most setters follow one pattern: compare with the stored value, store it, call
 * a Handle hook with old and new values, raise PropertyChanged, and sometimes raise a typed
 * changed event. The filter flags coordinate through their setters: an "All" flag clears the
 * specific flags, a specific flag clears "All", some flags exclude each other, and each change
 * re-runs the matching filter method. Several handlers persist the user's choice to
 * Properties.Settings.Default and call SaveSettings. Assigning LastOpenedItems or ExperiencesOnMC
 * rebuilds the three category lists on the UI dispatcher, while file, import and template actions
 * are passed to the host through events.
 */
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
using SellaNex.SystemCore;
using SellaNex.Licensing;
using SellaNex.Network;
using SellaNex.Presentation.Common.Properties;




using LandeRa;

using System.IO.Compression;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Events;
using Ionic.Zip;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Input;
using System.Web;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Win32;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    #region Behavior
    public partial class StartupPanelVM : IFWViewModel
    {
        /// <summary>
        /// The template list address is a const, so it is fixed when the class is compiled; it is
        /// separate from the bindable TemplatesUrl property declared further down.
        /// </summary>
        private const string TEMPLATES_URL = "http://data.vendor.example/startuppanel/5.2/templates.xml";
        /// <summary>
        /// This message asks the user to check their connection, so it suits transfer failures;
        /// archive extraction failures have their own message on the next line.
        /// </summary>
        private const string DOWNLOAD_ERROR_MESSAGE = "Error while downloading project file, please check your Internet Connection and try again";
        private const string DECOMPRESS_ERROR_MESSAGE = "Error while decompresssing project file";
        protected WebClient m_refClient;
        private string m_strTemplateProject;
        private string m_srtCurrentDownloadUrl;
        private bool m_bLastOpenedItemsListChanging = false;
        /// <summary>
        /// A Stopwatch created this way starts stopped and measures no time until Start is called
        /// on it.
        /// </summary>
        Stopwatch watch = new Stopwatch();

        private LandeRa.ExperienceClient m_refWebExperienceClient;
        private RecentProjectItem m_refExperienceToBeDownloaded;
        private RecentProjectItem m_refExperienceToBeUploaded;
        /// <summary>
        /// There are three separate BackgroundWorker fields, one for downloads, one for uploads and
        /// one for retrieving the list. A BackgroundWorker runs its DoWork handler off the UI
        /// thread and reports back through its progress and completion events.
        /// </summary>
        private BackgroundWorker m_refDownloadBackgroundWorker;
        private BackgroundWorker m_refUploadBackgroundWorker;
        private BackgroundWorker m_refRetreveExperiencesBackgroundWorker;
        string strTemporaryDirectoryPath;

        private bool m_bIsWelcomePlayOnlyMessageShown = false;
        private bool m_bIsPlayOnlyPending = false;

        /// <summary>
        /// These are public fields, not properties, so writing them raises no PropertyChanged; a
        /// view bound to them does not refresh when they change.
        /// </summary>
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
        /// <summary>
        /// This list is the source of the three category lists. Assigning a different collection
        /// instance rebuilds all three, but editing the current collection does not; the ItemAdded
        /// and ItemRemoved handlers that get attached are responsible for those edits.
        /// </summary>
        public IFWObservableCollection<RecentProjectItem> LastOpenedItems
        {
            get
            {
                return m_refLastOpenedItems;
            }
            set
            {
                // The old value is captured before the store so the handler can detach its events
                // from the collection that is being replaced.
                var refOldValue = m_refLastOpenedItems;
                if (m_refLastOpenedItems != value)
                {
                    m_refLastOpenedItems = value;
                    // The handler runs before the notification. By the time the view re-reads
                    // LastOpenedItems, the three category lists have already been rebuilt from the
                    // new collection.
                    HandleLastOpenedItemsChanged(refOldValue, m_refLastOpenedItems);
                    NotifyPropertyChanged("LastOpenedItems");
                }
            }
        }

        /// <summary>
        /// Moves the change subscriptions from the old collection to the new one, then sorts every
        /// item of the new collection into exactly one of three fresh lists: marketplace, shared
        /// with me, or my experiences. The ExperiencesOnMC setter calls this method as well as
        /// LastOpenedItems.
        /// </summary>
        protected void HandleLastOpenedItemsChanged(IFWObservableCollection<RecentProjectItem> refOldValue, IFWObservableCollection<RecentProjectItem> refNewValue)
        {
            // Detaching from the outgoing collection stops its ItemAdded and ItemRemoved events
            // from still reaching this view model after it has been replaced.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= LastOpenedItems_ItemAdded;
                refOldValue.ItemRemoved -= LastOpenedItems_ItemRemoved;
            }

            // When the new value is null, the subscriptions are only removed. The three category
            // lists keep whatever they held before.
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += LastOpenedItems_ItemAdded;
                refNewValue.ItemRemoved += LastOpenedItems_ItemRemoved;

                // Fresh collections are assigned through the setters so that each one raises
                // PropertyChanged, and they are filled afterwards. Any item that was in the old
                // lists but is not in refNewValue therefore disappears from the view.
                MyExperiencesItems = new IFWObservableCollection<RecentProjectItem>();
                SharedWithMeItems = new IFWObservableCollection<RecentProjectItem>();
                MarketPlaceItems = new IFWObservableCollection<MarketPlaceItem>();
                // Worked example: given a MarketPlaceItem, a shared item with IsCreateMyXP clear,
                // and a shared item with IsCreateMyXP set, the result is one item in each list.
                // The third item goes to MyExperiencesItems.
                foreach (var item in refNewValue)
                {
                    // The type check comes first. A MarketPlaceItem therefore never lands in the
                    // other two lists, even when it is flagged as shared.
                    if (item is MarketPlaceItem)
                    {
                        // Dispatcher.Invoke runs the add on the UI thread and waits for it to
                        // finish, so items keep their source order even when this runs on a worker
                        // thread. If there is no running Application or dispatcher, the item is
                        // silently left out.
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            { MarketPlaceItems.Add(item as MarketPlaceItem); });
                        }
                    }
                    else if (item.IsSharedByUser && !item.IsCreateMyXP)
                    {
                        // This branch is reached only for items with IsSharedByUser set and
                        // IsCreateMyXP clear. A shared item with IsCreateMyXP set falls through to
                        // the last branch instead.
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            { SharedWithMeItems.Add(item); });
                        }
                    }
                    else
                    {
                        // Every remaining item goes here, including items that are not shared at
                        // all.
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            { MyExperiencesItems.Add(item); });
                        }
                    }
                }
            }
        }
        #endregion

        #region MyExperiencesItems [Bindable Property]
        /// <summary>
        /// This list is replaced as a whole by HandleLastOpenedItemsChanged rather than edited item
        /// by item here, so bindings see a new instance each time the source list changes.
        /// </summary>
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
        /// <summary>
        /// The setter is virtual and gated by ValidateIsVisibleChange instead of a plain inequality
        /// test. When a change is accepted, the order is: hook, PropertyChanged, then
        /// IsVisibleChanged, so event listeners see the view model already updated.
        /// </summary>
        public virtual bool IsVisible
        {
            get
            {
                return m_refIsVisible;
            }
            set
            {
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

        /// <summary>
        /// The old and new values are carried in the typed event arguments, so subscribers do not
        /// need to read the property again to learn what changed.
        /// </summary>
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

        /// <summary>
        /// Unlike most setters here, this one has no equality check. Assigning the same value still
        /// raises PropertyChanged.
        /// </summary>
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

        /// <summary>
        /// Like IsCloseable, this setter notifies on every assignment, even when the value does not
        /// change.
        /// </summary>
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
        /// Computed on every get from the license service singleton, and reports DISABLED when
        /// there is no instance. Nothing in this class raises PropertyChanged for this name when
        /// the license state changes, so the view only refreshes when something notifies it.
        /// </summary>
        public LicenseActivationStatus LicenseStatus
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                    return IFWLicenseService.Instance.LicenseActivationStatus;
                else
                    return LicenseActivationStatus.DISABLED;
            }
        }
        #endregion

        #region LicenseId [ReadOnly Property]
        /// <summary>
        /// Gives the displayable form returned by the license service. TrueLicenseId below gives
        /// LicenseId.ToString() instead, so the two can differ for the same license.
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
        /// <summary>
        /// Uses the same "&lt;Unknown&gt;" placeholder as the other license-backed text properties
        /// when no license service instance exists.
        /// </summary>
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
        /// <summary>
        /// Both the locator and the registration of IIFSClientService are checked before Resolve is
        /// called, so a missing locator or service produces the placeholder text.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                    return ServicesLocator.Resolve<IIFSClientService>().ApplicationName;
                else
                    return "<Unknown>";
            }
        }
        #endregion

        #region DeviceId [ReadOnly Property]
        /// <summary>
        /// Uses the same guard and placeholder as ApplicationName. The service is looked up again
        /// on every get.
        /// </summary>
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
        /// <summary>
        /// Same pattern as DeviceId: this reads the client service's Version each time and returns
        /// "&lt;Unknown&gt;" when the service is not registered.
        /// </summary>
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
        /// <summary>
        /// The raw edition level is turned into display text by
        /// LicenseEditionLevel.GetLicenseEditionFormatted. Only the placeholder path avoids that
        /// call.
        /// </summary>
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
        /// Returns a fixed string and never consults the license service. The Obsolete attribute
        /// makes every compiled reference to this property produce a warning.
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
        /// Falls back to string.Empty rather than the "&lt;Unknown&gt;" placeholder used by the
        /// other license-backed properties, so a binding shows nothing when there is no license
        /// service.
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
        /// <summary>
        /// Only stores the value and notifies. The setter itself triggers no reload of the template
        /// list.
        /// </summary>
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

        /// <summary>
        /// HandleSelectedTemplateItemChanged also reads this flag. While it is true, picking a
        /// downloadable template only clears the selection and starts nothing.
        /// </summary>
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

        /// <summary>
        /// A separate flag from IsDownloading, so template downloads and experience downloads can
        /// be shown independently.
        /// </summary>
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

        /// <summary>
        /// Same pattern as the download flags: a value only raises PropertyChanged when it differs
        /// from the current one.
        /// </summary>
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

        /// <summary>
        /// The old value is captured before the comparison. The typed IsEnabledChanged event fires
        /// after PropertyChanged, and only when the value really changes.
        /// </summary>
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

        /// <summary>
        /// HandleSelectedLastOpenedItemChanged receives both the previous and the new item before
        /// the view is notified, so it can act on the change before bindings refresh.
        /// </summary>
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
        /// Persists the chosen tab index and refreshes the experiences panel for some tabs. The
        /// method is virtual, so derived view models can add to or replace this behavior.
        /// </summary>
        protected virtual void HandleSelectedTabChanged(int oldValue, int newValue)
        {
            // Compared with the stored setting first, so SaveSettings runs only when the persisted
            // index actually differs. For example, if the settings already hold 2 and the tab
            // becomes 2, nothing is written.
            if (Properties.Settings.Default.SelectedTabXPPanel != newValue)
            {
                Properties.Settings.Default.SelectedTabXPPanel = newValue;
                SaveSettings();
            }

            // Only indices 1, 2 and 3 call RefreshExperiencesPanel. Index 0, or any other index,
            // just records the choice.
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
        /// Treats a selection as a click. The empty template raises the new-file command, the
        /// PowerPoint entry raises the import event, and any other template starts a download of
        /// its Link.
        /// </summary>
        protected virtual void HandleSelectedTemplateItemChanged(TemplateItem refOldValue, TemplateItem refNewValue)
        {
            // Disabled items and items that are still loading are ignored. Because the reset to
            // null below sits inside this check, those items also stay selected.
            if (refNewValue != null && refNewValue.IsEnabled && !refNewValue.IsLoading)
            {
                // The checks run in this order: EmptyTemplate, then ImportPPTTemplate, then any
                // other template. A subclass of either special type is therefore handled as that
                // type and never downloaded.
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

                // Clearing the selection makes the list behave like a row of buttons, so the same
                // item can be picked again. The nested assignment re-enters this handler with
                // null, which does nothing, and PropertyChanged for SelectedTemplateItem is then
                // raised twice while the value is null.
                SelectedTemplateItem = null;
            }
        }
        #endregion

        #region TemplateItems [Bindable Property]
        /// <summary>
        /// HandleTemplateItemsChanged gets both the old and new collection before the view is
        /// notified. Like the other collection setters, only a different instance counts as a
        /// change.
        /// </summary>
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
        /// <summary>
        /// A plain bindable flag. Setting it starts no network check.
        /// </summary>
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
        /// Re-sorts the projects right away, then writes the choice to settings. This always saves,
        /// because the setter has already filtered out assignments that change nothing.
        /// </summary>
        protected virtual void HandleIsAlphabeticallySortedChanged(bool refOldValue, bool refNewValue)
        {
            SortProjects(refNewValue);

            Properties.Settings.Default.IsAlpabeticallySorted = refNewValue;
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

        /// <summary>
        /// The option is stored by its ToString name. Renaming an enum member changes the text that
        /// gets written, and text saved earlier will no longer match the new name.
        /// </summary>
        protected virtual void HandleMarketPlaceSortingChanged(MarketPlaceSortingOption refOldValue, MarketPlaceSortingOption refNewValue)
        {
            SortMarketPlaceProjects(refNewValue);

            Properties.Settings.Default.MarketPlaceSortingOption = refNewValue.ToString();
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
        /// The All flag for the main list. Turning it on shows every item and clears the four
        /// specific filters; turning it off does nothing.
        /// </summary>
        protected virtual void HandleIsFilterAllCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                if (LastOpenedItems != null)
                {
                    // Visibility is reset directly here because the IsFilterAllChecked setter
                    // never calls Filter() itself.
                    foreach (RecentProjectItem refItem in LastOpenedItems)
                    {
                        refItem.IsHidden = false;
                    }
                }
                // Each flag is cleared through its setter, which calls Filter() only if that flag
                // was actually set, and their handlers ignore false, so nothing recurses back into
                // All. Example: with OnThisComputer and InTheCloud both on, checking All unhides
                // everything and runs Filter() twice.
                IsFilterOnThisComputerChecked = false;
                IsFilterInTheCloudChecked = false;
                IsFilterToBeDownloadedChecked = false;
                IsFilterToBePublishedChecked = false;
            }
        }
        #endregion

        #region IsFilterOnThisComputerChecked [Bindable Property]
        protected bool m_refIsFilterOnThisComputerChecked;

        /// <summary>
        /// Order in the setter: store, run the hook (which may clear All), raise PropertyChanged,
        /// then call Filter(). Filter() therefore sees the final state of every flag.
        /// </summary>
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
                    m_refIsFilterOnThisComputerChecked = value;
                    HandleIsFilterOnThisComputerCheckedChanged(refOldValue, m_refIsFilterOnThisComputerChecked);
                    NotifyPropertyChanged("IsFilterOnThisComputerChecked");

                    Filter();
                }
            }
        }

        /// <summary>
        /// Checking a specific filter unchecks All, but unchecking it never turns All back on.
        /// Clearing the last specific filter leaves no filter checked at all.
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

        protected virtual void HandleIsFilterInTheCloudCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsFilterAllChecked = false;
            }
        }
        #endregion

        /// <summary>
        /// These flags are the backing state for the filter properties in the Filters region below,
        /// each paired with a setter that reruns Filter, FilterShared or FilterMarketPlace.
        /// </summary>
        protected bool m_refIsFilterToBeDownloadedChecked;
        protected bool m_refIsFilterToBePublishedChecked;

        protected bool m_refIsSharedFilterAllChecked;
        protected bool m_refIsSharedFilterOnThisComputerChecked;
        protected bool m_refIsSharedFilterInTheCloudChecked;
        protected bool m_refIsSharedFilterToBeDownloadedChecked;
        protected bool m_refIsSharedFilterToBePublishedChecked;

        #region MarketPlace Filters [Bindable Property]

        /// <summary>
        /// One flag per marketplace filter. The first three form a price group, and the rest are
        /// independent platform toggles.
        /// </summary>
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

        /// <summary>
        /// The size of the project buttons as a percentage of XP_INITIAL_WIDTH and
        /// XP_INITIAL_HEIGHT; 100 gives the initial size.
        /// </summary>
        protected double m_refSize;

        protected bool m_refIsIntegrationServer;

        #region Filters

        public bool IsFilterToBeDownloadedChecked
        {
            get
            {
                return m_refIsFilterToBeDownloadedChecked;
            }
            set
            {
                bool refOldValue = m_refIsFilterToBeDownloadedChecked;
                if (m_refIsFilterToBeDownloadedChecked != value)
                {
                    m_refIsFilterToBeDownloadedChecked = value;
                    HandleIsFilterToBeDownloadedCheckedChanged(refOldValue, m_refIsFilterToBeDownloadedChecked);
                    NotifyPropertyChanged("IsFilterToBeDownloadedChecked");
                    Filter();
                }
            }
        }

        /// <summary>
        /// The download and publish filters exclude each other as well as All. Checking
        /// ToBeDownloaded while ToBePublished is on clears it through its setter, which runs
        /// Filter() once; this setter then runs Filter() again.
        /// </summary>
        protected virtual void HandleIsFilterToBeDownloadedCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsFilterAllChecked = false;
                IsFilterToBePublishedChecked = false;
            }
        }

        public bool IsFilterToBePublishedChecked
        {
            get
            {
                return m_refIsFilterToBePublishedChecked;
            }
            set
            {
                bool refOldValue = m_refIsFilterToBePublishedChecked;
                if (m_refIsFilterToBePublishedChecked != value)
                {
                    m_refIsFilterToBePublishedChecked = value;
                    HandleIsFilterToBePublishedCheckedChanged(refOldValue, m_refIsFilterToBePublishedChecked);
                    NotifyPropertyChanged("IsFilterToBePublishedChecked");
                    Filter();
                }
            }
        }

        /// <summary>
        /// The mirror of the handler above: checking ToBePublished clears All and ToBeDownloaded,
        /// each through its own setter.
        /// </summary>
        protected virtual void HandleIsFilterToBePublishedCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsFilterAllChecked = false;
                IsFilterToBeDownloadedChecked = false;
            }
        }


        /// <summary>
        /// The All flag for the shared list, with the same rules as IsFilterAllChecked. The
        /// specific shared filters call FilterShared() instead of Filter().
        /// </summary>
        public bool IsSharedFilterAllChecked
        {
            get
            {
                return m_refIsSharedFilterAllChecked;
            }
            set
            {
                bool refOldValue = m_refIsSharedFilterAllChecked;
                if (m_refIsSharedFilterAllChecked != value)
                {
                    m_refIsSharedFilterAllChecked = value;
                    HandleIsSharedFilterAllCheckedChanged(refOldValue, m_refIsSharedFilterAllChecked);
                    NotifyPropertyChanged("IsSharedFilterAllChecked");
                }
            }
        }

        protected virtual void HandleIsSharedFilterAllCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                // Like the main All filter, this clears IsHidden on every item in LastOpenedItems,
                // whether the item is shared or not.
                if (LastOpenedItems != null)
                {
                    foreach (RecentProjectItem item in LastOpenedItems)
                    {
                        item.IsHidden = false;
                    }
                }
                IsSharedFilterOnThisComputerChecked = false;
                IsSharedFilterInTheCloudChecked = false;
                IsSharedFilterToBeDownloadedChecked = false;
                IsSharedFilterToBePublishedChecked = false;
            }
        }

        public bool IsSharedFilterOnThisComputerChecked
        {
            get
            {
                return m_refIsSharedFilterOnThisComputerChecked;
            }
            set
            {
                bool refOldValue = m_refIsSharedFilterOnThisComputerChecked;
                if (m_refIsSharedFilterOnThisComputerChecked != value)
                {
                    m_refIsSharedFilterOnThisComputerChecked = value;
                    HandleIsSharedFilterOnThisComputerCheckedChanged(refOldValue, m_refIsSharedFilterOnThisComputerChecked);
                    NotifyPropertyChanged("IsSharedFilterOnThisComputerChecked");
                    FilterShared();
                }
            }
        }

        /// <summary>
        /// Checking this shared filter clears only the shared All flag. The main list's flags are
        /// not affected.
        /// </summary>
        protected virtual void HandleIsSharedFilterOnThisComputerCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsSharedFilterAllChecked = false;
            }
        }

        public bool IsSharedFilterInTheCloudChecked
        {
            get
            {
                return m_refIsSharedFilterInTheCloudChecked;
            }
            set
            {
                bool refOldValue = m_refIsSharedFilterInTheCloudChecked;
                if (m_refIsSharedFilterInTheCloudChecked != value)
                {
                    m_refIsSharedFilterInTheCloudChecked = value;
                    HandleIsSharedFilterInTheCloudCheckedChanged(refOldValue, m_refIsSharedFilterInTheCloudChecked);
                    NotifyPropertyChanged("IsSharedFilterInTheCloudChecked");
                    FilterShared();
                }
            }
        }

        protected virtual void HandleIsSharedFilterInTheCloudCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsSharedFilterAllChecked = false;
            }
        }

        public bool IsSharedFilterToBeDownloadedChecked
        {
            get
            {
                return m_refIsSharedFilterToBeDownloadedChecked;
            }
            set
            {
                bool refOldValue = m_refIsSharedFilterToBeDownloadedChecked;
                if (m_refIsSharedFilterToBeDownloadedChecked != value)
                {
                    m_refIsSharedFilterToBeDownloadedChecked = value;
                    HandleIsSharedFilterToBeDownloadedCheckedChanged(refOldValue, m_refIsSharedFilterToBeDownloadedChecked);
                    NotifyPropertyChanged("IsSharedFilterToBeDownloadedChecked");
                    FilterShared();
                }
            }
        }

        /// <summary>
        /// The shared download and publish filters exclude each other in the same way as the main
        /// pair.
        /// </summary>
        protected virtual void HandleIsSharedFilterToBeDownloadedCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsSharedFilterAllChecked = false;
                IsSharedFilterToBePublishedChecked = false;
            }
        }

        public bool IsSharedFilterToBePublishedChecked
        {
            get
            {
                return m_refIsSharedFilterToBePublishedChecked;
            }
            set
            {
                bool refOldValue = m_refIsSharedFilterToBePublishedChecked;
                if (m_refIsSharedFilterToBePublishedChecked != value)
                {
                    m_refIsSharedFilterToBePublishedChecked = value;
                    HandleIsSharedFilterToBePublishedCheckedChanged(refOldValue, m_refIsSharedFilterToBePublishedChecked);
                    NotifyPropertyChanged("IsSharedFilterToBePublishedChecked");
                    FilterShared();
                }
            }
        }

        protected virtual void HandleIsSharedFilterToBePublishedCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsSharedFilterAllChecked = false;
                IsSharedFilterToBeDownloadedChecked = false;
            }
        }

        public bool IsMarketPlaceFilterFreeChecked
        {
            get
            {
                return m_refIsMarketPlaceFilterFreeChecked;
            }
            set
            {
                bool refOldValue = m_refIsMarketPlaceFilterFreeChecked;
                if (m_refIsMarketPlaceFilterFreeChecked != value)
                {
                    m_refIsMarketPlaceFilterFreeChecked = value;
                    HandleIsMarketPlaceFilterFreeCheckedChanged(refOldValue, m_refIsMarketPlaceFilterFreeChecked);
                    NotifyPropertyChanged("IsMarketPlaceFilterFreeChecked");
                    FilterMarketPlace();
                }
            }
        }

        /// <summary>
        /// Free, Purchased and Premium form a one-of-three group: checking one clears the other
        /// two. Unchecking the current one leaves all three off when FilterMarketPlace runs.
        /// </summary>
        protected virtual void HandleIsMarketPlaceFilterFreeCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsMarketPlaceFilterPurchasedChecked = false;
                IsMarketPlaceFilterPremiumChecked = false;
            }
        }

        public bool IsMarketPlaceFilterPurchasedChecked
        {
            get
            {
                return m_refIsMarketPlaceFilterPurchasedChecked;
            }
            set
            {
                bool refOldValue = m_refIsMarketPlaceFilterPurchasedChecked;
                if (m_refIsMarketPlaceFilterPurchasedChecked != value)
                {
                    m_refIsMarketPlaceFilterPurchasedChecked = value;
                    HandleIsMarketPlaceFilterPurchasedCheckedChanged(refOldValue, m_refIsMarketPlaceFilterPurchasedChecked);
                    NotifyPropertyChanged("IsMarketPlaceFilterPurchasedChecked");
                    FilterMarketPlace();
                }
            }
        }

        /// <summary>
        /// Same exclusion as Free: checking Purchased clears Free and Premium, and each cleared
        /// setter reruns FilterMarketPlace before this setter does.
        /// </summary>
        protected virtual void HandleIsMarketPlaceFilterPurchasedCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsMarketPlaceFilterFreeChecked = false;
                IsMarketPlaceFilterPremiumChecked = false;
            }
        }

        public bool IsMarketPlaceFilterPremiumChecked
        {
            get
            {
                return m_refIsMarketPlaceFilterPremiumChecked;
            }
            set
            {
                bool refOldValue = m_refIsMarketPlaceFilterPremiumChecked;
                if (m_refIsMarketPlaceFilterPremiumChecked != value)
                {
                    m_refIsMarketPlaceFilterPremiumChecked = value;
                    HandleIsMarketPlaceFilterPremiumCheckedChanged(refOldValue, m_refIsMarketPlaceFilterPremiumChecked);
                    NotifyPropertyChanged("IsMarketPlaceFilterPremiumChecked");
                    FilterMarketPlace();
                }
            }
        }

        /// <summary>
        /// Completes the price group. Checking Premium clears Free and Purchased.
        /// </summary>
        protected virtual void HandleIsMarketPlaceFilterPremiumCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsMarketPlaceFilterFreeChecked = false;
                IsMarketPlaceFilterPurchasedChecked = false;
            }
        }

        /// <summary>
        /// The platform filters are independent. Their hooks are empty, so any combination can be
        /// on, and each toggle only reruns FilterMarketPlace.
        /// </summary>
        public bool IsMarketPlaceFilterWindowsChecked
        {
            get
            {
                return m_refIsMarketPlaceFilterWindowsChecked;
            }
            set
            {
                bool refOldValue = m_refIsMarketPlaceFilterWindowsChecked;
                if (m_refIsMarketPlaceFilterWindowsChecked != value)
                {
                    m_refIsMarketPlaceFilterWindowsChecked = value;
                    HandleIsMarketPlaceFilterWindowsCheckedChanged(refOldValue, m_refIsMarketPlaceFilterWindowsChecked);
                    NotifyPropertyChanged("IsMarketPlaceFilterWindowsChecked");
                    FilterMarketPlace();
                }
            }
        }

        /// <summary>
        /// An empty virtual hook, kept so derived view models can react to this toggle without
        /// overriding the setter.
        /// </summary>
        protected virtual void HandleIsMarketPlaceFilterWindowsCheckedChanged(bool refOldValue, bool refNewValue)
        {
        }

        public bool IsMarketPlaceFilterIpadChecked
        {
            get
            {
                return m_refIsMarketPlaceFilterIpadChecked;
            }
            set
            {
                bool refOldValue = m_refIsMarketPlaceFilterIpadChecked;
                if (m_refIsMarketPlaceFilterIpadChecked != value)
                {
                    m_refIsMarketPlaceFilterIpadChecked = value;
                    HandleIsMarketPlaceFilterIpadCheckedChanged(refOldValue, m_refIsMarketPlaceFilterIpadChecked);
                    NotifyPropertyChanged("IsMarketPlaceFilterIpadChecked");
                    FilterMarketPlace();
                }
            }
        }

        protected virtual void HandleIsMarketPlaceFilterIpadCheckedChanged(bool refOldValue, bool refNewValue)
        {
        }

        public bool IsMarketPlaceFilterAndroidChecked
        {
            get
            {
                return m_refIsMarketPlaceFilterAndroidChecked;
            }
            set
            {
                bool refOldValue = m_refIsMarketPlaceFilterAndroidChecked;
                if (m_refIsMarketPlaceFilterAndroidChecked != value)
                {
                    m_refIsMarketPlaceFilterAndroidChecked = value;
                    HandleIsMarketPlaceFilterAndroidCheckedChanged(refOldValue, m_refIsMarketPlaceFilterAndroidChecked);
                    NotifyPropertyChanged("IsMarketPlaceFilterAndroidChecked");
                    FilterMarketPlace();
                }
            }
        }

        protected virtual void HandleIsMarketPlaceFilterAndroidCheckedChanged(bool refOldValue, bool refNewValue)
        {
        }

        public bool IsMarketPlaceFilterChromeChecked
        {
            get
            {
                return m_refIsMarketPlaceFilterChromeChecked;
            }
            set
            {
                bool refOldValue = m_refIsMarketPlaceFilterChromeChecked;
                if (m_refIsMarketPlaceFilterChromeChecked != value)
                {
                    m_refIsMarketPlaceFilterChromeChecked = value;
                    HandleIsMarketPlaceFilterChromeCheckedChanged(refOldValue, m_refIsMarketPlaceFilterChromeChecked);
                    NotifyPropertyChanged("IsMarketPlaceFilterChromeChecked");
                    FilterMarketPlace();
                }
            }
        }

        protected virtual void HandleIsMarketPlaceFilterChromeCheckedChanged(bool refOldValue, bool refNewValue)
        {
        }

        public bool IsMarketPlaceFilterLGWebOSChecked
        {
            get
            {
                return m_refIsMarketPlaceFilterLGWebOSChecked;
            }
            set
            {
                bool refOldValue = m_refIsMarketPlaceFilterLGWebOSChecked;
                if (m_refIsMarketPlaceFilterLGWebOSChecked != value)
                {
                    m_refIsMarketPlaceFilterLGWebOSChecked = value;
                    HandleIsMarketPlaceFilterLGWebOSCheckedChanged(refOldValue, m_refIsMarketPlaceFilterLGWebOSChecked);
                    NotifyPropertyChanged("IsMarketPlaceFilterLGWebOSChecked");
                    FilterMarketPlace();
                }
            }
        }

        protected virtual void HandleIsMarketPlaceFilterLGWebOSCheckedChanged(bool refOldValue, bool refNewValue)
        {
        }

        public bool IsMarketPlaceFilterSSSPChecked
        {
            get
            {
                return m_refIsMarketPlaceFilterSSSPChecked;
            }
            set
            {
                bool refOldValue = m_refIsMarketPlaceFilterSSSPChecked;
                if (m_refIsMarketPlaceFilterSSSPChecked != value)
                {
                    m_refIsMarketPlaceFilterSSSPChecked = value;
                    HandleIsMarketPlaceFilterSSSPCheckedChanged(refOldValue, m_refIsMarketPlaceFilterSSSPChecked);
                    NotifyPropertyChanged("IsMarketPlaceFilterSSSPChecked");
                    FilterMarketPlace();
                }
            }
        }

        protected virtual void HandleIsMarketPlaceFilterSSSPCheckedChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region Cloud account information

        // Informations about connected user's account
        public LandeRa.TelveFenMCConfiguration MCConfiguration
        {
            get
            {
                return m_refMCConfiguration;
            }
            set
            {
                if (m_refMCConfiguration != value)
                {
                    m_refMCConfiguration = value;
                    NotifyPropertyChanged("MCConfiguration");
                }
            }
        }

        /// <summary>
        /// Stores the count exactly as given. Only a different value raises PropertyChanged.
        /// </summary>
        public int CloudMyXPNumber
        {
            get
            {
                return m_refCloudMyXPNumber;
            }
            set
            {
                int tempOldValue = m_refCloudMyXPNumber;
                if (tempOldValue != value)
                {
                    m_refCloudMyXPNumber = value;
                    NotifyPropertyChanged("CloudMyXPNumber");
                }
            }
        }

        public int CloudSharedWithMeXPNumber
        {
            get
            {
                return m_refCloudSharedWithMeXPNumber;
            }
            set
            {
                int tempOldValue = m_refCloudSharedWithMeXPNumber;
                if (tempOldValue != value)
                {
                    m_refCloudSharedWithMeXPNumber = value;
                    NotifyPropertyChanged("CloudSharedWithMeXPNumber");
                }
            }
        }

        public int CloudMarketPlaceNumber
        {
            get
            {
                return m_refCloudMarketPlaceNumber;
            }
            set
            {
                int tempOldValue = m_refCloudMarketPlaceNumber;
                if (tempOldValue != value)
                {
                    m_refCloudMarketPlaceNumber = value;
                    NotifyPropertyChanged("CloudMarketPlaceNumber");
                }
            }
        }

        #endregion

        // Download info

        public string ExperienceNameToBeDownloaded
        {
            get
            {
                return m_refExperienceNameToBeDownloaded;
            }
            set
            {
                if (m_refExperienceNameToBeDownloaded != value)
                {
                    m_refExperienceNameToBeDownloaded = value;
                    NotifyPropertyChanged("ExperienceNameToBeDownloaded");
                }
            }
        }

        public string ExperienceNameToBeUploaded
        {
            get
            {
                return m_refExperienceNameToBeUploaded;
            }
            set
            {
                if (m_refExperienceNameToBeUploaded != value)
                {
                    m_refExperienceNameToBeUploaded = value;
                    NotifyPropertyChanged("ExperienceNameToBeUploaded");
                }
            }
        }

        // Cloud account information

        public string StorageForUpload
        {
            get
            {
                return m_refStorageForUpload;
            }
            set
            {
                if (m_refStorageForUpload != value)
                {
                    m_refStorageForUpload = value;
                    NotifyPropertyChanged("StorageForUpload");
                }
            }
        }

        public string MCBox
        {
            get
            {
                return m_refMCBox;
            }
            set
            {
                if (m_refMCBox != value)
                {
                    m_refMCBox = value;
                    NotifyPropertyChanged("MCBox");
                }
            }
        }



        /// <summary>
        /// Shares HandleLastOpenedItemsChanged with LastOpenedItems. Assigning this collection also
        /// rebuilds MyExperiencesItems, SharedWithMeItems and MarketPlaceItems from it and hooks
        /// its ItemAdded and ItemRemoved events, so whichever of the two was assigned last decides
        /// what the category lists hold.
        /// </summary>
        public IFWObservableCollection<RecentProjectItem> ExperiencesOnMC
        {
            get
            {
                return m_refExperiencesOnMC;
            }
            set
            {
                IFWObservableCollection<RecentProjectItem> refOldValue = m_refExperiencesOnMC;
                if (m_refExperiencesOnMC != value)
                {
                    m_refExperiencesOnMC = value;
                    // The old value passed here is the previous ExperiencesOnMC, so only that
                    // collection is detached. The subscriptions on LastOpenedItems are left in
                    // place.
                    HandleLastOpenedItemsChanged(refOldValue, m_refExperiencesOnMC);
                    NotifyPropertyChanged("ExperiencesOnMC");
                }
            }
        }

        public bool IgnoreTab
        {
            get
            {
                return m_refIgnoreTab;
            }
            set
            {
                if (m_refIgnoreTab != value)
                {
                    m_refIgnoreTab = value;
                    NotifyPropertyChanged("IgnoreTab");
                }
            }
        }

        /// <summary>
        /// Exposes a cursor for the view to bind to. As with the other bindable properties, only a
        /// different Cursor instance raises PropertyChanged.
        /// </summary>
        public Cursor CurrentCursor
        {
            get
            {
                return m_refCurrentCursor;
            }
            set
            {
                if (m_refCurrentCursor != value)
                {
                    m_refCurrentCursor = value;
                    NotifyPropertyChanged("CurrentCursor");
                }
            }
        }

        // Min and Max size of XP buttons
        public int MinSize
        {
            // One end of the size range. ComputeButtonMargin uses MinSize and MaxSize to map a
            // size onto a left margin between 5 and 30.
            get
            {
                return m_refMinSize;
            }
            set
            {
                if (m_refMinSize != value)
                {
                    m_refMinSize = value;
                    NotifyPropertyChanged("MinSize");
                }
            }
        }

        public int MaxSize
        {
            get
            {
                return m_refMaxSize;
            }
            set
            {
                if (m_refMaxSize != value)
                {
                    m_refMaxSize = value;
                    NotifyPropertyChanged("MaxSize");
                }
            }
        }


        // Size of XP buttons
        public double Size
        {
            // Changing the size rescales every current project and template item and saves the
            // value. Items added later are not touched by this setter.
            get
            {
                return m_refSize;
            }
            set
            {
                double refOldValue = m_refSize;
                if (m_refSize != value)
                {
                    m_refSize = value;
                    HandleSizeChanged(refOldValue, m_refSize);
                    NotifyPropertyChanged("Size");
                }
            }
        }

        /// <summary>
        /// Persists the new size, then rescales every recent project item and template item in
        /// place. The values are truncated to whole numbers.
        /// </summary>
        protected void HandleSizeChanged(double oldValue, double newValue)
        {
            // Set the user preference
            Presentation.Common.Properties.Settings.Default.XPRectangleSize = newValue;
            // Saved on every change that reaches this handler, so each distinct value assigned to
            // Size writes the settings once.
            SaveSettings();

            // Update the experience's sizes and buttonMargin
            if (LastOpenedItems != null)
            {
                foreach (RecentProjectItem item in LastOpenedItems)
                {
                    // Width and height scale by newValue as a percentage and are truncated by the
                    // int cast. For example, if XP_INITIAL_WIDTH were 250, a newValue of 75 gives
                    // 187.5, stored as 187.
                    item.Width = (int)(XP_INITIAL_WIDTH * (newValue / 100));
                    item.Height = (int)(XP_INITIAL_HEIGHT * (newValue / 100));
                    item.ButtonMargin = ComputeButtonMargin(newValue);
                }
            }
            // Update template sample's sizes and buttonMargin
            if (TemplateItems != null && TemplateItems.Items != null)
            {
                // Templates get the same scaling but keep their margin; ButtonMargin is only set
                // on recent project items.
                foreach (TemplateItem item in TemplateItems.Items)
                {
                    item.Width = (int)(XP_INITIAL_WIDTH * (newValue / 100));
                    item.Height = (int)(XP_INITIAL_HEIGHT * (newValue / 100));
                }
            }
        }

        /// <summary>
        /// Maps a size onto a left margin between 5 and 30, rising linearly from MinSize to MaxSize
        /// and clamped at both ends. If the range is too narrow to form a step, the result is 5.
        /// </summary>
        private Thickness ComputeButtonMargin(double dSize)
        {
            // Linear interpolation to keep a 5 left margin when user experience has minimum size and a 30 left margin when user experience has maximum size
            double dPendingAverage = (MaxSize - MinSize) / (30 - 5);
            if (dPendingAverage != 0)
            {
                // With a step of 4 and MinSize 50: size 100 gives 5 + 50 / 4 = 17.5, cast to 17;
                // size 150 gives 30; size 40 gives 2.5, which is clamped to 5.
                double dMargin = 5 + ((dSize - MinSize) / dPendingAverage);
                if (dMargin >= 5 && dMargin <= 30)
                {
                    return new Thickness((int)dMargin, 0, 0, 0);
                }
                else if (dMargin < 5)
                {
                    return new Thickness(5, 0, 0, 0);
                }
                else if (dMargin > 30)
                {
                    return new Thickness(30, 0, 0, 0);
                }
            }

            // Reached when the step is 0, and also when dSize is NaN, because every comparison
            // above is false for NaN.
            return new Thickness(5, 0, 0, 0);
        }

        #region Is Integration server property

        /// <summary>
        /// Uses the same validate, hook, notify and raise sequence as IsVisible. Here the default
        /// validation accepts any value that differs from the current one.
        /// </summary>
        public bool IsIntegrationServer
        {
            get
            {
                return m_refIsIntegrationServer;
            }
            set
            {
                bool refOldValue = m_refIsIntegrationServer;
                if (ValidateIsIntegrationServerChange(refOldValue, value))
                {
                    m_refIsIntegrationServer = value;
                    HandleIsIntegrationServerChanged(refOldValue, m_refIsIntegrationServer);
                    NotifyPropertyChanged("IsIntegrationServer");
                    RaiseIsIntegrationServerChanged(refOldValue, m_refIsIntegrationServer);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsIntegrationServerChanged;

        protected void RaiseIsIntegrationServerChanged(bool refOldValue, bool refNewValue)
        {
            if (IsIntegrationServerChanged != null) IsIntegrationServerChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// The default rule accepts only real changes. An override could also refuse some changes,
        /// and the setter would then leave the value and notifications untouched.
        /// </summary>
        protected virtual bool ValidateIsIntegrationServerChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty by default. It runs before PropertyChanged and IsIntegrationServerChanged, so an
        /// override's work is done before listeners are told.
        /// </summary>
        protected virtual void HandleIsIntegrationServerChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        // Event handlers :

        public event EventHandler<IFWGenericEventArgs<object>> ImportFromPowerpointEvent;

        /// <summary>
        /// The argument is only wrapped in IFWGenericEventArgs and passed on.
        /// HandleSelectedTemplateItemChanged calls this with null.
        /// </summary>
        protected void RaiseImportFromPowerpoint(object objUnused)
        {
            if (ImportFromPowerpointEvent != null)
            {
                ImportFromPowerpointEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> FolderImportEvent;

        /// <summary>
        /// Same shape as the other Raise methods: it does nothing when no handler is attached, so
        /// raising it with no subscriber is harmless.
        /// </summary>
        protected void RaiseFolderImport(object objUnused)
        {
            if (FolderImportEvent != null)
            {
                FolderImportEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event FileOpenRequestedEventHandler FileOpenEvent;

        /// <summary>
        /// The optional flags default to false, so RaiseFileOpen(path) sends the path with all
        /// three flags off. The delegate receives the four values as parameters rather than inside
        /// an EventArgs object.
        /// </summary>
        protected void RaiseFileOpen(string filePath, bool forceReadOnly = false, bool isPlayOnly = false, bool isTemplate = false)
        {
            if (FileOpenEvent != null)
            {
                FileOpenEvent(filePath, forceReadOnly, isPlayOnly, isTemplate);
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> TemplateSampleDownloadCompleted;

        /// <summary>
        /// Lets the host learn that a template sample download has finished. Like the other events,
        /// nothing happens when no handler is attached.
        /// </summary>
        protected void RaiseTemplateSampleDownloadCompleted(object objUnused)
        {
            if (TemplateSampleDownloadCompleted != null)
            {
                TemplateSampleDownloadCompleted(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> FileNewEvent;

        /// <summary>
        /// Hands the new-file request to the host. The view model creates no document itself.
        /// </summary>
        protected void RaiseFileNew(object objUnused)
        {
            if (FileNewEvent != null)
            {
                FileNewEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> GettingStartedEvent;

        /// <summary>
        /// The host decides what happens next. This method only forwards the argument inside
        /// IFWGenericEventArgs, and does so only when a handler is attached.
        /// </summary>
        protected void RaiseGettingStartedEvent(object objUnused)
        {
            if (GettingStartedEvent != null)
            {
                GettingStartedEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }
    }
    #endregion
}
