/*
 * A view-model for one row in a list of projects, built either from a project file on disk or from
 * a NetExperienceV4 record returned by a server. Each constructor fills the bindable properties in
 * a fixed order. Assigning Snapshot queues background dispatcher work that loads the thumbnail
 * from a local file or downloads it with WebClient. Both loading routes store the image in
 * SnapshotService under ExperienceID and compare against LastModified, so those two values must be
 * set before Snapshot. Eight delegate commands, created at the end of each non-default
 * constructor, turn user actions into events that the owning view handles.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Net;
using System.Windows.Threading;
using Ionic.Zip;
using LandeRa;
using CyleRex;
using SellaNex.Events;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Helpers;
using SellaNex.Licensing;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    /// <summary>
    /// Most setters compare old and new values and raise NotifyPropertyChanged only on a real
    /// change. The parameterless constructor creates no commands, so all command properties return
    /// null until a subclass assigns the backing fields.
    /// </summary>
    public class RecentProjectItem : MVVM.ViewModel.IFWViewModel
    {
        #region Properties

        #region Experience properties

        /// <summary>
        /// Starts empty so bindings never see null before a constructor assigns a name.
        /// </summary>
        protected string m_refName = "";
        /// <summary>
        /// In the file constructor the name is the file name without its extension, so
        /// "D:\P\Tour.dat" gives "Tour". The snapshot path and download error messages are built
        /// from this value.
        /// </summary>
        public string Name
        {
            get
            {
                return m_refName;
            }

            set
            {
                if (m_refName == value)
                    return;

                m_refName = value;

                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Holds the project path or server location string passed to the open events; constructors
        /// turn a null source into "".
        /// </summary>
        protected string m_refFilename = "";
        public string Filename
        {
            get
            {
                return m_refFilename;
            }

            set
            {
                if (m_refFilename == value)
                    return;

                m_refFilename = value;

                NotifyPropertyChanged("Filename");
            }
        }

        /// <summary>
        /// Holds a local path or a web address for the thumbnail; the decoded picture itself lives
        /// in SnapshotImage.
        /// </summary>
        protected string m_refSnapshot = "";
        public string Snapshot
        {
            get
            {
                return m_refSnapshot;
            }

            // Unlike the other setters there is no equality check, so assigning the same string
            // again still queues a new load. The handler runs before the notification, but the
            // handler only queues work, so the image arrives later.
            set
            {
                var refOldValue = m_refSnapshot;

                m_refSnapshot = value;

                HandleSnapshotChanged(refOldValue, m_refSnapshot);
                
                NotifyPropertyChanged("Snapshot");
            }
        }

        /// <summary>
        /// Does nothing when no WPF application or dispatcher exists, or when the new value is null
        /// or empty; SnapshotImage then keeps whatever the constructor assigned.
        /// </summary>
        protected void HandleSnapshotChanged(string refOldValue, string refNewValue)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null && refNewValue != null && refNewValue != "")
            {
                try
                {
                    // Background priority defers the load until the dispatcher is idle, so the
                    // constructor returns first; the lambda reads m_refLastModified and
                    // m_refExperienceID when it runs, not when it is queued.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // RelativeOrAbsolute accepts both forms: "C:\x\default.jpg" parses as an
                        // absolute file URI and takes the local branch, while an http or https
                        // address is absolute but not a file and takes the download branch; a
                        // relative string also takes the local branch.
                        Uri uri = new Uri(refNewValue, UriKind.RelativeOrAbsolute);

                        if (uri.IsAbsoluteUri && !uri.IsFile)
                        {
                            // Check if the snapshot has been upated on the server
                            var refSnapshotDate = SnapshotService.GetSingleton().GetDateTime(m_refExperienceID);

                            // A fresh load happens only when the item is newer than the date the
                            // service holds for this ID. For example, a cache at time T and
                            // LastModified at T plus one hour triggers a download, while equal
                            // times reuse the cache.
                            if (m_refLastModified > refSnapshotDate)
                            {
                                // A new client per load; its completion handler unsubscribes and
                                // disposes it, so no client is kept in a field.
                                WebClient refWebClientDownloader = new WebClient();
                                refWebClientDownloader.DownloadDataCompleted += OnWebClientDownloadDataCompleted;

                                // Only failures raised while starting the download land here;
                                // errors during the transfer arrive later in the completion
                                // handler through e.Error.
                                try
                                {
                                    // The URI is passed as the user token as well; the completion
                                    // handler does not read it.
                                    refWebClientDownloader.DownloadDataAsync(uri, uri);
                                }
                                catch (Exception ex)
                                {
                                    IFWLoggerHelper.WriteErrorEntry(null, "Error while downloading bitmap from web source", ex, IFWLogPriority.Medium);
                                }
                            }
                            else
                            {
                                // The cached image is taken only when nothing is shown yet, so an
                                // image placed by a constructor is not replaced with the same
                                // cache entry.
                                if (SnapshotImage == null)
                                {
                                    SnapshotImage = SnapshotService.GetSingleton().GetSnapshot(m_refExperienceID);
                                }
                            }
                        }
                        else
                        {
                            // File errors in this branch are logged and leave SnapshotImage
                            // unchanged.
                            try
                            {
                                // Check if the snapshot has been upated on the local file
                                var refSnapshotDate = SnapshotService.GetSingleton().GetDateTime(m_refExperienceID);

                                if (m_refLastModified > refSnapshotDate)
                                {
                                    // OnLoad decodes the whole file during EndInit, so the file is
                                    // not held open afterwards. IgnoreImageCache forces a fresh
                                    // read even though the same default.jpg path may have been
                                    // decoded earlier with older contents.
                                    BitmapImage refSnapshot = new BitmapImage();
                                    refSnapshot.BeginInit();
                                    refSnapshot.CacheOption = BitmapCacheOption.OnLoad;
                                    refSnapshot.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                                    refSnapshot.UriSource = uri;
                                    refSnapshot.EndInit();

                                    // Storing with LastModified makes the next comparison equal
                                    // rather than newer, so later loads reuse the cache. The image
                                    // is then read back from the service so the item shows the
                                    // instance the service holds.
                                    SnapshotService.GetSingleton().SetSnapshot(m_refExperienceID, refSnapshot, m_refLastModified);
                                    SnapshotImage = SnapshotService.GetSingleton().GetSnapshot(m_refExperienceID);
                                }
                                else
                                {
                                    if (SnapshotImage == null)
                                    {
                                        SnapshotImage = SnapshotService.GetSingleton().GetSnapshot(m_refExperienceID);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                IFWLoggerHelper.WriteErrorEntry(null, "Error while loading bitmap from local file", ex, IFWLogPriority.Medium);
                            }
                        }
                    }), DispatcherPriority.Background);
                }
                catch (Exception)
                {
                    // If queuing the main work throws, a simpler task is queued that only takes
                    // the cached image. ExperienceID here reads the same field the main path uses.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { SnapshotImage = SnapshotService.GetSingleton().GetSnapshot(ExperienceID); }), DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Completion handler for the download started in HandleSnapshotChanged. It decodes the
        /// bytes and passes them through SnapshotService before showing them.
        /// </summary>
        private void OnWebClientDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                WebClient refWebClientDownloader = sender as WebClient;

                if (refWebClientDownloader != null)
                {
                    // The handler is detached and the client disposed before anything else, so the
                    // client is released even when the result is unusable or decoding throws.
                    refWebClientDownloader.DownloadDataCompleted -= OnWebClientDownloadDataCompleted;
                    refWebClientDownloader.Dispose();
                }

                // Cancelled, failed or empty downloads are dropped without logging, and the
                // current image stays on screen.
                if (!e.Cancelled && e.Error == null && e.Result != null)
                {
                    // A new stream already sits at position zero; the Seek makes the start
                    // position explicit before the stream is handed to the decoder.
                    var refMemoryStream = new MemoryStream(e.Result);
                    refMemoryStream.Seek(0, SeekOrigin.Begin);

                    var refSnapshot = new BitmapImage();
                    refSnapshot.BeginInit();
                    // With CacheOption None the image may keep reading from the memory stream,
                    // which is why the stream is left open for as long as the image uses it.
                    refSnapshot.CacheOption = BitmapCacheOption.None;
                    refSnapshot.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    refSnapshot.StreamSource = refMemoryStream;
                    refSnapshot.EndInit();

                    // With nothing shown, the download is stored and displayed unconditionally.
                    // Otherwise the displayed image changes only when SetSnapshot returns true, so
                    // a stale or rejected download never replaces an image already on screen.
                    if (SnapshotImage == null)
                    {
                        SnapshotService.GetSingleton().SetSnapshot(ExperienceID, refSnapshot, m_refLastModified);
                        SnapshotImage = SnapshotService.GetSingleton().GetSnapshot(ExperienceID);
                    }
                    else
                    {
                        bool bUpdate = SnapshotService.GetSingleton().SetSnapshot(ExperienceID, refSnapshot, m_refLastModified);

                        if (bUpdate)
                        {
                            SnapshotImage = SnapshotService.GetSingleton().GetSnapshot(ExperienceID);
                        }
                    }
                }
            }
            catch (Exception refException)
            {
                // The item name is added to the message so the failing thumbnail can be identified
                // in the log.
                IFWLoggerHelper.WriteErrorEntry(null, "Error while downloading the snapshot for the experience: " + this.Name + " ", refException, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// The setter is protected, so only this class and subclasses change the shown image; the
        /// comparison is by reference, so assigning the same cached instance again raises no
        /// notification.
        /// </summary>
        protected BitmapImage m_refSnapshotImage;
        public BitmapImage SnapshotImage
        {
            get
            {
                return m_refSnapshotImage;
            }

            protected set
            {
                var refOldValue = m_refSnapshotImage;

                if (refOldValue != value)
                {
                    m_refSnapshotImage = value;

                    NotifyPropertyChanged("SnapshotImage");
                }
            }
        }

        /// <summary>
        /// The file-based paths store UTC here: header dates and file write times are converted
        /// with ToUniversalTime, and the fallback is DateTime.UtcNow. Snapshot loading compares
        /// this value with the service date.
        /// </summary>
        protected DateTime m_refLastModified;
        public DateTime LastModified
        {
            get
            {
                return m_refLastModified;
            }

            // On a real change, DisplayedLastModified is updated before LastModified is announced,
            // so a listener for LastModified already sees the local copy.
            set
            {
                var refOldValue = m_refLastModified;

                if (m_refLastModified != value)
                {
                    m_refLastModified = value;

                    HandleLastModifiedChanged(refOldValue, m_refLastModified);
                    NotifyPropertyChanged("LastModified");
                }
            }
        }

        /// <summary>
        /// ToLocalTime treats Utc and Unspecified values as UTC; for example 12:00 UTC on a machine
        /// at UTC+2 displays as 14:00.
        /// </summary>
        private void HandleLastModifiedChanged(DateTime oldValue, DateTime newValue)
        {
            DisplayedLastModified = newValue.ToLocalTime();
        }


        protected DateTime m_refDisplayedLastModified;
        /// <summary>
        /// The setter is public, so a caller can set this value away from LastModified; only
        /// LastModified changes rewrite it.
        /// </summary>
        public DateTime DisplayedLastModified
        {
            get
            {
                return m_refDisplayedLastModified;
            }

            set
            {
                if (m_refDisplayedLastModified != value)
                {
                    m_refDisplayedLastModified = value;

                    NotifyPropertyChanged("DisplayedLastModified");
                }
            }
        }

        protected DateTime m_refLastOpened;
        /// <summary>
        /// The constructors copy LastModified here; SetValuesForNewLocalExperience and
        /// GetValuesFromProject stamp DateTime.UtcNow instead.
        /// </summary>
        public DateTime LastOpened
        {
            get
            {
                return m_refLastOpened;
            }
            set
            {
                if (m_refLastOpened != value)
                {
                    m_refLastOpened = value;

                    NotifyPropertyChanged("LastOpened");
                }
            }
        }

        protected ExperienceType m_refExperienceType;
        /// <summary>
        /// Cloud is set by the server constructor, Local by SetValuesForNewLocalExperience, and
        /// Unavailable when the file check in the file constructor throws. CanExecutePlayCommand
        /// reads it.
        /// </summary>
        public ExperienceType ExperienceType
        {
            get
            {
                return m_refExperienceType;
            }

            set
            {
                if (m_refExperienceType != value)
                {
                    m_refExperienceType = value;

                    NotifyPropertyChanged("ExperienceType");
                }
            }
        }

        protected ExperienceStatusType m_refExperienceStatus;
        /// <summary>
        /// The server constructor maps the record status here and can later demote Uploading to
        /// Error. CanExecuteDownloadCommand refuses both Error and Uploading.
        /// </summary>
        public ExperienceStatusType ExperienceStatus
        {
            get
            {
                return m_refExperienceStatus;
            }
            set
            {
                if (m_refExperienceStatus != value)
                {
                    m_refExperienceStatus = value;

                    NotifyPropertyChanged("ExperienceStatus");
                }
            }
        }

        protected string m_refExperienceID = "";
        /// <summary>
        /// This value is the key for every SnapshotService call; the constructors never store null
        /// here, and items sharing an ID share one cached image.
        /// </summary>
        public string ExperienceID
        {
            get
            {
                return m_refExperienceID;
            }
            set
            {
                if (m_refExperienceID != value)
                {
                    m_refExperienceID = value;

                    NotifyPropertyChanged("ExperienceID");
                }
            }
        }

        protected bool m_refIsHidden;
        public bool IsHidden
        {
            get
            {
                return m_refIsHidden;
            }
            set
            {
                if (m_refIsHidden != value)
                {
                    m_refIsHidden = value;

                    NotifyPropertyChanged("IsHidden");
                }
            }
        }

        #endregion Experience properties

        #region Shared experience properties

        protected bool m_refIsSharedByUser;
        /// <summary>
        /// Set when the server record carries SharedBy. Together with HasWritingRights it decides
        /// whether publish and edit go through the lock event.
        /// </summary>
        public bool IsSharedByUser
        {
            get
            {
                return m_refIsSharedByUser;
            }
            set
            {
                if (m_refIsSharedByUser != value)
                {
                    m_refIsSharedByUser = value;

                    NotifyPropertyChanged("IsSharedByUser");
                }
            }
        }

        protected bool m_refIsSharedWithUser;
        /// <summary>
        /// True only when the record's SharedWith list has at least one entry, even if no entry
        /// grants a recognised right.
        /// </summary>
        public bool IsSharedWithUser
        {
            get
            {
                return m_refIsSharedWithUser;
            }
            set
            {
                if (m_refIsSharedWithUser != value)
                {
                    m_refIsSharedWithUser = value;

                    NotifyPropertyChanged("IsSharedWithUser");
                }
            }
        }

        protected SharedWithRights m_refSharedWithRights;
        /// <summary>
        /// Keeps its default when no SharedWith entry grants edit, read or play rights; edit
        /// outranks read, and read outranks play.
        /// </summary>
        public SharedWithRights SharedWithRights
        {
            get
            {
                return m_refSharedWithRights;
            }
            set
            {
                if (m_refSharedWithRights != value)
                {
                    m_refSharedWithRights = value;

                    NotifyPropertyChanged("SharedWithRights");
                }
            }
        }

        protected string m_refSharedByNameText;
        /// <summary>
        /// Filled from SharedBy, cleared for CREATEMYXP records, and copied by GetValuesFromProject
        /// only when the item is shared by the user or writable.
        /// </summary>
        public string SharedByNameText
        {
            get
            {
                return m_refSharedByNameText;
            }

            set
            {
                if (m_refSharedByNameText != value)
                {
                    m_refSharedByNameText = value;

                    NotifyPropertyChanged("SharedByNameText");
                }
            }
        }

        protected string m_refSharedDescription;
        /// <summary>
        /// Holds the server description after HTML decoding, so text such as "&amp;amp;" is stored
        /// as "&amp;".
        /// </summary>
        public string SharedDescription
        {
            get
            {
                return m_refSharedDescription;
            }

            set
            {
                if (m_refSharedDescription != value)
                {
                    m_refSharedDescription = value;

                    NotifyPropertyChanged("SharedDescription");
                }
            }
        }

        protected bool m_refIsOnline;
        /// <summary>
        /// Gates the publish, manage and download commands, and the play command for cloud items.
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

        /// <summary>
        /// Defaults to true; the server constructor clears it when the record reports active
        /// writers, which disables download.
        /// </summary>
        protected bool m_refCanAccessProjectOnServer = true;
        public bool CanAccessProjectOnServer
        {
            get
            {
                return m_refCanAccessProjectOnServer;
            }
            set
            {
                if (m_refCanAccessProjectOnServer != value)
                {
                    m_refCanAccessProjectOnServer = value;

                    NotifyPropertyChanged("CanAccessProjectOnServer");
                }
            }
        }

        #endregion Shared experience properties

        #region Cloud MC properties

        /// <summary>
        /// Holds -1 until a server value or a file header value parses as an integer.
        /// </summary>
        protected int m_refApiNumber = -1;
        public int ApiNumber
        {
            get
            {
                return m_refApiNumber;
            }
            set
            {
                if (m_refApiNumber != value)
                {
                    m_refApiNumber = value;

                    NotifyPropertyChanged("ApiNumber");
                }
            }
        }

        protected string m_refUnavailableMessage = string.Empty;
        public string UnavailableMessage
        {
            get
            {
                return m_refUnavailableMessage;
            }
            set
            {
                if (m_refUnavailableMessage != value)
                {
                    m_refUnavailableMessage = value;

                    NotifyPropertyChanged("UnavailableMessage");
                }
            }
        }

        /// <summary>
        /// The default message is replaced by the exception text when the file constructor cannot
        /// check the file.
        /// </summary>
        protected string m_refErrorMessage = "This experience did not publish successfully.";
        public string ErrorMessage
        {
            get
            {
                return m_refErrorMessage;
            }
            set
            {
                if (m_refErrorMessage != value)
                {
                    m_refErrorMessage = value;

                    NotifyPropertyChanged("ErrorMessage");
                }
            }
        }

        protected string m_refStorageName = string.Empty;
        public string StorageName
        {
            get
            {
                return m_refStorageName;
            }
            set
            {
                if (m_refStorageName != value)
                {
                    m_refStorageName = value;

                    NotifyPropertyChanged("StorageName");
                }
            }
        }


        #endregion

        #region UI Properties

        protected bool m_refIsEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return m_refIsEnabled;
            }
            set
            {
                if (m_refIsEnabled != value)
                {
                    m_refIsEnabled = value;

                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        protected bool m_refIsLoading;
        public bool IsLoading
        {
            get
            {
                return m_refIsLoading;
            }
            set
            {
                if (m_refIsLoading != value)
                {
                    m_refIsLoading = value;

                    NotifyPropertyChanged("IsLoading");
                }
            }
        }

        /// <summary>
        /// True when the server lock is held under the current customer email. Without it, a locked
        /// shared item cannot be edited.
        /// </summary>
        protected bool m_refHasToken;
        public bool HasToken
        {
            get
            {
                return m_refHasToken;
            }
            set
            {
                if (m_refHasToken != value)
                {
                    m_refHasToken = value;

                    NotifyPropertyChanged("HasToken");
                }
            }
        }


        /// <summary>
        /// Starts at 1 to match the initial "1%" text, because field initialisers bypass the setter
        /// that keeps the two in step.
        /// </summary>
        protected int m_refProgress = 1;
        public int Progress
        {
            get
            {
                return m_refProgress;
            }
            set
            {
                var refOldValue = m_refProgress;

                if (refOldValue != value)
                {
                    m_refProgress = value;

                    HandleProgressChanged(refOldValue, m_refProgress);
                    NotifyPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// Formats without clamping or rounding: 42 gives "42%", 150 gives "150%" and -5 gives
        /// "-5%".
        /// </summary>
        protected void HandleProgressChanged(int oldValue, int newValue)
        {
            ProgressPercentage = newValue + "%";
        }


        /// <summary>
        /// Setting this text directly does not change Progress, so the two stay in step only while
        /// writes go through Progress.
        /// </summary>
        public string m_refProgressPercentage = "1%";
        public string ProgressPercentage
        {
            get
            {
                return m_refProgressPercentage;
            }
            set
            {
                var refOldValue = m_refProgressPercentage;

                if (refOldValue != value)
                {
                    m_refProgressPercentage = value;

                    NotifyPropertyChanged("ProgressPercentage");
                }
            }
        }

        protected string m_refLoadingText = "";
        public string LoadingText
        {
            get
            {
                return m_refLoadingText;
            }

            set
            {
                if (m_refLoadingText != value)
                {
                    m_refLoadingText = value;

                    NotifyPropertyChanged("LoadingText");
                }
            }
        }


        protected bool m_refIsAnimatedTextVisible;
        public bool IsAnimatedTextVisible
        {
            get
            {
                return m_refIsAnimatedTextVisible;
            }
            set
            {
                if (m_refIsAnimatedTextVisible != value)
                {
                    m_refIsAnimatedTextVisible = value;

                    NotifyPropertyChanged("IsAnimatedTextVisible");
                }
            }
        }

        protected double m_refWidth;
        /// <summary>
        /// Double comparison with != treats NaN as unequal to itself, so assigning NaN raises a
        /// notification every time.
        /// </summary>
        public double Width
        {
            get
            {
                return m_refWidth;
            }
            set
            {
                if (m_refWidth != value)
                {
                    m_refWidth = value;

                    NotifyPropertyChanged("Width");
                }
            }
        }

        protected double m_refHeight;
        public double Height
        {
            get
            {
                return m_refHeight;
            }
            set
            {
                if (m_refHeight != value)
                {
                    m_refHeight = value;

                    NotifyPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// Thickness compares by its four sides, so an equal margin raises no notification; the
        /// default puts 5 on the left only.
        /// </summary>
        protected Thickness m_refButtonMargin = new Thickness(5,0,0,0);
        public Thickness ButtonMargin
        {
            get
            {
                return m_refButtonMargin;
            }
            set
            {
                if (m_refButtonMargin != value)
                {
                    m_refButtonMargin = value;

                    NotifyPropertyChanged("ButtonMargin");
                }
            }
        }

        protected bool m_refIsPlayOnly;
        /// <summary>
        /// Set by the file constructor when the helper flags the file, and by the server
        /// constructor when the sharer's play-only right is set; it is not cleared there
        /// afterwards.
        /// </summary>
        public bool IsPlayOnly
        {
            get
            {
                return m_refIsPlayOnly;
            }
            set
            {
                if (m_refIsPlayOnly != value)
                {
                    m_refIsPlayOnly = value;

                    NotifyPropertyChanged("IsPlayOnly");
                }
            }
        }

        protected bool m_refHasWritingRights;
        /// <summary>
        /// The server constructor can set this from either the SharedBy rights or any SharedWith
        /// entry with edit rights. Publish, edit and the edit guard read it.
        /// </summary>
        public bool HasWritingRights
        {
            get
            {
                return m_refHasWritingRights;
            }
            set
            {
                if (m_refHasWritingRights != value)
                {
                    m_refHasWritingRights = value;

                    NotifyPropertyChanged("HasWritingRights");
                }
            }
        }

        protected DateTime? m_refLockedDate = null;
        /// <summary>
        /// Filled only when the server lock belongs to someone other than the current customer; a
        /// value here without HasToken makes CanExecuteEditCommand return false.
        /// </summary>
        public DateTime? LockedDate
        {
            get
            {
                return m_refLockedDate;
            }
            set
            {
                if (m_refLockedDate != value)
                {
                    m_refLockedDate = value;

                    NotifyPropertyChanged("LockedDate");
                }
            }
        }

        protected string m_refLockedByEmail = string.Empty;
        public string LockedByEmail
        {
            get
            {
                return m_refLockedByEmail;
            }
            set
            {
                if (m_refLockedByEmail != value)
                {
                    m_refLockedByEmail = value;

                    NotifyPropertyChanged("LockedByEmail");
                }
            }
        }

        /// <summary>
        /// Read from the license service on every access with no change notification; it is empty
        /// when no license service instance exists.
        /// </summary>
        public string CustomerEmail
        {
            get 
            { 
                return IFWLicenseService.Instance == null ? string.Empty : IFWLicenseService.Instance.CustomerEmail; 
            }
        }

        protected string m_refLockedByName = string.Empty;
        public string LockedByName
        {
            get
            {
                return m_refLockedByName;
            }
            set
            {
                if (m_refLockedByName != value)
                {
                    m_refLockedByName = value;

                    NotifyPropertyChanged("LockedByName");

                }
            }
        }

        protected bool m_refIsOwnerOfCollaborativeXP;
        /// <summary>
        /// Set with HasWritingRights when any SharedWith entry grants edit rights.
        /// </summary>
        public bool IsOwnerOfCollaborativeXP
        {
            get
            {
                return m_refIsOwnerOfCollaborativeXP;
            }
            set
            {
                if (m_refIsOwnerOfCollaborativeXP != value)
                {
                    m_refIsOwnerOfCollaborativeXP = value;

                    NotifyPropertyChanged("IsOwnerOfCollaborativeXP");
                }
            }
        }

        protected bool m_refIsCreateMyXP;
        public bool IsCreateMyXP
        {
            get
            {
                return m_refIsCreateMyXP;
            }
            set
            {
                if (m_refIsCreateMyXP != value)
                {
                    m_refIsCreateMyXP = value;

                    NotifyPropertyChanged("IsCreateMyXP");
                }
            }
        }

        public string EditionLevel
        {
            get
            {
                return IFWLicenseService.Instance == null ? "<Unknown>" : Licensing.LicenseEditionLevel.GetLicenseEditionFormatted(IFWLicenseService.Instance.EditionLevel);
            }
        }

        protected bool m_refIsEditButtonDisabledFromEditionLevel;
        /// <summary>
        /// Only CanExecuteEditCommand sets this, and only to true; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool IsEditButtonDisabledFromEditionLevel
        {
            get
            {
                return m_refIsEditButtonDisabledFromEditionLevel;
            }
            set
            {
                if (m_refIsEditButtonDisabledFromEditionLevel != value)
                {
                    m_refIsEditButtonDisabledFromEditionLevel = value;
                    NotifyPropertyChanged("IsEditButtonDisabledFromEditionLevel");
                }
            }
        }

        protected bool m_refIsEditButtonDisabledFromToken;
        /// <summary>
        /// Set to true by CanExecuteEditCommand when a lock held by someone else blocks editing;
        /// nothing in this class resets it.
        /// </summary>
        public bool IsEditButtonDisabledFromToken
        {
            get
            {
                return m_refIsEditButtonDisabledFromToken;
            }
            set
            {
                if (m_refIsEditButtonDisabledFromToken != value)
                {
                    m_refIsEditButtonDisabledFromToken = value;
                    NotifyPropertyChanged("IsEditButtonDisabledFromToken");
                }
            }
        }

        #endregion

        /// <summary>
        /// Defaults to the name of the all member of TargetPlatform; the server constructor maps
        /// "unknown" to the same text.
        /// </summary>
        protected string m_refPlatform = TargetPlatform.all.ToString();
        public string Platform
        {
            get
            {
                return m_refPlatform;
            }
            set
            {
                if (m_refPlatform != value)
                {
                    m_refPlatform = value;

                    NotifyPropertyChanged("Platform");

                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The string is the project path and the bool asks for read-only opening: the open command
        /// passes true, and the edit command passes false.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string, bool>> OpenRecentProjectEvent;
        /// <summary>
        /// Each Raise method checks for subscribers and then raises the event synchronously with
        /// this item as sender, so handlers finish before the calling command continues.
        /// </summary>
        protected void RaiseOpenRecentProject(string objUnused, bool bForceReadOnly)
        {
            if (OpenRecentProjectEvent != null)
                OpenRecentProjectEvent(this, new IFWGenericEventArgs<string, bool>(objUnused, bForceReadOnly));
        }

        /// <summary>
        /// The download, publish, delete, play and lock events pass the item itself, while the
        /// manage and cancel events pass only ExperienceID.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<RecentProjectItem>> DownloadSharedExperienceEvent;
        protected void RaiseDownloadSharedExperience(RecentProjectItem objUnused)
        {
            if (DownloadSharedExperienceEvent != null)
                DownloadSharedExperienceEvent(this, new IFWGenericEventArgs<RecentProjectItem>(objUnused));
        }


        public event EventHandler<IFWGenericEventArgs<RecentProjectItem>> PublishExperienceEvent;
        protected void RaisePublishExperience(RecentProjectItem objUnused)
        {
            if (PublishExperienceEvent != null)
                PublishExperienceEvent(this, new IFWGenericEventArgs<RecentProjectItem>(objUnused));
        }

        public event EventHandler<IFWGenericEventArgs<string>> ManageMCExperienceEvent;
        protected void RaiseManageMCExperience(string objUnused)
        {
            if (ManageMCExperienceEvent != null)
                ManageMCExperienceEvent(this, new IFWGenericEventArgs<string>(objUnused));
        }


        public event EventHandler<IFWGenericEventArgs<string>> CancelExperienceEvent;
        protected void RaiseCancelExperience(string objUnused)
        {
            if (CancelExperienceEvent != null)
                CancelExperienceEvent(this, new IFWGenericEventArgs<string>(objUnused));
        }


        public event EventHandler<IFWGenericEventArgs<RecentProjectItem>> DeleteLocalExperienceEvent;
        protected void RaiseDeleteLocalExperience(RecentProjectItem objUnused)
        {
            if (DeleteLocalExperienceEvent != null)
                DeleteLocalExperienceEvent(this, new IFWGenericEventArgs<RecentProjectItem>(objUnused));
        }

        public event EventHandler<IFWGenericEventArgs<RecentProjectItem>> PlayRecentProjectEvent;
        protected void RaisePlayRecentProject(RecentProjectItem objUnused)
        {
            if (PlayRecentProjectEvent != null)
                this.PlayRecentProjectEvent(this, new IFWGenericEventArgs<RecentProjectItem>(objUnused));
        }

        public event EventHandler<IFWGenericEventArgs<RecentProjectItem, bool>> LockSharedExperienceEvent;
        /// <summary>
        /// The bool tells the handler whether opening should follow the lock: publish sends false
        /// and edit sends true.
        /// </summary>
        protected void RaiseLockSharedExperience(RecentProjectItem objUnused, bool bForceOpen)
        {
            if (LockSharedExperienceEvent != null)
                LockSharedExperienceEvent(this, new IFWGenericEventArgs<RecentProjectItem, bool>(objUnused, bForceOpen));
        }

        public event EventHandler<IFWGenericEventArgs<object>> ForceXPSelectionEvent;

        /// <summary>
        /// Unlike the other raisers this one is public, so code outside the item can trigger
        /// selection handlers.
        /// </summary>
        public void RaiseForceXPSelectionEvent(object objUnused)
        {
            if (ForceXPSelectionEvent != null)
                this.ForceXPSelectionEvent(this, new IFWGenericEventArgs<object>(objUnused));
        }

        #endregion

        #region Commands

        #region Properties

        protected MVVM.ViewModel.IFWDelegateCommand m_cmdOpenCommand;
        /// <summary>
        /// The getters are virtual, so a subclass may return its own commands; the backing fields
        /// are filled only by the two non-default constructors.
        /// </summary>
        public virtual MVVM.ViewModel.IFWDelegateCommand OpenCommand
        {
            get
            {
                return m_cmdOpenCommand;
            }
        }

        protected MVVM.ViewModel.IFWDelegateCommand m_cmdPublishCommand;
        public virtual MVVM.ViewModel.IFWDelegateCommand PublishCommand
        {
            get
            {
                return m_cmdPublishCommand;
            }
        }

        protected MVVM.ViewModel.IFWDelegateCommand m_cmdDownloadCommand;
        public virtual MVVM.ViewModel.IFWDelegateCommand DownloadCommand
        {
            get
            {
                return m_cmdDownloadCommand;
            }
        }

        protected MVVM.ViewModel.IFWDelegateCommand m_cmdManageCommand;
        public virtual MVVM.ViewModel.IFWDelegateCommand ManageCommand
        {
            get
            {
                return m_cmdManageCommand;
            }
        }

        protected MVVM.ViewModel.IFWDelegateCommand m_cmdCancelCommand;
        public virtual MVVM.ViewModel.IFWDelegateCommand CancelCommand
        {
            get
            {
                return m_cmdCancelCommand;
            }
        }

        protected MVVM.ViewModel.IFWDelegateCommand m_cmdDeleteCommand;
        public virtual MVVM.ViewModel.IFWDelegateCommand DeleteCommand
        {
            get
            {
                return m_cmdDeleteCommand;
            }
        }

        protected MVVM.ViewModel.IFWDelegateCommand m_cmdPlayCommand;
        public virtual MVVM.ViewModel.IFWDelegateCommand PlayCommand
        {
            get
            {
                return m_cmdPlayCommand;
            }
        }

        protected MVVM.ViewModel.IFWDelegateCommand m_cmdEditCommand;
        public virtual MVVM.ViewModel.IFWDelegateCommand EditCommand
        {
            get
            {
                return m_cmdEditCommand;
            }
        }

        #endregion

        #region Delegates

        /// <summary>
        /// The command argument is ignored, and the item always opens read-only through this path.
        /// </summary>
        protected void ExecuteOpenCommand(object objArguments)
        {
            RaiseOpenRecentProject(this.Filename, true);
        }

        protected void ExecutePublishCommand(object objArguments)
        {
            // For a writable item that is shared by the user or shared to edit, the lock is
            // requested without opening. The publish event is raised afterwards in every case, so
            // lock handlers run first.
            if (this.HasWritingRights == true)
            {
                if (this.IsSharedByUser == true ||
                    (this.SharedWithRights == SharedWithRights.SharedToEdit))
                {
                    RaiseLockSharedExperience(this, false);
                }
            }

            RaisePublishExperience(this);
        }

        protected void ExecuteDownloadCommand(object objArguments)
        {
           
            // Passes the whole item so the handler can read the server details such as
            // ExperienceID and StorageName.
            RaiseDownloadSharedExperience(this);
        }

        protected virtual void ExecuteManageCommand(object objArguments)
        {
            RaiseManageMCExperience(ExperienceID);
        }

        protected void ExecuteCancelCommand(object objArguments)
        {
            RaiseCancelExperience(ExperienceID);
        }

        protected void ExecuteDeleteCommand(object objArguments)
        {
            RaiseDeleteLocalExperience(this);
        }

        protected void ExecutePlayCommand(object objArguments)
        {
            RaisePlayRecentProject(this);
        }

        /// <summary>
        /// Outcomes: writable and shared (by the user or to edit) raises the lock with opening;
        /// writable but not shared, or not writable, opens the file with read-only false.
        /// </summary>
        protected void ExecuteEditCommand(object objArguments)
        {
            if (this.HasWritingRights == true)
            {
                if (this.SharedWithRights == SharedWithRights.SharedToEdit || this.IsSharedByUser)
                {
                    RaiseLockSharedExperience(this, true);
                }
                else
                {
                    RaiseOpenRecentProject(this.Filename, false);
                }
            }
            else
            {
                RaiseOpenRecentProject(this.Filename, false);
            }
        }

        /// <summary>
        /// Cancel and delete are likewise always allowed; only the server-related commands depend
        /// on IsOnline.
        /// </summary>
        protected virtual bool CanExecuteOpenCommand(object objArguments)
        {
            return true;
        }

        protected virtual bool CanExecutePublishCommand(object objArguments)
        {
            return IsOnline;
        }
        
        protected virtual bool CanExecuteDownloadCommand(object objArguments)
        {
            // A record in Error or Uploading state cannot be downloaded even when online and not
            // locked by writers.
            if (this.ExperienceStatus == ExperienceStatusType.Error || this.ExperienceStatus == ExperienceStatusType.Uploading)
            {
                return false;
            }

            return IsOnline && CanAccessProjectOnServer;
        }

        protected virtual bool CanExecuteManageCommand(object objArguments)
        {
            return IsOnline;
        }

        protected virtual bool CanExecuteCancelCommand(object objArguments)
        {
            return true;
        }

        protected virtual bool CanExecuteDeleteCommand(object objArguments)
        {
            return true;
        }

        protected virtual bool CanExecutePlayCommand(object objArguments)
        {
            // Only an offline cloud item is blocked; local and unavailable items stay playable
            // offline.
            if (IsOnline == false && this.ExperienceType == ExperienceType.Cloud)
            {
                return false;
            }

            return true;
        }

        protected virtual bool CanExecuteEditCommand(object objArguments)
        {
            // This check runs before the token check and has side effects: for a writable shared
            // item outside the Enterprise edition it sets the edition flag and refuses. Only an
            // edition string equal to "ENTERPRISE", ignoring case, passes.
            if (this.HasWritingRights == true)
            {
                if (this.IsSharedByUser || (this.SharedWithRights == SharedWithRights.SharedToEdit))
                {
                    if (!string.Equals(EditionLevel, "ENTERPRISE", StringComparison.CurrentCultureIgnoreCase))
                    {
                        IsEditButtonDisabledFromEditionLevel = true;
                        return false;
                    }
                }
            }

            if (this.HasWritingRights == true)
            {
                // With Enterprise edition, a writable shared item is still refused when this user
                // holds no token and a lock date from someone else exists. A lock held by this
                // user sets HasToken and leaves LockedDate null, so it passes.
                if (this.IsSharedByUser || (this.SharedWithRights == SharedWithRights.SharedToEdit))
                {
                    if (!this.HasToken)
                    {
                        if (this.LockedDate != null)
                        {
                            IsEditButtonDisabledFromToken = true;
                            return false;
                        }
                    }
                }
            }

            // Items without writing rights, or not shared, are always editable by this check.
            return true;
        }

        #endregion

        #endregion Commands

        #region Methods

        public RecentProjectItem()
        {
        }

        public RecentProjectItem(string strExperienceID, string file, bool bIsOnline)
        {
            // IsOnline and ExperienceID are set before anything that may read them; the snapshot
            // work and the commands need both.
            IsOnline = bIsOnline;
            ExperienceID = (strExperienceID != null) ? strExperienceID : "";
            Filename = (file != null) ? file : "";
            this.Name = Path.GetFileNameWithoutExtension(file);

            try
            {
                // The file header date is preferred. If no date is parsed, the file's write time
                // in UTC is used, and any exception falls back to the current UTC time.
                if (GetIFXInfos(file) == false)
                    LastModified = File.GetLastWriteTime(file).ToUniversalTime();
            }
            catch
            {
                LastModified = DateTime.UtcNow;
            }

            // A freshly scanned file has no separate open time, so it takes the modification time.
            LastOpened = LastModified;

            // For "D:\P\Tour.dat" the candidates are "D:\P\Tour_Files\Snapshots\default.jpg" and
            // "D:\P\Files\Snapshots\default.jpg".
            string strSnapshotFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), this.Name + "_Files\\Snapshots\\default.jpg");
            string strOldSnapshotFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), "Files\\Snapshots\\default.jpg");

            // The shared "Files" folder is checked first, so when both pictures exist the
            // per-project one is ignored.
            if (System.IO.File.Exists(strOldSnapshotFile))
            {
                Snapshot = strOldSnapshotFile;
            }
            else if (System.IO.File.Exists(strSnapshotFile))
            {
                Snapshot = strSnapshotFile;
            }
            // If snapshot existed in memory (because the xp opened by user isn't the one published by admin), set the image
            else if (SnapshotService.GetSingleton().GetSnapshot(ExperienceID) != null)
            {
                // Here the image is assigned directly instead of through Snapshot, so no
                // background load is queued and the cached picture is shown as is.
                SnapshotImage = SnapshotService.GetSingleton().GetSnapshot(ExperienceID);
            }

            // Set if it's only playable
            try
            {
                // Existence is checked first so a missing file simply leaves IsPlayOnly false;
                // only an exception from the check marks the item as an error.
                if (File.Exists(file) && IfxHelper.IsIfx2(file))
                {
                    IsPlayOnly = true;
                }
            }
            catch (Exception ex)
            {
                // A failed check marks the item twice: as an error with the message for status
                // displays, and as unavailable with the same message.
                this.ExperienceStatus = ExperienceStatusType.Error;
                this.ErrorMessage = ex.Message;

                this.ExperienceType = ExperienceType.Unavailable;
                this.UnavailableMessage = ex.Message;
            }

            // The commands are created last; their CanExecute methods read the properties assigned
            // above whenever the bindings query them.
            m_cmdOpenCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteOpenCommand, CanExecuteOpenCommand);
            m_cmdPublishCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecutePublishCommand, CanExecutePublishCommand);
            m_cmdDownloadCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteDownloadCommand, CanExecuteDownloadCommand);
            m_cmdManageCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteManageCommand, CanExecuteManageCommand);
            m_cmdCancelCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
            m_cmdDeleteCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteDeleteCommand, CanExecuteDeleteCommand);
            m_cmdPlayCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecutePlayCommand, CanExecutePlayCommand);
            m_cmdEditCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteEditCommand, CanExecuteEditCommand);
        }
        public RecentProjectItem(NetExperienceV4 refExperience, bool bIsOnline)
        {
            // IsOnline is stored first because the commands and the later status rules depend on
            // it.
            IsOnline = bIsOnline;
            // Acquires the current status of the experience
            if (refExperience.Status == 0)
            {
                // The status mapping is: 0 becomes Available, -3 becomes Uploading, and any other
                // value becomes Error. Uploading can be demoted to Error further down.
                ExperienceStatus = ExperienceStatusType.Available;
            }
            else if (refExperience.Status == -3)
            {
                ExperienceStatus = ExperienceStatusType.Uploading;
            }
            else
                ExperienceStatus = ExperienceStatusType.Error;

            // Set informations
            ExperienceID = (refExperience.ExperienceId != null) ? refExperience.ExperienceId : "";
            // A null Location leaves Filename at "", so the name fallback below then yields "".
            if (refExperience.Location != null)
            {
                Filename = refExperience.Location.ToString();
            }
            if (string.IsNullOrWhiteSpace(refExperience.Name))
            {
                // A blank or whitespace server name falls back to the file name without its
                // extension.
                Name = Path.GetFileNameWithoutExtension(Filename);
            }
            else
            {
                Name = refExperience.Name;
            }
            // The modification date is preferred and the upload date is used when it is null; this
            // must precede the Snapshot assignment so the queued load compares against the right
            // date.
            LastModified = refExperience.LastModificationDate != null ? (DateTime)refExperience.LastModificationDate : refExperience.UploadDate;
            LastOpened = LastModified;

            // If snapshot existed in memory (because the xp opened by user isn't the one published), set the image
            if (SnapshotService.GetSingleton().GetSnapshot(ExperienceID) != null)
            {
                // The cached picture is shown at once. The Snapshot assignment below then queues a
                // check that downloads a newer one only when LastModified is later than the cached
                // date.
                SnapshotImage = SnapshotService.GetSingleton().GetSnapshot(ExperienceID);
            }

            Snapshot = refExperience.Thumbnail;

            // Set information about shared experiences and experience types
            this.ExperienceType = ExperienceType.Cloud;

            // Count() greater than zero is required here, so an empty list leaves IsSharedWithUser
            // false and SharedWithRights at its default.
            if (refExperience.SharedWith != null && refExperience.SharedWith.Count() > 0)
            {
                IsSharedWithUser = true;

                // If user has write rights, thumbnail cliquable
                var userWithEditRights = refExperience.SharedWith.Where(user => user != null && user.ShareRights != null && user.ShareRights[2]).FirstOrDefault();
                // Any single entry with the edit flag is enough; null entries and entries without
                // a rights array are skipped.
                if (userWithEditRights != null)
                {
                    this.SharedWithRights = SharedWithRights.SharedToEdit;
                }
                else
                {
                    // If user has read-only rights, alert-thumbnail cliquable
                    var userWithReadRights = refExperience.SharedWith.Where(user => user != null && user.ShareRights != null && user.ShareRights[1]).FirstOrDefault();
                    // The read flag is checked only when no entry grants edit, so edit wins when
                    // both appear.
                    if (userWithReadRights != null)
                    {
                        this.SharedWithRights = SharedWithRights.SharedToRead;
                    }
                    else
                    {
                        // If user has play-only rights, no thumbnail cliquable
                        var userWithPlayRights = refExperience.SharedWith.Where(user => user != null && user.ShareRights != null && user.ShareRights[16]).FirstOrDefault();
                        // If no entry has any of the three flags, SharedWithRights keeps its
                        // default value.
                        if (userWithPlayRights != null)
                        {
                            this.SharedWithRights = SharedWithRights.SharedToPlay;
                        }
                    }
                }
            }

            // Manage experience shared by user
            if (refExperience.SharedBy != null)
            {
                // Depending on user's rights, no thumbnail cliquable or thumbnail + alert cliquable
                IsSharedByUser = true;
                // Filled before the CREATEMYXP check below, which may clear it again.
                this.SharedByNameText = refExperience.SharedBy.SharedBy;
                SharedDescription = WebUtility.HtmlDecode(refExperience.Description);

                // The play-only flag takes precedence: when it is set, the edit flag is not
                // checked, so HasWritingRights stays false on this path.
                if (refExperience.SharedBy.ShareRights != null)
                {
                    if (refExperience.SharedBy.ShareRights[16] == true)
                    {
                        this.IsPlayOnly = true;
                    }
                    else if (refExperience.SharedBy.ShareRights[2] == true)
                    {
                        this.HasWritingRights = true;
                    }
                }
            }
            else
            {
                // A record without SharedBy cannot stay Uploading; for example, status -3 with no
                // SharedBy ends as Error.
                if (this.ExperienceStatus == ExperienceStatusType.Uploading)
                {
                    this.ExperienceStatus = ExperienceStatusType.Error;
                }
            }

            // Manage experience already open for edition by someone else
            if (refExperience.NbWriters > 0)
            {
                // Any writer count above zero blocks download; zero or negative counts leave
                // access allowed.
                CanAccessProjectOnServer = false;
            }

            // Manage experiences uploaded by newer professional APIs
            int iApiNumber;
            // A value such as "12" becomes 12, while null or non-numeric text leaves ApiNumber at
            // -1.
            if (refExperience.ApiNumber != null && int.TryParse(refExperience.ApiNumber, out iApiNumber))
            {
                ApiNumber = iApiNumber;
            }

            // Mange token info
            if (refExperience.LockedDate.HasValue == true)
            {
                // The comparison ignores case, so locks under the same address in different letter
                // case count as this user's token. Another user's lock records its date, address
                // and name for display instead of setting HasToken.
                if (!this.CustomerEmail.Equals(refExperience.LockedByEmail, StringComparison.InvariantCultureIgnoreCase))
                {
                    LockedDate = refExperience.LockedDate;
                    LockedByEmail = refExperience.LockedByEmail;
                    LockedByName = refExperience.LockedByName;
                }
                else
                {
                    HasToken = true;
                    // Holding the token also turns an Uploading status into Error.
                    if (this.ExperienceStatus == ExperienceStatusType.Uploading)
                    {
                        this.ExperienceStatus = ExperienceStatusType.Error;
                    }
                }
            }

            // Manage experience shared by user
            if (refExperience.SharedWith != null)
            {
                // This second scan runs even when SharedBy granted only play rights, so an edit
                // entry here still sets HasWritingRights.
                var xp = refExperience.SharedWith.Where(user => user != null && user.ShareRights != null && user.ShareRights[2]).FirstOrDefault();
                if (xp != null)
                {
                    IsOwnerOfCollaborativeXP = true;
                    HasWritingRights = true;
                }
            }

            // Store the experience storage name
            StorageName = refExperience.StorageName;

            // Any platform value other than "unknown" is kept as given, including null.
            Platform = (refExperience.Platform == "unknown") ? TargetPlatform.all.ToString() : refExperience.Platform;

            // For CREATEMYXP records the sharer name set above is cleared, so such items show no
            // "shared by" text.
            if (refExperience.Kind == "CREATEMYXP")
            {
                IsCreateMyXP = true;
                this.SharedByNameText = string.Empty;
            }

            m_cmdOpenCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteOpenCommand, CanExecuteOpenCommand);
            m_cmdPublishCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecutePublishCommand, CanExecutePublishCommand);
            m_cmdDownloadCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteDownloadCommand, CanExecuteDownloadCommand);
            m_cmdManageCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteManageCommand, CanExecuteManageCommand);
            m_cmdCancelCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
            m_cmdDeleteCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteDeleteCommand, CanExecuteDeleteCommand);
            m_cmdPlayCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecutePlayCommand, CanExecutePlayCommand);
            m_cmdEditCommand = new MVVM.ViewModel.IFWDelegateCommand(ExecuteEditCommand, CanExecuteEditCommand);
        }

        //------------------------------------------------
        public void NotifyChanged()
        {
            // Raises the three notifications without changing any value, so bindings re-read the
            // current snapshot and dates.
            NotifyPropertyChanged("Snapshot");
            NotifyPropertyChanged("SnapshotImage");
            NotifyPropertyChanged("LastModified");
        }

        /// <summary>
        /// Resets sharing, locking and status to a plain local item; name, ID, path, platform,
        /// description and snapshot are left untouched.
        /// </summary>
        public virtual void SetValuesForNewLocalExperience()
        {
            this.ExperienceType = ExperienceType.Local;
            this.IsSharedByUser = false;
            this.IsPlayOnly = false;
            this.HasWritingRights = false;
            // Assigning the default date refreshes DisplayedLastModified only when LastModified
            // was not already the default.
            this.LastModified = default(DateTime);
            this.IsSharedWithUser = false;
            this.HasToken = false;
            this.SharedWithRights = SharedWithRights.None;
            this.IsOwnerOfCollaborativeXP = false;
            this.LastOpened = DateTime.UtcNow;
            this.LockedDate = null;
            this.LockedByEmail = string.Empty;
            this.LockedByName = string.Empty;
            this.ExperienceStatus = ExperienceStatusType.Available;
            this.IsCreateMyXP = false;
        }

        /// <summary>
        /// Copies the state of an earlier entry for the same project onto this one; the argument
        /// must not be null. ID, name, path, snapshot, IsOnline, ApiNumber and StorageName are not
        /// copied, and LastOpened is stamped with the current UTC time.
        /// </summary>
        public virtual void GetValuesFromProject(RecentProjectItem refPreviousProject)
        {
            this.ExperienceType = refPreviousProject.ExperienceType;
            this.IsSharedByUser = refPreviousProject.IsSharedByUser;
            this.IsPlayOnly = refPreviousProject.IsPlayOnly;
            this.HasWritingRights = refPreviousProject.HasWritingRights;
            this.LastModified = refPreviousProject.LastModified;
            this.IsSharedWithUser = refPreviousProject.IsSharedWithUser;
            this.HasToken = refPreviousProject.HasToken;
            this.SharedWithRights = refPreviousProject.SharedWithRights;
            this.IsOwnerOfCollaborativeXP = refPreviousProject.IsOwnerOfCollaborativeXP;
            this.LastOpened = DateTime.UtcNow;
            this.LockedDate = refPreviousProject.LockedDate;
            this.LockedByEmail = refPreviousProject.LockedByEmail;
            this.LockedByName = refPreviousProject.LockedByName;
            this.ExperienceStatus = refPreviousProject.ExperienceStatus;
            this.IsCreateMyXP = refPreviousProject.IsCreateMyXP;
            this.Platform = refPreviousProject.Platform;
            this.SharedDescription = refPreviousProject.SharedDescription;
            // The condition reads the flags just copied onto this item, so the sharer name follows
            // only for items shared by the user or writable.
            if (this.IsSharedByUser || this.HasWritingRights)
            {
                this.SharedByNameText = refPreviousProject.SharedByNameText;
            }
        }

        //------------------------------------------------

        private bool GetIFXInfos(string strFilePath)
        {
            // Returns true only when a modification date is read from the file header. ApiNumber
            // may be updated even when the method returns false.
            if (File.Exists(strFilePath) == true)
            {
                try
                {
                    using (System.IO.StreamReader reader = new StreamReader(strFilePath))
                    {
                        // ReadLine returns null past the end of the file, which the IsNullOrEmpty
                        // checks below treat as "not found".
                        string firstLine = reader.ReadLine();
                        string secondLine = reader.ReadLine();
                        string thirdLine = reader.ReadLine();

                        string strLine = string.Empty;

                        // General case
                        if (!string.IsNullOrEmpty(firstLine) && firstLine.Contains("LastModificationDate=\""))
                        {
                            // The first line must contain the quoted form, while the second and
                            // third lines need only the bare word.
                            strLine = firstLine;
                        }
                        else if (!string.IsNullOrEmpty(secondLine) && secondLine.Contains("LastModificationDate"))
                        {
                            strLine = secondLine;
                        }
                        // Preferences file case
                        else if (!string.IsNullOrEmpty(thirdLine) && thirdLine.Contains("LastModificationDate"))
                        {
                            strLine = thirdLine;
                        }

                        if (!string.IsNullOrEmpty(strLine))
                        {
                            // For a line containing LastModificationDate="X" ApiNumber="7", this
                            // substring starts at the attribute name; splitting it on quotes gives
                            // "LastModificationDate=", "X" and so on, so element 1 is the date
                            // text.
                            string valueLast = strLine.Substring(strLine.IndexOf("LastModificationDate=\""));

                            string valueApi = string.Empty;
                            string[] valueAPIs;
                            if (strLine.Contains("ApiNumber=\""))
                            {
                                // The same split gives "ApiNumber=", "7" and the rest, so element
                                // 1 is the number text; non-numeric text leaves ApiNumber
                                // unchanged.
                                valueApi = strLine.Substring(strLine.IndexOf("ApiNumber=\""));
                                valueAPIs = valueApi.Split('\"');
                                int apinumber = -1;
                                if (int.TryParse(valueAPIs[1], out apinumber))
                                {
                                    ApiNumber = apinumber;
                                }
                            }

                            string[] parsedStringLast = valueLast.Split('\"');

                            // first item in parsedString is "LastModificationDate=" => second it the information
                            DateTime dt = new DateTime();
                            // The date is parsed with the current culture; a value without zone
                            // information is treated as local time before conversion to UTC.
                            if (DateTime.TryParse(parsedStringLast[1], out dt))
                            {
                                LastModified = dt.ToUniversalTime();

                                // On success the caller skips the file write time and keeps this
                                // header date.
                                return true;
                            }
                        }
                        else
                        {
                            // No header line carried the date, so the caller falls back to the
                            // file's write time.
                            return false;
                        }
                    }
                }
                catch
                {
                    // Any read or parse error also returns false, sending the caller to the file
                    // write time.
                    return false;
                }
            }

            // Reached for a missing file or when the date text failed to parse; LastModified is
            // then untouched by this method.
            return false;
        }



        #endregion Methods
    }
}
