/*
 * Stores and retrieves files in a Box account for the IStorageProvider interface. Every file lives
 * under a top-level folder, at a path built from an experience id and a relative file name. The
 * constructor loads an XML configuration that holds the OAuth tokens. Initialize must run before
 * any I/O, because it builds the BoxClient that all other calls use. Folder lookups walk the path
 * one segment at a time and record each folder found in a path-keyed dictionary. Token changes are
 * serialized back to XML and reported through OnConfigurationChange so the host can store them.
 */
using Box.V2;
using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Exceptions;
using Box.V2.Models;
using TeldaRio.Interface;
using TeldaRio.Interface.Helpers;
using TeldaRio.Interface.Log;
using System;
using System.Collections.Generic;
using System.IO;

namespace TeldaRio.Box
{
  public class BoxStorageProvider : IStorageProvider, IDisposable
  {
    /// <summary>
    /// Top-level Box folder. Read, Write, Exists, Delete, DeleteFolder and GetUrl all resolve their
    /// paths under this folder.
    /// </summary>
    private static string TELVEFEN_ROOT_FOLDER = "TelveFen";
    /// <summary>
    /// Client id and secret passed to every BoxConfig built in this class.
    /// </summary>
    private static string TELVEFEN_CLIENT_ID = "YOUR_BOX_CLIENT_ID";
    private static string TELVEFEN_CLIENT_KEY = "YOUR_BOX_CLIENT_SECRET";


    /// <summary>
    /// The cast applies to the first operand, so the product is computed as a long: 10 × 1024³ =
    /// 10737418240. In int arithmetic it would overflow.
    /// </summary>
    private const long FREE_USER_SPACE_LIMIT = (long)10 * 1024 * 1024 * 1024;

    public event EventHandler<StorageEventArgs> OnConfigurationChange;
    public event EventHandler<ReadNotificationEventArgs> OnReadProgress;
    public event EventHandler<WriteNotificationEventArgs> OnWriteProgress;

    private IStorageProviderLogger _logger = null;
    public IStorageProviderLogger Logger
    {
      get
      {
        // Created on first access when the constructor received a null logger or the setter was
        // given null.
        if (_logger == null)
          _logger = new DefaultLogger();
        return _logger;
      }
      set
      {
        this._logger = value;
      }
    }

    private bool _isUrlEnabled = false;
    public bool IsUrlEnabled
    {
      get
      {
        return this._isUrlEnabled;
      }
      set
      {
        this._isUrlEnabled = value;
      }
    }

    private BoxStorageConfiguration m_refConnectorConfiguration;
    private BoxClient m_refBoxClient;
    public string AuthorizationUrl
    {
      get
      {
        // Returns null until a configuration object exists, so Initialize passes a null redirect
        // Uri to BoxConfig in that case.
        return m_refConnectorConfiguration == null ? null : m_refConnectorConfiguration.AuthorizationUrl;
      }
      protected set
      {
        // Creates an empty configuration on demand so the setter also works on a provider built
        // without one.
        if (m_refConnectorConfiguration == null)
          m_refConnectorConfiguration = new BoxStorageConfiguration
          {
          };
        m_refConnectorConfiguration.AuthorizationUrl = value;
      }
    }

    /// <summary>
    /// Copied into StorageEventArgs so the host knows which storage's configuration changed. It is
    /// -1 for providers made by GenerateProviderForAuthentication.
    /// </summary>
    private long _storageId;
    public string Name { get { return "BoxStorageProvider"; } }


    #region Configuration and Initialization methods

    /// <summary>
    /// Builds a provider only to obtain the Box authorization page: storage id -1, no
    /// configuration, and AuthorizationUrl set to the AuthCodeUri generated for the callback.
    /// </summary>
    public static BoxStorageProvider GenerateProviderForAuthentication(Uri callbackUrl, IStorageProviderLogger log = null)
    {
      var result = new BoxStorageProvider(-1, null, log);
      var refConfig = new BoxConfig(TELVEFEN_CLIENT_ID, TELVEFEN_CLIENT_KEY, callbackUrl);
      result.AuthorizationUrl = refConfig.AuthCodeUri.ToString();
      result.m_refBoxClient = new BoxClient(refConfig);

      return result;
    }

