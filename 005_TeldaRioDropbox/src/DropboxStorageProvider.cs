/*
 * Stores an experience's files in a Dropbox account through a DropNet client, each at a path built
 * from the experience id and the file name. The serialized configuration given to the constructor
 * holds the sign-in state. AuthorizationUrl and Initialize move that state from request token to
 * access token, and each new token is sent back as serialized text through OnConfigurationChange
 * when a handler is attached. Initialize must run before any read, write, delete, url or quota
 * call, because those calls use the client it builds; until then the quota properties return -1.
 * Dropbox errors in reads, writes, deletes and url lookups are rethrown as
 * StorageProviderException, while Exists answers false on any error.
 */
using DropNet;
using DropNet.Exceptions;
using TeldaRio.Interface;
using TeldaRio.Interface.Helpers;
using TeldaRio.Interface.Log;
using System;

namespace TeldaRio.Dropbox
{
  /// <summary>
  /// Keeps each experience's files in the application's own Dropbox folder (Apps\TelveFen), as
  /// /experienceId/filename. Built by StorageFactory from a DropBoxStorageConfiguration string.
  /// </summary>
  public class DropboxStorageProvider : IStorageProvider, IOAuth2, IDisposable
  {
    /// <summary>
    /// The application key and secret, passed to every DropNetClient built in this class.
    /// </summary>
    private static string TELVEFEN_APP_KEY = "YOUR_DROPBOX_APP_KEY";
    private static string TELVEFEN_APP_SECRET = "YOUR_DROPBOX_APP_SECRET";

    /// <summary>
    /// Raised by SaveConfiguration with the storage id and the whole serialized configuration, so
    /// the owner can store the new token state. With no handler attached, a new token can be read
    /// only through GetConfiguration.
    /// </summary>
    public event EventHandler<StorageEventArgs> OnConfigurationChange;
    /// <summary>
    /// Raised once, after the whole file has arrived, with its full length, so it reports
    /// completion and not incremental progress.
    /// </summary>
    public event EventHandler<ReadNotificationEventArgs> OnReadProgress;
    /// <summary>
    /// Raised once per upload with the byte count Dropbox reports as stored.
    /// </summary>
    public event EventHandler<WriteNotificationEventArgs> OnWriteProgress;

