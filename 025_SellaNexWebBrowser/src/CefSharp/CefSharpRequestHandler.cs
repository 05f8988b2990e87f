/*
 * Controls navigation and request handling for a CefSharp browser owned by a CefSharpEngine.
 * Main-frame navigations are checked against the handler's IsNavigationAllowed flag and the
 * engine's URL allow-list; a refused URL is cancelled and reported to the engine on the UI thread
 * as a forbidden link. Certificate errors and quota requests are always refused, only mailto links
 * are handed to the operating system, and authentication challenges are forwarded through
 * LoginRequested. A render-process crash is logged and then raised as RenderProcessTerminated; the
 * remaining callbacks let CEF proceed with its default behaviour.
 */
using System;
using System.Collections.Generic;
using CefSharp;
using SellaNex.Helpers;

namespace SellaNex.WebBrowser.CefSharp
{
    /// <summary>
    /// Implements IRequestHandler to control navigation
    /// </summary>
    public class CefSharpRequestHandler : IRequestHandler
    {
        #region Public properties

        /// <summary>
        /// Indicate if navigation is allowed
        /// </summary>
        public bool IsNavigationAllowed { get; set; }
        /// <summary>
        /// Indicate if the request handler should ignore navigation properties.
        /// If true, then all navigation is allowed, and AllowedUrls is ignored.
        /// </summary>
        public bool IgnoreAllowedNavigationProperties { get; set; }

        #endregion

        #region Public events

        /// <summary>
        /// LoginRequested event
        /// </summary>
        public event CefLoginRequestedHandler LoginRequested;

        /// <summary>
        /// RenderProcessTerminated event
        /// </summary>
        public event EventHandler RenderProcessTerminated;

        /// <summary>
        /// VersionNumberString property
        /// </summary>
        public static readonly string VersionNumberString = 
            $"Chromium: {Cef.ChromiumVersion}, CEF: {Cef.CefVersion}, CefSharp: {Cef.CefSharpVersion}";

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CefSharpRequestHandler(CefSharpEngine engine)
        {
            _engine = engine;
            // The flag is copied once here; later changes must go through this property, since the
            // engine's value is not read again.
            IsNavigationAllowed = _engine.IsNavigationAllowed;
        }

        #endregion

        #region IRequestHandler Members

        #region OnBeforeBrowse
        bool IRequestHandler.OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            // Only main-frame navigations are filtered, so iframes load freely;
            // IgnoreAllowedNavigationProperties skips the whole check.
            if (frame != null && frame.IsMain && !IgnoreAllowedNavigationProperties)
            {
                // A URL that is not a valid absolute URI skips the check and is allowed by the
                // final return.
                if (Uri.TryCreate(request.Url, UriKind.Absolute, out Uri requestedUri))
                {
                    if (!IsNavigationAllowed || !_engine.IsUrlAllowed(requestedUri))
                    {
                        // The event is marshalled through the engine's UI invoke because CefSharp
                        // calls this handler off the UI thread, and the navigation is cancelled
                        // without waiting for it.
                        _engine.InvokeOnUIThread(() =>
                        {
                            _engine.RaiseForbiddenLinkClickedEvent(new UrlEventArgs { Url = requestedUri });
                        });
                        return true;
                    }
                }
            }
            // false lets CEF continue the navigation.
            return false;
        }
        #endregion


