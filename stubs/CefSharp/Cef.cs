// Stands in for CefSharp.Cef, CefSharp.CefSettings, CefSharp.CefCustomScheme and the global cookie
// manager of CefSharp (CefSharp.Core). No Chromium runs here: initialising keeps the settings, and the
// cookie manager holds no cookies, since the stand-in browser fetches nothing.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public static class Cef
    {
        private static readonly CookieManager s_refGlobalCookieManager = new CookieManager();

        public static string ChromiumVersion
        {
            get { return "none (stand-in)"; }
        }

        public static string CefVersion
        {
            get { return "none (stand-in)"; }
        }

        public static string CefSharpVersion
        {
            get { return typeof(Cef).Assembly.GetName().Version.ToString(); }
        }

        public static bool IsInitialized { get; private set; }

        internal static CefSettings Settings { get; private set; }

        /// <summary>
        /// Like CEF, initialises once per process: a second call returns false.
        /// </summary>
        public static bool Initialize(CefSettings cefSettings, bool shutdownOnProcessExit, bool performDependencyCheck)
        {
            if (IsInitialized)
            {
                return false;
            }
            Settings = cefSettings;
            IsInitialized = true;
            return true;
        }

        public static ICookieManager GetGlobalCookieManager()
        {
            return s_refGlobalCookieManager;
        }

        private class CookieManager : ICookieManager
        {
            private string m_strStoragePath;

            public bool SetStoragePath(string path, bool persistSessionCookies)
            {
                m_strStoragePath = path;
                return true;
            }

            /// <summary>
            /// Returns how many cookies were deleted: none, since no page ever set one.
            /// </summary>
            public Task<int> DeleteCookiesAsync(string url = null, string name = null)
            {
                return Task.FromResult(0);
            }
        }
    }

    public interface ICookieManager
    {
        bool SetStoragePath(string path, bool persistSessionCookies);
        Task<int> DeleteCookiesAsync(string url = null, string name = null);
    }

    public class CefSettings
    {
        private readonly List<CefCustomScheme> m_refCefCustomSchemes = new List<CefCustomScheme>();

        public CefSettings()
        {
            CefCommandLineArgs = new Dictionary<string, string>();
        }

        public int RemoteDebuggingPort { get; set; }
        public string CachePath { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; private set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public string LogFile { get; set; }

        internal IEnumerable<CefCustomScheme> CefCustomSchemes
        {
            get { return m_refCefCustomSchemes; }
        }

        public void RegisterScheme(CefCustomScheme cefCustomScheme)
        {
            m_refCefCustomSchemes.Add(cefCustomScheme);
        }
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }
}