    public BoxStorageProvider(long storageId, string configuration, IStorageProviderLogger logger)
      : this(storageId, configuration, logger, null)
    {
    }

    /// <summary>
    /// When not null, Initialize exchanges this code for tokens instead of reusing tokens stored in
    /// the configuration.
    /// </summary>
    private string _authCode = null;
    public BoxStorageProvider(long storageId, string configuration, IStorageProviderLogger logger, string authCode = null)
    {
      _storageId = storageId;
      _logger = logger;

      // Setting configuration
      if (!string.IsNullOrEmpty(configuration))
      {
        // A non-empty string must be XML produced by GetConfiguration or SaveConfiguration. A null
        // or empty string gives an empty configuration instead.
        this.m_refConnectorConfiguration = IFSXmlSerializer.StringDeserialize<BoxStorageConfiguration>(configuration);
      }
      else
      {
        this.m_refConnectorConfiguration = new BoxStorageConfiguration
        {
        };
      }

      _authCode = authCode;
    }
    
    /// <summary>
    /// Attached in Initialize. It copies each re-authenticated session's tokens into the
    /// configuration and raises OnConfigurationChange so the new tokens are not lost.
    /// </summary>
    void Auth_SessionAuthenticated(object sender, SessionAuthenticatedEventArgs e)
    {
      Logger.Info("BoxStorageProvider:Refresh Session Authenticated");
      m_refConnectorConfiguration.AccessToken = e.Session.AccessToken;
      m_refConnectorConfiguration.RefreshToken = e.Session.RefreshToken;
      m_refConnectorConfiguration.ExpiresIn = e.Session.ExpiresIn;
      m_refConnectorConfiguration.TokenType = e.Session.TokenType;
      SaveConfiguration();
    }

    
    /// <summary>
    /// Maps slash-joined paths such as "TelveFen/exp1/img" to folders already found or created. A
    /// hit is returned without contacting Box. Only folders are stored, never files.
    /// </summary>
    Dictionary<string, BoxFolder> m_refWorkingFolders = new Dictionary<string, BoxFolder>();

    public void Initialize()
    {
      // Three cases follow: exchange a fresh auth code, reuse stored tokens, or build an
      // unauthenticated client.
      if (_authCode != null)
      {
        // Generate a new BoxClient
        this.m_refConnectorConfiguration.AccessCode = _authCode;
        // The stored AuthorizationUrl, if any, is passed as the BoxConfig redirect Uri.
        this.m_refBoxClient = new BoxClient(new BoxConfig(TELVEFEN_CLIENT_ID, TELVEFEN_CLIENT_KEY, this.AuthorizationUrl == null ? null : new Uri(this.AuthorizationUrl)));
        var connexionTask = this.m_refBoxClient.Auth.AuthenticateAsync(this.m_refConnectorConfiguration.AccessCode);
        connexionTask.Wait();

        // The handler is attached only after this branch, so the session from this first
        // authentication is copied and saved here explicitly.
        this.m_refConnectorConfiguration.AccessToken = m_refBoxClient.Auth.Session.AccessToken;
        this.m_refConnectorConfiguration.RefreshToken = m_refBoxClient.Auth.Session.RefreshToken;
        this.m_refConnectorConfiguration.ExpiresIn = m_refBoxClient.Auth.Session.ExpiresIn;
        this.m_refConnectorConfiguration.TokenType = m_refBoxClient.Auth.Session.TokenType;
        SaveConfiguration();
      }
      else
      {
        if (this.m_refConnectorConfiguration.AccessToken != null)
        {
          // Generate a new BoxClient with an AccessToken
          this.m_refBoxClient = new BoxClient(new BoxConfig(TELVEFEN_CLIENT_ID, TELVEFEN_CLIENT_KEY, this.AuthorizationUrl == null ? null : new Uri(this.AuthorizationUrl)),
                                    new OAuthSession(
                                    this.m_refConnectorConfiguration.AccessToken,
                                    this.m_refConnectorConfiguration.RefreshToken,
                                    this.m_refConnectorConfiguration.ExpiresIn,
                                    this.m_refConnectorConfiguration.TokenType
                                  ));
        }
        else
        {
          // Just generate a new BoxClient
          this.m_refBoxClient = new BoxClient(new BoxConfig(TELVEFEN_CLIENT_ID, TELVEFEN_CLIENT_KEY, this.AuthorizationUrl == null ? null : new Uri(this.AuthorizationUrl)));
        }
      }

      // Keep a reference to the session that will be regenerated at any time (once the the AccessToken expired)
      m_refBoxClient.Auth.SessionAuthenticated += Auth_SessionAuthenticated;

      // Configure url
      this._isUrlEnabled = IsDirectLinkEnabled();

      // This check runs after the client is built and the handler attached. A configuration that
      // has tokens but no AccessCode still throws here.
      if (this.m_refConnectorConfiguration.AccessCode == null)
        throw new StorageProviderException("No access code defined : has the box access been validated by the user ?", null);
    }
    public void Dispose()
    {
    }

