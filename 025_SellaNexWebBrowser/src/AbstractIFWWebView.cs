/*
 * Base class for web view controls: a WPF content control whose dependency properties set up
 * rendering size, zoom, transparency and navigation, and whose abstract members each concrete
 * engine implements for loading, history, input injection and scripting. Change callbacks pass new
 * values to instance hooks that subclasses override, and the protected Raise helpers let
 * subclasses fire the plain and routed events. Setting NavigationWhitelist splits its text into an
 * array, and IsUrlAllowed matches URLs against it by full address or by host with leading labels
 * removed.
 */
namespace SellaNex.WebBrowser {
    using SellaNex.Events;
    using SellaNex.Focus;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Implements IDisposable only through the abstract Dispose, so each engine defines its own
    /// teardown.
    /// </summary>
    public abstract class AbstractIFWWebView : ContentControl, IDisposable, INotifyPropertyChanged, IInputableElement {
        /// <summary>
        /// Priorities for WebEngineAttribute.Priority: among engines exported under one name, the
        /// highest is used.
        /// </summary>
        public static class WebViewPriority {
            /// <summary>
            /// Baseline priority; an engine that should win over one exported under the same name
            /// needs a higher value.
            /// </summary>
            public const int Default = 0;
        }

        /// <summary>
        /// Defaults to true; it has no change callback, so subclasses set or read it directly.
        /// </summary>
        public static readonly DependencyProperty IsResponsiveProperty = DependencyProperty.Register("IsResponsive", typeof(bool),
            typeof(AbstractIFWWebView), new UIPropertyMetadata(true));

