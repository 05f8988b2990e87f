/*
 * Hosts a presentation's screens in a WPF templated control. OnApplyTemplate collects the named
 * template parts, and PrepareScreenControls builds a ScreenControl for the view model's current
 * screen. DoNavigate swaps screens either at once or through a transition animator that starts on
 * the next render frame. Navigation keeps a current and a previous screen control and one pending
 * post-transition action: each new navigation first finishes what the last one left, and the
 * previous control is disposed when its transition completes. Around this the control scales and
 * shows a license-driven watermark, preview overlays and a free-play countdown from a 1920x1080
 * base, and logs load and dispatcher-idle times.
 */
#region Using directives

using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Presentation.View.Transitions;
using SellaNex.Presentation.Model.Visuals;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Presentation.Transitions.ScreenTransitions;
using System.Windows.Threading;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Base.Deferring;
using SellaNex.IO;
using System.ComponentModel;
using SellaNex.Controls.Common;
using SellaNex.Helpers;
using SellaNex.Presentation.ViewModel.Controls;
using System.Windows.Media;
using SellaNex.Presentation.Views;
using System.Diagnostics;
using SellaNex.Common;
using System.Resources;
using System.Windows.Input;
using SellaNex.Maths;
using System.Windows.Shapes;
using SellaNex.Licensing;
using System.Windows.Media.Animation;
using SellaNex.Presentation.Common.Helpers;
using System.Windows.Interactivity;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel;
using System.IO;
using Path = System.IO.Path;

#endregion // Using directives

namespace SellaNex.Presentation.View
{

    #region Class : PresentationControl

    /// <summary>
    /// Only these four parts are declared for tooling. OnApplyTemplate also looks up the guidance,
    /// overlay, countdown and watermark parts by name. Every lookup uses an as-cast, so a missing
    /// or mistyped part becomes null.
    /// </summary>
    [TemplatePartAttribute(Name = "PART_BottomLayer", Type = typeof(LayerControl))]
    [TemplatePartAttribute(Name = "PART_ScreensHost", Type = typeof(Grid))]
    [TemplatePartAttribute(Name = "PART_Viewbox", Type = typeof(Viewbox))]
    [TemplatePartAttribute(Name = "PART_TopLayer", Type = typeof(LayerControl))]
    public class PresentationControl : VisualControl<PresentationVM>, IPresentationControl
    {
        private const int MAX_PROGRESS_VALUE = 120;
        private const string WatermarkFilePath = "pack://application:,,,/SellaNex.Presentation.View.WPF;Component/Resources/Images/WatermarkTelvefenLogo.png";
        #region Events

        /// <summary>
        /// Bubbling routed event, so handlers on any ancestor element can listen. It is raised
        /// through RaiseCountdownElapsed with this control as the source.
        /// </summary>
        public static readonly RoutedEvent CountdownElapsedEvent = EventManager.RegisterRoutedEvent("CountdownElapsed",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PresentationControl));

        public event RoutedEventHandler CountdownElapsed
        {
            [DebuggerStepThrough]
            add { AddHandler(CountdownElapsedEvent, value); }
            [DebuggerStepThrough]
            remove { RemoveHandler(CountdownElapsedEvent, value); }
        }

        /// <summary>
        /// Builds the args with this control as the source and raises them through the routed event
        /// system, so they travel up the element tree to ancestor handlers.
        /// </summary>
        private void RaiseCountdownElapsed()
        {
            RoutedEventArgs refArgs = new RoutedEventArgs(CountdownElapsedEvent, this);
            base.RaiseEvent(refArgs);
        }

        #region Trial Event