    public string GetConfiguration()
    {
      // Same serialization as SaveConfiguration, but returned on demand without raising an event.
      return IFSXmlSerializer.StringUTF8Serialize<BoxStorageConfiguration>(m_refConnectorConfiguration);
    }

    protected void SaveConfiguration()
    {
      // Serialization is skipped when nothing is subscribed. Tokens then remain only in memory
      // until GetConfiguration is called.
      if (OnConfigurationChange != null)
      {
        var configuration = IFSXmlSerializer.StringUTF8Serialize<BoxStorageConfiguration>(m_refConnectorConfiguration);
        OnConfigurationChange.Invoke(this, new StorageEventArgs
        {
          StorageId = this._storageId,
          StorageConfiguration = configuration
        });
      }
    }

    #endregion

    #region Read/write/delete methods

    /// <summary>
    /// Downloads the whole file into memory. OnReadProgress fires once, after the copy, with the
    /// total length.
    /// </summary>
    public byte[] Read(string experienceId, string file)
    {
      try
      {
        // Example: experienceId "exp1" and file "a.png" give folder "TelveFen/exp1" and name
        // "a.png". Backslashes from Path.Combine are turned into the '/' separator that GetBoxItem
        // splits on.
        var folder = Path.Combine(TELVEFEN_ROOT_FOLDER, experienceId, file);
        var folderName = Path.GetDirectoryName(folder).Replace("\\", "/");
        var fileName = Path.GetFileName(folder);
        // Throws when any path segment or the file is missing.
        var refBoxItem = GetBoxItem(folderName, fileName);

        var response = m_refBoxClient.FilesManager.DownloadStreamAsync(refBoxItem.Id);
        response.Wait();

        var refMemoryStream = new MemoryStream();
        response.Result.CopyTo(refMemoryStream);
        var result = refMemoryStream.ToArray();
        refMemoryStream.Dispose();

        if (OnReadProgress != null)
        {
          OnReadProgress.Invoke(this, new ReadNotificationEventArgs
          {
            LastReadLength = result.Length,
          });
        }

        return result;        
      }
      catch (BoxException ex)
      {
        // Only BoxException is wrapped into StorageProviderException. Other exceptions leave the
        // method unchanged.
        var message = ex.Message;
        throw new StorageProviderException("Error reading to Box : " + message, ex);
      }
    }

