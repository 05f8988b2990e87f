// Stands in for DropNet.DropNetClient of the DropNet library (a Dropbox API v1 client). The Dropbox
// account is a local folder, <DROPNET_STORE or %TEMP%\DropNet>\files, with the API's two roots below
// it: "sandbox" (the application's own folder, used when UseSandbox is set) and "dropbox" (the whole
// account). The OAuth tokens it issued are kept in <that folder>\tokens.txt, and calls made with any
// other token are refused (401), as the service does.
using System;
using System.IO;
using System.Linq;
using System.Net;
using DropNet.Exceptions;
using DropNet.Models;

namespace DropNet
{
    public class DropNetClient
    {
        static readonly object TokensLock = new object();

        readonly string _apiKey;
        readonly string _appSecret;
        readonly bool _oauth2;

        public DropNetClient(string apiKey, string appSecret)
        {
            _apiKey = apiKey;
            _appSecret = appSecret;
        }

        public DropNetClient(string apiKey, string appSecret, string userToken, string userSecret)
            : this(apiKey, appSecret)
        {
            UserLogin = new UserLogin { Token = userToken, Secret = userSecret };
        }

        /// <summary>
        /// OAuth2: the bearer token alone stands for the user.
        /// </summary>
        public DropNetClient(string apiKey, string appSecret, string accessToken)
            : this(apiKey, appSecret)
        {
            UserLogin = new UserLogin { Token = accessToken };
            _oauth2 = true;
        }

        public UserLogin UserLogin { get; set; }

        public bool UseSandbox { get; set; }

        static string BaseDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DROPNET_STORE");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "DropNet") : dir;
            }
        }

        static string TokensFile { get { return Path.Combine(BaseDirectory, "tokens.txt"); } }

        #region OAuth

        static void AddToken(string kind, UserLogin login)
        {
            lock (TokensLock)
            {
                Directory.CreateDirectory(BaseDirectory);
                File.AppendAllText(TokensFile, kind + " " + login.Token + " " + login.Secret + Environment.NewLine);
            }
        }

        static bool IsIssued(string kind, UserLogin login, bool checkSecret)
        {
            lock (TokensLock)
            {
                if (login == null || string.IsNullOrEmpty(login.Token) || !File.Exists(TokensFile))
                    return false;
                return File.ReadAllLines(TokensFile).Select(l => l.Split(' '))
                    .Any(f => f.Length == 3 && f[0] == kind && f[1] == login.Token && (!checkSecret || f[2] == login.Secret));
            }
        }

        UserLogin NewLogin()
        {
            if (string.IsNullOrEmpty(_apiKey) || string.IsNullOrEmpty(_appSecret))
                throw new DropboxException(HttpStatusCode.Unauthorized, "Unauthorized: no application key");
            return new UserLogin { Token = Guid.NewGuid().ToString("N"), Secret = Guid.NewGuid().ToString("N") };
        }

        /// <summary>
        /// Gets a request token, which the user then approves at BuildAuthorizeUrl.
        /// </summary>
        public UserLogin GetToken()
        {
            UserLogin = NewLogin();
            AddToken("request", UserLogin);
            return UserLogin;
        }

        public string BuildAuthorizeUrl(string callback = null)
        {
            var url = "https://www.dropbox.com/1/oauth/authorize?oauth_token=" + Uri.EscapeDataString(UserLogin.Token);
            if (!string.IsNullOrEmpty(callback))
                url += "&oauth_callback=" + Uri.EscapeDataString(callback);
            return url;
        }

        /// <summary>
        /// Trades the approved request token held in UserLogin for an access token, which becomes
        /// the client's UserLogin.
        /// </summary>
        public UserLogin GetAccessToken()
        {
            if (!IsIssued("request", UserLogin, true))
                throw new DropboxException(HttpStatusCode.Unauthorized, "Unauthorized: unknown request token");
            UserLogin = NewLogin();
            AddToken("access", UserLogin);
            return UserLogin;
        }

        void CheckAccess()
        {
            if (!IsIssued("access", UserLogin, !_oauth2))
                throw new DropboxException(HttpStatusCode.Unauthorized, "Unauthorized: invalid access token");
        }

        #endregion

        #region Files

        string LocalPath(string path)
        {
            var root = Path.Combine(BaseDirectory, "files", UseSandbox ? "sandbox" : "dropbox");
            var parts = (path ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == ".."))
                throw new DropboxException(HttpStatusCode.BadRequest, "Bad path: " + path);
            return parts.Length == 0 ? root : Path.Combine(root, Path.Combine(parts));
        }

        static string ApiPath(string path)
        {
            return "/" + string.Join("/", (path ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
        }

        static MetaData MetaDataOf(string apiPath, string localPath)
        {
            if (File.Exists(localPath))
                return new MetaData { Bytes = new FileInfo(localPath).Length };
            if (Directory.Exists(localPath))
                return new MetaData { Is_Dir = true };
            throw new DropboxException(HttpStatusCode.NotFound, "Path not found: " + apiPath);
        }

        public MetaData GetMetaData(string path)
        {
            CheckAccess();
            return MetaDataOf(ApiPath(path), LocalPath(path));
        }

        public byte[] GetFile(string path)
        {
            CheckAccess();
            var local = LocalPath(path);
            if (!File.Exists(local))
                throw new DropboxException(HttpStatusCode.NotFound, "File not found: " + ApiPath(path));
            return File.ReadAllBytes(local);
        }

        /// <summary>
        /// Stores the file in the folder at path, creating the folders missing on the way; an
        /// existing file of that name is overwritten.
        /// </summary>
        public MetaData UploadFile(string path, string filename, byte[] fileData)
        {
            CheckAccess();
            var folder = LocalPath(path);
            if (File.Exists(folder))
                throw new DropboxException(HttpStatusCode.Forbidden, "A file stands at " + ApiPath(path));
            Directory.CreateDirectory(folder);
            var apiPath = ApiPath(path + "/" + filename);
            var local = LocalPath(apiPath);
            File.WriteAllBytes(local, fileData);
            return MetaDataOf(apiPath, local);
        }

        /// <summary>
        /// Deletes a file, or a folder with all it holds.
        /// </summary>
        public MetaData Delete(string path)
        {
            CheckAccess();
            var local = LocalPath(path);
            var meta = MetaDataOf(ApiPath(path), local);
            if (meta.Is_Dir)
                Directory.Delete(local, true);
            else
                File.Delete(local);
            meta.Is_Deleted = true;
            return meta;
        }

        /// <summary>
        /// A direct link to the file's content.
        /// </summary>
        public ShareResponse GetMedia(string path)
        {
            CheckAccess();
            var local = LocalPath(path);
            if (!File.Exists(local))
                throw new DropboxException(HttpStatusCode.NotFound, "File not found: " + ApiPath(path));
            return new ShareResponse { Url = new Uri(local).AbsoluteUri };
        }

        /// <summary>
        /// Normal is the size of the stored files, quota that plus what the disk holding them has
        /// free.
        /// </summary>
        public AccountInfo AccountInfo()
        {
            CheckAccess();
            var root = Path.Combine(BaseDirectory, "files");
            Directory.CreateDirectory(root);
            long used = new DirectoryInfo(root).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            long free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(root))).AvailableFreeSpace;
            return new AccountInfo { quota_info = new QuotaInfo { quota = used + free, normal = used, shared = 0 } };
        }

        #endregion
    }
}
