/*
 * Stores and retrieves files on an FTP server under a fixed application folder, one subfolder per
 * experience id, using a fresh FtpWebRequest for each operation with the transfer settings from
 * FtpStorageConfiguration. The configuration is deserialized from XML in the constructor and can
 * be serialized back through GetConfiguration or sent to OnConfigurationChange listeners. Reads,
 * writes, deletes and existence checks all build a URL from the host, the application folder, the
 * experience id and a relative file name. Write first walks the URL's folder segments, probing and
 * creating each missing one through ExistsDirectory and CreateDirectory. Those two methods share
 * the synchronized Directories cache so that folders already seen are not probed again. Dispose
 * ends with a listing request that closes the pooled connection group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

using TeldaRio.Interface;
using TeldaRio.Interface.Helpers;

namespace TeldaRio.Ftp
{
    /// <summary>
    /// Connection settings for one FTP storage, round-tripped as XML through IFSXmlSerializer by
    /// the constructor, SaveConfiguration and GetConfiguration.
    /// </summary>
    public class FtpStorageConfiguration
    {
        public string User { get; set; }
        public string Password { get; set; }
        public string Host { get; set; }
        public bool EnabledSsl { get; set; }
        public bool UsePassive { get; set; }
    }
    
    /// <summary>
    /// Implements IStorageProvider over FTP; each call opens its own request, and with KeepAlive
    /// on, the framework's pooled control connection may be reused between calls until Dispose
    /// closes the connection group.
    /// </summary>
    public class FtpStorageProvider : IStorageProvider, IDisposable
    {
        /// <summary>
        /// Backing field for Logger; may be null when the constructor receives null, in which case
        /// the getter supplies a default logger.
        /// </summary>
        TeldaRio.Interface.Log.IStorageProviderLogger _logger;
        /// <summary>
        /// Root folder on the server; every path built by this class starts with it, and Initialize
        /// creates it if it does not yet exist.
        /// </summary>
        private const string APPLICATION_FOLDER = "TelveFen";

        /// <summary>
        /// Public and read on every request, so a change to Host, credentials or the SSL and
        /// passive flags applies to the next operation without rebuilding the provider.
        /// </summary>
        public FtpStorageConfiguration Config;
        /// <summary>
        /// Passed back to OnConfigurationChange listeners so they can tell which storage the
        /// serialized configuration belongs to.
        /// </summary>
        private long _storageId;

        /// <summary>
        /// Raised only by SaveConfiguration; the read and write events fire once per buffer chunk
        /// during transfers.
        /// </summary>
        public event EventHandler<StorageEventArgs> OnConfigurationChange;
        public event EventHandler<ReadNotificationEventArgs> OnReadProgress;
        public event EventHandler<WriteNotificationEventArgs> OnWriteProgress;

        /// <summary>
        /// Never returns null: the first get after a null value creates a DefaultLogger and keeps
        /// it for later calls.
        /// </summary>
        public TeldaRio.Interface.Log.IStorageProviderLogger Logger
        {
            get
            {
                if (_logger == null)
                    _logger = new TeldaRio.Interface.Log.DefaultLogger();
                return _logger;
            }
            set
            {
                _logger = value;
            }
        }

        private string ServerUrl
        {
            get
            {
                return string.Format("ftp://{0}", Config.Host);
            }
        }

        /// <summary>
        /// Does nothing when no listener is attached; otherwise serializes the current Config with
        /// the UTF-8 serializer and hands the text and storage id to the listeners.
        /// </summary>
        public void SaveConfiguration()
        {
            if (OnConfigurationChange != null)
            {
                string configurationChange = IFSXmlSerializer.StringUTF8Serialize(Config);
                OnConfigurationChange(this, new StorageEventArgs() { StorageId = _storageId, StorageConfiguration = configurationChange });
            }
        }


        /// <summary>
        /// Binary mode and keep-alive are copied onto every request except in Close, which sets
        /// KeepAlive to false for its own request.
        /// </summary>
        private bool _useBinary = true;
        private bool _keepAlive = true;

        /// <summary>
        /// Cache of folder paths already known to exist, keyed by the exact string the caller
        /// passed in before any slash cleanup, so "TelveFen" and "/TelveFen/" are separate entries;
        /// the synchronized wrapper lets concurrent calls share it.
        /// </summary>
        private Hashtable Directories = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Parses the XML configuration immediately, so a malformed string fails here rather than
        /// on the first transfer.
        /// </summary>
        public FtpStorageProvider(long storageId, string configuration, TeldaRio.Interface.Log.IStorageProviderLogger logger)
        {
            _storageId = storageId;
            _logger = logger;

            Config = IFSXmlSerializer.StringDeserialize<FtpStorageConfiguration>(configuration);

        }

        #region IStorageProvider Members

        /// <summary>
        /// Always reports false and ignores assignments, matching GetUrl, which is not available
        /// for this provider.
        /// </summary>
        public bool IsUrlEnabled
        {
            get
            {
                return false;
            }
            set
            {
                // Not used
            }
        }

        public string Name 
        {
            get
            {
                return "FtpStorageProvider";
            }
        }

        /// <summary>
        /// Ensures the application folder exists before other calls; ExistsDirectory swallows
        /// errors and returns false, so a failed probe leads to a create attempt, which throws
        /// StorageProviderException if the server refuses it.
        /// </summary>
        public void Initialize()
        {
            if(!ExistsDirectory(APPLICATION_FOLDER))
                CreateDirectory(APPLICATION_FOLDER);
        }

        /// <summary>
        /// Downloads one remote file into a local file and returns the number of bytes copied;
        /// WebExceptions are wrapped without logging, while any other exception is logged and
        /// wrapped.
        /// </summary>
        public  long Read(string experienceId, string filename, string fileToDownload)
        {
            try
            {
                // Files are addressed as host/TelveFen/experienceId/filename; the file name may
                // hold subfolders separated by "/".
                string fullPath = string.Format("{0}/{1}/{2}/{3}", ServerUrl, APPLICATION_FOLDER, experienceId, filename);
                // The URI constructor throws UriFormatException for a malformed path, which lands
                // in the general catch below and is logged.
                FtpWebRequest lReqFTP = (FtpWebRequest)WebRequest.Create(new Uri(fullPath));
                lReqFTP.UseBinary = _useBinary;
                lReqFTP.KeepAlive = _keepAlive;
                lReqFTP.UsePassive = Config.UsePassive;
                lReqFTP.EnableSsl = Config.EnabledSsl;

                lReqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                lReqFTP.Credentials = new NetworkCredential(Config.User, Config.Password);

                FtpWebResponse lFTPWebResponse = null;

                try
                {
                    // GetResponse opens the data transfer; a missing remote file surfaces here as
                    // a WebException.
                    lFTPWebResponse = (FtpWebResponse)lReqFTP.GetResponse();

                    // FileMode.Create truncates an existing local file, so a failed download can
                    // leave a partial file behind.
                    using (Stream stream = lFTPWebResponse.GetResponseStream())
                    using (FileStream outputStream = new FileStream(fileToDownload, FileMode.Create, FileAccess.Write))
                    {
                        int readBufferSize = 2048;
                        byte[] buffer = new byte[readBufferSize];
                        int bytesRead = stream.Read(buffer, 0, readBufferSize);
                        long totalBytesRead = 0;

                        // Copies in 2048-byte chunks until Read returns 0; e.g. a 5000-byte file
                        // takes chunks of 2048, 2048 and 904 bytes for a total of 5000.
                        while (bytesRead > 0)
                        {
                            outputStream.Write(buffer, 0, bytesRead);
                            totalBytesRead += bytesRead;
                            bytesRead = stream.Read(buffer, 0, readBufferSize);
                            if (OnReadProgress != null)
                                OnReadProgress(this, new ReadNotificationEventArgs() { LastReadLength = bytesRead });
                        }
                        // Returning inside the using blocks still disposes both streams, and the
                        // finally below then closes the response.
                        return totalBytesRead;
                    }
                }
                finally
                {
                    // Closing the response releases the data connection even when copying throws
                    // part-way through.
                    if (lFTPWebResponse != null) lFTPWebResponse.Close();
                }
            }
            catch (WebException ex)
            {
                // Exceptions are rethrown as StorageProviderException so callers handle a single
                // type whatever the transfer error.
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider read error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Same download as the file overload but buffers the whole content in memory and returns
        /// it as an array; an empty remote file yields an empty array.
        /// </summary>
        public  byte[] Read(string experienceId, string filename)
        {
            try
            {
                string fullPath = string.Format("{0}/{1}/{2}/{3}", ServerUrl, APPLICATION_FOLDER, experienceId, filename);
                FtpWebRequest lReqFTP = (FtpWebRequest)WebRequest.Create(new Uri(fullPath));
                lReqFTP.UseBinary = _useBinary;
                lReqFTP.KeepAlive = _keepAlive;
                lReqFTP.UsePassive = Config.UsePassive;
                lReqFTP.EnableSsl = Config.EnabledSsl;
                lReqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                lReqFTP.Credentials = new NetworkCredential(Config.User, Config.Password);

                FtpWebResponse lFTPWebResponse = null;

                try
                {
                    lFTPWebResponse = (FtpWebResponse)lReqFTP.GetResponse();
                    using (Stream stream = lFTPWebResponse.GetResponseStream())
                    using (MemoryStream outputStream = new MemoryStream())
                    {
                        int readBufferSize = 2048;
                        byte[] buffer = new byte[readBufferSize];
                        int bytesRead = stream.Read(buffer, 0, readBufferSize);

                        while (bytesRead > 0)
                        {
                            outputStream.Write(buffer, 0, bytesRead);
                            bytesRead = stream.Read(buffer, 0, readBufferSize);
                            if (OnReadProgress != null)
                                OnReadProgress(this, new ReadNotificationEventArgs() { LastReadLength = bytesRead });
                        }

                        // ToArray copies only the bytes written, not the MemoryStream's larger
                        // internal buffer.
                        return outputStream.ToArray();
                    }
                }
                finally
                {
                    if (lFTPWebResponse != null) lFTPWebResponse.Close();
                }
            }
            catch (WebException ex)
            {
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider read error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }


        /// <summary>
        /// Write file from Stream to a ftp destination
        /// </summary>
        /// <param name="experienceId"></param>
        /// <param name="filename"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        private long Write(string experienceId, string filename, Stream s)
        {
            // Shared upload path for both public Write overloads: ensures every folder above the
            // target exists, streams the data up and returns the byte count sent, logging and
            // wrapping any failure in StorageProviderException.
            try
            {
                string fullPath = string.Format("{0}/{1}/{2}/{3}", ServerUrl, APPLICATION_FOLDER, experienceId, filename);
                Uri uri = new Uri(fullPath);

                // For filename "sub/a.txt" with experience "xp1", the file name part is "a.txt"
                // and the folder string becomes "xp1/sub/".
                var filenameOnly = Path.GetFileName(filename);
                var localFolder = string.Format("{0}/{1}", experienceId, filename.Replace(filenameOnly, ""));
                var foldersToCreate = Regex.Split(localFolder, @"/")
                .Where(x => x.Length > 0);

                var foldersequence = "";
                var countlevels = uri.Segments.Length;
                var i = 0;
                foreach (string level in uri.Segments)
                {
                    i++;
                    // The counter is 1-based, so i equal to the segment count marks that final
                    // file segment; the root "/" is skipped because it needs no creation.
                    if (i >= countlevels) continue;
                    if (level == "/") continue;

                    // Each segment from Uri.Segments already ends in "/", so the sequence grows as
                    // "/TelveFen/" then "/TelveFen//xp1/", with doubled slashes that
                    // ExistsDirectory and CreateDirectory collapse before building the request
                    // URL.
                    foldersequence = string.Format("{0}/{1}", foldersequence, level);
                    // Folders are created top-down because MakeDirectory only creates one level;
                    // the cache in ExistsDirectory avoids a listing request for levels already
                    // seen.
                    if (!ExistsDirectory(foldersequence))
                    {
                        // CreateDirectory throws on server errors rather than returning false, so
                        // this branch is reached only if that behaviour changes.
                        if (!CreateDirectory(foldersequence))
                            throw new StorageProviderException("Cannot create directory:" + foldersequence, new Exception("Cannot create directory:" + foldersequence));
                    }
                }

                FtpWebRequest lReqFTP = (FtpWebRequest)WebRequest.Create(uri);
                lReqFTP.UseBinary = _useBinary;
                lReqFTP.KeepAlive = _keepAlive;
                lReqFTP.UsePassive = Config.UsePassive;
                lReqFTP.EnableSsl = Config.EnabledSsl;

                lReqFTP.Method = WebRequestMethods.Ftp.UploadFile;
                // ContentLength needs the stream's total length, so the source must support
                // Length; both public overloads pass a MemoryStream or FileStream.
                lReqFTP.ContentLength = s.Length;
                lReqFTP.Credentials = new NetworkCredential(Config.User, Config.Password);

                long totalWrite = 0;

                // The request stream must be closed before GetResponse, because closing it ends
                // the upload that the response then confirms.
                using (Stream stream = lReqFTP.GetRequestStream())
                {
                    int bufferLength = 2048 * 5;
                    byte[] buffer = new byte[bufferLength];


                    int count = 0;
                    // Copies in 10240-byte chunks from the stream's current position; each chunk
                    // raises OnWriteProgress with its own length.
                    while ((count = s.Read(buffer, 0, bufferLength)) > 0)
                    {
                        stream.Write(buffer, 0, count);
                        totalWrite += count;
                        if (OnWriteProgress != null)
                            OnWriteProgress(this, new WriteNotificationEventArgs() { LastWriteLength = count });
                    }
                }

                FtpWebResponse lFTPWebResponse = null;

                try
                {
                    // The response is fetched only to confirm completion; its status is not
                    // checked, because a failing status arrives as a WebException.
                    lFTPWebResponse = (FtpWebResponse)lReqFTP.GetResponse();

                    return totalWrite;
                }
                finally
                {
                    if (lFTPWebResponse!=null) lFTPWebResponse.Close();
                }
            }
            catch (WebException ex)
            {
                // Both catch blocks log with the experience id and file name before wrapping, so
                // the same message appears whichever kind of error occurred.
                Logger.Error("FtpStorageProvider write error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider write error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// write file from byte array to a ftp destination
        /// </summary>
        /// <param name="experienceId"></param>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public long Write(string experienceId, string filename, byte[] data)
        {
            // Wraps the array in a MemoryStream and defers to the stream overload; the returned
            // count equals data.Length when the upload succeeds.
            using (MemoryStream memStream = new MemoryStream(data))
            {
                return Write(experienceId, filename, memStream);
            }
        }

        /// <summary>
        /// write a file from a file to a Ftp destination
        /// </summary>
        /// <param name="experienceId"></param>
        /// <param name="filename"></param>
        /// <param name="fileToUpload"></param>
        /// <returns></returns>
        public long Write(string experienceId, string filename, string fileToUpload)
        {
            // Opens the local file read-only; a missing local file throws FileNotFoundException
            // here, before the stream overload's catch blocks can wrap it.
            using (FileStream fileStream = new FileStream(fileToUpload, FileMode.Open, FileAccess.Read))
            {
                return Write(experienceId, filename, fileStream);
            }
        }

        #region not used
        /// <summary>
        /// Earlier whole-array upload with the same folder walk as the stream-based Write, but
        /// writing the array in a single call without progress events and returning data.Length.
        /// </summary>
        public long _Write(string experienceId, string filename, byte[] data)
        {
            try
            {
                string fullPath = string.Format("{0}/{1}/{2}/{3}",ServerUrl, APPLICATION_FOLDER, experienceId, filename);
                Uri uri = new Uri(fullPath);

                var filenameOnly = Path.GetFileName(filename);
                var localFolder = string.Format("{0}/{1}", experienceId, filename.Replace(filenameOnly, ""));
                var foldersToCreate = Regex.Split(localFolder, @"/")
                .Where(x => x.Length > 0);

                var foldersequence = "";
                var countlevels = uri.Segments.Length;
                var i = 0;
                foreach (string level in uri.Segments)
                {
                    i++;
                    if (i >= countlevels) continue;
                    if (level == "/") continue;

                    foldersequence = string.Format("{0}/{1}", foldersequence, level);
                    if (!ExistsDirectory(foldersequence))
                    {
                        if (!CreateDirectory(foldersequence))
                            throw new StorageProviderException("Cannot create directory:" + foldersequence, new Exception("Cannot create directory:" + foldersequence));
                    }
                }
                // Writes the target URI and, after the response, the server status text through
                // Logger.Error.
                Logger.Error("FtpStorageProvider Write:" + uri.ToString(), null);
                FtpWebRequest lReqFTP = (FtpWebRequest)WebRequest.Create(uri);
                lReqFTP.UseBinary = _useBinary;
                lReqFTP.KeepAlive = _keepAlive;
                lReqFTP.UsePassive = Config.UsePassive;
                lReqFTP.EnableSsl = Config.EnabledSsl;

                lReqFTP.Method = WebRequestMethods.Ftp.UploadFile;
                lReqFTP.ContentLength = data.Length;
                lReqFTP.Credentials = new NetworkCredential(Config.User, Config.Password);
               
                using (Stream stream = lReqFTP.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                FtpWebResponse lFTPWebResponse = null;

                try
                {
                    lFTPWebResponse = (FtpWebResponse)lReqFTP.GetResponse();
                    Logger.Error("FtpStorageProvider Write:" + fullPath + " Response:" + lFTPWebResponse.StatusDescription, null);

                    return data.Length;
                }
                finally
                {
                    if (lFTPWebResponse != null) lFTPWebResponse.Close();
                }
            }
            catch (WebException ex)
            {
                Logger.Error("FtpStorageProvider write error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider write error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }

        public long _Write(string experienceId, string filename, string fileToUpload)
        {
            // Reads the entire local file into memory, then calls the public byte-array Write, not
            // the underscored variant above.
            byte[] data = System.IO.File.ReadAllBytes(fileToUpload);
            return Write(experienceId, filename, data);
        }

        #endregion

        /// <summary>
        /// Deletes one remote file and returns true only when the server answers FileActionOK; a
        /// WebException, such as when the path names a folder or is missing, is logged and turned
        /// into false rather than thrown.
        /// </summary>
        public  bool Delete(string experienceId, string filename)
        {
            try
            {
                string fullPath = string.Format("{0}/{1}/{2}/{3}", ServerUrl, APPLICATION_FOLDER, experienceId, filename);
                FtpWebRequest lReqFTP = (FtpWebRequest)WebRequest.Create(new Uri(fullPath));
                lReqFTP.UseBinary = _useBinary;
                lReqFTP.KeepAlive = _keepAlive;
                lReqFTP.UsePassive = Config.UsePassive;
                lReqFTP.EnableSsl = Config.EnabledSsl;

                lReqFTP.Method = WebRequestMethods.Ftp.DeleteFile;
                lReqFTP.Credentials = new NetworkCredential(Config.User, Config.Password);

                FtpWebResponse lFTPWebResponse = null;
                try
                {
                    lFTPWebResponse = (FtpWebResponse)lReqFTP.GetResponse();

                    // A successful response with any other status code also yields false without
                    // an exception.
                    return (lFTPWebResponse.StatusCode == FtpStatusCode.FileActionOK);
                }
                finally
                {
                    if (lFTPWebResponse != null) lFTPWebResponse.Close();
                }

            }
            catch (WebException ex)
            {
                Logger.Error("FtpStorageProvider Delete error xpId=" + experienceId + " filename=" + filename, ex);
                // Returning false here instead of throwing is what DeleteFolder relies on to
                // recognise entries that are not plain files.
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider delete error xpId=" + experienceId + " filename=" + filename, ex);
                throw new StorageProviderException(ex);
            }
        }
         
        /// <summary>
        /// Recursively empties and removes a folder: lists its entries, deletes each as a file,
        /// recurses into entries that could not be deleted, then removes the folder itself; returns
        /// true unless a listing or other call throws.
        /// </summary>
        public  bool DeleteFolder(string experienceId, string folder)
        {
            try
            {
                // The trailing slash makes ListDirectory list the folder's contents; with folder
                // null, as in CheckProviderConfiguration, the path ends at the experience folder.
                string directory = string.Format("{0}/{1}/{2}/{3}/", ServerUrl, APPLICATION_FOLDER, experienceId, folder);

                while (!directory.EndsWith("/"))
                    directory += "/";

                List<string> filesAndDir = new List<string>();


                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(directory));
                ftp.UseBinary = _useBinary;
                ftp.KeepAlive = _keepAlive;
                ftp.UsePassive = Config.UsePassive;
                ftp.EnableSsl = Config.EnabledSsl;

                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                ftp.Credentials = new NetworkCredential(Config.User, Config.Password);

                FtpWebResponse response = null;
                try
                {
                    response = (FtpWebResponse)ftp.GetResponse();
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        string line = streamReader.ReadLine();
                        // Reading stops at the first empty line or end of stream, so every name
                        // the listing returns before a blank line is collected.
                        while (!string.IsNullOrEmpty(line))
                        {
                            filesAndDir.Add(line);
                            line = streamReader.ReadLine();
                        }
                    }
                }
                finally
                {
                    if (response != null) response.Close();
                }

                var directoriesToDelete = new List<string>();
                foreach (var item in filesAndDir)
                {
                    // Each entry is tried as a file first; for folder "old" in experience "xp1",
                    // entry "img" is attempted as "xp1/old/img", and if that fails it is queued as
                    // a subfolder.
                    if (!Delete(experienceId + "/" + folder, item))
                        directoriesToDelete.Add(item);
                }

                foreach (var dir in directoriesToDelete)
                {
                    // The recursive call treats "experienceId/folder" as the new experience part,
                    // so nesting builds paths such as "TelveFen/xp1/old/img/".
                    DeleteFolder(experienceId + "/" + folder, dir);
                }

                // DeleteDirectory prefixes the server URL itself, so this path is relative to the
                // server root and starts at the application folder.
                directory = string.Format("{0}/{1}/{2}", APPLICATION_FOLDER, experienceId, folder);
                
                DeleteDirectory(directory);

                
                // DeleteDirectory's own result is not checked, so true is returned even if the
                // server refused to remove the now-emptied folder.
                return true;
            }
            catch (WebException ex)
            {
                Logger.Error("FtpStorageProvider delete folder error xpId=" + experienceId + " folder=" + folder, ex);
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider delete folder error xpId=" + experienceId + " folder=" + folder, ex);
                throw new StorageProviderException(ex);
            }
        }

     

        /// <summary>
        /// This and the two following space properties always return -1, since no quota is queried
        /// from the server.
        /// </summary>
        public  long UsedSpace
        {
            get
            {
                return -1;
            }
        }

        public  long FreeSpace
        {
            get
            {
                return -1;
            }
        }

        public  long TotalSpace
        {
            get
            {
                return -1;
            }
        }

        public  string GetUrl(string experienceId, string filename)
        {
            // Not used
            Logger.Error("FtpStorageProvider GetUrl Not available xpId=" + experienceId + " filename=" + filename, null);
            // Logged before throwing so the unsupported call shows up in the provider's log.
            throw new StorageProviderException("Not available", new NotImplementedException());
        }

        /// <summary>
        /// Any read of this property logs and throws; this provider has no authorization step.
        /// </summary>
        public string AuthorizationUrl
        {
            get
            {
                Logger.Error("FtpStorageProvider AuthorizationUrl Not available", null);
                throw new StorageProviderException("Not available", new NotImplementedException());
            }
        }

        /// <summary>
        /// Uses the generic serializer, whereas SaveConfiguration uses the UTF-8 variant.
        /// </summary>
        public string GetConfiguration()
        {
            return IFSXmlSerializer.StringSerialize<FtpStorageConfiguration>(Config);
        }

        /// <summary>
        /// Round-trip test of the storage: writes one byte to a uniquely named folder, reads it
        /// back, compares it, then deletes the file and folder; returns false at the first step
        /// that does not match.
        /// </summary>
        public bool CheckProviderConfiguration()
        {
            try
            {
                // A new GUID per call keeps concurrent or repeated checks from colliding with each
                // other's test folders.
                string testFolder = "CHECK_" + Guid.NewGuid().ToString();
                string testFile = "test.ifx";
                byte[] value = new byte[] {0x7F};

                long writtenLength = Write(testFolder, testFile, value);
                if (writtenLength != 1)
                    return false;

                // Read throws on failure, so reaching the length check means the download itself
                // succeeded.
                value = Read(testFolder, testFile);
                if (value.Length != 1)
                    return false;

                if (value[0] != 0x7F)
                    return false;

                if (!Delete(testFolder, testFile))
                    return false;

                // Passing null as folder removes the whole test folder under the application
                // folder.
                if (!DeleteFolder(testFolder, null))
                    return false;
            }
            catch (StorageProviderException)
            {
                // Provider exceptions from Write, Read or DeleteFolder pass through unchanged;
                // anything else is wrapped once.
                throw;
            }
            catch (Exception ex)
            {
                throw new StorageProviderException(ex);
            }

            return true;
        }

        #endregion

        #region private methods

        /// <summary>
        /// exists file in ftp storage
        /// </summary>
        /// <param name="experienceId"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool Exists(string experienceId, string filename)
        {
            // Checks a remote file by requesting its size; any error, including the file not
            // existing, returns false, so this never throws for a missing path.
            try
            {
                // Normalises the name so that null, "a.txt" and "/a.txt" build the same URL
                // without a doubled slash.
                if (filename == null) filename = string.Empty;
                if (filename.StartsWith("/")) filename = filename.Substring(1);
                string fullPath = string.Format("{0}/{1}/{2}/{3}", ServerUrl, APPLICATION_FOLDER, experienceId, filename);
                while (fullPath.EndsWith("/"))
                    fullPath = fullPath.Substring(0,fullPath.Length-1);
                {
                    FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(fullPath));
                    ftp.UseBinary = _useBinary;
                    ftp.KeepAlive = _keepAlive;
                    ftp.UsePassive = Config.UsePassive;
                    ftp.EnableSsl = Config.EnabledSsl;

                    // GetFileSize sends the size request; the returned length is read but only
                    // success or failure matters.
                    ftp.Method = WebRequestMethods.Ftp.GetFileSize;
                    ftp.Credentials = new NetworkCredential(Config.User, Config.Password);
                    FtpWebResponse response = null;
                    try
                    {
                        response = (FtpWebResponse)ftp.GetResponse();
                        long size = response.ContentLength;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The inner catch turns every request failure into false, so the outer
                        // catch only handles errors raised while building the URL or request.
                        string message = ex.Message;
                        return false;
                    }
                    finally
                    {
                        if (response != null) response.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider Exists:" + experienceId + " " + filename + " Error", ex);
                return false;
            }
        }

        /// <summary>
        /// Reports whether a folder exists by listing it, caching positive results; every failure,
        /// including a missing folder, gives false rather than an exception.
        /// </summary>
        private bool ExistsDirectory(string directory)
        {
            try
            {
                // A cache hit skips the network entirely; entries are added only after a
                // successful listing or creation.
                if(this.Directories.ContainsKey(directory))
                    return true;

                var orig = directory + "";

                // Collapses the doubled slashes built up by the folder walk in Write, e.g.
                // "/TelveFen//xp1/" becomes "/TelveFen/xp1/", and the leading slash is then
                // dropped.
                directory = directory.Replace("//", "/");
                if (directory.StartsWith("/")) directory = directory.Substring(1);

                string fullPath = string.Format("{0}/{1}", this.ServerUrl, directory);
                while (fullPath.EndsWith("/"))
                    fullPath = fullPath.Substring(0, fullPath.Length - 1);

                fullPath = fullPath + "/";

                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(fullPath));
                ftp.UseBinary = _useBinary;
                ftp.KeepAlive = _keepAlive;
                ftp.UsePassive = Config.UsePassive;
                ftp.EnableSsl = Config.EnabledSsl;

                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                ftp.Credentials = new NetworkCredential(Config.User, Config.Password);
                FtpWebResponse response = null;

                try
                {
                    response = (FtpWebResponse)ftp.GetResponse();
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        // The listing is read to the end only to complete the transfer; its
                        // content is not used.
                        reader.ReadToEnd();
                    }
                    // Caches under the unnormalised original key, the same form the caller passed
                    // in and will pass again.
                    this.Directories.Add(orig, true);
                    return true;
                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                    return false;
                }
                finally
                {
                    if (response != null) response.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider private ExistsDirectory:" + directory + " Error", ex);
                return false;
            }
        }

        /// <summary>
        /// Creates one folder level and caches it; unlike ExistsDirectory it throws
        /// StorageProviderException on failure, so its false result is never returned.
        /// </summary>
        private bool CreateDirectory(string directory)
        {
            var orig = directory + "";
            try
            {
                // Applies the same slash cleanup as ExistsDirectory so both build the same server
                // path for one input.
                directory = directory.Replace("//", "/");
                if (directory.StartsWith("/")) directory = directory.Substring(1);

                string fullPath = string.Format("{0}/{1}", ServerUrl, directory);
                // All trailing slashes are removed because MakeDirectory takes the folder path
                // itself, unlike the listing URL.
                while (fullPath.EndsWith("/"))
                    fullPath = fullPath.Substring(0, fullPath.Length - 1);

                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(fullPath));
                ftp.UseBinary = _useBinary;
                ftp.KeepAlive = _keepAlive;
                ftp.UsePassive = Config.UsePassive;
                ftp.EnableSsl = Config.EnabledSsl;

                ftp.Method = WebRequestMethods.Ftp.MakeDirectory;
                ftp.Credentials = new NetworkCredential(Config.User, Config.Password);
                FtpWebResponse response = null;
                try
                {
                    response = (FtpWebResponse)ftp.GetResponse();
                    // Hashtable.Add throws if the key is already present, and that exception is
                    // caught below and rethrown as StorageProviderException.
                    this.Directories.Add(orig, true);
                    return true;
                }
                finally
                {
                    if (response != null) response.Close();
                }
            }
            catch (WebException ex)
            {
                Logger.Error("FtpStorageProvider CreateDirectory:" + directory, ex);
                throw new StorageProviderException(ex);
            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider CreateDirectory:" + directory, ex);
                throw new StorageProviderException(ex);
            }
        }


        /// <summary>
        /// Removes one empty remote folder and drops its cache entry; any failure is logged and
        /// reported as false, never thrown.
        /// </summary>
        private bool DeleteDirectory(string directory)
        {
            try
            {
                var orig = directory + "";

                directory = directory.Replace("//", "/");
                if (directory.StartsWith("/")) directory = directory.Substring(1);

                string fullPath = string.Format("{0}/{1}", ServerUrl, directory);
                while (fullPath.EndsWith("/"))
                    fullPath = fullPath.Substring(0, fullPath.Length - 1);

                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri(fullPath));
                ftp.UseBinary = _useBinary;
                ftp.KeepAlive = _keepAlive;
                ftp.UsePassive = Config.UsePassive;
                ftp.EnableSsl = Config.EnabledSsl;

                ftp.Method = WebRequestMethods.Ftp.RemoveDirectory;
                ftp.Credentials = new NetworkCredential(Config.User, Config.Password);
                FtpWebResponse response = null;
                try
                {
                    response = (FtpWebResponse)ftp.GetResponse();
                    // Removes only the exact original key; Hashtable.Remove does nothing when the
                    // key is absent.
                    this.Directories.Remove(orig);
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error("FtpStorageProvider private DeleteDirectory:" + fullPath + " Error", ex);
                    return false;
                }
                finally
                {
                    if (response != null) response.Close();
                }

            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider private DeleteDirectory:" + directory + " Error", ex);
                return false;
            }
        }

        /// <summary>
        /// Lists the application folder with keep-alive off, then closes the request's connection
        /// group so pooled connections to the server are released; returns whether the listing
        /// succeeded.
        /// </summary>
        private bool Close()
        {
            FtpWebRequest ftp = null;
            try
            {
                string fullPath = string.Format("{0}/{1}", ServerUrl, APPLICATION_FOLDER);
                ftp = (FtpWebRequest)WebRequest.Create(new Uri(fullPath));
                ftp.UseBinary = _useBinary;
                // With KeepAlive off, this request's control connection ends after the listing
                // instead of returning to the pool.
                ftp.KeepAlive = false;
                ftp.UsePassive = Config.UsePassive;
                ftp.EnableSsl = Config.EnabledSsl;

                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                ftp.Credentials = new NetworkCredential(Config.User, Config.Password);
                FtpWebResponse response = null;
                try
                {
                    response = (FtpWebResponse)ftp.GetResponse();
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        reader.ReadToEnd();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                    return false;
                }
                finally
                {
                    if (response != null) response.Close();
                   // Runs in finally, so the connection group is closed even when the listing
                   // fails after the request was created.
                   ftp.ServicePoint.CloseConnectionGroup(ftp.ServicePoint.ConnectionName);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FtpStorageProvider private Close Error", ex);
                return false;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases connections through Close; Close's success flag is discarded and it does not
        /// throw, so Dispose does not fail on network errors.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        #endregion
    
    }
}
