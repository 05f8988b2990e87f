/*
 * Implements a touch- and mouse-driven timeline that shows a movable, zoomable window
 * (TimeFrameStart plus TimeFrameDuration) inside a fixed range (StartDate plus Duration). Mouse
 * input is turned into synthetic touch calls for MultitouchGestureManager, which sends Translate
 * and Scale commands back. ApplyMutlitouchTransformation maps those gestures onto the window
 * through the items panel's point-to-date conversion. Pan, PanTo and the routed commands move the
 * window directly. A one-shot System.Timers.Timer drives inertia: each tick marshals to the
 * dispatcher, moves the window by m_refPanSpeed, and re-arms itself until the step drops below
 * InertiaSpeedThreshold. IsScrolling is raised at the start of a move and cleared when it settles.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Events;
using SellaNex.Extensions;
using SellaNex.Input;
using SellaNex.MGRE.Gestures;
using SellaNex.Controls.Common;
using Logger = SellaNex.Helpers.IFWLoggerHelper;

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    public delegate void DateChangedEventHandler(object sender, DateChangedEventArgs args);

    public delegate void DurationChangedEventHandler(object sender, DurationChangedEventArgs args);

    /// <summary>
    /// ItemsControl whose containers are IFWTimelineItem elements laid out by an IFWTimelinePanel,
    /// which is found in the template and used for every date/point conversion. Property coercion
    /// keeps TimeFrameStart and TimeFrameDuration inside StartDate to StartDate + Duration. Each
    /// coercion only runs when its own property is set, so the order in which the two are written
    /// matters.
    /// </summary>
    public class IFWTimeline : ItemsControl, IDisposable
    {
        #region Fields

        protected IFWTimelinePanel m_refTimelinePanel;
        protected Point m_ptLastContactPoint;
        /// <summary>
        /// Created with AutoReset false, so each Elapsed fires once and the handler decides whether
        /// to call Start again. OnUnloaded and Dispose set it to null, and OnLoaded recreates it.
        /// </summary>
        protected System.Timers.Timer m_refInertiaTimer;
        /// <summary>
        /// Chooses the inertia mode. Null means free decay, where m_refPanSpeed is multiplied by
        /// InertiaDeceleration each tick. A date means easing toward that date as the window's
        /// centre, moving a tenth of the remaining distance each tick.
        /// </summary>
        protected DateTime? m_refPanTarget = null;
        /// <summary>
        /// Signed step applied to TimeFrameStart on each inertia tick; positive moves the window to
        /// later dates. It is also written by ApplyMutlitouchTransformation, so a flick continues
        /// at the last drag step.
        /// </summary>
        protected TimeSpan m_refPanSpeed = TimeSpan.Zero;
        protected IFWCaptureThief m_refCaptureThief;
        /// <summary>
        /// Set by Dispose. Pan, PanTo and queued inertia callbacks check it and return without
        /// touching the control.
        /// </summary>
        protected bool m_bHasBeendisposed = false;

        #endregion

        #region Properties

        #region StartDate

        /// <summary>
        /// Lower bound of the timeline, with a default of DateTime.MinValue. TimeFrameStart is
        /// clamped against it only when TimeFrameStart or TimeFrameDuration is next set, because
        /// OnStartDateChanged does nothing here.
        /// </summary>
        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register(
            "StartDate",
            typeof(DateTime),
            typeof(IFWTimeline),
            new FrameworkPropertyMetadata(new DateTime(), OnStartDateChanged));

        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        private static void OnStartDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWTimeline)d).OnStartDateChanged(e);
        }

        /// <summary>
        /// Empty hook for derived timelines; the base class reacts to StartDate only through the
        /// other properties' coercion callbacks.
        /// </summary>
        protected virtual void OnStartDateChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Duration

        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration",
            typeof(TimeSpan),
            typeof(IFWTimeline),
            new FrameworkPropertyMetadata(TimeSpan.Zero, OnDurationChanged, CoerceDurationValue));

        /// <summary>
        /// Gets or sets the timespan between the start date and the end date
        /// </summary>
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        private static void OnDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWTimeline)d).OnDurationChanged(e);
        }

        protected virtual void OnDurationChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceDurationValue(DependencyObject d, object value)
        {
            var val = (TimeSpan)value;
            // A zero or negative Duration becomes one tick, so StartDate + Duration is always
            // strictly after StartDate and the window coercions have a non-empty range to clamp
            // into.
            if (val <= TimeSpan.Zero) val = TimeSpan.FromTicks(1);
            return val;
        }
        #endregion Duration

        #region TimeFrame Start

        public static readonly DependencyProperty TimeFrameStartProperty = DependencyProperty.Register(
            "TimeFrameStart",
            typeof(DateTime),
            typeof(IFWTimeline),
            new FrameworkPropertyMetadata(new DateTime(), OnTimeFrameStartChanged, CoerceTimeFrameStartValue));

        public DateTime TimeFrameStart
        {
            get { return (DateTime)GetValue(TimeFrameStartProperty); }
            set
            {
                // The old value is read before SetValue because coercion may change what is
                // stored. The comparison uses the coerced result, so a value clamped back to the
                // current start raises nothing. This notification lives only in the CLR setter:
                // values applied through SetValue, bindings or styles do not raise
                // TimeFrameStartChanged.
                var refOldValue = TimeFrameStart;
                SetValue(TimeFrameStartProperty, value);
                if (TimeFrameStart != refOldValue) NotifyTimeFrameStartChanged(refOldValue, TimeFrameStart);
            }
        }

        private static void OnTimeFrameStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWTimeline)d).OnTimeFrameStartChanged(e);
        }

        protected virtual void OnTimeFrameStartChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clamps the window start so the window lies within the range. For example, with range S
        /// to S+10 days, window length 3 days and a request of S+9 days, the end S+12 exceeds S+10,
        /// so the start becomes S+7. If the window is longer than the range, the result is pulled
        /// back up to S. Any request at or before S returns S.
        /// </summary>
        private static object CoerceTimeFrameStartValue(DependencyObject d, object value)
        {
            var val = (DateTime)value;
            IFWTimeline refTimeline = d as IFWTimeline;
            if (refTimeline != null)
            {
                // Returning here skips the end check, so when the window is longer than the range
                // the start stays at StartDate.
                if (val <= refTimeline.StartDate) return refTimeline.StartDate;
                if (val + refTimeline.TimeFrameDuration > refTimeline.StartDate + refTimeline.Duration)
                {
                    val = refTimeline.StartDate + refTimeline.Duration - refTimeline.TimeFrameDuration;
                    if (val < refTimeline.StartDate) val = refTimeline.StartDate;
                }
            }

            return val;
        }
        #endregion TimeFrame Start

        #region Timeframe duration

        public static readonly DependencyProperty TimeFrameDurationProperty = DependencyProperty.Register(
            "TimeFrameDuration",
            typeof(TimeSpan),
            typeof(IFWTimeline),
            new FrameworkPropertyMetadata(TimeSpan.Zero, OnTimeFrameDurationChanged, CoerceTimeFrameDurationValue));

        public TimeSpan TimeFrameDuration
        {
            get { return (TimeSpan)GetValue(TimeFrameDurationProperty); }
            set { SetValue(TimeFrameDurationProperty, value); }
        }

        private static void OnTimeFrameDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWTimeline)d).OnTimeFrameDurationChanged(e);
        }

        protected virtual void OnTimeFrameDurationChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clamps the window length to at least MinTimeFrameDuration, and otherwise shortens it so
        /// TimeFrameStart + length does not pass the range end. For example, with a range end at
        /// S+10 days, a start of S+8 and a request of 5 days, the length becomes 2 days. A value
        /// raised to the minimum returns at once and is not checked against the range end.
        /// </summary>
        private static object CoerceTimeFrameDurationValue(DependencyObject d, object value)
        {
            var val = (TimeSpan)value;
            IFWTimeline refTimeline = d as IFWTimeline;
            if (refTimeline != null)
            {
                if (val < refTimeline.MinTimeFrameDuration)
                {
                    val = refTimeline.MinTimeFrameDuration;
                    return val;
                }

                // Adding a large TimeSpan to a DateTime can exceed DateTime.MaxValue, which throws
                // ArgumentOutOfRangeException. The catch falls back to the same "range end minus
                // start" length.
                try
                {
                    if (refTimeline.TimeFrameStart + val > refTimeline.StartDate + refTimeline.Duration)
                    {
                        DateTime refEndValue = refTimeline.StartDate + refTimeline.Duration;
                        val = refEndValue - refTimeline.TimeFrameStart;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    DateTime refEndValue = refTimeline.StartDate + refTimeline.Duration;
                    val = refEndValue - refTimeline.TimeFrameStart;
                }
            }

            // If TimeFrameStart is already at or past the range end, the subtraction gives zero or
            // less; the length is then forced to one tick.
            if (val <= TimeSpan.Zero) val = TimeSpan.FromTicks(1);
            return val;
        }
        #endregion

        #region Minimum Timeframe duration
        public static readonly DependencyProperty MinTimeFrameDurationProperty = DependencyProperty.Register(
            "MinTimeFrameDuration",
            typeof(TimeSpan),
            typeof(IFWTimeline),
            new FrameworkPropertyMetadata(TimeSpan.FromTicks(1), OnMinTimeFrameDurationChanged, CoerceMinTimeFrameDurationValue));

        /// <summary>
        /// Gets or sets the minimum timeframe duration.
        /// This is used when you zoom onto the timeframe.
        /// </summary>
        public TimeSpan MinTimeFrameDuration
        {
            get { return (TimeSpan)GetValue(MinTimeFrameDurationProperty); }
            set { SetValue(MinTimeFrameDurationProperty, value); }
        }

        private static void OnMinTimeFrameDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWTimeline refTimeline = (IFWTimeline)d;
            TimeSpan refOldValue = (TimeSpan)e.OldValue;
            TimeSpan refNewValue = refTimeline.MinTimeFrameDuration;
            refTimeline.OnMinTimeFrameDurationChanged(refOldValue, refNewValue);
        }

        protected virtual void OnMinTimeFrameDurationChanged(TimeSpan oldMinTimeFrameDuration, TimeSpan newMinTimeFrameDuration)
        {
        }

        private static object CoerceMinTimeFrameDurationValue(DependencyObject d, object value)
        {
            var val = (TimeSpan)value;
            // Keeps the minimum at one tick or more, which matches the smallest length
            // CoerceTimeFrameDurationValue can return.
            if (val < TimeSpan.FromTicks(1)) val = TimeSpan.FromTicks(1);
            return val;
        }
        #endregion MinTimeframe duration

        #region InertiaAnimationInterval

        public static readonly DependencyProperty InertiaAnimationIntervalProperty = DependencyProperty.Register(
            "InertiaAnimationInterval",
            typeof(double),
            typeof(IFWTimeline),
            new FrameworkPropertyMetadata(30d, OnInertiaAnimationIntervalChanged, CoerceInertiaAnimationIntervalValue));

        public double InertiaAnimationInterval
        {
            get { return (double)GetValue(InertiaAnimationIntervalProperty); }
            set { SetValue(InertiaAnimationIntervalProperty, value); }
        }

        private static void OnInertiaAnimationIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWTimeline)d).OnInertiaAnimationIntervalChanged(e);
        }

        protected virtual void OnInertiaAnimationIntervalChanged(DependencyPropertyChangedEventArgs e)
        {
            // The new interval goes straight to the live timer. The constructor and OnLoaded read
            // the property when they create a timer, so both paths use the current value.
            if (m_refInertiaTimer != null) m_refInertiaTimer.Interval = (double)e.NewValue;
        }

        private static object CoerceInertiaAnimationIntervalValue(DependencyObject d, object value)
        {
            var val = (double)value;
            // Tick interval in milliseconds, never below 10. The default of 30 gives about 33
            // inertia steps per second.
            return Math.Max(val, 10);
        }
        #endregion

        #region InertiaDeceleration

        public static readonly DependencyProperty InertiaDecelerationProperty = DependencyProperty.Register(
            "InertiaDeceleration",
            typeof(double),
            typeof(IFWTimeline),
            new FrameworkPropertyMetadata(0.8, OnInertiaDecelerationChanged, CoerceInertiaDecelerationValue));

        public double InertiaDeceleration
        {
            get { return (double)GetValue(InertiaDecelerationProperty); }
            set { SetValue(InertiaDecelerationProperty, value); }
        }

        private static void OnInertiaDecelerationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWTimeline)d).OnInertiaDecelerationChanged(e);
        }

        protected virtual void OnInertiaDecelerationChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceInertiaDecelerationValue(DependencyObject d, object value)
        {
            var val = (double)value;
            // Factor applied to the free inertia step each tick, clamped to 0..1. With 0.8, a
            // 1-day flick moves 0.8, then 0.64, then 0.512 days. At 0, the first tick moves zero
            // and ends inertia; at 1, the step never shrinks.
            return Math.Min(Math.Max(val, 0), 1);
        }
        #endregion

        #region InertiaSpeedThreshold

        /// <summary>
        /// Compared with the absolute tick count of the inertia step. The default of 100000 ticks
        /// is 10 ms, so inertia stops once a tick would move the window by 10 ms or less.
        /// </summary>
        public static readonly DependencyProperty InertiaSpeedThresholdProperty = DependencyProperty.Register(
            "InertiaSpeedThreshold",
            typeof(int),
            typeof(IFWTimeline),
            new FrameworkPropertyMetadata(100000));

        public int InertiaSpeedThreshold
        {
            get { return (int)GetValue(InertiaSpeedThresholdProperty); }
            set { SetValue(InertiaSpeedThresholdProperty, value); }
        }

        #endregion

        #region IsScrolling

        /// <summary>
        /// Registered read-only, so only this class and subclasses can change it, through
        /// SetIsScrolling. Each real change raises the bubbling IsScrollingChanged routed event.
        /// </summary>
        private static readonly DependencyPropertyKey IsScrollingPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IsScrolling",
                typeof(bool),
                typeof(IFWTimeline),
                new FrameworkPropertyMetadata(false, OnIsScrollingChanged));

        public static readonly DependencyProperty IsScrollingProperty =
            IsScrollingPropertyKey.DependencyProperty;


        public bool IsScrolling
        {
            get { return (bool)GetValue(IsScrollingProperty); }
        }

        protected void SetIsScrolling(bool value)
        {
            SetValue(IsScrollingPropertyKey, value);
        }


        private static void OnIsScrollingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWTimeline refSelectableElement = (IFWTimeline)d;
            bool isScrollingOldValue = (bool)e.OldValue;
            bool NewValue = refSelectableElement.IsScrolling;
            refSelectableElement.OnIsScrollingChanged(isScrollingOldValue, NewValue);
        }

        /// <summary>
        /// Called only when the value actually changes, so repeated SetIsScrolling(true) calls
        /// during a drag raise the routed event once.
        /// </summary>
        protected virtual void OnIsScrollingChanged(bool oldIsScrolling, bool newIsScrolling)
        {
            RaiseIsScrollingChangedEvent();
        }

        #endregion

        #endregion Properties

        #region Events

        public static readonly RoutedEvent IsScrollingChangedEvent =
          EventManager.RegisterRoutedEvent("IsScrollingChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTimeline));
        public event RoutedEventHandler IsScrollingChanged
        {
            add { AddHandler(IsScrollingChangedEvent, value); }
            remove { RemoveHandler(IsScrollingChangedEvent, value); }
        }

        protected RoutedEventArgs RaiseIsScrollingChangedEvent()
        {
            return RaiseIsScrollingChangedEvent(this);
        }

        /// <summary>
        /// Builds the routed event arguments and hands them to IFWRoutedEventHelper.RaiseEvent. A
        /// null target gives null instead of raising.
        /// </summary>
        internal static RoutedEventArgs RaiseIsScrollingChangedEvent(DependencyObject target)
        {
            if (target == null) return null;

            var args = new RoutedEventArgs();
            args.RoutedEvent = IsScrollingChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion Events

        #region Commands
        public static RoutedUICommand PanCommand = new RoutedUICommand("Pan", "PanCommand", typeof(IFWTimeline));
        public static RoutedUICommand CenterOnDateCommand = new RoutedUICommand("Center on date", "CenterOnDateCommand", typeof(IFWTimeline));
        public static RoutedUICommand OpenItemAtDateCommand = new RoutedUICommand("Open item at date", "OpenItemAtDateCommand", typeof(IFWTimeline));

        /// <summary>
        /// A parameter of any other type is ignored. Without inertia, IsScrolling is cleared right
        /// after the jump. With inertia it stays set until OnInertiaTimerElapsed decides the motion
        /// has ended.
        /// </summary>
        private void PanCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            IFWTimelinePanCommandParameter refParameter = e.Parameter as IFWTimelinePanCommandParameter;
            if (refParameter != null)
            {
                SetIsScrolling(true);
                Pan(refParameter.Duration, refParameter.UseInertia);
                if (!refParameter.UseInertia) SetIsScrolling(false);
            }
        }

        private void CenterOnDateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            IFWTimelineCenterCommandParameter refParameter = e.Parameter as IFWTimelineCenterCommandParameter;
            if (refParameter != null)
            {
                // PanTo sets and clears IsScrolling itself, so this handler only forwards the
                // parameter.
                PanTo(refParameter.TargetedDate, refParameter.UseInertia);
            }
        }

        /// <summary>
        /// Uses the same parameter type as CenterOnDateCommand, and opens every item whose span
        /// StartDate to StartDate + Duration contains the date, with both ends included.
        /// Overlapping items are all opened. Entries in Items that are not IFWTimelineItem
        /// instances are skipped.
        /// </summary>
        private void ExecuteOpenItemAtDateCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IFWTimelineCenterCommandParameter refParameter = e.Parameter as IFWTimelineCenterCommandParameter;
            if (refParameter != null)
            {
                // test all items
                foreach (var refItem in this.Items)
                {
                    var refTimelineItem = refItem as IFWTimelineItem;
                    if (refTimelineItem != null && refParameter.TargetedDate >= refTimelineItem.StartDate
                        && refParameter.TargetedDate <= refTimelineItem.StartDate + refTimelineItem.Duration)
                    {
                        // The panel gives the date's position in panel coordinates. PointToScreen
                        // converts it to screen coordinates before passing it to OpenItem.
                        Point refAbsolutePoint = this.m_refTimelinePanel.GetPointFromDate(refParameter.TargetedDate);

                        // adapt the point to absolute values
                        refAbsolutePoint = this.m_refTimelinePanel.PointToScreen(refAbsolutePoint);
                        // open item
                        refTimelineItem.OpenItem(refAbsolutePoint);
                    }
                }
            }
        }

        #endregion

        #region .Constructors / Destructors
        /// <summary>
        /// Points the default style lookup at this type, so the theme's IFWTimeline style (and so
        /// its items panel) applies.
        /// </summary>
        static IFWTimeline()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IFWTimeline),
                new FrameworkPropertyMetadata(typeof(IFWTimeline)));
        }

        public IFWTimeline()
        {
            // The capture thief is created with this control and released in Dispose.
            m_refCaptureThief = new IFWCaptureThief(this);

            // Setting IsManipulationEnabled lets this element receive WPF manipulation input.
            IsManipulationEnabled = true;

            // Event handler for Multitouch manager (TOUCH)
            CommandBinding refTranslateCommandBinding = new CommandBinding(
                MultitouchGestureCommands.Translate,
                CommandTranslateHandler);
            // Translate and Scale gesture commands from MultitouchGestureManager arrive through
            // these bindings and both end in ApplyMutlitouchTransformation.
            this.CommandBindings.Add(refTranslateCommandBinding);

            CommandBinding refScaleCommandBinding = new CommandBinding(
                MultitouchGestureCommands.Scale,
                CommandScaleHandler);
            this.CommandBindings.Add(refScaleCommandBinding);

            CommandBinding refPanCommandBinding = new CommandBinding(PanCommand, PanCommandExecuted);

            this.CommandBindings.Add(refPanCommandBinding);
            CommandBinding refCenterOnDateCommandBinding = new CommandBinding(CenterOnDateCommand, CenterOnDateCommandExecuted);

            this.CommandBindings.Add(refCenterOnDateCommandBinding);

            CommandBinding refOpenItemAtDateCommandBinding = new CommandBinding
                (OpenItemAtDateCommand, this.ExecuteOpenItemAtDateCommand);
            this.CommandBindings.Add(refOpenItemAtDateCommandBinding);

            // timer for inertia
            m_refInertiaTimer = new System.Timers.Timer(this.InertiaAnimationInterval);
            // One-shot timer: OnInertiaTimerElapsed restarts it only while the step is above the
            // threshold, so inertia stops without an explicit Stop.
            m_refInertiaTimer.AutoReset = false;
            m_refInertiaTimer.Elapsed += OnInertiaTimerElapsed;

            // Event handlers for monitoring when this control is in the visual tree
            Loaded += OnLoaded;
            // OnLoaded resolves the panel, hooks the items and rebuilds the timer. OnUnloaded
            // tears the timer down, so the control can be loaded and unloaded repeatedly.
            Unloaded += OnUnloaded;
        }
        #endregion

        #region .Methods

        #region .public methods

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Items that are not already IFWTimelineItem instances get a new IFWTimelineItem
            // container.
            return new IFWTimelineItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is IFWTimelineItem;
        }

        /// <summary>
        /// Pans the whole timeline by a specified timespan.
        /// </summary>
        /// <param name="duration">A timespan specifying the duration of the pan. A positive value will pan the timeline to the left, a negative one to the right.</param>
        /// <param name="bUseInertia">True if you want the timeline to pan smoothly, e.g. you have a long pan duration which you want to use inertia with. If false, the timeline will jump to the new timeframe without any animation if your timespan is too long</param>
        public virtual void Pan(TimeSpan duration, bool bUseInertia)
        {
            // Moves the window by duration at once; TimeFrameStart coercion may cut the move short
            // at the range edges. With inertia, the same duration becomes the first free-decay
            // step, so the next tick moves duration × InertiaDeceleration. Clearing m_refPanTarget
            // switches the timer out of PanTo easing.
            if (m_bHasBeendisposed) return;

            this.TimeFrameStart += duration;

            if (bUseInertia)
            {
                m_refPanSpeed = duration;
                m_refPanTarget = null;
                m_refInertiaTimer.Start();
            }
        }

        /// <summary>
        /// Pans the whole timeline into the center to the specified date.
        /// </summary>
        /// <param name="targetedDate">The taregtedDate.</param>
        /// <param name="bUseInertia">True if you want the timeline to pan smoothly, e.g. you have a long pan duration which you want to use inertia with. If false, the timeline will jump to the new timeframe without any animation if your timespan is too long</param>
        public virtual void PanTo(DateTime targetedDate, bool bUseInertia)
        {
            // Centres the window on targetedDate. Without inertia, the start is set to target
            // minus half the window, and coercion clamps it at the edges. With inertia, the target
            // is first clamped so a centred window fits. For example, with range S to S+10 days
            // and a 4-day window, a target of S+1 becomes S+2. The first tenth of the distance is
            // then moved, and the rest is left to the timer.
            if (m_bHasBeendisposed) return;

            SetIsScrolling(true);

            // Integer tick division; with an odd tick count the centre is rounded down by half a
            // tick.
            TimeSpan halfDuration = TimeSpan.FromTicks(TimeFrameDuration.Ticks / 2);
            if (bUseInertia)
            {

                if (targetedDate < StartDate + halfDuration)
                    targetedDate = StartDate + halfDuration;

                if (targetedDate > StartDate + Duration - halfDuration)
                    targetedDate = StartDate + Duration - halfDuration;

                var currentCenter = TimeFrameStart + halfDuration;
                var refTotalPanDuration = targetedDate - currentCenter;

                var refPanDuration = TimeSpan.FromDays(refTotalPanDuration.TotalDays / 10); ;

                // Pan is called without inertia so it does not overwrite m_refPanSpeed or
                // m_refPanTarget. Both are set right after it, and the timer takes over.
                Pan(refPanDuration, false);
                m_refPanSpeed = refTotalPanDuration;
                m_refPanTarget = targetedDate;
                m_refInertiaTimer.Start();
            }
            else
            {
                TimeFrameStart = targetedDate - halfDuration;
                SetIsScrolling(false);
            }
        }

        #endregion .public methods

        #region .protected methods

        // Event handler for Loaded event.
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Get child panel and store it in field
            m_refTimelinePanel = this.FindItemsPanel<IFWTimelinePanel>(this);

            ((INotifyCollectionChanged)Items).CollectionChanged -= OnItemCollectionChanged;
            ((INotifyCollectionChanged)Items).CollectionChanged += OnItemCollectionChanged;

            // Detaching before attaching keeps one subscription per item when Loaded fires more
            // than once. Each item's StartDate is truncated to midnight, so items snap to whole
            // days.
            foreach (var refItem in Items)
            {
                var refTimelineItem = refItem as IFWTimelineItem;
                if (refTimelineItem != null)
                {
                    refTimelineItem.Opened -= this.OnItemOpened;
                    refTimelineItem.Opened += this.OnItemOpened;
                    refTimelineItem.StartDate = refTimelineItem.StartDate.Date;
                }
            }

            // OnUnloaded sets the timer to null, so a control that comes back into the tree needs
            // a new one.
            if (m_refInertiaTimer == null)
            {
                m_refInertiaTimer = new System.Timers.Timer(this.InertiaAnimationInterval);
                m_refInertiaTimer.AutoReset = false;
                m_refInertiaTimer.Elapsed += OnInertiaTimerElapsed;
            }
        }

        /// <summary>
        /// The timer is unhooked before it is stopped, so an Elapsed event already in flight finds
        /// no handler. Nothing else is torn down here; item subscriptions are left for OnLoaded to
        /// refresh.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stop the inertia timer
            m_refInertiaTimer.Elapsed -= OnInertiaTimerElapsed;
            m_refInertiaTimer.Stop();
            m_refInertiaTimer = null;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The panel is looked up again after each template application, because a new template
            // brings a new items panel.
            m_refTimelinePanel = this.FindItemsPanel<IFWTimelinePanel>(this);
        }

        /// <summary>
        /// Method called on animation inertia timer elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        protected virtual void OnInertiaTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so all work on dependency properties is queued
            // to the dispatcher. The disposed check runs inside the queued action because Dispose
            // can happen between the timer firing and the action running.
            this.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                if (m_bHasBeendisposed) return;

                // Easing mode recomputes a tenth of the distance between the current centre and
                // the target. A 20-day gap moves 2 days, then 1.8, then 1.62, approaching the
                // target without overshooting. Any clamping of TimeFrameStart shrinks the next
                // gap.
                if (m_refPanTarget != null)
                {
                    var halfDuration = TimeSpan.FromTicks(TimeFrameDuration.Ticks / 2);
                    var currentCenter = TimeFrameStart + halfDuration;
                    var totalPanDuration = ((DateTime)m_refPanTarget) - currentCenter;
                    m_refPanSpeed = TimeSpan.FromDays(totalPanDuration.TotalDays / 10);
                    this.Pan(m_refPanSpeed, false);
                }
                else
                {
                    // Free mode shrinks the previous step by InertiaDeceleration. The step is
                    // converted through TotalDays, so it is rounded to what a double day count can
                    // express.
                    m_refPanSpeed = TimeSpan.FromDays(m_refPanSpeed.TotalDays * this.InertiaDeceleration);
                    this.Pan(m_refPanSpeed, false);
                }

                // Inertia continues only while the timer still exists and the step is larger than
                // InertiaSpeedThreshold ticks. Otherwise the target is dropped and IsScrolling is
                // cleared, which ends both PanTo and PanCommand motion.
                if (m_refInertiaTimer != null && Math.Abs(m_refPanSpeed.Ticks) > InertiaSpeedThreshold)
                {
                    m_refInertiaTimer.Start();
                }
                else
                {
                    m_refPanTarget = null;
                    SetIsScrolling(false);
                }
            }));
        }

        /// <summary>
        /// Keeps the Opened subscription in step with the collection after load. Only the first
        /// entry of NewItems or OldItems is read. Added items get the same midnight truncation as
        /// in OnLoaded, while Reset and Replace actions change nothing.
        /// </summary>
        private void OnItemCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Parameterize 'Opened' event handling
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var timelineItem = e.NewItems[0] as IFWTimelineItem;
                if (timelineItem != null)
                {
                    timelineItem.Opened += this.OnItemOpened;
                    timelineItem.StartDate = timelineItem.StartDate.Date;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var timelineItem = e.OldItems[0] as IFWTimelineItem;
                if (timelineItem != null)
                {
                    timelineItem.Opened -= this.OnItemOpened;
                }
            }
        }

        /// <summary>
        /// Called when one of the timeline items has been opened.
        /// </summary>
        /// <param name="sender">The IFWTimelineItem which has been opened.</param>
        /// <param name="e">The EventArgs.</param>
        protected void OnItemOpened(object sender, RoutedEventArgs e)
        {
            // Forwards the item's Opened event as the OpenedItem delegate, with the opened item as
            // sender rather than this timeline.
            if (this.OpenedItem != null) this.OpenedItem(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Manage one touch translation (pan).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        protected virtual void CommandTranslateHandler(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            // Any touch gesture cancels a PanTo target, so the timer falls back to free decay.
            // When the gesture manager reports its Inertia phase, the timer is started and decays
            // the m_refPanSpeed left by the last Update.
            m_refPanTarget = null;
            MultitouchGestureEventArgs refGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
            if (refGestureEventArgs != null)
            {
                ApplyMutlitouchTransformation(refGestureEventArgs);

                if (refGestureEventArgs.EventType == MultitouchGestureEventType.Inertia)
                {
                    m_refInertiaTimer.Start();
                }
            }

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Manage zoom on timeline.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        protected void CommandScaleHandler(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            // Scale gestures use the same transformation path as translation but never start
            // inertia, and the event is marked handled even when the parameter is not gesture
            // data.
            m_refPanTarget = null;
            MultitouchGestureEventArgs refGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
            ApplyMutlitouchTransformation(refGestureEventArgs);
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Apply multitouch transformation.
        /// </summary>
        /// <param name="refGestureEventArgs">The reference gesture event args.</param>
        protected virtual void ApplyMutlitouchTransformation(MultitouchGestureEventArgs refGestureEventArgs)
        {
            // The panel is fetched lazily because gestures can arrive before Loaded or
            // OnApplyTemplate has stored it. Without a panel or gesture data, nothing happens.
            if (m_refTimelinePanel == null)
                // Get child panel
                m_refTimelinePanel = this.FindItemsPanel<IFWTimelinePanel>(this);

            if (refGestureEventArgs != null && m_refTimelinePanel != null)
            {
                // Stopping the timer first lets a new touch interrupt running inertia. A queued
                // dispatcher callback from the last tick can still run once.
                m_refInertiaTimer.Stop();

                // Perform transformation
                if (refGestureEventArgs.EventType == MultitouchGestureEventType.Update)
                {
                    // Parent element
                    UIElement refParentElement = VisualTreeHelper.GetParent(this) as UIElement;
                    // Gesture centres are given in the parent's coordinates, so a parent element
                    // is needed to translate them into this control's space. Only Update events
                    // change the window.
                    if (refParentElement != null)
                    {
                        // The gesture is rebuilt as translate, then scale, then rotate about their
                        // translated centres. The window's start and end points on the panel are
                        // then pushed through it and mapped back to dates.
                        SetIsScrolling(true);

                        // Compute cumulated transformation
                        TransformGroup totalTransform = new TransformGroup();

                        // Translation
                        TranslateTransform translateTransform = new TranslateTransform();
                        translateTransform.X = refGestureEventArgs.AffineTransformation2D.fTx;
                        translateTransform.Y = refGestureEventArgs.AffineTransformation2D.fTy;
                        totalTransform.Children.Add(translateTransform);

                        // Scaling
                        ScaleTransform scaleTransform = new ScaleTransform();
                        // The scale centre is converted from parent to timeline coordinates, so
                        // zooming pivots under the fingers.
                        Point refScaleCenter = refParentElement.TranslatePoint(
                            new Point(
                                refGestureEventArgs.AffineTransformation2D.fScaleCenterX,
                                refGestureEventArgs.AffineTransformation2D.fScaleCenterY), this);
                        scaleTransform.CenterX = refScaleCenter.X;
                        scaleTransform.CenterY = refScaleCenter.Y;
                        scaleTransform.ScaleX = refGestureEventArgs.AffineTransformation2D.fScaleX;
                        scaleTransform.ScaleY = refGestureEventArgs.AffineTransformation2D.fScaleY;
                        totalTransform.Children.Add(scaleTransform);

                        // Rotation
                        RotateTransform rotateTransform = new RotateTransform();
                        // Rotation center too! Exception for RotateTransform...
                        Point refRotationCenter = new Point(
                            refGestureEventArgs.AffineTransformation2D.fRotationCenterX,
                            refGestureEventArgs.AffineTransformation2D.fRotationCenterY);
                        refRotationCenter = refParentElement.TranslatePoint(refRotationCenter, this);
                        rotateTransform.CenterX = refRotationCenter.X;
                        rotateTransform.CenterY = refRotationCenter.Y;
                        rotateTransform.Angle = refGestureEventArgs.AffineTransformation2D.fRotationAngle;
                        totalTransform.Children.Add(rotateTransform);

                        // Get absolute points
                        Point refTimeFrameStartPoint = m_refTimelinePanel.GetPointFromDate(this.TimeFrameStart);
                        // The window's start and end are turned into panel points so the transform
                        // acts on the visible span itself.
                        Point refTimeFrameEndPoint = m_refTimelinePanel.GetPointFromDate(this.TimeFrameStart + this.TimeFrameDuration);

                        // Transform points
                        Point refTransformedTimeFrameStartPoint = totalTransform.Transform(refTimeFrameStartPoint);

                        // Get date from transformed points
                        var refStartDate = m_refTimelinePanel.GetDateFromPoint(refTransformedTimeFrameStartPoint);
                        // Offsets are how far each window edge moved in date terms. For a pure
                        // drag of one day's width to the right, both offsets are +1 day, so the
                        // start moves back one day and the length is unchanged. For a zoom-in, the
                        // start offset is negative and the end offset positive, so the length
                        // shrinks.
                        TimeSpan refStartOffSet = refStartDate - this.TimeFrameStart;

                        // Transform points
                        Point refTransformedTimeFrameEndPoint = totalTransform.Transform(refTimeFrameEndPoint);

                        // Get date from transformed points
                        DateTime refEndDate = m_refTimelinePanel.GetDateFromPoint(refTransformedTimeFrameEndPoint);
                        // The end offset pairs with the start offset below; when they differ, the
                        // window length changes, which is what a zoom does.
                        TimeSpan refEndOffset = refEndDate - (this.TimeFrameStart + this.TimeFrameDuration);

                        // Compute preview Timeframe duration
                        TimeSpan refPreviewTimeFrameDuration = this.TimeFrameDuration - refEndOffset + refStartOffSet;

                        // Apply constraints
                        if (refPreviewTimeFrameDuration <= this.MinTimeFrameDuration && refPreviewTimeFrameDuration < this.TimeFrameDuration)
                        {
                            // A zoom-in that would reach the minimum length is dropped whole,
                            // including its pan part. A zoom-out from below or at the minimum is
                            // still accepted, because it increases the length.
                            return;
                        }
                        else
                        {
                            // Update TimeFrame properties
                            this.TimeFrameStart -= refStartOffSet;
                            // TimeFrameStart is written first so the length coercion clamps
                            // against the new start. The same expression as the preview is
                            // recomputed with the current values.
                            this.TimeFrameDuration = this.TimeFrameDuration - refEndOffset + refStartOffSet;
                            // The negated start offset is the step just applied, kept so a
                            // following Inertia event continues the motion at that rate.
                            this.m_refPanSpeed = refStartOffSet.Negate();
                        }
                    }
                }
            }
        }

        #endregion .protected methods

        #region .Mouse events
        /// <summary>
        /// Routed event to catch mouse left button pressed.
        /// </summary>
        /// <param name="e">Mouse event argument.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Only a left press from a real mouse takes capture. Capture then triggers
            // OnGotMouseCapture, which starts the synthetic touch.
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left
                && e.MouseEventIsNotATouch())
            {
                e.Device.Capture(this);
            }

            // Every mouse down is marked handled, even when it is not a left press, so it does not
            // bubble to parents.
            e.Handled = true;
        }

        /// <summary>
        /// Routed event to catch mouse capture event.
        /// </summary>
        /// <param name="e">Mouse event argument.</param>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            // Multitouch manager - Fake touch down
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                // Acquiring capture with the left button down counts as a touch down for the
                // gesture manager, with the mouse device standing in for a contact.
                MultitouchGestureManager.ProcessTouchDown(this, e.Device);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Routed event to catch mouse move.
        /// </summary>
        /// <param name="e">Mouse event argument.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Multitouch manager - Fake touch move
            if (e.LeftButton == MouseButtonState.Pressed
                && e.Device.GetCaptured() == this
                && e.MouseEventIsNotATouch())
            {
                // Moves are forwarded only while this control holds capture, so dragging over the
                // timeline without having pressed on it does nothing.
                MultitouchGestureManager.ProcessTouchMove(this, e.Device);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Routed event to catch mouse left button up.
        /// </summary>
        /// <param name="e">Mouse event argument.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left && e.MouseEventIsNotATouch())
            {
                // Releasing capture raises OnLostMouseCapture, which sends the synthetic touch up,
                // so the gesture ends through that one path.
                e.Device.Capture(null);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Routed event to catch lost mouse capture event.
        /// </summary>
        /// <param name="e">Mouse event argument.</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            // Multitouch manager - Fake touch up
            if (e.MouseEventIsNotATouch())
            {
                // Also runs when capture is taken away by something else, so the gesture manager
                // always sees the touch end.
                MultitouchGestureManager.ProcessTouchUp(this, e.Device);
            }

            e.Handled = true;
        }

        #endregion .Mouse events

        /// <summary>
        /// Notify a change in TimeFrame
        /// </summary>
        protected void NotifyTimeFrameStartChanged(DateTime oldValue, DateTime newValue)
        {
            // Invoked only from the TimeFrameStart CLR setter and only for a real change, with the
            // pre-set and coerced values.
            if (TimeFrameStartChanged != null)
                TimeFrameStartChanged(this, new DateTimeEventArgs(oldValue, newValue));
        }

        #region IDisposable Members
        /// <summary>
        /// Notify that an item was opened.
        /// </summary>
        protected void NotifyOpenedItem()
        {
            // Unlike OnItemOpened, this raises OpenedItem with the timeline itself as sender.
            if (this.OpenedItem != null)
                this.OpenedItem(this, EventArgs.Empty);
        }

        /// <summary>
        /// IsScrolling is cleared while the control still works normally. The disposed flag is then
        /// set so that Pan, PanTo and queued inertia actions stop. After that the timer, the
        /// Loaded/Unloaded hooks, the panel reference and the capture thief are released, each
        /// guarded so a second call does not fail on a null field.
        /// </summary>
        public void Dispose()
        {
            SetIsScrolling(false);
            m_bHasBeendisposed = true;

            this.DisposeGeneric();

            if (m_refInertiaTimer != null)
            {
                m_refInertiaTimer.Elapsed -= OnInertiaTimerElapsed;
                m_refInertiaTimer.Stop();
                m_refInertiaTimer = null;
            }

            // Removing these handlers stops a later Loaded from recreating the timer on a disposed
            // control.
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;

            m_refTimelinePanel = null;

            if (m_refCaptureThief != null)
            {
                m_refCaptureThief.Dispose();
                m_refCaptureThief = null;
            }
        }
        #endregion

        #endregion Methods


        #region IFW events

        /// <summary>
        /// called when more date has been shown (e.g. panning).
        /// </summary>
        public EventHandler<DateTimeEventArgs> TimeFrameStartChanged;

        /// <summary>
        /// Called when one of the timeline items has been opened.
        /// </summary>
        public EventHandler OpenedItem;

        #endregion IFW events
    }
}
