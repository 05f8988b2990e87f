using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.IO;
using System.Globalization;
using System.Windows.Controls;
using System.Threading;
using SellaNex.Controls.Common;
using CefSharp.Wpf;
using System.Windows.Threading;
using SellaNex.MGRE.Gestures;
using System.Windows.Media.Effects;
using SellaNex.Events;
using SellaNex.Focus;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.WebBrowser
{
    /// <summary>
    /// PART_Content is the only part whose absence stops template setup; every other part is looked
    /// up with an as-cast and stays null when the template lacks it.
    /// </summary>
    [TemplatePart(Name = "PART_EngineContainer", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_UrlTextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Keyboard", Type = typeof(IFWKeyboard))]
    [TemplatePart(Name = "PART_KeyboardOverlay", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ContentLayer", Type = typeof(ContentControl))]
    [TemplatePart(Name = "PART_Content", Type = typeof(FrameworkElement))]
    public class IFWWebControl : ContentControl, IDisposable, Focus.IInputableElement
    {

        #region Fields and accessors

        /// <summary>
        /// The single live engine instance, null until LoadWebEngine succeeds and again after
        /// ReleaseWebEngine; the public navigation and injection methods do nothing while it is
        /// null.
        /// </summary>
        protected AbstractIFWWebView m_refIFWWebView;

        //Allow boundaries
        private double m_refXmax, m_refXmin, m_refYmax, m_refYmin;
        //Current Offset
        private double m_refCurrentX, m_refCurrentY, m_refCurrentScale = 1;

        /// <summary>
        /// Set at the start of OnApplyTemplate; LoadWebEngine returns early until then, so a
        /// WebEngine set before the template exists is first loaded from OnApplyTemplate.
        /// </summary>
        private bool m_isTemplateApplied;
        /// <summary>
        /// Running total of pinch movement in ScaleInteractWithContent, reset at each gesture Begin
        /// and after each injected wheel step.
        /// </summary>
        private double m_refVirtualScroll = 0;

        /// <summary>
        /// Counts rendered frames so CompositionTarget_Rendering pushes the CSS transform at most
        /// every third frame.
        /// </summary>
        private int m_nRenderedFrameCount;
        /// <summary>
        /// Set by the CSS-mode gesture handlers and cleared once the new transform has been sent to
        /// the page.
        /// </summary>
        private bool renderChanged;
        private FrameworkElement m_refContent;
        private IFWKeyboard m_refKeyboard;
        private FrameworkElement m_refKeyboardOverlay;
        private TextBox m_refUrlTextBox;

        private Panel m_refEngineContainer;        
        private ContentControl m_refPopupLayer;
        private ContentControl m_refPopupControl;

        /// <summary>
        /// Targets of the three gesture command handlers, swapped by OnInteractWithContentChanged;
        /// TapHandler is null in interact mode, so taps are then left unhandled.
        /// </summary>
        private ExecutedRoutedEventHandler ScaleTranslateHandler, TapHandler, TranslateHandler;

        /// <summary>
        /// True from a RequestShowKeyboard until the next DelayedHideKeyboard call; it tells a
        /// pending delayed hide whether the page still wants the keyboard.
        /// </summary>
        private bool m_refIsKeyboardOpenForWebEngine;
        /// <summary>
        /// A show request sets this event, which ends the 500 ms wait of a pending delayed hide
        /// early and cancels that hide.
        /// </summary>
        private readonly AutoResetEvent m_refKeyboardResetEvent = new AutoResetEvent(false);

        #endregion

        #region IFWWebControl

        /// <summary>
        /// Makes WPF look up the default style keyed by this control's own type.
        /// </summary>
        static IFWWebControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWWebControl), new FrameworkPropertyMetadata(typeof(IFWWebControl)));
        }

        public IFWWebControl()
        {
            // Binds the standard navigation commands on the control itself, so any element in the
            // template that issues them routes here, with the CanExecute handlers enabling or
            // disabling those elements.
            CommandBindings.Add(new CommandBinding(
                              NavigationCommands.BrowseBack,
                              ExecuteBackward, CanExecuteGoBack));
            CommandBindings.Add(new CommandBinding(
                              NavigationCommands.BrowseForward,
                              ExecuteForward, CanExecuteGoForward));
            CommandBindings.Add(new CommandBinding(
                              NavigationCommands.Refresh,
                              ExecuteRefresh, CanExecuteRefresh));
            CommandBindings.Add(new CommandBinding(
                              NavigationCommands.BrowseStop,
                              ExecuteStopLoading, CanExecuteStopLoading));
            CommandBindings.Add(new CommandBinding(
                              NavigationCommands.BrowseHome,
                              ExecuteGoHome, CanExecuteGoHome));
            CommandBindings.Add(new CommandBinding(
                              NavigationCommands.GoToPage,
                              NavigateToCurrentUrl, CanNavigateToCurrentUrl));

            // Marks the control as a new focus context; InjectString and InjectKey later ask this
            // context which element has focus.
            IFWFocusContext.SetIsNewContext(this, true);
        }

        /// <summary>
        /// A Type, not an instance: LoadWebEngine creates it with Activator.CreateInstance, so it
        /// needs a public parameterless constructor and must derive from AbstractIFWWebView,
        /// otherwise the control goes to the NoWebEngine state.
        /// </summary>
        public Type WebEngine
        {
            get { return (Type)GetValue(WebEngineProperty); }
            set { SetValue(WebEngineProperty, value); }
        }
        public static readonly DependencyProperty WebEngineProperty =
            DependencyProperty.Register("WebEngine", typeof(Type), typeof(IFWWebControl),
            new UIPropertyMetadata(null, OnWebEngineChanged));


        /// <summary>
        /// Written by LoadWebEngine on every load attempt, so a value set from outside is
        /// overwritten on the next load.
        /// </summary>
        public bool IsValidWebEngine
        {
            get { return (bool)GetValue(IsValidWebEngineProperty); }
            set { SetValue(IsValidWebEngineProperty, value); }
        }
        public static readonly DependencyProperty IsValidWebEngineProperty =
            DependencyProperty.Register("IsValidWebEngine", typeof(bool),typeof(IFWWebControl), new UIPropertyMetadata(false));

        /// <summary>
        /// Set true by the view's WebEngineCrashed event and back to false only when an engine
        /// loads successfully.
        /// </summary>
        public bool IsWebEngineCrashed
        {
            get { return (bool)GetValue(IsWebEngineCrashedProperty); }
            private set { SetValue(IsWebEngineCrashedProperty, value); }
        }
        public static readonly DependencyProperty IsWebEngineCrashedProperty =
            DependencyProperty.Register("IsWebEngineCrashed", typeof(bool), typeof(IFWWebControl), new UIPropertyMetadata(false));

        /// <summary>
        /// After a load this is bound one way from the view's IsLoading; its change callback raises
        /// BeginLoading or FinishLoading.
        /// </summary>
        public bool IsLoading
        {
            get { return (bool) GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof (bool), typeof(IFWWebControl), new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsLoadingChanged)));

        public event RoutedEventHandler BeginLoading
        {
            add { AddHandler(BeginLoadingEvent, value); }
            remove { RemoveHandler(BeginLoadingEvent, value); }
        }
        public static readonly RoutedEvent BeginLoadingEvent =
            EventManager.RegisterRoutedEvent("BeginLoading", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWWebControl));

        protected RoutedEventArgs RaiseBeginLoadingEvent()
        {
            return RaiseBeginLoadingEvent(this);
        }

        /// <summary>
        /// Returns null for a null target, otherwise the raised args so a caller can inspect
        /// whether a handler marked them handled.
        /// </summary>
        internal static RoutedEventArgs RaiseBeginLoadingEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }
            RoutedEventArgs refRoutedEventArgs = new RoutedEventArgs {RoutedEvent = BeginLoadingEvent};
            IFWRoutedEventHelper.RaiseEvent(target, refRoutedEventArgs);
            return refRoutedEventArgs;
        }


        public event RoutedEventHandler FinishLoading
        {
            add { AddHandler(FinishLoadingEvent, value); }
            remove { RemoveHandler(FinishLoadingEvent, value); }
        }
        public static readonly RoutedEvent FinishLoadingEvent =
            EventManager.RegisterRoutedEvent("FinishLoading", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWWebControl));

        protected RoutedEventArgs RaiseFinishLoadingEvent()
        {
            return RaiseFinishLoadingEvent(this);
        }

        /// <summary>
        /// Same pattern as RaiseBeginLoadingEvent: null target gives null, otherwise the raised
        /// args are returned.
        /// </summary>
        internal static RoutedEventArgs RaiseFinishLoadingEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }
            RoutedEventArgs refRoutedEventArgs = new RoutedEventArgs { RoutedEvent = FinishLoadingEvent };
            IFWRoutedEventHelper.RaiseEvent(target, refRoutedEventArgs);
            return refRoutedEventArgs;
        }

        /// <summary>
        /// False means gestures pan and zoom the rendered content and taps become clicks; true
        /// means gestures are forwarded to the page as mouse moves, button presses and wheel steps.
        /// </summary>
        public bool InteractWithContent
        {
            get { return (bool)GetValue(InteractWithContentProperty); }
            set { SetValue(InteractWithContentProperty, value); }
        }
        public static readonly DependencyProperty InteractWithContentProperty =
            DependencyProperty.Register("InteractWithContent", typeof(bool), typeof(IFWWebControl), new UIPropertyMetadata(false,new PropertyChangedCallback(OnInteractWithContentChanged)));


        /// <summary>
        /// Bound from the view's RenderWidth after a load and 0 before; OnWebView_DisplayPopup
        /// divides by it to turn page coordinates into control coordinates.
        /// </summary>
        public double ActualRenderWidth
        {
            get { return (double)GetValue(ActualRenderWidthProperty); }
            set { SetValue(ActualRenderWidthProperty, value); }
        }
        public static readonly DependencyProperty ActualRenderWidthProperty =
            DependencyProperty.Register("ActualRenderWidth", typeof(double), typeof(IFWWebControl), new UIPropertyMetadata(0.0));



        /// <summary>
        /// Bound from the view's RenderHeight; the vertical counterpart used for popup placement.
        /// </summary>
        public double ActualRenderHeight
        {
            get { return (double)GetValue(ActualRenderHeightProperty); }
            set { SetValue(ActualRenderHeightProperty, value); }
        }
        public static readonly DependencyProperty ActualRenderHeightProperty =
            DependencyProperty.Register("ActualRenderHeight", typeof(double), typeof(IFWWebControl), new UIPropertyMetadata(0.0));


        /// <summary>
        /// Requested page width, 1024 by default; copied to the view on load and applied through
        /// Resize only while UseCustomRenderSize is true.
        /// </summary>
        public double RenderWidth
        {
            get { return (double)GetValue(RenderWidthProperty); }
            set { SetValue(RenderWidthProperty, value); }
        }
        public static readonly DependencyProperty RenderWidthProperty =
                    DependencyProperty.Register("RenderWidth", typeof(double), typeof(IFWWebControl),
                    new UIPropertyMetadata(1024.0, OnRenderWidthChanged));
        

        /// <summary>
        /// Requested page height, 768 by default; handled like RenderWidth.
        /// </summary>
        public double RenderHeight
        {
            get { return (double)GetValue(RenderHeightProperty); }
            set { SetValue(RenderHeightProperty, value); }
        }
        public static readonly DependencyProperty RenderHeightProperty =
                     DependencyProperty.Register("RenderHeight", typeof(double), typeof(IFWWebControl),
                     new UIPropertyMetadata(768.0, OnRenderHeightChanged));

        /// <summary>
        /// True makes the view render at RenderWidth by RenderHeight; false lets it size from
        /// layout again.
        /// </summary>
        public bool UseCustomRenderSize
        {
            get { return (bool)GetValue(UseCustomRenderSizeProperty); }
            set { SetValue(UseCustomRenderSizeProperty, value); }
        }
        public static readonly DependencyProperty UseCustomRenderSizeProperty =
           DependencyProperty.Register("UseCustomRenderSize", typeof(bool), typeof(IFWWebControl),
           new UIPropertyMetadata(false, OnUseCustomRenderSizeChanged));


        /// <summary>
        /// Changing this in either direction resets the zoom and pan, and subscribes or
        /// unsubscribes the per-frame rendering handler.
        /// </summary>
        public bool UseCssTransform
        {
            get { return (bool)GetValue(UseCssTransformProperty); }
            set { SetValue(UseCssTransformProperty, value); }
        }
        public static readonly DependencyProperty UseCssTransformProperty =
           DependencyProperty.Register("UseCssTransform", typeof(bool), typeof(IFWWebControl),
           new UIPropertyMetadata(false, OnUseCssTransformChanged));



        /// <summary>
        /// Opening only changes the visual state and raises KeyboardStateChanged while
        /// AllowKeyboard is true; closing always does both.
        /// </summary>
        public bool IsKeyboardOpen
        {
            get { return (bool) GetValue(IsKeyboardOpenProperty); }
            set { SetValue(IsKeyboardOpenProperty, value); }
        }
        public static readonly DependencyProperty IsKeyboardOpenProperty =
            DependencyProperty.Register("IsKeyboardOpen", typeof (bool), typeof(IFWWebControl), new UIPropertyMetadata(false, OnIsKeyboardOpenChanged));

        /// <summary>
        /// Raised from OnIsKeyboardOpenChanged and OnAllowKeyboardChanged, bubbling from this
        /// control.
        /// </summary>
        public event RoutedEventHandler KeyboardStateChanged
        {
            add { AddHandler(KeyboardStateChangedEvent, value); }
            remove { RemoveHandler(KeyboardStateChangedEvent, value); }
        }
        public static readonly RoutedEvent KeyboardStateChangedEvent =
            EventManager.RegisterRoutedEvent("KeyboardStateChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof(IFWWebControl));

        protected RoutedEventArgs RaiseKeyboardStateChangedEvent()
        {
            return RaiseKeyboardStateChangedEvent(this);
        }

        internal static RoutedEventArgs RaiseKeyboardStateChangedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }
            RoutedEventArgs refRoutedEventArgs = new RoutedEventArgs { RoutedEvent = KeyboardStateChangedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, refRoutedEventArgs);
            return refRoutedEventArgs;
        }


        /// <summary>
        /// Besides switching visual states, a true value makes UpdateBoundaries subtract the
        /// keyboard overlay height from the lowest allowed Y offset.
        /// </summary>
        public bool IsUrlBarVisible
        {
            get { return (bool) GetValue(IsUrlBarVisibleProperty); }
            set { SetValue(IsUrlBarVisibleProperty, value); }
        }
        public static readonly DependencyProperty IsUrlBarVisibleProperty =
            DependencyProperty.Register("IsUrlBarVisible", typeof (bool), typeof(IFWWebControl), new UIPropertyMetadata(true, OnIsUrlBarVisibleChanged));





        /// <summary>
        /// Used by LoadWebEngine when CurrentUrl is null and by the BrowseHome command.
        /// </summary>
        public Uri Home
        {
            get { return (Uri)GetValue(HomeProperty); }
            set { SetValue(HomeProperty, value); }
        }
        public static readonly DependencyProperty HomeProperty =
            DependencyProperty.Register("Home", typeof(Uri), typeof(IFWWebControl), new UIPropertyMetadata(new Uri("http://www.google.com")));


        /// <summary>
        /// Written by Navigate and by the view's UrlChanged event; setting it does not navigate by
        /// itself, it only raises CurrentUrlChanged and clears the popup layer.
        /// </summary>
        public Uri CurrentUrl
        {
            get { return (Uri)GetValue(CurrentUrlProperty); }
            set { SetValue(CurrentUrlProperty, value); }
        }
        public static readonly DependencyProperty CurrentUrlProperty = DependencyProperty.Register("CurrentUrl", typeof(Uri), typeof(IFWWebControl), new FrameworkPropertyMetadata(null, OnCurrentUrlChanged));

        private static void OnCurrentUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refWebControl = (IFWWebControl)d;
            var oldValue = (Uri)e.OldValue;
            var value = refWebControl.CurrentUrl;
            refWebControl.OnCurrentUrlChanged(oldValue, value);
        }

        /// <summary>
        /// Overrides should call the base version, or CurrentUrlChanged is no longer raised and a
        /// shown popup view model stays open after the URL changes.
        /// </summary>
        protected virtual void OnCurrentUrlChanged(Uri oldCurrentUrl, Uri newCurrentUrl)
        {
            RaiseCurrentUrlChangedEvent(oldCurrentUrl, newCurrentUrl);

            UpdatePopupState(null);
        }



        /// <summary>
        /// Copied into the view on load and on every change.
        /// </summary>
        public bool IsNavigationAllowed
        {
            get { return (bool)GetValue(IsNavigationAllowedProperty); }
            set { SetValue(IsNavigationAllowedProperty, value); }
        }
        public static readonly DependencyProperty IsNavigationAllowedProperty =
            DependencyProperty.Register("IsNavigationAllowed", typeof(bool), typeof(IFWWebControl), new UIPropertyMetadata(true, OnIsNavigationAllowedChanged));


        /// <summary>
        /// Read only in ScaleTranslateContainer, so it affects pinch zoom in container mode and
        /// nothing in interact mode.
        /// </summary>
        public bool AllowZoom
        {
            get { return (bool)GetValue(AllowZoomProperty); }
            set { SetValue(AllowZoomProperty, value); }
        }
        public static readonly DependencyProperty AllowZoomProperty =
            DependencyProperty.Register("AllowZoom", typeof(bool), typeof(IFWWebControl), new UIPropertyMetadata(true));

        /// <summary>
        /// An integer percentage, 100 by default, bound one way into the view's ZoomFactor property
        /// on load.
        /// </summary>
        public int ZoomFactor
        {
            get { return (int)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }
        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof(int), typeof(IFWWebControl), new UIPropertyMetadata(100));


        /// <summary>
        /// Gates both forwarded mouse wheel input and the scrolling produced when a pan hits the
        /// transform boundaries.
        /// </summary>
        public bool AllowScroll
        {
            get { return (bool)GetValue(AllowScrollProperty); }
            set { SetValue(AllowScrollProperty, value); }
        }
        public static readonly DependencyProperty AllowScrollProperty =
            DependencyProperty.Register("AllowScroll", typeof(bool), typeof(IFWWebControl), new UIPropertyMetadata(true));




        /// <summary>
        /// Only read in OnApplyTemplate, so changing it later neither adds nor removes the keyboard
        /// button handlers.
        /// </summary>
        public bool AreKeyboardEventsManaged
        {
            get { return (bool)GetValue(AreKeyboardEventsManagedProperty); }
            set { SetValue(AreKeyboardEventsManagedProperty, value); }
        }
        public static readonly DependencyProperty AreKeyboardEventsManagedProperty =
                    DependencyProperty.Register("AreKeyboardEventsManaged", typeof(bool), typeof(IFWWebControl), new UIPropertyMetadata(true));


        /// <summary>
        /// While false, opening the keyboard changes the property but not the visual state.
        /// </summary>
        public bool AllowKeyboard
        {
            get { return (bool)GetValue(AllowKeyboardProperty); }
            set { SetValue(AllowKeyboardProperty, value); }
        }
        public static readonly DependencyProperty AllowKeyboardProperty =
            DependencyProperty.Register("AllowKeyboard", typeof(bool), typeof(IFWWebControl), new UIPropertyMetadata(true, OnAllowKeyboardChanged));

       

        public bool UseInternalKeyboard
        {
            get { return (bool)GetValue(UseInternalKeyboardProperty); }
            set { SetValue(UseInternalKeyboardProperty, value); }
        }
        public static readonly DependencyProperty UseInternalKeyboardProperty =
            DependencyProperty.Register("UseInternalKeyboard", typeof(bool), typeof(IFWWebControl), new UIPropertyMetadata(true));



        /// <summary>
        /// Bound OneWayToSource on load, so this control's value is pushed into the view's
        /// NavigationWhitelist and changes made on the view side do not come back.
        /// </summary>
        public String NavigationWhitelist
        {
            get { return (string)GetValue(NavigationWhitelistProperty); }
            set { SetValue(NavigationWhitelistProperty, value); }
        }
        public static readonly DependencyProperty NavigationWhitelistProperty =
            DependencyProperty.Register("NavigationWhitelist", typeof(string), typeof(IFWWebControl), new PropertyMetadata("Navigation is not allowed."));



        /// <summary>
        /// The view binds its own IsTransparent to this property on load; the virtual hook below is
        /// empty and exists for subclasses.
        /// </summary>
        public bool IsTransparent
        {
            get { return (bool)GetValue(IsTransparentProperty); }
            set { SetValue(IsTransparentProperty, value); }
        }
        public static readonly DependencyProperty IsTransparentProperty =
            DependencyProperty.Register("IsTransparent", typeof(bool), typeof(IFWWebControl), new PropertyMetadata(false, OnIsTransparentChanged));

        private static void OnIsTransparentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnIsTransparentChanged((bool)e.NewValue);
        }
        protected virtual void OnIsTransparentChanged(bool newValue) { }

        /// <summary>
        /// Top raises the highest allowed Y offset and Bottom lowers the lowest one; a change also
        /// shifts the popup layer up by half of Bottom.
        /// </summary>
        public Thickness TranslateBoundaries
        {
            get { return (Thickness)GetValue(TranslateBoundariesProperty); }
            set { SetValue(TranslateBoundariesProperty, value); }
        }
        public static readonly DependencyProperty TranslateBoundariesProperty = DependencyProperty.Register("TranslateBoundaries", typeof(Thickness), typeof(IFWWebControl), new UIPropertyMetadata(new Thickness(), OnTranslateBoundariesChanged));


        /// <summary>
        /// When false, select popups from the engine are closed but never shown.
        /// </summary>
        public bool AllowForms
        {
            get { return (bool)GetValue(AllowFormsProperty); }
            set { SetValue(AllowFormsProperty, value); }
        }
        public static readonly DependencyProperty AllowFormsProperty =
            DependencyProperty.Register("AllowForms", typeof(bool), typeof(IFWWebControl), new PropertyMetadata(true));


        public bool SimulatePhysicalInputsLetters
        {
            get { return (bool)GetValue(SimulatePhysicalInputsLettersProperty); }
            set { SetValue(SimulatePhysicalInputsLettersProperty, value); }
        }

        private static void OnSimulatePhysicalInputsLettersChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnSimulatePhysicalInputsLettersChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Forwards the flag to the current view; LoadWebEngine copies it again into every newly
        /// created view.
        /// </summary>
        protected virtual void OnSimulatePhysicalInputsLettersChanged(bool newValue)
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.SimulatePhysicalInputsLetters = newValue;
            }
        }
        public static readonly DependencyProperty SimulatePhysicalInputsLettersProperty =
            DependencyProperty.Register("SimulatePhysicalInputsLetters", typeof(bool), typeof(IFWWebControl), new PropertyMetadata(false, OnSimulatePhysicalInputsLettersChanged));

        public bool SimulatePhysicalInputsModifiers
        {
            get { return (bool)GetValue(SimulatePhysicalInputsModifiersProperty); }
            set { SetValue(SimulatePhysicalInputsModifiersProperty, value); }
        }

        private static void OnSimulatePhysicalInputsModifiersChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnSimulatePhysicalInputsModifiersChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Forwards the flag to the current view; LoadWebEngine also copies it on load.
        /// </summary>
        protected virtual void OnSimulatePhysicalInputsModifiersChanged(bool newValue)
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.SimulatePhysicalInputsModifiers = newValue;
            }
        }
        public static readonly DependencyProperty SimulatePhysicalInputsModifiersProperty =
            DependencyProperty.Register("SimulatePhysicalInputsModifiers", typeof(bool), typeof(IFWWebControl), new PropertyMetadata(false, OnSimulatePhysicalInputsModifiersChanged));

        /// <summary>
        /// Shows a login view model in the popup layer; the lambda given to it reads the
        /// credentials back from m_refCurrentPopup rather than from its parameter, so it does
        /// nothing once the popup has been replaced or cleared, for example by a URL change.
        /// </summary>
        private void OnWebView_LoginRequested(object sender, EventArgs e)
        {
            UpdatePopupState(new LoginInfosVM(param =>
            {

                var refLoginInfos = m_refCurrentPopup as LoginInfosVM;

                if (m_refIFWWebView != null && refLoginInfos != null)
                {
                    m_refIFWWebView.Login(refLoginInfos.Username, refLoginInfos.Password);
                    m_refCurrentPopup = null;
                    m_refPopupLayer.Content = null;
                    // Unlike UpdatePopupState, which uses NoPopup, this path leaves the popup
                    // state group in the None state.
                    VisualStateManager.GoToState(this, "None", false);
                }
            }, null));

        }

        #endregion

        #region Template

        public override void OnApplyTemplate()
        {
            // Set before anything else so the LoadWebEngine call below is allowed to run.
            m_isTemplateApplied = true;
            base.OnApplyTemplate();

            // Without PART_Content nothing is wired: no engine is loaded, no gesture bindings,
            // keyboard or popup parts are set up.
            m_refContent = GetTemplateChild("PART_Content") as FrameworkElement;
            if (m_refContent == null)
            {
                Console.WriteLine("IFWWebControl : Something went very bad... Where the web engine is supposed to be rendered ?");
                return;
            }

            // Keeps the pan offset in proportion when the content area is resized.
            m_refContent.SizeChanged += OnWebEngineContainerSizeChanged;

            // Loads the engine for a WebEngine value that was set before the template existed and
            // was therefore skipped at that time.
            LoadWebEngine();

            // Gesture commands are bound on PART_Content; manipulation must be enabled and the
            // gesture manager told to handle the element for those commands to be raised.
            AddCommandBindings(m_refContent);

            m_refContent.IsManipulationEnabled = true;
            MultitouchGestureManager.SetAreGesturesManaged(m_refContent, true);

            m_refKeyboardOverlay = GetTemplateChild("PART_KeyboardOverlay") as FrameworkElement;
            if (m_refKeyboardOverlay != null)
            {
                m_refKeyboardOverlay.SizeChanged += OnKeyboardOverlaySizeChanged;
            }

            // The on-screen keyboard's key events are only handled here when
            // AreKeyboardEventsManaged is true at this moment.
            m_refKeyboard = GetTemplateChild("PART_Keyboard") as IFWKeyboard;
            if (m_refKeyboard != null && AreKeyboardEventsManaged)
            {
                m_refKeyboard.AddHandler(IFWKeyboardInputButton.SendKeyEvent, new RoutedEventHandler(InputButtonSendKey));
                m_refKeyboard.AddHandler(IFWKeyboardSystemButton.SendKeyEvent, new RoutedEventHandler(SystemButtonSendKey));
            }

            m_refEngineContainer = GetTemplateChild("PART_EngineContainer") as Panel;


            m_refPopupLayer = GetTemplateChild("PART_PopupLayer") as ContentControl;

            m_refUrlTextBox = GetTemplateChild("PART_UrlTextBox") as TextBox;

            // Brings the template into the keyboard state that matches the current property value,
            // without animation, since a change made before the template existed had no states to
            // go to.
            VisualStateManager.GoToState(this, IsKeyboardOpen ? "KeyboardOpen" : "KeyboardClosed", false);
        }

        /// <summary>
        /// Binds each gesture command to a fixed dispatcher method that forwards to a swappable
        /// delegate, so switching InteractWithContent never has to rebind commands.
        /// </summary>
        private void AddCommandBindings(FrameworkElement control)
        {
            CommandBinding refCommandBinding = new CommandBinding(MultitouchGestureCommands.Tap, CommandTapHandler);
            control.CommandBindings.Add(refCommandBinding);

            refCommandBinding = new CommandBinding(MultitouchGestureCommands.TranslateScale, CommandTranslateScaleHandler);
            control.CommandBindings.Add(refCommandBinding);

            refCommandBinding = new CommandBinding(MultitouchGestureCommands.Translate, CommandTranslateHandler);
            control.CommandBindings.Add(refCommandBinding);
        }

        #endregion

        #region Events Handlers

        private void OnWebEngineContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any open select popup is closed because its position was computed for the old size.
            ClosePopup();
            // A scale below 1 is reset to the neutral transform through ApplyTransform.
            if (m_refCurrentScale < 1)
            {
                ApplyTransform(0.0, 0.0);
                return;
            }
            // The first layout pass, with a previous height of 0, is skipped so the ratio is never
            // a division by zero.
            if (e.PreviousSize.Height != 0.0)
            {
                // Offsets scale with the height ratio: going from 600 to 300 pixels high turns an
                // offset of (-200, -100) into (-100, -50), while the zoom stays at
                // m_refCurrentScale.
                double ratio = e.NewSize.Height / e.PreviousSize.Height;

                Matrix value = m_refContent.RenderTransform.Value;
                var x = value.OffsetX * ratio;
                var y = value.OffsetY * ratio;

                // NaN offsets are reset to 0 so the new matrix is always usable.
                if (double.IsNaN(x))
                {
                    x = 0;
                }
                if (double.IsNaN(y))
                {
                    y = 0;
                }

                MatrixTransform transform = new MatrixTransform(m_refCurrentScale, 0, 0, m_refCurrentScale, x, y);
                m_refContent.RenderTransform = transform;
            }
        }

        /// <summary>
        /// Recomputes the boundaries for the new overlay height and pulls the content back down if
        /// it is now scrolled above the lowest allowed Y offset.
        /// </summary>
        private void OnKeyboardOverlaySizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBoundaries(m_refIFWWebView);
            if (m_refContent != null)
            {
                var previous = m_refContent.RenderTransform;
                // Example: with a 300 pixel overlay open the minimum is -300; when the overlay
                // shrinks to 0 the minimum becomes 0 and an offset of -250 is clamped to 0.
                if (previous.Value.OffsetY < m_refYmin)
                {
                    MatrixTransform transform = new MatrixTransform(previous.Value.M11, previous.Value.M12, previous.Value.M21, previous.Value.M22, previous.Value.OffsetX, m_refYmin);
                    m_refContent.RenderTransform = transform;
                }
            }
        }


        /// <summary>
        /// Replaces the current engine with a new instance of WebEngine, or goes to the NoWebEngine
        /// state when none can be created, then syncs properties, bindings and event handlers and
        /// navigates.
        /// </summary>
        private void LoadWebEngine()
        {
            if (!m_isTemplateApplied)
            {
                return;
            }
            // The previous view is released first, so its handlers are detached and it is disposed
            // before a new one takes its place.
            if (m_refIFWWebView != null)
            {
                ReleaseWebEngine();
            }
            if (WebEngine != null)
            {
                try
                {
                    // Creation errors are logged and leave the field null; a type that is not an
                    // AbstractIFWWebView also ends with null because of the as-cast.
                    m_refIFWWebView = Activator.CreateInstance(WebEngine) as AbstractIFWWebView;
                }
                catch (Exception refException)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Unable to create Web View", refException, IFWLogPriority.High);
                }
            }
            // Reached with a null WebEngine too, which is how setting WebEngine to null unloads
            // the engine.
            if (m_refIFWWebView == null)
            {
                Content = null;
                IsValidWebEngine = false;
                VisualStateManager.GoToState(this, "NoWebEngine", true);
                Console.WriteLine("No web view found...");
                return;
            }

            // The view is given the virtual InitializeWebEngineOverride hook; it is invoked by the
            // view, not by this class.
            m_refIFWWebView.InitializeCallback = InitializeWebEngineOverride;

            Content = m_refIFWWebView;
            VisualStateManager.GoToState(this, "WebEngineOk", true);
            IsWebEngineCrashed = false;
            // After marking the engine valid, the gesture delegates are installed from the current
            // InteractWithContent value; this call is needed because the default false never fires
            // the property callback, which would leave all three delegates null.
            IsValidWebEngine = true;

            //Init
            OnInteractWithContentChanged(InteractWithContent);
            m_refIFWWebView.UseCustomRenderSize = UseCustomRenderSize;
            m_refIFWWebView.IsNavigationAllowed = IsNavigationAllowed;
            m_refIFWWebView.RenderHeight = RenderHeight;
            m_refIFWWebView.RenderWidth = RenderWidth;
            

            m_refIFWWebView.Focusable = true;
            m_refIFWWebView.SimulatePhysicalInputsLetters = SimulatePhysicalInputsLetters;
            m_refIFWWebView.SimulatePhysicalInputsModifiers = SimulatePhysicalInputsModifiers;

            // Bindings from the view: its render size feeds ActualRenderWidth and
            // ActualRenderHeight, and its IsLoading feeds this control's IsLoading.
            Binding refBinding = new Binding
                {
                    Path = new PropertyPath("RenderWidth"),
                    Source = m_refIFWWebView
                };
            SetBinding(ActualRenderWidthProperty, refBinding);

            refBinding = new Binding
                {
                    Path = new PropertyPath("RenderHeight"),
                    Source = m_refIFWWebView
                };
            SetBinding(ActualRenderHeightProperty, refBinding);

            refBinding = new Binding
                {
                    Path = new PropertyPath("IsLoading"),
                    Source = m_refIFWWebView
                };
            SetBinding(IsLoadingProperty, refBinding);

            // OneWayToSource: the control's NavigationWhitelist value flows into the view.
            refBinding = new Binding
            {
                Path = new PropertyPath("NavigationWhitelist"),
                Source = m_refIFWWebView,
                Mode = BindingMode.OneWayToSource
            };
            SetBinding(NavigationWhitelistProperty, refBinding);

            // Bindings set on the view with this control as source, so IsTransparent and
            // ZoomFactor flow from the control into the view.
            refBinding = new Binding
              {
                  Path = new PropertyPath("IsTransparent"),
                  Source = this
              };
            m_refIFWWebView.SetBinding(AbstractIFWWebView.IsTransparentProperty, refBinding);

            refBinding = new Binding
            {
                Path = new PropertyPath("ZoomFactor"),
                Source = this
            };

            m_refIFWWebView.SetBinding(AbstractIFWWebView.ZoomFactorProperty, refBinding); 

            // Preview mouse and keyboard events are intercepted before the view handles them and
            // re-injected into the engine by the handlers below; ReleaseWebEngine removes each of
            // these subscriptions.
            m_refIFWWebView.PreviewMouseDown += OnWebView_MouseDown;
            m_refIFWWebView.PreviewMouseMove += OnWebView_MouseMove;
            m_refIFWWebView.PreviewMouseUp += OnWebView_MouseUp;
            m_refIFWWebView.PreviewKeyDown += OnWebView_KeyDown;
            m_refIFWWebView.PreviewKeyUp += OnWebView_KeyUp;
            m_refIFWWebView.PreviewTextInput += OnWebView_TextInput;
            m_refIFWWebView.RequestShowKeyboard += OnWebView_RequestShowKeyboard;
            m_refIFWWebView.RequestHideKeyboard += OnWebView_RequestHideKeyboard;
            m_refIFWWebView.WebEngineCrashed += OnWebView_WebEngineCrashed;

            m_refIFWWebView.DisplayPopup += OnWebView_DisplayPopup;

            m_refIFWWebView.UrlChanged += OnWebView_UrlChanged;
            m_refIFWWebView.LoginRequested += OnWebView_LoginRequested;

            m_refIFWWebView.PropertyChanged += OnWebView_PropertyChanged;

            // The new view becomes the focused element of this control's focus context, so
            // InjectString and InjectKey send input to it.
            IFWFocusContext.SetIsFocusedInContext(m_refIFWWebView);
            // With no URL yet the view starts at Home; Navigate then sets CurrentUrl again to the
            // possibly rewritten address.
            if (CurrentUrl == null)
            {
                CurrentUrl = Home;
            }
            Navigate(CurrentUrl);
            // Boundaries are computed from the view's current actual size at load time.
            UpdateBoundaries(m_refIFWWebView);
        }

        /// <summary>
        /// Only IsResponsive changes are mapped to visual states; every other property change is
        /// ignored.
        /// </summary>
        private void OnWebView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsResponsive")
            {
                if (m_refIFWWebView.IsResponsive)
                {
                    VisualStateManager.GoToState(this, "Responsive", false);
                }
                else
                {
                    VisualStateManager.GoToState(this, "NotResponsive", false);
                }
            }
        }

        /// <summary>
        /// Shows the engine's select popup as a ContentControl positioned under the field in page
        /// coordinates scaled to the control's size.
        /// </summary>
        private void OnWebView_DisplayPopup(object sender, PopupEventArgs e)
        {
            // Closing first keeps at most one select popup open; with AllowForms false the method
            // stops right after this close.
            ClosePopup();

            if (!AllowForms)
                return;

            // The on-screen keyboard is closed so it does not cover the popup, and the engine's
            // keyboard request is forgotten.
            IsKeyboardOpen = false;
            m_refIsKeyboardOpenForWebEngine = false;


            m_refPopupControl = new ContentControl();
            m_refPopupControl.Content = e.Infos;

            //Place popUp at good location
            try
            {
                // Page to control scaling: with a 1024 pixel page shown 512 pixels wide, a field
                // whose bottom-left corner is at (200, 300) in page pixels gives a margin of (100,
                // 150).
                var x = e.Infos.Location.BottomLeft.X * ActualWidth / ActualRenderWidth;
                var y = e.Infos.Location.BottomLeft.Y * ActualHeight / ActualRenderHeight;

                m_refPopupControl.Margin = new Thickness(x, y, 0, 0);
                Rect loc = e.Infos.Location;
                // The popup is at least 200 pixels wide, or the field's scaled width when that is
                // larger.
                var width = Math.Max(loc.Width * this.ActualWidth / ActualRenderWidth, 200);

                m_refPopupControl.MinWidth = width;
                m_refPopupControl.HorizontalAlignment = HorizontalAlignment.Left;
            }
            catch (Exception)
            {
                // Ignored
            }

            // If any placement step above threw, the popup is still added here with its default
            // placement.
            m_refEngineContainer.Children.Add(m_refPopupControl);

            // Selecting an item in the popup reaches Infos_ItemSelected.
            e.Infos.ItemSelected += Infos_ItemSelected;
        }

        /// <summary>
        /// Passes the item index back to the engine, then removes the popup and tells the engine it
        /// is closed.
        /// </summary>
        private void Infos_ItemSelected(object sender, PopupItemEventArgs e)
        {
            m_refIFWWebView.SelectInPopup(e.Item.Index);
            ClosePopup();
        }

        /// <summary>
        /// Only the flag and visual state change; the view stays loaded, and LoadWebEngine is what
        /// clears the flag.
        /// </summary>
        private void OnWebView_WebEngineCrashed(object sender, EventArgs e)
        {
            IsWebEngineCrashed = true;
            VisualStateManager.GoToState(this, "WebEngineCrashed", true);
        }

        /// <summary>
        /// Passing false means the hide only happens if the page opened the keyboard and no load is
        /// in progress.
        /// </summary>
        private void OnWebView_RequestHideKeyboard(object sender, EventArgs e)
        {
            DelayedHideKeyboard(false);
        }

        /// <summary>
        /// Hides the keyboard after a 500 ms grace period unless a show request arrives meanwhile;
        /// the wait runs on a thread pool thread and the hide itself runs back on the dispatcher.
        /// </summary>
        private void DelayedHideKeyboard(bool ignoreWebEngineState)
        {
            // With ignoreWebEngineState true, as from OnIsLoadingChanged, the hide is scheduled
            // regardless of who opened the keyboard.
            if (ignoreWebEngineState || (m_refIsKeyboardOpenForWebEngine && !IsLoading))
            {
                Action action = () =>
                {
                    m_refKeyboardResetEvent.Reset();
                    // Returns true as soon as OnWebView_RequestShowKeyboard sets the event: a hide
                    // at 0 ms followed by a show at 200 ms ends the wait early and keeps the
                    // keyboard open.
                    var wasInterrupted = m_refKeyboardResetEvent.WaitOne(500);
                    if (!wasInterrupted && m_refIFWWebView != null && !m_refIsKeyboardOpenForWebEngine)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Re-checked on the UI thread because loading or a new show request
                            // may have started during the wait.
                            if (!IsLoading && !m_refIsKeyboardOpenForWebEngine)
                            {
                                IsKeyboardOpen = false;
                            }
                        }));
                    }
                };
                // Delegate BeginInvoke queues the action on a thread pool thread, so the caller
                // never blocks for the 500 ms.
                action.BeginInvoke(null, null);
            }
            // Cleared synchronously, before the background wait ends, so the background check sees
            // true only if a new show request arrived in between.
            m_refIsKeyboardOpenForWebEngine = false;
        }

        private void OnWebView_RequestShowKeyboard(object sender, EventArgs e)
        {
            // Setting the flag and the event before opening lets any pending delayed hide see that
            // the keyboard is wanted again.
            m_refIsKeyboardOpenForWebEngine = true;
            m_refKeyboardResetEvent.Set();
            
            IsKeyboardOpen = true;
        }
        /// <summary>
        /// Empty hook for subclasses, passed to each new view as its InitializeCallback.
        /// </summary>
        protected virtual void InitializeWebEngineOverride() { }

        /// <summary>
        /// Undoes LoadWebEngine: removes each event subscription added there, disposes the view and
        /// clears Content; the bindings made there are replaced by the next load.
        /// </summary>
        private void ReleaseWebEngine()
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.PreviewMouseDown -= OnWebView_MouseDown;
                m_refIFWWebView.PreviewMouseMove -= OnWebView_MouseMove;
                m_refIFWWebView.PreviewMouseUp -= OnWebView_MouseUp;
                m_refIFWWebView.PreviewKeyDown -= OnWebView_KeyDown;
                m_refIFWWebView.PreviewKeyUp -= OnWebView_KeyUp;
                m_refIFWWebView.PreviewTextInput -= OnWebView_TextInput;

                m_refIFWWebView.UrlChanged -= OnWebView_UrlChanged;
                m_refIFWWebView.LoginRequested -= OnWebView_LoginRequested;

                m_refIFWWebView.RequestShowKeyboard -= OnWebView_RequestShowKeyboard;
                m_refIFWWebView.RequestHideKeyboard -= OnWebView_RequestHideKeyboard;
                m_refIFWWebView.WebEngineCrashed -= OnWebView_WebEngineCrashed;

                m_refIFWWebView.DisplayPopup -= OnWebView_DisplayPopup;

                m_refIFWWebView.PropertyChanged -= OnWebView_PropertyChanged;

                m_refIFWWebView.Dispose();
                m_refIFWWebView = null;
                Content = null;

            }
        }

        #endregion

        #region Command binding

        /// <summary>
        /// Dispatches the Tap command to the delegate chosen by InteractWithContent; the delegate
        /// is copied to a local first so a concurrent swap to null cannot break the call.
        /// </summary>
        public virtual void CommandTapHandler(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            var handler = TapHandler;
            if (handler != null)
            {
                handler(sender, eventArgs);
            }
        }



        /// <summary>
        /// Dispatches the TranslateScale command to the current delegate, either the content zoom
        /// or the pinch-to-wheel handler.
        /// </summary>
        public virtual void CommandTranslateScaleHandler(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            var handler = ScaleTranslateHandler;
            if (handler != null)
            {
                handler(sender, eventArgs);
            }
        }



        /// <summary>
        /// Dispatches the Translate command to the current delegate, either the content pan or the
        /// drag-to-mouse handler.
        /// </summary>
        public virtual void CommandTranslateHandler(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            var handler = TranslateHandler;
            if (handler != null)
            {
                handler(sender, eventArgs);
            }
        }
        
        #endregion

        #region Navigation commands

        private void ExecuteBackward(object sender, ExecutedRoutedEventArgs e)
        {
            GoBack();
        }

        public bool CanGoBack()
        {
            return m_refIFWWebView != null && m_refIFWWebView.CanGoBack();
        }

        /// <summary>
        /// Without a view CanExecute is left at its default of false.
        /// </summary>
        private void CanExecuteGoBack(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_refIFWWebView != null)
            {
                e.CanExecute = CanGoBack();
            }
        }

        private void ExecuteForward(object sender, ExecutedRoutedEventArgs e)
        {
            GoForward();
        }

        public bool CanGoForward()
        {
            return m_refIFWWebView != null && m_refIFWWebView.CanGoForward();
        }

        private void CanExecuteGoForward(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_refIFWWebView != null)
            {
                e.CanExecute = CanGoForward();
            }
        }

        private void ExecuteRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Refresh is disabled while a page is loading, and Stop only while one is.
        /// </summary>
        private void CanExecuteRefresh(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = m_refIFWWebView != null && !IsLoading;
        }

        private void ExecuteStopLoading(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.Stop();
            }
        }

        private void CanExecuteStopLoading(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = m_refIFWWebView != null && IsLoading;
        }

        private void ExecuteGoHome(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_refIFWWebView != null)
            {
                Navigate(Home);
            }
        }

        private void CanExecuteGoHome(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = m_refIFWWebView != null && Home != null;
        }

        private void NavigateToCurrentUrl(object sender, ExecutedRoutedEventArgs e)
        {
            Navigate(CurrentUrl);
        }

        /// <summary>
        /// Enabled whenever a view exists and Home is set.
        /// </summary>
        private void CanNavigateToCurrentUrl(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = m_refIFWWebView != null && Home != null;
        }

        #endregion

        #region Keyboard commands

        /// <summary>
        /// Handles a character key of the on-screen keyboard: the text goes into the URL box when
        /// it has focus, otherwise its first character goes to the engine.
        /// </summary>
        private void InputButtonSendKey(object sender, RoutedEventArgs e)
        {
            IFWKeyboardInputButton refInputKey = e.OriginalSource as IFWKeyboardInputButton;
            if (refInputKey != null)
            {
                string value = refInputKey.GetCurrentKeyValue();
                // Keys that currently produce no text are ignored.
                if (value.Length < 1)
                {
                    return;
                }

                // The engine receives only the first character of the key value.
                if (m_refIFWWebView != null && (m_refUrlTextBox == null || !m_refUrlTextBox.IsFocused))
                {
                    m_refIFWWebView.InjectText(value[0]);
                }
                else if (m_refUrlTextBox != null)
                {
                    // Inserts at the caret and moves the caret past the new text: "goole" with the
                    // caret at 3 and value "g" becomes "google" with the caret at 4.
                    int index = m_refUrlTextBox.CaretIndex;
                    m_refUrlTextBox.Text = m_refUrlTextBox.Text.Insert(index, value);
                    m_refUrlTextBox.CaretIndex = index + value.Length;
                }
            }
            // Marked handled even when the source was not an input button, so the key event stops
            // here.
            e.Handled = true;
        }


        /// <summary>
        /// System keys such as Return or Tab go through InjectKey, which routes them to the focused
        /// element of this control's focus context.
        /// </summary>
        private void SystemButtonSendKey(object sender, RoutedEventArgs e)
        {
            IFWKeyboardSystemButton refKey = e.OriginalSource as IFWKeyboardSystemButton;
            if (refKey != null)
            {
                Key value = refKey.KeyValue;
                InjectKey(value);
            }
            e.Handled = true;
        }
        #endregion

        #region Update functions

        /// <summary>
        /// Tap in container mode: focuses the view, then either only closes an open select popup or
        /// injects a click at the tap point.
        /// </summary>
        private void InjectedTapHandler(object sender, ExecutedRoutedEventArgs eventArgs)
        {

            IFWFocusContext.SetIsFocusedInContext(m_refIFWWebView);
            m_refIFWWebView.Focus();

            eventArgs.Handled = true;
            // A tap that closes a popup is consumed and is not passed to the page.
            if (ClosePopup())
            {
                return;
            }
            MultitouchGestureEventArgs args = eventArgs.Parameter as MultitouchGestureEventArgs;

            Point point = new Point(args.Coordinates2D.fX, args.Coordinates2D.fY);

            // The point is passed with the parent of the element that raised the gesture as its
            // reference visual.
            m_refIFWWebView.InjectClick(point, (sender as FrameworkElement).Parent as Visual);
        }



        /// <summary>
        /// Pinch zoom in container mode; matrix mode takes the gesture matrix as the full
        /// transform, while CSS mode treats it as increments added to the running scale and
        /// offsets.
        /// </summary>
        private void ScaleTranslateContainer(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            ClosePopup();
            // With zoom disabled the command is left unhandled.
            if (!AllowZoom)
                return;

            eventArgs.Handled = true;


            var tg = MultitouchGestureCommands.ExecuteTranslateScale(sender, eventArgs, false);
            var transformX = tg.Matrix.OffsetX;
            var transformY = tg.Matrix.OffsetY;
            if (UseCssTransform)
            {
                // CSS mode multiplies the scale: 1.5 followed by a pinch of 0.5 gives 0.75, which
                // is clamped to 1 and handled as a plain pan instead.
                m_refCurrentScale *= tg.Matrix.M11;
                if (m_refCurrentScale < 1)
                {
                    m_refCurrentScale = 1;
                    // In container mode this delegate is TranslateContainer, because both are
                    // installed together by OnInteractWithContentChanged.
                    TranslateHandler(sender, eventArgs);
                    return;
                }
                m_refCurrentX += transformX;
                m_refCurrentY += transformY;
                renderChanged = true;
            }
            else
            {
                // Matrix mode takes M11 as the absolute scale; ApplyTransform resets anything
                // below 1.
                m_refCurrentScale = tg.Matrix.M11;
                ApplyTransform(transformX, transformY);
            }
        }

        /// <summary>
        /// Pan in container mode: moves either the PART_Content transform or, in CSS mode, the
        /// running page offset.
        /// </summary>
        private void TranslateContainer(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            ClosePopup();
            eventArgs.Handled = true;
            MultitouchGestureEventArgs args = eventArgs.Parameter as MultitouchGestureEventArgs;
            // At the start of a drag the virtual mouse is moved to the touch point before any
            // panning happens.
            if (args.EventType == MultitouchGestureEventType.Begin)
            {
                Point point = new Point(args.Coordinates2D.fX, args.Coordinates2D.fY);
                m_refIFWWebView.InjectMouseMove(point, (sender as FrameworkElement).Parent as Visual, true);
            }
            var m = MultitouchGestureCommands.ExecuteTranslate(sender, eventArgs, false);
            var transformx = m.Matrix.OffsetX;
            var transformy = m.Matrix.OffsetY;
            // CSS mode only accumulates the offset here; CompositionTarget_Rendering sends it to
            // the page.
            if (UseCssTransform)
            {
                m_refCurrentX += transformx;
                m_refCurrentY += transformy;
                renderChanged = true;
            }
            else
            {
                ApplyTransform(transformx, transformy);
            }
        }

        /// <summary>
        /// Turns a one-finger drag into a mouse drag in the page: every event moves the mouse,
        /// Begin presses the left button and focuses the view, Complete releases it.
        /// </summary>
        private void TranslateInteractWithContent(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            var args = eventArgs.Parameter as MultitouchGestureEventArgs;

            var point = new Point(args.Coordinates2D.fX, args.Coordinates2D.fY);
            m_refIFWWebView.InjectMouseMove(point, (sender as FrameworkElement).Parent as Visual, true);

            if (args.EventType == MultitouchGestureEventType.Begin)
            {
                m_refIFWWebView.InjectMouseDown(point, System.Windows.Input.MouseButton.Left, (sender as FrameworkElement).Parent as Visual);
                IFWFocusContext.SetIsFocusedInContext(m_refIFWWebView);
                m_refIFWWebView.Focus();
            }
            else if (args.EventType == MultitouchGestureEventType.Complete)
            {
                m_refIFWWebView.InjectMouseUp(point, System.Windows.Input.MouseButton.Left, (sender as FrameworkElement).Parent as Visual);
            }
        }

        /// <summary>
        /// Turns a pinch into mouse wheel steps in the page instead of zooming the control.
        /// </summary>
        private void ScaleInteractWithContent(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            var args = eventArgs.Parameter as MultitouchGestureEventArgs;

            FrameworkElement parent = null;
            Point point = new Point();
            // Gestures without 2D coordinates use (0, 0) and a null reference element.
            if (args.HasCoordinates2D())
            {
               point = new Point(args.Coordinates2D.fX, args.Coordinates2D.fY);
                parent = m_refIFWWebView.Parent as FrameworkElement;
            }

            if (args.EventType == MultitouchGestureEventType.Begin)
            {
                m_refVirtualScroll = 0;
                m_refIFWWebView.InjectMouseMove(point, parent, true);
            }

            // Each event adds (scaleX - 1) * 50: two events with a scale of 1.3 give about 15 and
            // then 30, so the second one injects a wheel step of about 30 and resets the total; a
            // shrinking pinch gives negative steps.
            m_refVirtualScroll += (args.AffineTransformation2D.fScaleX - 1)*50;
            if (Math.Abs(m_refVirtualScroll) > 20)
            {
                m_refIFWWebView.InjectMouseWheel(point, 0, m_refVirtualScroll, parent, true);
                m_refVirtualScroll = 0;
            }
        }

        

        /// <summary>
        /// Keeps CurrentUrl in step with the page and asks WPF to requery CanExecute, so back and
        /// forward buttons update after each navigation.
        /// </summary>
        private void OnWebView_UrlChanged(object sender, UrlEventArgs e)
        {
            CurrentUrl = e.Url;
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region Web view events

        #region Mouse & Keyboard events handling

        /// <summary>
        /// Closes any select popup, then forwards the wheel delta at the pointer position; the base
        /// handler only runs when the wheel was forwarded.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            ClosePopup();
            if (AllowScroll && m_refIFWWebView != null)
            {
                m_refIFWWebView.InjectMouseWheel(e.GetPosition(m_refIFWWebView), 0, e.Delta, m_refIFWWebView, false);
                base.OnMouseWheel(e);
            }
        }

        private void OnWebView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse events promoted from touch or stylus carry a StylusDevice and are skipped, so
            // touch reaches the page only through the gesture commands.
            if (e.StylusDevice != null)
            {
                return;
            }
            m_refIFWWebView.InjectMouseUp(e.GetPosition(m_refIFWWebView), e.ChangedButton, m_refIFWWebView);
            e.Handled = true;
        }

        private void OnWebView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                return;
            }
            // The left-button state is passed along so the engine can tell a drag from a hover.
            m_refIFWWebView.InjectMouseMove(e.GetPosition(m_refIFWWebView), m_refIFWWebView, e.LeftButton == MouseButtonState.Pressed);
            base.OnPreviewMouseMove(e);
        }

        private void OnWebView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes a select popup on any press, including the touch-promoted ones skipped just
            // below.
            ClosePopup();
            if (e.StylusDevice != null)
            {
                return;
            }

            m_refIFWWebView.Focus();
            IFWFocusContext.SetIsFocusedInContext(m_refIFWWebView);
            m_refIFWWebView.InjectMouseDown(e.GetPosition(m_refIFWWebView), e.ChangedButton, m_refIFWWebView);
            e.Handled = true;
        }

        /// <summary>
        /// Every key is forwarded; only Backspace, Tab and the arrow keys are marked handled, which
        /// stops WPF from also using them, for example to move focus.
        /// </summary>
        protected void OnWebView_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down;
            m_refIFWWebView.InjectKeyDown(e.Key, Keyboard.Modifiers);
        }

        protected void OnWebView_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down;
            m_refIFWWebView.InjectKeyUp(e.Key, Keyboard.Modifiers);
        }

        /// <summary>
        /// Only the first character of each text composition reaches the engine, and the event is
        /// not marked handled.
        /// </summary>
        protected void OnWebView_TextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0)
            {
                m_refIFWWebView.InjectText(e.Text[0]);
            }
        }


        #endregion

        #endregion

        #region Transform functions

        /// <summary>
        /// Applies the scale and offset to PART_Content, clamping the offset to the boundaries and
        /// turning the clamped-off remainder into a wheel scroll in the page.
        /// </summary>
        private void ApplyTransform(double transformX, double transformY)
        {
            double scrollX = 0;
            double scrollY = 0;
            // A scale below 1 resets the transform to neutral, with the boundaries recomputed for
            // scale 1.
            if (m_refCurrentScale < 1)
            {
                m_refCurrentScale = 1;
                scrollY = 0;
                scrollX = 0;
                transformX = 0;
                transformY = 0;
                UpdateBoundaries(m_refIFWWebView);
            }
            else
            {
                UpdateBoundaries(m_refIFWWebView);
                // Overflow past a limit becomes scroll, truncated toward zero: at scale 2 on an
                // 800 pixel wide view the X range is -800 to 0, so an offset of 50 gives X 0 with
                // a scroll of 50, and -850 gives X -800 with a scroll of -50.
                if (transformX >= m_refXmax)
                {
                    scrollX = (int)(transformX - m_refXmax);
                    transformX = m_refXmax;
                }
                else if (transformX <= m_refXmin)
                {
                    scrollX = (int)(transformX - m_refXmin);
                    transformX = m_refXmin;
                }

                // Same clamping for Y; at scale 1 the Y range is 0 to 0 apart from the overlay and
                // TranslateBoundaries, so a vertical pan there is turned entirely into page
                // scrolling.
                if (transformY >= m_refYmax)
                {
                    scrollY = (int)(transformY - m_refYmax);
                    transformY = m_refYmax;
                }
                else if (transformY <= m_refYmin)
                {
                    scrollY = (int)(transformY - m_refYmin);
                    transformY = m_refYmin;
                }
            }

            MatrixTransform transform = new MatrixTransform(m_refCurrentScale, 0, 0, m_refCurrentScale, transformX, transformY);
            m_refContent.RenderTransform = transform;

            // Only the vertical scroll is divided by the scale before injection; the horizontal
            // amount is sent as clamped.
            if (AllowScroll)
            {
                if ((scrollX != 0) || (scrollY != 0))
                {
                    scrollY = scrollY / m_refCurrentScale;
                    m_refIFWWebView.InjectMouseWheel(new Point(), scrollX, scrollY, m_refIFWWebView, false);
                }
            }
        }

        /// <summary>
        /// Recomputes the allowed offset range from the view's actual size and the current scale,
        /// then widens the Y range for the keyboard overlay and TranslateBoundaries.
        /// </summary>
        private void UpdateBoundaries(FrameworkElement content)
        {
            if (content == null)
            {
                return;
            }

            Tuple<double, double> minMaxX = ComputeMinMax(m_refCurrentScale, content.ActualWidth);
            m_refXmax = minMaxX.Item2;
            m_refXmin = minMaxX.Item1;

            Tuple<double, double> minMaxY = ComputeMinMax(m_refCurrentScale, content.ActualHeight);
            m_refYmax = minMaxY.Item2;
            m_refYmin = minMaxY.Item1;

            // Example: a 600 pixel high view at scale 1.5 gives Y from -300 to 0; an open 250
            // pixel overlay lowers the minimum to -550, and TranslateBoundaries of Top 20 and
            // Bottom 10 then give a range of -560 to 20.
            if (IsKeyboardOpen || IsUrlBarVisible)
            {
                if (m_refKeyboardOverlay != null)
                {
                    m_refYmin -= m_refKeyboardOverlay.ActualHeight;
                }
            }

            m_refYmax += TranslateBoundaries.Top;
            m_refYmin -= TranslateBoundaries.Bottom;
        }

        /// <summary>
        /// For a zoom above 1 the range is (size - size * zoom, 0), so 1000 pixels at zoom 1.2
        /// gives (-200, 0); a zoom of exactly 1 gives (0, 0), and a size of 0 gives (0, 0) at any
        /// zoom.
        /// </summary>
        private Tuple<double, double> ComputeMinMax(double zoom, double size)
        {
            double refXmin;
            double refXmax;
            if ((size * zoom) > size)
            {
                refXmax = 0;
                refXmin = (size - (size * zoom));
            }

            else if ((size * zoom) < size)
            {
                // Callers keep the scale at 1 or above before getting here; any smaller zoom on a
                // non-zero size throws.
                throw new InvalidOperationException("");
            }
            else
            {
                refXmin = 0;
                refXmax = 0;
            }

            return new Tuple<double, double>(refXmin, refXmax);
        }

        /// <summary>
        /// Runs once per rendered frame while UseCssTransform is true and sends pending scale and
        /// offset changes to the page as a webkitTransform on the body.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            m_nRenderedFrameCount++;
            if (m_nRenderedFrameCount % 3 == 0 && renderChanged)
            {
                // Invariant culture keeps the decimal point a dot in any locale, and offsets are
                // cast to int, truncating toward zero: scale 1.25 with offsets (-40.7, 10) becomes
                // scale(1.25,1.25)translate(-40px,10px).
                m_refIFWWebView.InjectJavascript("document.body.style.webkitTransform = 'scale(" + m_refCurrentScale.ToString(CultureInfo.InvariantCulture) + "," + m_refCurrentScale.ToString(CultureInfo.InvariantCulture) + ")'+'translate(" + ((int)m_refCurrentX).ToString(CultureInfo.InvariantCulture) + "px," + ((int)m_refCurrentY).ToString(CultureInfo.InvariantCulture) + "px)'");
                m_nRenderedFrameCount = 0;
                renderChanged = false;
            }
        }




        #endregion

        #region Popup

        /// <summary>
        /// View model shown in the popup layer, such as the login prompt; InjectKey uses it to turn
        /// Return into its Validate command.
        /// </summary>
        private PopupTypeVM m_refCurrentPopup = null;

        /// <summary>
        /// Shows the given view model in the popup layer, or clears it for null, and picks the
        /// NoPopup, Modal or NotModal visual state.
        /// </summary>
        private void UpdatePopupState(PopupTypeVM popupVM)
        {
            if (m_refPopupLayer != null)
            {
                m_refPopupLayer.Content = popupVM;
            }
            string refString = popupVM == null ? "NoPopup" : (popupVM.IsModal ? "Modal" : "NotModal");
            VisualStateManager.GoToState(this, refString, false);

            m_refCurrentPopup = popupVM;
        }

        /// <summary>
        /// Closes only the engine's select popup, not the popup layer; the return value tells
        /// whether one was open, which lets a tap that closes it be consumed.
        /// </summary>
        private bool ClosePopup()
        {
            if (m_refPopupControl != null)
            {
                m_refEngineContainer.Children.Remove(m_refPopupControl);
                if (m_refIFWWebView != null)
                {
                    m_refIFWWebView.ClosePopup();
                }
                m_refPopupControl.Content = null;
                m_refPopupControl = null;
                return true;
            }
            return false;
        }

       

        #endregion

        #region Auto -Methods

        #region Navigation methods

        public void Refresh()
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.Refresh();
            }
        }

        public void Reload()
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.Reload();
            }
        }

        public void GoBack()
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.GoBack();
            }
        }

        public void GoForward()
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.GoForward();
            }
        }

        /// <summary>
        /// Normalizes relative addresses, checks the view's URL allowance, then records and loads
        /// the address; a null URL skips the rewrite and the check.
        /// </summary>
        public virtual void Navigate(Uri url)
        {
            if (m_refIFWWebView != null)
            {
                if (url != null)
                {
                    // Absolute URIs are left untouched.
                    if (!url.IsAbsoluteUri)
                    {
                        var path = url.OriginalString;
                        // A relative path naming an existing file becomes an absolute file URI.
                        if (File.Exists(path))
                        {
                            path = Path.GetFullPath(path);
                            url = new Uri(path);
                        }
                        else if (!url.OriginalString.StartsWith("http://"))
                        {
                            try
                            {
                                url = new Uri("http://" + url.OriginalString);
                            }
                            catch
                            {
                                // ignored
                            }

                        }
                    }
                    if (IsWebEngineCrashed)
                    {
                        VisualStateManager.GoToState(this, "WebEngineOk", true);
                    }

                    // A refused address raises ForbiddenURLRequested on the view and returns
                    // without touching CurrentUrl or loading anything.
                    if (!m_refIFWWebView.IsUrlAllowed(url))
                    {
                        AbstractIFWWebView.RaiseForbiddenURLRequestedEvent(m_refIFWWebView, new UrlEventArgs { Url = url });
                        return;
                    }
                }
                CurrentUrl = url;
                m_refIFWWebView.LoadUrl(url);
            }
        }

        public void Stop()
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.Stop();
            }
        }

        #endregion

        #region Keyboard/Mouse inputs

        #region IInputableElement members

        /// <summary>
        /// If another element of this focus context has focus, such as a field in a popup, it
        /// receives the whole string; otherwise only the first character goes to the engine, and
        /// null or empty strings are ignored.
        /// </summary>
        public void InjectString(string str)
        {
            IInputableElement focusedElement = IFWFocusContext.GetFocusedElementInContext(this);
            if (focusedElement != null && focusedElement != m_refIFWWebView)
            {
                focusedElement.InjectString(str);
            }
            else if (m_refIFWWebView != null && !string.IsNullOrEmpty(str))
            {
                m_refIFWWebView.InjectText(str[0]);
            }
        }

        public void InjectKey(Key key)
        {
            // Modifier keys on their own are dropped entirely.
            if ( (key != Key.LeftAlt) &&
                 (key != Key.LeftCtrl) &&
                 (key != Key.LeftShift) &&
                 (key != Key.RightAlt) &&
                 (key != Key.RightCtrl) &&
                 (key != Key.RightShift)
                )
            {
                IInputableElement focusedElement = IFWFocusContext.GetFocusedElementInContext(this);

                if (focusedElement != null && focusedElement != m_refIFWWebView)
                {
                    var refElement = focusedElement as FrameworkElement;

                    // Return on an element whose DataContext is the current popup view model runs
                    // that model's Validate command instead of being typed.
                    if ((key == Key.Return) && (refElement != null) && (refElement.DataContext == m_refCurrentPopup)
                        && (m_refCurrentPopup != null) && (m_refCurrentPopup.Validate != null))
                    {
                        m_refCurrentPopup.Validate.Execute(null);
                    }
                    else
                    {
                        focusedElement.InjectKey(key);
                    }
                }
                else if (m_refIFWWebView != null)
                {
                    // The view is focused and the key sent as a down and up with no modifiers.
                    m_refIFWWebView.Focus();
                    m_refIFWWebView.InjectKeyDown(key, ModifierKeys.None);
                    // Return, Tab and Space also send their character between the down and the up;
                    // other keys send only the key events.
                    if (key == Key.Return)
                    {
                        m_refIFWWebView.InjectText('\r');
                    }
                    else if (key == Key.Tab)
                    {
                        m_refIFWWebView.InjectText('\t');
                    }
                    else if (key == Key.Space)
                    {
                        m_refIFWWebView.InjectText(' ');
                    }
                    m_refIFWWebView.InjectKeyUp(key, ModifierKeys.None);
                }
            }
        }
        #endregion

        #region WebControl members

        public void InjectJavascript(string js)
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.InjectJavascript(js);
            }
        }
        #endregion

        #endregion
        #region IFWWebControl members

        public void ClearCache()
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.ClearCache();
            }
        }

        public void MuteAll(bool mute)
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.MuteAll(mute);
            }
        }

        #endregion

        #region Dispose function
        /// <summary>
        /// Releases the engine and detaches the size handlers added in OnApplyTemplate.
        /// </summary>
        public void Dispose()
        {
            ReleaseWebEngine();

            if (m_refKeyboardOverlay != null)
            {
                m_refKeyboardOverlay.SizeChanged -= OnKeyboardOverlaySizeChanged;
            }
            if (m_refContent != null)
            {
                m_refContent.SizeChanged -= OnWebEngineContainerSizeChanged;
            }
        }
        #endregion

        #endregion

        #region IInputableElement members

        public void UpdateFocusVisualState(bool isFocusedInContext)
        {
        }

        #endregion

        #region IsTranslateBoundariesChanged

        private static void OnTranslateBoundariesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnTranslateBoundariesChanged();
        }

        /// <summary>
        /// Recomputes the boundaries for the new TranslateBoundaries and clamps the current Y
        /// offset like OnKeyboardOverlaySizeChanged; nothing happens before both the content and
        /// the view exist.
        /// </summary>
        private void OnTranslateBoundariesChanged()
        {
            if (m_refContent != null && m_refIFWWebView != null)
            {
                UpdateBoundaries(m_refIFWWebView);

                Transform previous = m_refContent.RenderTransform;
                if (previous.Value.OffsetY < m_refYmin)
                {
                    MatrixTransform transform = new MatrixTransform(previous.Value.M11, previous.Value.M12, previous.Value.M21, previous.Value.M22, previous.Value.OffsetX, m_refYmin);
                    m_refContent.RenderTransform = transform;
                }

                // The popup layer moves up by half the bottom margin: a Bottom of 100 shifts it by
                // -50.
                m_refPopupLayer.RenderTransform = new TranslateTransform(0, -TranslateBoundaries.Bottom/2);
            }
        }

        #endregion

        #region IsUseCssTransformChanged

        private static void OnUseCssTransformChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnUseCssTransformChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Both directions restart from scale 1 and zero offset, so the two modes never share an
        /// old zoom state.
        /// </summary>
        private void OnUseCssTransformChanged(bool oldValue, bool newValue)
        {
            m_refCurrentScale = 1;
            m_refCurrentX = 0;
            m_refCurrentY = 0;

            if (newValue)
            {
                // The rendering handler is added only on a switch to true and removed on a switch
                // back, so the property callback is what keeps the subscription count at one.
                CompositionTarget.Rendering += CompositionTarget_Rendering;

                if (m_refIFWWebView != null)
                {
                    // The view's own render transform is reset so only the CSS transform zooms the
                    // page.
                    m_refIFWWebView.RenderTransform = Transform.Identity;

                    UpdateBoundaries(m_refIFWWebView);
                }
            }
            else
            {
                CompositionTarget.Rendering -= CompositionTarget_Rendering;


                if (m_refIFWWebView != null)
                {
                    // Clears the body transform left in the page by CSS mode.
                    m_refIFWWebView.InjectJavascript("document.body.style.webkitTransform = null");
                }
            }
        }

        #endregion

        #region IsUseCustomRenderSizeProperty

        private static void OnUseCustomRenderSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnUseCustomRenderSizeChanged((bool)e.NewValue);
        }

        /// <summary>
        /// True resizes the view to RenderWidth by RenderHeight at once; false invalidates its
        /// measure so it sizes from layout again.
        /// </summary>
        private void OnUseCustomRenderSizeChanged(bool newValue)
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.UseCustomRenderSize = newValue;
                if (newValue)
                {
                    m_refIFWWebView.Resize(RenderWidth, RenderHeight);
                }
                else
                {
                    m_refIFWWebView.InvalidateMeasure();
                }
            }
        }

        #endregion

        #region RenderWidth and RenderHeigth

        private static void OnRenderWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnRenderWidthChanged((double)e.NewValue);
        }

        /// <summary>
        /// Resizes with both current dimensions, and only while a custom render size is in use.
        /// </summary>
        private void OnRenderWidthChanged(double newValue)
        {
            if (m_refIFWWebView != null && UseCustomRenderSize)
            {
                m_refIFWWebView.Resize(RenderWidth, RenderHeight);
            }
        }

        private static void OnRenderHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnRenderHeightChanged((double)e.NewValue);
        }

        /// <summary>
        /// Same as OnRenderWidthChanged, for the height.
        /// </summary>
        private void OnRenderHeightChanged(double newValue)
        {
            if (m_refIFWWebView != null && UseCustomRenderSize)
            {
                m_refIFWWebView.Resize(RenderWidth, RenderHeight);
            }
        }

        #endregion

        #region IsNavigationAllowed

        private static void OnIsNavigationAllowedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnIsNavigationAllowedChanged((bool)e.NewValue);
        }

        private void OnIsNavigationAllowedChanged(bool newValue)
        {
            if (m_refIFWWebView != null)
            {
                m_refIFWWebView.IsNavigationAllowed = newValue;
            }
        }

        #endregion



        #region WebEngineUsed

        /// <summary>
        /// Reloads the engine on every change; before the template is applied the call returns at
        /// once, and OnApplyTemplate does the load.
        /// </summary>
        private static void OnWebEngineChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).LoadWebEngine();
        }

        #endregion

        #region IsKeyboardOpen

        private static void OnIsKeyboardOpenChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnIsKeyboardOpenChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Opening while AllowKeyboard is false changes neither the visual state nor raises
        /// KeyboardStateChanged, so the property can read true while the keyboard stays hidden.
        /// </summary>
        protected virtual void OnIsKeyboardOpenChanged(bool newValue)
        {
            if (newValue)
            {
                if (AllowKeyboard)
                {
                    RaiseKeyboardStateChangedEvent();
                    VisualStateManager.GoToState(this, "KeyboardOpen", true);
                }
            }
            else
            {
                RaiseKeyboardStateChangedEvent();
                VisualStateManager.GoToState(this, "KeyboardClosed", true);
            }
        }

        #endregion

        #region AllowKeyboard

        private static void OnAllowKeyboardChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnAllowKeyboardChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Enabling while the keyboard is already open shows it; every other case, including
        /// enabling while it is closed, forces IsKeyboardOpen to false and goes to the closed
        /// state.
        /// </summary>
        private void OnAllowKeyboardChanged(bool newValue)
        {
            if (newValue && IsKeyboardOpen)
            {
                RaiseKeyboardStateChangedEvent();
                VisualStateManager.GoToState(this, "KeyboardOpen", true);
            }
            else
            {
                IsKeyboardOpen = false;
                RaiseKeyboardStateChangedEvent();
                VisualStateManager.GoToState(this, "KeyboardClosed", true);
            }
        }

        #endregion

        #region IsUrlBarVisible

        private static void OnIsUrlBarVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnIsUrlBarVisibleChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Only switches visual states; UpdateBoundaries reads the property directly when it next
        /// runs.
        /// </summary>
        private void OnIsUrlBarVisibleChanged(bool newValue)
        {
            if (newValue)
            {
                VisualStateManager.GoToState(this, "UrlBarVisible", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "UrlBarHidden", true);
            }
        }

        #endregion

        #region InteractWithContent

        private static void OnInteractWithContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnInteractWithContentChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Installs the gesture delegates for the chosen mode; also called by LoadWebEngine so the
        /// delegates exist for the default value.
        /// </summary>
        private void OnInteractWithContentChanged(bool newValue)
        {
            if (newValue)
            {
                TranslateHandler = TranslateInteractWithContent;
                ScaleTranslateHandler = ScaleInteractWithContent;
                TapHandler = null;
            }
            else
            {
                TranslateHandler = TranslateContainer;
                ScaleTranslateHandler = ScaleTranslateContainer;
                TapHandler = InjectedTapHandler;
            }
        }
        #endregion

        #region IsLoadingChanged

        private static void OnIsLoadingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((IFWWebControl)o).OnIsLoadingChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Start of a load raises BeginLoading; the end raises FinishLoading and, unless the page
        /// asked for the keyboard, schedules a delayed hide that ignores the engine state.
        /// </summary>
        protected virtual void OnIsLoadingChanged(bool newValue)
        {
            if (newValue)
            {
               RaiseBeginLoadingEvent();
            }
            else
            {
                RaiseFinishLoadingEvent();

                if (!m_refIsKeyboardOpenForWebEngine)
                {
                    //Temporisation to avoid hiding and opening the keyboard very quickly (result of document.activeelement == null thanks to touch panel)
                    DelayedHideKeyboard(true);
                }
            }
        }

        #endregion

        #region Current URL Changed

        /// <summary>
        /// Raisable event sent when current Url has changed its value
        /// </summary>
        public event IFWGenericRoutedEventHandler<Uri, Uri> CurrentUrlChanged
        {
            add { AddHandler(CurrentUrlChangedEvent, value); }
            remove { RemoveHandler(CurrentUrlChangedEvent, value); }
        }

        /// <summary>
        /// Bubbling event whose args carry the old and new URI.
        /// </summary>
        public static readonly RoutedEvent CurrentUrlChangedEvent = EventManager.RegisterRoutedEvent("CurrentUrlChanged",
                                                                                                     RoutingStrategy.Bubble,
                                                                                                     typeof(
                                                                                                         IFWGenericRoutedEventHandler
                                                                                                         <Uri, Uri>),
                                                                                                     typeof(
                                                                                                         IFWWebControl));

        protected IFWGenericRoutedEventArgs<Uri, Uri> RaiseCurrentUrlChangedEvent(Uri refOldValue, Uri refNewValue)
        {
            return RaiseCurrentUrlChangedEvent(this, refOldValue, refNewValue);
        }

        /// <summary>
        /// Returns null for a null target, otherwise the raised args holding both URIs.
        /// </summary>
        internal static IFWGenericRoutedEventArgs<Uri, Uri> RaiseCurrentUrlChangedEvent(DependencyObject target, Uri refOldValue, Uri refNewValue)
        {
            if (target == null)
            {
                return null;
            }
            IFWGenericRoutedEventArgs<Uri, Uri> refRoutedEventArgs =
                new IFWGenericRoutedEventArgs<Uri, Uri>(refOldValue, refNewValue) { RoutedEvent = CurrentUrlChangedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, refRoutedEventArgs);
            return refRoutedEventArgs;
        }

        #endregion
    }
}
