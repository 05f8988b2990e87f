using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using SellaNex.Helpers;
using System.Windows.Threading;
using System.Windows.Media;

namespace SellaNex.WebBrowser
{
	/// <summary>
	/// FakeWebEngine implemention of AbstractIFWWebView
	/// </summary>
	[Export(typeof(AbstractIFWWebView))]
	[WebEngine(WebEngine = "FakeWebEngine", Priority = 0, WebEngineType = typeof(FakeWebEngine))]
	public class FakeWebEngine : AbstractIFWWebView
    {
        #region Constructors

        /// <summary>
        /// Static Constructor
        /// </summary>
        static FakeWebEngine()
        {
            // WPF looks up this control's default style by the FakeWebEngine key, not by the base
            // type's key. None of the overrides below loads pages, navigates, injects input or
            // scripts, or changes zoom, cache or audio. It can therefore fill an
            // AbstractIFWWebView slot and show nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FakeWebEngine), new FrameworkPropertyMetadata(typeof(FakeWebEngine)));
        }
        #endregion

        #region Public methods

        #region Generic methods

        #region InjectClick
        /// <summary>
        /// InjectClick
        /// </summary>
        /// <param name="point"></param>
        /// <param name="relativeTo"></param>
        public override void InjectClick(Point point, Visual relativeTo)
        {
        }
        #endregion

        #region InjectMouseWheel
        /// <summary>
        /// InjectMouseWheel
        /// </summary>
        public override void InjectMouseWheel(Point mousePosition, double deltaX, double deltaY, Visual relativeTo, bool scale = false)
        {
        }
        #endregion

        #region LoadUrl
        /// <summary>
        /// LoadUrl
        /// </summary>
        /// <param name="url"></param>
        public override void LoadUrl(Uri url)
        {
        }
        #endregion

        #region InjectMouseDown
        /// <summary>
        /// InjectMouseDown
        /// </summary>
        /// <param name="mousePosition"></param>
        public override void InjectMouseDown(Point mousePosition, MouseButton mb, Visual relativeTo)
        {
        }

        #endregion

        #region InjectMouseUp
        /// <summary>
        /// InjectMouseUp
        /// </summary>
        /// <param name="mousePosition"></param>
        public override void InjectMouseUp(Point mousePosition, MouseButton mb, Visual relativeTo)
        {
        }
        #endregion

        #region InjectMouseMove
        /// <summary>
        /// InjectMouseMove
        /// </summary>
        /// <param name="p"></param>
        public override void InjectMouseMove(Point p, Visual relativeTo, bool buttonDown)
        {
        }
        #endregion

        #region InjectJavascript
        /// <summary>
        /// InjectJavascript
        /// </summary>
        /// <param name="js"></param>
        public override void InjectJavascript(string js)
        {
        }
        #endregion

        #region InjectObject
        /// <summary>
        /// InjectObject
        /// </summary>
        /// <param name="instance"></param>
        public override void InjectObject(string instanceName, object instance)
        {
        }
        #endregion

        #region FocusWebView
        /// <summary>
        /// FocusWebView
        /// </summary>
        public override void FocusWebView()
        {
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
        }
        #endregion

        #region InjectKeyDown
        /// <summary>
        /// InjectKeyDown
        /// </summary>
        /// <param name="key"></param>
        public override void InjectKeyDown(Key key, ModifierKeys modifiers)
        {
        }
        #endregion

        #region InjectKeyUp
        /// <summary>
        /// InjectKeyUp
        /// </summary>
        /// <param name="key"></param>
        public override void InjectKeyUp(Key key, ModifierKeys modifiers)
        {
        }
        #endregion

        #region InjectText
        /// <summary>
        /// InjectText
        /// </summary>
        /// <param name="c"></param>
        public override void InjectText(char c)
        {
        }
        #endregion

        #endregion

        #region GoBack
        /// <summary>
        /// GoBack
        /// </summary>
        public override void GoBack()
        {
        }
        #endregion

        #region GoForward
        /// <summary>
        /// GoForward
        /// </summary>
        public override void GoForward()
        {
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Refresh
        /// </summary>
        public override void Refresh()
        {
        }
        #endregion

        #region Reload
        /// <summary>
        /// Reload
        /// </summary>
        public override void Reload()
        {
        }
        #endregion

        #region Stop
        /// <summary>
        /// Stop
        /// </summary>
        public override void Stop()
        {
        }
        #endregion

        #region CanGoBack
        /// <summary>
        /// CanGoBack
        /// </summary>
        /// <returns></returns>
        public override bool CanGoBack()
        {
            // Always false, so callers never see back history. GoBack does nothing in this engine
            // anyway.
            return false;
        }
        #endregion

        #region CanGoForward
        /// <summary>
        /// CanGoForward
        /// </summary>
        /// <returns></returns>
        public override bool CanGoForward()
        {
            // Always false, matching the empty GoForward.
            return false;
        }
        #endregion

        #region SelectInPopup
        /// <summary>
        /// SelectInPopup
        /// </summary>
        /// <param name="index"></param>
        public override void SelectInPopup(int index)
        {
        }
        #endregion

        #region Resize
        /// <summary>
        /// Resize
        /// </summary>
        /// <param name="width"></param>
        /// <param name="heigth"></param>
        public override void Resize(double width, double height)
        {
        }
        #endregion

        #region LoadHtml
        /// <summary>
        /// LoadHtml
        /// </summary>
        /// <param name="html"></param>
        public override void LoadHtml(string html)
        {
        }
        #endregion

        #region Login
        /// <summary>
        /// Login
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public override void Login(string username, string password)
        {
        }
        #endregion

        #region SetInjectedJSOnDocumentReady
        /// <summary>
        /// Inject JS when document is ready
        /// </summary>
        /// <param name="js"></param>
        public override void SetInjectedJSOnDocumentReady(string js)
        {
        }
        #endregion

        #region OnZoomFactorChanged
        /// <summary>
        /// Change Zoom factor
        /// </summary>
        /// <param name="zoomFactor"></param>
        protected override void OnZoomFactorChanged(int zoomFactor)
        {
        }
        #endregion

        #region ClearCache
        /// <summary>
        /// Clear webview cache
        /// </summary>
        public override void ClearCache()
        {
        }
        #endregion

        #region MuteAll
        /// <summary>
        /// Mute/Unmute: Mute audio output of wbeview and its iframes
        /// </summary>
        /// <param name="mute"></param>
        public override void MuteAll(bool mute)
        {
        }
        #endregion

        #endregion
    }
}
