// Stands in for Awesomium.Core.WebSession and NativeViewModel of Awesomium.NET: a browsing session
// shared by views (preferences, data folder), and the disposable base of sessions and views. The
// stand-in keeps no cookies or cache and runs no downloads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Awesomium.Core
{
    public abstract class NativeViewModel : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            OnDisposed();
        }

        protected virtual void OnDisposed()
        {
        }
    }

    public class WebSession : NativeViewModel
    {
        private readonly List<IWebView> m_lstViews = new List<IWebView>();

        internal WebSession(string dataPath, WebPreferences prefs)
        {
            DataPath = dataPath;
            Preferences = prefs;
        }

        /// <summary>
        /// The folder holding the session's data, null for an in-memory session.
        /// </summary>
        public string DataPath { get; private set; }

        public WebPreferences Preferences { get; private set; }

        /// <summary>
        /// The views of this session that are not disposed.
        /// </summary>
        public IEnumerable<IWebView> Views
        {
            get { lock (m_lstViews) return m_lstViews.ToList(); }
        }

        public bool HasViews
        {
            get { lock (m_lstViews) return m_lstViews.Count > 0; }
        }

        /// <summary>
        /// The stand-in downloads nothing.
        /// </summary>
        public bool HasDownloads
        {
            get { return false; }
        }

        /// <summary>
        /// The stand-in stores no cookies, so there are none to clear.
        /// </summary>
        public void ClearCookies()
        {
        }

        /// <summary>
        /// The stand-in caches nothing, so there is nothing to clear.
        /// </summary>
        public void ClearCache()
        {
        }

        internal void AddView(IWebView view)
        {
            lock (m_lstViews) m_lstViews.Add(view);
        }

        internal void RemoveView(IWebView view)
        {
            lock (m_lstViews) m_lstViews.Remove(view);
        }
    }
}