    /// <summary>
    /// Same lookup as the in-memory Read, but streams to a local file. FileMode.Create replaces any
    /// existing file at fileToDownload.
    /// </summary>
    public long Read(string experienceId, string file, string fileToDownload)
    {
      try
      {
        var folder = Path.Combine(TELVEFEN_ROOT_FOLDER, experienceId, file);
        var folderName = Path.GetDirectoryName(folder).Replace("\\", "/");
        var fileName = Path.GetFileName(folder);
        var refBoxItem = GetBoxItem(folderName, fileName);

        var response = m_refBoxClient.FilesManager.DownloadStreamAsync(refBoxItem.Id);
        response.Wait();

        long result = 0;
        using (var refDestinationStream = new FileStream(fileToDownload, FileMode.Create, FileAccess.Write))
        {
          response.Result.CopyTo(refDestinationStream);
          // The length is read from the destination after the copy, so it equals the number of
          // bytes written.
          result = refDestinationStream.Length;

          if (OnReadProgress != null)
          {
            OnReadProgress.Invoke(this, new ReadNotificationEventArgs
            {
              LastReadLength = result,
            });
          }
        }

        return result;
      }
      catch (BoxException ex)
      {
        var message = ex.Message;
        throw new StorageProviderException("Error reading to Box : " + message, ex);
      }
    }

    /// <summary>
    /// Returns false rather than throwing for a missing segment, a missing file, or any other
    /// error.
    /// </summary>
    public bool Exists(string experienceId, string file)
    {
      try
      {
        var folder = Path.Combine(TELVEFEN_ROOT_FOLDER, experienceId, file);
        var folderName = Path.GetDirectoryName(folder).Replace("\\", "/");
        var fileName = Path.GetFileName(folder);
        // With throwException false, GetBoxItem returns null instead of throwing.
        var refBoxItem = GetBoxItem(folderName, fileName, false);
        if (refBoxItem != null)
          return true;
        return false;
      }
      catch (BoxException ex)
      {
        var message = ex.Message;
        return false;
      }
      catch (Exception ex)
      {
        var message = ex.Message;
        return false;
      }
    }

    /// <summary>
    /// Both Write overloads close their stream after DoWrite returns.
    /// </summary>
    public long Write(string experienceId, string filename, byte[] data)
    {
      using (var refMemoryStream = new MemoryStream(data))
      {
        return DoWrite(experienceId, filename, refMemoryStream);
      }
    }

    public long Write(string experienceId, string filename, string fileToUpload)
    {
      using (var refFileStream = new FileStream(fileToUpload, FileMode.Open, FileAccess.Read))
      {
        return DoWrite(experienceId, filename, refFileStream);
      }
    }

    /// <summary>
    /// Creates any missing folders, then uploads a new file or a new version of the existing one.
    /// The return value is the size Box reports for the result.
    /// </summary>
    private long DoWrite(string experienceId, string file, Stream fileStream)
    {
      try
      {
        var folder = Path.Combine(TELVEFEN_ROOT_FOLDER, experienceId, file);
        var folderPath = Path.GetDirectoryName(folder).Replace("\\", "/");
        var fileName = Path.GetFileName(folder);
        // Creates or finds every segment of the folder path and caches each folder.
        var refBoxFolder = CreateFolders(folderPath);

        BoxFileRequest boxFileRequest = new BoxFileRequest
        {
          Name = fileName,
          Parent = new BoxRequestEntity()
          {
            Id = refBoxFolder.Id
          }
        };

        // Files are not cached, so this always lists the folder to decide between a first upload
        // and a new version.
        var refBoxItem = GetFolderItem(refBoxFolder, folderPath, fileName, false);
        if (refBoxItem == null)
        {
          var task = m_refBoxClient.FilesManager.UploadAsync(boxFileRequest, fileStream);
          task.Wait();
          refBoxItem = task.Result;
        }
        else
        {
          var task = m_refBoxClient.FilesManager.UploadNewVersionAsync(fileName, refBoxItem.Id, fileStream);
          task.Wait();
          refBoxItem = task.Result;
        }

        // The size comes from the upload response. CheckProviderConfiguration expects 1 for its
        // one-byte test file.
        if (refBoxItem.Size.HasValue)
        {
          if (OnWriteProgress != null)
          {
            OnWriteProgress.Invoke(this, new WriteNotificationEventArgs
            {
              LastWriteLength = refBoxItem.Size.Value,
            });
          }

          return refBoxItem.Size.Value;
        }

        // Thrown when the response carries no size. The catch below then wraps it again as a
        // StorageProviderException.
        throw new StorageProviderException("Unable to create " + folder + " : returned size is 0", null);
      }
      catch (Exception ex)
      {
        var message = ex.Message;
        throw new StorageProviderException("Error writing to Box : " + message, ex);
      }
    }