        /// <summary>
        /// Used to see if KO is loading a page or not
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool),
            typeof(AbstractIFWWebView), new UIPropertyMetadata(false));

        /// <summary>
        /// To test if we want to use RenderWidth/RenderHeight or not
        /// </summary>
        public static readonly DependencyProperty UseCustomRenderSizeProperty = DependencyProperty.Register("UseCustomRenderSize", typeof(bool),
            typeof(AbstractIFWWebView), new UIPropertyMetadata(false));

        /// <summary>
        /// Used to see if KO is allowed to navigate or not
        /// </summary>
        public static readonly DependencyProperty IsNavigationAllowedProperty = DependencyProperty.Register("IsNavigationAllowed", typeof(bool),
            typeof(AbstractIFWWebView), new FrameworkPropertyMetadata(true, OnIsNavigationAllowedChanged));

        /// <summary>
        /// Starts as about:blank rather than null, so reading LoadedUrl before any navigation gives
        /// a usable Uri.
        /// </summary>
        public static readonly DependencyProperty LoadedUrlProperty = DependencyProperty.Register("LoadedUrl", typeof(Uri),
            typeof(AbstractIFWWebView), new UIPropertyMetadata(new Uri("about:blank")));

        /// <summary>
        /// Used to give the browser a render size in pixels (the page will be zoomed)
        /// </summary>
        public static readonly DependencyProperty RenderWidthProperty = DependencyProperty.Register("RenderWidth", typeof(double),
            typeof(AbstractIFWWebView), new UIPropertyMetadata(1024.0));

        /// <summary>
        /// Paired with RenderWidth; the default size is 1024 by 768 pixels.
        /// </summary>
        public static readonly DependencyProperty RenderHeightProperty = DependencyProperty.Register("RenderHeight", typeof(double),
            typeof(AbstractIFWWebView), new UIPropertyMetadata(768.0));

        /// <summary>
        /// Used to zoom or unzoom the whole rendering
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor", typeof(int),
            typeof(AbstractIFWWebView), new UIPropertyMetadata(100, OnZoomFactorChanged));

        /// <summary>
        /// Changes go to the virtual OnIsTransparentChanged hook, which does nothing unless
        /// overridden.
        /// </summary>
        public static readonly DependencyProperty IsTransparentProperty = DependencyProperty.Register("IsTransparent", typeof(bool),
            typeof(AbstractIFWWebView), new UIPropertyMetadata(false, OnIsTransparentChanged));

        /// <summary>
        /// Defaults to an empty string; WPF does not run the change callback for a default value,
        /// so the whitelist array stays at its initial empty state, which IsUrlAllowed treats as
        /// allowing everything.
        /// </summary>
        public static readonly DependencyProperty NavigationWhitelistProperty = DependencyProperty.Register("NavigationWhitelist", typeof(string),
            typeof(AbstractIFWWebView), new PropertyMetadata("", OnNavigationWhitelistChanged));

        /// <summary>
        /// Neither SimulatePhysicalInputs flag has a change callback, so an engine must read the
        /// value when it injects input.
        /// </summary>
        public static readonly DependencyProperty SimulatePhysicalInputsLettersProperty = DependencyProperty.Register("SimulatePhysicalInputsLetters", typeof(bool),
            typeof(AbstractIFWWebView), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SimulatePhysicalInputsModifiersProperty = DependencyProperty.Register("SimulatePhysicalInputsModifiers", typeof(bool),
            typeof(AbstractIFWWebView), new UIPropertyMetadata(false));


        public bool IsResponsive {
            get => (bool) GetValue(IsResponsiveProperty);
            set => SetValue(IsResponsiveProperty, value);
        }

        public bool IsLoading {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public bool UseCustomRenderSize {
            get => (bool) GetValue(UseCustomRenderSizeProperty);
            set => SetValue(UseCustomRenderSizeProperty, value);
        }

        public bool IsNavigationAllowed {
            get => (bool) GetValue(IsNavigationAllowedProperty);
            set => SetValue(IsNavigationAllowedProperty, value);
        }

        /// <summary>
        /// Static callback required by the metadata; it passes the old value from the event args
        /// and the current value from the property to the instance hook.
        /// </summary>
        private static void OnIsNavigationAllowedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var browser = (AbstractIFWWebView) d;
            var oldIsNavigationAllowed = (bool) e.OldValue;
            var newIsNavigationAllowed = browser.IsNavigationAllowed;

            browser.OnIsNavigationAllowedChanged(oldIsNavigationAllowed, newIsNavigationAllowed);
        }

        /// <summary>
        /// Empty by default, so engines that enforce navigation rules override it.
        /// </summary>
        protected virtual void OnIsNavigationAllowedChanged(bool oldIsNavigationAllowed, bool newIsNavigationAllowed) {
        }

        public Uri LoadedUrl {
            get => (Uri) GetValue(LoadedUrlProperty);
            set => SetValue(LoadedUrlProperty, value);
        }

        public double RenderWidth {
            get => (double) GetValue(RenderWidthProperty);
            set => SetValue(RenderWidthProperty, value);
        }

        public double RenderHeight {
            get => (double) GetValue(RenderHeightProperty);
            set => SetValue(RenderHeightProperty, value);
        }

        public int ZoomFactor {
            get => (int) GetValue(ZoomFactorProperty);
            set => SetValue(ZoomFactorProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the effective value changes, so setting the same zoom twice
        /// does not reach the engine.
        /// </summary>
        private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((AbstractIFWWebView) d).OnZoomFactorChanged((int) e.NewValue);
        }
        /// <summary>
        /// Abstract, so every engine must apply zoom changes; the value is an integer with 100 as
        /// the default.
        /// </summary>
        protected abstract void OnZoomFactorChanged(int newValue);

        public bool IsTransparent {
            get => (bool) GetValue(IsTransparentProperty);
            set => SetValue(IsTransparentProperty, value);
        }

        private static void OnIsTransparentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            ((AbstractIFWWebView) o).OnIsTransparentChanged((bool) e.NewValue);
        }

        protected virtual void OnIsTransparentChanged(bool newValue) {
        }

        public string NavigationWhitelist {
            get => (string) GetValue(NavigationWhitelistProperty);
            set => SetValue(NavigationWhitelistProperty, value);
        }

        private static void OnNavigationWhitelistChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((AbstractIFWWebView) d).OnNavigationWhitelistChanged((string) e.NewValue);
        }

        /// <summary>
        /// Splits on ';' without trimming, so "a.com; b.com" yields " b.com" with a leading space,
        /// which then matches no address. A null value leaves the previous whitelist in place.
        /// </summary>
        private void OnNavigationWhitelistChanged(string newValue) {
            if (newValue != null) {
                m_refNavWhitelist = newValue.Split(';');
            }
        }


        public bool SimulatePhysicalInputsLetters {
            get => (bool) GetValue(SimulatePhysicalInputsLettersProperty);
            set => SetValue(SimulatePhysicalInputsLettersProperty, value);
        }

        public bool SimulatePhysicalInputsModifiers {
            get => (bool) GetValue(SimulatePhysicalInputsModifiersProperty);
            set => SetValue(SimulatePhysicalInputsModifiersProperty, value);
        }

        /// <summary>
        /// Plain settable delegate with no backing dependency property, so it can't be bound or
        /// styled.
        /// </summary>
        public Action InitializeCallback { get; set; }


        public event UrlChangedEventHandler UrlChanged;
        /// <summary>
        /// Sends the current LoadedUrl, so subclasses should update LoadedUrl before calling this.
        /// </summary>
        protected void RaiseUrlChanged() {
            // The null-conditional call means nothing happens when no handler is subscribed; the
            // same holds for the other plain event raisers below.
            UrlChanged?.Invoke(this, new UrlEventArgs {Url = LoadedUrl});
        }
        public event PopupEventHandler DisplayPopup;
        protected void RaiseDisplayPopup(PopupEventArgs e) {
            DisplayPopup?.Invoke(this, e);
        }
        public event LoginEventHandler LoginRequested;
        protected void RaiseLoginRequested() {
            LoginRequested?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler WebEngineCrashed;
        protected void RaiseWebEngineCrashed() {
            WebEngineCrashed?.Invoke(this, new EventArgs());
        }
        public event EventHandler RequestShowKeyboard;
        protected void RaiseRequestShowKeyboard() {
            RequestShowKeyboard?.Invoke(this, new EventArgs());
        }
        public event EventHandler RequestHideKeyboard;
        protected void RaiseRequestHideKeyboard() {
            RequestHideKeyboard?.Invoke(this, new EventArgs());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Separate from the dependency properties above, whose changes don't call this; subclasses
        /// call it for properties that need to notify through INotifyPropertyChanged.
        /// </summary>
        protected void NotifyPropertyChanged(string name) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Routed event wrapper: handlers go into WPF's routed event store instead of a delegate
        /// field, so handlers on ancestor elements can also receive it as it bubbles.
        /// </summary>
        public event ForbiddenNavigationHandler ForbiddenURLRequested {
            add => AddHandler(ForbiddenURLRequestedEvent, value);
            remove => RemoveHandler(ForbiddenURLRequestedEvent, value);
        }

        public static readonly RoutedEvent ForbiddenURLRequestedEvent =
            EventManager.RegisterRoutedEvent("ForbiddenURLRequested", RoutingStrategy.Bubble, typeof(ForbiddenNavigationHandler), typeof(AbstractIFWWebView));

        protected UrlEventArgs RaiseForbiddenURLRequestedEvent(UrlEventArgs args) => RaiseForbiddenURLRequestedEvent(this, args);
        /// <summary>
        /// With a null target nothing is raised and null is returned. Otherwise it stamps the
        /// routed event onto args, which must not be null, and returns the same object, so the
        /// caller can inspect it after raising.
        /// </summary>
        internal static UrlEventArgs RaiseForbiddenURLRequestedEvent(DependencyObject target, UrlEventArgs args) {
            if (target == null) {
                return null;
            }

            args.RoutedEvent = ForbiddenURLRequestedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }


        public event ForbiddenNavigationHandler ForbiddenLinkClicked {
            add => AddHandler(ForbiddenLinkClickedEvent, value);
            remove => RemoveHandler(ForbiddenLinkClickedEvent, value);
        }

        public static readonly RoutedEvent ForbiddenLinkClickedEvent =
            EventManager.RegisterRoutedEvent("ForbiddenLinkClicked", RoutingStrategy.Bubble, typeof(ForbiddenNavigationHandler), typeof(AbstractIFWWebView));

        /// <summary>
        /// Public, unlike the protected URL-requested raiser, so code outside the subclass can
        /// report a forbidden link click on this view.
        /// </summary>
        public UrlEventArgs RaiseForbiddenLinkClickedEvent(UrlEventArgs args) => RaiseForbiddenLinkClickedEvent(this, args);
        internal static UrlEventArgs RaiseForbiddenLinkClickedEvent(DependencyObject target, UrlEventArgs args) {
            if (target == null) {
                return null;
            }

            args.RoutedEvent = ForbiddenLinkClickedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }


        public event UrlChangedEventHandler LinkClicked {
            add => AddHandler(LinkClickedEvent, value);
            remove => RemoveHandler(LinkClickedEvent, value);
        }

        public static readonly RoutedEvent LinkClickedEvent =
            EventManager.RegisterRoutedEvent("LinkClicked", RoutingStrategy.Bubble, typeof(UrlChangedEventHandler), typeof(AbstractIFWWebView));

        /// <summary>
        /// Wraps the raw Uri in a new UrlEventArgs; callers that need to inspect it afterwards use
        /// the returned object.
        /// </summary>
        protected RoutedEventArgs RaiseLinkClickedEvent(Uri url) =>
            RaiseLinkClickedEvent(this, new UrlEventArgs { Url = url });

        /// <summary>
        /// Same null-target and return rules as the forbidden-event raisers; it reuses
        /// UrlChangedEventHandler as the handler type.
        /// </summary>
        internal static RoutedEventArgs RaiseLinkClickedEvent(DependencyObject target, UrlEventArgs args) {
            if (target == null) {
                return null;
            }

            args.RoutedEvent = LinkClickedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        public abstract void InjectClick(Point point, Visual relativeTo);
        /// <summary>
        /// relativeTo defaults to null and scale to false; how each is interpreted is up to the
        /// engine.
        /// </summary>
        public abstract void InjectMouseWheel(Point mousePosition, double deltaX, double deltaY, Visual relativeTo = null, bool scale = false);
        public abstract void LoadUrl(Uri url);
        public abstract void LoadHtml(string html);
        public abstract void InjectMouseDown(Point mousePosition, MouseButton mb, Visual relativeTo);
        public abstract void InjectMouseUp(Point mousePosition, MouseButton mb, Visual relativeTo);
        public abstract void InjectMouseMove(Point mousePosition, Visual relativeTo, bool buttonDown);
        public abstract void InjectJavascript(string js);
        public abstract void InjectObject(string instanceName, object instance);

        public void InjectString(string str) {
        }

        public void InjectKey(Key key) {
        }

        public abstract void InjectKeyDown(Key key, ModifierKeys modifiers);
        public abstract void InjectKeyUp(Key key, ModifierKeys modifiers);
        public abstract void InjectText(char c);
        public abstract void GoBack();
        public abstract void GoForward();
        public abstract void Refresh();
        public abstract void Reload();
        public abstract void Stop();
        public abstract bool CanGoBack();
        public abstract bool CanGoForward();
        public abstract void Login(string username, string password);
        public abstract void ClearCache();
        public abstract void MuteAll(bool mute);
        public abstract void SelectInPopup(int index);
        /// <summary>
        /// Virtual with an empty body, unlike SelectInPopup, so engines without popups need not
        /// override it.
        /// </summary>
        public virtual void ClosePopup() { }
        public abstract void FocusWebView();
        public abstract void Dispose();

        /// <summary>
        /// No-op by default; an engine overrides it to show or hide its own focus visuals.
        /// </summary>
        public virtual void UpdateFocusVisualState(bool isFocusedInContext) { }

        public abstract void Resize(double width, double height);
        public abstract void SetInjectedJSOnDocumentReady(string js);

        /// <summary>
        /// Starts empty, which IsUrlAllowed treats as no restriction.
        /// </summary>
        private string[] m_refNavWhitelist = new string[0];

        /// <summary>
        /// Null URLs are rejected and relative URLs are always accepted. The whitelist allows
        /// everything when the array is null, empty, made only of empty entries, or has "*" as its
        /// first entry ("*" elsewhere is treated as a literal). Otherwise each entry is tried first
        /// against scheme+server+path+query, then against host+port+path+query with leading host
        /// labels removed one at a time.
        /// </summary>
        public bool IsUrlAllowed(Uri url) {
            if (url == null) return false;
            if (!url.IsAbsoluteUri) return true;
            if (m_refNavWhitelist == null || (m_refNavWhitelist.Length > 0 && m_refNavWhitelist[0] == "*") || m_refNavWhitelist.Length == 0
                || m_refNavWhitelist.All(string.IsNullOrEmpty)) return true;

            string address = url.GetComponents(UriComponents.SchemeAndServer | UriComponents.PathAndQuery, UriFormat.UriEscaped);
            string hostAndPath = url.GetComponents(UriComponents.Host | UriComponents.Port | UriComponents.PathAndQuery, UriFormat.UriEscaped);

            foreach (string refNav in m_refNavWhitelist) {
                if (string.IsNullOrEmpty(refNav)) continue;
                if (StartsWithAddress(address, refNav)) return true;

                string candidate = hostAndPath;
                while (true) {
                    if (StartsWithAddress(candidate, refNav)) return true;
                    int dot = candidate.IndexOf('.');
                    int hostEnd = candidate.IndexOfAny(new[] { '/', ':', '?' });
                    if (dot < 0 || (hostEnd >= 0 && dot > hostEnd)) break;
                    candidate = candidate.Substring(dot + 1);
                }
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive prefix test that stops partial host matches: "example.com" matches
        /// "example.com/a" or "example.com:8080", but not "example.community". An entry ending in
        /// '/', '?', '&amp;' or '=' is already a complete prefix, so anything after it is accepted.
        /// The caller skips empty entries, so entry[entry.Length - 1] always has a character to
        /// read.
        /// </summary>
        private static bool StartsWithAddress(string candidate, string entry) {
            if (!candidate.StartsWith(entry, StringComparison.OrdinalIgnoreCase)) return false;
            if (candidate.Length == entry.Length || "/?&=".IndexOf(entry[entry.Length - 1]) >= 0) return true;
            char next = candidate[entry.Length];
            return next == '/' || next == '?' || next == ':';
        }
    }

    /// <summary>
    /// Derives from RoutedEventArgs so one type serves both the routed events and the plain
    /// UrlChanged event.
    /// </summary>
    public class UrlEventArgs : RoutedEventArgs {
        public Uri Url {
            get;
            set;
        }
    }
    /// <summary>
    /// A plain class rather than routed args, because DisplayPopup is an ordinary CLR event.
    /// </summary>
    public class PopupEventArgs {
        public PopupInfos Infos { get; set; }
    }
}