        #region OnOpenUrlFromTab
        bool IRequestHandler.OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            // The explicit interface member forwards to a protected virtual so subclasses can
            // override it; the default false lets the open proceed.
            return OnOpenUrlFromTab(browserControl, browser, frame, targetUrl, targetDisposition, userGesture);
        }

        /// <summary>
        /// OnOpenUrlFromTab (Control will continue responsibility)
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="frame"></param>
        /// <param name="targetUrl"></param>
        /// <param name="targetDisposition"></param>
        /// <param name="userGesture"></param>
        /// <returns></returns>
        protected virtual bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return false;
        }
        #endregion

        #region OnCertificateError
        bool IRequestHandler.OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            // Both paths refuse the certificate: Continue(false) cancels the request, and
            // returning false for an already disposed callback makes CEF cancel it itself.
            if (!callback.IsDisposed)
            {
                // WARNING: CefSharp can throw if callback is not disposed: appears on File > New > Blank page > Back?
                using (callback)
                {
                    callback.Continue(false);
                    return true;
                }
            }
            return false;

        }
        #endregion

        #region OnPluginCrashed
        void IRequestHandler.OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath)
        {
        }
        #endregion

        #region OnBeforeResourceLoad
        CefReturnValue IRequestHandler.OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, 
            IRequest request, IRequestCallback callback)
        {
            // The callback is disposed without use because the method returns Continue
            // synchronously for every request.
            if (!callback.IsDisposed)
            {
                using (callback)
                {
                    // For POST requests each Bytes element is decoded with the request's charset
                    // into a local; file elements are skipped and the request is left unchanged.
                    if(request.Method == "POST")
                    {
                        using (IPostData postData = request.PostData)
                        { 
                            if (postData != null)
                            {
                                IList<IPostDataElement> elements = postData.Elements;
                                string charSet = request.GetCharSet();

                                foreach (IPostDataElement element in elements)
                                {
                                    if (element.Type == PostDataElementType.Bytes)
                                    {
                                        var body = element.GetBody(charSet);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return CefReturnValue.Continue;
        }
        #endregion

        #region GetAuthCredentials
        bool IRequestHandler.GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            // With a subscriber, ownership of the callback passes to it: returning true makes CEF
            // wait until Continue or Cancel is called on the callback.
            if (LoginRequested != null)
            {
                LoginRequested(new CefLoginRequestedArgs() { Callback = callback });
                return true;
            }
            else
            {
                // Without a subscriber the callback is released and returning false cancels the
                // authentication request.
                callback.Dispose();
                return false;
            }
        }
        #endregion

        #region OnRenderProcessTerminated
        void IRequestHandler.OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status)
        {
            // If building the message with the control's Address throws, the entry is written
            // again without the URL, so the crash is still logged.
            try {
                IFWLoggerHelper.WriteErrorEntry(null, 
                    "CefSharp engine crashed with cause '" + status + "', on URL '" + browserControl.Address + "'", 
                    ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }
            catch(Exception)
            {
                IFWLoggerHelper.WriteErrorEntry(null, 
                    "CefSharp engine crashed with cause '" + status + "'", 
                    ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }
            // Subscribers are notified synchronously, after the log entry is written.
            if (RenderProcessTerminated != null)
            {
                RenderProcessTerminated(this, EventArgs.Empty);
            }
        }
        #endregion

        #region OnQuotaRequest
        bool IRequestHandler.OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
        {
            // The callback is disposed without calling Continue, and returning false refuses every
            // quota request, whatever newSize is.
            if (!callback.IsDisposed)
            {
                using (callback)
                {
                }
            }

            //cancelled
            return false;
        }
        #endregion

        #region OnResourceRedirect
        void IRequestHandler.OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request,
            ref string newUrl)
        {
        }
        #endregion

        #region OnProtocolExecution
        /// <summary>
        /// Returning true lets CEF pass the URL to the operating system's protocol handler. The
        /// test is a case-sensitive prefix match, so mailto:x gives true while tel:123 or MAILTO:x
        /// gives false.
        /// </summary>
        bool IRequestHandler.OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url)
        {
            // for protocol mailto, execute
            return url.StartsWith("mailto");
        }
        #endregion

        #region OnRenderViewReady
        void IRequestHandler.OnRenderViewReady(IWebBrowser browserControl, IBrowser browser)
        {
        }
        #endregion

        #region Other methods

        #region OnResourceResponse
        /// <summary>
        /// false leaves the response and the request unchanged.
        /// </summary>
        bool IRequestHandler.OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return false;
        }
        #endregion

        #endregion

        #endregion

        #region Private variables

        /// <summary>
        /// Supplies the initial navigation flag, the URL allow-list check, UI-thread invocation and
        /// the forbidden-link event.
        /// </summary>
        private CefSharpEngine _engine;

        #endregion
    }

    /// <summary>
    /// CefLoginRequestedArgs
    /// Contains data/callback of the CefSharp login request
    /// </summary>
    public class CefLoginRequestedArgs
    {
        /// <summary>
        /// Callback
        /// </summary>
        public IAuthCallback Callback { get; set; }
    }
}