    /// <summary>
    /// Returns Box's delete result. A missing file throws from GetBoxItem and is wrapped as a
    /// StorageProviderException.
    /// </summary>
    public bool Delete(string experienceId, string file)
    {
      try
      {
        var folder = Path.Combine(TELVEFEN_ROOT_FOLDER, experienceId, file);
        var folderName = Path.GetDirectoryName(folder).Replace("\\", "/");
        var fileName = Path.GetFileName(folder);
        var refBoxItem = GetBoxItem(folderName, fileName);

        var response = m_refBoxClient.FilesManager.DeleteAsync(refBoxItem.Id);
        response.Wait();

        return response.Result;
      }
      catch (Exception ex)
      {
        var message = ex.Message;
        throw new StorageProviderException("Error deleting file " + file + " on Box : " + message, ex);
      }
    }

    /// <summary>
    /// Deletes a folder recursively, because the second DeleteAsync argument is true. A null or
    /// empty folder deletes the whole experience folder.
    /// </summary>
    public bool DeleteFolder(string experienceId, string folder)
    {
      try
      {
        BoxItem refBoxItem = null;
        string deletedPath = null;
        if (string.IsNullOrEmpty(folder))
        {
          refBoxItem = GetBoxItem(TELVEFEN_ROOT_FOLDER, experienceId);
          deletedPath = TELVEFEN_ROOT_FOLDER + "/" + experienceId;
        }
        else
        {
          var fullPath = Path.Combine(TELVEFEN_ROOT_FOLDER, experienceId, folder).Replace("\\", "/");
          refBoxItem = GetBoxItem(Path.GetDirectoryName(fullPath).Replace("\\", "/"), Path.GetFileName(fullPath));
          deletedPath = fullPath;
        }
        var response = m_refBoxClient.FoldersManager.DeleteAsync(refBoxItem.Id, true);
        response.Wait();

        // Keys are copied first because removing entries while enumerating the dictionary itself
        // would throw.
        foreach (var key in new List<string>(m_refWorkingFolders.Keys))
        {
          // Example: deleting "TelveFen/exp1" removes "TelveFen/exp1" and "TelveFen/exp1/img" but
          // keeps "TelveFen/exp10", because of the trailing '/' in the prefix test.
          if (key == deletedPath || key.StartsWith(deletedPath + "/"))
            m_refWorkingFolders.Remove(key);
        }

        return response.Result;
      }
      catch (Exception ex)
      {
        var message = ex.Message;
        throw new StorageProviderException("Error deleting folder " + folder + " on Box : " + message, ex);
      }
    }

    public string GetUrl(string experienceId, string file)
    {
      try
      {
        var folder = Path.Combine(TELVEFEN_ROOT_FOLDER, experienceId, file);
        var folderName = Path.GetDirectoryName(folder).Replace("\\", "/");
        var fileName = Path.GetFileName(folder);
        // The item comes from a listing that requests only id, type and name.
        var refBoxItem = GetBoxItem(folderName, fileName);

        if (refBoxItem.SharedLink == null)
        {
          // Open access makes the link usable without signing in to Box.
          var sharedLinkRequest = new BoxSharedLinkRequest
          {
            Access = BoxSharedLinkAccessType.open
          };

          var response = m_refBoxClient.FilesManager.CreateSharedLinkAsync(refBoxItem.Id, sharedLinkRequest);
          response.Wait();

          refBoxItem = response.Result;
        }

        return refBoxItem.SharedLink.DownloadUrl;
      }
      catch (Exception ex)
      {
        var message = ex.Message;
        throw new StorageProviderException("Error getting url for file " + file + " on Box : " + message, ex);
      }
    }

