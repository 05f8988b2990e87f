/*
 * Implements the IStorageProvider contract on Amazon S3 through a UtilityTransfert client that the
 * constructor builds from an XML-serialized TelveFenCloudStorageConfiguration. Each operation maps
 * an experience id and file name onto a call against the configured bucket. Failures become
 * StorageProviderException, and every exception other than AmazonS3Exception is logged first.
 * Initialize must run after construction for the client's read and write progress events to be
 * re-raised from this provider. CheckProviderConfiguration tests write, read, optional URL
 * download and delete end to end using a throwaway folder.
 */
using Amazon.S3;
using MilaTix;
using MilaTix.S3;
using TeldaRio.Interface;
using TeldaRio.Interface.Helpers;
using TeldaRio.Interface.Log;
using System;
using System.IO;
using System.Net;

namespace TeldaRio.TelveFenCloud
{
    public class TelveFenCloudStorageProvider : IStorageProvider, IDisposable
    {
        #region constructor
        /// <summary>
        /// Raised by SaveConfiguration with this provider's _storageId and the serialized Config.
        /// </summary>
        public event EventHandler<StorageEventArgs> OnConfigurationChange;
        public event EventHandler<ReadNotificationEventArgs> OnReadProgress;
        public event EventHandler<WriteNotificationEventArgs> OnWriteProgress;

        private IStorageProviderLogger _logger;
        /// <summary>
        /// The getter creates a DefaultLogger on first read when none was set, so a null logger
        /// passed to the constructor still leaves Logger usable.
        /// </summary>
        public IStorageProviderLogger Logger
        {
            get
            {
                if (_logger == null)
                    _logger = new DefaultLogger();
                return _logger;
            }
            set { _logger = value; }
        }

        /// <summary>
        /// Defaults to true; when false, CheckProviderConfiguration skips the URL download step.
        /// </summary>
        private bool _isUrlEnabled = true;
        public bool IsUrlEnabled
        {
            get { return _isUrlEnabled; }
            set { _isUrlEnabled = value; }
        }

        /// <summary>
        /// Created by the constructor; every storage call and both progress events go through it,
        /// and Dispose releases it.
        /// </summary>
        private UtilityTransfert _s3;
        /// <summary>
        /// Public field holding the deserialized settings; each operation reads its bucket and
        /// folder from here, and SaveConfiguration serializes its current state.
        /// </summary>
        public TelveFenCloudStorageConfiguration Config;
        /// <summary>
        /// Id passed to the constructor and echoed back in configuration-change events.
        /// </summary>
        private long _storageId;

        /// <summary>
        /// Serializes Config only when there is a subscriber, so without listeners nothing happens.
        /// </summary>
        public void SaveConfiguration()
        {
            if (OnConfigurationChange != null)
            {
                string conf = IFSXmlSerializer.StringUTF8Serialize(Config);
                OnConfigurationChange.Invoke(this, new StorageEventArgs { StorageId = _storageId, StorageConfiguration = conf });
            }
        }

        public TelveFenCloudStorageProvider(long storageId, string configuration, IStorageProviderLogger logger)
        {
            _storageId = storageId;
            Logger = logger;
            try
            {
                // Deserialization and the region parse both run inside the try, so a malformed
                // document or an unknown region name surfaces as a StorageProviderException
                // wrapping the original.
                Config = IFSXmlSerializer.StringDeserialize<TelveFenCloudStorageConfiguration>(configuration);

                // Enum.Parse without an ignoreCase flag is case-sensitive and throws for a null,
                // empty or unmatched name.
                AWSRegion region = (AWSRegion)Enum.Parse(typeof(AWSRegion), Config.AWSRegionName);
                // A null or empty token selects the key-only overload; otherwise the overload that
                // also takes the token is used.
                if (string.IsNullOrEmpty(Config.AWSToken))
                {
                    _s3 = new UtilityTransfert(Config.AWSAccessKey, Config.AWSSecretKey, region);
                }
                else
                {
                    _s3 = new UtilityTransfert(Config.AWSAccessKey, Config.AWSSecretKey, Config.AWSToken, region);
                }
            }
            catch (Exception ex)
            {
                throw new StorageProviderException(ex);
            }
        }

        #endregion

        #region IStorageProvider

        public string Name
        {
            get { return "TelveFenCloudStorageProvider"; }
        }

        public string AuthorizationUrl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Uses StringSerialize, a different serializer method from the StringUTF8Serialize call in
        /// SaveConfiguration.
        /// </summary>
        public string GetConfiguration()
        {
            return IFSXmlSerializer.StringSerialize(Config);
        }