        /// <summary>
        /// Bubbling routed event registered in the same way as CountdownElapsed. The accessors
        /// below attach and detach handlers on this element.
        /// </summary>
        public static readonly RoutedEvent TrialPresentationEvent = EventManager.RegisterRoutedEvent(" TrialPresentation",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PresentationControl));

        public event RoutedEventHandler TrialPresentation
        {
            [DebuggerStepThrough]
            add { AddHandler(TrialPresentationEvent, value); }
            [DebuggerStepThrough]
            remove { RemoveHandler(TrialPresentationEvent, value); }
        }

    

        #endregion Trial Event

        #endregion // Events

        #region Properties

        #region IsPreviewGuidanceVisible

        /// <summary>
        /// Derived classes that write this field directly bypass both the visibility handler and
        /// the change event.
        /// </summary>
        protected bool m_refIsPreviewGuidanceVisible = false;

        /// <summary>
        /// The setter never compares old and new values, so assigning the same value again still
        /// updates the part and raises IsPreviewGuidanceVisibleChanged.
        /// </summary>
        public bool IsPreviewGuidanceVisible
        {
            get
            {
                return m_refIsPreviewGuidanceVisible;
            }
            set
            {
                bool refOldIsPreviewGuidanceVisibleValue = m_refIsPreviewGuidanceVisible;
                m_refIsPreviewGuidanceVisible = value;
                HandleIsPreviewGuidanceVisibleChanged(refOldIsPreviewGuidanceVisibleValue, m_refIsPreviewGuidanceVisible);
                RaiseIsPreviewGuidanceVisibleChanged(refOldIsPreviewGuidanceVisibleValue, m_refIsPreviewGuidanceVisible);
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the grid's layout space. OnApplyTemplate never calls
        /// this handler, so a value set before the template is applied reaches the grid only on the
        /// next assignment.
        /// </summary>
        protected void HandleIsPreviewGuidanceVisibleChanged(bool oldValue, bool newValue)
        {
            if (newValue == true && m_refPART_PreviewGuidance != null)
                m_refPART_PreviewGuidance.Visibility = Visibility.Visible;
            else if (m_refPART_PreviewGuidance != null)
                m_refPART_PreviewGuidance.Visibility = Visibility.Hidden;
        }

        public event IFWPropertyChangedEventHandler<bool> IsPreviewGuidanceVisibleChanged;
        /// <summary>
        /// Subscribers receive the old and new values in the args, and they are called even when
        /// both values are equal.
        /// </summary>
        protected void RaiseIsPreviewGuidanceVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsPreviewGuidanceVisibleChanged != null)
            {
                IsPreviewGuidanceVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion // IsPreviewGuidanceVisible

        #region SkipProperty

        /// <summary>
        /// Unlike the guidance flag, this one has no visual effect in this class. Only the event
        /// tells listeners that it changed.
        /// </summary>
        protected bool m_refSkipPreviewGuidance = false;

        /// <summary>
        /// Stores the flag and raises SkipPreviewGuidanceChanged and nothing else. No template part
        /// is touched here, so listeners decide what skipping means.
        /// </summary>
        public bool SkipPreviewGuidance
        {
            get
            {
                return m_refSkipPreviewGuidance;
            }
            set
            {
                bool refOldSkipPreviewGuidanceValue = m_refSkipPreviewGuidance;
                m_refSkipPreviewGuidance = value;
                RaiseSkipPreviewGuidanceChanged(refOldSkipPreviewGuidanceValue, m_refSkipPreviewGuidance);
            }
        }

        public event IFWPropertyChangedEventHandler<bool> SkipPreviewGuidanceChanged;
        protected void RaiseSkipPreviewGuidanceChanged(bool refOldValue, bool refNewValue)
        {
            if (SkipPreviewGuidanceChanged != null)
            {
                SkipPreviewGuidanceChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion SkipProperty
        #region IsExperienceForTablet 

        /// <summary>
        /// Recomputed on every read, because it queries the project target list each time. It
        /// returns true only when some target has exactly the view model's Width and Height and an
        /// ios or android platform. Without a PresentationVM it returns false.
        /// </summary>
        public bool IsExperienceForTablet
        {
            get
            {
                //The desired result is to display bottom left free play timeout duration label or label and countdown
                //if we find a presentation project with the same size as this experience's and which platform is Tablet or TabletTFL
                //we display bottom left free play timeout duration label or label and countdown
                //otherwise this is not displayed
                if (this.ViewModel is PresentationVM)
                {
                    PresentationVM m_refPresentationVM = this.ViewModel as PresentationVM;

                    IList<SellaNex.Presentation.Common.Helpers.ProjectTarget> targets = SellaNex.Presentation.Common.Helpers.ProjectTargetsHelper.GetProjectTargets();

                    // Example: a 2048x1536 view model matches a 2048x1536 android target and
                    // yields true. The same size on another platform, or a target one pixel off in
                    // either dimension, yields false.
                    var tablet = targets.Where((target) => target.Width == m_refPresentationVM.Width &&
                                                                                 target.Height == m_refPresentationVM.Height &&
                        (target.Platform == Platform.ios || target.Platform == Platform.android)).FirstOrDefault();

                    if (tablet != null)
                        return true;
                }
                return false;
            }
        }
        #endregion IsExperienceForTablet
        #region IsPreviewDisabledOverlayVisible

        /// <summary>
        /// Derived classes that write this field directly skip the overlay update.
        /// </summary>
        protected bool m_refIsPreviewDisabledOverlayVisible = false;

        /// <summary>
        /// Unlike the guidance property, this setter raises no change event. It only pushes the
        /// value to PART_FREEOverlay.
        /// </summary>
        public bool IsPreviewDisabledOverlayVisible
        {
            get
            {
                return m_refIsPreviewDisabledOverlayVisible;
            }
            set
            {
                bool refOldIsPreviewDisabledOverlayVisibleValue = m_refIsPreviewDisabledOverlayVisible;
                m_refIsPreviewDisabledOverlayVisible = value;
                HandleIsPreviewDisabledOverlayVisibleChanged(refOldIsPreviewDisabledOverlayVisibleValue, m_refIsPreviewDisabledOverlayVisible);
            }
        }

        /// <summary>
        /// Showing the overlay also hides the guidance grid, so the two are never visible together.
        /// Hiding the overlay does not bring the guidance back; it stays hidden until
        /// IsPreviewGuidanceVisible is set again. Without the overlay part, neither branch runs.
        /// </summary>
        protected void HandleIsPreviewDisabledOverlayVisibleChanged(bool oldValue, bool newValue)
        {
            if (newValue == true && m_refPART_FreeOverlay != null)
            {
                m_refPART_FreeOverlay.Visibility = Visibility.Visible;
                //hide the guidance panel
                if (m_refPART_PreviewGuidance != null && m_refPART_PreviewGuidance.Visibility == Visibility.Visible)
                {
                    m_refPART_PreviewGuidance.Visibility = Visibility.Hidden;
                }
            }
            else if (m_refPART_FreeOverlay != null)
            {
                m_refPART_FreeOverlay.Visibility = Visibility.Hidden;                

            }
        }

        #region PreviewOverlayClosed method

        public event EventHandler PreviewOverlayClosed;
        /// <summary>
        /// Raised only by ExecuteGoToEditModeCommand in this class. The event carries empty args.
        /// </summary>
        protected void RaisePreviewOverlayClosed()
        {
            if (PreviewOverlayClosed != null)
            {
                PreviewOverlayClosed(this, new EventArgs());
            }
        }

        #endregion PreviewOverlayClosed method

        #endregion //IsPreviewDisabledOverlayVisible

        #region IsPreviewFreeCountdownVisible

        /// <summary>
        /// Indicate if the preview free timeout countdown is shown.
        /// </summary>
        protected bool m_refIsPreviewFreeCountdownVisible = false;

        /// <summary>
        /// Indicate if the free timeout exists and is valid for the current presentation.
        /// </summary>
        public bool IsPreviewFreeCountdownVisible
        {
            get
            {
                return m_refIsPreviewFreeCountdownVisible;
            }
            // The handler does not check the previous value, so every true assignment rebuilds the
            // transforms and replays the slide-in from the start.
            set
            {
                bool refOldIsPreviewFreeCountdownVisibleValue = m_refIsPreviewFreeCountdownVisible;
                m_refIsPreviewFreeCountdownVisible = value;
                HandleIsPreviewFreeCountdownVisibleChanged(refOldIsPreviewFreeCountdownVisibleValue, m_refIsPreviewFreeCountdownVisible);
            }
        }

        /// <summary>
        /// Showing the countdown scales the 373 px base width by the ratio of the real size to the
        /// 1920x1080 reference, then slides PART_FREECountdown in from that distance to its left
        /// over 1.5 s. The Hidden branch only changes visibility.
        /// </summary>
        protected void HandleIsPreviewFreeCountdownVisibleChanged(bool oldValue, bool newValue)
        {
            if (newValue == true && m_refPART_FreeCountdown != null)
            {
                Size refBaseCountdownSize = new System.Windows.Size(nInitialCountdownWidth, nInitialCountdownHeight);
                Size refBaseVisualSize = new System.Windows.Size(1920, 1080);
                Size refScreenSize = new System.Windows.Size(ActualWidth, ActualHeight);
                // Only the Width component is used here, as the slide distance. The countdown's
                // height is scaled separately in OnRenderSizeChanged. Example: if the helper
                // yields 0.5, the offset is 373 x 0.5 = 186.5, so the grid starts at X = -186.5.
                Size refUniformRatio = IFWVisualHelper.ComputeUniformRatio(refBaseVisualSize, refScreenSize);
                double dCountdownWidth = refBaseCountdownSize.Width * refUniformRatio.Width;

                Storyboard m_refStoryboardShowWatermarkAnimation = new Storyboard();
                // A fresh TransformGroup replaces any RenderTransform on the grid. The child order
                // Scale, Skew, Rotate, Translate matters, because the property path below
                // addresses Children[3] as the TranslateTransform.
                TransformGroup refTransformGroup = new TransformGroup();
                refTransformGroup.Children.Add(new ScaleTransform());
                refTransformGroup.Children.Add(new SkewTransform());
                refTransformGroup.Children.Add(new RotateTransform());
                refTransformGroup.Children.Add(new TranslateTransform());
                m_refPART_FreeCountdown.RenderTransform = refTransformGroup;
                m_refPART_FreeCountdown.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

                DoubleAnimationUsingKeyFrames refAnim1 = new DoubleAnimationUsingKeyFrames();
                // The first key frame is one scaled countdown width to the left of the laid-out
                // position, and the animation eases to 0 at 1500 ms. The storyboard keeps the
                // default HoldEnd fill, so X stays at 0 afterwards.
                refAnim1.KeyFrames.Add(new EasingDoubleKeyFrame(-(dCountdownWidth),
                                                                KeyTime.FromTimeSpan(TimeSpan.Zero),
                                                                new PowerEase() { EasingMode = EasingMode.EaseInOut }));
                refAnim1.KeyFrames.Add(new EasingDoubleKeyFrame(0,
                                                                KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 1500)),
                                                                new PowerEase() { EasingMode = EasingMode.EaseInOut }));

                Storyboard.SetTarget(refAnim1, m_refPART_FreeCountdown);
                Storyboard.SetTargetProperty(refAnim1, new PropertyPath("(RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.X)"));

                m_refStoryboardShowWatermarkAnimation.Children.Add(refAnim1);

                // Visibility is set before Begin so the first animated frame is drawn. The target
                // was set directly with SetTarget, and Begin receives the grid as the containing
                // object.
                m_refPART_FreeCountdown.Visibility = Visibility.Visible;
                m_refStoryboardShowWatermarkAnimation.Begin(m_refPART_FreeCountdown);
            }
            else if (m_refPART_FreeCountdown != null)
            {
                m_refPART_FreeCountdown.Visibility = Visibility.Hidden;
            }
        }

        #endregion // IsPreviewFreeCountdownVisible

        #region FreePlayTimeout

        /// <summary>
        /// 'Free' plays countdown timeout, expressed as a readable string.
        /// stored in a private field in order to remove the binding with the FreeCountdownValue property.
        /// </summary>
        protected string m_refFreePlayTimeout = "";

        /// <summary>
        /// 'Free' plays countdown timeout, expressed as a readable string.
        /// </summary>
        public string FreePlayTimeout
        {
            get
            {
                return m_refFreePlayTimeout;
            }
            set
            {
                // The constructor writes the backing field directly, so the text it formats never
                // passes through this setter.
                string refOldFreeCountdownTimeoutValue = m_refFreePlayTimeout;
                m_refFreePlayTimeout = value;
                HandleFreePlayTimeoutChanged(refOldFreeCountdownTimeoutValue, m_refFreePlayTimeout);
            }
        }

        protected void HandleFreePlayTimeoutChanged(string oldValue, string newValue)
        {
            //henceforth, the new value is not used. This property is used only to a label generation process, do once (not dynamic update).
        }

        #endregion //FreeCountdownTimeout

        #region FreeCountdownValue

        /// <summary>
        /// Current value of the 'Free' countdown.
        /// </summary>
        protected string m_refFreeCountdownValue;

        /// <summary>
        /// Current value of the 'Free' countdown (updated each second).
        /// </summary>
        public string FreeCountdownValue
        {
            get
            {
                return m_refFreeCountdownValue;
            }
            set
            {
                // FreeCountdownValue is a plain CLR property. The setter forwards every assignment
                // to the handler, which copies the text into the template Run.
                string refOldValue = m_refFreeCountdownValue;
                m_refFreeCountdownValue = value;
                HandleFreeCountdownValueChanged(refOldValue, m_refFreeCountdownValue);
            }
        }

        /// <summary>
        /// bIgnoreCountDownChanged is set while the Run's Text is written and cleared afterwards,
        /// so any call that arrives during that write is skipped. A null value is shown as an empty
        /// string. Before OnApplyTemplate finds the Run, values are stored but not displayed.
        /// </summary>
        protected void HandleFreeCountdownValueChanged(string oldValue, string newValue)
        {
            if (bIgnoreCountDownChanged == false)
            {
                bIgnoreCountDownChanged = true;
                if (m_refPART_FreeCountdownText != null)
                {
                    if (newValue != null)
                    {
                        m_refPART_FreeCountdownText.Text = newValue;
                    }
                    else
                    {
                        m_refPART_FreeCountdownText.Text = "";
                    }
                }
                bIgnoreCountDownChanged = false;
            }
        }

        #endregion //FreeCountdownValue

        #region GoToEditModeCommand

        /// <summary>
        /// Created in both constructors and never replaced, so bindings to GoToEditModeCommand
        /// always get the same instance.
        /// </summary>
        protected IFWDelegateCommand m_cmdGoToEditModeCommand = null;

        public virtual IFWDelegateCommand GoToEditModeCommand
        {
            get
            {
                return m_cmdGoToEditModeCommand;
            }
        }

        /// <summary>
        /// Ignores its argument and only raises PreviewOverlayClosed. Listeners to that event
        /// decide what leaving the preview does.
        /// </summary>
        protected void ExecuteGoToEditModeCommand(object objArguments)
        {
            this.RaisePreviewOverlayClosed();
        }

        #endregion

        #region WatermarkTappedCommand

        /// <summary>
        /// Created once in each constructor. Executing it runs ExecuteWatermarkTappedCommand below.
        /// </summary>
        protected IFWDelegateCommand m_cmdWatermarkTappedCommand = null;

        public virtual IFWDelegateCommand WatermarkTappedCommand
        {
            get
            {
                return m_cmdWatermarkTappedCommand;
            }
        }

        /// <summary>
        /// Starts from the configured server URL with /Pricing.aspx appended. A non-empty watermark
        /// URL, fetched earlier by UpdateWatermarkVisibility, overrides it. The chosen string must
        /// parse as an absolute http or https URI before it is passed to Process.Start. Any
        /// exception, from reading the configuration or from starting the process, is logged at
        /// medium priority instead of escaping the command.
        /// </summary>
        protected void ExecuteWatermarkTappedCommand(object objArguments)
        {
            try
            {
                //Navigate to pricing page in default browser
                string url = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl + "/Pricing.aspx";

                if (!string.IsNullOrEmpty(m_strWatermarkURL))
                {
                    url = m_strWatermarkURL;
                }

                // Only web addresses are opened
                Uri refUri;
                // Example: a relative string fails TryCreate, and an absolute file URI passes
                // TryCreate but fails the scheme test. Both return without opening anything and
                // without logging.
                if (!Uri.TryCreate(url, UriKind.Absolute, out refUri) ||
                    (refUri.Scheme != Uri.UriSchemeHttp && refUri.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }

                Process.Start(refUri.AbsoluteUri);
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(null, exc.Message, IFWLogPriority.Medium);
            }
        }

        #endregion

        #endregion // Properties

        #region Visual Parts

        /// <summary>
        /// Observer to force the watermark to stay visible.
        /// </summary>
        private IFWPreventSnoopToHide m_refWatermarkObserver = new IFWPreventSnoopToHide();

        /// <summary>
        /// DoFlipScreen rotates and scales this part, and replaces its RenderTransform on each
        /// flip.
        /// </summary>
        protected Viewbox m_refPART_Viewbox = null;

        /// <summary>
        /// CleanUpLayerTemplateParts disposes and nulls this layer before the template is applied
        /// again and on Dispose.
        /// </summary>
        protected LayerControl m_refPART_BottomLayer = null;

        protected LayerControl m_refPART_TopLayer = null;

        /// <summary>
        /// Grid that displays the message 'Press and hold to play...'
        /// </summary>
        protected Grid m_refPART_PreviewGuidance = null;

        /// <summary>
        /// Grid that displays the message 'Screens in this experience will not be displayed'.
        /// </summary>
        protected Grid m_refPART_FreeOverlay = null;

        /// <summary>
        /// Grid that displays the countdown until end of 'Free' timeout.
        /// </summary>
        protected Grid m_refPART_FreeCountdown = null;

        /// <summary>
        /// Text of the 'Free' time countdown (each second).
        /// </summary>
        protected System.Windows.Documents.Run m_refPART_FreeCountdownText = null;

        /// <summary>
        /// TextBlock containing the full countdown (text + value). This is the parameter used to update the font size initially.
        /// </summary>
        protected TextBlock m_refPART_FreeCountdownTextBlock = null;

        /// <summary>
        /// TextBlock containing the free countdown label for tablets.
        /// </summary>
        protected TextBlock m_refPART_FREECountdownTextBlockLabel;

        /// <summary>
        /// UpdateWatermarkVisibility and OnRenderSizeChanged use this part and the polygon without
        /// null checks. The template must therefore provide PART_Watermark and
        /// PART_InteractiveWatermarkPolygon with these types.
        /// </summary>
        protected Grid m_refPART_Watermark = null;

        /// <summary>
        /// Covers the lower-right half of the watermark box, as laid out in OnRenderSizeChanged. It
        /// is made visible only when a watermark URL is known.
        /// </summary>
        protected Polygon m_refPART_InteractiveWatermarkPolygon = null;

        /// <summary>
        /// Watermark URL opened when the watermark is tapped
        /// </summary>
        protected string m_strWatermarkURL = null;

	    /// <summary>
	    /// Holds the ScreenControls. During a transition the previous and the current control sit
	    /// here together, and the later-added one draws on top.
	    /// </summary>
	    protected Grid m_refPART_ScreensHost = null;

        /// <summary>
        /// The screen shown now. DoNavigate moves it into m_refPreviousScreenControl before it
        /// builds a new one.
        /// </summary>
        public ScreenControl m_refCurrentScreenControl = null;

        /// <summary>
        /// Kept only until the transition ends. CleanUpPreviousScreen clears this field before it
        /// disposes the old control.
        /// </summary>
        protected ScreenControl m_refPreviousScreenControl = null;

        /// <summary>
        /// Non-null only between DoNavigate choosing an animator and OnScreenTransitionCompleted or
        /// CleanUpTransition. DoNavigate uses it to tell whether a transition is still running.
        /// </summary>
        protected AbstractTransitionAnimator m_refCurrentTransition = null;

        /// <summary>
        /// Holds at most one action. It runs once, when the transition completes or earlier if a
        /// new DoNavigate interrupts, and is nulled after it runs.
        /// </summary>
        protected Action m_actPostTransitionAction = null;

        /// <summary>
        /// Current storyboard used to flip presentation for local multi-touch preview
        /// </summary>
        protected Storyboard m_refStoryboardUsedToFlipPresentation = null;

        /// <summary>
        /// DoNavigate shows it before a timed transition, and it is masked just before the animator
        /// starts. Dispose disposes it and nulls the field, so later calls that check for null skip
        /// it.
        /// </summary>
        protected LoadingWindow m_refLoadingWindow = new LoadingWindow();
        #endregion // Visual Parts

        #region Private Members

        /// <summary>
        /// Measures the loading time of a space.
        /// </summary>
        private Stopwatch m_watch = new Stopwatch();

        /// <summary>
        /// used to ignore textProperty change of the Free countdown.
        /// </summary>
        private bool bIgnoreCountDownChanged = false;

        /// <summary>
        /// Watermark image default width
        /// </summary>
        protected int nInitialWatermarkWidth = 320;

        /// <summary>
        /// All base sizes here belong to the 1920x1080 reference layout and are multiplied by the
        /// uniform ratio whenever the render size changes.
        /// </summary>
        protected int nInitialWatermarkHeight = 290;

        /// <summary>
        /// Used only as the slide-in distance. The countdown grid's Width is never set from it.
        /// </summary>
        protected int nInitialCountdownWidth = 373;

        /// <summary>
        /// Countdown image height
        /// </summary>
        protected int nInitialCountdownHeight = 290;

        /// <summary>
        /// Font size used for the time countdown label
        /// </summary>
        protected double nInitialCountdownFontSize = 29.7;

        /// <summary>
        /// The date at which the current dispatcher measure started
        /// </summary>
        private DateTime? m_refMeasureStartDate;

        /// <summary>
        /// The name of the current dispatcher measure
        /// </summary>
        private string m_sMeasureName;

        #endregion // Private Members

        #region Construction

        /// <summary>
        /// With no services locator there is no restriction service to ask, so FreePlayTimeout
        /// stays empty.
        /// </summary>
        public PresentationControl()
        {
            IsNotifyVisualActivity = false;
            m_cmdGoToEditModeCommand = new IFWDelegateCommand(ExecuteGoToEditModeCommand);
            m_cmdWatermarkTappedCommand = new IFWDelegateCommand(ExecuteWatermarkTappedCommand);
        }

        /// <summary>
        /// When the locator offers IServerRestrictionsService, the play timeout in seconds is
        /// turned once into the readable text held by FreePlayTimeout. Later changes on the server
        /// side are not picked up.
        /// </summary>
        public PresentationControl(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            IsNotifyVisualActivity = false;
            m_cmdGoToEditModeCommand = new IFWDelegateCommand(ExecuteGoToEditModeCommand);
            m_cmdWatermarkTappedCommand = new IFWDelegateCommand(ExecuteWatermarkTappedCommand);
            if (refServicesLocator != null && refServicesLocator.HasService<IServerRestrictionsService>())
            {
                int secondsCount = refServicesLocator.Resolve<IServerRestrictionsService>().GetPlayTimeout();

                // Examples: 45 gives "45 seconds", 120 gives "2 minutes", and 150 gives "2 minutes
                // and 30 seconds" (150 / 60 = 2, 150 % 60 = 30). Zero and negative counts fall
                // into this first branch.
                if (secondsCount < 60) //less than a minute
                {
                    m_refFreePlayTimeout = secondsCount.ToString() + " seconds";
                }
                else if ((secondsCount % 60) == 0)
                {
                    m_refFreePlayTimeout = (secondsCount / 60).ToString() + " minutes";
                }
                else
                {
                    m_refFreePlayTimeout = (secondsCount / 60).ToString() + " minutes and " + (secondsCount % 60).ToString() + " seconds";
                }
            }
        }

        #endregion // Construction

        #region IFWVisualControl Members

        /// <summary>
        /// Moves the ItemRemoved subscription from the old view model's Screens to the new one,
        /// then rebuilds the screen controls from scratch. The rebuild also runs when either view
        /// model is not a PresentationVM, in which case PrepareScreenControls leaves the host
        /// empty.
        /// </summary>
        protected override void OnViewModelChanged(IFWVisualVM oldViewModel, IFWVisualVM newViewModel)
        {
            base.OnViewModelChanged(oldViewModel, newViewModel);

            if (oldViewModel != null)
            {
                PresentationVM oldPresentationVM = oldViewModel as PresentationVM;
                if (oldPresentationVM != null)
                {
                    if (oldPresentationVM.Screens != null)
                    {
                        oldPresentationVM.Screens.ItemRemoved -= OnScreensItemRemoved;
                    }
                }
            }

            if (newViewModel != null)
            {
                PresentationVM newPresentationVM = newViewModel as PresentationVM;
                if (newPresentationVM != null)
                {
                    if (newPresentationVM.Screens != null)
                    {
                        newPresentationVM.Screens.ItemRemoved += OnScreensItemRemoved;
                    }
                }
            }

            CleanUpScreenControls();
            PrepareScreenControls();
        }

        /// <summary>
        /// Each ScreenControl receives the locator when it is created, so a new locator means every
        /// screen control is disposed and created again.
        /// </summary>
        protected override void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            base.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
            CleanUpScreenControls();
            PrepareScreenControls();
        }

        /// <summary>
        /// In the designer nothing runs, not even base.OnApplyTemplate. Otherwise the screens and
        /// layers are disposed before the part fields are reassigned, because cleanup removes the
        /// old controls from the previous host grid, which those fields still reference.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                base.OnApplyTemplate();

                CleanUpScreenControls();
                CleanUpLayerTemplateParts();

                m_refPART_Viewbox = this.GetTemplateChild("PART_Viewbox") as Viewbox;
                m_refPART_ScreensHost = this.GetTemplateChild("PART_ScreensHost") as Grid;
                m_refPART_BottomLayer = this.GetTemplateChild("PART_BottomLayer") as LayerControl;
                m_refPART_TopLayer = this.GetTemplateChild("PART_TopLayer") as LayerControl;
                m_refPART_PreviewGuidance = this.GetTemplateChild("PART_PreviewGuidance") as Grid;
                m_refPART_FreeOverlay = this.GetTemplateChild("PART_FREEOverlay") as Grid;
                m_refPART_FreeCountdown = this.GetTemplateChild("PART_FREECountdown") as Grid;
                m_refPART_FreeCountdownText = this.GetTemplateChild("PART_FREECountdownText") as System.Windows.Documents.Run;
                m_refPART_FreeCountdownTextBlock = this.GetTemplateChild("PART_FREECountdownTextBlock") as TextBlock;
                m_refPART_FREECountdownTextBlockLabel = this.GetTemplateChild("PART_FREECountdownTextBlockLabel") as TextBlock;
                m_refPART_Watermark = this.GetTemplateChild("PART_Watermark") as Grid;
                m_refPART_InteractiveWatermarkPolygon = this.GetTemplateChild("PART_InteractiveWatermarkPolygon") as Polygon;

                // The observer is paused while its target changes. It is turned back on only when
                // UpdateWatermarkVisibility decides a watermark must show.
                m_refWatermarkObserver.IsActive = false;
                m_refWatermarkObserver.Target = m_refPART_Watermark;

                // From here on the license service calls back on every check-code change until
                // Dispose unsubscribes. The call that follows sets the initial watermark state.
                IFWLicenseService.Instance.LicenseCheckCodeChanged += OnLicenseCheckCodeChanged;
                UpdateWatermarkVisibility();
                PrepareScreenControls();
            }
        }

        #endregion // IFWVisualControl Members

        #region Event Handlers

        /// <summary>
        /// A removed screen triggers a full rebuild only when the runtime service reports design
        /// mode. At runtime the event is ignored here.
        /// </summary>
        protected void OnScreensItemRemoved(object sender, Events.IFWGenericEventArgs<object> e)
        {
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IIFWRuntimeService>() && this.ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
            {
                CleanUpScreenControls();
                PrepareScreenControls();
            }
        }

        /// <summary>
        /// Order matters. The left and entered callbacks fire while the previous control still
        /// exists, and then it is removed and disposed. Timing is logged, the animator is detached
        /// and disposed, the queued action runs, and the deferred pools paused at transition start
        /// resume. A dispatcher measure then times how long the new screen takes to settle.
        /// </summary>
        protected void OnScreenTransitionCompleted(object source, EventArgs e)
        {
            NotifyTransitionEnded();

            CleanUpPreviousScreen();

            m_watch.Stop();
            if (m_refCurrentScreenControl != null)
            {
                // Example: with 830 ms elapsed and a 500 ms transition, the entry reads "took 830
                // ms with a transition of 500 ms".
                IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "==> Loading space "
                + m_refCurrentScreenControl.ViewModel.Name
                + " took "
                + m_watch.ElapsedMilliseconds
                + " ms with a transition of "
                + (m_refCurrentTransition == null ? 0 : m_refCurrentTransition.Duration.TimeSpan.TotalMilliseconds)
                + " ms", IFWLogPriority.Medium);
            }
            m_watch.Reset();
            CleanUpTransition();

            if (m_actPostTransitionAction != null)
            {
                m_actPostTransitionAction();
                m_actPostTransitionAction = null;
            }

            IFWDeferredActionsPool.RestartAllPools();
            if (m_refCurrentScreenControl != null)
            {
                StartDispatcherMeasure("==> Display space " + m_refCurrentScreenControl.ViewModel.Name);
            }
        }

        /// <summary>
        /// Some modules need to know when a transition is about to start or is complete.
        /// </summary>
        private void NotifyTransitionStarted()
        {
            // call handlerleaving
            if (m_refPreviousScreenControl != null)
            {
                (m_refPreviousScreenControl.ViewModel as ScreenVM).HandleLeaving();
            }

            // call handlerEntering
            if (m_refCurrentScreenControl != null)
            {
                (m_refCurrentScreenControl.ViewModel as ScreenVM).HandleEntering();
            }
        }

        /// <summary>
        /// Some modules need to know when a transition is about to start or is complete.
        /// </summary>
        private void NotifyTransitionEnded()
        {
         
            // The previous view model is cast with as and used without a check, so it must be a
            // ScreenVM. After entry, the current view is switched to OnlyBackground loading, the
            // same mode PrepareScreenControls uses; DoNavigate sets Complete before it builds the
            // control.
            if (m_refPreviousScreenControl != null)
                (m_refPreviousScreenControl.ViewModel as ScreenVM).HandleLeft();

            if (m_refCurrentScreenControl != null)
            {
                ScreenVM oScreenVM = m_refCurrentScreenControl.ViewModel as ScreenVM;
                if (oScreenVM != null)
                {
                    if (oScreenVM.ScreenView != null)
                    {
                        oScreenVM.ScreenView.ScreenLoadingMode = ScreenLoadingMode.OnlyBackground;
                    }
                    oScreenVM.HandleEntered();
                }
            }          
        }

        /// <summary>
        /// Tears the flip storyboard down. It unhooks itself, stops and removes the storyboard from
        /// the Viewbox, clears each animation's target so nothing still points at the Viewbox, and
        /// forgets the storyboard. If either field is null by then, it returns at once.
        /// </summary>
        protected void OnStoryboardFlipPresentationCompleted(object sender, EventArgs e)
        {
            if (m_refStoryboardUsedToFlipPresentation == null || m_refPART_Viewbox == null)
            {
                return;
            }

            m_refStoryboardUsedToFlipPresentation.Completed -= OnStoryboardFlipPresentationCompleted;
            m_refStoryboardUsedToFlipPresentation.Stop(m_refPART_Viewbox);
            m_refStoryboardUsedToFlipPresentation.Remove(m_refPART_Viewbox);
            foreach (Timeline oRawAnim in m_refStoryboardUsedToFlipPresentation.Children)
            {
                Storyboard.SetTarget(oRawAnim, null);
            }
            m_refStoryboardUsedToFlipPresentation.Children.Clear();
            m_refStoryboardUsedToFlipPresentation = null;
        }

        /// <summary>
        /// Runs on the first rendering pass after DoNavigate subscribed it, so the new control has
        /// been laid out once, and it unsubscribes immediately so it fires only once. The start is
        /// posted at Send priority. Pools are paused so pooled deferred actions do not run during
        /// the animation, the loading window is masked, and the animator starts unless the
        /// navigation was cleared in between.
        /// </summary>
        protected void OnTransitionStartDeferredRendering(object sender, EventArgs e)
        {
            CompositionTarget.Rendering -= OnTransitionStartDeferredRendering;

            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                IFWDeferredActionsPool.PauseAllPools();

                if (m_refLoadingWindow != null)
                    m_refLoadingWindow.Mask();

                if (m_refCurrentTransition != null)
                {
                    m_refCurrentTransition.Start(this);
                }
            }));
        }

        /// <summary>
        /// Cancels a transition whether or not it has started. It drops a pending render hook,
        /// resumes pools the start step may have paused, and then disposes the animator and the
        /// previous screen. Dispose calls this.
        /// </summary>
        protected void ClearTransitionDeferredRendering()
        {
            CompositionTarget.Rendering -= OnTransitionStartDeferredRendering;

            IFWDeferredActionsPool.RestartAllPools();

            CleanUpTransition();
            CleanUpPreviousScreen();
        }

        /// <summary>
        /// The update touches template parts, so it runs through InvokeOnUIThread at Send priority
        /// rather than directly in the raising context.
        /// </summary>
        private void OnLicenseCheckCodeChanged(object sender, EventArgs e)
        {
            this.InvokeOnUIThread(() => UpdateWatermarkVisibility(), DispatcherPriority.Send);
        }

        #endregion // Event Handlers

        #region Instance Methods

        /// <summary>
        /// Returns without touching anything when there is no PresentationVM, no model or no
        /// locator, so the watermark keeps its template visibility until a later call succeeds. A
        /// watermark shows when the license service instance is null, when its edition level is
        /// null or blank, or when the level equals "FREE" exactly; any other edition hides it.
        /// </summary>
        public void UpdateWatermarkVisibility()
        {
            PresentationVM oPresentation = this.ViewModel as PresentationVM;
            if (oPresentation == null)
            {
                return;
            }

            PresentationModel oPresentationModel = oPresentation.Model;
            if (oPresentationModel == null)
            {
                return;
            }
            if (ServicesLocator == null)
            {
                return;
            }

            bool bDisplayWatermark = false;
            if (IFWLicenseService.Instance == null)
            {
                bDisplayWatermark = true;
            }
            else
            {
                string strEditionLevel = IFWLicenseService.Instance.EditionLevel;
                // Specific case when the edition is null or empty, it means no license or submode
                // FreeWare is considered as edition with watermark
                if (String.IsNullOrWhiteSpace(strEditionLevel))
                {
                    bDisplayWatermark = true;
                }
                // The comparison is case-sensitive. Example: "FREE" shows the watermark, while
                // "Free" or "PRO" leaves it hidden.
                if (strEditionLevel == "FREE")
                {
                    bDisplayWatermark = true;
                }

            }

            if (bDisplayWatermark == true)
            {
                // The polygon follows the URL only when the restriction service exists. Without
                // that service, both the polygon's visibility and m_strWatermarkURL keep their
                // previous values.
                m_refPART_Watermark.Visibility = Visibility.Visible;
                
                // Try to get the watermark URL if exists
                if (ServicesLocator != null && this.ServicesLocator.HasService<IServerRestrictionsService>())
                {
                    m_strWatermarkURL = this.ServicesLocator.Resolve<IServerRestrictionsService>().GetWatermarkURL();
                    if (String.IsNullOrEmpty(m_strWatermarkURL) == false)
                        m_refPART_InteractiveWatermarkPolygon.Visibility = Visibility.Visible;
                    else
                        m_refPART_InteractiveWatermarkPolygon.Visibility = Visibility.Hidden;
                }

                // The observer is reactivated only after the grid has been made visible, so it
                // watches the shown state.
                m_refWatermarkObserver.IsActive = true;
            }
            else
            {
                m_refWatermarkObserver.IsActive = false;
                m_refPART_Watermark.Visibility = Visibility.Hidden;
                m_refPART_InteractiveWatermarkPolygon.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Rescales the overlay parts from their 1920x1080 base sizes on every resize. The
        /// watermark observer is paused while sizes change and set active again at the end,
        /// whatever the license state. All parts used here must exist.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            m_refWatermarkObserver.IsActive = false;
           
            Size refBaseWatermarkSize = new Size(nInitialWatermarkWidth, nInitialWatermarkHeight);
            Size refBaseCountdownSize = new Size(nInitialCountdownWidth, nInitialCountdownHeight);
            Size refBaseVisualSize = new Size(1920, 1080);
            Size refScreenSize = new Size(ActualWidth, ActualHeight);
            // Example: if the helper yields 0.5 on both axes, the watermark becomes 160x145, the
            // countdown height 145, and both label fonts 29.7 x 0.5 = 14.85.
            Size refUniformRatio = IFWVisualHelper.ComputeUniformRatio(refBaseVisualSize, refScreenSize);

            m_refPART_Watermark.Width = refBaseWatermarkSize.Width * refUniformRatio.Width;
            m_refPART_Watermark.Height = refBaseWatermarkSize.Height * refUniformRatio.Height;

            double x = m_refPART_Watermark.Width;
            double y = m_refPART_Watermark.Height;
            // Triangle with corners at bottom-left, top-right and bottom-right of the watermark
            // box. It covers the half below the diagonal running from bottom-left to top-right,
            // using the size just computed.
            m_refPART_InteractiveWatermarkPolygon.Points = new PointCollection
            {
                new Point(0, y),
                new Point(x, 0),
                new Point(x, y)
            };

            // Only the countdown height is scaled here. Its horizontal slide distance is computed
            // again in HandleIsPreviewFreeCountdownVisibleChanged each time it is shown.
            m_refPART_FreeCountdown.Height = refBaseCountdownSize.Height * refUniformRatio.Height;

            // the countdown label font size (Free use only)
            double dLabelFontSize = nInitialCountdownFontSize;
            m_refPART_FreeCountdownTextBlock.FontSize = dLabelFontSize * refUniformRatio.Height;
            m_refPART_FREECountdownTextBlockLabel.FontSize = dLabelFontSize * refUniformRatio.Height;

            m_refWatermarkObserver.IsActive = true;
        }

        /// <summary>
        /// Needs the host grid, a services locator and a PresentationVM; if any is missing, nothing
        /// is built. This is why OnApplyTemplate, OnViewModelChanged and OnServicesLocatorChanged
        /// all call it. The dispatcher measure starts even when the current screen or its view is
        /// null.
        /// </summary>
        protected void PrepareScreenControls()
        {
            if (m_refPART_ScreensHost != null && this.ServicesLocator != null)
            {
                if (this.ViewModel is PresentationVM)
                {
                    var oPresentationVM = this.ViewModel as PresentationVM;

                    ScreenVM oScreen = oPresentationVM.CurrentScreen;

                    StartDispatcherMeasure("==> First space " + this.ViewModel.Name + " display");
                    if (oScreen != null && oScreen.ScreenView != null)
                    {
                        // The startup screen is built with OnlyBackground loading, whereas
                        // DoNavigate targets load with Complete.
                        oScreen.ScreenView.ScreenLoadingMode = ScreenLoadingMode.OnlyBackground;

                        m_refCurrentScreenControl = CreateScreenControl(oScreen);

                        // Transition done manually here, because AbstractTransitionAnimator cannot handle
                        // the startup space if no transition effect is defined
                        NotifyTransitionStarted();
                        NotifyTransitionEnded();

                        // Posted at Background priority, so it runs after pending higher-priority
                        // work such as layout. m_refCurrentScreenControl is read when the callback
                        // runs, so it focuses whichever control is current at that time.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // After a transition effect with a screen, the focus is on the last touch used, this focus is
                            // intercepted by the new screen, because the datacontext is not ok at this moment.
                            // The focus is then set on the PresentationControl to avoid this.
                            try
                            {
                                Window parent = IFWVisualHelper.FindAncestor<Window>(this);
                                if (parent != null)
                                {
                                    parent.Activate();
                                }
                            }
                            catch (Exception e)
                            {
                                IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "Can't find parent window to activate for current PresentationControl. \n" + e, IFWLogPriority.Medium);
                            }
                            if (m_refCurrentScreenControl != null)
                            {
                                m_refCurrentScreenControl.Focus();
                                Keyboard.Focus(m_refCurrentScreenControl);
                                FocusManager.SetFocusedElement(this, m_refCurrentScreenControl);
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// The current and previous controls are removed and disposed first. The loop then disposes
        /// any remaining IDisposable child of the host, and Clear drops the non-disposable ones
        /// too.
        /// </summary>
        protected void CleanUpScreenControls()
        {
            CleanUpCurrentScreen();
            CleanUpPreviousScreen();

            if (m_refPART_ScreensHost != null)
            {
                foreach (object oChild in m_refPART_ScreensHost.Children)
                {
                    if (oChild is IDisposable)
                    {
                        (oChild as IDisposable).Dispose();
                    }
                }
                m_refPART_ScreensHost.Children.Clear();
            }
        }

        /// <summary>
        /// Each layer is disposed and its field nulled. OnApplyTemplate calls this before it looks
        /// the layers up again, and Dispose calls it as well.
        /// </summary>
        protected void CleanUpLayerTemplateParts()
        {
            if (m_refPART_BottomLayer != null)
            {
                m_refPART_BottomLayer.Dispose();
                m_refPART_BottomLayer = null;
            }

            if (m_refPART_TopLayer != null)
            {
                m_refPART_TopLayer.Dispose();
                m_refPART_TopLayer = null;
            }
        }

        /// <summary>
        /// The control is removed from the host before it is disposed, and the field is cleared so
        /// later cleanups skip it.
        /// </summary>
        private void CleanUpCurrentScreen()
        {
            if (m_refCurrentScreenControl != null)
            {
                if (m_refPART_ScreensHost != null)
                {
                    m_refPART_ScreensHost.Children.Remove(m_refCurrentScreenControl);
                }
                m_refCurrentScreenControl.Dispose();
                m_refCurrentScreenControl = null;
            }
        }

        /// <summary>
        /// The field is cleared before any work. A call made while this one is still running, for
        /// example through the IsVisible change or Dispose, then finds nothing and cannot dispose
        /// the same control twice. Setting IsVisible to false undoes the true set by
        /// CreateScreenControl.
        /// </summary>
        private void CleanUpPreviousScreen()
        {
            ScreenControl refPreviousScreenControl = m_refPreviousScreenControl;
            m_refPreviousScreenControl = null;

            if (refPreviousScreenControl != null)
            {
                if (refPreviousScreenControl.ViewModel != null)
                {
                    refPreviousScreenControl.ViewModel.IsVisible = false;
                }

                if (m_refPART_ScreensHost != null)
                {
                    m_refPART_ScreensHost.Children.Remove(refPreviousScreenControl);
                }

                refPreviousScreenControl.Dispose();
            }
        }

        /// <summary>
        /// Does nothing when no animator is held. Otherwise the completion handler is detached
        /// before disposal, so the animator cannot call OnScreenTransitionCompleted afterwards.
        /// </summary>
        public void CleanUpTransition()
        {
            if (m_refCurrentTransition != null)
            {
                m_refCurrentTransition.Completed -= OnScreenTransitionCompleted;
                m_refCurrentTransition.Dispose();
                m_refCurrentTransition = null;
            }
        }

        /// <summary>
        /// Returns null when there is no screen or the template has not supplied the host.
        /// Otherwise it marks the screen visible, creates a control that shares this locator, and
        /// appends it to the host, where it draws above any previous control.
        /// </summary>
        protected ScreenControl CreateScreenControl(ScreenVM refScreen)
        {
            if (refScreen == null || m_refPART_ScreensHost == null)
            {
                return null;
            }

            refScreen.IsVisible = true;

            ScreenControl refScreenControl = new ScreenControl(this.ServicesLocator);
            refScreenControl.ViewModel = refScreen;
            m_refPART_ScreensHost.Children.Add(refScreenControl);

            return refScreenControl;
        }

        /// <summary>
        /// Passes the flag to the current screen control. With no screen shown, it does nothing.
        /// </summary>
        public void TakeSnapshot(bool bIsTemporarySnapshot = false)
        {
            if (m_refCurrentScreenControl != null)
            {
                m_refCurrentScreenControl.TakeSnapshot(bIsTemporarySnapshot);
            }
        }

        /// <summary>
        /// Copies the .jpg files from Snapshots\Temp into Snapshots, overwriting same-named files,
        /// and refreshes the model's snapshot resources; then it deletes Temp with everything left
        /// in it. With no Temp directory there is nothing to do. Any failure is logged at high
        /// priority, and the Temp directory is then not deleted.
        /// </summary>
        public void SaveTemporarySnapshots()
        {
            try
            {
                string strSnapshotDirectory = GetExperienceSnapshotsDirectory();
                string strSnapshotDir = strSnapshotDirectory;
                if (String.IsNullOrWhiteSpace(strSnapshotDirectory))
                {
                    IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "Can't determine where space snapshot should be saved !", IFWLogPriority.Medium);
                    return;
                }
                strSnapshotDirectory = Path.Combine(strSnapshotDirectory, "Temp");

                if (Directory.Exists(strSnapshotDirectory) == false)
                {
                    return;
                }

                // Retrieve all screen snapshots pictures
                String[] aSnapshotFiles = IFWFileHelper.GetFiles(strSnapshotDirectory, false);
                for (int i = 0; i < aSnapshotFiles.Count(); i++)
                {
                    String strFile = aSnapshotFiles[i];
                    // The extension is lowercased, so .JPG files are copied too. Files with other
                    // extensions are not copied and go away with the directory.
                    String strFileExtension = Path.GetExtension(strFile).ToLower();

                    if (strFileExtension == ".jpg")
                    {
                        // Put the new snapshot in the snapshot directory
                        String strSnapshotFile = Path.GetFileName(strFile);
                        String strNewSnapshotFilePath = Path.Combine(strSnapshotDir, strSnapshotFile);
                        File.Copy(strFile, strNewSnapshotFilePath, true);

                        // Update the space container preview with the new snapshot
                        var refPresentationVM = this.ViewModel as PresentationVM;
                        if (refPresentationVM != null)
                        {
                            refPresentationVM.Model.UpdateSnapshotResource(strFile);

                            // Update the experience preview and set it to the first space: model update
                            String strSpaceName = null;
                            // The preview image belongs to the startup space or, when none is set,
                            // to the first space in the model's list.
                            if (refPresentationVM.Model.StartUpSpace == null)
                            {
                                strSpaceName = refPresentationVM.Model.Spaces.FirstOrDefault().Name;
                            }
                            else
                            {
                                strSpaceName = refPresentationVM.Model.StartUpSpace.Name;
                            }
                            if (strSpaceName != null)
                            {
                                // A space's snapshot file is named after the hash code of its name
                                // in hex plus .jpg. A match is also copied to default.jpg as the
                                // experience preview. Example: a hash of 255 formats as "ff", so
                                // the file must be ff.jpg; a negative hash prints as eight hex
                                // digits.
                                if (strSpaceName.GetHashCode().ToString("x2") + ".jpg" == strSnapshotFile)
                                {
                                    string strDefaultPreviewPath = Path.Combine(strSnapshotDir, "default.jpg");
                                    File.Copy(strFile, strDefaultPreviewPath, true);
                                    refPresentationVM.Model.UpdateSnapshotResource(strDefaultPreviewPath);
                                }
                            }
                        }
                    }
                }

                // Remove temporary snapshot directory
                Directory.Delete(strSnapshotDirectory, true);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Unable to save temporary space snapshots", e, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Combines RuntimeLocalPath, RuntimeDataPath and Snapshots from the runtime service. It
        /// returns null when the locator or the service is missing, and SaveTemporarySnapshots
        /// treats null and blank alike.
        /// </summary>
        public string GetExperienceSnapshotsDirectory()
        {
            String strSnapshotDirectory = null;
            if (this.ServicesLocator != null && this.ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
            {
                IIFWRuntimeService refRuntimeService = this.ServicesLocator.Resolve<IIFWRuntimeService>();
                strSnapshotDirectory = Path.Combine(Path.Combine(refRuntimeService.RuntimeLocalPath, refRuntimeService.RuntimeDataPath), "Snapshots");
            }
            return strSnapshotDirectory;
        }

        /// <summary>
        /// Works in three phases. It first finishes the previous navigation: with an animator still
        /// held, it drops the pending start, resumes pools, fires the ended callbacks, disposes the
        /// animator and old screen, and runs the queued action. With no animator but a leftover
        /// screen or action, it does the same without the animator steps. It then queues the new
        /// action, picks an animator for a non-zero duration, and builds the new control.
        /// </summary>
        public void DoNavigate(ScreenVM refTargetScreen, AbstractScreenTransition refTransition, Action actPostTransitionAction = null)
        {
            // Start resumes the stopwatch without clearing it. It is reset only after a load has
            // been logged.
            m_watch.Start();
            if (m_refCurrentTransition != null)
            {
                CompositionTarget.Rendering -= OnTransitionStartDeferredRendering;
                IFWDeferredActionsPool.RestartAllPools();

                NotifyTransitionEnded();

                CleanUpTransition();
                CleanUpPreviousScreen();

                if (m_actPostTransitionAction != null)
                {
                    m_actPostTransitionAction();
                    m_actPostTransitionAction = null;
                }
            }
            else if (m_refPreviousScreenControl != null || m_actPostTransitionAction != null)
            {
                NotifyTransitionEnded();

                CleanUpPreviousScreen();

                if (m_actPostTransitionAction != null)
                {
                    m_actPostTransitionAction();
                    m_actPostTransitionAction = null;
                }
            }

            m_actPostTransitionAction = actPostTransitionAction;

            if (refTransition != null)
            {
                // Example: a 0 ms transition gets no animator and takes the no-transition path
                // below. A 400 ms transition gets one and shows the loading window, unless the
                // runtime service turns the indicator off.
                if (IFWMathHelper.Equal(refTransition.Duration.TimeSpan.TotalMilliseconds, 0) == false)
                {
                    m_refCurrentTransition = TransitionAnimatorHelper.CreateAnimator(refTransition);

                    if (m_refCurrentTransition != null)
                    {
                        bool bShowIndicator = true;

                        // Without a runtime service, the indicator defaults to shown.
                        if (this.ServicesLocator != null && this.ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
                            bShowIndicator = this.ServicesLocator.Resolve<IIFWRuntimeService>().ShowLoadingIndicator;

                        if (m_refLoadingWindow != null)
                        {
                            if (bShowIndicator)
                                m_refLoadingWindow.Show(this);
                        }
                    }
                }

            }
            // The shown control becomes the previous one before the new control exists, so both
            // sit in the host during the transition. The target's ScreenView is used without a
            // check, so a non-null target must have a view.
            m_refPreviousScreenControl = m_refCurrentScreenControl;
            if (refTargetScreen != null)
            {
                refTargetScreen.ScreenView.ScreenLoadingMode = ScreenLoadingMode.Complete;
            }

            m_refCurrentScreenControl = CreateScreenControl(refTargetScreen);

            // Leaving and entering callbacks fire after the new control is built but before any
            // animation begins.
            NotifyTransitionStarted();

            if (m_refCurrentScreenControl != null)
            {
                m_refCurrentScreenControl.Focus();


            }
            else
            {
                // Without a new control there is nothing to animate, so the animator is dropped
                // and the branch below finishes the swap.
                CleanUpTransition();
            }

            if (m_refCurrentTransition != null)
            {
                m_refCurrentTransition.SourceElement = m_refPreviousScreenControl;
                m_refCurrentTransition.TargetElement = m_refCurrentScreenControl;
                m_refCurrentTransition.Completed += OnScreenTransitionCompleted;

                // The animator starts on the next rendering pass through
                // OnTransitionStartDeferredRendering and finishes through
                // OnScreenTransitionCompleted.
                CompositionTarget.Rendering += OnTransitionStartDeferredRendering;
            }
            else
            {
                // Without an animator, the swap finishes in a Send-priority dispatcher callback
                // after this method returns. It follows the same steps as
                // OnScreenTransitionCompleted, minus the animator cleanup and pool restart, and
                // logs "with no transition".
                Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                {
                    NotifyTransitionEnded();

                    CleanUpPreviousScreen();

                    if (m_actPostTransitionAction != null)
                    {
                        m_actPostTransitionAction();
                        m_actPostTransitionAction = null;
                    }
                    if (m_watch != null)
                    {
                        m_watch.Stop();
                        if (m_refCurrentScreenControl != null)
                        {
                            IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "==> Loading space "
                                + m_refCurrentScreenControl.ViewModel.Name
                                + " took "
                                + m_watch.ElapsedMilliseconds
                                + " ms with no transition", IFWLogPriority.Medium);
                        }
                        m_watch.Reset();
                    }
                    if (m_refCurrentScreenControl != null)
                    {
                        StartDispatcherMeasure("==> Display space " + m_refCurrentScreenControl.ViewModel.Name);
                    }
                }));
            }
        }

        /// <summary>
        /// Animates the Viewbox toward the presentation's orientation. At orientation 0 it rotates
        /// from 180 to 360, that is from upside down back to upright; any other orientation rotates
        /// from 0 to that angle. Both scales ease to 1.2 at half the duration and back to 1 at the
        /// end. Example: 1 s at orientation 180 turns from 0 to 180 over 1000 ms, with the scale
        /// peaking at 500 ms.
        /// </summary>
        public void DoFlipScreen(TimeSpan refDuration)
        {
            if (m_refPART_Viewbox == null)
            {
                return;
            }

            PresentationVM m_refPresentation = this.ViewModel as PresentationVM;
            if (m_refPresentation == null)
            {
                return;
            }

            // Checking if we have to flip up-side down or to revert to normal
            double dFromAngle = IFWMathHelper.Equal(m_refPresentation.Orientation, 0) ? 180 : 0;
            double dToAngle = IFWMathHelper.Equal(m_refPresentation.Orientation, 0) ? 360 : m_refPresentation.Orientation;

            TimeSpan refZoomInTimeSpan = TimeSpan.FromMilliseconds(refDuration.TotalMilliseconds / 2);
            TimeSpan refZoomOutTimeSpan = refDuration;

            m_refStoryboardUsedToFlipPresentation = new Storyboard();
            m_refStoryboardUsedToFlipPresentation.Duration = refZoomOutTimeSpan;
            // With FillBehavior Stop the animated values are dropped when the flip ends. The
            // rotation then rests on the RotateTransform built with dToAngle.
            m_refStoryboardUsedToFlipPresentation.FillBehavior = FillBehavior.Stop;
            TransformGroup refTransformGroup = new TransformGroup();
            refTransformGroup.Children.Add(new ScaleTransform());
            refTransformGroup.Children.Add(new SkewTransform());
            refTransformGroup.Children.Add(new RotateTransform(dToAngle));
            refTransformGroup.Children.Add(new TranslateTransform());
            m_refPART_Viewbox.RenderTransform = refTransformGroup;
            m_refPART_Viewbox.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

            DoubleAnimationUsingKeyFrames refAnim1 = new DoubleAnimationUsingKeyFrames();
            refAnim1.FillBehavior = System.Windows.Media.Animation.FillBehavior.HoldEnd;
            refAnim1.KeyFrames.Add(new EasingDoubleKeyFrame(dFromAngle,
                                                            KeyTime.FromTimeSpan(TimeSpan.Zero),
                                                            new PowerEase() { EasingMode = EasingMode.EaseInOut }));
            refAnim1.KeyFrames.Add(new EasingDoubleKeyFrame(dToAngle,
                                                            KeyTime.FromTimeSpan(refZoomOutTimeSpan),
                                                            new PowerEase() { EasingMode = EasingMode.EaseInOut }));

            Storyboard.SetTarget(refAnim1, m_refPART_Viewbox);
            // Children[2] is the RotateTransform and Children[0] the ScaleTransform of the group
            // built above. Reordering that group would break these property paths.
            Storyboard.SetTargetProperty(refAnim1, new PropertyPath("(RenderTransform).(TransformGroup.Children)[2].(RotateTransform.Angle)"));

            m_refStoryboardUsedToFlipPresentation.Children.Add(refAnim1);

            DoubleAnimationUsingKeyFrames refAnim2 = new DoubleAnimationUsingKeyFrames();
            refAnim2.KeyFrames.Add(new EasingDoubleKeyFrame(1,
                                                            KeyTime.FromTimeSpan(TimeSpan.Zero),
                                                            new PowerEase() { EasingMode = EasingMode.EaseInOut }));
            refAnim2.KeyFrames.Add(new EasingDoubleKeyFrame(1.2,
                                                            KeyTime.FromTimeSpan(refZoomInTimeSpan),
                                                            new PowerEase() { EasingMode = EasingMode.EaseInOut }));
            refAnim2.KeyFrames.Add(new EasingDoubleKeyFrame(1,
                                                            KeyTime.FromTimeSpan(refZoomOutTimeSpan),
                                                            new PowerEase() { EasingMode = EasingMode.EaseInOut }));

            Storyboard.SetTarget(refAnim2, m_refPART_Viewbox);
            Storyboard.SetTargetProperty(refAnim2, new PropertyPath("(RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));

            m_refStoryboardUsedToFlipPresentation.Children.Add(refAnim2);

            DoubleAnimationUsingKeyFrames refAnim3 = new DoubleAnimationUsingKeyFrames();
            refAnim3.KeyFrames.Add(new EasingDoubleKeyFrame(1,
                                                            KeyTime.FromTimeSpan(TimeSpan.Zero),
                                                            new PowerEase() { EasingMode = EasingMode.EaseInOut }));
            refAnim3.KeyFrames.Add(new EasingDoubleKeyFrame(1.2,
                                                            KeyTime.FromTimeSpan(refZoomInTimeSpan),
                                                            new PowerEase() { EasingMode = EasingMode.EaseInOut }));
            refAnim3.KeyFrames.Add(new EasingDoubleKeyFrame(1,
                                                            KeyTime.FromTimeSpan(refZoomOutTimeSpan),
                                                            new PowerEase() { EasingMode = EasingMode.EaseInOut }));

            Storyboard.SetTarget(refAnim3, m_refPART_Viewbox);
            Storyboard.SetTargetProperty(refAnim3, new PropertyPath("(RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));

            m_refStoryboardUsedToFlipPresentation.Children.Add(refAnim3);

            m_refStoryboardUsedToFlipPresentation.Completed += OnStoryboardFlipPresentationCompleted;

            // Passing true makes the storyboard controllable.
            // OnStoryboardFlipPresentationCompleted needs that for its Stop and Remove calls to
            // act on it.
            m_refStoryboardUsedToFlipPresentation.Begin(m_refPART_Viewbox, true);
        }

        #endregion // Instance Methods

        #region Override IFWVisualControl

        /// <summary>
        /// The observer is stopped first so it no longer reacts while parts disappear. The loading
        /// window is released and the license subscription removed. The pending action is dropped
        /// so no later cleanup runs it. Then the layers, any pending transition, the animator and
        /// every screen are disposed, and the host reference is cleared.
        /// </summary>
        public override void Dispose()
        {
            m_refWatermarkObserver.IsActive = false;
            m_refWatermarkObserver.Dispose();
            
            if (m_refLoadingWindow != null)
            {
                m_refLoadingWindow.Dispose();
                m_refLoadingWindow = null;
            }

            IFWLicenseService.Instance.LicenseCheckCodeChanged -= OnLicenseCheckCodeChanged;
            m_actPostTransitionAction = null;
            CleanUpLayerTemplateParts();
            ClearTransitionDeferredRendering();
            CleanUpTransition();
            CleanUpScreenControls();
            
            m_refPART_ScreensHost = null;

            base.Dispose();
        }

        #endregion Override IFWVisualControl

        #region Dispatcher measure

        /// <summary>
        /// Will start the given measure
        /// </summary>
        /// <param name="measure"></param>
        private void StartDispatcherMeasure(string measure)
        {
            // Measures from now until the application dispatcher next goes inactive or completes a
            // ContextIdle operation. Without an Application or dispatcher, nothing is hooked, and
            // an unfinished earlier measure keeps its name and start time.
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Threading.DispatcherHooks hooks = System.Windows.Application.Current.Dispatcher.Hooks;
                // Each start adds both handlers once, dropping any left from an earlier start.
                // HandleDispatcherInactive removes both after logging, and
                // HandleOperationCompleted also removes itself when a ContextIdle operation
                // completes.
                hooks.DispatcherInactive -= HandleDispatcherInactive;
                hooks.OperationCompleted -= HandleOperationCompleted;
                hooks.DispatcherInactive += HandleDispatcherInactive;
                hooks.OperationCompleted += HandleOperationCompleted;
                // A new start overwrites the name and time of an unfinished measure, so only the
                // latest one is reported.
                m_refMeasureStartDate = DateTime.Now;
                m_sMeasureName = measure;
            }
        }

        /// <summary>
        /// Will handle dispatcher being inactive, it will calculate the time from the last measureDate to know how long it took
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleDispatcherInactive(object sender, EventArgs e)
        {
            // Logs once per start. It unhooks both handlers and clears the start time afterwards,
            // so no further report is made for this measure. Example: going inactive 250.9 ms
            // after the start logs "(empty dispatcher) took 250 ms", because the cast truncates.
            if (m_refMeasureStartDate.HasValue)
            {
                TimeSpan? elapsedTime = (DateTime.Now - m_refMeasureStartDate);
                IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "[" + m_sMeasureName + "] " + "(empty dispatcher) took " + (int)elapsedTime.Value.TotalMilliseconds + " ms.", IFWLogPriority.Medium);

                if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
                {
                    System.Windows.Threading.DispatcherHooks hooks = System.Windows.Application.Current.Dispatcher.Hooks;
                    hooks.DispatcherInactive -= HandleDispatcherInactive;
                    hooks.OperationCompleted -= HandleOperationCompleted;
                }

                m_refMeasureStartDate = default(DateTime?);
            }
        }

        /// <summary>
        /// Will handle the given Operation as a last operation, it will calculate the time from the last measureDate to know how long it took
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleOperationCompleted(object sender, DispatcherHookEventArgs e)
        {
            // Only a completed ContextIdle operation counts. It logs without the empty-dispatcher
            // tag and removes only itself. The start time stays set, so HandleDispatcherInactive
            // can later log the same measure again with its own, longer elapsed time.
            if (e.Operation != null && e.Operation.Priority == DispatcherPriority.ContextIdle && m_refMeasureStartDate.HasValue)
            {
                TimeSpan? elapsedTime = (DateTime.Now - m_refMeasureStartDate);
                IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, m_sMeasureName + " took " + (int)elapsedTime.Value.TotalMilliseconds + " ms.", IFWLogPriority.Medium);

                if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
                {
                    System.Windows.Threading.DispatcherHooks hooks = System.Windows.Application.Current.Dispatcher.Hooks;
                    hooks.OperationCompleted -= HandleOperationCompleted;
                }
            }
        }

        #endregion
    }

    #endregion // Class : PresentationControl

}
