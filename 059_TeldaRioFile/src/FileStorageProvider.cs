using System;
using System.Linq;
using TeldaRio.Interface;
using TeldaRio.Interface.Helpers;
using System.IO;
using TeldaRio.Interface.Log;

namespace TeldaRio.File
{
    public class FileStorageProvider : IStorageProvider, IDisposable
    {
        public event EventHandler<StorageEventArgs> OnConfigurationChange;
        public event EventHandler<ReadNotificationEventArgs> OnReadProgress;
        public event EventHandler<WriteNotificationEventArgs> OnWriteProgress;
        private IStorageProviderLogger _logger;
        public IStorageProviderLogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = new DefaultLogger();
                }
                return _logger;
            }
            set
            {
                _logger = value;
            }
        }
        public void SaveConfiguration()
        {
            if (OnConfigurationChange != null)
            {
                //time to serialize into string      
                string configuration = IFSXmlSerializer.StringUTF8Serialize<FileStorageConfiguration>(Config);
                // Only raised when someone listens, so serialization is skipped when nothing would
                // receive it.
                OnConfigurationChange(this, new StorageEventArgs { StorageId = this._storageId, StorageConfiguration = configuration });
            }
        }
        private long _storageId;
        public FileStorageConfiguration Config;
        public bool IsUrlEnabled { get; set; }

        /// <summary>
        /// IsUrlEnabled always starts false, so the web download check runs only after a caller
        /// turns it on.
        /// </summary>
        public FileStorageProvider(long storageId, string configuration, IStorageProviderLogger logger)
        {
            this._storageId = storageId;
            this._logger = logger;
            this.Config = IFSXmlSerializer.StringDeserialize<FileStorageConfiguration>(configuration);
            this.IsUrlEnabled = false;
        }

        /// <summary>
        /// The name of the provider.
        /// </summary>
        public string Name
        {
            get
            {
                return "FileStorageProvider";
            }
        }

        public string AuthorizationUrl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the storage path of an item entry and ensures it lies within the base directory.
        /// </summary>
        private string BuildPath(string experienceId, string name)
        {
            // Paths are joined with backslashes, so the layout is BaseDirectory\experienceId\name;
            // for example D:\store, 42 and a.png give D:\store\42\a.png.
            // The separator is the platform's (a backslash on Windows) so the same layout also
            // holds under Mono on Linux.
            string path = string.Format(@"{0}{3}{1}{3}{2}", this.Config.BaseDirectory, experienceId, name, System.IO.Path.DirectorySeparatorChar);
            // The separator is appended before normalizing so that a base of D:\store does not
            // also accept D:\store2 through the prefix test below.
            string baseFull = System.IO.Path.GetFullPath(this.Config.BaseDirectory + System.IO.Path.DirectorySeparatorChar);
            if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseFull = baseFull + System.IO.Path.DirectorySeparatorChar;
            }
            string fullPath = System.IO.Path.GetFullPath(path);
            // The check compares the normalized form, so ".." segments in experienceId or name
            // that climb out of the base directory are rejected, case-insensitively as on Windows
            // paths.
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The requested path is outside the storage directory.");
            }
            // The joined path is returned, not the normalized one; callers work with the same
            // string they asked for.
            return path;
        }

        /// <summary>
        /// The configuration of the storage Provider as a string.
        /// </summary>
        /// <returns></returns>
        public string GetConfiguration()
        {
            return IFSXmlSerializer.StringSerialize<FileStorageConfiguration>(this.Config);
        }

        /// <summary>
        /// Called when the storage is initialized.
        /// </summary>
        public void Initialize()
        {
            //nothing to do here.
        }

        /// <summary>
        /// Reads a file from storage into a physical file.
        /// </summary>
        /// <param name="experienceId"></param>
        /// <param name="filename"></param>
        /// <param name="fileToDownload"></param>
        /// <returns></returns>
        public long Read(string experienceId, string filename, string fileToDownload)
        {
            try
            {
                // A missing file, like any other failure (a path outside the base included), is
                // reported as a StorageProviderException.
                string path = BuildPath(experienceId, filename);                
                if (System.IO.File.Exists(path))
                {
                    // The whole file is loaded into memory, and progress is reported once with the
                    // full length rather than in chunks.
                    var data = System.IO.File.ReadAllBytes(path);
                    if (this.OnReadProgress != null)
                    {
                        OnReadProgress(this, new ReadNotificationEventArgs() { LastReadLength = data.Length });
                    }
                    System.IO.File.WriteAllBytes(fileToDownload, data);
                    return data.Length;
                }
                else
                {
                    throw new System.IO.FileNotFoundException("File not found in the storage.", path);
                }
            }
            catch (Exception ex)
            {
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Reads a file from the storage into an array of bytes.
        /// </summary>
        /// <param name="experienceId"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public byte[] Read(string experienceId, string filename)
        {
            try
            {
                string path = BuildPath(experienceId, filename);
                if (System.IO.File.Exists(path))
                {                    
                    var data = System.IO.File.ReadAllBytes(path);
                    if (this.OnReadProgress != null)
                    {
                        OnReadProgress(this, new ReadNotificationEventArgs() { LastReadLength = data.Length });
                    }
                    return data;
                }
                else
                {
                    // Null signals a missing file; callers must check before using the array.
                    return null;
                }
                
            }
            catch (Exception ex)
            {
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Verifies if a file exist in the storage.
        /// </summary>
        /// <param name="experienceId"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool Exists(string experienceId, string filename)
        {
            try
            {
                string path = BuildPath(experienceId, filename);
                if (System.IO.File.Exists(path))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new StorageProviderException(ex);
            }
        }

        public bool Delete(string experienceId, string filename)
        {
            try
            {
                string path = BuildPath(experienceId, filename);
                if (System.IO.File.Exists(path))
                {
                    // After removing the file, a folder left empty (no files, no subfolders) is
                    // removed too, so empty folders per item do not pile up.
                    System.IO.File.Delete(path);

                    string directoryName = System.IO.Path.GetDirectoryName(path);
                    if (System.IO.Directory.GetFileSystemEntries(directoryName).Length == 0)
                    {
                        System.IO.Directory.Delete(directoryName);
                    }
                }
                // Returns true even when the file did not exist, so deleting twice is not an
                // error.
                return true;
            }
            catch (Exception ex)
            {
                throw new StorageProviderException(ex);
            }
        }

        public bool DeleteFolder(string experienceId, string folder)
        {
            try
            {
                // When folder is null the path ends in a backslash and names the item folder
                // itself.
                string path = BuildPath(experienceId, folder);
                if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Writes an array of bytes to the storage.
        /// </summary>
        /// <param name="experienceId"></param>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public long Write(string experienceId, string filename, byte[] data)
        {
            try
            {
                string path = BuildPath(experienceId, filename);
                // The item folder is created on first write; CreateDirectory also builds any
                // missing parent folders.
                string direcotryName = System.IO.Path.GetDirectoryName(path);
                if (!System.IO.Directory.Exists(direcotryName))
                {
                    System.IO.Directory.CreateDirectory(direcotryName);
                }
                System.IO.File.WriteAllBytes(path, data);
                if (this.OnWriteProgress != null)
                {
                    OnWriteProgress(this, new WriteNotificationEventArgs() { LastWriteLength = data.Length });
                }                
                return data.Length;
            }
            catch (Exception ex)
            {
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Writes a physical file to the storage.
        /// </summary>
        /// <param name="experienceId"></param>
        /// <param name="filename"></param>
        /// <param name="fileToUpload"></param>
        /// <returns></returns>
        public long Write(string experienceId, string filename, string fileToUpload)
        {
            try
            {
                // A missing source file yields -1, matching what Read returns for a missing stored
                // file.
                if (!System.IO.File.Exists(fileToUpload))
                {
                    return -1;
                }
                string path = BuildPath(experienceId, filename);
                string directoryName = System.IO.Path.GetDirectoryName(path);
                if (!System.IO.Directory.Exists(directoryName))
                {
                    System.IO.Directory.CreateDirectory(directoryName);
                }
                // Copies in 10 MB blocks so large files are never loaded whole into memory.
                int bufferSize = 1024 * 1024 * 10;
                byte[] buffer = new byte[bufferSize];
                int readsofar = 0;

                using (FileStream source = new FileStream(fileToUpload, FileMode.Open, FileAccess.Read))
                {
                    // FileMode.Create truncates an existing file, so a rewrite fully replaces the
                    // old content.
                    using (FileStream destination = new FileStream(path, FileMode.Create))
                    {
                        int read;
                        do
                        {
                            read = source.Read(buffer, 0, bufferSize);
                            // The final pass reads 0 bytes and writes nothing, which ends the
                            // loop.
                            destination.Write(buffer, 0, read);
                            readsofar = readsofar + read;
                        } while (read > 0);
                    }
                }
                // Progress is reported once after the copy, with the total byte count.
                if (this.OnWriteProgress != null)
                {
                    OnWriteProgress(this, new WriteNotificationEventArgs { LastWriteLength = readsofar });
                }
                return readsofar;
            }
            catch (Exception ex)
            {
                throw new StorageProviderException(ex);
            }
        }

        /// <summary>
        /// Implementation of IDispose. Not required here but recommended.
        /// </summary>
        public void Dispose()
        {
            //nothing to do here
        }

        /// <summary>
        /// The used space in the container.
        /// Not available on file.
        /// </summary>
        public long UsedSpace
        {
            get
            {
                try
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    throw new StorageProviderException(ex);
                }
            }
        }

        /// <summary>
        /// The free space in the container.
        /// Not available on file
        /// </summary>
        public long FreeSpace
        {
            get
            {
                try
                {
                    return -1;
                }
                catch (Exception ex)
                {
                    throw new StorageProviderException(ex);
                }
            }
        }

        /// <summary>
        /// The total space in the container.
        /// Not available on file.
        /// </summary>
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
                    throw new StorageProviderException(ex);
                }
            }
        }

        /// <summary>
        /// The access URI to the specified file.
        /// </summary>
        /// <param name="experienceId"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string GetUrl(string experienceId, string filename)
        {
            return string.Format(@"{0}/{1}/{2}", this.Config.BaseUrl, experienceId, filename);
        }

        /// <summary>
        /// Checks is the provider is configured.
        /// For this provider it ensures you can write to the location.
        /// </summary>
        /// <returns></returns>
        public bool CheckProviderConfiguration()
        {
            try
            {
                // A fresh GUID item name keeps the test away from real items and from other checks
                // running at the same time.
                string experience = "CHECK_" + Guid.NewGuid().ToString();
                string file = "test.ifx";
                byte[] someData = new byte[] { 127 };
                var results = Write(experience, file, someData);
                // Writing the single byte must report a length of exactly 1.
                if (results != 1)
                {                    
                    return false;
                }
                // Reading back proves the location is readable as well as writable and that the
                // content survived.
                someData = Read(experience, file);
                if (someData.Length != 1)
                {
                    return false;
                }
                if (someData[0] != 127)
                {
                    return false;
                }
                // Only when URLs are enabled is the same file fetched through BaseUrl, proving the
                // web server exposes the folder.
                if (this.IsUrlEnabled)
                {
                    var uriFile = GetUrl(experience, file);
                    try
                    {
                        using (System.Net.WebClient wc = new System.Net.WebClient())
                        {
                            someData = wc.DownloadData(uriFile);
                        }
                        if (someData.Length != 1)
                        {
                            return false;
                        }
                        if (someData[0] != 127)
                        {
                            return false;
                        }
                    }
                    catch (Exception ex1)
                    {
                        // Any download failure makes the check return false instead of throwing.
                        ex1.ToString(); //try to avoid warning
                        return false;
                    }
                }
                if (!Delete(experience, file))
                {
                    return false;
                }
                // The item folder is removed explicitly as well, since Delete only drops it when
                // it has no files left.
                if (!DeleteFolder(experience, null))
                {
                    return false;
                }
                return true;
            }
            catch (StorageProviderException ex)
            {
                // Provider exceptions pass through unwrapped so they are not wrapped a second
                // time.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new StorageProviderException(ex);
            }
        }
    }
}
