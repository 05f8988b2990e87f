/*
 * Adapts a transfer helper for Amazon S3 to the IStorageProvider contract, addressing each file by
 * experience id and file name within the configured bucket. The constructor deserializes the
 * configuration string and builds the helper, and Initialize must then be called before helper
 * progress events are re-raised as the provider's own. Every storage call wraps failures in
 * StorageProviderException. Other exceptions are logged first, while an AmazonS3Exception is
 * wrapped without logging. CheckProviderConfiguration runs the write, read, optional URL download
 * and delete calls end to end with a one-byte probe file.
 */
using System;
using System.IO;
using TeldaRio.Interface;
using TeldaRio.Interface.Helpers;
using TeldaRio.Interface.Log;
using MilaTix.S3;
using MilaTix;

using Amazon.S3.Model;
using Amazon.S3;



namespace TeldaRio.AmazonS3
{
    public class S3StorageProvider : IStorageProvider
    {
        // Private members

        IStorageProviderLogger _logger;
        /// <summary>
        /// Transfer helper created once in the constructor. Every storage call and both progress
        /// events go through it, and Dispose releases it.
        /// </summary>
        private UtilityTransfert _s3;
        /// <summary>
        /// Identifier given to the constructor and echoed in StorageEventArgs, so listeners know
        /// which storage's configuration changed.
        /// </summary>
        private long _storageId;
        /// <summary>
        /// Deserialized settings. Edits to this object are persisted only when SaveConfiguration
        /// runs while an OnConfigurationChange handler is attached.
        /// </summary>
        public S3StorageConfiguration Config;



        public event System.EventHandler<StorageEventArgs> OnConfigurationChange;
        public event System.EventHandler<ReadNotificationEventArgs> OnReadProgress;
        public event System.EventHandler<WriteNotificationEventArgs> OnWriteProgress;

        public IStorageProviderLogger Logger
        {
            get
            {
                // Created lazily so the Logger.Error calls in the catch blocks never meet a null
                // logger. The default instance is kept for later calls.
                if (_logger == null)
                    _logger = new DefaultLogger();
                return _logger;
            }

            set
            {
                this._logger = value;
            }
        }

        /// <summary>
        /// Defaults to true, so CheckProviderConfiguration also downloads the probe file through
        /// GetUrl unless a caller turns this off.
        /// </summary>
        private bool _isUrlEnabled=true;
        public bool IsUrlEnabled
        {
            get { return _isUrlEnabled; }
            set { _isUrlEnabled = value; }
        }

        public void SaveConfiguration()
        {
            // With no subscriber, nothing is serialized and the call does nothing.
            if (OnConfigurationChange != null)
            {
                StorageEventArgs e = new StorageEventArgs();
                e.StorageId = this._storageId;
                e.StorageConfiguration = IFSXmlSerializer.StringUTF8Serialize<S3StorageConfiguration>(this.Config);
                OnConfigurationChange(this,e);
            }
        }

        // Public members

        public S3StorageProvider(long storageId, string configuration, IStorageProviderLogger logger)
        {
            this._storageId = storageId;
            this._logger = logger;

            try
            {
                // Null or malformed configuration fails here and surfaces as
                // StorageProviderException through the catch below.
                this.Config = IFSXmlSerializer.StringDeserialize<S3StorageConfiguration>(configuration);

                // Enum.Parse matches AWSRegionName case-sensitively against AWSRegion member
                // names. A null name or an unknown name throws, so a misspelled region aborts
                // construction.
                AWSRegion region = (AWSRegion)Enum.Parse(typeof(AWSRegion), this.Config.AWSRegionName);
                _s3 = new UtilityTransfert(Config.AWSAccessKey, Config.AWSSecretKey, region);
                
            }
            catch (Exception ex)
            {
                // Any failure during construction is wrapped so callers see only
                // StorageProviderException. It is not logged here.
                throw new StorageProviderException(ex);
            }
        }

        public string Name
        {
            get
            {
                // Constant used as the subject of CheckProviderConfiguration's warning messages.
                return "S3StorageProvider";
            }
        }

        public string AuthorizationUrl
        {
            // Always null. Access relies only on the keys held in Config.
            get { return null; }
        }

        public string GetConfiguration()
        {
            // Serializes the current Config rather than returning the constructor string, so the
            // result reflects any edits made to Config since construction.
            return IFSXmlSerializer.StringSerialize<S3StorageConfiguration>(this.Config);
        }

