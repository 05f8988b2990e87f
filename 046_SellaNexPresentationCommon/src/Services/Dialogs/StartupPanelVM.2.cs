using System;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Presentation.Common.WPFGraphics;
using SellaNex.Presentation.Common.DataProviders;
using SellaNex.Presentation.Common.Strings;
using System.Web;
using System.Windows.Threading;
using Microsoft.Surface.Presentation.Controls;
using IFWCore.Shell;
using LandeRa;
using SellaNex.Presentation.Common.DataEntities;
using SellaNex.Presentation.Common.Properties;
using Microsoft.Win32;
using SellaNex.Presentation.Common.WPFToolkitCopy;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    public partial class StartupPanelVM : IFWViewModel
    {
        #region Filters

        /// <summary>
        /// Setting this runs the change handler first, then the notification, then Filter().
        /// Turning it on clears the other local filters through their own setters, and each of
        /// those setters re-runs filtering, so one click can filter more than once.
        /// </summary>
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
        /// "To be downloaded" and "to be published" are mutually exclusive, and either one clears
        /// "all". Nothing happens when the value turns false, so unchecking can leave no filter
        /// selected.
        /// </summary>
        protected virtual void HandleIsFilterToBeDownloadedCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsFilterAllChecked = false;
                IsFilterToBePublishedChecked = false;
            }
        }

        /// <summary>
        /// This mirrors IsFilterToBeDownloadedChecked: handler, then notification, then Filter().
        /// </summary>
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
        /// This is the counterpart of the to-be-downloaded handler. Clearing the other flag makes
        /// that flag's setter run again, but its handler does nothing on false, so the calls do not
        /// recurse.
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
        /// Unlike the other shared filters, this setter never calls FilterShared(). Showing
        /// everything is done directly in the handler by unhiding each item.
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

        /// <summary>
        /// Items are unhidden before the specific filters are cleared. Each cleared filter calls
        /// FilterShared() with all flags off, and setting this property back to false from their
        /// handlers is a no-op because it is already true.
        /// </summary>
        protected virtual void HandleIsSharedFilterAllCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                // A null list is skipped, so the flags can be reset before any items are loaded.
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

        /// <summary>
        /// "On this computer" and "in the cloud" only clear "all", not each other, so both can be
        /// checked together.
        /// </summary>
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
        /// This only clears "all". "In the cloud" stays as it was.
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

        /// <summary>
        /// This only clears "all". "On this computer" stays as it was.
        /// </summary>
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
        /// "To be downloaded" and "to be published" exclude each other within the shared filters,
        /// and each also clears "all".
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

        /// <summary>
        /// This is the counterpart of the shared to-be-downloaded handler. The cross-clear stops
        /// after one step because handlers act only on true.
        /// </summary>
        protected virtual void HandleIsSharedFilterToBePublishedCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsSharedFilterAllChecked = false;
                IsSharedFilterToBeDownloadedChecked = false;
            }
        }

        /// <summary>
        /// Free, Purchased and Premium form one exclusive group. The platform filters below are
        /// independent toggles with empty handlers.
        /// </summary>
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
        /// Turning Free on clears the other two price filters. Each cleared setter also calls
        /// FilterMarketPlace().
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
        /// Turning Purchased on clears Free and Premium.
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
        /// Turning Premium on clears Free and Purchased.
        /// </summary>
        protected virtual void HandleIsMarketPlaceFilterPremiumCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                IsMarketPlaceFilterFreeChecked = false;
                IsMarketPlaceFilterPurchasedChecked = false;
            }
        }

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
        /// This handler is empty: platform filters do not exclude one another.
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
        /// This count is set from outside. The setter only notifies when the value differs, so
        /// assigning the same count raises no binding update.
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
        /// Size is a percentage of the initial tile size. For example, Size 150 makes every tile
        /// 1.5 times XP_INITIAL_WIDTH by 1.5 times XP_INITIAL_HEIGHT, truncated to whole pixels.
        /// </summary>
        protected void HandleSizeChanged(double oldValue, double newValue)
        {
            // Set the user preference
            Presentation.Common.Properties.Settings.Default.XPRectangleSize = newValue;
            // The preference is saved on every size change, so a slider drag writes the settings
            // once per distinct value.
            SaveSettings();

            // Update the experience's sizes and buttonMargin
            if (LastOpenedItems != null)
            {
                foreach (RecentProjectItem item in LastOpenedItems)
                {
                    // The size is divided by 100 as a double before multiplying, so values below
                    // 100 shrink tiles instead of truncating to zero. The int cast then drops any
                    // fractional pixel.
                    item.Width = (int)(XP_INITIAL_WIDTH * (newValue / 100));
                    item.Height = (int)(XP_INITIAL_HEIGHT * (newValue / 100));
                    // Only recent items get a margin. Template items below are resized but keep
                    // their margin.
                    item.ButtonMargin = ComputeButtonMargin(newValue);
                }
            }
            // Update template sample's sizes and buttonMargin
            if (TemplateItems != null && TemplateItems.Items != null)
            {
                foreach (TemplateItem item in TemplateItems.Items)
                {
                    item.Width = (int)(XP_INITIAL_WIDTH * (newValue / 100));
                    item.Height = (int)(XP_INITIAL_HEIGHT * (newValue / 100));
                }
            }
        }

        /// <summary>
        /// This maps tile size to a left margin between 5 and 30, clamped at both ends.
        /// </summary>
        private Thickness ComputeButtonMargin(double dSize)
        {
            // Linear interpolation to keep a 5 left margin when user experience has minimum size and a 30 left margin when user experience has maximum size
            double dPendingAverage = (MaxSize - MinSize) / (30 - 5);
            // A zero slope, which comes from a range under 25 or equal bounds, would make the next
            // division yield infinity or NaN, so it falls through to the minimum margin.
            if (dPendingAverage != 0)
            {
                // The result can land outside 5 to 30 when Size is outside MinSize to MaxSize, or
                // because the slope was truncated. The branches below clamp it.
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

            // This is reached only when the slope is zero. A NaN margin fails every comparison
            // above, but it can only come from a zero slope, which never enters that block.
            return new Thickness(5, 0, 0, 0);
        }

        #region Is Integration server property

        /// <summary>
        /// Whether a change is accepted depends on ValidateIsIntegrationServerChange, which
        /// subclasses may override. The field is set, then the handler runs, then the binding is
        /// notified, and the typed event is raised last, so listeners see the new value.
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
        /// By default only a real change is accepted, which keeps redundant assignments from
        /// raising events.
        /// </summary>
        protected virtual bool ValidateIsIntegrationServerChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsIntegrationServerChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        // Event handlers :

        public event EventHandler<IFWGenericEventArgs<object>> ImportFromPowerpointEvent;

        /// <summary>
        /// The argument is passed through to subscribers unchanged. If nobody subscribes, the
        /// request is silently dropped.
        /// </summary>
        protected void RaiseImportFromPowerpoint(object objUnused)
        {
            if (ImportFromPowerpointEvent != null)
            {
                ImportFromPowerpointEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> FolderImportEvent;

        protected void RaiseFolderImport(object objUnused)
        {
            if (FolderImportEvent != null)
            {
                FolderImportEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event FileOpenRequestedEventHandler FileOpenEvent;

        /// <summary>
        /// The optional flags default to a normal editable open. Callers pass true only for
        /// read-only, play-only or template opens, and the flags are forwarded positionally in that
        /// order.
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
        /// This is raised with no payload meaning. Subscribers use it only as a signal that the
        /// template sample download finished.
        /// </summary>
        protected void RaiseTemplateSampleDownloadCompleted(object objUnused)
        {
            if (TemplateSampleDownloadCompleted != null)
            {
                TemplateSampleDownloadCompleted(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> FileNewEvent;

        protected void RaiseFileNew(object objUnused)
        {
            if (FileNewEvent != null)
            {
                FileNewEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> GettingStartedEvent;

        /// <summary>
        /// As with the other raise methods, this does nothing when there are no subscribers.
        /// </summary>
        protected void RaiseGettingStartedEvent(object objUnused)
        {
            if (GettingStartedEvent != null)
            {
                GettingStartedEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }
    }
}