        /// <summary>
        /// Without this call the client's progress events never reach OnReadProgress or
        /// OnWriteProgress.
        /// </summary>
        public void Initialize()
        {
            _s3.OnReadProgress += TelveFenCloudOnReadProgress;
            _s3.OnWriteProgress += TelveFenCloudOnWriteProgress;
        }

        /// <summary>
        /// Downloads into memory. AmazonS3Exception is caught first and wrapped without logging,
        /// while any other exception is logged with the experience id and file name before
        /// wrapping; the methods below repeat this pattern.
        /// </summary>
        public byte[] Read(string experienceId, string filename)
        {
            try
            {
                return _s3.Download(Config.AWSBucket, experienceId, filename);
            }
            catch (AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("TelveFenCloudStorageProvider read error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Downloads to the local path fileToDownload and returns the long value reported by
        /// DownloadFile.
        /// </summary>
        public long Read(string experienceId, string filename, string fileToDownload)
        {
            try
            {
                return _s3.DownloadFile(Config.AWSBucket, experienceId, filename, fileToDownload);
            }
            catch (AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("TelveFenCloudStorageProvider read error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Re-raises with this provider as sender, copying only the last read length into the
        /// provider's own event args.
        /// </summary>
        private void TelveFenCloudOnReadProgress(object sender, S3ReadNotificationEventArgs e)
        {
            if (OnReadProgress != null)
            {
                OnReadProgress.Invoke(this, new ReadNotificationEventArgs { LastReadLength = e.LastReadLength });
            }
        }

        public bool Exists(string experienceId, string filename)
        {
            try
            {
                return _s3.Exists(Config.AWSBucket, experienceId, filename);
            }
            catch (AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("TelveFenCloudStorageProvider exists error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Returns true whenever the client call completes; failures surface as exceptions rather
        /// than as false.
        /// </summary>
        public bool Delete(string experienceId, string filename)
        {
            try
            {
                _s3.Delete(Config.AWSBucket, experienceId, filename);
                return true;
            }
            catch (AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("TelveFenCloudStorageProvider delete error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Builds the full key itself and passes AWSBucketRealName. The other calls instead pass
        /// AWSBucket together with the id and file name.
        /// </summary>
        public bool DeleteFolder(string experienceId, string folder)
        {
            try
            {
                var keyName = experienceId;

                // The key is the experience id, joined with folder when given, then prefixed with
                // AWSFolder when set. Path.Combine uses the platform's directory separator; e.g.
                // id "42", folder "img" and AWSFolder "root" give "root/42/img" where the
                // separator is '/'.
                if (!string.IsNullOrEmpty(folder)) { keyName = Path.Combine(experienceId, folder); }
                if (!string.IsNullOrEmpty(Config.AWSFolder)) { keyName = Path.Combine(Config.AWSFolder, keyName); }

                _s3.DeleteFolder(Config.AWSBucketRealName, keyName);
                return true;
            }
            catch (AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("TelveFenCloudStorageProvider DeleteFolder error xpId=" + experienceId + " folder=" + folder, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Returns the length of the array handed to the client, not a size reported back by the
        /// service; a one-byte array yields 1, which CheckProviderConfiguration checks.
        /// </summary>
        public long Write(string experienceId, string filename, byte[] data)
        {
            try
            {
                _s3.Upload(Config.AWSBucket, experienceId, filename, data);
                return data.Length;
            }
            catch (AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("TelveFenCloudStorageProvider write error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Same forwarding as the read handler, carrying only the last write length.
        /// </summary>
        private void TelveFenCloudOnWriteProgress(object sender, S3WriteNotificationEventArgs e)
        {
            if (OnWriteProgress != null)
            {
                OnWriteProgress.Invoke(this, new WriteNotificationEventArgs { LastWriteLength = e.LastWriteLength });
            }
        }

        /// <summary>
        /// Returns -1 without contacting the client when the local file is missing; otherwise
        /// uploads it and returns its size on disk, read after the upload.
        /// </summary>
        public long Write(string experienceId, string filename, string fileToUpload)
        {
            try
            {
                if (!File.Exists(fileToUpload))
                {
                    return -1;
                }

                _s3.Upload(Config.AWSBucket, experienceId, filename, fileToUpload);
                return new FileInfo(fileToUpload).Length;
            }
            catch (AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("TelveFenCloudStorageProvider write error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Releases the transfer client when one was created.
        /// </summary>
        public void Dispose()
        {
            if (_s3 != null)
            {
                _s3.Dispose();
            }
        }

        /// <summary>
        /// Delegates to the client for the configured bucket, with the same wrap-and-log handling.
        /// </summary>
        public long UsedSpace
        {
            get
            {
                try
                {
                    return _s3.UsedSpace(Config.AWSBucket);
                }
                catch (AmazonS3Exception ex)
                {
                    throw new StorageProviderException(ex);
                }
                catch (Exception ex)
                {
                    Logger.Error("TelveFenCloudStorageProvider UsedSpace error ", ex);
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
                    // Always returns -1, as does TotalSpace below.
                    return -1;
                }
                catch (AmazonS3Exception ex)
                {
                    throw new StorageProviderException(ex);
                }
                catch (Exception ex)
                {
                    Logger.Error("TelveFenCloudStorageProvider FreeSpace error ", ex);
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
                    return -1;
                }
                catch (Exception ex)
                {
                    Logger.Error("TelveFenCloudStorageProvider TotalSpace error ", ex);
                    throw new StorageProviderException(ex);
                }
            }
        }

        /// <summary>
        /// Returns the URL the client builds for the file. CheckProviderConfiguration downloads
        /// from it with a plain WebClient to confirm that it serves the stored byte.
        /// </summary>
        public string GetUrl(string experienceId, string filename)
        {
            try
            {
                return _s3.GetUrl(Config.AWSBucket, experienceId, filename);
            }
            catch (AmazonS3Exception ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("TelveFenCloudStorageProvider GetUrl error ", ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Round-trips one byte through a uniquely named folder: write it, read it back and
        /// compare, optionally fetch it via GetUrl, then delete the file and the folder. A mismatch
        /// logs a warning and returns false. A StorageProviderException is logged and rethrown, and
        /// any other exception is wrapped.
        /// </summary>
        public bool CheckProviderConfiguration()
        {
            try
            {
                // A fresh GUID per call keeps repeated or concurrent checks from touching each
                // other's test file.
                string folderName          = "CHECK_" + Guid.NewGuid().ToString();
                const string fileName      = "test.ifx";
                const int TestByte         = 127;

                byte[] data = { TestByte };

                var length = Write(folderName, fileName, data);
                if (length != 1)
                {
                    Logger.Warning("Error checking provider " + Name + " configuration : cannot write test file");
                    return false;
                }

                // Expects exactly the single byte written, i.e. an array holding 127.
                data = Read(folderName, fileName);
                if (data.Length != 1)
                {
                    Logger.Warning("Error checking provider " + Name + " configuration : cannot read test file");
                    return false;
                }

                if (data[0] != TestByte)
                {
                    Logger.Warning("Error checking provider " + Name + " configuration : read test file is invalid");
                    return false;
                }

                if (IsUrlEnabled)
                {
                    var url = GetUrl(folderName, fileName);
                    // Download errors are caught here and turned into false, whereas failures of
                    // the storage calls propagate as exceptions.
                    try
                    {
                        using (var wc = new WebClient())
                        {
                            data = wc.DownloadData(url);
                        };
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning("Error checking provider " + Name + " configuration : error during download test file", ex);
                        return false;
                    }

                    if (data.Length != 1)
                    {
                        Logger.Warning("Error checking provider " + Name + " configuration : cannot download test file");
                        return false;
                    }

                    if (data[0] != TestByte)
                    {
                        Logger.Warning("Error checking provider " + Name + " configuration : downloaded test file is invalid");
                        return false;
                    }
                }

                // Delete and DeleteFolder report failure by throwing, which reaches the catch
                // blocks below.
                if (!Delete(folderName, fileName))
                {
                    Logger.Warning("Error checking provider " + Name + " configuration : cannot delete test file");
                    return false;
                }
                // A null folder makes the key just the test folder name, prefixed with AWSFolder
                // when that is set.
                if (!DeleteFolder(folderName, null))
                {
                    Logger.Warning("Error checking provider " + Name + " configuration : cannot delete test folder");
                    return false;
                }
            }
            catch (StorageProviderException ex)
            {
                // Rethrown as-is so it is not wrapped a second time.
                Logger.Warning("Error checking provider " + Name + " configuration", ex);
                throw ex;
            }
            catch (Exception ex)
            {
                // Anything not already a provider exception is wrapped so callers see a single
                // exception type.
                Logger.Warning("Error checking provider " + Name + " configuration", ex);
                throw new StorageProviderException(ex);
            }
            return true;
        }

        #endregion
    }
}
