/*
 * Hosts an Awesomium offscreen WebView inside a WPF control that implements the AbstractIFWWebView
 * contract, exported through MEF under the engine name "AwesomiumInterop". After the template is
 * applied, a Background-priority callback starts WebCore if needed, reuses a static WebSession
 * when one exists, creates the view bound to the PART_Surface part and wires its events. Those
 * events feed base-class state such as LoadedUrl, IsLoading and IsResponsive and its Raise*
 * notifications, while the Inject* methods turn WPF coordinates, buttons and keys into Awesomium
 * input. Unloaded disposes the view and a later Loaded builds a new one. Dispose releases the
 * view, the surface and, once it has no views left, the session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Awesomium.Core;
using SellaNex.WebBrowser;
using Button = System.Windows.Input.MouseButton;

namespace DranoVo
{
    /// <summary>
    /// Export lets MEF discover the type as an AbstractIFWWebView. WebEngineAttribute registers it
    /// under the engine name "AwesomiumInterop" with priority 20. TemplatePart declares the
    /// rendering surface that OnApplyTemplate looks up.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(SellaNex.WebBrowser.AbstractIFWWebView))]
    [SellaNex.WebBrowser.WebEngineAttribute(WebEngine = "AwesomiumInterop", WebEngineType = typeof(IFWAweWebViewInterop), Priority = 20)]
    [TemplatePart(Name = "PART_Surface", Type = typeof(ISurface))]
    public class IFWAweWebViewInterop : AbstractIFWWebView
    {
        /// <summary>
        /// Runs before any instance exists, so the button map is filled before any input is
        /// injected. Only the three WPF buttons that have Awesomium counterparts are mapped;
        /// XButton1 and XButton2 fall through to Left in GetAwesomiumMouseButton.
        /// </summary>
        static IFWAweWebViewInterop()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWAweWebViewInterop), new FrameworkPropertyMetadata(typeof(IFWAweWebViewInterop)));
            m_dicWindowsInputToAwesomiumButton.Add(Button.Left, Awesomium.Core.MouseButton.Left);
            m_dicWindowsInputToAwesomiumButton.Add(Button.Middle, Awesomium.Core.MouseButton.Middle);
            m_dicWindowsInputToAwesomiumButton.Add(Button.Right, Awesomium.Core.MouseButton.Right);
        }

        /// <summary>
        /// The white background matches the non-transparent default that DocumentReady also
        /// applies. The Loaded and Unloaded handlers drive the view's lifetime, and
        /// DelayAddLinkHandlers is kept as a delegate.
        /// </summary>
        public IFWAweWebViewInterop()
        {
            Background = Brushes.White;
            Unloaded += IFWWebBrowser_Unloaded;
            Loaded += IFWWebBrowser_Loaded;
            m_delayedAddLinkHandler = DelayAddLinkHandlers;
        }


        public override void OnApplyTemplate()
        {
            // Using "as" gives null if the template lacks the part or it is not an ISurface, and
            // that null is then handed to the view as its surface.
            m_refSurface = GetTemplateChild("PART_Surface") as ISurface;

            IsVisibleChanged += IFWAweWebView_IsVisibleChanged;
            // Initialization is queued at Background priority so it runs after pending layout
            // work. The disposed check covers a Dispose that arrives between queuing and running.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_bIsDisposed)
                {
                    return;
                }
                InitializeWebView();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Keeps the offscreen view's pixel size in step with layout. With UseCustomRenderSize, the
        /// size set through Resize is kept and the full constraint is reported. Otherwise each
        /// finite constraint axis becomes the render size. For example, a constraint of 800 x
        /// Infinity sets RenderWidth to 800 and keeps the previous RenderHeight. The int casts
        /// truncate, so 799.6 becomes 799.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size sResult = base.MeasureOverride(constraint);

            if (webView == null || !webView.IsLive)
            {
                return sResult;
            }

            if (UseCustomRenderSize)
            {
                // The view is resized only when its integer size differs, so repeated measure
                // passes at the same size do no work.
                if (webView.Height != (int)RenderHeight || webView.Width != (int)RenderWidth)
                {
                    webView.Resize((int)RenderWidth, (int)RenderHeight);
                }
                sResult = new Size(constraint.Width, constraint.Height);
            }
            else
            {
                if (!double.IsInfinity(constraint.Height))
                {
                    RenderHeight = constraint.Height;
                }
                if (!double.IsInfinity(constraint.Width))
                {
                    RenderWidth = constraint.Width;
                }
                webView.Resize((int)RenderWidth, (int)RenderHeight);
            }

            return sResult;
        }

        /// <summary>
        /// The view stops painting while the control is hidden and resumes when it becomes visible
        /// again.
        /// </summary>
        private void IFWAweWebView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (webView != null && webView.IsLive)
            {
                webView.IsRendering = (bool)e.NewValue;
            }
        }

        private void IFWWebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // The condition needs an earlier view that has since been disposed, which happens
            // after an Unloaded. The first Loaded, before the deferred initialization runs, does
            // nothing.
            if (!m_bIsDisposed && webView != null && webView.IsDisposed)
            {
                // The surface is still bound to the disposed view, and the shared session may
                // have been disposed meanwhile with the last other view: the new view gets both
                // afresh.
                ((IDisposable)m_refSurface).Dispose();
                if (m_refCurrentSession != null && m_refCurrentSession.IsDisposed)
                {
                    m_refCurrentSession = null;
                }
                InitializeWebView();
            }
        }

        /// <summary>
        /// Only the view is disposed here. The session and LoadedUrl stay, so a later Loaded can
        /// rebuild the view and InitializeWebView reloads the same address.
        /// </summary>
        private void IFWWebBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            if (webView != null && webView.IsLive)
            {
                webView.Stop();
                webView.Dispose();
            }
        }

        /// <summary>
        /// With no live view the change is not applied here. DocumentReady reapplies transparency
        /// from IsTransparent once a document loads.
        /// </summary>
        protected override void OnIsTransparentChanged(bool newValue)
        {
            if (webView != null && webView.IsLive)
            {
                webView.IsTransparent = newValue;
                Background = newValue ? Brushes.Transparent : Brushes.White;
            }
        }

        /// <summary>
        /// The credentials are stored and the page is reloaded. When the server challenges,
        /// webView_LoginRequest uses them once. Rendering is forced on, and DocumentReady then sets
        /// it back to match visibility.
        /// </summary>
        public override void Login(string username, string password)
        {
            if (webView != null && webView.IsLive)
            {
                webView.IsRendering = true;
                this.m_refName = username;
                this.m_refPassword = password;
                webView.Reload(false);
            }
        }

        /// <summary>
        /// Runs on each new document: it focuses the view, reapplies transparency and matches
        /// rendering to visibility.
        /// </summary>
        private void OnWebView_DocumentReady(object sender, Awesomium.Core.UrlEventArgs e)
        {
            webView.FocusView();
            if (IsTransparent)
            {
                // Setting false before true makes the true assignment a real change rather than a
                // repeat of the current value.
                webView.IsTransparent = false;
                webView.IsTransparent = true;
                Background = Brushes.Transparent;
            }
            else
            {
                webView.IsTransparent = false;
                Background = Brushes.White;
            }

            webView.IsRendering = IsVisible;
            AddGlobalJSObject();
        }

        /// <summary>
        /// Only FocusedElementType changes are handled. The three editable element kinds request
        /// the on-screen keyboard, and any other focus hides it.
        /// </summary>
        private void OnWebView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FocusedElementType")
            {
                if (webView.FocusedElementType == FocusedElementType.TextInput ||
                    webView.FocusedElementType == FocusedElementType.EditableContent ||
                    webView.FocusedElementType == FocusedElementType.Input)
                {
                    RaiseRequestShowKeyboard();
                }
                else
                {
                    RaiseRequestHideKeyboard();
                }
            }
        }

        /// <summary>
        /// Copies Awesomium's popup menu, such as a select dropdown, into a PopupInfos for the host
        /// to display. Each item's Index is its position in e.Info, so SelectInPopup(index) can map
        /// the host's choice back. If several items are checked the last one becomes SelectedItem;
        /// if none is, SelectedItem stays unset.
        /// </summary>
        private void OnWebView_ShowPopupMenu(object sender, PopupMenuEventArgs e)
        {
            var popupInfos = new PopupInfos();
            popupInfos.FontSize = e.Info.ItemFontSize;

            var bounds = e.Info.Bounds;
            popupInfos.Location = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            int index = 0;
            PopupItem newItem = null;
            foreach (var item in e.Info)
            {
                newItem = new PopupItem()
                {
                    Index = index++,
                    IsChecked = item.IsChecked,
                    IsEnabled = item.IsEnabled,
                    Label = item.Label
                };

                if (item.IsChecked)
                {
                    popupInfos.SelectedItem = newItem;
                }
                popupInfos.Items.Add(newItem);
            }

            // Handled tells Awesomium that the host draws the menu. e.Info is kept so
            // SelectInPopup can call Select on it later.
            e.Handled = true;
            e.Cancel = false;
            m_refLastPopupInfos = e.Info;
            RaiseDisplayPopup(new SellaNex.WebBrowser.PopupEventArgs()
            {
                Infos = popupInfos
            });
        }

        /// <summary>
        /// A failure in any frame, not only the main one, clears the loading flag.
        /// </summary>
        private void OnWebView_LoadingFrameFailed(object sender, LoadingFrameFailedEventArgs e)
        {
            IsLoading = false;
        }

        private void OnWebView_ResponsiveChanged(object sender, ResponsiveChangedEventArgs e)
        {
            IsResponsive = e.IsResponsive;
            NotifyPropertyChanged("IsResponsive");
        }

        /// <summary>
        /// True while a load started by LoadUrl is in progress, so LoadingFrame lets that
        /// navigation pass its filter. The first main-frame LoadingFrame clears it. Its initial
        /// true lets the first load through.
        /// </summary>
        bool m_bIsManualLoading = true;

        /// <summary>
        /// For the main frame only: LoadedUrl is updated and UrlChanged is raised only when the
        /// address differs. The click-handler script is run on every completed load because each
        /// new document starts without the earlier handlers.
        /// </summary>
        void webView_LoadingFrameComplete(object sender, FrameEventArgs e)
        {
            if (e.IsMainFrame)
            {
                if (LoadedUrl != e.Url)
                {
                    LoadedUrl = e.Url;
                    RaiseUrlChanged();
                }
                IsLoading = false;
                Console.WriteLine("End loading " + e.Url);
                AddGlobalJSObject();
                webView.ExecuteJavascript(s_clickEventJS);
            }
        }

        /// <summary>
        /// Together the conditions mean the URL is refused when navigation is off or the URL is not
        /// allowed. It is blocked only for a main-frame load not started by LoadUrl and aimed at an
        /// address other than LoadedUrl. Subframes and reloads of the current page pass. For
        /// example, clicking a forbidden link stops the view and raises ForbiddenLinkClicked, while
        /// LoadUrl to the same address is let through.
        /// </summary>
        private void OnWebView_LoadingFrame(object sender, LoadingFrameEventArgs e)
        {
            // Increase security
            if (!IsNavigationAllowed || (IsNavigationAllowed && !IsUrlAllowed(e.Url)))
            {
                if (e.IsMainFrame && !m_bIsManualLoading && e.Url != LoadedUrl)
                {
                    this.webView.Stop();
                    RaiseForbiddenLinkClickedEvent(new SellaNex.WebBrowser.UrlEventArgs()
                    {
                        Url = e.Url
                    });
                    return;
                }
            }

            if (e.IsErrorPage)
            {
                Error error = webView.GetLastError();
            }

            // The main frame starting to load hides the keyboard and sets the loading flag.
            // Clearing the manual flag means later navigations started inside the page are
            // filtered again.
            if (e.IsMainFrame)
            {
                RaiseRequestHideKeyboard();
                Console.WriteLine("Now loading " + e.Url);
                IsLoading = true;
                m_bIsManualLoading = false;
            }
        }

        /// <summary>
        /// Unlike LoadingFrameComplete, this updates LoadedUrl and raises UrlChanged without
        /// checking whether the address changed.
        /// </summary>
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

        private void OnWebView_BeginNavigation(object sender, Awesomium.Core.UrlEventArgs e)
        {
        }

        /// <summary>
        /// Carries the fractional part of the vertical wheel delta between calls, because the view
        /// only accepts whole units. Three calls of 0.4 send 0, 0 and 1, leaving about 0.2 carried
        /// over. The int cast truncates toward zero, so -1.5 sends -1 and carries -0.5.
        /// </summary>
        private double m_refScrollYCompensation = 0;

        /// <summary>
        /// deltaY is scaled by M11 of the transform from relativeTo to the surface, but only when
        /// that transform is a MatrixTransform. deltaX is neither scaled nor compensated. Awesomium
        /// takes the vertical amount first and the horizontal second.
        /// </summary>
        public override void InjectMouseWheel(Point mousePosition, double deltaX, double deltaY, Visual relativeTo, bool scale = false)
        {
            if (webView != null && webView.IsLive)
            {
                if (relativeTo != null)
                {
                    MatrixTransform transform = relativeTo.TransformToVisual(m_refSurface as Visual) as MatrixTransform;
                    if (transform != null)
                    {
                        deltaY *= transform.Matrix.M11;
                    }
                }

                deltaY += m_refScrollYCompensation;
                int roundedY = (int)deltaY;
                m_refScrollYCompensation = deltaY - roundedY;

                webView.InjectMouseWheel(roundedY, (int)deltaX);
            }
        }

        /// <summary>
        /// The transform is computed before the liveness check, so relativeTo must be non-null even
        /// when there is no live view. The click is a move to the point, followed by a left button
        /// down and up.
        /// </summary>
        public override void InjectClick(Point point, Visual relativeTo)
        {
            System.Windows.Media.GeneralTransform gt = relativeTo.TransformToVisual(m_refSurface as Visual);
            System.Windows.Point newPoint = gt.Transform(point);

            if (webView != null && webView.IsLive)
            {
                webView.InjectMouseMove((int)newPoint.X, (int)newPoint.Y);
                webView.InjectMouseDown(Awesomium.Core.MouseButton.Left);
                webView.InjectMouseUp(Awesomium.Core.MouseButton.Left);
            }
        }

        /// <summary>
        /// The press lands wherever the most recent InjectMouseMove placed the pointer, so callers
        /// inject a move first. Unmapped buttons are sent as Left.
        /// </summary>
        public override void InjectMouseDown(Point mousePosition, Button mb, Visual relativeTo)
        {
            if (webView != null && webView.IsLive)
            {
                webView.InjectMouseDown(GetAwesomiumMouseButton(mb));
            }
        }

        public override void InjectMouseUp(Point mousePosition, Button mb, Visual relativeTo)
        {
            if (webView != null && webView.IsLive)
            {
                webView.InjectMouseUp(GetAwesomiumMouseButton(mb));
            }
        }

        /// <summary>
        /// The point is converted into surface coordinates and truncated to whole pixels before it
        /// is injected.
        /// </summary>
        public override void InjectMouseMove(Point p, Visual relativeTo, bool buttonDown)
        {
            System.Windows.Media.GeneralTransform gt = relativeTo.TransformToVisual(m_refSurface as Visual);
            p = gt.Transform(p);

            if (webView != null && webView.IsLive)
            {
                webView.InjectMouseMove((int)p.X, (int)p.Y);
            }
        }

        /// <summary>
        /// Script is dropped when no document is ready yet, for example during the first load.
        /// </summary>
        public override void InjectJavascript(string js)
        {
            if (webView != null && webView.IsLive && webView.IsDocumentReady)
            {
                webView.ExecuteJavascript(js, "");
            }
        }

        /// <summary>
        /// Passing host objects into the page is not supported by this engine, and every call
        /// throws NotSupportedException.
        /// </summary>
        public override void InjectObject(string instanceName, object instance)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Key events carry only the virtual key and modifiers, with no text. Typed characters
        /// arrive separately through InjectText.
        /// </summary>
        public override void InjectKeyDown(Key key, ModifierKeys modifiers)
        {
            if (webView != null && webView.IsLive)
            {
                WebKeyboardEvent evt = GetKeyboardEvent(key, modifiers, Awesomium.Core.WebKeyboardEventType.KeyDown);
                webView.InjectKeyboardEvent(evt);
            }
        }

        public override void InjectKeyUp(Key key, ModifierKeys modifiers)
        {
            if (webView != null && webView.IsLive)
            {
                webView.InjectKeyboardEvent(GetKeyboardEvent(key, modifiers, Awesomium.Core.WebKeyboardEventType.KeyUp));
            }
        }

        /// <summary>
        /// One UTF-16 unit per call. It is sent as a Char event, with the character as both its
        /// text and its native key code.
        /// </summary>
        public override void InjectText(char c)
        {
            if (webView != null && webView.IsLive)
            {
                WebKeyboardEvent e = new WebKeyboardEvent();
                e.Type = Awesomium.Core.WebKeyboardEventType.Char;
                e.Text = c.ToString();
                e.NativeKeyCode = c;
                webView.InjectKeyboardEvent(e);
            }
        }

        public override void FocusWebView()
        {
            if (webView == null || !webView.IsLive)
            {
                return;
            }
            webView.FocusView();
        }

        /// <summary>
        /// Stores the target in LoadedUrl even when no view is live, so InitializeWebView's
        /// LoadUrl(LoadedUrl) loads it once the view exists. A null url becomes about:blank. A
        /// relative URI is accepted only when it names an existing file; otherwise the method
        /// returns before LoadedUrl changes. Setting the manual flag lets LoadingFrame pass this
        /// navigation.
        /// </summary>
        public override void LoadUrl(Uri url)
        {
            if (AwesomiumStateManager.HasWebCoreBeenStopped)
            {
                RaiseWebEngineCrashed();
                // Browser must shut-down because there is no other way to stop Awesomium current instance
                return;
            }

            if (url == null)
            {
                url = new Uri("about:blank");
            }

            if (url != null && !url.IsAbsoluteUri && !System.IO.File.Exists(url.OriginalString))
            {
                return;
            }

            if (webView != null && webView.IsLive)
            {
                m_bIsManualLoading = true;
                webView.Source = url;
            }
            LoadedUrl = url;
        }

        /// <summary>
        /// The HTML is encoded as UTF-8 and sent as a base64 data URI through LoadUrl, so it goes
        /// through the same checks. Every 3 bytes become 4 characters, so 10 bytes give 16 base64
        /// characters.
        /// </summary>
        public override void LoadHtml(string html)
        {
            LoadUrl(new Uri(@"data:text/html;charset=utf-8;base64," + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(html))));
        }

        public override void GoBack()
        {
            if (webView == null || !webView.IsLive)
            {
                return;
            }
            webView.GoBack();
        }

        public override void GoForward()
        {
            if (webView == null || !webView.IsLive)
            {
                return;
            }
            webView.GoForward();
        }

        /// <summary>
        /// Passes false to Reload, so cached content may be used; Reload below passes true.
        /// </summary>
        public override void Refresh()
        {
            if (webView == null || !webView.IsLive)
            {
                return;
            }
            webView.Reload(false);
        }

        public override void Reload()
        {
            if (webView == null || !webView.IsLive)
            {
                return;
            }
            webView.Reload(true);
        }

        /// <summary>
        /// The audio controller is created on the first call that finds a live view. Later calls
        /// only change its Mute value.
        /// </summary>
        public override void MuteAll(bool mute)
        {
            if (webView == null || !webView.IsLive)
            {
                return;
            }
            if (m_refAudioController == null)
            {
                m_refAudioController = new DranoVoAudioController();
            }
            m_refAudioController.Mute = mute;
        }

        /// <summary>
        /// The loading flag is cleared here directly rather than waiting for a frame event.
        /// </summary>
        public override void Stop()
        {
            if (webView == null || !webView.IsLive)
            {
                return;
            }
            IsLoading = false;
            webView.Stop();
        }

        /// <summary>
        /// Without a live view there is no history, so false is returned; CanGoForward follows the
        /// same rule.
        /// </summary>
        public override bool CanGoBack()
        {
            if (webView == null || !webView.IsLive)
            {
                return false;
            }
            return webView.CanGoBack();
        }

        public override bool CanGoForward()
        {
            if (webView == null || !webView.IsLive)
            {
                return false;
            }
            return webView.CanGoForward();
        }

        /// <summary>
        /// index is the item's position from OnWebView_ShowPopupMenu. The call does nothing if no
        /// popup has been shown yet.
        /// </summary>
        public override void SelectInPopup(int index)
        {
            if (m_refLastPopupInfos != null)
            {
                m_refLastPopupInfos.Select(index);
            }
        }

        /// <summary>
        /// The size is only stored, and the measure pass applies it to the view. Unless
        /// UseCustomRenderSize is set, MeasureOverride replaces each finite axis with the layout
        /// constraint.
        /// </summary>
        public override void Resize(double width, double height)
        {
            RenderHeight = height;
            RenderWidth = width;
            InvalidateMeasure();
        }

        public override void SetInjectedJSOnDocumentReady(string js)
        {
        }

        public override void ClearCache()
        {
        }

        protected override void OnZoomFactorChanged(int zoomFactor)
        {
        }

        private void AddGlobalJSObject()
        {
        }

        /// <summary>
        /// Defines addEvent, which uses addEventListener or falls back to attachEvent. It then
        /// attaches to each a and input element a click listener that calls HostApp.linkClicked.
        /// </summary>
        const string s_clickEventJS =
             @"function addEvent(obj, evType, fn){ 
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
                    HostApp.linkClicked();
		        });
	        }
	        for(var i in o2) 
            {
		        addEvent(o2[i], 'click', function() 
                {
                    HostApp.linkClicked();
		        });
	        }
        }";

        Action m_delayedAddLinkHandler;

        /// <summary>
        /// Sleeps 200 ms on the calling thread, so a call on the UI thread blocks it for that long.
        /// Script execution is then posted to the dispatcher, and the view's liveness is checked
        /// again when the script runs.
        /// </summary>
        private void DelayAddLinkHandlers()
        {
            System.Threading.Thread.Sleep(200);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (webView != null && webView.IsLive)
                {
                    webView.ExecuteJavascriptWithResult(s_clickEventJS);
                }
            }));
        }

        /// <summary>
        /// Order matters here: check the state manager, start WebCore once with logging off and
        /// record its thread, pick a session, create the view at the current render size, attach
        /// the surface and events, and only then load LoadedUrl. A null LoadedUrl loads
        /// about:blank.
        /// </summary>
        private void InitializeWebView()
        {
            if (!AwesomiumStateManager.InitializeWebCore())
            {
                RaiseWebEngineCrashed();
                return;
            }

            if (!WebCore.IsRunning)
            {
                WebCore.Initialize(new WebConfig()
                {
                    LogLevel = LogLevel.None
                });
                AwesomiumStateManager.WebCoreThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }

            if (m_refGlobalSession == null)
            {
                try
                {
                    // The shared session keeps its data in an "Awesomium" folder under the temp
                    // path. Its preferences hide scrollbars through CSS, stop scripts from opening
                    // or closing windows and turn off WebGL.
                    m_refGlobalSession = WebCore.CreateWebSession(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Awesomium"),
                             new WebPreferences()
                             {
                                 CustomCSS = @"::-webkit-scrollbar { visibility: hidden; }",
                                 CanScriptsOpenWindows = false,
                                 CanScriptsCloseWindows = false,
                                 WebGL = false
                             });
                }
                catch
                {
                    // If creating the shared session throws, this instance gets a session with the
                    // same preferences but no data path.
                    m_refCurrentSession = WebCore.CreateWebSession(
                             new WebPreferences()
                             {
                                 CustomCSS = @"::-webkit-scrollbar { visibility: hidden; }",
                                 CanScriptsOpenWindows = false,
                                 CanScriptsCloseWindows = false,
                                 WebGL = false
                             });
                }
            }

            // A session the instance already has, for example one kept across an Unloaded and
            // Loaded, is reused; otherwise the shared one is used.
            if (m_refCurrentSession == null)
            {
                m_refCurrentSession = m_refGlobalSession;
            }

            webView = WebCore.CreateWebView((int)RenderWidth, (int)RenderHeight, m_refCurrentSession);
            webView.Surface = m_refSurface;
            webView.Crashed += this.OnWebView_Crashed;
            webView.AddressChanged += this.OnWebView_AddressChanged;
            webView.LoadingFrame += this.OnWebView_LoadingFrame;
            webView.LoadingFrameComplete += webView_LoadingFrameComplete;
            webView.DocumentReady += this.OnWebView_DocumentReady;
            webView.LoadingFrameFailed += this.OnWebView_LoadingFrameFailed;
            webView.ResponsiveChanged += this.OnWebView_ResponsiveChanged;
            webView.ShowPopupMenu += this.OnWebView_ShowPopupMenu;
            webView.PropertyChanged += this.OnWebView_PropertyChanged;
            webView.ShowCreatedWebView += this.OnWebView_ShowCreatedWebView;
            webView.LoginRequest += webView_LoginRequest;

            LoadUrl(LoadedUrl);
        }

        /// <summary>
        /// Stored credentials answer one challenge and are then cleared. The next challenge goes to
        /// the host through RaiseLoginRequested and the request is cancelled.
        /// </summary>
        void webView_LoginRequest(object sender, LoginRequestEventArgs e)
        {
            if (m_refName != null)
            {
                e.Handled = Awesomium.Core.EventHandling.Allow;
                e.Username = m_refName;
                e.Password = m_refPassword;
                m_refPassword = null;
                m_refName = null;
            }
            else
            {
                RaiseLoginRequested();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Only Alt, Shift and Control are carried over. Other WPF modifiers, such as Windows, are
        /// dropped.
        /// </summary>
        private Modifiers GetModifiers(ModifierKeys modifierKeys)
        {
            Modifiers modifiers = Modifiers.None;

            if ((modifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                modifiers |= Modifiers.AltKey;
            }

            if ((modifierKeys & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                modifiers |= Modifiers.ShiftKey;
            }

            if ((modifierKeys & ModifierKeys.Control) == ModifierKeys.Control)
            {
                modifiers |= Modifiers.ControlKey;
            }
            return modifiers;
        }

        /// <summary>
        /// KeyInterop gives the Win32 virtual-key code, which is cast directly to Awesomium's
        /// VirtualKey.
        /// </summary>
        private Awesomium.Core.WebKeyboardEvent GetKeyboardEvent(Key key, ModifierKeys modifiers, Awesomium.Core.WebKeyboardEventType eventType)
        {
            return new WebKeyboardEvent()
            {
                Type = eventType,
                VirtualKeyCode = (VirtualKey)KeyInterop.VirtualKeyFromKey(key),
                Modifiers = GetModifiers(modifiers)
            };
        }

        /// <summary>
        /// Static and filled once by the static constructor, so every instance shares it.
        /// </summary>
        static Dictionary<Button, Awesomium.Core.MouseButton> m_dicWindowsInputToAwesomiumButton = new Dictionary<Button, Awesomium.Core.MouseButton>();
        protected Awesomium.Core.MouseButton GetAwesomiumMouseButton(Button mb)
        {
            if (m_dicWindowsInputToAwesomiumButton.ContainsKey(mb))
            {
                return m_dicWindowsInputToAwesomiumButton[mb];
            }
            return Awesomium.Core.MouseButton.Left;
        }

        /// <summary>
        /// Set by Dispose and checked by the deferred initialization and by Loaded, so a disposed
        /// control never builds a new view.
        /// </summary>
        private bool m_bIsDisposed = false;
        private Awesomium.Core.WebView webView;
        private ISurface m_refSurface;
        /// <summary>
        /// Shared by every instance that falls back to it, and cleared when the last view using it
        /// is disposed.
        /// </summary>
        private static WebSession m_refGlobalSession = null;
        /// <summary>
        /// The session this instance's view uses. It may be the shared session or a fallback of its
        /// own.
        /// </summary>
        private WebSession m_refCurrentSession = null;

        /// <summary>
        /// Lets other code in the assembly report an engine crash through this control.
        /// </summary>
        internal void SetCrashed()
        {
            RaiseWebEngineCrashed();
        }

        private DranoVoAudioController m_refAudioController;

        private WebPopupMenuInfo m_refLastPopupInfos;

        /// <summary>
        /// m_bIsDisposed is set first, so pending initialization and later Loaded events do
        /// nothing.
        /// </summary>
        public override void Dispose()
        {
            m_bIsDisposed = true;
            if (webView != null && !webView.IsDisposed)
            {
                webView.Dispose();
                ((IDisposable)this.m_refSurface).Dispose();

                // The session is disposed only after its last view is gone. The static reference
                // is cleared so the next instance creates a new shared session.
                if (m_refCurrentSession.Views.Count() == 0)
                {
                    if (m_refGlobalSession == m_refCurrentSession)
                    {
                        m_refGlobalSession = null;
                    }

                    m_refCurrentSession.Dispose();
                }
            }
        }

        /// <summary>
        /// Hold the credentials from Login until the next LoginRequest consumes them.
        /// </summary>
        private string m_refName = null;
        private string m_refPassword = null;
    }

    class HtmlDataSource : Awesomium.Core.Data.DataSource
    {
        protected override void OnRequest(Awesomium.Core.Data.DataSourceRequest request)
        {
        }
    }
}
