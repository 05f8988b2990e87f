/*
 * Declares the startup panel view model's outgoing events and their raiser methods. It also
 * exposes the panel's commands as read-only properties and supplies the visibility and
 * registration change hooks. Each raiser invokes its event with the view model as sender, and does
 * nothing when no handler is attached. RaiseRetrieveExperiencesCompleted does more than notify:
 * once listeners have run, it acts on the loaded experience lists. It then handles one of three
 * pending requests: a mail-supplied experience ID, first-run mode, or a cloud restore. For that
 * request it selects a tab and either downloads or opens the matching item.
 */
using System;
using System.Linq;
using System.Windows;
using LandeRa;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Windows.Interop;
using System.Windows.Shell;
using System.ServiceModel;
using System.Net.Mail;
using Microsoft.Win32;
using System.Windows.Threading;
using SellaNex.Presentation.Common.Helpers;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    public partial class StartupPanelVM : IFWViewModel
    {
        /// <summary>
        /// Raised through RaiseDownloadSamplePresentationsEvent; the payload wraps whatever object
        /// the caller passes, and nothing here reads it.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<object>> DownloadSamplePresentationsEvent;

        /// <summary>
        /// The null test skips the invocation when no handler is subscribed, so raising with no
        /// listeners is a no-op rather than an exception.
        /// </summary>
        protected void RaiseDownloadSamplePresentationsEvent(object objUnused)
        {
            if (DownloadSamplePresentationsEvent != null)
            {
                DownloadSamplePresentationsEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> DownloadIPPlayerEvent;

        protected void RaiseDownloadIPPlayerEvent(object objUnused)
        {
            if (DownloadIPPlayerEvent != null)
            {
                DownloadIPPlayerEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> OpenHighlightsEvent;

        protected void RaiseOpenHighlightsEvent(object objUnused)
        {
            if (OpenHighlightsEvent != null)
            {
                OpenHighlightsEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        /// <summary>
        /// Follows the same raise pattern as the events above; the argument is only forwarded in
        /// the event args.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<object>> PurchaseEvent;

        protected void RaisePurchaseEvent(object objUnused)
        {
            if (PurchaseEvent != null)
            {
                PurchaseEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> LicenseChangedEvent;

        /// <summary>
        /// The raiser name drops the Event suffix used by its neighbours, but it still raises
        /// LicenseChangedEvent.
        /// </summary>
        protected void RaiseLicenseChanged(object objUnused)
        {
            if (LicenseChangedEvent != null)
            {
                LicenseChangedEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> CloseStartupWindowEvent;

        protected void RaiseCloseStartupWindow(object objUnused)
        {
            if (CloseStartupWindowEvent != null)
            {
                CloseStartupWindowEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        /// <summary>
        /// Declared with the Object alias instead of object; the two are the same type, so handlers
        /// are interchangeable with the other object-payload events.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<Object>> OpenLicenseKeyRequested;

        protected void RaiseOpenLicenseKey(Object objUnused)
        {
            if (OpenLicenseKeyRequested != null)
            {
                OpenLicenseKeyRequested(this, new IFWGenericEventArgs<Object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> ScrollToXPEvent;

        /// <summary>
        /// Unlike the other raisers this one is public, so code outside the view model can trigger
        /// the scroll request directly.
        /// </summary>
        public void RaiseScrollToXPEvent(object objUnused)
        {
            if (ScrollToXPEvent != null)
            {
                ScrollToXPEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }

        public event EventHandler<IFWGenericEventArgs<object>> RetrieveExperiencesCompleted;

        /// <summary>
        /// Subscribers are notified first, and only then does the follow-up logic run. Handlers
        /// therefore see the lists before any tab change or file open made below.
        /// </summary>
        protected void RaiseRetrieveExperiencesCompleted(object objUnused)
        {

            if (RetrieveExperiencesCompleted != null)
            {
                RetrieveExperiencesCompleted(this, new IFWGenericEventArgs<object>(objUnused));
            }

            // The three branches are exclusive and are checked in order: a mail request with a
            // non-empty ID wins over first-run mode, and first-run wins over a pending cloud
            // restore.
            if (IsStartedFromMail && !string.IsNullOrEmpty(ExperienceIDFromMail))
            {
                // Takes the first recent item whose ExperienceID matches. If none matches, no tab
                // is chosen and nothing is opened, but the mail flags are still reset below.
                RecentProjectItem indicatedExperienceCorrectlyLoaded = LastOpenedItems.Where(item => item.ExperienceID == ExperienceIDFromMail).FirstOrDefault();
                if (indicatedExperienceCorrectlyLoaded != null)
                {
                    // Tab choice by list membership: MyExperiencesItems gives 1, SharedWithMeItems
                    // 2, MarketPlaceItems 3. If the item is in none of them, SelectedTab keeps its
                    // current value.
                    if (MyExperiencesItems.Contains(indicatedExperienceCorrectlyLoaded))
                    {
                        SelectedTab = 1;
                    }
                    else if (SharedWithMeItems.Contains(indicatedExperienceCorrectlyLoaded))
                    {
                        SelectedTab = 2;
                    }
                    else if (MarketPlaceItems.Contains(indicatedExperienceCorrectlyLoaded))
                    {
                        SelectedTab = 3;
                    }

                    if (IsOnline)
                    {
                        // Example: an OldLocalNewCloud item with status Available is downloaded,
                        // while the same type with any other status falls through to opening its
                        // local file.
                        if (indicatedExperienceCorrectlyLoaded.ExperienceType == ExperienceType.Cloud || (indicatedExperienceCorrectlyLoaded.ExperienceType == ExperienceType.OldLocalNewCloud && indicatedExperienceCorrectlyLoaded.ExperienceStatus == ExperienceStatusType.Available))
                        {
                            StartExperienceDownload(indicatedExperienceCorrectlyLoaded);
                        }
                        else
                        {
                            // Non-cloud items are opened straight from Filename, passing false for
                            // all three flags.
                            RaiseFileOpen(indicatedExperienceCorrectlyLoaded.Filename, false, false, false);
                        }
                    }
                    else
                    {
                        // Offline, every matching item is opened from its file, whatever its type,
                        // because a download is not attempted.
                        RaiseFileOpen(indicatedExperienceCorrectlyLoaded.Filename, false, false, false);
                    }

                }
                // These resets run whether or not the ID was found, so the mail request is handled
                // only once. HasCommandArgsFromMail records that it was consumed.
                HasCommandArgsFromMail = true;
                IsStartedFromMail = false;
                ExperienceIDFromMail = string.Empty;
            }
            else if (IsInFirstRunMode)
            {
                // The tab switches only when some recent item has IsCreateMyXP set;
                // GetMyExperiencesTab supplies the index instead of a literal.
                var experienceCorrectlyLoaded = LastOpenedItems.Where(item => item.IsCreateMyXP).FirstOrDefault();
                if (experienceCorrectlyLoaded != null)
                {
                    SelectedTab = GetMyExperiencesTab();
                }

                // First-run mode is cleared before the registry check, so the branch runs at most
                // once per view model even if the launch below fails.
                IsInFirstRunMode = false;

                IFWRegistryHelper registry = new IFWRegistryHelper();
                // The marker key gates LaunchFirstRunPlayOnly. Once the key is written with the
                // current UTC time, later first runs on the same machine skip the launch.
                if (!registry.HasKey("FirstPlayOnlyCheck"))
                {
                    LaunchFirstRunPlayOnly();
                    registry.Write("FirstPlayOnlyCheck", DateTime.UtcNow);
                }
            }
            else if (!String.IsNullOrEmpty(ExperienceToBeRestoredFromCloud))
            {
                // Restore path: the tab selection matches the mail path, but the item is always
                // downloaded, without checking online state or experience type.
                RecentProjectItem indicatedExperienceCorrectlyLoaded = LastOpenedItems.Where(item => item.ExperienceID == ExperienceToBeRestoredFromCloud).FirstOrDefault();
                if (indicatedExperienceCorrectlyLoaded != null)
                {
                    if (MyExperiencesItems.Contains(indicatedExperienceCorrectlyLoaded))
                    {
                        SelectedTab = 1;
                    }
                    else if (SharedWithMeItems.Contains(indicatedExperienceCorrectlyLoaded))
                    {
                        SelectedTab = 2;
                    }
                    else if (MarketPlaceItems.Contains(indicatedExperienceCorrectlyLoaded))
                    {
                        SelectedTab = 3;
                    }
                    StartExperienceDownload(indicatedExperienceCorrectlyLoaded);
                }
                // Cleared even when no item matched, so a stale restore ID is not retried on the
                // next completion.
                ExperienceToBeRestoredFromCloud = string.Empty;
            }
        }

        /// <summary>
        /// Carries no payload; handlers receive EventArgs.Empty.
        /// </summary>
        public event EventHandler LogoutRequired;

        protected void RaiseLogoutRequired()
        {
            if (LogoutRequired != null)
            {
                LogoutRequired(this, EventArgs.Empty);
            }
        }

        public event EventHandler WriteAccessProcessingFinished;

        protected void RaiseWriteAccessProcessingFinished()
        {
            if (WriteAccessProcessingFinished != null)
            {
                WriteAccessProcessingFinished(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The payload is the experience ID string handed to RaiseUnlockClosedExperience, passed
        /// through unchanged.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> UnlockClosedExperienceEvent;
        protected void RaiseUnlockClosedExperience(string strID)
        {
            if (UnlockClosedExperienceEvent != null)
            {
                UnlockClosedExperienceEvent(this, new IFWGenericEventArgs<string>(strID));
            }
        }

        /// <summary>
        /// Forwards the ExperienceException itself, so handlers can inspect which experience failed
        /// during upload.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<ExperienceException>> FileNotFoundWhenUploadingEvent;

        protected void RaiseFileNotFoundWhenUploading(ExperienceException refExperienceException)
        {
            if (FileNotFoundWhenUploadingEvent != null)
            {
                FileNotFoundWhenUploadingEvent(this, new IFWGenericEventArgs<ExperienceException>(refExperienceException));
            }
        }

        public event EventHandler ExperiencePublished;
        /// <summary>
        /// Passes null rather than EventArgs.Empty as the event args, so handlers must not
        /// dereference their e parameter.
        /// </summary>
        protected void RaiseExperiencePublished()
        {
            if (ExperiencePublished != null)
                ExperiencePublished(this, null);
        }

        public event EventHandler PublishCanceled;
        /// <summary>
        /// Also passes null event args, the same as ExperiencePublished.
        /// </summary>
        protected void RaisePublishCanceled()
        {
            if (PublishCanceled != null)
                PublishCanceled(this, null);
        }

        /// <summary>
        /// Every command property below is virtual and get-only, returning its m_cmd backing field
        /// as stored. A binding reads whatever instance the field holds at that moment.
        /// </summary>
        public virtual IFWDelegateCommand GettingStartedCommand
        {
            get { return m_cmdGettingStartedCommand; }
        }

        public virtual IFWDelegateCommand GoToMCCommand
        {
            get { return m_cmdGoToMCCommand; }
        }

        public virtual IFWDelegateCommand ShowTutorialCommand
        {
            get { return m_cmdShowTutorialCommand; }
        }

        public virtual IFWDelegateCommand ShowVideosCommand
        {
            get { return m_cmdShowVideosCommand; }
        }

        public virtual IFWDelegateCommand ShowDocumentationCommand
        {
            get { return m_cmdShowDocumentationCommand; }
        }

        public virtual IFWDelegateCommand ShowSupportDiscussionsCommand
        {
            get { return m_cmdShowSupportDiscussionsCommand; }
        }

        public virtual IFWDelegateCommand DownloadIPPlayerCommand
        {
            get { return m_cmdDownloadIPPlayerCommand; }
        }

        public virtual IFWDelegateCommand OpenHighlightsCommand
        {
            get { return m_cmdOpenHighlightsCommand; }
        }

        public virtual IFWDelegateCommand DownloadSamplePresentationsCommand
        {
            get { return m_cmdDownloadSamplePresentationsCommand; }
        }

        /// <summary>
        /// Exposed like the others; what import does lives in the command delegate, not in this
        /// property.
        /// </summary>
        public virtual IFWDelegateCommand ImportFromPowerpointCommand
        {
            get { return m_cmdImportFromPowerpointCommand; }
        }

        public virtual IFWDelegateCommand FolderImportCommand
        {
            get { return m_cmdFolderImportCommand; }
        }

        public virtual IFWDelegateCommand FileOpenCommand
        {
            get { return m_cmdFileOpenCommand; }
        }

        public virtual IFWDelegateCommand FileNewCommand
        {
            get { return m_cmdFileNewCommand; }
        }

        public virtual IFWDelegateCommand UpdateLicenseStatusCommand
        {
            get { return m_cmdUpdateLicenseStatusCommand; }
        }

        public virtual IFWDelegateCommand PurchaseLicenseCommand
        {
            get { return m_cmdPurchaseLicenseCommand; }
        }

        public virtual IFWDelegateCommand SelectLicenseFileCommand
        {
            get { return m_cmdSelectLicenseFileCommand; }
        }

        public virtual IFWDelegateCommand SwitchToManualActivationCommand
        {
            get { return m_cmdSwitchToManualActivationCommand; }
        }

        public virtual IFWDelegateCommand SkipWelcomeCommand
        {
            get { return m_cmdSkipWelcomeCommand; }
        }

        public virtual IFWDelegateCommand CloseCommand
        {
            get { return m_cmdCloseCommand; }
        }

        /// <summary>
        /// Returns the same field each time, so rebinding does not create new command instances.
        /// </summary>
        public virtual IFWDelegateCommand NavigatingCommand
        {
            get { return m_cmdNavigatingCommand; }
        }

        public virtual IFWDelegateCommand RefreshCommand
        {
            get { return m_cmdRefreshCommand; }
        }

        /// <summary>
        /// Separate from LogoutRequired: the command is the bindable entry point, while the event
        /// is raised through RaiseLogoutRequired.
        /// </summary>
        public virtual IFWDelegateCommand LogoutCommand
        {
            get { return m_cmdLogoutCommand; }
        }

        /// <summary>
        /// Empty hook; registration changes trigger no work here unless a subclass overrides it.
        /// </summary>
        protected virtual void HandleIsRegistredChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Returns true only when the requested value differs from the old one, so assigning the
        /// same value counts as no change.
        /// </summary>
        protected virtual bool ValidateIsRegistredChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Only a change to visible refreshes the experiences panel; hiding it does nothing.
        /// </summary>
        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                RefreshExperiencesPanel();
            }
        }

        /// <summary>
        /// Same rule as the registration check: true only for an actual change, e.g. false to true,
        /// and false for true to true.
        /// </summary>
        protected virtual bool ValidateIsVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
    }
}
