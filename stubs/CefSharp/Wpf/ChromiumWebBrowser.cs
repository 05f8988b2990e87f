// Stands in for CefSharp.Wpf.ChromiumWebBrowser, the WPF control of CefSharp that hosts an off-screen
// Chromium browser. No browser engine is available here: the control renders nothing, sends no request
// and runs no script, and input sent to it goes nowhere. Navigation works as the code sees it: setting
// Address (or going back, forward, reloading) asks the request handler, which may cancel it, keeps the
// history, and raises the loading-state and main-frame events a page load raises, one dispatcher turn
// later as CEF raises them from its own thread.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IDisposable
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register("Address", typeof(string),
            typeof(ChromiumWebBrowser), new UIPropertyMetadata(null, OnAddressChanged));

        public static readonly DependencyProperty IsBrowserInitializedProperty = DependencyProperty.Register("IsBrowserInitialized", typeof(bool),
            typeof(ChromiumWebBrowser), new UIPropertyMetadata(false, OnIsBrowserInitializedChanged));

        private readonly Browser m_refBrowser = new Browser();
        private readonly Frame m_refMainFrame;
        private readonly Popup m_refPopup;
        private readonly List<string> m_refHistory = new List<string>();
        private int m_nHistoryIndex = -1;
        private bool m_bIsSettingAddress;
        private bool m_bIsDisposed;

        public ChromiumWebBrowser()
        {
            m_refMainFrame = new Frame(this);
            // CEF draws <select> drop-downs in a popup of its own; it stays empty here.
            m_refPopup = new Popup { Child = new Image(), PlacementTarget = this, Placement = PlacementMode.Relative };
            Loaded += OnLoaded;
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        /// <summary>
        /// Becomes true once the control is loaded, when CEF would create its browser.
        /// </summary>
        public bool IsBrowserInitialized
        {
            get { return (bool)GetValue(IsBrowserInitializedProperty); }
        }

        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public bool CanGoBack
        {
            get { return m_nHistoryIndex > 0; }
        }

        public bool CanGoForward
        {
            get { return m_nHistoryIndex < m_refHistory.Count - 1; }
        }

        public IRequestHandler RequestHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        /// <summary>
        /// Null until the browser is initialized, as in CefSharp.
        /// </summary>
        public IBrowser GetBrowser()
        {
            return IsBrowserInitialized && !m_bIsDisposed ? m_refBrowser : null;
        }

        public Popup GetPopup()
        {
            return m_refPopup;
        }

        /// <summary>
        /// Objects are exposed to page script, and no script runs here, so nothing is kept.
        /// </summary>
        public void RegisterJsObject(string name, object objectToBind, bool camelCaseJavascriptNames)
        {
        }

        /// <summary>
        /// No script engine runs here: the script is dropped.
        /// </summary>
        public void ExecuteScriptAsync(string script)
        {
        }

        /// <summary>
        /// Zoom only changes how a page is drawn, and nothing is drawn here.
        /// </summary>
        public void SetZoomLevel(double zoomLevel)
        {
        }

        /// <summary>
        /// Loads the page under the given address, as Address does.
        /// </summary>
        public void LoadHtml(string html, string url)
        {
            Address = url;
        }

        public void Back()
        {
            if (CanGoBack)
            {
                Browse(m_refHistory[m_nHistoryIndex - 1], m_nHistoryIndex - 1);
            }
        }

        public void Forward()
        {
            if (CanGoForward)
            {
                Browse(m_refHistory[m_nHistoryIndex + 1], m_nHistoryIndex + 1);
            }
        }

        public void Reload(bool ignoreCache)
        {
            if (m_nHistoryIndex >= 0)
            {
                Browse(m_refHistory[m_nHistoryIndex], m_nHistoryIndex);
            }
        }

        /// <summary>
        /// A load here ends within the dispatcher turn that starts it, so there is nothing to stop.
        /// </summary>
        public void Stop()
        {
        }

        public void Dispose()
        {
            m_bIsDisposed = true;
            Loaded -= OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!m_bIsDisposed)
            {
                SetValue(IsBrowserInitializedProperty, true);
            }
        }

        private static void OnIsBrowserInitializedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refBrowser = (ChromiumWebBrowser)d;
            var handler = refBrowser.IsBrowserInitializedChanged;
            if (handler != null)
            {
                handler(refBrowser, e);
            }
            // An address set before the browser existed is loaded now.
            if ((bool)e.NewValue && refBrowser.Address != null)
            {
                refBrowser.Browse(refBrowser.Address, -1);
            }
        }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refBrowser = (ChromiumWebBrowser)d;
            if (!refBrowser.m_bIsSettingAddress && refBrowser.IsBrowserInitialized && e.NewValue != null)
            {
                refBrowser.Browse((string)e.NewValue, -1);
            }
        }

        /// <summary>
        /// Loads an address: a history index of -1 adds it to the history after the current entry,
        /// else it moves to that entry. The request handler sees the main-frame request first and
        /// cancels the load by returning true.
        /// </summary>
        private void Browse(string url, int nHistoryIndex)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_bIsDisposed)
                {
                    return;
                }
                if (RequestHandler != null && RequestHandler.OnBeforeBrowse(this, m_refBrowser, m_refMainFrame, new Request(url), false))
                {
                    return;
                }

                if (nHistoryIndex < 0)
                {
                    m_refHistory.RemoveRange(m_nHistoryIndex + 1, m_refHistory.Count - m_nHistoryIndex - 1);
                    m_refHistory.Add(url);
                    m_nHistoryIndex = m_refHistory.Count - 1;
                }
                else
                {
                    m_nHistoryIndex = nHistoryIndex;
                }
                m_bIsSettingAddress = true;
                Address = url;
                m_bIsSettingAddress = false;

                Raise(LoadingStateChanged, new LoadingStateChangedEventArgs(true));
                Raise(FrameLoadStart, new FrameLoadStartEventArgs(m_refMainFrame, url));
                Raise(FrameLoadEnd, new FrameLoadEndEventArgs(m_refMainFrame, url));
                Raise(LoadingStateChanged, new LoadingStateChangedEventArgs(false));
            }), DispatcherPriority.Normal);
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The browser behind the control: what it is sent (mouse, keys, focus) has no page to reach.
        /// </summary>
        private class Browser : IBrowser, IBrowserHost
        {
            public IBrowserHost GetHost()
            {
                return this;
            }

            public void SendMouseWheelEvent(int x, int y, int deltaX, int deltaY, CefEventFlags modifiers)
            {
            }

            public void SendMouseMoveEvent(int x, int y, bool mouseLeave, CefEventFlags modifiers)
            {
            }

            public void SendMouseClickEvent(int x, int y, MouseButtonType mouseButtonType, bool mouseUp, int clickCount, CefEventFlags modifiers)
            {
            }

            public void SendKeyEvent(KeyEvent keyEvent)
            {
            }

            public void SetFocus(bool focus)
            {
            }

            public void SendFocusEvent(bool setFocus)
            {
            }
        }

        private class Frame : IFrame
        {
            private readonly ChromiumWebBrowser m_refOwner;

            public Frame(ChromiumWebBrowser owner)
            {
                m_refOwner = owner;
            }

            public bool IsMain
            {
                get { return true; }
            }

            /// <summary>
            /// Shows the page under the address in place of the current history entry.
            /// </summary>
            public void LoadStringForUrl(string html, string url)
            {
                m_refOwner.Browse(url, m_refOwner.m_nHistoryIndex);
            }
        }

        private class Request : IRequest
        {
            public Request(string url)
            {
                Url = url;
            }

            public string Url { get; private set; }

            public string Method
            {
                get { return "GET"; }
            }

            public IPostData PostData
            {
                get { return null; }
            }

            public string GetCharSet()
            {
                return null;
            }
        }
    }
}