    #endregion

    #region Storage space methods

    /// <summary>
    /// Each of the three space properties returns -1 before Initialize and sends its own
    /// user-information request on every read.
    /// </summary>
    public long UsedSpace
    {
      get
      {
        if (m_refBoxClient == null)
          return -1;

        var taskUser = m_refBoxClient.UsersManager.GetCurrentUserInformationAsync();
        taskUser.Wait();

        if (taskUser.Result.SpaceUsed == null)
          return 0;

        return taskUser.Result.SpaceUsed.Value;
      }
    }

    public long FreeSpace
    {
      get
      {
        if (m_refBoxClient == null)
          return -1;

        var taskUser = m_refBoxClient.UsersManager.GetCurrentUserInformationAsync();
        taskUser.Wait();

        var totalSpace = taskUser.Result.SpaceAmount == null ? 0 : taskUser.Result.SpaceAmount.Value;
        var usedSpace = taskUser.Result.SpaceUsed == null ? 0 : taskUser.Result.SpaceUsed.Value;
        // A missing amount or usage counts as 0. Example: 10 GiB total and 3 GiB used give 7 GiB
        // free.
        return totalSpace - usedSpace;
      }
    }

    public long TotalSpace
    {
      get
      {
        if (m_refBoxClient == null)
          return -1;

        var taskUser = m_refBoxClient.UsersManager.GetCurrentUserInformationAsync();
        taskUser.Wait();

        if (taskUser.Result.SpaceAmount == null)
          return 0;

        return taskUser.Result.SpaceAmount.Value;
      }
    }

    #endregion

    #region Private helpers

    /// <summary>
    /// Always false, so Initialize leaves IsUrlEnabled false. The URL test below runs only if the
    /// property is set to true after Initialize.
    /// </summary>
    private bool IsDirectLinkEnabled()
    {
      return false;
    }

    #endregion

    #region Utility methods

    /// <summary>
    /// Round-trips a one-byte file through a new "CHECK_&lt;guid&gt;" experience folder. The steps
    /// are write, read, optional shared-link download, delete file, delete folder. Any failed check
    /// returns false.
    /// </summary>
    public bool CheckProviderConfiguration()
    {
      Logger.Debug("CheckProviderConfiguration: " + this.Name);
      try
      {
        // The GUID makes the test folder unique, so a run never touches existing experiences.
        var testDirectoryName = "CHECK_" + Guid.NewGuid().ToString();

        // Test write
        var dataToWrite = new byte[] { 127 };
        Logger.Debug("CheckProviderConfiguration: " + this.Name + " Write ...");
        if (this.Write(testDirectoryName, "test.ifx", dataToWrite) != 1)
        {
          Logger.Warning("Error checking provider " + this.Name + " configuration : cannot write test file");
          return false;
        }

        // Wait one second
        System.Threading.Thread.Sleep(1000);

        // Test read
        Logger.Debug("CheckProviderConfiguration: " + this.Name + " Read ...");
        dataToWrite = this.Read(testDirectoryName, "test.ifx");
        if (dataToWrite.Length != 1)
        {
          Logger.Warning("Error checking provider " + this.Name + " configuration : cannot read test file");
          return false;
        }
        if (dataToWrite[0] != 127)
        {
          Logger.Warning("Error checking provider " + this.Name + " configuration : read test file is invalid");
          return false;
        }

        // Test Url
        if (this.IsUrlEnabled)
        {
          Logger.Debug("CheckProviderConfiguration: " + this.Name + " GetUrl ...");
          var refUrl = this.GetUrl(testDirectoryName, "test.ifx");
          try
          {
            // Check if file can be downloaded
            using (System.Net.WebClient refWebClient = new System.Net.WebClient())
            {
              dataToWrite = refWebClient.DownloadData(refUrl);
            }
          }
          catch (Exception ex)
          {
            Logger.Warning("Error checking provider " + this.Name + " configuration : error during download test file", ex);
            return false;
          }
          if (dataToWrite.Length != 1)
          {
            Logger.Warning("Error checking provider " + this.Name + " configuration : cannot download test file");
            return false;
          }
          if (dataToWrite[0] != 127)
          {
            Logger.Warning("Error checking provider " + this.Name + " configuration : downloaded test file is invalid");
            return false;
          }
        }

        // Delete file
        Logger.Debug("CheckProviderConfiguration: " + this.Name + " Delete ...");
        if (!this.Delete(testDirectoryName, "test.ifx"))
        {
          Logger.Warning("Error checking provider " + this.Name + " configuration : cannot delete test file");
          return false;
        }

        // Delete folder
        Logger.Debug("CheckProviderConfiguration: " + this.Name + " DeleteFolder ...");
        // A null folder makes DeleteFolder remove the whole "TelveFen/CHECK_…" folder,
        // recursively.
        if (!DeleteFolder(testDirectoryName, null))
        {
          Logger.Warning("Error checking provider " + this.Name + " configuration : cannot delete test folder");
          return false;
        }
      }
      catch (StorageProviderException ex)
      {
        Logger.Warning("Error checking provider " + this.Name + " configuration", ex);
        throw ex;
      }
      catch (Exception ex)
      {
        Logger.Warning("Error checking provider " + this.Name + " configuration", ex);
        throw new StorageProviderException(ex);
      }

      Logger.Debug("CheckProviderConfiguration: " + this.Name + " OK");
      return true;
    }

