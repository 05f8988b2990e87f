/*
 * Hosts an Awesomium browser inside a WPF control. All engine work runs on one dedicated STA
 * thread with its own dispatcher, shared by every instance of the control. The control's public
 * methods forward input, navigation and script calls to that thread, mostly through synchronous
 * Invoke calls. Engine events come back from the view and are marshalled onto the control's own
 * dispatcher to update properties such as IsLoading and LoadedUrl. The view draws into an
 * MTWebViewSurface from the control template. That surface copies each painted rectangle into a
 * WriteableBitmap on its UI thread and renders that bitmap.
 */
using Awesomium.Core;
using SellaNex.WebBrowser;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using UrlEventArgs = Awesomium.Core.UrlEventArgs;

namespace DranoVo
{

    // IFW wrapper around awesomium web view
    [TemplatePart(Name = "PART_Surface", Type = typeof(ISurface))]
    [WebEngine(WebEngine = "MultithreadedAwesomium", Priority = 99, WebEngineType = typeof(IFWMTAweWebView))]
    [Export(typeof(AbstractIFWWebView))]
    public class IFWMTAweWebView : AbstractIFWWebView
    {
        /// <summary>
        /// Maps WPF mouse buttons to engine buttons; filled once in the static constructor with
        /// Left, Middle and Right only.
        /// </summary>
        private static Dictionary<System.Windows.Input.MouseButton, Awesomium.Core.MouseButton> m_dicWindowsInputToAwesomiumButton;
        /// <summary>
        /// Dispatcher of the engine thread, static so every control instance shares it. It stays
        /// null until the thread has initialized the web core, and every public method checks it
        /// before forwarding work.
        /// </summary>
        private static Dispatcher m_refAweDispatcher;
        private static Thread m_refAweThread;
        /// <summary>
        /// Hands the engine thread's startup result to the thread that created it;
        /// InitializeWebView waits on it.
        /// </summary>
        private static AutoResetEvent m_refSyncDispEvent;

        private WebView webView;
        private ISurface m_refSurface;
        /// <summary>
        /// Disk-backed session shared by all views; InitializeWebView creates it lazily, and
        /// Dispose clears it once its last view is gone.
        /// </summary>
        private static WebSession m_refGlobalSession;
        /// <summary>
        /// Session used by this instance's view: the shared one, or an in-memory one when creating
        /// the shared session failed.
        /// </summary>
        private WebSession m_refCurrentSession;
        /// <summary>
        /// Render size and URL copied here on the calling thread so the queued engine-thread lambda
        /// can read them.
        /// </summary>
        private int m_refRenderHeight;
        private int m_refRenderWidth;
        private Uri m_refLoadedUri;
        /// <summary>
        /// Fractional wheel delta left over from the last InjectMouseWheel call, carried into the
        /// next one.
        /// </summary>
        private double m_refScrollYCompensation;
        private DranoVoAudioController m_refAudioController;

