// Stands in for Awesomium.Core.WebView of Awesomium.NET: an off-screen web view. No page is fetched,
// rendered or scripted here. Setting Source goes through the steps of a page load (loading, address
// changed, loaded, document ready) and keeps a back/forward history; the view keeps its size,
// zoom and surface, which it initialises at its size as the engine does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Awesomium.Core
{
    public class WebView : NativeViewModel, IWebView, INotifyPropertyChanged
    {
        private readonly SynchronizationContext m_refContext;
        private readonly List<Uri> m_lstHistory = new List<Uri>();
        private int m_nHistoryIndex = -1;
        private ISurface m_refSurface;
        private Uri m_refSource;

        internal WebView(int width, int height, WebSession session)
        {
            Width = width;
            Height = height;
            WebSession = session;
            // Events are raised on the thread that created the view, as the engine does.
            m_refContext = SynchronizationContext.Current;
        }

        public event EventHandler<CrashedEventArgs> Crashed;
        public event EventHandler<UrlEventArgs> AddressChanged;
        public event EventHandler<LoadingFrameEventArgs> LoadingFrame;
        public event EventHandler<FrameEventArgs> LoadingFrameComplete;
        public event EventHandler<DocumentReadyEventArgs> DocumentReady;
        public event EventHandler<LoadingFrameFailedEventArgs> LoadingFrameFailed;
        public event EventHandler<ResponsiveChangedEventArgs> ResponsiveChanged;
        public event EventHandler<PopupMenuEventArgs> ShowPopupMenu;
        public event EventHandler<ShowCreatedWebViewEventArgs> ShowCreatedWebView;
        public event EventHandler<LoginRequestEventArgs> LoginRequest;
        public event EventHandler<CertificateErrorEventArgs> CertificateError;
        public event EventHandler<CreateSurfaceEventArgs> CreateSurface;
        public event PropertyChangedEventHandler PropertyChanged;

        public WebSession WebSession { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// A view is live until it is disposed: no engine process can crash here.
        /// </summary>
        public bool IsLive
        {
            get { return !IsDisposed; }
        }

        public bool IsRendering { get; set; }
        public bool IsTransparent { get; set; }
        public int Zoom { get; set; }
        public bool IsDocumentReady { get; private set; }
        public FocusedElementType FocusedElementType { get; private set; }

        /// <summary>
        /// No page is shown, so the pointer is never over a link.
        /// </summary>
        public bool HasTargetURL
        {
            get { return TargetURL != null; }
        }

        public Uri TargetURL { get; private set; }

        public ISurface Surface
        {
            get { return m_refSurface; }
            set
            {
                m_refSurface = value;
                if (m_refSurface != null)
                    m_refSurface.Initialize(this, Width, Height);
            }
        }

        /// <summary>
        /// Loads the address as a new history entry, dropping the entries after the current one.
        /// </summary>
        public Uri Source
        {
            get { return m_refSource; }
            set
            {
                if (m_nHistoryIndex < m_lstHistory.Count - 1)
                    m_lstHistory.RemoveRange(m_nHistoryIndex + 1, m_lstHistory.Count - m_nHistoryIndex - 1);
                m_lstHistory.Add(value);
                m_nHistoryIndex = m_lstHistory.Count - 1;
                Navigate(value);
            }
        }

        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
            if (m_refSurface != null)
                m_refSurface.Initialize(this, width, height);
        }

        public bool CanGoBack()
        {
            return m_nHistoryIndex > 0;
        }

        public bool CanGoForward()
        {
            return m_nHistoryIndex < m_lstHistory.Count - 1;
        }

        public void GoBack()
        {
            if (CanGoBack())
                Navigate(m_lstHistory[--m_nHistoryIndex]);
        }

        public void GoForward()
        {
            if (CanGoForward())
                Navigate(m_lstHistory[++m_nHistoryIndex]);
        }

        /// <summary>
        /// Loads the current address again; there is no cache to ignore.
        /// </summary>
        public void Reload(bool ignoreCache)
        {
            if (m_refSource != null)
                Navigate(m_refSource);
        }

        /// <summary>
        /// Loads complete at once, so there is no load to stop.
        /// </summary>
        public void Stop()
        {
        }

        public Error GetLastError()
        {
            return Error.None;
        }

        public void FocusView()
        {
        }

        /// <summary>
        /// Answers a sign-in request; no request is ever made, since nothing is fetched.
        /// </summary>
        public void Login(int requestId, string username, string password)
        {
        }

        public JSObject CreateGlobalJavascriptObject(string name)
        {
            return new JSObject();
        }

        /// <summary>
        /// No script runs in the stand-in.
        /// </summary>
        public void ExecuteJavascript(string script)
        {
        }

        public void ExecuteJavascript(string script, string frameXPath)
        {
        }

        public JSValue ExecuteJavascriptWithResult(string script)
        {
            return new JSValue();
        }

        public JSValue ExecuteJavascriptWithResult(string script, string frameXPath)
        {
            return new JSValue();
        }

        // No page is shown, so input goes nowhere.
        public void InjectMouseMove(int x, int y)
        {
        }

        public void InjectMouseDown(MouseButton button)
        {
        }

        public void InjectMouseUp(MouseButton button)
        {
        }

        public void InjectMouseWheel(int scrollVert, int scrollHorz)
        {
        }

        public void InjectKeyboardEvent(WebKeyboardEvent keyEvent)
        {
        }

        protected override void OnDisposed()
        {
            IsDocumentReady = false;
            WebSession.RemoveView(this);
        }

        private void Navigate(Uri url)
        {
            m_refSource = url;
            IsDocumentReady = false;
            if (m_refSurface == null && CreateSurface != null)
            {
                var e = new CreateSurfaceEventArgs();
                CreateSurface(this, e);
                Surface = e.Surface;
            }
            Raise(() =>
            {
                if (IsDisposed || m_refSource != url)
                    return;
                if (LoadingFrame != null)
                    LoadingFrame(this, new LoadingFrameEventArgs(url, true, false));
                if (AddressChanged != null)
                    AddressChanged(this, new UrlEventArgs(url));
                IsDocumentReady = true;
                if (LoadingFrameComplete != null)
                    LoadingFrameComplete(this, new FrameEventArgs(url, true));
                if (DocumentReady != null)
                    DocumentReady(this, new DocumentReadyEventArgs(url));
            });
        }

        private void Raise(Action action)
        {
            if (m_refContext != null)
                m_refContext.Post(state => action(), null);
            else
                action();
        }
    }
}