    /// <summary>
    /// Looks up a direct child of the Box root, folder id "0", by exact case-sensitive name. One
    /// listing request (limit 9999, offset 0) is scanned.
    /// </summary>
    private BoxFolder GetRootFolder(string name, bool throwException = true)
    {
      if (m_refWorkingFolders.ContainsKey(name))
        return m_refWorkingFolders[name];

      var fields = new List<string> { BoxItem.FieldId, BoxItem.FieldType, BoxItem.FieldName };
      var refTask = m_refBoxClient.FoldersManager.GetFolderItemsAsync("0", 9999, 0, fields);
      refTask.Wait();

      foreach (var item in refTask.Result.Entries)
      {
        if (name.Equals(item.Name))
        {
          var boxFolder = item as BoxFolder;
          // Thrown even when throwException is false, so a file with the root folder's name always
          // fails the lookup.
          if (boxFolder == null)
            throw new Exception("Root folder " + name + " does exist but is not a folder !");

          // Keep in cache
          m_refWorkingFolders[name] = boxFolder;

          return boxFolder;
        }
      }

      // Folder does not exist
      if (throwException)
        throw new Exception("Root folder " + name + " does not exist");
      return null;
    }

    /// <summary>
    /// Finds a direct child of boxFolder by exact name. completeFolderPath is only used to build
    /// the cache key and messages. Both files and folders are returned, but only folders are
    /// cached.
    /// </summary>
    private BoxItem GetFolderItem(BoxFolder boxFolder, string completeFolderPath, string name, bool throwException = true)
    {
      if (m_refWorkingFolders.ContainsKey(completeFolderPath + "/" + name))
        return m_refWorkingFolders[completeFolderPath + "/" + name];

      var fields = new List<string> { BoxItem.FieldId, BoxItem.FieldType, BoxItem.FieldName };
      var refTask = m_refBoxClient.FoldersManager.GetFolderItemsAsync(boxFolder.Id, 9999, 0, fields);
      refTask.Wait();

      foreach (var item in refTask.Result.Entries)
      {
        if (name.Equals(item.Name))
        {
          if (item is BoxFolder)
            m_refWorkingFolders[completeFolderPath + "/" + name] = (item as BoxFolder);
          return item;
        }
      }

      if (throwException)
        throw new Exception("File " + name + " does not exist in folder " + completeFolderPath);
      return null;
    }

