/*
 * Suppresses every popup window CEF would open and reports it through PopupOpened instead, with
 * the target URL and IsTargetBlank set, so the host can decide how to show the link; the other
 * lifespan callbacks do nothing and DoClose lets closing proceed.
 */
using CefSharp;

namespace SellaNex.WebBrowser.CefSharp
{
    /// <summary>
    /// Implements ILifeSpanHandler to handle popups
    /// </summary>
    public class CefSharpLifespanHandler : ILifeSpanHandler
    {
        #region Public events

        /// <summary>
        /// PopupOpened event
        /// </summary>
        public event LinkClickedEventHandler PopupOpened;

        #endregion

        #region ILifeSpanHandler Members

        #region OnBeforePopup
        bool ILifeSpanHandler.OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IWindowInfo windowInfo, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            if (PopupOpened != null)
            {
                // Subscribers run synchronously inside OnBeforePopup, before the popup is
                // cancelled.
                PopupOpened(new LinkClickedEventArgs() { TargetUrl = targetUrl, IsTargetBlank = true });
            }

            newBrowser = null;
            // Returning true cancels creation of the popup, so newBrowser stays null.
            return true;
        }
        #endregion

        #region OnAfterCreated
        void ILifeSpanHandler.OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }
        #endregion

        #region DoClose
        bool ILifeSpanHandler.DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return false;
        }
        #endregion

        #region OnBeforeClose
        void ILifeSpanHandler.OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }
        #endregion

        #endregion
    }
}
