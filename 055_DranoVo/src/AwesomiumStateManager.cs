using System;
using System.Collections.Generic;
using System.Linq;
using Awesomium.Core;

namespace DranoVo
{
    /// <summary>
    /// State of the one Awesomium WebCore of the process, shared by every web view. Once the
    /// WebCore has stopped it cannot be started again in the same process: views then report a
    /// crashed engine.
    /// </summary>
    internal static class AwesomiumStateManager
    {
        /// <summary>
        /// The live IFWAweWebView instances.
        /// </summary>
        private static readonly List<IFWAweWebView> s_lstWebViews = new List<IFWAweWebView>();

        private static bool s_bHasWebCoreStarted = false;

        /// <summary>
        /// The main frame address that last failed to load, per view.
        /// </summary>
        public static Dictionary<IFWAweWebView, Uri> InterceptedFailures = new Dictionary<IFWAweWebView, Uri>();

        /// <summary>
        /// The thread the WebCore was started on; it is called on that thread only.
        /// </summary>
        public static int WebCoreThreadId { get; set; }

        /// <summary>
        /// True when the WebCore has run and is no longer running.
        /// </summary>
        public static bool HasWebCoreBeenStopped
        {
            get { return s_bHasWebCoreStarted && !WebCore.IsRunning; }
        }

        /// <summary>
        /// Starts the WebCore on the calling thread if it is not running yet.
        /// </summary>
        /// <returns>false when the WebCore has been stopped: every stored view is then told its engine crashed</returns>
        public static bool InitializeWebCore()
        {
            if (HasWebCoreBeenStopped)
            {
                List<IFWAweWebView> lstWebViews;
                lock (s_lstWebViews)
                {
                    lstWebViews = s_lstWebViews.ToList();
                }
                foreach (var refWebView in lstWebViews)
                {
                    refWebView.SetCrashed();
                }
                return false;
            }

            if (!WebCore.IsRunning)
            {
                WebCore.Initialize(new WebConfig() { LogLevel = LogLevel.None });
                WebCoreThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }
            s_bHasWebCoreStarted = true;
            return true;
        }

        public static void StoreWebView(IFWAweWebView refWebView)
        {
            lock (s_lstWebViews)
            {
                s_lstWebViews.Add(refWebView);
            }
        }

        public static void ReleaseWebView(IFWAweWebView refWebView)
        {
            lock (s_lstWebViews)
            {
                s_lstWebViews.Remove(refWebView);
            }
            InterceptedFailures.Remove(refWebView);
        }
    }
}