    /// <summary>
    /// Walks completeFolderPath segment by segment from the Box root, then looks up name in the
    /// last folder. Example: "TelveFen/exp1" resolves "TelveFen" via GetRootFolder, then "exp1"
    /// inside it, then the item.
    /// </summary>
    private BoxItem GetBoxItem(string completeFolderPath, string name, bool throwException = true)
    {
      try
      {
        var foldersPath = completeFolderPath.Split('/');
        BoxFolder refCurrentFolder = null;
        string currentPath = null;

        for (int i = 0; i < foldersPath.Length; i++)
        {
          if (refCurrentFolder == null)
          {
            refCurrentFolder = GetRootFolder(foldersPath[i]);
            currentPath = foldersPath[i];
          }
          else
          {
            // GetFolderItem throws when the segment is missing. The as-cast gives null when the
            // segment exists but is a file.
            refCurrentFolder = GetFolderItem(refCurrentFolder, currentPath, foldersPath[i]) as BoxFolder;
            currentPath += '/' + foldersPath[i];
            if (refCurrentFolder == null)
              throw new Exception(currentPath + " is not a folder !");
          }
        }

        return GetFolderItem(refCurrentFolder, completeFolderPath, name);
      }
      catch (Exception ex)
      {
        var message = ex.Message;

        if (throwException)
        {
          // A bare rethrow keeps the original exception and its stack. Without throwException,
          // every failure becomes null.
          throw;
        }

        return null;
      }
    }

    /// <summary>
    /// Blocks until Box creates the folder. A name that already exists under the parent makes the
    /// call fail.
    /// </summary>
    private BoxFolder CreateFolder(string parentId, string folderName)
    {
      BoxFolderRequest boxFolderRequest = new BoxFolderRequest
      {
        Name = folderName,
        Parent = new BoxRequestEntity()
        {
          Id = parentId
        }
      };

      var refButask = m_refBoxClient.FoldersManager.CreateAsync(boxFolderRequest);
      refButask.Wait();
      return refButask.Result;
    }

    /// <summary>
    /// Like GetBoxItem's walk, but a missing segment is created under its parent and cached instead
    /// of failing. The last folder is returned.
    /// </summary>
    private BoxFolder CreateFolders(string folderPath)
    {

      var foldersPath = folderPath.Split('/');
      BoxFolder refCurrentFolder = null;
      string currentPath = null;

      for (int i = 0; i < foldersPath.Length; i++)
      {
        if (refCurrentFolder == null)
        {
          refCurrentFolder = GetRootFolder(foldersPath[i], false);
          currentPath = foldersPath[i];

          if (refCurrentFolder == null)
          {
            // A missing top-level segment is created directly under the Box root, id "0".
            refCurrentFolder = CreateFolder("0", foldersPath[i]);
            m_refWorkingFolders[currentPath] = refCurrentFolder;
          }
        }
        else
        {
          // When the segment exists but is a file, the as-cast gives null, so a folder creation is
          // attempted under the same name.
          var folder = GetFolderItem(refCurrentFolder, currentPath, foldersPath[i], false) as BoxFolder;
          currentPath += '/' + foldersPath[i];
          if (folder == null)
          {
            folder = CreateFolder(refCurrentFolder.Id, foldersPath[i]);
            m_refWorkingFolders[currentPath] = folder;
          }
          refCurrentFolder = folder;
        }
      }

      return refCurrentFolder;
    }

    /// <summary>
    /// Indicates if the current user account is a paid user account.
    /// </summary>
    /// <returns>True if the user account is a paid user account.</returns>
    private bool IsPaidBoxUser()
    {
      // Compare with standard account size limit
      try
      {
        var taskUser = m_refBoxClient.UsersManager.GetCurrentUserInformationAsync();
        taskUser.Wait();

        if (taskUser.Result.SpaceAmount != null)
        {
          // Strictly greater than the 10 GiB limit. An account of exactly 10 GiB, a missing
          // amount, or a failed request all return false.
          return taskUser.Result.SpaceAmount.Value > FREE_USER_SPACE_LIMIT;
        }
      }
      catch (Exception ex)
      {
        Logger.Warning("Error getting Box user account", ex);
      }
      return false;
    }

    #endregion
  }
}
