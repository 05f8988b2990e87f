using Awesomium.Core;
using SellaNex.Helpers;
using SellaNex.WebBrowser;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.ComponentModel.Composition;
using MouseButton = System.Windows.Input.MouseButton;

namespace DranoVo
{
    /// <summary>
    /// The WebView control based on Awesomium.
    /// </summary>
    [WebEngine(WebEngine = "Awesomium", WebEngineType = typeof(IFWAweWebView), Priority = 20)]
    [TemplatePart(Name = "PART_Surface", Type = typeof(ISurface))]
    [Export(typeof(AbstractIFWWebView))]
    public class IFWAweWebView : AbstractIFWWebView
    {
        /// <summary>
        /// Javascript event to inject to track user input in a web view
        /// </summary>
        private const string s_clickEventJS = @"function addEvent(obj, evType, fn){ 
         if (obj.addEventListener){ 
           obj.addEventListener(evType, fn, false); 
           return true; 
         } else if (obj.attachEvent){ 
           var r = obj.attachEvent('on'+evType, fn); 
           return r; 
         } else { 
           return false; 
         } 
         }

        if(document.getElementsByTagName)
        {
            var o1 = document.getElementsByTagName('a');
            var o2 = document.getElementsByTagName('input');

	        for(var i in o1) 
            {
		        addEvent(o1[i], 'click', function() 
                {
                    HostApp.OnLinkClicked();
		        });
	        }
	        for(var i in o2) 
            {
		        addEvent(o2[i], 'click', function() 
                {
                    HostApp.OnLinkClicked();
		        });
	        }
        }";

        /// <summary>
        /// the web session which we want to share accross all iwb use (same cookies for example)
        /// </summary>
        private static WebSession m_refGlobalSession;

        private static Dictionary<MouseButton, Awesomium.Core.MouseButton> m_dicWindowsInputToAwesomiumButton;

        /// <summary>
        /// The value to be sent by a LoginRequest answer
        /// </summary>
        private int m_refLatestLoginRequestId;

        /// <summary>
        /// true while a navigation requested by the code is starting
        /// </summary>
        private bool m_bIsManualLoading = true;

        /// <summary>
        /// Is the control disposed?
        /// </summary>
        private bool m_bIsDisposed = false;

        /// <summary>
        /// The webView doing the rendering
        /// </summary>
        private WebView m_refWebView;

        /// <summary>
        /// The surface to draw on, taken from the control template.
        /// </summary>
        private ISurface m_refSurface;

        /// <summary>
        /// The audio controller. Exposes methods to mute web audio for example.
        /// </summary>
        private DranoVoAudioController m_refAudioController;

        /// <summary>
        /// The session the webview will get the resource for and store data in.
        /// </summary>
        private WebSession m_refCurrentSession;

        /// <summary>
        /// The compensation of the remainder after converting a potential double value 
        /// of the deltaY property to an integer. This integer is needed by the 
        /// InjectMouseWheel method
        /// </summary>
        private double m_refScrollYCompensation = 0;

        private WebPopupMenuInfo m_refLastPopupInfos;

        /// <summary>
        /// Javascript to inject once the next main frame is loaded.
        /// </summary>
        private string m_loadedJSInjection;

