// Stands in for Awesomium.Core.WebCore, WebConfig, WebPreferences and LogLevel of Awesomium.NET: the
// process-wide engine core that creates sessions and views. No engine process is started here.
using System.IO;

namespace Awesomium.Core
{
    public enum LogLevel
    {
        None,
        Normal,
        Verbose
    }

    public class WebConfig
    {
        public LogLevel LogLevel { get; set; }
    }

    public class WebPreferences
    {
        public string CustomCSS { get; set; }
        public bool CanScriptsOpenWindows { get; set; }
        public bool CanScriptsCloseWindows { get; set; }
        public bool WebGL { get; set; }
    }

    public static class WebCore
    {
        private static readonly object s_lock = new object();

        public static bool IsRunning { get; private set; }

        /// <summary>
        /// The configuration the core was started with.
        /// </summary>
        public static WebConfig Configuration { get; private set; }

        public static void Initialize(WebConfig config)
        {
            lock (s_lock)
            {
                Configuration = config;
                IsRunning = true;
            }
        }

        /// <summary>
        /// A session keeping its data (cookies, cache) in dataPath, which is created.
        /// </summary>
        public static WebSession CreateWebSession(string dataPath, WebPreferences prefs)
        {
            Directory.CreateDirectory(dataPath);
            return new WebSession(dataPath, prefs);
        }

        /// <summary>
        /// A session keeping its data in memory.
        /// </summary>
        public static WebSession CreateWebSession(WebPreferences prefs)
        {
            return new WebSession(null, prefs);
        }

        public static WebView CreateWebView(int width, int height, WebSession session)
        {
            EnsureRunning();
            var view = new WebView(width, height, session);
            session.AddView(view);
            return view;
        }

        /// <summary>
        /// The core starts with a default configuration the first time it is needed.
        /// </summary>
        private static void EnsureRunning()
        {
            lock (s_lock)
            {
                if (!IsRunning)
                {
                    Initialize(new WebConfig());
                }
            }
        }
    }
}
