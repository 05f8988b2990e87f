using CefSharp;
using CefSharp.Wpf;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.MGRE.Gestures;
using SellaNex.WebBrowser.CefSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SellaNex.WebBrowser
{
    /// <summary>
    /// CefSharp web engine implementation
    /// </summary>
    [Export(typeof(AbstractIFWWebView))]
    [WebEngine(Priority = AbstractIFWWebView.WebViewPriority.Default, WebEngine = "CefSharp", WebEngineType = typeof(CefSharpEngine))]
    [TemplatePart(Name = "PART_Browser", Type = typeof(ChromiumWebBrowser))]
    public class CefSharpEngine : AbstractIFWWebView
    {
        #region Variables

        /// <summary>
        /// Browser
        /// </summary>
        protected ChromiumWebBrowser m_refBrowser;
        /// <summary>
        /// Behavior handler
        /// </summary>
        protected CefSharpBehaviorHandler m_refBehaviorHandler;
        /// <summary>
        /// Request handler
        /// </summary>
        protected CefSharpRequestHandler m_refRequestHandler;
        /// <summary>
        /// Lifespan handler
        /// </summary>
        protected CefSharpLifespanHandler m_refLifespanHandler;
        /// <summary>
        /// Login callback
        /// </summary>
        protected IAuthCallback m_refLastLoginCallback;
        /// <summary>
        /// URL to load
        /// </summary>
        protected Uri m_refUrlToLoad;
        /// <summary>
        /// HTML to load
        /// </summary>
        protected String m_refHtmlToLoad;
        /// <summary>
        /// Physical keyboard input
        /// </summary>
        protected bool m_bIsPhysicalInput;
        /// <summary>
        /// Pending scroll requests
        /// </summary>
        private List<ScrollAction> m_refPendingScroll = new List<ScrollAction>();
        /// <summary>
        /// Zoom factor (percent)
        /// </summary>
        protected int n_nZoomFactor = 100;
        /// <summary>
        /// Javascript to inject once the next main frame is loaded
        /// </summary>
        protected String m_refInjectedJSOnDocumentReady;
        #endregion

        #region Win32 API extern dll

        /// <summary>
        /// Win32 extern API
        /// </summary>
        /// <param name="idThread"></param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        public static extern IntPtr GetKeyboardLayout(int idThread);

        /// <summary>
        /// Win32 extern API
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="dwhkl"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern short VkKeyScanEx(char ch, IntPtr dwhkl);

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static CefSharpEngine()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CefSharpEngine), new FrameworkPropertyMetadata(typeof(CefSharpEngine)));
            CefSettings refCefSettings = new CefSettings();
#if DEBUG
            refCefSettings.RemoteDebuggingPort = 8088;
