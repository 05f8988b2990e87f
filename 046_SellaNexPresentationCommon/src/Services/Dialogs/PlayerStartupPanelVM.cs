/*
 * Holds the player-side startup panel view model, a shared in-memory cache of experience
 * snapshots, and a blank template item. The view model restores the selected tab from user
 * settings in its constructor, after a visibility change and after experiences have been
 * retrieved. Each restore raises a guard flag so the tab-change handler still writes the value to
 * settings but skips refreshing the experiences panel. Its commands hand work to base-class
 * events, resolved services, a modal About window or an external process. The snapshot cache is
 * one lazily created instance keyed by experience id, and it keeps only the image with the newest
 * timestamp.
 */
using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Controls;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Network.Services;
using SellaNex.Helpers;
using System.Windows;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    /// <summary>
    /// View model of <see cref="PlayerStartupPanel"/>
    /// </summary>
    public class PlayerStartupPanelVM : StartupPanelVM
    {
        #region Fields

        /// <summary>
        /// Set to true while the code itself assigns SelectedTab from settings, and reset to false
        /// straight after, so HandleSelectedTabChanged refreshes the experiences panel only for
        /// other changes.
        /// </summary>
        protected bool m_bIgnoreSelectedTabChanges;

        /// <summary>
        /// All five commands are created once in the constructor and exposed through the virtual
        /// read-only properties below for binding.
        /// </summary>
        protected IFWDelegateCommand m_cmdCloseStartupWindowCommand;
        protected IFWDelegateCommand m_cmdOpenAboutDialogCommand;
        protected IFWDelegateCommand m_cmdCheckForUpdatesCommand;
        protected IFWDelegateCommand m_cmdOpenLicenseKeyCommand;
        protected IFWDelegateCommand m_cmdShowDesignInspirationCommand;

        /// <summary>
        /// Replaced, together with its view model, each time the About command runs.
        /// </summary>
        private AboutWindow m_refAboutWindow;
        private AboutPanelVM m_refAboutWindowVM;
        #endregion


        #region Properties

        /// <summary>
        /// Gets a command that close the startup window which contains this view model.
        /// </summary>
        public virtual IFWDelegateCommand CloseStartupWindowCommand { get { return m_cmdCloseStartupWindowCommand; } }

        /// <summary>
        /// Gets a command that Open AboutDialog
        /// </summary>
        public virtual IFWDelegateCommand OpenAboutDialogCommand { get { return m_cmdOpenAboutDialogCommand; } }

        /// <summary>
        /// Gets a command that checks for new updates on the network.
        /// </summary>
        public virtual IFWDelegateCommand CheckForUpdatesCommand { get { return m_cmdCheckForUpdatesCommand; } }

        /// <summary>
        /// Gets a command that calls the license key page.
        /// </summary>
        public virtual IFWDelegateCommand OpenLicenseKeyCommand { get { return m_cmdOpenLicenseKeyCommand; } }

        /// <summary>
        /// Gets a command that starts an external process for a fixed web address and logs any
        /// failure.
        /// </summary>
        public virtual IFWDelegateCommand ShowDesignInspirationCommand { get { return m_cmdShowDesignInspirationCommand; } }
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance container <see cref="PlayerStartupPanelVM" />
        /// </summary>
        /// <param name="refServicesLocator">services locator</param>
        public PlayerStartupPanelVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Replaces the inherited texts for the two cases in which an experience cannot be
            // opened here.
            FREE_UNAVAILABLE_MESSAGE = "This experience was created by the Free Edition of Composer. Player cannot run Free Edition experiences.";
            SUPERIOR_VERSION_UNAVAILABLE_MESSAGE = "Your installation of Player is older than the version of Composer used to create this experience. You must first update Player to run it.";
            // A stored value of -1 means no tab has been saved yet, so the computed default is
            // used instead.
            m_bIgnoreSelectedTabChanges = true;
            if (Properties.Settings.Default.SelectedTabXPPanel == -1)
            {
                SelectedTab = GetDefaultSelectedTab();
            }
            else
            {
                SelectedTab = Properties.Settings.Default.SelectedTabXPPanel; // remember selected tab in settings.
            }

            m_bIgnoreSelectedTabChanges = false;

            // Alternate downloads are switched off, and ExecutePostDownloadProcessing below
            // likewise returns the downloaded path unchanged.
            m_bDownloadAlternate = false;

            // creates command which close window
            m_cmdCloseStartupWindowCommand = new IFWDelegateCommand(ExecuteCloseStartupWindowCommand);
            m_cmdCheckForUpdatesCommand = new IFWDelegateCommand(ExecuteCheckForUpdatesCommand);
            m_cmdOpenLicenseKeyCommand = new IFWDelegateCommand(ExecuteOpenLicenseKeyCommand);
            m_cmdOpenAboutDialogCommand = new IFWDelegateCommand(ExecuteOpenAboutDialogCommand);

            m_cmdShowDesignInspirationCommand = new IFWDelegateCommand(ExecuteShowDesignInspirationCommand);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks for updates from the network.
        /// </summary>
        protected void ExecuteCheckForUpdatesCommand(object objArguments)
        {
            // Nothing happens when there is no locator. When no update service is registered, a
            // message box with error code 10004's title, message and an information icon is shown
            // instead.
            if (ServicesLocator != null)
            {
                if (ServicesLocator.HasService<IIFWAutoUpdateService>())
                {
                    IIFWAutoUpdateService service = ServicesLocator.Resolve<IIFWAutoUpdateService>();
                    if (service != null)
                        service.CheckUpdate(true);
                }
                else
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox(ErrorRessourcesHelper.GetTitle(TelveFenErrorCode.Code_10004, ErrorRessourcesHelper.ApplicationEnum.Player),
                        ErrorRessourcesHelper.GetMessage(TelveFenErrorCode.Code_10004, ErrorRessourcesHelper.ApplicationEnum.Player), "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png");
            }
        }

        /// <summary>
        /// Raises the license-key event with a null argument and leaves opening the page to its
        /// handler.
        /// </summary>
        protected void ExecuteOpenLicenseKeyCommand(object objArguments)
        {
            RaiseOpenLicenseKey(null);
        }

        /// <summary>
        /// Closes this window
        /// </summary>
        protected void ExecuteCloseStartupWindowCommand(object objArguments)
        {
            RaiseCloseStartupWindow(null);
        }

        /// <summary>
        /// Builds a new About window on every call, gives it a view model that also receives this
        /// instance, and shows it modally, so the call returns only after the window closes.
        /// </summary>
        protected void ExecuteOpenAboutDialogCommand(object objArguments)
        {
            m_refAboutWindow = new AboutWindow(this);
            m_refAboutWindowVM = new AboutPanelVM(m_refAboutWindow, this);
            m_refAboutWindow.DataContext = m_refAboutWindowVM;
            m_refAboutWindow.ShowDialog();
        }


        /// <summary>
        /// Any exception from starting the process, such as no handler for the address, is logged
        /// at high priority and not rethrown.
        /// </summary>
        protected void ExecuteShowDesignInspirationCommand(object objArguments)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/in-action/samples-for-your-business/");
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, ex.Message, IFWLogPriority.High);
            }
        }
        #endregion

        #region StartupPanelVM Members

        /// <summary>
        /// Handles <see cref="StartupPanelVM.SelectedTab"/> property changes.
        /// </summary>
        /// <param name="oldValue">old selected tab</param>
        /// <param name="newValue">new selected tab</param>
        protected override void HandleSelectedTabChanged(int oldValue, int newValue)
        {
            // Saves only when the value differs, so restoring the tab already stored causes no
            // write. For example, with 1 in settings, setting the tab to 1 skips SaveSettings.
            if (Properties.Settings.Default.SelectedTabXPPanel != newValue)
            {
                Properties.Settings.Default.SelectedTabXPPanel = newValue;
                SaveSettings();
            }
            // Tab changes made by the restore code are saved above but do not trigger a refresh.
            if (!m_bIgnoreSelectedTabChanges)
            {
                RefreshExperiencesPanel();
            }
        }

        /// <summary>
        /// After the base handling, reapplies the stored or default tab with refreshing suppressed.
        /// </summary>
        protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsVisibleChanged(refOldValue, refNewValue);

            m_bIgnoreSelectedTabChanges = true;

            if (Properties.Settings.Default.SelectedTabXPPanel == -1)
            {
                SelectedTab = GetDefaultSelectedTab();
            }
            else
            {
                SelectedTab = Properties.Settings.Default.SelectedTabXPPanel; // remember selected tab in settings.
            }

            m_bIgnoreSelectedTabChanges = false;
        }

        /// <summary>
        /// Once the base refresh has run, a registered player agent manager is told to update its
        /// license. Failures are logged so they do not break the refresh.
        /// </summary>
        protected override void RefreshLicense()
        {
            base.RefreshLicense();
            if (ServicesLocator.HasService<IPlayerAgentManager>())
            {
                try
                {
                    // this is required because license may have changed (and we need to refresh)
                    ServicesLocator.Resolve<IPlayerAgentManager>().UpdateLicense();
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to contact Player Agent !", ex, IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Unless IgnoreTab is set, reapplies the tab once retrieval has finished. With -1 stored,
        /// GetDefaultSelectedTab then sees the experience counts as they stand after retrieval.
        /// </summary>
        protected override void OnRetreveExperiencesRunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            base.OnRetreveExperiencesRunWorkerCompleted(sender, e);
            
            if (!IgnoreTab)
            {
                m_bIgnoreSelectedTabChanges = true;
                if (Properties.Settings.Default.SelectedTabXPPanel == -1)
                {
                    SelectedTab = GetDefaultSelectedTab();
                }
                else
                {
                    SelectedTab = Properties.Settings.Default.SelectedTabXPPanel;
                }
                m_bIgnoreSelectedTabChanges = false;
            }
        }

        /// <summary>
        /// Play-only items go to a session temp subdirectory named Download. All other items go to
        /// a subfolder of the public documents directory.
        /// </summary>
        protected override string GetDownloadDirectoryPath(RecentProjectItem refRecentProjectItem)
        {
            if (refRecentProjectItem.IsPlayOnly)
            {
                // We save temporary player only experiences in a specific temp subdirectory for Player Agent caching requirements.
                return IO.IFWFileHelper.GetSessionTempDirectory("Download");
            }
            else
            {
                return IO.IFWFileHelper.GetPublicDocumentsDirectory("TelveFen");
            }
        }

        /// <summary>
        /// Returns the path unchanged, so downloads need no further processing here.
        /// </summary>
        protected override string ExecutePostDownloadProcessing(string strTempIFXPath)
        {
            // no "alternate" version between player an editor anymore
            return strTempIFXPath;
        }

        /// <summary>
        /// Tab 0 holds the user's own experiences and tab 1 those shared with them. For example,
        /// My=3 and Shared=2 lets IsLastCloudExperienceShared decide; My=0 and Shared=5 gives 1;
        /// both 0 gives 0. Counts at or below zero count as none.
        /// </summary>
        public override int GetDefaultSelectedTab()
        {
            //= if both cloud my X and Share are present => show last created one
            //= if there are present only one : show it

            if ((CloudMyXPNumber > 0) && (CloudSharedWithMeXPNumber > 0))
            {
                // show the last created one
                if (IsLastCloudExperienceShared())
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else if ((CloudMyXPNumber > 0) && (CloudSharedWithMeXPNumber <= 0))
            {
                // Only "My XPs"
                return 0;
            }
            else if ((CloudMyXPNumber <= 0) && (CloudSharedWithMeXPNumber > 0))
            {
                // Only XPs "Shared with me"
                return 1;
            }
            else
            {
                // Standard: "My XPs"
                return 0;
            }
        }
        /// <summary>
        /// Same index that GetDefaultSelectedTab uses for the user's own experiences.
        /// </summary>
        public override int GetMyExperiencesTab()
        {  
            return 0;
        }
        #endregion
    }

    /// <summary>
    /// Process-wide cache of snapshot images per experience id, where a snapshot is replaced only
    /// by one with a later timestamp.
    /// </summary>
    public class SnapshotService
    {

        private static SnapshotService _singleton;

        /// <summary>
        /// Maps an experience id to its image and the timestamp that image was stored with.
        /// </summary>
        protected Dictionary<string, Tuple<System.Windows.Media.Imaging.BitmapImage, DateTime>> m_refExperienceSnapshotMap;

        /// <summary>
        /// Gets the default instance of a SnapshotService.
        /// </summary>
        public static SnapshotService GetSingleton()
        {
            // Created on the first call and the same instance is returned afterwards.
            if (_singleton == null)
            {
                _singleton = new SnapshotService();
            }
            return _singleton;
        }

        private SnapshotService()
        {
            m_refExperienceSnapshotMap = new Dictionary<string, Tuple<System.Windows.Media.Imaging.BitmapImage, DateTime>>();
        }

        /// <summary>
        /// Returns default(DateTime), i.e. DateTime.MinValue, for an unknown id, so any real
        /// timestamp compares as newer.
        /// </summary>
        public DateTime GetDateTime(string sExperienceId)
        {
            if (!m_refExperienceSnapshotMap.ContainsKey(sExperienceId))
                return new DateTime();
            else
                return m_refExperienceSnapshotMap[sExperienceId].Item2;
        }
        /// <summary>
        /// Returns null when no snapshot is stored for the id.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage GetSnapshot(string sExperienceId)
        {
            if (!m_refExperienceSnapshotMap.ContainsKey(sExperienceId))
                return null;
            else
                return m_refExperienceSnapshotMap[sExperienceId].Item1;
        }
        /// <summary>
        /// Stores the image when the id is new or the given time is strictly later, and returns
        /// whether it stored. With 10:00 stored, 09:00 and 10:00 return false, while 11:00 replaces
        /// it and returns true.
        /// </summary>
        public bool SetSnapshot(string sExperienceId, System.Windows.Media.Imaging.BitmapImage image, DateTime dateTime)
        {
            if (!m_refExperienceSnapshotMap.ContainsKey(sExperienceId))
            {
                m_refExperienceSnapshotMap[sExperienceId] = new Tuple<System.Windows.Media.Imaging.BitmapImage, DateTime>(image, dateTime);
                return true;
            }
            else if (m_refExperienceSnapshotMap[sExperienceId].Item2 < dateTime)
            {
                m_refExperienceSnapshotMap[sExperienceId] = new Tuple<System.Windows.Media.Imaging.BitmapImage, DateTime>(image, dateTime);
                return true;
            }
            return false;
        }

    }

    /// <summary>
    /// Template item whose title is preset to "New Project" and which sets nothing else.
    /// </summary>
    public class EmptyTemplate : TemplateItem
    {
        public EmptyTemplate()
        {
            Title = "New Project";
        }

    }
}