        /// <summary>
        /// true while a physical key is down
        /// </summary>
        private bool m_bIsPhysicalInput;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static IFWAweWebView()
        {
            m_dicWindowsInputToAwesomiumButton = new Dictionary<MouseButton, Awesomium.Core.MouseButton>();
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWAweWebView), new FrameworkPropertyMetadata(typeof(IFWAweWebView)));
            m_dicWindowsInputToAwesomiumButton.Add(MouseButton.Left, Awesomium.Core.MouseButton.Left);
            m_dicWindowsInputToAwesomiumButton.Add(MouseButton.Middle, Awesomium.Core.MouseButton.Middle);
            m_dicWindowsInputToAwesomiumButton.Add(MouseButton.Right, Awesomium.Core.MouseButton.Right);
        }

        /// <summary>
        /// Initializes a new instance of the IFWWebBrowser class.
        /// </summary>
        public IFWAweWebView()
        {
            Background = Brushes.White;
            Unloaded += IFWWebBrowser_Unloaded;
            Loaded += IFWWebBrowser_Loaded;
            AwesomiumStateManager.StoreWebView(this);
        }


        /// <summary>
        /// Occurs when loaded, provided by the WPF framework.
        /// </summary>
        public override void OnApplyTemplate()
        {
            m_refSurface = GetTemplateChild("PART_Surface") as Awesomium.Core.ISurface;

            IsVisibleChanged += IFWAweWebView_IsVisibleChanged;

            // Create the webView and intitialize all events to be thrown.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (m_bIsDisposed)
                    return;

                InitializeWebView();

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Override the MeasureOverride method, provided by the WPF framework.
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);

            if (m_refWebView == null || !m_refWebView.IsLive)
                return size;

            // With a custom render size, the engine renders at RenderWidth by RenderHeight
            // whatever the layout gives. The view is resized only when the integer size actually
            // changes.
            if (UseCustomRenderSize)
            {
                if (m_refWebView.Height != (int)RenderHeight || m_refWebView.Width != (int)RenderWidth)
                    m_refWebView.Resize((int)RenderWidth, (int)RenderHeight);

                size = new Size(constraint.Width, constraint.Height);
            }
            else
            {
                // Otherwise the render size follows the layout constraint where it is finite, and
                // the view is resized on every measure pass.
                if (!double.IsInfinity(constraint.Height))
                    RenderHeight = constraint.Height;
                if (!double.IsInfinity(constraint.Width))
                    RenderWidth = constraint.Width;

                //Resize the WebView object accordingly with the contraint.
                m_refWebView.Resize((int)RenderWidth, (int)RenderHeight);
            }

            //Return the new MeasureOverride.
            return size;
        }

        /// <summary>
        /// is fired when the visible states changes. start/stop the surface from rendering needlessly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IFWAweWebView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_refWebView == null || !m_refWebView.IsLive)
                return;

            try
            {
                // Rendering stops while the control is hidden. Errors from the engine are ignored.
                m_refWebView.IsRendering = (bool)e.NewValue;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Occurs when unloaded, provided by the WPF framework.
        /// </summary>
        /// <param name="sender">The parameter is not used.</param>
        /// <param name="e">The parameter is not used.</param>
        private void IFWWebBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading disposes the engine view. A reload after that needs InitializeWebView to
            // run again.
            if (m_refWebView != null && m_refWebView.IsLive)
                m_refWebView.Dispose();
        }

        /// <summary>
        /// Occurs when loaded again after an unload; recreates the engine view.
        /// </summary>
        /// <param name="sender">The parameter is not used.</param>
        /// <param name="e">The parameter is not used.</param>
        private void IFWWebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_bIsDisposed || m_refWebView == null || !m_refWebView.IsDisposed)
                return;

            // The surface is still bound to the disposed view, and the shared session may have
            // been disposed meanwhile with the last other view: the new view gets both afresh.
            ((IDisposable)m_refSurface).Dispose();
            if (m_refCurrentSession != null && m_refCurrentSession.IsDisposed)
                m_refCurrentSession = null;

            m_refJSObject = null;
            InitializeWebView();
        }

        /// <summary>
        /// The transparency was changed
        /// </summary>
        /// <param name="newValue">New value for the <see cref="SellaNex.WebBrowser.AbstractIFWWebView.IsTransparent"/>  property</param>
        protected override void OnIsTransparentChanged(bool newValue)
        {
            if (m_refWebView != null && m_refWebView.IsLive)
                m_refWebView.IsTransparent = newValue;
        }

        /// <summary>
        /// Set Credentials for an authentication on the Network.
        /// </summary>
        /// <param name="username">The username for authentication</param>
        /// <param name="password">The password for authentication</param>
        public override void Login(string username, string password)
        {
            if (m_refWebView == null || !m_refWebView.IsLive)
                return;

            // Null credentials are sent as empty strings.
            username = username ?? string.Empty;
            password = password ?? string.Empty;

            m_refWebView.Login(m_refLatestLoginRequestId, username, password);
        }

        private void OnWebView_DocumentReady(object sender, DocumentReadyEventArgs e)
        {
            //Set focus to the WebView.
            m_refWebView.FocusView();

            if (base.IsTransparent)
                m_refWebView.IsTransparent = true;
            else
                m_refWebView.IsTransparent = false;

            // The transparency and rendering state are applied again on each document, following
            // the current control state.
            m_refWebView.IsRendering = base.IsVisible;

            AddGlobalJSObject();
        }

        private void OnWebView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "FocusedElementType")
            {
                if (m_refWebView.FocusedElementType == FocusedElementType.TextInput ||
                    m_refWebView.FocusedElementType == FocusedElementType.EditableContent ||
                    m_refWebView.FocusedElementType == FocusedElementType.Input)
                {
                    RaiseRequestShowKeyboard();
                }
                else
                {
                    RaiseRequestHideKeyboard();
                }
            }
            
        }
        
        private void OnWebView_ShowPopupMenu(object sender, PopupMenuEventArgs e)
        {
            PopupInfos popup = new PopupInfos();
            popup.FontSize = e.Info.ItemFontSize;

            var bounds = e.Info.Bounds;
            popup.Location = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);


            int index = 0;
            foreach (WebMenuItem item in e.Info)
            {
                PopupItem pItem = new PopupItem();
                pItem.Index = index++;
                pItem.IsChecked = item.IsChecked;
                pItem.IsEnabled = item.IsEnabled;
                pItem.Label = item.Label;

                // When several items are checked, the last checked one becomes SelectedItem.
                if (item.IsChecked)
                    popup.SelectedItem = pItem;

                popup.Items.Add(pItem);
            }

            e.Handled = true;
            e.Cancel = false;

            // Keep the engine popup so that SelectInPopup can answer it. It is cleared after one
            // selection.
            m_refLastPopupInfos = e.Info;

            RaiseDisplayPopup(new PopupEventArgs()
                {
                    Infos = popup
                });
        }

        private void OnWebView_LoadingFrameFailed(object sender, LoadingFrameFailedEventArgs e)
        {
            
            if (e.IsMainFrame)
            {
                // Failed main frame URLs are recorded on the state manager for this view. Subframe
                // failures only clear IsLoading.
                AwesomiumStateManager.InterceptedFailures[this] = e.Url;
            }
            IsLoading = false;
        }

        private void OnWebView_LoadingFrameComplete(object sender, FrameEventArgs e)
        {
            if (e.IsMainFrame)
            {
                if (LoadedUrl != e.Url)
                {
                    LoadedUrl = e.Url;
                    RaiseUrlChanged();
                }

                IsLoading = false;
                // The click listeners and any pending script are injected only if the document is
                // already ready when the main frame completes. If it is not ready, the pending
                // script stays stored for a later completion.
                if (m_refWebView.IsDocumentReady)
                {
                    m_refWebView.ExecuteJavascript(s_clickEventJS);
                    
                    if (m_loadedJSInjection != null)
                    {
                        InjectJavascript(m_loadedJSInjection);
                        // The pending script runs once, then it is cleared.
                        m_loadedJSInjection = null;
                    }
                }
            }
        }

        private void OnWebView_LoadingFrame(object sender, LoadingFrameEventArgs e)
        {
            // A URL is blocked when navigation is off entirely, or when it is on but the URL fails
            // IsUrlAllowed. It is stopped only for a main frame navigation the user started (not
            // one started by LoadUrl) that leaves the current page. Blocked subframes go on
            // loading.
            if (!IsNavigationAllowed || (IsNavigationAllowed && !IsUrlAllowed(e.Url)))
            {
                if (e.IsMainFrame && (!m_bIsManualLoading) && e.Url != LoadedUrl)
                {
                    m_refWebView.Stop();
                    RaiseForbiddenLinkClickedEvent(new SellaNex.WebBrowser.UrlEventArgs() { Url = e.Url });
                    return;
                }
                
            }

            if (e.IsErrorPage)
            {
                m_refWebView.GetLastError();
            }

            if (e.IsMainFrame)
            {
                RaiseRequestHideKeyboard();
                Console.WriteLine("Now loading " + e.Url);
                IsLoading = true;
                // Once the first main frame load after LoadUrl has begun, later navigations count
                // as user driven and go through the filter.
                m_bIsManualLoading = false;
            }

        }

        private void OnWebView_ResponsiveChanged(object sender, ResponsiveChangedEventArgs e)
        {
            IsResponsive = e.IsResponsive;
            NotifyPropertyChanged("IsResponsive");
        }

        private void OnWebView_AddressChanged(object sender, Awesomium.Core.UrlEventArgs e)
        {
            LoadedUrl = e.Url;
            RaiseUrlChanged();
        }

        private void OnWebView_Crashed(object sender, CrashedEventArgs e)
        {
            RaiseWebEngineCrashed();
        }

        private void OnWebView_ShowCreatedWebView(object sender, ShowCreatedWebViewEventArgs e)
        {
        }

        private void OnWebViewCertificateError(object sender, CertificateErrorEventArgs args)
        {
            // Overridable certificate errors are rejected and logged. Other certificate errors are
            // left to the engine's default handling.
            if (args.IsOverridable)
            {
                args.Handled      = EventHandling.Modal;
                args.Ignore       = false;

                IFWLoggerHelper.WriteWarningEntry(null, "WebView: Certificate error '" + args.Error + "' rejected in page '" + args.Url + "'.");
            }
        }

        /// <summary>
        /// Injects a mouse wheel event into the webview at the specified coordinates.
        /// </summary>
        /// <param name="mousePosition">The x, y location in web view coordinate space.</param>
        /// <param name="deltaX">The amount of pixels to scroll on the x axis.</param>
        /// <param name="deltaY">The amount of pixels to scroll on the y axis.</param>
        /// <param name="relativeTo">The visual element relative to which the webview is drawn.</param>
        public override void InjectMouseWheel(Point mousePosition, double deltaX, double deltaY, Visual relativeTo, bool scale = false)
        {
            if (m_refWebView != null && m_refWebView.IsLive)
            {
                if (relativeTo != null)
                {
                    var transformMatrix = relativeTo.TransformToVisual(this.m_refSurface as Visual) as MatrixTransform;
                    if (transformMatrix != null)
                    {
                        // Only M11, the horizontal scale of the transform, is applied, and only to
                        // deltaY. deltaX is passed through unscaled. A transform that is not a
                        // MatrixTransform leaves deltaY unchanged.
                        deltaY *= transformMatrix.Matrix.M11;
                    }
                }


                deltaY += m_refScrollYCompensation;
                var distYInt = (int)deltaY;
                // Carry the fractional part of the scaled wheel delta into the next call, since
                // the engine takes whole pixels. For example, deltas of 2.6 then 2.6 inject 2 then
                // 3, with 0.2 left for the next call. For a negative delta the cast truncates
                // toward zero, so the remainder is negative too and the sum still adds up.
                m_refScrollYCompensation = deltaY - distYInt;


                m_refWebView.InjectMouseWheel(distYInt, (int)deltaX);

            }
        }

        /// <summary>
        /// Click at specific coordinate on web page
        /// </summary>
        /// <param name="point">The coordinates where to click</param>
        /// <param name="relativeTo">The visual element relative to which the points are taken.</param>
        public override void InjectClick(Point point, Visual relativeTo)
        {
            // The point is mapped into surface coordinates and truncated to integers. A null
            // relativeTo throws here, before the liveness check.
            GeneralTransform mappingToSurfaceTransform = relativeTo.TransformToVisual(m_refSurface as Visual);

            Point pointTouched = mappingToSurfaceTransform.Transform(point);

            if (m_refWebView != null && m_refWebView.IsLive)
            {
                // The move must come first because the engine clicks at the last mouse position.
                m_refWebView.InjectMouseMove((int)pointTouched.X, (int)pointTouched.Y);
                m_refWebView.InjectMouseDown(Awesomium.Core.MouseButton.Left);
                m_refWebView.InjectMouseUp(Awesomium.Core.MouseButton.Left);
            }
        }

        /// <summary>
        /// simulates a mouse down
        /// </summary>
        /// <param name="mousePosition">Not used</param>
        /// <param name="mb">The mouse button pressed</param>
        /// <param name="relativeTo">Not used</param>
        public override void InjectMouseDown(Point mousePosition, MouseButton mb, Visual relativeTo)
        {
            if (m_refWebView != null && m_refWebView.IsLive)
            {
                m_refWebView.InjectMouseDown(GetAwesomiumMouseButton(mb));
            }
        }
        
        /// <summary>
        /// simulates a mouse up
        /// </summary>
        /// <param name="mousePosition">Not used</param>
        /// <param name="mb">The mouse button released</param>
        public override void InjectMouseUp(Point mousePosition, MouseButton mb, Visual relativeTo)
        {
            if (m_refWebView != null && m_refWebView.IsLive)
            {
                m_refWebView.InjectMouseUp(GetAwesomiumMouseButton(mb));
            }   
        }
        
        /// <summary>
        /// Inject mouse move, moves the scroll thumb
        /// </summary>
        /// <param name="p">the now pos of mousecursor</param>
        /// <param name="buttonDown">true if button is still down</param>
        public override void InjectMouseMove(Point p, Visual relativeTo, bool buttonDown)
        {
            GeneralTransform mappingToSurfaceTransform 
            = relativeTo.TransformToVisual(m_refSurface as Visual);

            p = mappingToSurfaceTransform.Transform(p);
            
            if (m_refWebView != null && m_refWebView.IsLive)
                m_refWebView.InjectMouseMove((int)p.X, (int)p.Y);
        }

        /// <summary>
        /// Evaluates a JavaScript into the current WebView instance. 
        /// (Called from outer code to inject JavaScripts defined in the status page).
        /// </summary>
        /// <param name="js">The JavaScript string to evaluate.</param>
        public override void InjectJavascript(string js)
        {
            if (m_refWebView != null && m_refWebView.IsLive && m_refWebView.IsDocumentReady)
                m_refWebView.ExecuteJavascript(js, "");
        }

        /// <summary>
        /// Injects a custom CLR object into the global javascript object.
        /// </summary>
        /// <param name="instanceName">The name of the javascript object to be injected</param>
        /// <param name="instance">The CLR object of the javascript object to be injected</param>
        public override void InjectObject(string instanceName, object instance)
        {
        }

        /// <summary>
        /// Injects a key down to the webview on specific modifiers
        /// </summary>
        /// <param name="key">The key to simulate want to be pressed</param>
        /// <param name="modifiers">The modifiers to the key</param>
        public override void InjectKeyDown(Key key, ModifierKeys modifiers)
        {
            if (m_refWebView != null && m_refWebView.IsLive)
            {
                m_bIsPhysicalInput        = true;
                WebKeyboardEvent keyboardEvent     = GetKeyboardEvent(key, modifiers, WebKeyboardEventType.KeyDown);
                m_refWebView.InjectKeyboardEvent(keyboardEvent);
            }
        }

        /// <summary>
        /// Injects a key up to the webview on specific modifiers
        /// </summary>
        /// <param name="key">The key to simulate was released</param>
        /// <param name="modifiers">The modifiers to the key</param>
        public override void InjectKeyUp(Key key, ModifierKeys modifiers)
        {
            if (m_refWebView != null && m_refWebView.IsLive)
            {
                m_bIsPhysicalInput = false;
                m_refWebView.InjectKeyboardEvent(GetKeyboardEvent(key, modifiers, WebKeyboardEventType.KeyUp));
            }
        }

        /// <summary>
        /// Injects a simple press of a virtual key with its according modifiers
        /// </summary>
        /// <param name="c">Char to type in web view</param>
        public override void InjectText(char c)
        {
            if (m_refWebView != null && m_refWebView.IsLive)
            {
                VirtualKey key = default(VirtualKey);
                Modifiers mk = Modifiers.None;
                // A real key down, tracked by InjectKeyDown and InjectKeyUp, already produced its
                // own key events, so only the Char event is sent then. This avoids a doubled key
                // down and key up.
                if ((!m_bIsPhysicalInput) && base.SimulatePhysicalInputsLetters)
                {
                    IntPtr hkl = UnsafeMethods.GetKeyboardLayout(0);

                    var virtualKey = UnsafeMethods.VkKeyScanEx(c, hkl);
                    // VkKeyScanEx packs the virtual key into the low byte and the shift state into
                    // the high byte. The high byte is cast straight into Modifiers, so this code
                    // depends on the two bit layouts lining up.
                    key = (VirtualKey)(virtualKey & 0xFF);
                    mk = (Modifiers) (virtualKey >> 8);

                    if (base.SimulatePhysicalInputsModifiers)
                    {
                        InjectModifiers(mk);
                    }

                    WebKeyboardEvent keyDown = new WebKeyboardEvent
                    {
                        Type = WebKeyboardEventType.KeyDown,
                        VirtualKeyCode = key,
                        Modifiers = mk
                    };
                    m_refWebView.InjectKeyboardEvent(keyDown);
                }

                WebKeyboardEvent keyPress = new WebKeyboardEvent
                {
                    Type = WebKeyboardEventType.Char,
                    Text = c.ToString(),
                    NativeKeyCode = c
                };
                m_refWebView.InjectKeyboardEvent(keyPress);


                if ((!m_bIsPhysicalInput) && base.SimulatePhysicalInputsLetters)
                {
                    WebKeyboardEvent keyUp = new WebKeyboardEvent
                    {
                        Type = WebKeyboardEventType.KeyUp,
                        VirtualKeyCode = key,
                        Modifiers = mk
                    };
                    m_refWebView.InjectKeyboardEvent(keyUp);

                    if (base.SimulatePhysicalInputsModifiers)
                    {
                        // The modifiers are released later, at Background priority, so the key
                        // events queued above are handled before the modifier state drops.
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            ReleaseModifiers(mk);
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            }
        }

        /// <summary>
        /// Sets keyboard focus to the IFWWebBrowser component.
        /// </summary>
        public override void FocusWebView()
        {
            if (m_refWebView == null || !m_refWebView.IsLive)
                return;

            m_refWebView.FocusView();
        }

        /// <summary>
        /// Navigates to the specified Uri.
        /// </summary>
        /// <param name="url"> the Uri on navigate</param>
        public override void LoadUrl(Uri url)
        {
            if (AwesomiumStateManager.HasWebCoreBeenStopped)
            {
                RaiseWebEngineCrashed();
                return;
            }

            if (url == null)
                url = new Uri("about:blank");

            // A relative URI is loaded only if it names a file that exists. Otherwise nothing
            // happens and LoadedUrl keeps its old value.
            if (url != null && !url.IsAbsoluteUri && !System.IO.File.Exists(url.OriginalString))
            {
                return;
            }


            if (m_refWebView != null && m_refWebView.IsLive)
            {
                // Mark the load as code driven so that OnWebView_LoadingFrame does not block it as
                // a forbidden link.
                m_bIsManualLoading = true;
                m_refWebView.Source = url;
            }

            // The URL is recorded even when the view is not live yet, so InitializeWebView can
            // load it once the view exists.
            LoadedUrl = url;
        }

        /// <summary>
        /// Loads the given HTML content through a base64 data url.
        /// </summary>
        /// <param name="html">the html data to navigate</param>
        public override void LoadHtml(String html)
        {
            LoadUrl(new Uri("data:text/html;charset=utf-8;base64," + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(html))));
        }

        /// <summary>
        /// Navigates one step back into the navigation history.
        /// </summary>
        public override void GoBack()
        {
            if (m_refWebView == null || !m_refWebView.IsLive)
                return;

            m_refWebView.GoBack();
        }

        /// <summary>
        /// Navigates one step forward into the navigation history.
        /// </summary>
        public override void GoForward()
        {
            if (m_refWebView == null || !m_refWebView.IsLive)
                return;

            m_refWebView.GoForward();
        }
        /// <summary>
        /// Reloads the page without ignoring the cache
        /// </summary>
        public override void Refresh()
        {
            if (m_refWebView == null || !m_refWebView.IsLive)
                return;

            m_refWebView.Reload(false);
        }

        /// <summary>
        /// Reloads the page ignoring the cache
        /// </summary>
        public override void Reload()
        {
            if (m_refWebView == null || !m_refWebView.IsLive)
                return;

            m_refWebView.Reload(true);
        }

        /// <summary>
        /// Stops the navigation to a Uri.
        /// </summary>
        public override void Stop()
        {
            if (m_refWebView == null || !m_refWebView.IsLive)
                return;

            IsLoading = false;
            m_refWebView.Stop();
        }

        /// <summary>
        /// Determines whether a current session permit the back navigation.
        /// </summary>
        /// <returns>Returns true if there is a previous page in the session history; otherwise, false.</returns>
        public override bool CanGoBack()
        {
            if (m_refWebView == null || !m_refWebView.IsLive)
                return false;

            return m_refWebView.CanGoBack();
        }

        /// <summary>
        /// Determines whether a current session permit the forward navigation.
        /// </summary>
        /// <returns>rReturns true if there is a next page in the session history; otherwise, false.</returns>
        public override bool CanGoForward()
        {
            if (m_refWebView == null || !m_refWebView.IsLive)
                return false;

            return m_refWebView.CanGoForward();
        }

        public override void ClearCache()
        {
            if (m_refWebView != null)
            {
                // The cache belongs to the session, which may be shared by other views.
                m_refWebView.WebSession.ClearCache();
            }
        }

        /// <summary>
        /// Mutes or unmutes the web audio.
        /// </summary>
        /// <param name="mute"></param>
        public override void MuteAll(bool mute)
        {
            if (this.m_refWebView == null)
                return;

            if (this.m_refAudioController == null)
                this.m_refAudioController = new DranoVoAudioController();

            this.m_refAudioController.Mute = mute;
        }

        public override void SelectInPopup(int index)
        {
            if (m_refLastPopupInfos != null)
            {
                m_refLastPopupInfos.Select(index);
                m_refLastPopupInfos = null;
            }
        }

        public override void ClosePopup()
        {
            if (m_refLastPopupInfos != null)
            {
                // Closing without a choice selects the item that is already selected.
                SelectInPopup(m_refLastPopupInfos.SelectedItem);
            }
        }

        public override void Resize(double width, double height)
        {
            RenderHeight = height;
            RenderWidth = width;
            InvalidateMeasure();
        }

        protected override void OnZoomFactorChanged(int zoomFactor)
        {
            if (AwesomiumStateManager.HasWebCoreBeenStopped)
            {
                RaiseWebEngineCrashed();
                return;
            }

            if (m_refWebView != null)
            {
                m_refWebView.Zoom = zoomFactor;
            }
        }

        private JSObject m_refJSObject;

        /// <summary>
        /// Creates the global HostApp javascript object and binds its callback.
        /// </summary>
        private void AddGlobalJSObject()
        {
            //We prepare a global object accessible through javascript at the environment window.HostApp.
            if (m_refJSObject == null)
            {
                // The HostApp object is created once per instance. The injected click script calls
                // HostApp.OnLinkClicked, which comes back here.
                m_refJSObject = m_refWebView.CreateGlobalJavascriptObject("HostApp");

                if (m_refJSObject != null)
                {
                    m_refJSObject.BindAsync(OnLinkClicked);
                }
            }
        }

        /// <summary>
        /// Bind to HostApp.OnLinkClicked().
        /// Raised when a user clicks on a link in a webpage.
        /// </summary>
        /// <param name="arguments">The javascript arguments, not used</param>
        private void OnLinkClicked(JSValue[] arguments)
        {
            Uri url = null;
            // The URL is left null when the engine reports no target, for example on input
            // elements.
            if (m_refWebView.HasTargetURL)
            {
                url = m_refWebView.TargetURL;
            }

            this.RaiseLinkClickedEvent(url);
        }

        /// <summary>
        /// Configure the session (session ~ user )
        /// Inject Javascript listeners inside page
        /// </summary>
        private void InitializeWebView()
        {
            // Get a session, which has stored data like cookies and cash persistent in our user defined folder.
            if (!AwesomiumStateManager.InitializeWebCore())
            {
                RaiseWebEngineCrashed();
                return;
            }


            if (m_refGlobalSession == null)
            {
                // customize webview run mode 
                var webPreferences = new WebPreferences()
                {
                    CustomCSS                = "::-webkit-scrollbar { visibility: hidden; }", // customization of the css to hide scroll bars
                    CanScriptsCloseWindows = false,
                    CanScriptsOpenWindows = false,
                    WebGL = true
                };

                try
                {
                    // All instances share one session stored under the temp folder, so they have
                    // the same cookies and cache. If creating it fails, this instance falls back
                    // to a default session of its own, and the shared one stays null so the next
                    // instance tries again.
                    m_refGlobalSession = WebCore.CreateWebSession(Path.Combine(Path.GetTempPath(), "Awesomium"), webPreferences);
                }
                catch
                {
                    // Awesomium already cache data into folder appdata. in any case make sure the webcore has been initialized correctly
                    m_refCurrentSession = WebCore.CreateWebSession(webPreferences);
                }
               
            }

            // Use the shared session unless the fallback above already assigned one.
            if (m_refCurrentSession == null)
            {
                m_refCurrentSession = m_refGlobalSession;
            }

            m_refWebView        = WebCore.CreateWebView((int)RenderWidth, (int)RenderHeight, m_refCurrentSession);
            m_refWebView.Surface = m_refSurface;

            //Assign all the events to the WebView.
            m_refWebView.Crashed += OnWebView_Crashed;
            m_refWebView.AddressChanged += OnWebView_AddressChanged;
            m_refWebView.LoadingFrame += OnWebView_LoadingFrame;
            m_refWebView.LoadingFrameComplete += OnWebView_LoadingFrameComplete;
            m_refWebView.DocumentReady += OnWebView_DocumentReady;
            m_refWebView.LoadingFrameFailed += OnWebView_LoadingFrameFailed;
            m_refWebView.ResponsiveChanged += OnWebView_ResponsiveChanged;
            m_refWebView.ShowPopupMenu += OnWebView_ShowPopupMenu;
            m_refWebView.PropertyChanged += OnWebView_PropertyChanged;
            m_refWebView.ShowCreatedWebView += OnWebView_ShowCreatedWebView;
            m_refWebView.LoginRequest += OnWebView_LoginRequest;
            m_refWebView.CertificateError += OnWebViewCertificateError;
            m_refWebView.Zoom = ZoomFactor;

            // Load whatever URL was set before the view existed. A null URL becomes about:blank.
            LoadUrl(LoadedUrl);
        }

        /// <summary>
        /// on authentication requeste use internal route to display the webview requester
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWebView_LoginRequest(object sender, LoginRequestEventArgs e)
        {
            // memorize the request to use it back on login
            m_refLatestLoginRequestId = e.Info.RequestId;

            // Manual handling keeps the request pending until Login answers it.
            e.Handled = EventHandling.Manual;

            RaiseLoginRequested();
        }


        //////////////////
        //Below goes the Input mappings.
        //////////////////

        //////////////////
        //Input mappings.
        //////////////////
        /// <summary>
        /// Converts Windows Media modifiers to Awesomium modifiers
        /// </summary>
        /// <param name="modifierKeys">A collection of modifier keys.</param>
        /// <returns></returns>
        private Modifiers GetModifiers(ModifierKeys modifierKeys)
        {
            //Declaring a new Awesomium.Core.Modifiers
            Awesomium.Core.Modifiers mod = Awesomium.Core.Modifiers.None;

            // Each test uses equality, so a combination such as Ctrl+Shift maps to None. Only a
            // single modifier gets through.
            if (modifierKeys == ModifierKeys.Alt)
            {
                mod |= Awesomium.Core.Modifiers.AltKey;
            }

            if (modifierKeys == ModifierKeys.Shift)
            {
                mod |= Awesomium.Core.Modifiers.ShiftKey;
            }

            if (modifierKeys == ModifierKeys.Control)
            {
                mod |= Awesomium.Core.Modifiers.ControlKey;
            }

            // Windows key is not handled

            //Return the collection of modifiers.
            return mod;
        }

        /// <summary>
        /// Converts Awesomium modifiers to Virtual keys
        /// </summary>
        /// <param name="modifier"></param>
        /// <returns>Returns the virtual key according to the modifier</returns>
        private VirtualKey GetVirtualKeyFromModifier(Modifiers modifier)
        {
            // Only one key is returned, tested in the order Shift, Alt, Control. Callers pass
            // single flags.
            if (modifier.HasFlag(Modifiers.ShiftKey))
            {
                return VirtualKey.LeftShift;
            }

            if (modifier.HasFlag(Modifiers.AltKey))
            {
                return VirtualKey.LeftAlt;
            }

            if (modifier.HasFlag(Modifiers.ControlKey))
            {
                return VirtualKey.LeftControl;
            }

            return default(VirtualKey);
        }

        /// <summary>
        /// Sending os level event to emulate a key press since awesomium doesn't allow us to simulate shift key strokes
        /// </summary>
        /// <param name="mk"></param>
        private void InjectModifiers(Modifiers mk)
        {
            // Walk the single-bit flags 1, 2, 4, 8 and 16, stopping early once every set bit has
            // been handled. Each set modifier is pressed both at the OS level through SendInput
            // and inside the web view, so the page sees the modifier state.
            for (int i = 1; mk > 0 && i < 32; i = i * 2)
            {
                if (mk.HasFlag((Modifiers)i))
                {
                    // Subtracting the handled bit lets the loop condition end as soon as no
                    // modifier bits remain.
                    mk -= i;
                    INPUT[] input = new INPUT[1];

                    input[0].type = (uint)InputType.INPUT_KEYBOARD;
                    input[0].ki.dwFlags = (uint)KeyInputFlags.KEYDOWN;
                    input[0].ki.wVk = (ushort)GetVirtualKeyFromModifier((Modifiers)i);
                    UnsafeMethods.SendInput(1, input, Marshal.SizeOf(input[0]));   

                    WebKeyboardEvent keyArgs = new WebKeyboardEvent()
                    {
                        Type = WebKeyboardEventType.KeyDown,
                        VirtualKeyCode = GetVirtualKeyFromModifier((Modifiers)i),
                        Modifiers = (Modifiers)i
                    };
                    if (m_refWebView != null && m_refWebView.IsLive)
                        m_refWebView.InjectKeyboardEvent(keyArgs);
                }
            }
        }

        private void ReleaseModifiers(Modifiers mk)
        {
            // Release in the opposite order to InjectModifiers: the web view key up goes first,
            // then the OS key up, for each flag bit from 1 up to 16.
            for (int i = 1; mk > 0 && i < 32; i = i * 2)
            {
                if (mk.HasFlag((Modifiers)i))
                {
                    mk -= i;
                    WebKeyboardEvent keyArgs = new WebKeyboardEvent()
                    {
                        Type = WebKeyboardEventType.KeyUp,
                        VirtualKeyCode = GetVirtualKeyFromModifier((Modifiers)i),
                        Modifiers = (Modifiers)i
                    };

                    if (m_refWebView != null && m_refWebView.IsLive)
                        m_refWebView.InjectKeyboardEvent(keyArgs);

                    INPUT[] input = new INPUT[1];

                    input[0].type = (uint)InputType.INPUT_KEYBOARD;
                    input[0].ki.dwFlags = (uint)KeyInputFlags.KEYUP;
                    input[0].ki.wVk = (ushort)GetVirtualKeyFromModifier((Modifiers)i);
                    UnsafeMethods.SendInput(1, input, Marshal.SizeOf(input[0]));   
                }
            }
        }

        /// <summary>
        /// Converts Windows Media Key and ModifierKeys to Awesomium WebKeyboardEvent
        /// </summary>
        /// <param name="key"></param>
        /// <param name="modifiers"></param>
        /// <param name="eventType"></param>
        /// <returns></returns>
        Awesomium.Core.WebKeyboardEvent GetKeyboardEvent(Key key, ModifierKeys modifiers, WebKeyboardEventType eventType)
        {
            var keyboardEvent = new Awesomium.Core.WebKeyboardEvent()
            {
                Type = eventType,
                VirtualKeyCode = (VirtualKey)KeyInterop.VirtualKeyFromKey(key),
                Modifiers = GetModifiers(modifiers)
            };

            return keyboardEvent;
        }

        protected Awesomium.Core.MouseButton GetAwesomiumMouseButton(MouseButton mb)
        {
            // Buttons with no mapping, such as XButton1, fall back to Left.
            if (m_dicWindowsInputToAwesomiumButton.ContainsKey(mb))
                return m_dicWindowsInputToAwesomiumButton[mb];

            return Awesomium.Core.MouseButton.Left;
        }

        /// <summary>
        /// Lets the state manager report an engine crash through this view's event.
        /// </summary>
        internal void SetCrashed()
        {
            RaiseWebEngineCrashed();
        }
        
        /// <summary>
        /// SetInjectedJSOnDocumentReady
        /// </summary>
        /// <param name="js"></param>
        public override void SetInjectedJSOnDocumentReady(string js)
        {
            m_loadedJSInjection = js;
        }

        /// <summary>
        /// Dispose the webview
        /// </summary>
        public override void Dispose()
        {
            // Set before anything else, so an initialization still waiting on the dispatcher will
            // not create a view.
            m_bIsDisposed = true;

            // Dispose can be called more than once. The IsDisposed check makes later calls do
            // nothing.
            if (m_refWebView != null && !m_refWebView.IsDisposed)
            {
                AwesomiumStateManager.ReleaseWebView(this);
                m_refWebView.Dispose();
                if (m_refAudioController!=null)
                    m_refAudioController = null;

                ((IDisposable)m_refSurface).Dispose();

                try
                {
                    // The session is disposed only when no view or download still uses it. If it
                    // was the shared session, the static reference is cleared so a later instance
                    // builds a fresh one.
                    if (!m_refCurrentSession.HasViews && !m_refCurrentSession.HasDownloads)
                    {
                        // Session is disposed only when last WebView is disposed
                        if (m_refGlobalSession == m_refCurrentSession)
                            m_refGlobalSession = null;
                        m_refCurrentSession.Dispose();
                    }
                }
                catch (NullReferenceException e)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Error disposing current web session", e);
                }
            }
        }


    }
}