        /// <summary>
        /// Call this once before progress is needed. Each extra call subscribes again, and every
        /// helper notification is then re-raised one more time.
        /// </summary>
        public void Initialize()
        {
            _s3.OnReadProgress += new EventHandler<S3ReadNotificationEventArgs>(S3OnReadProgress);
            _s3.OnWriteProgress += new EventHandler<S3WriteNotificationEventArgs>(S3OnWriteProgress);
        }

        public byte[] Read(string experienceId, string filename)
        {
            try
            {
                // Returns the whole object in memory. AmazonS3Exception is wrapped without
                // logging, while any other exception is logged with the ids before wrapping. The
                // storage calls below follow the same split.
                return _s3.Download(this.Config.AWSBucket, experienceId, filename);
            }
            catch (Amazon.S3.AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("S3StorageProvider read error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        public long Read(string experienceId, string filename,string fileToDownload)
        {
            try
            {
                // Writes the object to the fileToDownload path instead of memory and returns the
                // helper's long result unchanged.
                return _s3.DownloadFile(this.Config.AWSBucket, experienceId, filename, fileToDownload);
            }
            catch (Amazon.S3.AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("S3StorageProvider read error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Re-raises a helper read notification as the provider's own event. It copies only
        /// LastReadLength and uses this provider as the sender.
        /// </summary>
        private void S3OnReadProgress(object sender, S3ReadNotificationEventArgs e)
        {
            //Called when a some bytes have been read
            if (OnReadProgress != null)
            {
                ReadNotificationEventArgs new_e = new ReadNotificationEventArgs();
                new_e.LastReadLength = e.LastReadLength;
                OnReadProgress(this, new_e);
            }
        }



        public bool Exists(string experienceId, string filename)
        {
            try
            {
                return _s3.Exists(this.Config.AWSBucket, experienceId, filename);
            }
            catch (Amazon.S3.AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("S3StorageProvider exists error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        public bool Delete(string experienceId, string filename)
        {
            try
            {
                this._s3.Delete(this.Config.AWSBucket, experienceId, filename);
                // Returns true whenever the helper call completes. Failures surface as exceptions
                // rather than as false.
                return true;
            }
            catch (Amazon.S3.AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("S3StorageProvider delete error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        public bool DeleteFolder(string experienceId, string folder)
        {
            try
            {
                // The key is the experience id alone when folder is null or empty; otherwise the
                // two are joined.
                string folderKey = experienceId;
                if (!string.IsNullOrEmpty(folder))
                {
                    // Path.Combine inserts the platform directory separator, so "xp1" and "img"
                    // give xp1\img on Windows. A rooted folder replaces experienceId entirely.
                    folderKey = System.IO.Path.Combine(experienceId, folder);
                }

                this._s3.DeleteFolder(this.Config.AWSBucket, folderKey);
                return true;
            }
            catch (Amazon.S3.AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("S3StorageProvider DeleteFolder error xpId=" + experienceId+ " folder="+folder, ex);
                throw new StorageProviderException(ex);
            }
        }

        public long Write(string experienceId, string filename, byte[] data)
        {
            try
            {
                this._s3.Upload(this.Config.AWSBucket, experienceId, filename, data);
                // Reports the input array's length rather than a value from S3.
                // CheckProviderConfiguration relies on this being 1 for its one-byte probe.
                return data.Length;
            }
            catch (Amazon.S3.AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("S3StorageProvider write error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Mirrors S3OnReadProgress for uploads, copying only LastWriteLength.
        /// </summary>
        private void S3OnWriteProgress(object sender, S3WriteNotificationEventArgs e)
        {
            //Called when a some bytes have been written
            if (OnWriteProgress != null)
            {
                WriteNotificationEventArgs new_e = new WriteNotificationEventArgs();
                new_e.LastWriteLength = e.LastWriteLength;
                OnWriteProgress(this, new_e);
            }
        }

        public long Write(string experienceId, string filename,string fileToUpload)
        {
            try
            {
                // A missing source file returns -1 without calling S3 or throwing, so callers must
                // check for a negative result.
                if (File.Exists(fileToUpload) == false)
                    return -1;
                this._s3.Upload(this.Config.AWSBucket, experienceId, filename, fileToUpload);
                // The length is read from disk after the upload, so a 2048-byte file returns 2048.
                return new FileInfo(fileToUpload).Length;
            }
            catch (Amazon.S3.AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("S3StorageProvider write error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        public void Dispose()
        {
            if (this._s3 != null)
            {
                // Later storage calls on this provider would still go through the disposed helper.
                this._s3.Dispose();
            }
        }


        public long UsedSpace
        {
            get 
            {
                try
                {
                    // The helper computes the figure for the whole configured bucket, not for one
                    // experience.
                    return _s3.UsedSpace(this.Config.AWSBucket);    
                }
                catch (Amazon.S3.AmazonS3Exception ex)
                {
                    throw new StorageProviderException(ex);
                }
                catch (Exception ex)
                {
                    Logger.Error("S3StorageProvider UsedSpace error ", ex);
                    throw new StorageProviderException(ex);
                }
                
            }
        }

        public long FreeSpace
        {
            get 
            {
                try
                {
                    // FreeSpace and TotalSpace never contact S3. Both report -1, and callers
                    // comparing sizes must treat that value as unbounded.
                    return -1;//infinity
                }
                catch (Amazon.S3.AmazonS3Exception ex)
                {
                    throw new StorageProviderException(ex);
                }
                catch (Exception ex)
                {
                    Logger.Error("S3StorageProvider FreeSpace error ", ex);
                    throw new StorageProviderException(ex);
                }
                
            }
        }

        public long TotalSpace
        {
            get 
            {
                try
                {
                    return -1;//infinity
                }
                catch (Exception ex)
                {
                    Logger.Error("S3StorageProvider TotalSpace error ", ex);
                    throw new StorageProviderException(ex);
                }
            }
        }

        public string GetUrl(string experienceId, string filename)
        {
            try
            {
                // Returns whatever URL the helper builds for the object.
                // CheckProviderConfiguration fetches it with no credentials attached, so the check
                // passes only if that URL is readable as is.
                return _s3.GetUrl(this.Config.AWSBucket, experienceId, filename);
            }
            catch (Amazon.S3.AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("S3StorageProvider GetUrl error ", ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Returns true only if a probe byte can be written, read back intact, optionally
        /// downloaded through its URL, and then deleted with its folder. A failed step logs a
        /// warning and returns false, while storage errors are logged and thrown.
        /// </summary>
        public bool CheckProviderConfiguration()
        {
            try
            {
                // A fresh GUID folder keeps the probe from colliding with existing objects or with
                // concurrent checks.
                string testfolder = "CHECK_" + Guid.NewGuid().ToString();
                string testfileName = "test.ifx";

                // The value 127 is the single probe byte compared after both the read and the URL
                // download.
                byte[] data = { 127 };
                long writtenLength = this.Write(testfolder, testfileName, data);
                if (writtenLength != 1)
                {
                    this.Logger.Warning("Error checking provider " + this.Name + " configuration : cannot write test file", null);
                    return false;
                }

                data = this.Read(testfolder, testfileName);
                if (data.Length != 1)
                {
                    this.Logger.Warning("Error checking provider " + this.Name + " configuration : cannot read test file", null);
                    return false;
                }
                if (data[0] != 127)
                {
                    this.Logger.Warning("Error checking provider " + this.Name + " configuration : read test file is invalid", null);
                    return false;
                }

                if (IsUrlEnabled)
                {
                    string url = this.GetUrl(testfolder, testfileName);
                    try
                    {
                        // Download errors are caught here, so an unreachable URL yields false
                        // instead of an exception.
                        using (System.Net.WebClient wc = new System.Net.WebClient())
                        {
                            data = wc.DownloadData(url);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Logger.Warning("Error checking provider " + this.Name + " configuration : error during download test file", ex);
                        return false;
                    }

                    if (data.Length != 1)
                    {
                        this.Logger.Warning("Error checking provider " + this.Name + " configuration : cannot download test file", null);
                        return false;
                    }
                    if (data[0] != 127)
                    {
                        this.Logger.Warning("Error checking provider " + this.Name + " configuration : downloaded test file is invalid", null);
                        return false;
                    }
                }

                if (this.Delete(testfolder, testfileName) == false)
                {
                    this.Logger.Warning("Error checking provider " + this.Name + " configuration : cannot delete test file", null);
                    return false;
                }
                // Passing null makes DeleteFolder use the bare probe folder as its key.
                if (this.DeleteFolder(testfolder, null) == false)
                {
                    this.Logger.Warning("Error checking provider " + this.Name + " configuration : cannot delete test folder", null);
                    return false;
                }
                return true;
            }
            catch (StorageProviderException ex)
            {
                this.Logger.Warning("Error checking provider " + this.Name + " configuration", ex);
                // A StorageProviderException from the inner calls is rethrown as is, so it is not
                // wrapped a second time.
                throw ex;
            }
            catch (Exception ex)
            {
                this.Logger.Warning("Error checking provider " + this.Name + " configuration", ex);
                throw new StorageProviderException(ex);
            }
        }
    } // EO Class
} // EO Namespace