    private IStorageProviderLogger _logger = null;
    /// <summary>
    /// The getter creates a DefaultLogger on first use when none is set, so a null logger passed to
    /// the constructor still gives a working Logger.
    /// </summary>
    public IStorageProviderLogger Logger
    {
      get
      {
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
    /// <summary>
    /// Read only by CheckProviderConfiguration, which then also downloads the test file through
    /// GetUrl; GetUrl itself works whatever this value is.
    /// </summary>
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

    /// <summary>
    /// Holds the OAuth2 token, the access token pair or the request token; AuthorizationUrl and
    /// Initialize change it, and GetConfiguration serializes it.
    /// </summary>
    private DropBoxStorageConfiguration m_refConnectorConfiguration;
    /// <summary>
    /// Stays null until Initialize runs; only the quota properties check for that.
    /// </summary>
    private DropNetClient m_refDropNetClient;
    /// <summary>
    /// Used only to tell the owner, in StorageEventArgs, which storage's configuration changed.
    /// </summary>
    private long _storageId;

    public string Name { get { return "DropboxStorageProvider"; } }

    #region Configuration and Initialization methods

    /// <summary>
    /// A null or empty configuration starts an empty DropBoxStorageConfiguration with no tokens, so
    /// the first read of AuthorizationUrl asks Dropbox for a request token.
    /// </summary>
    public DropboxStorageProvider(long storageId, string configuration, IStorageProviderLogger logger)
    {
      _storageId = storageId;
      _logger = logger;

      if (!string.IsNullOrEmpty(configuration))
        this.m_refConnectorConfiguration = IFSXmlSerializer.StringDeserialize<DropBoxStorageConfiguration>(configuration);
      else
        this.m_refConnectorConfiguration = new DropBoxStorageConfiguration();
    }

    /// <summary>
    /// The page where the user approves the application. Not yet approved, a request token is asked
    /// for once and kept in the configuration; approved, there is no page.
    /// </summary>
    public string AuthorizationUrl
    {
      get
      {
        // Either saved token means the user has already approved access, so there is no page to
        // show.
        if (m_refConnectorConfiguration.AccessToken != null || m_refConnectorConfiguration.OAuth2Token != null)
          return null;

        var refClient = new DropNetClient(TELVEFEN_APP_KEY, TELVEFEN_APP_SECRET);
        if (m_refConnectorConfiguration.RequestToken == null)
        {
          // The request token is fetched and saved only once, so later reads build the page for
          // the same token that Initialize will trade.
          m_refConnectorConfiguration.RequestToken = refClient.GetToken();
          SaveConfiguration();
        }
        else
        {
          // Reuses the saved request token so that the page approves the token Initialize will
          // trade.
          refClient.UserLogin = m_refConnectorConfiguration.RequestToken;
        }
        return refClient.BuildAuthorizeUrl();
      }
    }

    /// <summary>
    /// Builds the client from the saved sign-in: the OAuth2 token, else the access token pair, else
    /// the approved request token, which is traded here for an access token and saved.
    /// </summary>
    public void Initialize()
    {
      // Checks the tokens in order: OAuth2 first, then the access pair, then the request token.
      var refConfig = this.m_refConnectorConfiguration;
      if (refConfig.OAuth2Token != null)
      {
        this.m_refDropNetClient = new DropNetClient(TELVEFEN_APP_KEY, TELVEFEN_APP_SECRET, refConfig.OAuth2Token.Token);
      }
      else if (refConfig.AccessToken != null)
      {
        this.m_refDropNetClient = new DropNetClient(TELVEFEN_APP_KEY, TELVEFEN_APP_SECRET, refConfig.AccessToken.Token, refConfig.AccessToken.Secret);
      }
      else if (refConfig.RequestToken != null)
      {
        this.m_refDropNetClient = new DropNetClient(TELVEFEN_APP_KEY, TELVEFEN_APP_SECRET);
        this.m_refDropNetClient.UserLogin = refConfig.RequestToken;
        try
        {
          // Fails when the user has not yet approved the request token; the DropboxException is
          // wrapped below.
          refConfig.AccessToken = this.m_refDropNetClient.GetAccessToken();
        }
        catch (DropboxException ex)
        {
          throw new StorageProviderException("Error getting the Dropbox access : " + ex.Message, ex);
        }
        // Clears the traded request token and saves the access token, so the next Initialize takes
        // the access-token branch and AuthorizationUrl returns null.
        refConfig.RequestToken = null;
        SaveConfiguration();
      }
      else
      {
        throw new StorageProviderException("No access token defined : has the Dropbox access been validated by the user ?", null);
      }

      // Files go to the application's own folder
      this.m_refDropNetClient.UseSandbox = true;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Gives the same XML form the constructor reads, tokens included, so the text can be stored
    /// and passed back later.
    /// </summary>
    public string GetConfiguration()
    {
      return IFSXmlSerializer.StringUTF8Serialize<DropBoxStorageConfiguration>(m_refConnectorConfiguration);
    }

    /// <summary>
    /// Null when only an access token pair is held, or no token at all.
    /// </summary>
    public string GetOAuth2Token()
    {
      return m_refConnectorConfiguration.OAuth2Token == null ? null : m_refConnectorConfiguration.OAuth2Token.Token;
    }

    /// <summary>
    /// Serializes only when a handler is attached.
    /// </summary>
    protected void SaveConfiguration()
    {
      if (OnConfigurationChange != null)
      {
        var configuration = IFSXmlSerializer.StringUTF8Serialize<DropBoxStorageConfiguration>(m_refConnectorConfiguration);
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
    /// Example: ("42", "img\\a.png") gives "/42/img\\a.png", then "/42/img/a.png". An empty file
    /// name gives "/42/". Backslashes in the experience id are turned into slashes too.
    /// </summary>
    private static string BuildPath(string experienceId, string file)
    {
      return ("/" + experienceId + "/" + file).Replace("\\", "/");
    }

    public byte[] Read(string experienceId, string file)
    {
      try
      {
        // The whole file is loaded into memory.
        var result = m_refDropNetClient.GetFile(BuildPath(experienceId, file));

        if (OnReadProgress != null)
        {
          OnReadProgress.Invoke(this, new ReadNotificationEventArgs
          {
            LastReadLength = result.Length,
          });
        }

        return result;
      }
      catch (DropboxException ex)
      {
        throw new StorageProviderException("Error reading from Dropbox : " + ex.Message, ex);
      }
    }

    /// <summary>
    /// Writes the file to fileToDownload, replacing any file already there. Disk errors are not
    /// wrapped, only Dropbox errors from Read.
    /// </summary>
    public long Read(string experienceId, string file, string fileToDownload)
    {
      var data = Read(experienceId, file);
      System.IO.File.WriteAllBytes(fileToDownload, data);
      return data.Length;
    }

    public bool Exists(string experienceId, string file)
    {
      try
      {
        // Gives false for a folder, for a deleted entry, and for any error, a missing path
        // included.
        var refMetaData = m_refDropNetClient.GetMetaData(BuildPath(experienceId, file));
        return !refMetaData.Is_Dir && !refMetaData.Is_Deleted;
      }
      catch (Exception ex)
      {
        var message = ex.Message;
        return false;
      }
    }

    public long Write(string experienceId, string filename, byte[] data)
    {
      try
      {
        var path = BuildPath(experienceId, filename);
        // Example: "/42/img/a.png" splits into folder "/42/img" and name "a.png". BuildPath always
        // starts with '/', so LastIndexOf always finds a slash.
        var folderPath = path.Substring(0, path.LastIndexOf('/'));
        var fileName = path.Substring(path.LastIndexOf('/') + 1);

        // The Bytes value in the returned metadata is the stored size; CheckProviderConfiguration
        // expects it to equal the data length.
        var refMetaData = m_refDropNetClient.UploadFile(folderPath, fileName, data);

        if (OnWriteProgress != null)
        {
          OnWriteProgress.Invoke(this, new WriteNotificationEventArgs
          {
            LastWriteLength = refMetaData.Bytes,
          });
        }

        return refMetaData.Bytes;
      }
      catch (Exception ex)
      {
        throw new StorageProviderException("Error writing to Dropbox : " + ex.Message, ex);
      }
    }

    public long Write(string experienceId, string filename, string fileToUpload)
    {
      // The local file is read outside Write's try block, so disk errors reach the caller
      // unwrapped.
      return Write(experienceId, filename, System.IO.File.ReadAllBytes(fileToUpload));
    }

    /// <summary>
    /// Returns true or throws; it never returns false.
    /// </summary>
    public bool Delete(string experienceId, string file)
    {
      try
      {
        m_refDropNetClient.Delete(BuildPath(experienceId, file));
        return true;
      }
      catch (Exception ex)
      {
        throw new StorageProviderException("Error deleting file " + file + " on Dropbox : " + ex.Message, ex);
      }
    }

    /// <summary>
    /// Dropbox deletes a folder with all it holds; a null or empty folder is the experience's own.
    /// </summary>
    public bool DeleteFolder(string experienceId, string folder)
    {
      try
      {
        // A null or empty folder gives "/experienceId/", which removes the experience's whole
        // folder.
        m_refDropNetClient.Delete(string.IsNullOrEmpty(folder) ? BuildPath(experienceId, "") : BuildPath(experienceId, folder));
        return true;
      }
      catch (Exception ex)
      {
        throw new StorageProviderException("Error deleting folder " + folder + " on Dropbox : " + ex.Message, ex);
      }
    }

    public string GetUrl(string experienceId, string file)
    {
      try
      {
        // Asks Dropbox for a media link to the file and returns its Url.
        return m_refDropNetClient.GetMedia(BuildPath(experienceId, file)).Url;
      }
      catch (Exception ex)
      {
        throw new StorageProviderException("Error getting url for file " + file + " on Dropbox : " + ex.Message, ex);
      }
    }

    #endregion

    #region Storage space methods

    /// <summary>
    /// Used space is normal plus shared bytes. Each read of the property sends one AccountInfo
    /// request.
    /// </summary>
    public long UsedSpace
    {
      get
      {
        if (m_refDropNetClient == null)
          return -1;

        var refQuota = m_refDropNetClient.AccountInfo().quota_info;
        return refQuota.normal + refQuota.shared;
      }
    }

    public long FreeSpace
    {
      get
      {
        if (m_refDropNetClient == null)
          return -1;

        var refQuota = m_refDropNetClient.AccountInfo().quota_info;
        // Example: quota 2000, normal 500, shared 100 gives 1400.
        return refQuota.quota - refQuota.normal - refQuota.shared;
      }
    }

    public long TotalSpace
    {
      get
      {
        if (m_refDropNetClient == null)
          return -1;

        return m_refDropNetClient.AccountInfo().quota_info.quota;
      }
    }

    #endregion

    #region Utility methods

    /// <summary>
    /// Returns true only when every step passes and false on the first mismatch. Any error is
    /// logged and thrown as a StorageProviderException.
    /// </summary>
    public bool CheckProviderConfiguration()
    {
      Logger.Debug("CheckProviderConfiguration: " + this.Name);
      try
      {
        // A new guid gives each check its own folder, so it never touches real experience files.
        var testDirectoryName = "CHECK_" + Guid.NewGuid().ToString();

        // Test write
        var dataToWrite = new byte[] { 127 };
        // One byte is written, so any other stored size means the write went wrong.
        if (this.Write(testDirectoryName, "test.ifx", dataToWrite) != 1)
        {
          Logger.Warning("Error checking provider " + this.Name + " configuration : cannot write test file");
          return false;
        }

        // Test read
        dataToWrite = this.Read(testDirectoryName, "test.ifx");
        // Reading back must give the single byte 127 that was written.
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
          // Downloads through the link with a plain WebClient, so the link must serve the file
          // without the Dropbox client.
          var refUrl = this.GetUrl(testDirectoryName, "test.ifx");
          try
          {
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
          if (dataToWrite.Length != 1 || dataToWrite[0] != 127)
          {
            Logger.Warning("Error checking provider " + this.Name + " configuration : downloaded test file is invalid");
            return false;
          }
        }

        // Delete file, then folder
        if (!this.Delete(testDirectoryName, "test.ifx"))
        {
          Logger.Warning("Error checking provider " + this.Name + " configuration : cannot delete test file");
          return false;
        }
        // The file is deleted before its folder. Delete and DeleteFolder return true or throw, so
        // their failures arrive through the catch blocks.
        if (!DeleteFolder(testDirectoryName, null))
        {
          Logger.Warning("Error checking provider " + this.Name + " configuration : cannot delete test folder");
          return false;
        }
      }
      catch (StorageProviderException ex)
      {
        // A StorageProviderException is logged and thrown again as is; any other exception is
        // wrapped below.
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

    #endregion
  }
}