#endif
            // Folder after app exercution, recommanded for SSD and data storage
            refCefSettings.CachePath = IFWFileHelper.GetPermanentTempDirectory(@"CEF/cache");
            refCefSettings.CefCommandLineArgs["enable-system-flash"] = @"1";
            refCefSettings.CefCommandLineArgs.Add("disable-direct-write", "1");
            refCefSettings.MultiThreadedMessageLoop = true;
            refCefSettings.LogSeverity = LogSeverity.Warning;
            refCefSettings.LogFile = Path.Combine(IFWFileHelper.GetSessionTempDirectory(""), "cefLogs.txt");
            refCefSettings.RegisterScheme(new CefCustomScheme { SchemeName = "telvefen", SchemeHandlerFactory = new TelveFenSchemeHandlerFactory() });
            if(!Cef.Initialize(refCefSettings, true, false))
            {
                throw new Exception("Unable to Initialize Cef");
            }

            Cef.GetGlobalCookieManager().SetStoragePath(IFWFileHelper.GetPermanentTempDirectory(@"CEF/cookies"), false);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CefSharpEngine()
        {
            this.Loaded += OnLoaded;
        }

        #endregion

        #region Overrided methods

        /// <summary>
        /// Apply Template method
        /// </summary>
        public override void OnApplyTemplate()
        {
            m_refBrowser = this.GetTemplateChild("PART_Browser") as ChromiumWebBrowser;
            InitializeBrowser();
            if(m_refUrlToLoad != null)
            {
                LoadUrl(m_refUrlToLoad);
            }
        }

        protected override void OnIsNavigationAllowedChanged(bool oldIsNavigationAllowed, bool newIsNavigationAllowed)
        {
            base.OnIsNavigationAllowedChanged(oldIsNavigationAllowed, newIsNavigationAllowed);
            if(m_refRequestHandler != null)
            {
                m_refRequestHandler.IsNavigationAllowed = newIsNavigationAllowed;
            }
        }

        /// <summary>
        /// Overrided virtual method set zoom factor
        /// </summary>
        /// <param name="newValue">New zoom factor</param>
        protected override void OnZoomFactorChanged(int newValue)
        {
            n_nZoomFactor = newValue;
            if(m_refBrowser == null) return;
            m_refBrowser.SetZoomLevel(Math.Log(newValue / 100d, 1.2));
        }

        /// <summary>
        /// Mouse click injection
        /// </summary>
        /// <param name="point"></param>
        /// <param name="relativeTo"></param>
        public override void InjectClick(Point point, Visual relativeTo)
        {
            if(m_refBrowser == null) return;
            Point refRealPosition = point;
            if(relativeTo != null)
            {
                if(relativeTo is Popup)
                {
                    // In addition to window position, popup's position must be taken into account.
                Window refWindow = IFWVisualHelper.GetWindow(this);
                    refRealPosition = ((Popup)relativeTo).Child.PointToScreen(refRealPosition);
                    refRealPosition = refWindow.PointFromScreen(refRealPosition);
                    relativeTo = refWindow;
                }
                GeneralTransform refTransform = relativeTo.TransformToVisual(m_refBrowser);
                refRealPosition = refTransform.Transform(refRealPosition);
            }
            var host = m_refBrowser.GetBrowser();
            if(host != null)
            {
                host.GetHost().SendMouseMoveEvent((int)refRealPosition.X, (int)refRealPosition.Y, false, CefEventFlags.None);
                host.GetHost().SendMouseClickEvent((int)refRealPosition.X, (int)refRealPosition.Y, MouseButtonType.Left, false, 1, CefEventFlags.LeftMouseButton);
                host.GetHost().SendMouseClickEvent((int)refRealPosition.X, (int)refRealPosition.Y, MouseButtonType.Left, true, 1, CefEventFlags.LeftMouseButton);
            }
        }

        /// <summary>
        /// Mouse wheel injection
        /// </summary>
        /// <param name="mousePosition"></param>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        /// <param name="relativeTo"></param>
        public override void InjectMouseWheel(Point mousePosition, double deltaX, double deltaY, Visual relativeTo = null, bool scale = false)
        {
            if(m_refBrowser == null) return;
            // Cefsharp does not support smooth scroll, that's why it behaves very ugly
            // CefSharp on GitHub might offer a solution https://github.com/cefsharp/CefSharp/issues/410

            // https://bitbucket.org/chromiumembedded/cef/issues/1218/move-existing-smooth-scroll-support-out-of

            // To get smooth wheel scrolling, we coalesce the input to some N milliseconds before sending it
            // to the renderer.
            Point refRealPosition = mousePosition;
            if(relativeTo != null)
            {
                if(relativeTo is Popup)
                {
                    // In addition to window position, popup's position must be taken into account.
                Window refWindow = IFWVisualHelper.GetWindow(this);
                    refRealPosition = ((Popup)relativeTo).Child.PointToScreen(refRealPosition);
                    refRealPosition = refWindow.PointFromScreen(refRealPosition);
                    relativeTo = refWindow;
                }
                GeneralTransform refTransform = relativeTo.TransformToVisual(m_refBrowser);
                refRealPosition = refTransform.Transform(refRealPosition);
            }
            lock(m_refPendingScroll)
            {
                m_refPendingScroll.Add(new ScrollAction { X = (int)refRealPosition.X, Y = (int)refRealPosition.Y, DeltaX = (int)deltaX, DeltaY = (int)deltaY }); // Add scroll request
            }
            System.Timers.Timer refTimer = new System.Timers.Timer();
            refTimer.AutoReset = false;
            refTimer.Interval = 100;
            refTimer.Elapsed += (object sender, ElapsedEventArgs args) =>
            {
                ScrollAction refMousewheelAction = null;
                lock(m_refPendingScroll)
                {
                    if(m_refPendingScroll.Count > 0)
                    {
                        refMousewheelAction = m_refPendingScroll.First();
                        m_refPendingScroll.Remove(refMousewheelAction);
                        if(refMousewheelAction.Cancelled)
                        {
                            refMousewheelAction = null; // Directly return if this scroll has been cancelled
                        }
                    }
                }
                if(refMousewheelAction != null)
                {

                    if(scale)
                    {
                        var refHost = m_refBrowser.GetBrowser();
                        if(refHost != null)
                        {
                            refHost.SendMouseWheelEvent(refMousewheelAction.X, refMousewheelAction.Y, refMousewheelAction.DeltaX, refMousewheelAction.DeltaY, CefEventFlags.None); // Send it
                        }
                    }
                    else
                    {
                        string strJSCode = "";
                        if(refMousewheelAction.DeltaX != 0)
                        {
                            strJSCode += "document.scrollingElement.scrollLeft -= " + refMousewheelAction.DeltaX + ";";
                        }
                        if(refMousewheelAction.DeltaY != 0)
                        {
                            strJSCode += "document.scrollingElement.scrollTop -= " + refMousewheelAction.DeltaY + ";";
                        }
                        if(!string.IsNullOrWhiteSpace(strJSCode))
                        {
                            m_refBrowser.ExecuteScriptAsync(strJSCode);
                        }
                    }
                }
                refTimer.Dispose();
            };
            refTimer.Start();
        }

        /// <summary>
        /// Mouse down injection
        /// </summary>
        /// <param name="mousePosition"></param>
        /// <param name="mb"></param>
        /// <param name="relativeTo"></param>
        public override void InjectMouseDown(Point mousePosition, MouseButton mb, Visual relativeTo)
        {
            if(m_refBrowser == null) return;
            Point refRealPosition = mousePosition;
            if(relativeTo != null)
            {
                if(relativeTo is Popup)
                {
                    // In addition to window position, popup's position must be taken into account.
                Window refWindow = IFWVisualHelper.GetWindow(this);
                    refRealPosition = ((Popup)relativeTo).Child.PointToScreen(refRealPosition);
                    refRealPosition = refWindow.PointFromScreen(refRealPosition);
                    relativeTo = refWindow;
                }
                GeneralTransform refTransform = relativeTo.TransformToVisual(m_refBrowser);
                refRealPosition = refTransform.Transform(refRealPosition);
            }
            var refHost = m_refBrowser.GetBrowser();
            if(refHost != null)
            {
                refHost.GetHost().SendMouseClickEvent((int)refRealPosition.X, (int)refRealPosition.Y, MouseButtonType.Left, false, 1, CefEventFlags.LeftMouseButton);
            }
        }

        /// <summary>
        /// Mouse up injection
        /// </summary>
        /// <param name="mousePosition"></param>
        /// <param name="mb"></param>
        /// <param name="relativeTo"></param>
        public override void InjectMouseUp(Point mousePosition, MouseButton mb, Visual relativeTo)
        {
            if(m_refBrowser == null) return;
            Point refRealPosition = mousePosition;
            if(relativeTo != null)
            {
                if(relativeTo is Popup)
                {
                    // In addition to window position, popup's position must be taken into account.
                Window refWindow = IFWVisualHelper.GetWindow(this);
                    refRealPosition = ((Popup)relativeTo).Child.PointToScreen(refRealPosition);
                    refRealPosition = refWindow.PointFromScreen(refRealPosition);
                    relativeTo = refWindow;
                }
                GeneralTransform refTransform = relativeTo.TransformToVisual(m_refBrowser);
                refRealPosition = refTransform.Transform(refRealPosition);
            }
            var refHost = m_refBrowser.GetBrowser();
            if(refHost != null)
            {
                refHost.GetHost().SendMouseClickEvent((int)refRealPosition.X, (int)refRealPosition.Y, MouseButtonType.Left, true, 1, CefEventFlags.LeftMouseButton);
            }
        }

        /// <summary>
        /// Mouse move injection
        /// </summary>
        /// <param name="mousePosition"></param>
        /// <param name="relativeTo"></param>
        /// <param name="buttonDown"></param>
        public override void InjectMouseMove(Point mousePosition, Visual relativeTo, bool buttonDown)
        {
            if(m_refBrowser == null) return;
            Point refRealPosition = mousePosition;
            if(relativeTo != null)
            {
                if(relativeTo is Popup)
                {
                    // In addition to window position, popup's position must be taken into account.
                    Window refWindow = IFWVisualHelper.GetWindow(this);
                    refRealPosition = ((Popup)relativeTo).Child.PointToScreen(refRealPosition);
                    refRealPosition = refWindow.PointFromScreen(refRealPosition);
                    relativeTo = refWindow;
                }
                GeneralTransform refTransform = relativeTo.TransformToVisual(m_refBrowser);
                refRealPosition = refTransform.Transform(refRealPosition);
            }
            var refHost = m_refBrowser.GetBrowser();
            if(refHost != null)
                refHost.GetHost().SendMouseMoveEvent((int)refRealPosition.X, (int)refRealPosition.Y, false, buttonDown ? CefEventFlags.LeftMouseButton : CefEventFlags.None);
        }

        /// <summary>
        /// Javascript injection
        /// </summary>
        /// <param name="js"></param>
        public override void InjectJavascript(String js)
        {
            if(m_refBrowser == null) return;
            m_refBrowser.ExecuteScriptAsync(js);
        }

        /// <summary>
        /// Object injection
        /// </summary>
        /// <param name="instanceName"></param>
        /// <param name="instance"></param>
        public override void InjectObject(String instanceName, Object instance)
        {
            if(m_refBrowser == null) return;
            m_refBrowser.RegisterJsObject(instanceName, instance, true);
        }

        /// <summary>
        /// Injects a key-down event
        /// </summary>
        /// <param name="key"></param>
        /// <param name="modifiers"></param>
        public override void InjectKeyDown(Key key, ModifierKeys modifiers)
        {
            if(m_refBrowser == null) return;
            IBrowser refHost = m_refBrowser.GetBrowser();
            m_bIsPhysicalInput = true;
            if(refHost != null)
            {
                refHost.GetHost().SendKeyEvent(
                    new KeyEvent
                    {
                        Type = KeyEventType.RawKeyDown,
                        NativeKeyCode = (int)GetKeyboardModifiers(modifiers),
                        WindowsKeyCode = KeyInterop.VirtualKeyFromKey(key),
                        IsSystemKey = IsSystemKey(key),
                        Modifiers = GetCefFlags(key, modifiers)
                    }
                );
            }
        }

        /// <summary>
        /// Injects a key-up event
        /// </summary>
        /// <param name="key"></param>
        /// <param name="modifiers"></param>
        public override void InjectKeyUp(Key key, ModifierKeys modifiers)
        {
            if(m_refBrowser == null) return;
            IBrowser refHost = m_refBrowser.GetBrowser();
            m_bIsPhysicalInput = false;
            if(refHost != null)
            {
                refHost.GetHost().SendKeyEvent(
                    new KeyEvent
                    {
                        Type = KeyEventType.KeyUp,
                        NativeKeyCode = (int)GetKeyboardModifiers(modifiers),
                        WindowsKeyCode = KeyInterop.VirtualKeyFromKey(key),
                        IsSystemKey = IsSystemKey(key),
                        Modifiers = GetCefFlags(key, modifiers)
                    });
            }
        }

        /// <summary>
        /// Injects a text
        /// </summary>
        /// <param name="c"></param>
        public override void InjectText(char c)
        {
            if(m_refBrowser == null) return;
            IBrowser refHost = m_refBrowser.GetBrowser();
            if(refHost == null) return;
            var win32VirtualKey = 0;
            var win32ModifierFlags = 0;
            // If it is not a physical input, we send virtual key codes
            if(!m_bIsPhysicalInput && SimulatePhysicalInputsLetters)
            {
                // First translate the char to a Win32 virtual key code
                IntPtr refKeyboardLayout = GetKeyboardLayout(0);
                short refVkCode = VkKeyScanEx(c, refKeyboardLayout);

                win32VirtualKey = refVkCode & 0xff;
                win32ModifierFlags = refVkCode >> 8;
                refHost.GetHost().SendKeyEvent(new KeyEvent
                {
                    Type = KeyEventType.RawKeyDown,
                    NativeKeyCode = win32ModifierFlags,
                    WindowsKeyCode = win32VirtualKey
                });
            }
            // After we send code as CHAR eventss
            refHost.GetHost().SendKeyEvent(new KeyEvent
            {
                Type = KeyEventType.Char,
                WindowsKeyCode = c
            });
            // Send CHAR events for symbols happens only if it isn't a phisycal input
            if(!m_bIsPhysicalInput && SimulatePhysicalInputsLetters)
            {
                refHost.GetHost().SendKeyEvent(new KeyEvent
                {
                    Type = KeyEventType.KeyUp,
                    NativeKeyCode = win32ModifierFlags,
                    WindowsKeyCode = win32VirtualKey
                });
            }
        }

        /// <summary>
        /// Loads an URL
        /// </summary>
        /// <param name="url"></param>
        public override void LoadUrl(Uri url)
        {
            m_refUrlToLoad = null;
            if(m_refBrowser == null)
            {
                m_refUrlToLoad = url;
                return;
            }
            if(url == null)
            {
                url = new Uri("about:blank");
            }

            if(!url.IsAbsoluteUri && !File.Exists(url.OriginalString))
            {
                return;
            }

            m_refRequestHandler.IgnoreAllowedNavigationProperties = true;
            m_refBrowser.Address = url.OriginalString;
            LoadedUrl = url;
        }

        /// <summary>
        /// Loads an HTML page
        /// </summary>
        /// <param name="html"></param>
        public override void LoadHtml(String html)
        {
            m_refHtmlToLoad = null;
            if(m_refBrowser == null)
            {
                m_refHtmlToLoad = html;
                return;
            }
            if(string.IsNullOrWhiteSpace(html))
            {
                return;
            }

            m_refRequestHandler.IgnoreAllowedNavigationProperties = true;
            m_refBrowser.LoadHtml(html, "http://" + Guid.NewGuid());
        }

        /// <summary>
        /// Goes back to the last URL
        /// </summary>
        public override void GoBack()
        {
            if(m_refBrowser == null) return;
            m_refBrowser.Back();
        }

        /// <summary>
        /// Goes forward to the next URL
        /// </summary>
        public override void GoForward()
        {
            if(m_refBrowser == null) return;
            m_refBrowser.Forward();
        }

        /// <summary>
        /// Reloads the page
        /// </summary>
        public override void Refresh()
        {
            if(m_refBrowser == null) return;
            m_refBrowser.Reload(false);
        }

        /// <summary>
        /// Reloads the page from ignoring the cache
        /// </summary>
        public override void Reload()
        {
            if(m_refBrowser == null) return;
            m_refBrowser.Reload(true);
        }

        /// <summary>
        /// Stops the current navigation
        /// </summary>
        public override void Stop()
        {
            if(m_refBrowser == null) return;
            m_refBrowser.Stop();
        }

        /// <summary>
        /// Returns if the page can navigate backwards
        /// </summary>
        /// <returns></returns>
        public override bool CanGoBack()
        {
            if(m_refBrowser == null) return false;
            return m_refBrowser.CanGoBack;
        }

        /// <summary>
        /// Returns if the page can navigate forward
        /// </summary>
        /// <returns></returns>
        public override bool CanGoForward()
        {
            if(m_refBrowser == null) return false;
            return m_refBrowser.CanGoForward;
        }

        /// <summary>
        /// Proceed to login
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public override void Login(String username, String password)
        {
            if(m_refLastLoginCallback != null)
            {
                m_refLastLoginCallback.Continue(username, password);
                m_refLastLoginCallback.Dispose();
                m_refLastLoginCallback = null;
            }
        }

        /// <summary>
        /// Clears the cache
        /// </summary>
        public override void ClearCache()
        {
            if(m_refBrowser == null) return;
            Cef.GetGlobalCookieManager().DeleteCookiesAsync("", "");
        }

        /// <summary>
        /// Mutes or unmutes all player's audio (Not supported with this engine).
        /// </summary>
        /// <param name="mute"></param>
        public override void MuteAll(bool mute)
        {

        }

        /// <summary>
        /// Select a popup item
        /// </summary>
        /// <param name="index"></param>
        public override void SelectInPopup(int index)
        {

        }

        /// <summary>
        /// Set focus to web page
        /// </summary>
        public override void FocusWebView()
        {
            if(m_refBrowser == null) return;
            m_refBrowser.GetBrowser().GetHost().SetFocus(true);
            m_refBrowser.GetBrowser().GetHost().SendFocusEvent(true);
        }

        /// <summary>
        /// Release all unmanaged back-end resources allocated by the engine
        /// </summary>
        public override void Dispose()
        {
            m_refRequestHandler.LoginRequested -= OnLoginRequested;
            m_refRequestHandler.RenderProcessTerminated -= OnRenderProcessTerminated;
            m_refLifespanHandler.PopupOpened -= OnLinkClicked;
            m_refBrowser.LoadingStateChanged -= OnBrowserLoadingStateChanged;
            m_refBrowser.FrameLoadStart -= OnBrowserFrameLoadStart;
            m_refBrowser.FrameLoadEnd -= OnBrowserFrameLoadEnd;
            m_refBrowser.IsBrowserInitializedChanged -= OnBrowserInitializedChanged;
            m_refBrowser.Dispose();
            m_refBrowser = null;
            m_refRequestHandler = null;
            m_refLifespanHandler = null;
            m_refBehaviorHandler.Scrolled -= OnScrollNotified;
            m_refBehaviorHandler.LinkClicked -= OnLinkClicked;
            m_refBehaviorHandler = null;
        }

        /// <summary>
        /// Inject JS when document is ready
        /// </summary>
        /// <param name="js"></param>
        public override void SetInjectedJSOnDocumentReady(String js)
        {
            m_refInjectedJSOnDocumentReady = js;
        }

        /// <summary>
        /// Resize CefSharp webView
        /// </summary>
        /// <param name="width">Width of webView</param>
        /// <param name="height">Height of webView</param>
        public override void Resize(double width, double height)
        {
            RenderHeight = height;
            RenderWidth = width;

            this.InvalidateMeasure();
        }
        #endregion

        /// <summary>
        /// update Focus state of Web Browser Renderer
        /// </summary>
        /// <param name="isFocusedInContext"></param>
        public override void UpdateFocusVisualState(bool isFocusedInContext)
        {
            base.UpdateFocusVisualState(isFocusedInContext);
            // Only if this control is used as WebControl
            if(m_refBrowser != null)
            {
                if(isFocusedInContext)
                {
                    IBrowser refHost = m_refBrowser.GetBrowser();
                    if(refHost != null)
                    {
                        refHost.GetHost().SetFocus(true);
                        refHost.GetHost().SendFocusEvent(true);
                    }
                }
            }
        }

        /// <summary>
        /// Event handler called when Browser is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Setup multi-touch gesture bindings.
            var popup = m_refBrowser.GetPopup();
            if(popup != null)
            {
                // Tap gesture
                MultitouchGestureBinding refTapBinding = new MultitouchGestureBinding
                {
                    Command = MultitouchGestureCommands.Tap,
                    Gesture = new MultitouchGestureTap
                    {
                        UseCentimeters = false,
                        DurationThreshold = 750d,
                        DisplacementThreshold = 5d,
                        MinContactPoints = 1,
                        MaxContactPoints = 1
                    }
                };
                popup.Child.InputBindings.Add(refTapBinding);

                // Manipulations
                MultitouchGestureBinding refManipulationBinding1 = new MultitouchGestureBinding
                {
                    Command = MultitouchGestureCommands.Translate,
                    Gesture = new MultitouchGestureManipulation
                    {
                        GestureName = MultitouchGestureName.Translate,
                        MinContactPoints = 1,
                        MaxContactPoints = 1
                    }
                };
                popup.Child.InputBindings.Add(refManipulationBinding1);

                MultitouchGestureBinding refManipulationBinding2 = new MultitouchGestureBinding
                {
                    Command = MultitouchGestureCommands.TranslateScale,
                    Gesture = new MultitouchGestureManipulation
                    {
                        GestureName = MultitouchGestureName.Scale,
                        MinContactPoints = 2,
                        MaxContactPoints = 3
                    }
                };
                popup.Child.InputBindings.Add(refManipulationBinding2);

                // Find a multi-touch gesture handler up in the visual tree - IFWWebControl only, because popup is only visible in Develop.
                IFWWebControl refWebControl = IFWVisualHelper.FindAncestor<IFWWebControl>(this);

                // Command bindings to handle bindings and combination of gesture support (defined above).
                popup.Child.CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.Tap, refWebControl.CommandTapHandler));
                popup.Child.CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.Translate, refWebControl.CommandTranslateHandler));
                popup.Child.CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.TranslateScale, refWebControl.CommandTranslateScaleHandler));

                // Enable manipulation to fire off gestures
                popup.Child.IsManipulationEnabled = true;

                // Enable gesture management over the control.
                MultitouchGestureManager.SetAreGesturesManaged(popup.Child, true);
            }
        }

        #region Private methods

        /// <summary>
        /// Configure browser after initialization
        /// </summary>
        protected void InitializeBrowser()
        {
            if(m_refBrowser == null) return;
            m_refBehaviorHandler = new CefSharpBehaviorHandler(this);
            m_refBrowser.RegisterJsObject("cefBehaviorHandler", m_refBehaviorHandler, true);
            m_refBehaviorHandler.Scrolled += OnScrollNotified;
            m_refBehaviorHandler.LinkClicked += OnLinkClicked;
            m_refRequestHandler = new CefSharpRequestHandler(this);
            m_refRequestHandler.LoginRequested += OnLoginRequested;
            m_refRequestHandler.RenderProcessTerminated += OnRenderProcessTerminated;
            m_refBrowser.RequestHandler = m_refRequestHandler;
            m_refLifespanHandler = new CefSharpLifespanHandler();
            m_refLifespanHandler.PopupOpened += OnLinkClicked;
            m_refBrowser.LifeSpanHandler = m_refLifespanHandler;
            if(InitializeCallback != null)
                InitializeCallback();
            m_refBrowser.LoadError += (sender, args) => {
                if(args.ErrorCode == CefErrorCode.Aborted)
                {
                    return;
                }
                IFWLoggerHelper.WriteErrorEntry(null, "CefSharp engine crashed with cause '" + args.ErrorText + " (" + args.ErrorCode + ")', on URL '" + args.FailedUrl + "'", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                string htmlToLoad = String.Format("<html><body bgcolor=\"white\"><h2 style=\"position:absolute; top:50%; left:50%; transform:translate(-50%,-50%);\">Failed to load URL {0} with error {1} ({2}).</h2></body></html>", System.Net.WebUtility.HtmlEncode(args.FailedUrl), System.Net.WebUtility.HtmlEncode(args.ErrorText), args.ErrorCode);
                args.Frame.LoadStringForUrl(htmlToLoad, args.FailedUrl);
            };
            m_refBrowser.LoadingStateChanged += OnBrowserLoadingStateChanged;
            m_refBrowser.FrameLoadStart += OnBrowserFrameLoadStart;
            m_refBrowser.FrameLoadEnd += OnBrowserFrameLoadEnd;
            m_refBrowser.IsBrowserInitializedChanged += OnBrowserInitializedChanged;
        }

        /// <summary>
        /// Loading state has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnBrowserLoadingStateChanged(object sender, LoadingStateChangedEventArgs args)
        {
            this.InvokeOnUIThread(() =>
            {
                IsLoading = args.IsLoading;
            },
            System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Browser initialized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if((bool)args.NewValue && m_refHtmlToLoad != null)
            {
                LoadHtml(m_refHtmlToLoad);
            }
        }

        /// <summary>
        /// Frame loading has started
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnBrowserFrameLoadStart(object sender, FrameLoadStartEventArgs args)
        {
            if(args.Frame.IsMain)
            {
                m_refBrowser.SetZoomLevel(Math.Log(n_nZoomFactor / 100d, 1.2));
                m_refRequestHandler.IgnoreAllowedNavigationProperties = false;
                string taskName = $"InjectCefBehaviors_{args.Url}";
                int timeOut = 100;
                Action task = () =>
                {
                    try
                    {
                        string script = IFWResourceHelper.GetEmbeddedResource("Controls/Javascript/CefBehaviors.js");
                        m_refBrowser.ExecuteScriptAsync(script);
                    }
                    catch(Exception)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "CefSharp engine crashed because an action been called after CefSharp engine dispose'", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                        return;
                    }
                };
                IFWNamedTask.AddNamedTask(taskName, timeOut, task);
            }
        }

        /// <summary>
        /// Frame loading has stopped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnBrowserFrameLoadEnd(object sender, FrameLoadEndEventArgs args)
        {
            if(args.Frame.IsMain)
            {
                this.InvokeOnUIThread(() => {
                    LoadedUrl = new Uri(args.Url);
                    RaiseUrlChanged();
                },
                DispatcherPriority.Normal);
                if(m_refInjectedJSOnDocumentReady != null)
                {
                    // The pending script runs once, then it is cleared.
                    m_refBrowser.ExecuteScriptAsync(m_refInjectedJSOnDocumentReady);
                    m_refInjectedJSOnDocumentReady = null;
                }
            }
        }

        /// <summary>
        /// Scroll callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnScrollNotified(object sender, EventArgs args)
        {
            lock(m_refPendingScroll)
            {
                var refFirst = m_refPendingScroll.FirstOrDefault(action => !action.Cancelled);
                if(refFirst != null)
                {
                    refFirst.Cancelled = true;
                }
            }
        }

        /// <summary>
        /// Login has been requested
        /// </summary>
        /// <param name="args"></param>
        private void OnLoginRequested(CefLoginRequestedArgs args)
        {
            m_refLastLoginCallback = args.Callback;
            this.InvokeOnUIThread(RaiseLoginRequested, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Render process has crashed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnRenderProcessTerminated(object sender, EventArgs eventArgs)
        {
            this.InvokeOnUIThread(RaiseWebEngineCrashed, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Link clicked callback
        /// </summary>
        /// <param name="args"></param>
        private void OnLinkClicked(LinkClickedEventArgs args)
        {
            this.InvokeOnUIThread(() =>
            {
                Uri refTargetUrl;
                if(Uri.TryCreate(args.TargetUrl, UriKind.RelativeOrAbsolute, out refTargetUrl))
                {
                    RaiseLinkClickedEvent(refTargetUrl);
                }
            },
            System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Converts the WPF modifier keys to a Cef modifier key
        /// </summary>
        /// <param name="modifiers">WPF modifiers</param>
        /// <returns>Cef modifiers</returns>
        protected CefEventFlags GetKeyboardModifiers(ModifierKeys modifiers)
        {
            var refResult = CefEventFlags.None;
            if(modifiers.HasFlag(ModifierKeys.Shift))
                refResult |= CefEventFlags.ShiftDown;
            if(modifiers.HasFlag(ModifierKeys.Alt))
                refResult |= CefEventFlags.AltDown;
            if(modifiers.HasFlag(ModifierKeys.Control))
                refResult |= CefEventFlags.ControlDown;

            return refResult;
        }

        /// <summary>
        /// Get Cef event flag (by modifiers)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="modifiers"></param>
        /// <returns></returns>
        protected CefEventFlags GetCefFlags(Key key, ModifierKeys modifiers)
        {
            var refResult = CefEventFlags.None;
            if(modifiers.HasFlag(ModifierKeys.Shift))
                refResult |= CefEventFlags.ShiftDown;
            if(modifiers.HasFlag(ModifierKeys.Alt))
                refResult |= CefEventFlags.AltDown;
            if(modifiers.HasFlag(ModifierKeys.Control))
                refResult |= CefEventFlags.ControlDown;
            if(Keyboard.IsKeyToggled(Key.NumLock))
                refResult |= CefEventFlags.NumLockOn;
            if(Keyboard.IsKeyToggled(Key.CapsLock))
                refResult |= CefEventFlags.CapsLockOn;
            switch(key)
            {
                case Key.Clear:
                return refResult |= CefEventFlags.IsKeyPad;
                case Key.Return:
                case Key.Prior:
                case Key.Next:
                case Key.End:
                case Key.Home:
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                case Key.Select:
                case Key.Print:
                case Key.Execute:
                case Key.Snapshot:
                case Key.Insert:
                case Key.Delete:
                return refResult;
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                case Key.Multiply:
                case Key.Add:
                case Key.Subtract:
                case Key.Decimal:
                case Key.Divide:
                case Key.NumLock:
                return refResult |= CefEventFlags.IsKeyPad;
                case Key.LeftShift:
                return refResult |= CefEventFlags.IsLeft;
                case Key.RightShift:
                return refResult |= CefEventFlags.IsRight;
                case Key.LeftCtrl:
                return refResult |= CefEventFlags.IsLeft;
                case Key.RightCtrl:
                return refResult |= CefEventFlags.IsRight;
                case Key.LeftAlt:
                return refResult |= CefEventFlags.IsLeft;
                case Key.RightAlt:
                return refResult |= CefEventFlags.IsRight;
                case Key.LWin:
                return refResult |= CefEventFlags.IsLeft;
                case Key.RWin:
                return refResult |= CefEventFlags.IsRight;
                case Key.Apps:
                case Key.Sleep:
                case Key.Separator:
                case Key.Scroll:
                default:
                return refResult;
            }
        }

        /// <summary>
        /// Check if a key is a system key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected bool IsSystemKey(Key key)
        {
            switch(key)
            {
                case Key.LWin:
                case Key.RWin:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.System:
                return true;
            }
            return false;
        }

        /// <summary>
        /// Show touch keyboard
        /// </summary>
        internal void ShowKeyboard()
        {
            this.InvokeOnUIThread(RaiseRequestShowKeyboard, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Hide touch keyboard
        /// </summary>
        internal void HideKeyboard()
        {
            this.InvokeOnUIThread(RaiseRequestHideKeyboard, DispatcherPriority.Normal);
        }

        #endregion
    }
}
