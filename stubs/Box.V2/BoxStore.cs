// Stands in for the Box service behind the Box.V2 SDK: the account's files live in a local folder,
// <BOX_V2_STORE or %TEMP%\Box.V2>\files, where an item's id is its path below that folder ("0" is the
// root folder), and the OAuth sessions it issued are kept in <that folder>\sessions.txt.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Box.V2.Exceptions;

namespace Box.V2
{
    internal static class BoxStore
    {
        public const string RootId = "0";

        static readonly object SessionsLock = new object();

        public static string BaseDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("BOX_V2_STORE");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "Box.V2") : dir;
            }
        }

        public static string FilesDirectory
        {
            get
            {
                var dir = Path.Combine(BaseDirectory, "files");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        static string SessionsFile { get { return Path.Combine(BaseDirectory, "sessions.txt"); } }

        public static string PathOf(string id)
        {
            if (id == RootId)
                return FilesDirectory;
            return Path.Combine(FilesDirectory, id.Replace('/', Path.DirectorySeparatorChar));
        }

        public static string IdOf(string parentId, string name)
        {
            return parentId == RootId ? name : parentId + "/" + name;
        }

        public static void AddSession(string accessToken, string refreshToken)
        {
            lock (SessionsLock)
            {
                Directory.CreateDirectory(BaseDirectory);
                File.AppendAllText(SessionsFile, accessToken + " " + refreshToken + Environment.NewLine);
            }
        }

        public static bool IsIssued(string accessToken)
        {
            lock (SessionsLock)
            {
                if (string.IsNullOrEmpty(accessToken) || !File.Exists(SessionsFile))
                    return false;
                return File.ReadAllLines(SessionsFile).Any(l => l.Split(' ')[0] == accessToken);
            }
        }

        public static BoxException Error(HttpStatusCode status, string message)
        {
            return new BoxException((int)status + " " + message);
        }
    }
}