        /// <summary>
        /// Runs once per type: points the default style key at this class so the theme template,
        /// with its PART_Surface, is applied, and builds the button map.
        /// </summary>
        static IFWMTAweWebView()
        {
            m_dicWindowsInputToAwesomiumButton = new Dictionary<System.Windows.Input.MouseButton, Awesomium.Core.MouseButton>();
            m_refSyncDispEvent = new AutoResetEvent(false);
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWMTAweWebView), new FrameworkPropertyMetadata(typeof(IFWMTAweWebView)));
            m_dicWindowsInputToAwesomiumButton.Add(System.Windows.Input.MouseButton.Left, Awesomium.Core.MouseButton.Left);
            m_dicWindowsInputToAwesomiumButton.Add(System.Windows.Input.MouseButton.Middle, Awesomium.Core.MouseButton.Middle);
            m_dicWindowsInputToAwesomiumButton.Add(System.Windows.Input.MouseButton.Right, Awesomium.Core.MouseButton.Right);
        }

        public IFWMTAweWebView()
        {
            this.Background = System.Windows.Media.Brushes.White;
            Unloaded += IFWWebBrowser_Unloaded;
            Loaded += IFWWebBrowser_Loaded;
        }

        /// <summary>
        /// Runs on the UI thread but disposes the view synchronously on the engine thread. The
        /// session is kept, so Loaded can build a new view on it.
        /// </summary>
        private void IFWWebBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_refAweDispatcher == null)
                return;
            m_refAweDispatcher.Invoke(new Action(() =>
            {
                if (webView != null && webView.IsLive)
                {
                    webView.Stop();
                    webView.Dispose();
                }
            }));
        }

        /// <summary>
        /// A view disposed by an unload is created again when the control is loaded again, on the
        /// surface released from the disposed view and without a session disposed meanwhile.
        /// </summary>
        private void IFWWebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_refAweDispatcher == null)
                return;
            // Runs synchronously on the engine thread. It drops a reference to a session that was
            // disposed while the control was unloaded, so InitializeWebView falls back to the
            // shared session, and it reports whether Unloaded disposed the view.
            bool bWasUnloaded = m_refAweDispatcher.Invoke<bool>(() =>
            {
                if (m_refCurrentSession != null && m_refCurrentSession.IsDisposed)
                    m_refCurrentSession = null;
                return webView != null && webView.IsDisposed;
            });
            if (bWasUnloaded)
            {
                ((IDisposable)m_refSurface).Dispose();
                InitializeWebView();
            }
        }

        /// <summary>
        /// Template application is where the surface part becomes available, so the first view is
        /// created only here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            m_refSurface = this.GetTemplateChild("PART_Surface") as ISurface;
            IsVisibleChanged += IFWAweWebView_IsVisibleChanged;
            InitializeWebView();
        }

        /// <summary>
        /// Pauses rendering while the control is hidden and resumes it when it is shown again; the
        /// change is queued without waiting.
        /// </summary>
        private void IFWAweWebView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool bIsVisible = (bool)e.NewValue;
            if (m_refAweDispatcher == null)
                return;
            m_refAweDispatcher.BeginInvoke(new Action(() =>
            {
                if (webView != null && webView.IsLive)
                {
                    webView.IsRendering = bIsVisible;
                }
            }));
        }

        /// <summary>
        /// Creates the engine thread the first time any instance needs it, then queues creation of
        /// this instance's view on that thread and queues the initial load after it.
        /// </summary>
        private void InitializeWebView()
        {

            // Only the first instance starts the thread; later instances reuse the static
            // dispatcher.
            if (m_refAweThread == null)
            {
                m_refSyncDispEvent.Reset();
                m_refAweThread = new Thread(() =>
                {
                    if (AwesomiumStateManager.InitializeWebCore())
                    {
                        m_refAweDispatcher = Dispatcher.CurrentDispatcher;
                        m_refSyncDispEvent.Set();
                        // Blocks this thread in a message loop for the life of the process; all
                        // queued engine work runs here.
                        Dispatcher.Run();
                    }
                    else
                    {
                        m_refSyncDispEvent.Set();
                    }
                });
                m_refAweThread.SetApartmentState(ApartmentState.STA);
                m_refAweThread.Start();
                // Blocks the calling thread until the engine thread has published its dispatcher,
                // so the BeginInvoke below never sees a null m_refAweDispatcher. If
                // InitializeWebCore returns false, the event is set without a dispatcher and this
                // instance gets no view.
                m_refSyncDispEvent.WaitOne();
                if (m_refAweDispatcher == null)
                {
                    // Clearing the thread field lets a later instance try to start the engine
                    // again.
                    m_refAweThread = null;
                    return;
                }
            }
            m_refRenderHeight = (int)this.RenderHeight;
            m_refRenderWidth = (int)this.RenderWidth;
            m_refLoadedUri = this.LoadedUrl;
            // Runs asynchronously on the engine thread; the LoadUrl call below is queued behind it
            // on the same dispatcher, so the view already exists when its Source is set.
            m_refAweDispatcher.BeginInvoke(new Action(() =>
            {
                if (!WebCore.IsRunning)
                {
                    WebCore.Initialize(new WebConfig() { LogLevel = LogLevel.Verbose });
                }
                // Only the first view creates the disk session under the temp folder; later views
                // reuse it until Dispose clears it.
                if (m_refGlobalSession == null)
                {
                    
                    try
                    {
                        m_refGlobalSession = WebCore.CreateWebSession(System.IO.Path.Combine(System.IO.Path.GetTempPath(),"Awesomium"), new WebPreferences()
                        {
                            CustomCSS = "::-webkit-scrollbar { visibility: hidden; }",
                            CanScriptsCloseWindows = false,
                            CanScriptsOpenWindows = false,
                            WebGL = true

                        });
                    }
                    catch
                    {
                        // When the disk session cannot be created, this view gets an in-memory
                        // session with the same preferences. The shared field stays null, so the
                        // next view tries the disk session again.
                        m_refCurrentSession = WebCore.CreateWebSession(new WebPreferences()
                        {
                            CustomCSS = "::-webkit-scrollbar { visibility: hidden; }",
                            CanScriptsCloseWindows = false,
                            CanScriptsOpenWindows = false,
                            WebGL = true

                        });
                    }
                }
                if (m_refCurrentSession == null)
                {
                    m_refCurrentSession = m_refGlobalSession;
                }
                // Uses the size captured when the call was queued; a control that has not been
                // laid out yet may pass zero here.
                webView = WebCore.CreateWebView(m_refRenderWidth,
                    m_refRenderHeight, m_refCurrentSession);
                


                webView.IsTransparent = false;
                // Assigns the template surface directly, and the CreateSurface handler supplies
                // the same surface if the engine asks for one.
                webView.Surface = m_refSurface;
                webView.CreateSurface += webView_CreateSurface;
                webView.Crashed += webView_Crashed;
                webView.AddressChanged += webView_AddressChanged;
                webView.LoadingFrame += webView_LoadingFrame;
                webView.LoadingFrameComplete += webView_LoadingFrameComplete;
                webView.DocumentReady += webView_DocumentReady;
                webView.LoadingFrameFailed += webView_LoadingFrameFailed;
                webView.ResponsiveChanged += webView_ResponsiveChanged;
                webView.ShowPopupMenu += webView_ShowPopupMenu;
                webView.PropertyChanged += webView_PropertyChanged;
            }));
            LoadUrl(m_refLoadedUri);
        }

        /// <summary>
        /// Maps focus changes in the page to keyboard requests. Text inputs, editable content and
        /// inputs ask for an on-screen keyboard, and any other focus asks to hide it. Unlike the
        /// other handlers, it raises these events without switching to the control's dispatcher.
        /// </summary>
        void webView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FocusedElementType")
            {
                if (webView.FocusedElementType == FocusedElementType.TextInput
                    || webView.FocusedElementType == FocusedElementType.EditableContent
                    || webView.FocusedElementType == FocusedElementType.Input)
                {
                    RaiseRequestShowKeyboard();
                }
                else
                {
                    RaiseRequestHideKeyboard();
                }
                Console.WriteLine(webView.FocusedElementType);
            }
        }

        /// <summary>
        /// Clears the loading flag on the control's thread and moves input focus into the view.
        /// </summary>
        void webView_DocumentReady(object sender, UrlEventArgs e)
        {
          
            Dispatcher.BeginInvoke(new Action(() =>
            {
                IsLoading = false;
            }));
            webView.FocusView();
        }

        void webView_ShowPopupMenu(object sender, PopupMenuEventArgs e)
        {
            
        }

        void webView_LoadingFrameFailed(object sender, LoadingFrameFailedEventArgs e)
        {
            
        }

        /// <summary>
        /// Mirrors the engine's responsiveness on the control's thread and notifies bindings of the
        /// change.
        /// </summary>
        void webView_ResponsiveChanged(object sender, ResponsiveChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                IsResponsive = e.IsResponsive;
                NotifyPropertyChanged("IsResponsive");
            }));
        }

        /// <summary>
        /// Subframe completions are ignored; only the main frame ends the loading state.
        /// </summary>
        void webView_LoadingFrameComplete(object sender, FrameEventArgs e)
        {
            if (e.IsMainFrame)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsLoading = false;
                }));
            }
        }

        void webView_LoadingFrame(object sender, LoadingFrameEventArgs e)
        {
            // When a document is already ready and a new subframe starts loading, the current load
            // is stopped first. A new main frame load starts a new document, so it is not stopped.
            if (webView.IsDocumentReady && !e.IsMainFrame)
            {
                webView.Stop();
            }
            if (e.IsErrorPage)
            {
                webView.GetLastError();
            }
            // Only a main-frame load marks the control as loading, matching the main-frame check
            // on completion.
            if (e.IsMainFrame == true)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.IsLoading = true;
                }));
        }

        private void webView_BeginNavigation(object sender, UrlEventArgs e)
        {

        }


        /// <summary>
        /// Keeps LoadedUrl in step with in-page navigation and tells listeners on the control's
        /// thread.
        /// </summary>
        private void webView_AddressChanged(object sender, UrlEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadedUrl = e.Url;
                this.RaiseUrlChanged();
            }));
        }

        /// <summary>
        /// Leaves a surface the engine already chose alone and supplies this control's surface
        /// otherwise.
        /// </summary>
        private void webView_CreateSurface(object sender, CreateSurfaceEventArgs e)
        {
            if (e.Surface == null)
            {
                e.Surface = this.m_refSurface;
            }
        }

        private void webView_ProcessCreated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Forwards the crash to listeners of the base class; the view itself is left as is.
        /// </summary>
        private void webView_Crashed(object sender, CrashedEventArgs e)
        {
            this.RaiseWebEngineCrashed();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }




        // Implementation of webengine
        public override void LoadUrl(Uri url)
        {
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.BeginInvoke(new Action(() =>
                {
                    if (url != null && !url.IsAbsoluteUri)
                    {
                        return;
                    }
                    if (webView != null && webView.IsLive)
                    {
                        webView.Source = url;
                    }
                }));
            }
            this.LoadedUrl = url;
        }


        /// <summary>
        /// Scales the vertical delta by the horizontal scale of the transform from relativeTo to
        /// the surface, then sends whole steps and keeps the fraction. Example: deltaY 2.7 with no
        /// carry sends 2 and keeps 0.7; a second 2.7 becomes 3.4, sends 3 and keeps 0.4.
        /// </summary>
        public override void InjectMouseWheel(Point mousePosition, double deltaX, double deltaY, Visual relativeTo, bool scale = false)
        {
            if (m_refAweDispatcher != null)
            {
                if (relativeTo != null)
                {
                    var transform = relativeTo.TransformToVisual(m_refSurface as Visual) as MatrixTransform;
                    if (transform != null)
                    {
                        deltaY = deltaY * transform.Matrix.M11;
                    }
                }

                m_refAweDispatcher.Invoke(() =>
                {
                    if (webView != null && webView.IsLive)
                    {
                        deltaY += m_refScrollYCompensation;
                        // The cast truncates toward zero, so a negative remainder is carried as
                        // well: -2.7 sends -2 and keeps -0.7.
                        int intDelta = (int)deltaY;
                        m_refScrollYCompensation = deltaY - intDelta;
                        webView.InjectMouseWheel(intDelta, (int)deltaX);
                    }
                });
            }
        }

        /// <summary>
        /// Converts the point into surface coordinates on the caller's thread, then, in one
        /// synchronous call, moves the engine's pointer there and presses and releases the left
        /// button. A relativeTo of null is not checked and fails in TransformToVisual.
        /// </summary>
        public override void InjectClick(Point point, System.Windows.Media.Visual relativeTo)
        {
            var transform = relativeTo.TransformToVisual(m_refSurface as System.Windows.Media.Visual);
            Point p = transform.Transform(point);
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(() =>
                {
                    if (webView != null && webView.IsLive)
                    {
                        webView.InjectMouseMove((int)p.X, (int)p.Y);
                        webView.InjectMouseDown(Awesomium.Core.MouseButton.Left);
                        webView.InjectMouseUp(Awesomium.Core.MouseButton.Left);
                    }
                });
            }
        }

        /// <summary>
        /// Presses at the engine's last pointer position; the position and relativeTo arguments are
        /// not used, so a preceding InjectMouseMove decides where the press lands.
        /// </summary>
        public override void InjectMouseDown(Point mousePosition, System.Windows.Input.MouseButton mb, Visual relativeTo)
        {
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(() =>
                {
                    if (webView != null && webView.IsLive)
                    {
                        webView.InjectMouseDown(GetAwesomiumMouseButton(mb));
                    }

                });
            }
        }

        public override void InjectMouseUp(Point mousePosition, System.Windows.Input.MouseButton mb, Visual relativeTo)
        {
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(() =>
                {
                    if (webView != null && webView.IsLive)
                    {
                        webView.InjectMouseUp(GetAwesomiumMouseButton(mb));
                    }
                });
            }
        }

        /// <summary>
        /// Builds the transform on the caller's thread and applies it inside the engine call, which
        /// writes the converted point back into the captured parameter.
        /// </summary>
        public override void InjectMouseMove(Point p, Visual relativeTo, bool buttonDown)
        {


            var transform = relativeTo.TransformToVisual(m_refSurface as System.Windows.Media.Visual);

            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(() =>
                {
                    p = transform.Transform(p);


                    if (webView != null && webView.IsLive)
                    {
                        webView.InjectMouseMove((int)p.X, (int)p.Y);
                    }
                });
            }




        }

        /// <summary>
        /// Blocks the caller until the script has run; the result is discarded.
        /// </summary>
        public override void InjectJavascript(string js)
        {
            // via m_refAweDispatcher
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(() =>
                {
                    if (webView != null && webView.IsLive)
                    {
                        webView.ExecuteJavascriptWithResult(js, "");
                    }
                });
            }
        }

        public override void InjectObject(string instanceName, object instance)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends a key-down built from the key's virtual-key code and modifiers; no character event
        /// is produced, so text entry goes through InjectText.
        /// </summary>
        public override void InjectKeyDown(System.Windows.Input.Key key, System.Windows.Input.ModifierKeys modifiers)
        {
            if (m_refAweDispatcher == null)
                return;
            m_refAweDispatcher.Invoke(() =>
            {
                if (webView != null && webView.IsLive)
                {
                    Console.WriteLine("Key down injection");
                    WebKeyboardEvent keyboardEvent = GetKeyboardEvent(key, modifiers, WebKeyboardEventType.KeyDown);
                    webView.InjectKeyboardEvent(keyboardEvent);
                }
            });
        }

        public override void InjectKeyUp(System.Windows.Input.Key key, System.Windows.Input.ModifierKeys modifiers)
        {
            if (m_refAweDispatcher == null)
                return;
            m_refAweDispatcher.Invoke(() =>
            {
                if (webView != null && webView.IsLive)
                {
                    Console.WriteLine("Key Up injection");
                    webView.InjectKeyboardEvent(GetKeyboardEvent(key, modifiers, WebKeyboardEventType.KeyUp));
                }
            });
        }

        /// <summary>
        /// Sends one character event whose native code is the character's UTF-16 value, for example
        /// 97 for 'a'. The event is built before the dispatcher check, so nothing is sent when the
        /// engine is absent.
        /// </summary>
        public override void InjectText(char c)
        {
            WebKeyboardEvent weKe = new WebKeyboardEvent();
            weKe.Type = WebKeyboardEventType.Char;
            weKe.Text = c.ToString();
            weKe.NativeKeyCode = c;

            if (m_refAweDispatcher == null)
                return;
            m_refAweDispatcher.Invoke(() =>
            {
                if (webView != null && webView.IsLive)
                {
                    webView.InjectKeyboardEvent(weKe);
                }
            });
        }

        /// <summary>
        /// Calls the view directly on the caller's thread instead of going through the engine
        /// dispatcher.
        /// </summary>
        public override void FocusWebView()
        {
            if (webView == null || !webView.IsLive) return;
            webView.FocusView();
        }

        public override void GoBack()
        {
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(new Action(() =>
                {
                    if (webView == null || !webView.IsLive)
                        return;
                    webView.GoBack();
                }));
            }
        }

        public override void GoForward()
        {
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(new Action(() =>
                {
                    if (webView == null || !webView.IsLive)
                        return;
                    webView.GoForward();
                }));
            }
        }

        /// <summary>
        /// Refresh and Reload differ only in the flag passed to the view's Reload: false here, true
        /// in Reload.
        /// </summary>
        public override void Refresh()
        {
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(new Action(() =>
                {
                    if (webView == null || !webView.IsLive)
                        return;
                    webView.Reload(false);
                }));
            }
        }

        public override void Reload()
        {
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(new Action(() =>
                {
                    if (webView == null || !webView.IsLive)
                        return;
                    webView.Reload(true);

                }));
            }
        }

        /// <summary>
        /// Creates the audio controller on the first call, and only when a live view exists, then
        /// sets its mute state; the view itself is not called.
        /// </summary>
        public override void MuteAll(bool mute)
        {
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(new Action(() =>
                {
                    if (webView == null || !webView.IsLive)
                        return;
                    if (this.m_refAudioController == null)
                        this.m_refAudioController = new DranoVoAudioController();
                    this.m_refAudioController.Mute = mute;

                }));
            }
        }

        /// <summary>
        /// Checks the view on the caller's thread, then stops it synchronously on the engine
        /// thread.
        /// </summary>
        public override void Stop()
        {
            if (webView == null || !webView.IsLive)
                return;
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(new Action(() =>
                {
                    webView.Stop();
                }));
            }
        }

        /// <summary>
        /// Returns false without an engine; otherwise it asks the view synchronously, and a missing
        /// or dead view also gives false.
        /// </summary>
        public override bool CanGoBack()
        {
            if (m_refAweDispatcher == null)
                return false;
            return m_refAweDispatcher.Invoke<bool>(() => webView != null && webView.IsLive && webView.CanGoBack());
        }

        public override bool CanGoForward()
        {
            if (m_refAweDispatcher == null)
                return false;
            return m_refAweDispatcher.Invoke<bool>(() => webView != null && webView.IsLive && webView.CanGoForward());
        }

        public override void SetInjectedJSOnDocumentReady(string js)
        {
        }

        protected override void OnZoomFactorChanged(int zoomFactor)
        {
        }

        public override void ClearCache()
        {
        }

        /// <summary>
        /// Sets a flag only when the given keys equal a single modifier exactly. For example, Shift
        /// alone gives ShiftKey and Alt alone gives AltKey.
        /// </summary>
        private Modifiers GetModifiers(ModifierKeys modifierKeys)
        {
            Modifiers modifiers = 0;

            if (modifierKeys == System.Windows.Input.ModifierKeys.Alt)
            {
                modifiers |= Modifiers.AltKey;
            }

            if (modifierKeys == System.Windows.Input.ModifierKeys.Shift)
            {
                modifiers |= Modifiers.ShiftKey;
            }

            if (modifierKeys == System.Windows.Input.ModifierKeys.Control)
            {
                modifiers |= Modifiers.ControlKey;
            }

            return modifiers;
        }

        /// <summary>
        /// Converts the WPF key to its Win32 virtual-key code through KeyInterop and casts it to
        /// the engine's key type.
        /// </summary>
        private WebKeyboardEvent GetKeyboardEvent(Key key, ModifierKeys modifiers, WebKeyboardEventType eventType)
        {
            var keyboardEvent = new WebKeyboardEvent();

            keyboardEvent.Type = eventType;
            keyboardEvent.VirtualKeyCode = (VirtualKey)KeyInterop.VirtualKeyFromKey(key);
            keyboardEvent.Modifiers = GetModifiers(modifiers);

            return keyboardEvent;
        }

        /// <summary>
        /// Buttons outside the map, such as the extended buttons, fall back to Left.
        /// </summary>
        protected Awesomium.Core.MouseButton GetAwesomiumMouseButton(System.Windows.Input.MouseButton mb)
        {
            if (m_dicWindowsInputToAwesomiumButton.ContainsKey(mb))
                return m_dicWindowsInputToAwesomiumButton[mb];
            else
                return Awesomium.Core.MouseButton.Left;
        }

        /// <summary>
        /// Disposes this instance's view on the engine thread, then disposes its session once no
        /// views remain on it. If that session was the shared one, the shared field is cleared so
        /// the next view creates a fresh one.
        /// </summary>
        public override void Dispose()
        {
            if (m_refAweDispatcher != null)
            {
                m_refAweDispatcher.Invoke(new Action(() =>
                {
                    if (webView != null && !webView.IsDisposed)
                    {
                        webView.Dispose();
                        if (m_refCurrentSession.Views.Count() == 0)
                        {
                            if (m_refGlobalSession == m_refCurrentSession)
                            {
                                m_refGlobalSession = null;
                            }
                            m_refCurrentSession.Dispose();
                        }
                    }
                }));
            }
        }

        public override void Login(string username, string password)
        {
            throw new NotSupportedException();
        }

        WebPopupMenuInfo m_refLastPopupInfos;
        /// <summary>
        /// Acts only when popup info has been stored; otherwise the call does nothing.
        /// </summary>
        public override void SelectInPopup(int index)
        {
            if (m_refLastPopupInfos != null)
            {
                m_refLastPopupInfos.Select(index);
            }
        }

        /// <summary>
        /// Only the control's render size is updated here; the view is not resized.
        /// </summary>
        public override void Resize(double width, double height)
        {
            this.RenderHeight = height;
            this.RenderWidth = width;
        }

        public override void LoadHtml(string html)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// WriteableBitmap-backed drawing target for one view. Engine calls arrive on the engine thread
    /// and are moved onto this control's dispatcher before they touch the bitmap.
    /// </summary>
    class MTWebViewSurface : System.Windows.Controls.Control , ISurface, IDisposable
    {
        private WriteableBitmap m_refBitmap;
        private IWebView m_refWebView;

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void Initialize(IWebView view, int width, int height)
        {
           
            this.Dispatcher.Invoke(new Action(() =>
                    {
                        if ((m_refBitmap != null) && (m_refBitmap.Width == width) &&
                                (m_refBitmap.Height == height))
                        {
                            return;
                        }

                        if (m_refWebView != null && view != m_refWebView)
                        {
                            throw new InvalidOperationException("You can't use a Surface with multiple WebViews");
                        }

                        m_refWebView = view;

                        try
                        {
                            try
                            {
                                m_refBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, BitmapPalettes.WebPaletteTransparent);
                            }
                            catch (AccessViolationException exc)
                            {
                                throw exc;
                            }
                            catch
                            {
                                
                            }
                           
                        }
                        finally
                        {
                            GC.Collect();
                        }
                    }));
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void Paint(IntPtr srcBuffer, int srcRowSpan, AweRect srcRect, AweRect destRect)
        {
            // Copies the rectangles into locals for the queued lambda; the source buffer pointer
            // is read later, when the lambda runs.
            var _srcRect = srcRect;
            var _destRect = destRect;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_refBitmap == null) return;
                // Buffer size passed to WritePixels covers the rows from the top of the source
                // buffer down to the rectangle's bottom. Example: a row span of 4000 bytes and a
                // rectangle at Y 10, 20 high gives 4000 × 30 = 120000 bytes.
                var offset = _srcRect.Height + _srcRect.Y;
                try
                {
                    m_refBitmap.WritePixels(
                        new System.Windows.Int32Rect(_srcRect.X, _srcRect.Y, _srcRect.Width, _srcRect.Height),
                        srcBuffer, srcRowSpan * offset, srcRowSpan, _destRect.X, _destRect.Y);
                }
                catch (AccessViolationException)
                {
                    throw;
                }
                catch
                {

                }
                // Requests a new OnRender pass so the updated bitmap is drawn.
                this.InvalidateVisual();

            }));
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void Scroll(int dx, int dy, AweRect clipRect)
        {
            // Destination area starts at the scroll offset and has the clip's size; intersecting
            // it with the clip keeps the copy inside the visible area.
            var destRect = new AweRect(dx, dy, clipRect.Width, clipRect.Height);
            var _clipRect = clipRect;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _clipRect.Intersect(destRect);
                // Negative offsets become the source start. Example: dy = -30 and dx = 0 read from
                // row 30 and write at the clipped destination, which moves content up by 30 rows.
                var offset = new System.Windows.Int32Rect(Math.Abs(Math.Min(dx, 0)), Math.Abs(Math.Min(dy, 0)),
                    _clipRect.Width, _clipRect.Height);
                try
                {
                    try
                    {
                        m_refBitmap.WritePixels(offset,
                        m_refBitmap.BackBuffer,
                        m_refBitmap.BackBufferStride * (int)m_refBitmap.Height,
                        m_refBitmap.BackBufferStride, _clipRect.X, _clipRect.Y);
                    }
                    catch (System.AccessViolationException)
                    {
                        throw;
                    }
                    catch
                    {
                        
                    }
                    
                }
                finally
                {
                    GC.Collect();
                }

            }));
        }
        /// <summary>
        /// Draws the bitmap at its pixel size from the top-left corner, and falls back to the base
        /// rendering before the first Initialize.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (m_refBitmap != null)
            {
                drawingContext.DrawImage(m_refBitmap, new System.Windows.Rect(0, 0, m_refBitmap.Width, m_refBitmap.Height));
            }
            else
            {
                base.OnRender(drawingContext);
            }
        }

        /// <summary>
        /// Releasing the view reference lets the next Initialize accept a different view, which
        /// Loaded relies on when it rebuilds the view.
        /// </summary>
        public void Dispose()
        {
            m_refBitmap = null;
            m_refWebView = null;
        }
    }
}
