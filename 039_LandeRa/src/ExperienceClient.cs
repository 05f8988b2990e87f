/*
 * Synchronises one shared experience between a local folder and a remote service, either over HTTP
 * or through a private storage provider described when the session opens. Open records the
 * caller's credentials and asks the server for storage details. It also starts a keep-alive ping.
 * Upload or Download then compares a local manifest with the remote one and transfers the
 * resources listed to add, packing or unpacking zip groups as needed. Close stops the timers and
 * reports success and the collected upload parameters to the server. Progress moves through shared
 * counters: transfer callbacks increment them, and a timer-driven Notify publishes them as events,
 * while Cancel sets a flag that the transfer loops check between files.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Ionic.Zip;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using LandeRa;
using LandeRa.Log;
using TeldaRio.Interface;

using TeldaRio.Interface.Log;

using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using LandeRa.Helpers;
using TeldaRio;

namespace LandeRa {
    /// <summary>
    /// Session object for one experience. Open fills the credential fields, and Ping, the
    /// publication status poll and Close reuse them. The two progress argument objects and the
    /// cancel and error flags are shared between the transfer methods and the timer callbacks,
    /// which run on thread-pool threads.
    /// </summary>
    public class ExperienceClient : IDisposable {
        /// <summary>
        /// Credentials and identifiers captured by Open. Ping and the publication status poll in
        /// Upload read them from here rather than taking them as arguments.
        /// </summary>
        private string _securityKey;
        private string _deviceId;
        private string _userId;
        private string _licenseId;
        private string _application;
        private string _version;
        private string _experienceId;

        /// <summary>
        /// Storage description returned by the server in Open. When it is present and private,
        /// Upload and Download go through a storage provider built from it instead of plain HTTP.
        /// </summary>
        private TelveFenMCStorage _storage;
        /// <summary>
        /// Set once BaseUrl is assigned. After that, Download moves each requested URL onto the
        /// assigned scheme, host and port.
        /// </summary>
        private bool IsBaseUrlRewrited;

        public string xp_url { get; set; }
        public int xp_sizeifx { get; set; }
        public int xp_sizejson { get; set; }

        public int xp_size { get; set; }
        public int xp_apiNumber { get; set; }
        public string xp_name { get; set; }

        public string BaseUrl {
            get { return baseUrl; }
            set {
                IsBaseUrlRewrited = true;
                Uri url = new Uri(value);
                Uri currentBaseUri = new Uri(baseUrl);
                baseUrl = new UriBuilder(url.Scheme, url.Host, url.Port, currentBaseUri.PathAndQuery).Uri.ToString();
            }
        }

        /// <summary>
        /// Alias for BaseUrl, so assigning it goes through the same host-only rewrite.
        /// </summary>
        public string ServerUrl {
            get { return BaseUrl; }
            set { BaseUrl = value; }
        }
        public string CMSServerUrl {
            get { return _CMSServerUrl; }
            set { _CMSServerUrl = value; }
        }
        /// <summary>
        /// Size threshold in bytes for storage-provider downloads. A value above zero makes
        /// Download write an empty placeholder for any non-zip, non-json resource whose length
        /// reaches it. The default of -1 disables it.
        /// </summary>
        public long SkipFileSize {
            get { return _SkipFileSize; }
            set { _SkipFileSize = value; }
        }
        /// <summary>
        /// When true, storage-provider downloads log failing resources and skip them, and a zip
        /// extraction failure no longer aborts Download.
        /// </summary>
        public bool SkipErrors {
            get { return _SkipErrors; }
            set { _SkipErrors = value; }
        }
        private bool _SkipErrors = false;
        private string _url;

        /// <summary>
        /// Upload parameters gathered by UploadCMS and the storage branch of Upload, and sent to
        /// the server by Close. NameValueCollection.Add appends, so a key added twice in one
        /// session carries both values.
        /// </summary>
        private NameValueCollection _xpParameters = new NameValueCollection();
        /// <summary>
        /// Default service root. The BaseUrl setter keeps this path and replaces only the scheme,
        /// host and port.
        /// </summary>
        private string baseUrl = "https://sharing.example/xp/v2";
        private string _CMSServerUrl = "http://cms.example";
        private long _SkipFileSize = -1;
        private Mode _mode;
        /// <summary>
        /// Error flag that Close sends inverted to the server as the success indicator. Transfer
        /// failures and Cancel set it, and a fully checked resource list clears it before uploading
        /// starts.
        /// </summary>
        private bool _onerror;
        private bool _canceled;
        /// <summary>
        /// Period of the progress timer in milliseconds. Zero or below disables progress events
        /// entirely, because Notify returns before firing or rescheduling.
        /// </summary>
        private int _progressNotificationTimeout;

        /// <summary>
        /// Running totals updated by the transfer callbacks. Notify copies them into fresh argument
        /// objects before raising events.
        /// </summary>
        private ProgressDownloadEventArgs _progressDownloadEventArgs;
        private ProgressUploadEventArgs _progressUploadEventArgs;

        /// <summary>
        /// Keep-alive period in milliseconds, used for the first Ping and each later one; 600000 is
        /// ten minutes.
        /// </summary>
        public int pingTimeout = 600000;
        /// <summary>
        /// Retry delays in units of 100 ms: attempt n waits FibonacciSerie[n] times 100 ms. The
        /// seven retries therefore wait 100, 100, 200, 300, 500, 800 and 1300 ms, 3300 ms in all,
        /// and the eighth failure is rethrown.
        /// </summary>
        public int[] FibonacciSerie = new int[] { 1, 1, 2, 3, 5, 8, 13 };
        private System.Threading.Timer _timer;
        private System.Threading.Timer _pingTimer;

        /// <summary>
        /// Gate flags for Notify. Upload and Download each clear their own flag when they start
        /// reporting and set it again after the final event.
        /// </summary>
        private bool _stopUploadNotification = true;
        private bool _stopDownloadNotification = true;
        /// <summary>
        /// HTTP client of the transfer in progress, kept so that Cancel, possibly called from
        /// another thread, can cancel it.
        /// </summary>
        private WebDownloaderClient CurrentWebDownloaderClient;

        public enum Mode {
            Read,
            Write,
            Play
        }

        /// <summary>
        /// Both progress argument sets start with their start date and timestamp equal to now. The
        /// progress timer is created stopped, with an infinite due time, and only starts ticking
        /// when Notify first reschedules it.
        /// </summary>
        public ExperienceClient(int progressNotificationTimeout) {
            _isOpened = false;

            _onerror = false;

            _progressDownloadEventArgs = new ProgressDownloadEventArgs();
            _progressDownloadEventArgs.StartDate = System.DateTime.UtcNow;
            _progressDownloadEventArgs.TimeStampDate = _progressDownloadEventArgs.StartDate;

            _progressUploadEventArgs = new ProgressUploadEventArgs();
            _progressUploadEventArgs.StartDate = System.DateTime.UtcNow;
            _progressUploadEventArgs.TimeStampDate = _progressUploadEventArgs.StartDate;

            _progressNotificationTimeout = progressNotificationTimeout;
            _timer = new Timer(Notify, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Publishes a snapshot of each active transfer's progress and then re-arms the timer, so a
        /// direct call such as Notify(null) both raises an immediate event and starts the periodic
        /// ticks. A negative total for a direction means no size is known, and no event is raised
        /// for it.
        /// </summary>
        private void Notify(object state) {
            if (_progressNotificationTimeout <= 0) {
                return;
            }

            if (!_stopDownloadNotification && OnProgressDownload != null && _progressDownloadEventArgs.TotalBytesToDownload >= 0) {
                // A new argument object is raised each time, so handlers never see the shared
                // counters change under them.
                ProgressDownloadEventArgs e = new ProgressDownloadEventArgs();
                e.StartDate = _progressDownloadEventArgs.StartDate;
                e.TimeStampDate = _progressDownloadEventArgs.TimeStampDate;
                e.TotalBytesDownloaded = _progressDownloadEventArgs.TotalBytesDownloaded;
                e.TotalBytesToDownload = _progressDownloadEventArgs.TotalBytesToDownload;
                // The reported count is clamped to the range from 0 to the total. For example, -5
                // is reported as 0, and 1200 of 1000 bytes is reported as 1000/1000.
                if (e.TotalBytesDownloaded < 0) {
                    e.TotalBytesDownloaded = 0;
                }
                if (e.TotalBytesDownloaded >= e.TotalBytesToDownload) {
                    e.TotalBytesDownloaded = e.TotalBytesToDownload;
                    _stopUploadNotification = true;
                }
                OnProgressDownload(this, e);
                Logger.Debug(String.Format("OnProgressDownload {0}/{1}", e.TotalBytesDownloaded, e.TotalBytesToDownload));
            }

            if (!_stopUploadNotification && OnProgressUpload != null && _progressUploadEventArgs.TotalBytesToUpload >= 0) {
                ProgressUploadEventArgs e = new ProgressUploadEventArgs();
                e.StartDate = _progressUploadEventArgs.StartDate;
                e.TimeStampDate = _progressUploadEventArgs.TimeStampDate;
                e.TotalBytesUploaded = _progressUploadEventArgs.TotalBytesUploaded;
                e.TotalBytesToUpload = _progressUploadEventArgs.TotalBytesToUpload;
                if (e.TotalBytesUploaded < 0) {
                    e.TotalBytesUploaded = 0;
                }
                if (e.TotalBytesUploaded >= e.TotalBytesToUpload) {
                    e.TotalBytesUploaded = e.TotalBytesToUpload;
                    _stopDownloadNotification = true;
                }
                OnProgressUpload(this, e);
                Logger.Debug(String.Format("OnProgressUpload {0}/{1}", e.TotalBytesUploaded, e.TotalBytesToUpload));
            }

            // Re-arming happens from inside the callback. A failure here, such as after Close has
            // disposed the timer and cleared the field, is logged instead of being thrown on the
            // timer thread.
            try {
                _timer.Change(_progressNotificationTimeout, _progressNotificationTimeout);
            } catch (Exception e) {
                Logger.Error("Unmanaged error on notification", e);
            }
        }

        public event EventHandler<ProgressDownloadEventArgs> OnProgressDownload;
        public event EventHandler<ProgressUploadEventArgs> OnProgressUpload;
        public event EventHandler<EventArgs> OnDownloadCompleted;

        private ILogger _logger = null;

        /// <summary>
        /// Created on first use, so a logger assigned before any call replaces the default
        /// entirely.
        /// </summary>
        public ILogger Logger {
            get {
                if (_logger == null) {
                    _logger = new Log.DefaultLogger();
                }
                return _logger;
            }

            set {
                _logger = value;
            }
        }

        /// <summary>
        /// Needs no prior Open. An ExperienceException is logged and rethrown as it is; any other
        /// failure becomes the generic Other error with the original as inner exception.
        /// </summary>
        public void Dismiss(string securityKey, string deviceId, string userId, string licenseId, string application, string version, string experienceId) {
            try {
                ExperienceHelper.DismissExperience(BaseUrl, experienceId, securityKey, deviceId, userId, licenseId, application, version);
            } catch (ExperienceException eux) {
                Logger.Warning("Error on dismiss", eux);
                throw eux;
            } catch (Exception ex) {
                Logger.Error("Dismiss Error 6099:" + ex.ToString() + ex.StackTrace);
                throw Errors.Get(Errors.Error.Other, null, ex);
            }
            // The security key is masked in the log line.
            Logger.Debug(String.Format("Dismiss({0},{1},{2},{3},{4},{5})", "***", deviceId, userId, licenseId, application, version));
        }

        private bool _isOpened;
        public bool IsOpened {
            get { return _isOpened; }
        }

        /// <summary>
        /// Keep-alive callback running on a timer thread. Every failure of the ping is ignored, and
        /// the timer is then re-armed for the next period.
        /// </summary>
        private void Ping(object state) {
            try {
                ExperienceHelper.PingExperience(BaseUrl, this._experienceId, this._securityKey, _deviceId, _userId, _licenseId, _application, _version);
            } catch {

            }
            try {
                _pingTimer.Change(pingTimeout, pingTimeout);
            } catch {

            }
        }

        /// <summary>
        /// Fetches configuration without needing Open. Failures that are not ExperienceException
        /// are wrapped as ExperienceConfigurationRequestFailedOther.
        /// </summary>
        public TelveFenMCConfiguration GetConfiguration(string securityKey, string deviceId, string userId, string licenseId, string application, string version) {
            try {
                return ExperienceHelper.GetConfiguration(BaseUrl, securityKey, deviceId, userId, licenseId, application, version);
            } catch (ExperienceException eux) {
                Logger.Warning("Error on get configuration", eux);
                throw eux;
            } catch (Exception ex) {
                Logger.Error("Open Error 6299:" + ex.ToString() + ex.StackTrace);
                throw Errors.Get(Errors.Error.ExperienceConfigurationRequestFailedOther, null, ex);
            }
        }
        /// <summary>
        /// Handler attached to storage providers in Upload and Download. It calls GetConfiguration
        /// on the provider that raised the event.
        /// </summary>
        void Store_OnConfigurationChange(object sender, TeldaRio.Interface.StorageEventArgs e) {
            IStorageProvider storeProvider = sender as IStorageProvider;
            storeProvider.GetConfiguration();
        }

        public bool Canceled {
            get { return _canceled; }
        }

        /// <summary>
        /// Sets the flag that the transfer loops check after each resource, and marks the session
        /// as failed so Close reports no success. It then calls Cancel on the current HTTP client
        /// and closes the session, which also stops both timers.
        /// </summary>
        public void Cancel() {
            _canceled = true;
            _onerror = true;
            try {
                if (CurrentWebDownloaderClient != null) {
                    CurrentWebDownloaderClient.Cancel();
                }
            } catch (Exception ex) {
                Logger.Error("Error cancelling download client", ex);
            }
            this.Close();
        }

        public void Dispose() {

        }

        /// <summary>
        /// Uploads the CMS dictionary values named by dictionary first, then the experience itself.
        /// The manifest is parsed once here and handed to the second Upload, so it is not read
        /// again.
        /// </summary>
        public Experience Upload(String ifx, string dictionary) {
            Experience ifxExperience = null;
            try {
                ifxExperience = ExperienceHelper.LoadFromFile(ifx);
            } catch (ExperienceException eux) {
                Logger.Warning("Error on upload", eux);
                throw eux;
            } catch (Exception ex) {
                Logger.Error("Upload Error 6301:" + ex.ToString() + ex.StackTrace);
                throw Errors.Get(6301, ": " + Path.GetFileName(ifx), ex);
            }
            if (ifxExperience == null) {
                throw Errors.Get(6302, ": " + Path.GetFileName(_url));
            }
            UploadCMS(ifxExperience, dictionary);
            return Upload(ifx, ifxExperience);
        }
        /// <summary>
        /// Pushes dictionary keys and changed values to the CMS server and records dictionaryid and
        /// valuesid for Close. The steps run in a fixed order: check both local XML files, parse
        /// them, fetch the server copy and upload the keys. Only when the values differ does it
        /// then verify referenced files, upload them, upload the values XML and delete local files
        /// the server copy lists for removal.
        /// </summary>
        private void UploadCMS(Experience ifx, string valuesId) {
            Logger.Debug(String.Format("UploadCMS({0},{1})", ifx.Id, valuesId));

            // The properties path joins FileNamePath and CMSDictionaryFilename with no separator.
            // The values file sits in the directory of CMSDictionaryFilename and is named after
            // valuesId with an .xml extension.
            string dictionaryProperties = String.Format("{0}{1}", ifx.FileNamePath, ifx.CMSDictionaryFilename);
            string dictionaryValues = String.Format("{0}/{1}/{2}.xml", ifx.FileNamePath, Path.GetDirectoryName(ifx.CMSDictionaryFilename), valuesId);
            try {
                if (!File.Exists(dictionaryProperties)) {
                    _onerror = true;
                    throw Errors.Get(6300, ": " + Path.GetFileName(dictionaryProperties));
                }
                if (!File.Exists(dictionaryValues)) {
                    _onerror = true;
                    throw Errors.Get(6300, ": " + Path.GetFileName(dictionaryValues));
                }

                // get dictionary properties id to upload
                string dictionaryPropertiesContent = File.ReadAllText(dictionaryProperties);
                string dictionaryPropertiesId = ManifestHelper.GetCMSDictionaryId(dictionaryPropertiesContent);

                // get dictionary values to upload
                string dictionaryValuesContent = File.ReadAllText(dictionaryValues);
                Experience srcValuesExperience = null;
                try {
                    srcValuesExperience = ManifestHelper.ExtractCmsManifest(dictionaryValuesContent, Path.GetFileName(dictionaryValues));
                } catch (ExperienceException eux) {
                    Logger.Warning("UploadCMS Error on upload", eux);
                    throw eux;
                } catch (Exception ex) {
                    Logger.Error("UploadCMS Error 6301:" + ex.ToString() + ex.StackTrace);
                    throw Errors.Get(6301, ": " + valuesId, ex);
                }

                if (srcValuesExperience == null) {
                    throw Errors.Get(6302, ": " + valuesId);
                }

                // check if changes are avaiable ?
                Experience destValuesExperience = null;
                string destDictionaryValuesContent;
                // An ExperienceException while fetching or parsing the server copy leaves
                // destValuesExperience null, and the comparison below then runs against null. Any
                // other failure aborts with a warning.
                try {
                    destDictionaryValuesContent = CmsHelper.DownloadDictionaryValues(CMSServerUrl, valuesId);
                    destValuesExperience = destDictionaryValuesContent == null ? null : ManifestHelper.ExtractCmsManifest(destDictionaryValuesContent, Path.GetFileName(dictionaryValues));
                } catch (ExperienceException) {
                } catch (Exception ex) {
                    Logger.Warning("Technical error on UploadCMS", ex);
                    throw ex;
                }

                // upload keys
                CmsHelper.UploadDictionaryKey(CMSServerUrl, dictionaryPropertiesId, dictionaryPropertiesContent);

                // Keys are uploaded whatever the comparison says. A result of zero skips the whole
                // file block, but the parameters for Close are still recorded.
                int comparisonResult = srcValuesExperience.CompareTo(destValuesExperience);
                // Changes avaiable on dictionary values ?
                if (comparisonResult != 0) {
                    // Check if all files referenced in dictionary values exist before pushing to the server
                    var notFoundList = new List<string>();
                    var notFoundUriList = new List<Uri>();
                    string filenameToUpload;
                    // Every missing non-alternate file is collected before anything is sent. One
                    // 6307 error therefore lists all of them, and no value file reaches the server
                    // in that case.
                    foreach (var valuesResourceToAdd in srcValuesExperience.FilesToAdd) {
                        filenameToUpload = String.Format("{0}/{1}/{2}", ifx.FileNamePath, valuesResourceToAdd.Path, valuesResourceToAdd.FileName);
                        if (!File.Exists(filenameToUpload) && !valuesResourceToAdd.Alternate) {
                            notFoundList.Add(valuesResourceToAdd.FileName);
                            notFoundUriList.Add(valuesResourceToAdd.Uri);
                            Logger.Warning("UploadCMS: 6307 file not found:" + filenameToUpload);
                        }
                    }

                    // one or some files are not present in dictionary folder
                    if (notFoundList.Count > 0) {
                        throw Errors.Get(6307, String.Join(", ", notFoundList), null, notFoundUriList);
                    }

                    // every referenced files exist, start to upload it to the server
                    _onerror = false;


                    // Upload new files
                    foreach (var valuesResourceToUpload in srcValuesExperience.FilesToAdd) {
                        // Inside this loop any missing file, alternate or not, raises 6307. Each
                        // successful upload marks the resource as existing.
                        try {
                            filenameToUpload = String.Format("{0}/{1}/{2}", ifx.FileNamePath, valuesResourceToUpload.Path, valuesResourceToUpload.FileName);
                            if (!File.Exists(filenameToUpload)) {
                                throw Errors.Get(6307, Path.GetFileName(filenameToUpload));
                            }
                            CmsHelper.UploadDictionaryValue(CMSServerUrl, valuesId, valuesResourceToUpload.Key, filenameToUpload);
                            valuesResourceToUpload.Status = (int)ExperienceResourceFile._status.exist;
                        } catch (ExperienceException eux) {
                            Logger.Warning("Error on UploadCMS", eux);
                            _onerror = true;
                            throw eux;
                        } catch (Exception ex) {
                            Logger.Error("UploadCMS Error  6306:" + ex.ToString() + ex.StackTrace);
                            _onerror = true;
                            throw Errors.Get(6306, null, ex);
                        }

                        // upload cancelled by user
                        if (Canceled) {
                            // A cancel stops after the current file. The values XML below is still
                            // uploaded.
                            break;
                        }
                    }

                    // Add or change dictionary values XML 
                    CmsHelper.UploadDictionaryValues(CMSServerUrl, valuesId, dictionaryValuesContent);

                    // after CMS upload, if cancel by user then no file deleting
                    if (Canceled) {
                        // On cancel, local deletions are skipped and the dictionary parameters for
                        // Close are not recorded.
                        return;
                    }

                    // Deleting files not presents anymore in dictionary
                    if (destValuesExperience != null && destValuesExperience.FilesToRemove.Count > 0) {
                        // Each entry of the server copy's FilesToRemove is deleted under the local
                        // experience folder. A failed delete only logs a warning.
                        string filenameToDelete;
                        foreach (var valuesResourceToDelete in destValuesExperience.FilesToRemove) {
                            try {
                                filenameToDelete = String.Format("{0}/{1}/{2}", ifx.FileNamePath, valuesResourceToDelete.Path, valuesResourceToDelete.FileName);
                                File.Delete(filenameToDelete);
                            } catch (Exception ex) {
                                Logger.Warning("UploadCMS: Cannot delete on local storage the file " + valuesResourceToDelete.FileName, ex);
                            }
                        }
                    }
                }

                // Add dictionary parameters for technical upload to the server
                _xpParameters.Add("dictionaryid", dictionaryPropertiesId);
                // Recorded only after a pass that did not throw or cancel; Close sends them with
                // the upload result.
                _xpParameters.Add("valuesid", valuesId);

            } catch (ExperienceException eux) {
                Logger.Warning("Error on UploadCMS", eux);
                _onerror = true;
                throw eux;
            } catch (Exception ex) {
                Logger.Error("UploadCMS Error 6399:" + ex.ToString() + ex.StackTrace);
                _onerror = true;
                throw Errors.Get(6399, ex.ToString(), ex);
            }
        }
        /// <summary>
        /// Publishes a local manifest and its resources. It returns null on every path that does
        /// not throw, including a cancel. With a private storage granted by Open, it writes through
        /// a provider and records the publication parameters itself. Otherwise it uploads over HTTP
        /// in chunks, then polls the server once a second until the experience is reported as
        /// published.
        /// </summary>
        public Experience Upload(string ifx, Experience source = null) {
            bool published = false;
            Logger.Debug(String.Format("Upload({0})", ifx));
            // The mode only produces a warning here; the upload continues in any mode.
            if (this._mode != Mode.Write) {
                Logger.Warning("In Read mode upload not allowed!");
            }

            IStorageProvider store = null;
            // The provider is built and initialised before the local file is checked, so storage
            // errors come first. They surface as 6313 with the provider's display message when it
            // has one, and as 6308 otherwise.
            if (_storage != null && _storage.IsPrivate) {
                store = StorageFactory.GetStorageProviderStatic(_storage.Id, _storage.StorageType, _storage.Configuration, new StorageProviderLogger(Logger));
                try {
                    store.OnConfigurationChange += new EventHandler<StorageEventArgs>(Store_OnConfigurationChange);
                    store.OnWriteProgress += new EventHandler<WriteNotificationEventArgs>(Store_OnWriteProgress);
                    store.Initialize();
                } catch (StorageProviderException spex) {
                    string messageToDisplay = spex.Message;

                    if (!String.IsNullOrEmpty(spex.MessageToDisplay)) {
                        messageToDisplay = spex.MessageToDisplay;
                    }
                    Logger.Error("Upload Error 6313:" + messageToDisplay);
                    throw Errors.Get(6313, messageToDisplay);
                } catch (Exception ex) {
                    Logger.Error("Upload Error 6308", ex);
                    throw Errors.Get(6308, ex.Message, ex);
                }
            }

            FileInfo ifxfi = null;
            try {
                if (!File.Exists(ifx)) {
                    _onerror = true;
                    throw Errors.Get(6300, ": " + Path.GetFileName(ifx));
                }
                ifxfi = new System.IO.FileInfo(ifx);
                // A manifest passed in by the two-argument overload is reused; otherwise it is
                // parsed from disk. A null result is reported as 6302.
                Experience localExperience = source;
                if (localExperience == null) {
                    try {
                        localExperience = ExperienceHelper.LoadFromFile(ifx);
                    } catch (ExperienceException eux) {
                        Logger.Warning("Error on upload", eux);
                        throw eux;
                    } catch (Exception ex) {
                        Logger.Error("Upload Error 6301:" + ex.ToString() + ex.StackTrace);
                        throw Errors.Get(6301, ": " + Path.GetFileName(ifx), ex);
                    }
                }
                if (localExperience == null) {
                    throw Errors.Get(6302, ": " + Path.GetFileName(_url));
                }

                // Manifests with an ApiNumber below 6 are rejected with 6303.
                if (localExperience.ApiNumber < 6) {
                    throw Errors.Get(6303, ": " + Path.GetFileName(_url));
                }
                String urlExperience = String.Format("{0}/{1}", BaseUrl, localExperience.Id);

                Experience remoteExperience = null;
                // The storage key uses the raw file name, while the HTTP URL escapes it. An
                // ExperienceException while loading the remote manifest leaves remoteExperience
                // null, and the comparison then runs against null. Any other failure aborts.
                try {
                    if (store != null) {
                        this._url = String.Format("{0}/{1}", urlExperience, localExperience.FileName);
                        remoteExperience = ExperienceHelper.LoadFromStorage(store, this._url, _storage.IsReadOnly);
                    } else {
                        this._url = String.Format("{0}/{1}", urlExperience, Uri.EscapeDataString(localExperience.FileName));
                        remoteExperience = ExperienceHelper.LoadFromUri(this._url);
                    }
                } catch (ExperienceException) {
                } catch (Exception ex) {
                    Logger.Warning("Technical error on upload", ex);
                    throw ex;
                }

                // changes avaiable ?
                int comparisonResult = localExperience.CompareTo(remoteExperience);

                // Resets upload progress, with the total set to zero until the resource list is
                // known, and enables upload notifications.
                _progressUploadEventArgs.StartDate = System.DateTime.UtcNow;
                _progressUploadEventArgs.TimeStampDate = _progressUploadEventArgs.StartDate;
                _progressUploadEventArgs.TotalBytesToUpload = 0;
                _stopUploadNotification = false;

                // Zero means the manifests match. Nothing is transferred, and the method only
                // sends a final notification and returns null.
                if (comparisonResult != 0) {
                    var experienceDirectory = Path.GetDirectoryName(ifx);
                    // Check if all files referenced in dictionary values exist before pushing to the server
                    var notFoundList = new List<string>();
                    var notFoundUriList = new List<Uri>();
                    string filenameToUpload;

                    foreach (var xResource in localExperience.FilesToAdd) {
                        filenameToUpload = String.Format("{0}/{1}/{2}", experienceDirectory, xResource.Path, xResource.FileName);
                        if (!File.Exists(filenameToUpload) && !xResource.Alternate) {
                            notFoundList.Add(xResource.FileName);
                            notFoundUriList.Add(xResource.Uri);
                            Logger.Warning("6307 file not found:" + filenameToUpload);
                        }
                    }

                    // one or some files are not present in experience folder
                    if (notFoundList.Count > 0) {
                        throw Errors.Get(6307, String.Join(", ", notFoundList), null, notFoundUriList);
                    }

                    List<ZipFileInfo> zips = new List<ZipFileInfo>();
                    // every referenced files exist, start to upload it to the server
                    try {
                        // Resources sharing a SourceFileName are grouped into one zip whose size
                        // is the sum of its members' lengths. For example, a.png of 10 bytes and
                        // b.png of 20 bytes, both from pack.zip, give one entry pack.zip of size
                        // 30.
                        zips = localExperience.FilesToAdd
                            .Where(s => s.SourceFileName != null)
                            .GroupBy(s => s.SourceFileName)
                            .Select(g => new ZipFileInfo { FileName = g.Key, Size = g.Sum(x => x.Length) })
                            .ToList();
                        if (remoteExperience != null) {
                            // Also rebuilds zips for files to add that carry no SourceFileName
                            // locally but had one in the remote manifest, matched by FileName. A
                            // zip name already collected is not added twice.
                            List<ZipFileInfo> fromRemote = localExperience.FilesToAdd.Join(remoteExperience.Files, s => s.FileName, d => d.FileName, (s, d) => new { s, d })
                                .Where(d => d.s.SourceFileName == null && d.d.SourceFileName != null)
                                .GroupBy(d => d.d.SourceFileName, d => d.s)
                                .Select(g => new ZipFileInfo { FileName = g.Key, Size = g.Sum(x => x.Length) })
                                .ToList();
                            foreach (var zipFileInfo in fromRemote) {
                                if (!zips.Exists(x => x.FileName == zipFileInfo.FileName))
                                {
                                    zips.Add(zipFileInfo);
                                }
                            }

                        }

                        // Each zip is written into the experience folder with compression switched
                        // off. It holds every resource of the group from Files, not only those to
                        // add, each stored under its resource Path. An existing file of that name
                        // is deleted first, and a failed delete is only logged.
                        foreach (var zipFileInfo in zips) {
                            var zip = new Ionic.Zip.ZipFile(Encoding.UTF8);
                            try {
                                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                                zip.CompressionMethod = CompressionMethod.None;
                                var resources = localExperience.Files.Where(s => s.SourceFileName == zipFileInfo.FileName).ToList();
                                foreach (var resToAdd in resources)
                                {
                                    var localFilePath = String.Format("{0}/{1}/{2}", experienceDirectory, resToAdd.Path, resToAdd.FileName);
                                    ZipEntry zEntry = zip.AddFile(localFilePath, resToAdd.Path);
                                    zEntry.Attributes = FileAttributes.Normal;
                                }
                                var zipPath = String.Format("{0}/{1}", experienceDirectory, zipFileInfo.FileName);
                                if (File.Exists(zipPath))
                                {
                                    try
                                    {
                                        File.Delete(zipPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Warning(zipPath+"exists and cannot deleted", ex);
                                    }
                                }
                                zip.Save(zipPath);
                                // A resource record for the saved zip, with its length on disk and
                                // status added, is inserted at the front of Files.
                                ExperienceResourceFile zipResourceFile = new ExperienceResourceFile();
                                zipResourceFile.FileName = zipFileInfo.FileName;
                                zipResourceFile.Path = "";
                                zipResourceFile.Length = new System.IO.FileInfo(zipPath).Length;
                                zipResourceFile.LastModificationDate = DateTime.Now;
                                zipResourceFile.Type = "zip";
                                zipResourceFile.Status = (int)ExperienceResourceFile._status.added;
                                localExperience.Files.Insert(0,zipResourceFile);
                            } finally {
                                if (zip != null) {
                                    zip.Dispose();
                                }
                            }
                        }
                    } catch (Exception ex) {
                        Logger.Warning("6320 Upload error during zip", ex);
                        throw Errors.Get(6320, ex.Message, ex);
                    }

                    // every referenced files exist, start to upload it to the server
                    _onerror = false;

                    // HTTP branch: the total is the sum of the FilesToAdd lengths, and
                    // Notify(null) reports 0% and starts the periodic timer before any bytes move.
                    if (store == null) {
                        // Initialisation of total bytes to upload before notification
                        _progressUploadEventArgs.TotalBytesToUpload = localExperience.FilesToAdd.Sum(x => x.Length);
                        // Notification of upload progress in 0%
                        Notify(null);

                        string url;

                        using (var wdc = new WebDownloaderClient(Logger)) {
                            this.CurrentWebDownloaderClient = wdc;
                            // Upload new files
                            foreach (var xResource in localExperience.FilesToAdd) {
                                try {
                                    var type = xResource.Type;

                                    // A snapshot that is not the default one is sent with type
                                    // uri. The type travels as a query parameter after the escaped
                                    // file name.
                                    if (type == "snapshot" && !xResource.IsDefaultSnapshot) {
                                        type = "uri";
                                    }
                                    url = String.Format("{0}/{1}/{2}?type={3}", urlExperience, xResource.Path, Uri.EscapeDataString(xResource.FileName), type);
                                    filenameToUpload = String.Format("{0}/{1}/{2}", experienceDirectory, xResource.Path, xResource.FileName);
                                    if (!File.Exists(filenameToUpload)) {
                                        if (!xResource.Alternate) {
                                            throw Errors.Get(6307, Path.GetFileName(filenameToUpload));
                                        } else {
                                            continue;
                                        }
                                    }
                                    Console.WriteLine("Upload:" + xResource.FileName+"Size:"+ xResource.Length);
                                    // Chunk progress arrives through FileUploadProgressNotify,
                                    // which adds each chunk's byte count to the shared total.
                                    wdc.UploadByChunk(filenameToUpload, url, FileUploadProgressNotify);
                                    // After any .ifx upload, a difference in size or last-write
                                    // time from ifxfi raises 6666.
                                    if (System.IO.Path.GetExtension(filenameToUpload) == ".ifx") {
                                        System.IO.FileInfo fi = new System.IO.FileInfo(filenameToUpload);
                                        if (ifxfi.Length != fi.Length) {
                                            throw Errors.Get(6666, System.IO.Path.GetFileName(filenameToUpload));
                                        }
                                        if (ifxfi.LastWriteTime != fi.LastWriteTime) {
                                            throw Errors.Get(6666, System.IO.Path.GetFileName(filenameToUpload));

                                        }
                                    }
                                } catch (WebException ex) {
                                    _onerror = true;
                                    // WebException mapping: transport failures and 504 become
                                    // 6304. Other HTTP errors have their body read as a JSON
                                    // Result, which becomes an ExperienceException carrying its
                                    // errorCode, errorMessage and errorTitle when result is false,
                                    // or 6305 when it is true. Exceptions thrown here skip the
                                    // sibling catch clauses and reach the method's outer handlers.
                                    if (ex.Status != WebExceptionStatus.ProtocolError) {
                                        Logger.Error("Upload Error 6304:" + ex.ToString() + ex.StackTrace);
                                        throw Errors.Get(6304);
                                    }
                                    HttpWebResponse response = (HttpWebResponse)ex.Response;
                                    if (response.StatusCode == HttpStatusCode.GatewayTimeout) {
                                        Logger.Error("Upload Error GatewayTimeout 6304:" + ex.ToString() + ex.StackTrace);
                                        throw Errors.Get(6304);
                                    }
                                    Stream stream = response.GetResponseStream();
                                    Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                                    String json = "";
                                    using (var _readerStream = new StreamReader(stream, encode)) {
                                        json = _readerStream.ReadToEnd();
                                    }
                                    response.Close();

                                    JavaScriptSerializer jss = new JavaScriptSerializer();
                                    Result result = jss.Deserialize<Result>(json);
                                    if (result.result != true) {
                                        throw new ExperienceException { ErrorCode = result.errorCode, ErrorMessage = result.errorMessage, ErrorTitle = result.errorTitle };
                                    } else {
                                        throw Errors.Get(6305, null);
                                    }
                                } catch (ExperienceException eux) {
                                    Logger.Warning("Error on upload", eux);
                                    _onerror = true;
                                    throw eux;
                                } catch (IOException ex2) {
                                    Logger.Error("Upload Error  6311:" + ex2.Message);
                                    _onerror = true;
                                    throw Errors.Get(6311, ex2.Message, ex2);
                                } catch (Exception ex) {
                                    Logger.Error("Upload Error  6306:" + ex.ToString() + ex.StackTrace);
                                    _onerror = true;
                                    throw Errors.Get(6306, null, ex);
                                }
                                // Cancel is checked between files; during a file, Cancel acts only
                                // by calling Cancel on the current client.
                                if (Canceled) {
                                    break;
                                }
                            }
                        }

                    } else {
                        // Initialisation of total bytes to upload before notification
                        _progressUploadEventArgs.TotalBytesToUpload = localExperience.FilesToAdd.Sum(x => x.Length);
                        // Notification of upload progress in 0%
                        Notify(null);

                        // Storage branch: PublishedManifestImport returns a byte count used as the
                        // starting uploaded total. Setting published here means the final status
                        // poll is skipped.
                        long ifxUploadedSize = localExperience.PublishedManifestImport();
                        _progressUploadEventArgs.TotalBytesUploaded = ifxUploadedSize;
                        published = true;
                        // Upload new files
                        foreach (var xResource in localExperience.FilesToAdd) {
                            try {
                                // A leading slash, as produced when Path is empty (/a.png), is
                                // dropped, giving a.png.
                                var subpath = String.Format("{0}/{1}", xResource.Path, xResource.FileName);
                                if (subpath.StartsWith("/")) {
                                    subpath = subpath.Substring(1);
                                }
                                string filepath = String.Format("{0}/{1}/{2}", experienceDirectory, xResource.Path, xResource.FileName);

                                if (!File.Exists(filepath)) {
                                    if (!xResource.Alternate) {
                                        throw Errors.Get(6307, Path.GetFileName(filepath));
                                    } else {
                                        continue;
                                    }
                                }

                                // Each write is retried with the FibonacciSerie delays.
                                // ResetWriteProgress(true) first removes the bytes counted by the
                                // failed attempt. So if a 1000-byte file fails after 400 bytes,
                                // the retry starts from the previous total instead of 400 higher.
                                bool retrySync = false;
                                int retryTimesSync = 0;
                                long ifxWritesize = 0;
                                do {
                                    try {
                                        ResetWriteProgress(retrySync);
                                        ifxWritesize = store.Write(localExperience.Id, subpath, filepath);
                                        retrySync = false;
                                    } catch (StorageProviderException ex) {
                                        // A provider error whose inner exception is exactly of
                                        // type IOException stops at once with 6311, and one with a
                                        // display message stops with 6313. Any other error is
                                        // retried until all eight attempts are used.
                                        if (ex.InnerException != null && ex.InnerException.GetType() == typeof(IOException)) {
                                            Logger.Error("Upload Error 6311:" + ex.InnerException + ex.InnerException.StackTrace);
                                            throw Errors.Get(6311, xResource.FileName);
                                        } else {
                                            if (!String.IsNullOrEmpty(ex.MessageToDisplay)) {
                                                Logger.Error("Upload Error 6313:" + ex.InnerException + ex.InnerException.StackTrace);
                                                throw Errors.Get(6313, ex.MessageToDisplay);
                                            }

                                            retrySync = true;
                                            if (retryTimesSync >= FibonacciSerie.Length) {
                                                throw ex;
                                            }
                                            int waitingRetryMs = FibonacciSerie[retryTimesSync] * 100;
                                            retryTimesSync++;
                                            Logger.Warning(String.Format("{0} Write({1},{2},{3}) error retry in {4}ms  StorageProviderException: {5}", store.Name, localExperience.Id, subpath, filepath, waitingRetryMs, ex.ToString()));
                                            Thread.Sleep(waitingRetryMs);
                                        }
                                    } catch (Exception ex) {
                                        retrySync = true;
                                        if (retryTimesSync >= FibonacciSerie.Length) {
                                            throw ex;
                                        }
                                        int waitingRetryMs = FibonacciSerie[retryTimesSync] * 100;
                                        retryTimesSync++;
                                        Logger.Warning(String.Format("{0} Write({1},{2},{3}) error retry in {4}ms Exception: {5} ", store.Name, localExperience.Id, subpath, filepath, waitingRetryMs, ex.ToString()));
                                        Thread.Sleep(waitingRetryMs);
                                    }
                                } while (retrySync);

                                // Per-type follow-up after a successful write.
                                switch (xResource.Type) {
                                    case "ifx":
                                        // EscapeDataString already encodes # in the file name, so
                                        // this replacement affects only # coming from the base URL
                                        // or from Path.
                                        var ifxUrl = String.Format("{0}/{1}/{2}", urlExperience, xResource.Path, Uri.EscapeDataString(xResource.FileName));
                                        if (ifxUrl.IndexOf("#") > 0) {
                                            ifxUrl = ifxUrl.Replace("#", "%23");

                                        }
                                        // These values describe the published experience; Close
                                        // sends them, not this method.
                                        _xpParameters.Add("Url", ifxUrl);
                                        _xpParameters.Add("SizeIfx", "" + ifxWritesize);
                                        _xpParameters.Add("ApiNumber", "" + localExperience.ApiNumber);
                                        _xpParameters.Add("Size", "" + localExperience.TotalSize);
                                        _xpParameters.Add("Name", localExperience.Name);
                                        _xpParameters.Add("LastUpdateDate", "" + localExperience.LastModificationDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));

                                        _xpParameters.Add("Platform", localExperience.Platform);
                                        _xpParameters.Add("Height", "" + localExperience.Height);
                                        _xpParameters.Add("Width", "" + localExperience.Width);
                                        _xpParameters.Add("NbSpaces", "" + localExperience.NbSpaces);
                                        // A copy of the manifest bytes, TripleDES-encrypted with
                                        // Constants.KEY, is also written under the same path with
                                        // 2 appended. It is written once, outside the retry loop.
                                        byte[] file = File.ReadAllBytes(filepath);
                                        String key = Constants.KEY;
                                        var cipherFile = TripleDESHelper.Encryption(file, key);
                                        store.Write(localExperience.Id, subpath + "2", cipherFile);
                                        break;
                                    case "json":
                                        System.IO.FileInfo f = new System.IO.FileInfo(filepath);
                                        _xpParameters.Add("SizeJson", ("" + f.Length));
                                        break;
                                    case "snapshot":
                                        if (xResource.IsDefaultSnapshot) {
                                            // Pousser l'image par WEBSERVICE
                                            try {
                                                // The default snapshot is also sent by PUT through
                                                // the web service. Its errors map as in the chunk
                                                // upload, but as 6310 carrying the file name.
                                                using (var wdc = new WebDownloaderClient(Logger)) {
                                                    string url = String.Format("{0}/{1}/{2}?type={3}", urlExperience, xResource.Path, Uri.EscapeDataString(xResource.FileName), xResource.Type);
                                                    wdc.UploadFile(filepath, "PUT", url);
                                                }
                                            } catch (WebException ex) {
                                                _onerror = true;
                                                if (ex.Status != WebExceptionStatus.ProtocolError) {
                                                    Logger.Error("Upload Error 6310:" + ex.ToString() + ex.StackTrace);
                                                    throw Errors.Get(6310, xResource.FileName);
                                                }
                                                HttpWebResponse response = (HttpWebResponse)ex.Response;
                                                if (response.StatusCode == HttpStatusCode.GatewayTimeout) {
                                                    Logger.Error("Upload Error GatewayTimeout 6310:" + ex.ToString() + ex.StackTrace);
                                                    throw Errors.Get(6310, xResource.FileName);
                                                }
                                                Stream stream = response.GetResponseStream();
                                                Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                                                String json = "";
                                                using (var _readerStream = new StreamReader(stream, encode)) {
                                                    json = _readerStream.ReadToEnd();
                                                }
                                                response.Close();

                                                JavaScriptSerializer jss = new JavaScriptSerializer();
                                                Result result = jss.Deserialize<Result>(json);
                                                if (result.result != true) {
                                                    throw new ExperienceException { ErrorCode = result.errorCode, ErrorMessage = result.errorMessage, ErrorTitle = result.errorTitle };
                                                } else {
                                                    throw Errors.Get(6310, xResource.FileName);
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }

                                // Notification of upload progress
                                Notify(null);
                                // The same .ifx size and timestamp check as in the HTTP branch,
                                // made after the write.
                                if (System.IO.Path.GetExtension(filepath) == ".ifx") {
                                    System.IO.FileInfo fi = new System.IO.FileInfo(filepath);
                                    if (ifxfi.Length != fi.Length) {
                                        throw Errors.Get(6666, System.IO.Path.GetFileName(filepath));
                                    }
                                    if (ifxfi.LastWriteTime != fi.LastWriteTime) {
                                        throw Errors.Get(6666, System.IO.Path.GetFileName(filepath));
                                    }
                                }
                                xResource.Status = (int)ExperienceResourceFile._status.exist;
                            } catch (ExperienceException eux) {
                                // Every failure calls PublishedManifestExport before rethrowing.
                                // Normal completion calls PublishedManifestDelete after the loop,
                                // including when a cancel breaks the loop.
                                localExperience.PublishedManifestExport();
                                Logger.Warning("Error on upload", eux);
                                _onerror = true;
                                throw eux;
                            } catch (IOException ex2) {
                                localExperience.PublishedManifestExport();
                                Logger.Error("Upload Error  6311:" + ex2.Message);
                                _onerror = true;
                                throw Errors.Get(6311, ex2.Message, ex2);
                            } catch (Exception ex) {
                                localExperience.PublishedManifestExport();
                                Logger.Error("Upload Error  6306:" + ex.ToString() + ex.StackTrace);
                                _onerror = true;
                                throw Errors.Get(6306, null, ex);
                            }
                            if (Canceled) {
                                break;
                            }
                        }
                        localExperience.PublishedManifestDelete();
                    }
                    // Temporary zips are removed after either branch, even after a cancel; a
                    // failure only logs a warning.
                    try {
                        foreach (var zipFileInfo in zips) {
                            var zipPath = String.Format("{0}/{1}", experienceDirectory, zipFileInfo.FileName);
                            System.IO.File.Delete(zipPath);
                        }
                    } catch (Exception ex) {
                        Logger.Warning("Download error during zip deletion", ex);
                    }
                    CurrentWebDownloaderClient = null;

                    // after upload, if cancel by user then no file deleting
                    if (Canceled) {
                        // A cancel at this point skips remote deletions and the publication wait,
                        // and returns null.
                        return null;
                    }

                    // Entries of the remote manifest's FilesToRemove are deleted by HTTP DELETE or
                    // through the provider. Each failure is logged, and the remaining deletions
                    // continue.
                    if (remoteExperience != null && remoteExperience.FilesToRemove.Count > 0) {
                        if (store == null) {
                            using (var wdc = new WebDownloaderClient(Logger)) {
                                foreach (var resToRemove in remoteExperience.FilesToRemove)
                                {
                                    try {
                                        string url = String.Format("{0}/{1}/{2}", urlExperience, resToRemove.Path, resToRemove.FileName);
                                        wdc.DeleteFile(url);
                                    } catch (Exception ex) {
                                        Logger.Warning("Cannot delete file " + resToRemove.FileName, ex);
                                    }
                                }
                            }

                        } else {
                            // Deleting files not presents anymore in dictionary
                            foreach (var resToRemove in remoteExperience.FilesToRemove) {
                                try {
                                    string subpath = String.Format("{0}/{1}", resToRemove.Path, resToRemove.FileName);
                                    store.Delete(localExperience.Id, subpath);
                                } catch (Exception ex) {
                                    Logger.Warning("Cannot delete on local storage the file " + resToRemove.FileName, ex);
                                }
                            }
                        }
                    }
                    // Reached unpublished only from the HTTP branch. It polls the status with the
                    // session's experience id every second until the server reports it published
                    // or Cancel is called, with no other limit on the wait.
                    while (!published && !Canceled) {
                        published = ExperienceHelper.GetExperienceStatus(BaseUrl, this._experienceId, this._securityKey, _deviceId, _userId, _licenseId, _application, _version);
                        Thread.Sleep(1000);
                    }
                }
                // Final event for the completed state, after which upload notifications are
                // switched off.
                Notify(null);
                _stopUploadNotification = true;
                return null;
            } catch (ExperienceException eux) {
                Logger.Warning("Error on upload", eux);
                _onerror = true;
                throw eux;
            } catch (Exception ex) {
                Logger.Error("Upload Error 6399:" + ex.ToString() + ex.StackTrace);
                _onerror = true;
                throw Errors.Get(6399, ex.ToString(), ex);
            }
        }
        /// <summary>
        /// Called before each write attempt. On a retry it subtracts the bytes counted during the
        /// failed attempt from the shared total, then starts a new per-attempt count.
        /// </summary>
        private void ResetWriteProgress(bool onerror = false) {
            if (onerror) {
                _progressUploadEventArgs.TotalBytesUploaded -= currentWrite;
            }
            currentWrite = 0;
        }

        /// <summary>
        /// Provider write progress: adds each chunk to both the per-attempt count and the shared
        /// total, which Notify reads on the timer thread.
        /// </summary>
        private void Store_OnWriteProgress(object sender, WriteNotificationEventArgs e) {
            currentWrite += e.LastWriteLength;
            _progressUploadEventArgs.TotalBytesUploaded += e.LastWriteLength;
            _progressUploadEventArgs.TimeStampDate = System.DateTime.UtcNow;
        }
        /// <summary>
        /// HTTP chunk callback: only the last chunk's byte count is used, added to the shared total
        /// along with a fresh timestamp.
        /// </summary>
        private void FileUploadProgressNotify(long totalBytesToUpload, long bytesUploaded, long lastbytesUploaded) {
            _progressUploadEventArgs.TotalBytesUploaded += lastbytesUploaded;
            _progressUploadEventArgs.TimeStampDate = System.DateTime.UtcNow;
            Logger.Debug(String.Format("FileUploadProgressNotify({0},{1},{2})", totalBytesToUpload, bytesUploaded, lastbytesUploaded));
        }

        /// <summary>
        /// Fetches the remote manifest at url and downloads the resources it lists to add into a
        /// temporary $__$ folder, unpacking zip groups there. It then merges them into the final
        /// folder and writes the manifest last. It returns the remote manifest with LocalPath and
        /// LocalTempPath set, or null when cancelled during the transfers.
        /// </summary>
        public Experience Download(string url, string localFolder, bool downloadAlternate=true, bool mergeDifferential = true) {
            bool createFolder = true;
            if (IsBaseUrlRewrited) {
                Uri baseUri = new Uri(BaseUrl);
                Uri requestedUri = new Uri(url);
                url = new UriBuilder(baseUri.Scheme, baseUri.Host, baseUri.Port, requestedUri.PathAndQuery).Uri.ToString();
            }
            Logger.Debug(String.Format("Download({0},{1},{2})", url, localFolder, mergeDifferential));
            this._url = url;
            // The experience root is the URL without its last segment, so .../id/x.ifx gives
            // .../id. Resource URLs are built from it.
            var urlExperience = url.Remove(url.LastIndexOf('/'));

            IStorageProvider store = null;

            // Same provider setup as in Upload, attached to the read progress handler, with errors
            // 6413 and 6408.
            if (_storage != null && _storage.IsPrivate) {
                store = StorageFactory.GetStorageProviderStatic(_storage.Id, _storage.StorageType, _storage.Configuration, new StorageProviderLogger(Logger));
                try {
                    store.OnConfigurationChange += new EventHandler<StorageEventArgs>(Store_OnConfigurationChange);
                    store.OnReadProgress += new EventHandler<ReadNotificationEventArgs>(Store_OnReadProgress);
                    store.Initialize();
                } catch (StorageProviderException spex) {
                    string messageToDisplay = spex.Message;

                    if (!String.IsNullOrEmpty(spex.MessageToDisplay)) {
                        messageToDisplay = spex.MessageToDisplay;
                    }
                    Logger.Error("Upload Error 6413:" + messageToDisplay);
                    throw Errors.Get(6413, messageToDisplay);
                } catch (Exception ex) {
                    Logger.Error("Upload Error 6408", ex);
                    throw Errors.Get(6408, ex.Message, ex);
                }
            }

            Experience localExperience = null;

            try {
                // Clears any earlier cancel flag before starting.
                this._canceled = false;
                try {
                    if (store != null) {
                        // The stored URL is unescaped before loading, in both cases.
                        localExperience = ExperienceHelper.LoadFromStorage(store, Uri.UnescapeDataString(this._url), _storage.IsReadOnly);
                    } else {
                        localExperience = ExperienceHelper.LoadFromUri(Uri.UnescapeDataString(this._url));
                    }
                } catch (ExperienceException eux) {
                    throw eux;
                } catch (Exception ex) {
                    Logger.Error("Download Error 6400:" + ex.ToString() + ex.StackTrace);
                    throw Errors.Get(6400, ": " + Path.GetFileName(_url), ex);
                }
                if (localExperience == null) {
                    throw Errors.Get(6401, ": " + Path.GetFileName(_url));
                }

                if (localExperience.ApiNumber < 6) {
                    throw Errors.Get(6402);
                }
                // The final and temporary folders sit side by side under localFolder. If
                // GetShortId returned ab12, they would be localFolder/ab12 and
                // localFolder/$__$ab12.
                localExperience.LocalPath = String.Format("{0}/{1}", localFolder, IfxHelper.GetShortId(localExperience.Id));
                localExperience.LocalTempPath = String.Format("{0}/{1}{2}", localFolder, "$__$", IfxHelper.GetShortId(localExperience.Id));

                // Extraction IFX d'EXPERIENCE 
                Experience localIFXExperience = null;
                // Chooses the local baseline to compare against. A temp folder holding exactly one
                // .ifx comes first, then the final folder with exactly one .ifx, and either sets
                // createFolder to false. A partial temp download is loaded only when the final
                // folder does not exist. Any error is logged and leaves the baseline null.
                try {
                    if (Directory.Exists(localExperience.LocalTempPath)) {
                        var ifxes = Directory.GetFiles(localExperience.LocalTempPath, "*.ifx");
                        if (ifxes.Length == 1) {
                            localIFXExperience = ExperienceHelper.LoadFromFile(ifxes[0]);
                            createFolder = false;
                        }
                    }
                    if (localIFXExperience == null) {
                        if (Directory.Exists(localExperience.LocalPath)) {
                            var ifxes = Directory.GetFiles(localExperience.LocalPath, "*.ifx");
                            if (ifxes.Length == 1) {
                                localIFXExperience = ExperienceHelper.LoadFromFile(ifxes[0]);
                                createFolder = false;
                            }
                        } else if (Directory.Exists(localExperience.LocalTempPath)) {
                            localIFXExperience = ExperienceHelper.LoadFromPartialDownload(localExperience.LocalTempPath);
                        }
                    }
                } catch (Exception ex) {
                    Logger.Error("Download : error loading file", ex);
                }
                // changes avaiable ?
                int comparisonResult = localExperience.CompareTo(localIFXExperience);


                // Resets download progress and enables notifications. An unchanged experience
                // still gets the final notification at the end.
                _progressDownloadEventArgs.StartDate = System.DateTime.UtcNow;
                _progressDownloadEventArgs.TimeStampDate = _progressDownloadEventArgs.StartDate;
                _progressDownloadEventArgs.TotalBytesToDownload = 0;
                _stopDownloadNotification = false;

                // Zero means the baseline matches. Nothing is downloaded, OnDownloadCompleted is
                // raised, and only the manifest file is rewritten.
                if (comparisonResult != 0) {
                    List<ZipFileInfo> zips = new List<ZipFileInfo>();

                    // Zip groups are used only when no complete baseline was found. Each group
                    // gets a zip resource record sized by its members' total, and the members are
                    // marked unChanged. The archives are extracted into the temp folder after all
                    // transfers.
                    if (createFolder) {
                        zips = localExperience.FilesToAdd
                            .Where(s => s.SourceFileName != null)
                            .GroupBy(s => s.SourceFileName)
                            .Select(g => new ZipFileInfo { FileName = g.Key, Size = g.Sum(x => x.Length) })
                            .ToList();

                        try {
                            foreach (var zipFileInfo in zips) {
                                var zipResourceFile = new ExperienceResourceFile();
                                zipResourceFile.FileName = zipFileInfo.FileName;
                                zipResourceFile.Path = "";
                                zipResourceFile.Length = zipFileInfo.Size;
                                zipResourceFile.LastModificationDate = DateTime.Now;
                                zipResourceFile.Type = "zip";
                                zipResourceFile.Status = (int)ExperienceResourceFile._status.added;
                                localExperience.Files.Insert(0,zipResourceFile);
                                var toUpdate = localExperience.Files.Where(s => s.SourceFileName == zipFileInfo.FileName).ToList();
                                foreach (var res in toUpdate) {
                                    res.Status = (int)ExperienceResourceFile._status.unChanged;
                                }
                            }
                        } catch (Exception ex) {
                            Logger.Warning("6420 Download error during zip", ex);
                            throw Errors.Get(6420, null, ex);
                        }

                    }
                    // The total is the sum of the FilesToAdd lengths after the zip records were
                    // added. Notify(null) reports 0% and starts the periodic timer.
                    _progressDownloadEventArgs.TotalBytesToDownload = localExperience.FilesToAdd.Sum(x => x.Length);
                    Notify(null);

                    // Telechargement des fichiers

                    if (store == null) {

                        using (var wdc = new WebDownloaderClient(Logger)) {
                            this.CurrentWebDownloaderClient = wdc;
                            // Download files
                            foreach (var resToDownload in localExperience.FilesToAdd) {

                                // Alternates are skipped when downloadAlternate is false. The .ifx
                                // resource is never fetched here, because the manifest is written
                                // from IfxContent at the end.
                                if (!resToDownload.Alternate || downloadAlternate) {
                                    if (resToDownload.Type == "ifx") {
                                        continue;
                                    }
                                    string Url = String.Format("{0}/{1}/{2}", urlExperience, resToDownload.Path, Uri.EscapeDataString(resToDownload.FileName));
                                    string localPath = String.Format("{0}/{1}", localExperience.LocalTempPath, resToDownload.Path);
                                    // Both the target folder and the file must resolve inside the
                                    // temp folder. A Path or FileName whose .. segments climb out
                                    // raises 6405 before anything is written.
                                    if (!IsInsideFolder(localExperience.LocalTempPath, localPath) || !IsInsideFolder(localExperience.LocalTempPath, String.Format("{0}/{1}", localPath, resToDownload.FileName))) {
                                        throw Errors.Get(6405, ":" + Path.GetFileName(resToDownload.FileName));
                                    }

                                    if (!Directory.Exists(localPath)) {
                                        Directory.CreateDirectory(localPath);
                                    }
                                    string localFile = String.Format("{0}/{1}", localPath, resToDownload.FileName);

                                    // Notification of download progress
                                    try {
                                        wdc.DownloadFile(Url, localFile, FileDownloadProgressNotify);
                                    } catch (WebException ex) {
                                        // A failed alternate is logged and skipped. Otherwise,
                                        // transport failures give 6403 and 404 gives 6407 with the
                                        // resource path. Other HTTP errors are parsed as a JSON
                                        // Result, with 6404 when result is true. Exceptions thrown
                                        // from this clause are not caught by the catch (Exception)
                                        // clause that follows.
                                        if (resToDownload.Alternate) {
                                            Logger.Warning("Download Error : alternate " + resToDownload.FileName + " " + ex.ToString());
                                            continue;
                                        }
                                        _onerror = true;
                                        if (ex.Status != WebExceptionStatus.ProtocolError) {
                                            Logger.Error("Download Error 6403:" + ex.ToString() + ex.StackTrace);
                                            throw Errors.Get(6403);
                                        }

                                        HttpWebResponse response = (HttpWebResponse)ex.Response;
                                        if (response.StatusCode == HttpStatusCode.NotFound) {
                                            Logger.Error("Download Error 6407:" + ex.ToString() + ex.StackTrace);
                                            throw Errors.Get(6407, resToDownload.Path + "\\" + resToDownload.FileName);
                                        }

                                        Stream stream = response.GetResponseStream();
                                        Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                                        String json = "";
                                        using (var _readerStream = new StreamReader(stream, encode)) {
                                            json = _readerStream.ReadToEnd();
                                        }
                                        response.Close();

                                        JavaScriptSerializer jss = new JavaScriptSerializer();
                                        Result result = jss.Deserialize<Result>(json);
                                        if (result.result != true) {
                                            throw new ExperienceException { ErrorCode = result.errorCode, ErrorMessage = result.errorMessage, ErrorTitle = result.errorTitle };
                                        } else {
                                            throw Errors.Get(6404, null);
                                        }
                                    } catch (Exception ex) {
                                        // Any other failure skips an alternate, and otherwise
                                        // raises 6405 wrapping the original.
                                        if (resToDownload.Alternate) {
                                            Logger.Error("Download Error : alternate " + resToDownload.FileName + " " + ex.ToString());
                                            continue;
                                        }
                                        Logger.Error("Download Error 6405:" + ex.ToString() + ex.StackTrace);
                                        throw Errors.Get(6405, ":" + Path.GetFileName(resToDownload.FileName), ex);
                                    }
                                    if (Canceled) {
                                        break;
                                    }
                                }

                            }
                        }

                    } else {
                        foreach (var resToDownload in localExperience.FilesToAdd) {
                            if (!resToDownload.Alternate || downloadAlternate)
                            {
                                if (resToDownload.Type == "ifx")
                                {
                                    continue;
                                }
                                // Provider key of the resource, normalised by PathHelper; the
                                // local path keeps the raw Path and FileName.
                                var resPath = String.Format("{0}/{1}", resToDownload.Path, resToDownload.FileName);
                                resPath = LandeRa.Helpers.PathHelper.Normalize(resPath);
                                string localPath = String.Format("{0}/{1}", localExperience.LocalTempPath, resToDownload.Path);
                                if (!IsInsideFolder(localExperience.LocalTempPath, localPath) || !IsInsideFolder(localExperience.LocalTempPath, String.Format("{0}/{1}", localPath, resToDownload.FileName)))
                                {
                                    throw Errors.Get(6405, ":" + Path.GetFileName(resToDownload.FileName));
                                }

                                if (!Directory.Exists(localPath))
                                {
                                    try
                                    {
                                        Directory.CreateDirectory(localPath);
                                    }
                                    catch (PathTooLongException ex)
                                    {
                                        throw Errors.Get(6900, ex.ToString(), ex);
                                    }
                                }
                                string localFile = String.Format("{0}/{1}", localPath, resToDownload.FileName);

                                try
                                {
                                    // Writing and deleting a one-character probe file turns a
                                    // PathTooLongException into 6900 before the provider is asked
                                    // for data.
                                    File.WriteAllText(localFile, " ");
                                    File.Delete(localFile);
                                }
                                catch (PathTooLongException ex)
                                {
                                    throw Errors.Get(6900, ex.ToString(), ex);
                                }

                                // Placeholder rule: with SkipFileSize at 1000000, a 2000000-byte
                                // png becomes an empty file. A zip or json of that size, or any
                                // resource of length zero, is still read.
                                if (resToDownload.Length > 0 && SkipFileSize > 0 && resToDownload.Length >= SkipFileSize && resToDownload.Type != "zip" && resToDownload.Type != "json")
                                {
                                    File.WriteAllBytes(localFile, new byte[0]);
                                }
                                else
                                {
                                    try
                                    {
                                        // Read retry loop mirroring the upload one. A provider
                                        // error with a display message stops at once with 6413
                                        // through the exception filter. Every other failure is
                                        // retried with the FibonacciSerie delays, and the eighth
                                        // failure is rethrown. ResetReadProgress(true) removes
                                        // bytes counted by the failed attempt.
                                        bool retry = false;
                                        int retryTimes = 0;
                                        do
                                        {
                                            try
                                            {
                                                ResetReadProgress(retry);
                                                store.Read(localExperience.Id, resPath, localFile);
                                                retry = false;
                                            }
                                            catch (StorageProviderException ex) when (!String.IsNullOrEmpty(ex.MessageToDisplay))
                                            {
                                                Logger.Error("Upload Error 6413:" + ex.InnerException.ToString()+ex.InnerException.StackTrace);
                                                throw Errors.Get(6413, ex.MessageToDisplay);
                                            }
                                            catch (Exception ex)
                                            {
                                                retry = true;
                                                if (retryTimes >= FibonacciSerie.Length)
                                                {
                                                    throw ex;
                                                }
                                                int waitingRetryMs = FibonacciSerie[retryTimes] * 100;
                                                retryTimes++;
                                                Logger.Warning(String.Format("{0} Read({1},{2}) Error {3} retry in {4}", store.Name, localExperience.Id, resPath, ex.InnerException != null ? ex.InnerException.ToString() : ex.ToString(), waitingRetryMs));
                                                Thread.Sleep(waitingRetryMs);
                                            }
                                        } while (retry);
                                        // Notify is also called after each completed file, which
                                        // raises an event and restarts the timer period.
                                        Notify(null);
                                    }
                                    catch (ExperienceException eux)
                                    {
                                        // With SkipErrors, experience errors are logged and the
                                        // resource is skipped; without it they propagate
                                        // unchanged.
                                        if (SkipErrors)
                                        {
                                            Logger.Error("Download SKIP ERROR:[" + resToDownload.FileName + "] ExperienceException:" + eux.ErrorMessage);
                                            continue;
                                        }
                                        throw eux;
                                    }
                                    catch (Exception ex)
                                    {
                                        // For other failures, an alternate is skipped first, then
                                        // SkipErrors skips. Otherwise the session is marked failed
                                        // and 6405 is raised.
                                        if (resToDownload.Alternate)
                                        {
                                            Logger.Warning("Download Error : alternate " + resToDownload.FileName + " " + ex.ToString());
                                            continue;
                                        }
                                        if (SkipErrors)
                                        {
                                            Logger.Error("Download SKIP ERROR:[" + resToDownload.FileName + "] Exception" + ex.ToString()+ex.StackTrace);
                                            continue;
                                        }
                                        _onerror = true;
                                        Logger.Error("Download Error 6405:" + ex.ToString() + ex.StackTrace);
                                        throw Errors.Get(6405, ":" + Path.GetFileName(resToDownload.FileName), ex);
                                    }
                                }

                                if (Canceled)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Downloaded zips are unpacked into the temp folder, overwriting existing
                    // files. Entries whose path would land outside the temp folder are skipped
                    // with a warning, per-entry failures are logged, and each archive is deleted
                    // afterwards. zips stays empty when a baseline existed, so the loop then does
                    // nothing.
                    try {
                        foreach (var zipFileInfo in zips) {
                            var zipPath = String.Format("{0}/{1}", localExperience.LocalTempPath, zipFileInfo.FileName);
                            var zip = Ionic.Zip.ZipFile.Read(zipPath);
                            try {
                                foreach (var entry in zip.Entries) {
                                    try {
                                        if (!IsInsideFolder(localExperience.LocalTempPath, Path.Combine(localExperience.LocalTempPath, entry.FileName))) {
                                            Logger.Warning(zipPath + " cannot extract " + entry.FileName + " ");
                                            continue;
                                        }
                                        entry.Attributes = FileAttributes.Normal;
                                        entry.Extract(localExperience.LocalTempPath, ExtractExistingFileAction.OverwriteSilently);
                                    } catch (Exception ex) {
                                        Logger.Warning(zipPath + " cannot extract " + entry.FileName+" ", ex);
                                    }
                                }
                            } finally {
                                if (zip != null) {
                                    zip.Dispose();
                                }
                            }
                            try {
                                System.IO.File.Delete(zipPath);
                            } catch (Exception ex) {
                                Logger.Warning(zipPath + " cannot be deleted after extraction", ex);
                            }

                        }
                    } catch (Exception ex) {
                        Logger.Warning("6420 Download error during zip extraction", ex);
                        if (!SkipErrors) {
                            throw Errors.Get(6420, null, ex);
                        }
                    }

                    // Raised before the cancel check and the merge, so handlers run even when
                    // Cancel then discards the download.
                    if (OnDownloadCompleted != null) {
                        OnDownloadCompleted(this, new EventArgs());
                    }

                    var ifxOldPath = String.Format("{0}", localExperience.LocalPath);
                    var ifxNewPath = String.Format("{0}", localExperience.LocalTempPath);
                    // On cancel, the temp folder and everything downloaded into it are removed,
                    // and null is returned.
                    if (Canceled) {
                        if (Directory.Exists(ifxNewPath)) {
                            try {
                                Directory.Delete(ifxNewPath, true);
                            } catch {

                            }
                        }
                        return null;
                    } else {
                        // Merge: FolderHelper.MoveFolder moves the temp folder's content into the
                        // final folder, and the temp folder is then removed, ignoring delete
                        // failures. Without merging, files stay in the temp folder and nothing
                        // local is deleted.
                        if (mergeDifferential) {
                            if (Directory.Exists(ifxNewPath)) {
                                // Merge d'Ifx
                                FolderHelper.MoveFolder(ifxNewPath, ifxOldPath);
                                try {
                                    Directory.Delete(ifxNewPath, true);
                                } catch {

                                }

                            } // sinon ifx arrivée dans le dossier local

                            // suppression des fichiers locaux
                            if (localIFXExperience != null) {
                                // Entries of the baseline's FilesToRemove are deleted from the
                                // final folder, skipping any whose path resolves outside it. A
                                // folder is removed once it holds no files. A delete that fails,
                                // for example on a folder that still has subfolders, is only
                                // logged.
                                for (int i = 0; i < localIFXExperience.FilesToRemove.Count; i++) {
                                    try {
                                        var lResource = localIFXExperience.FilesToRemove[i];
                                        var lPath = String.Format("{0}/{1}", localExperience.LocalPath, lResource.Path);
                                        var lFilename = String.Format("{0}/{1}", lPath, lResource.FileName);
                                        if (!IsInsideFolder(localExperience.LocalPath, lPath) || !IsInsideFolder(localExperience.LocalPath, lFilename)) {
                                            continue;
                                        }
                                        System.IO.File.Delete(lFilename);
                                        // suppression du repertoire si vide 
                                        if (Directory.GetFiles(lPath).Length == 0) {
                                            Directory.Delete(lPath);
                                        }
                                    } catch (Exception ex) {
                                        Logger.Error("Download : error deleting file or folder " + localIFXExperience.FilesToRemove[i].Path, ex);
                                    }
                                }
                            }

                        }
                    }
                } else {
                    // No changes: only the completion event, then the manifest is rewritten below.
                    if (OnDownloadCompleted != null) {
                        OnDownloadCompleted(this, new EventArgs());
                    }
                }

                // The manifest is written last. It goes into the final folder when merging, and
                // otherwise into the temp folder, which is created if missing.
                string localIFXFilename = String.Format("{0}/{1}", localExperience.LocalPath, localExperience.FileName);

                if (!mergeDifferential) {
                    localIFXFilename = String.Format("{0}/{1}", localExperience.LocalTempPath, localExperience.FileName);

                    if (!Directory.Exists(localExperience.LocalTempPath)) {
                        Directory.CreateDirectory(localExperience.LocalTempPath);
                    }

                }
                // The manifest's FileName must also resolve inside its target folder, or 6405 is
                // raised.
                if (!IsInsideFolder(mergeDifferential ? localExperience.LocalPath : localExperience.LocalTempPath, localIFXFilename)) {
                    throw Errors.Get(6405, ":" + Path.GetFileName(localExperience.FileName));
                }
                // A read-only experience is stored as the raw bytes returned by
                // IfxHelper.IfxToIfx2; any other is written as UTF-8 text.
                if (localExperience.IsReadOnly) {
                    File.WriteAllBytes(localIFXFilename, IfxHelper.IfxToIfx2(localExperience.IfxContent));
                } else {
                    File.WriteAllText(localIFXFilename, localExperience.IfxContent, Encoding.UTF8);
                }

                // Notification of download progress in 100%
                Notify(null);
                // Notifications stop after the final event above.
                _stopDownloadNotification = true;
            } catch (PathTooLongException ex) {
                try {
                    if (Directory.Exists(localExperience.LocalTempPath)) {
                        Directory.Delete(localExperience.LocalTempPath, true);
                    }
                } catch (Exception ex2) {
                    Logger.Warning("Error deleting download folder" + localExperience.LocalTempPath, ex2);
                }
                throw Errors.Get(6900, ex.ToString(), ex);
            } catch (ExperienceException eux) {
                Logger.Error("Error " + eux.ErrorCode + " during download:" + eux.ErrorMessage, eux);
                throw eux;
            } catch (Exception ex) {
                Logger.Warning("Technical error during download", ex);
                try {
                    if (Directory.Exists(localExperience.LocalTempPath)) {
                        Directory.Delete(localExperience.LocalTempPath, true);
                    }
                } catch (Exception ex2) {
                    Logger.Warning("Error deleting download folder" + localExperience.LocalTempPath, ex2);
                }
                Logger.Error("Download Error 6499:" + ex.ToString() + ex.StackTrace);
                throw Errors.Get(6499, ex.ToString(), ex);
            }

            return localExperience;
        }


        /// <summary>
        /// Download counterpart of ResetWriteProgress, called before each read attempt.
        /// </summary>
        private void ResetReadProgress(bool onerror = false) {
            if (onerror) {
                _progressDownloadEventArgs.TotalBytesDownloaded -= currentRead;
            }
            currentRead = 0;
        }

        /// <summary>
        /// Case-insensitive containment test on full paths: true when path equals folder or lies
        /// beneath it. Appending the separator keeps siblings out. With folder C:\d\x, C:\d\xy\f is
        /// false, C:\d\x\..\y\f resolves to C:\d\y\f and is false, and C:\d\x\a\f is true.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path) {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Bytes counted by provider events during the current write or read attempt, so a retry
        /// can subtract them from the shared total.
        /// </summary>
        long currentWrite;
        long currentRead;
        /// <summary>
        /// Provider read progress: the same bookkeeping as Store_OnWriteProgress, applied to the
        /// download totals.
        /// </summary>
        private void Store_OnReadProgress(object sender, ReadNotificationEventArgs e) {
            currentRead += e.LastReadLength;
            _progressDownloadEventArgs.TotalBytesDownloaded += e.LastReadLength;
            _progressDownloadEventArgs.TimeStampDate = System.DateTime.UtcNow;
        }
        /// <summary>
        /// HTTP download callback: adds the last chunk's bytes to the shared total and refreshes
        /// the timestamp.
        /// </summary>
        private void FileDownloadProgressNotify(long totalBytesToReceive, long bytesReceived, long lastbytesReceived) {
            _progressDownloadEventArgs.TotalBytesDownloaded += lastbytesReceived;
            _progressDownloadEventArgs.TimeStampDate = System.DateTime.UtcNow;
            Logger.Debug(String.Format("FileDownloadProgressNotify({0},{1},{2})", totalBytesToReceive, bytesReceived, lastbytesReceived));
        }

        /// <summary>
        /// Starts a session. It stores the credentials and mode for later calls and resets the
        /// error and cancel flags. For experience ids whose Version is at least 1, it opens the
        /// experience on the server, keeps the storage returned and marks the session open. The
        /// ping timer starts in either case and first fires after pingTimeout.
        /// </summary>
        public void Open(string securityKey, string deviceId, string userId, string licenseId, string application, string version, string experienceId, long size, Mode mode) {
            _securityKey = securityKey;
            _deviceId = deviceId;
            _userId = userId;
            _licenseId = licenseId;
            _application = application;
            _version = version;
            _mode = mode;
            _experienceId = experienceId;

            _onerror = false;
            _canceled = false;

            // Raises 6000 when the session is already open.
            if (_isOpened) {
                throw Errors.Get(6000);
            }
            try {
                if (ExperienceHelper.Version(experienceId) >= 1) {
                    // Write and Play are sent as two separate flags; Read sends both as false.
                    Result result = ExperienceHelper.OpenExperience(this.BaseUrl, _experienceId, size, _securityKey, _deviceId, _userId, _licenseId, _application, _version, (_mode == Mode.Write) ? true : false, _mode == Mode.Play ? true : false);
                    _storage = result.storage;
                    _isOpened = true;
                }
                _pingTimer = new Timer(Ping, null, pingTimeout, pingTimeout);
            } catch (ExperienceException eux) {
                Logger.Warning("Error on open", eux);
                throw eux;
            } catch (Exception ex) {
                Logger.Error("Open Error 6099:" + ex.ToString() + ex.StackTrace);
                throw Errors.Get(Errors.Error.Other, null, ex);
            }
            Logger.Debug(String.Format("Open({0},{1},{2},{3},{4},{5},{6})", "***", deviceId, userId, licenseId, application, version, mode.ToString()));
        }

        /// <summary>
        /// Sets or clears the lock for experiences whose Version is at least 1 and returns the
        /// server's answer. For other ids it returns false without a request.
        /// </summary>
        public bool Lock(string securityKey, string deviceId, string userId, string licenseId, string application, string version, string experienceId, bool locked) {
            try {
                if (ExperienceHelper.Version(experienceId) >= 1) {
                    return ExperienceHelper.LockExperience(BaseUrl, experienceId, securityKey, deviceId, userId, licenseId, application, version, locked);
                }
            } catch (ExperienceException eux) {
                Logger.Warning("Error on lock", eux);
                throw eux;
            } catch (Exception ex) {
                Logger.Error("Lock Error 6799:" + ex.ToString() + ex.StackTrace);
                throw Errors.Get(Errors.Error.ExperienceLockStatusFailedOther, null, ex);
            }
            return false;
        }

        /// <summary>
        /// Stops and disposes the progress and ping timers. Only if Open marked the session open
        /// does it then report success, as the inverse of the error flag, with the collected upload
        /// parameters. Every failure is logged and none is thrown, so Close may be called
        /// repeatedly, including from Cancel.
        /// </summary>
        public void Close() {
            try {
                if (_timer != null) {
                    _timer.Change(-1, -1);
                    _timer.Dispose();
                    _timer = null;
                }
            } catch (Exception ex) {
                Logger.Warning("Cannot stop timer", ex);
            }
            try {
                if (_pingTimer != null) {
                    _pingTimer.Change(-1, -1);
                    _pingTimer.Dispose();
                    _pingTimer = null;
                }
            } catch (Exception ex) {
                Logger.Warning("Cannot stop timer", ex);
            }
            try {
                if (_isOpened) {
                    Logger.Debug("Close");
                    ExperienceHelper.CloseExperience(BaseUrl, this._experienceId, !_onerror, _xpParameters);
                    _isOpened = false;
                }
            } catch (ExperienceException eux) {
                Logger.Warning("Error on close", eux);
            } catch (Exception ex) {
                Logger.Error("Close Error 6199:" + ex.ToString() + ex.StackTrace);
            }
        }

        /// <summary>
        /// Name and summed member size of one zip group. Upload uses it to build the archives, and
        /// Download uses it to size the archives and later unpack them.
        /// </summary>
        private class ZipFileInfo {
            public string FileName;
            public long Size;
        }
    }
}
