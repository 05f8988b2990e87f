using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SellaNex.Controls.Common;
using Shapes = System.Windows.Shapes;
using SellaNex.MGRE.Gestures;
using SellaNex.Events;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Input;


namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    // IFWCircularScrollViewer
    public class IFWCircularScrollViewer : ContentControl
    {
        #region protected fields

        protected IFWCaptureThief m_refCaptureThief = null;

        /// <summary>
        /// Represents an element that is defined as the content of this instance.
        /// </summary>
        private FrameworkElement m_contentElement = null;
        /// <summary>
        /// Represents a rotate transform applied to <see cref="m_contentElement" />.
        /// </summary>
        protected RotateTransform m_contentTransform = null;

        /// <summary>
        /// Specifies whether there is a need to scrolling.
        /// </summary>
        protected bool m_needToScrool = false;
        /// <summary>
        /// Represents a previous manipulation angle.
        /// </summary>
        protected double m_prevManipulationAngle = 0.0;
        /// <summary>
        /// Represents a current manipulation angle.
        /// </summary>
        protected double m_currentManipulationAngle = 0.0;

        /// <summary>
        /// Represents a <see cref="IFWScalarInertiaProcessor" /> which is processing inertia.
        /// </summary>
        protected IFWScalarInertiaProcessor m_inertiaProcessor = null;

        /// <summary>
        /// Represents a minimum offset on the item.
        /// </summary>
        protected double m_scrollBoundMin = 0.0;
        /// <summary>
        /// Represents a maximum offset on the item.
        /// </summary>
        protected double m_scrollBoundMax = 0.0;
        protected double m_elasticBoundsMin = 0.0;
        protected double m_elasticBoundsMax = 0.0;
        /// <summary>
        /// Storyboard that animates the elasticity.
        /// </summary>
        protected Storyboard m_stbElastucity = null;

        /// <summary>
        /// Storyboard that animates the offset.
        /// </summary>
        protected Storyboard m_stbOffsetAnimation = null;

        #endregion

        #region Static dependency properties

        /// <summary>
        /// Provides a key to the read-only <see cref="ScrollInfo"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey ScrollInfoPropertyKey = DependencyProperty.RegisterReadOnly("ScrollInfo", typeof(IIFWCircularScrollInfo), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(null,
                new PropertyChangedCallback(OnScrollInfoChanged)));

        /// <summary>
        /// Represents a read-only dependency property that gets an object to scroll within a <see cref="IFWCircularScrollViewer" />.
        /// </summary>
        public static readonly DependencyProperty ScrollInfoProperty = ScrollInfoPropertyKey.DependencyProperty;

        /// <summary>
        /// Represents a dependency property that gets the offset of the content.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(double), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(0.0,
                new PropertyChangedCallback(OnOffsetChanged)));

        /// <summary>
        /// Provides a key to the read-only <see cref="Viewport"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey ViewportPropertyKey = DependencyProperty.RegisterReadOnly("Viewport", typeof(double), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Represents a read-only dependency property that gets the width of the viewport. 
        /// </summary>
        public static readonly DependencyProperty ViewportProperty = ViewportPropertyKey.DependencyProperty;

        /// <summary>
        /// Provides a key to the read-only <see cref="Extent"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey ExtentPropertyKey = DependencyProperty.RegisterReadOnly("Extent", typeof(double), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Represents a read-only dependency property that gets the size of the entire content of in a <see cref="IFWCircularScrollViewer" />.
        /// </summary>
        public static readonly DependencyProperty ExtentProperty = ExtentPropertyKey.DependencyProperty;

        /// <summary>
        /// Represents a dependency property that gets or sets a value indicating whether a <see cref="IFWCircularScrollViewer" /> 
        /// scrolls its content a logical unit (for example, an item), or physically (for example, pixel) as content is scrolled.
        /// </summary>
        public static readonly DependencyProperty CanContentScrollProperty = DependencyProperty.Register("CanContentScroll", typeof(bool), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(false,
                new PropertyChangedCallback(OnCanContentScrollChanged)));

        /// <summary>
        /// Provides a key to the read-only <see cref="IsScrolling"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey IsScrollingPropertyKey = DependencyProperty.RegisterReadOnly("IsScrolling", typeof(bool), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(false,
                new PropertyChangedCallback(OnIsScrollingChanged)));

        /// <summary>
        /// Represents a read-only dependency property that gets a value (that indicates that the <see cref="IFWCircularScrollViewer" />) is scrolling.
        /// </summary>
        public static readonly DependencyProperty IsScrollingProperty = IsScrollingPropertyKey.DependencyProperty;

        /// <summary>
        /// Provides a key to the read-only <see cref="IsFlicking"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey IsFlickingPropertyKey = DependencyProperty.RegisterReadOnly("IsFlicking", typeof(bool), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(false,
                new PropertyChangedCallback(OnIsFlickingChanged)));

        /// <summary>
        /// Represents a read-only dependency property that gets a value (that indicates that the <see cref="IFWCircularScrollViewer" />) is flick.
        /// </summary>
        public static readonly DependencyProperty IsFlickingProperty = IsFlickingPropertyKey.DependencyProperty;

        /// <summary>
        /// Represents a dependency property that gets or sets a value specifying percentage of the content which can be scrolled out.
        /// </summary>
        public static readonly DependencyProperty ElasticityProperty = DependencyProperty.Register("Elasticity", typeof(double), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(0.4,
                new PropertyChangedCallback(OnElasticityChanged), new CoerceValueCallback(CoerceElasticity)));


        /// <summary>
        /// Provides a key to the read-only <see cref="IsLeftScrollIndicatorVisible"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey IsLeftScrollIndicatorVisiblePropertyKey =
            DependencyProperty.RegisterReadOnly("IsLeftScrollIndicatorVisible", typeof(bool), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Represents a read-only dependency property that gets a value indicating whether the left scroll indicator is visible.
        /// </summary>
        public static readonly DependencyProperty IsLeftScrollIndicatorVisibleProperty = IsLeftScrollIndicatorVisiblePropertyKey.DependencyProperty;

        /// <summary>
        /// Provides a key to the read-only <see cref="IsRightScrollIndicatorVisible"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey IsRightScrollIndicatorVisiblePropertyKey =
            DependencyProperty.RegisterReadOnly("IsRightScrollIndicatorVisible", typeof(bool), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Represents a read-only dependency property that gets a value indicating whether the right scroll indicator is visible.
        /// </summary>
        public static readonly DependencyProperty IsRightScrollIndicatorVisibleProperty = IsRightScrollIndicatorVisiblePropertyKey.DependencyProperty;

        /// <summary>
        /// Represents a dependency property that gets or sets a scroll indicator (left and right) opacity.
        /// </summary>
        public static readonly DependencyProperty ScrollIndicatorOpacityProperty = DependencyProperty.Register("ScrollIndicatorOpacity", typeof(double), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(1.0,
                new PropertyChangedCallback(OnScrollIndicatorOpacityChanged), new CoerceValueCallback(CoerceScrollIndicatorOpacity)));

        /// <summary>
        /// Represents a dependency property that gets or sets a value specifying whether to show or hide the scroll bar.
        /// </summary>
        public static readonly DependencyProperty ShowScrollBarProperty = DependencyProperty.RegisterAttached("ShowScrollBar", typeof(bool), typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits,
                new PropertyChangedCallback(OnShowScrollBarChanged), new CoerceValueCallback(CoerceShowScrollBar)));

        #endregion

        #region Routed events

        /// <summary>
        /// Represents a routed event identifier for the <see cref="ScrollStarted"/> triggered by <see cref="RaiseScrollStartedEvent()" />.
        /// </summary>
        public static readonly RoutedEvent ScrollStartedEvent = EventManager.RegisterRoutedEvent("ScrollStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWCircularScrollViewer));

        /// <summary>
        /// Represents a routed event identifier for the <see cref="ScrollCompleted"/> triggered by <see cref="RaiseScrollCompletedEvent()" />.
        /// </summary>
        public static readonly RoutedEvent ScrollCompletedEvent = EventManager.RegisterRoutedEvent("ScrollCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWCircularScrollViewer));

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="IFWCircularScrollViewer" /> class.
        /// </summary>
        static IFWCircularScrollViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWCircularScrollViewer), new FrameworkPropertyMetadata(typeof(IFWCircularScrollViewer)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWCircularScrollViewer" /> class.
        /// </summary>
        public IFWCircularScrollViewer()
        {
            // Manipulation must be enabled for the touch input that feeds the gesture manager.
            IsManipulationEnabled = true;

            // The capture helper is created with this viewer as its owner.
            m_refCaptureThief = new IFWCircularCaptureThief(this);

            m_inertiaProcessor = new IFWScalarInertiaProcessor();
            m_inertiaProcessor.InertiaUpdated += new IFWInertiaUpdatedEventHandler(OnInertiaProcessorInertiaUpdated);
            m_inertiaProcessor.InertiaCompleted += new EventHandler(OnInertiaProcessorInertiaCompleted);

            // A manipulation gesture with one contact point or more is bound to the Translate
            // command, which CommandTranslateHandler receives with Begin, Update and Complete
            // phases.
            MultitouchGestureBinding gestureBinding = new MultitouchGestureBinding();
            MultitouchGestureManipulation manipulationGesture = new MultitouchGestureManipulation();
            manipulationGesture.GestureName = MultitouchGestureName.TranslateRotateScale;
            manipulationGesture.MinContactPoints = 1;
            gestureBinding.Gesture = manipulationGesture;
            gestureBinding.Command = MultitouchGestureCommands.Translate;
            InputBindings.Add(gestureBinding);

            CommandBinding commandBinding = new CommandBinding(MultitouchGestureCommands.Translate, new ExecutedRoutedEventHandler(CommandTranslateHandler));
            CommandBindings.Add(commandBinding);

            // Bounds and indicators depend on the actual size, so they are refreshed on Loaded.
            // Unloaded stops all motion.
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        #endregion

        #region CLR properties

        /// <summary>
        /// Gets an object to scroll within a <see cref="IFWCircularScrollViewer" />.
        /// </summary>
        public IIFWCircularScrollInfo ScrollInfo
        {
            get { return (IIFWCircularScrollInfo)GetValue(ScrollInfoProperty); }
        }

        /// <summary>
        /// Sets the value of the <see cref="ScrollInfo"/> dependency property to a specified <see cref="IIFWCircularScrollInfo" />.
        /// </summary>
        /// <param name="value">This value is passed to <see cref="IFWCircularScrollViewer" /> instance as object to scroll within.</param>
        protected void SetScrollInfo(IIFWCircularScrollInfo value)
        {
            SetValue(ScrollInfoPropertyKey, value);
        }

        /// <summary>
        /// Gets or sets the offset of the content.
        /// </summary>
        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating the width of the viewport.
        /// </summary>
        public double Viewport
        {
            get { return (double)GetValue(ViewportProperty); }
        }

        /// <summary>
        /// Sets the value of the <see cref="Viewport"/> dependency property.
        /// </summary>
        /// <param name="value">This value indicated the width of the viewport.</param>
        protected void SetViewport(double value)
        {
            SetValue(ViewportPropertyKey, value);
        }

        /// <summary>
        /// Gets a value indicating the size of the entire content of instance.
        /// </summary>
        public double Extent
        {
            get { return (double)GetValue(ExtentProperty); }
        }

        /// <summary>
        /// Sets the value of the <see cref="Extent"/> dependency property.
        /// </summary>
        /// <param name="value">This value indicated the size of the entire content of instance.</param>
        protected void SetExtent(double value)
        {
            SetValue(ExtentPropertyKey, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether a <see cref="IFWCircularScrollViewer" />
        /// scrolls its content a logical unit (for example, an item), or physically (for example, pixel) as content is scrolled.
        /// </summary>
        public bool CanContentScroll
        {
            get { return (bool)GetValue(CanContentScrollProperty); }
            set { SetValue(CanContentScrollProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating that the user is currently scrolling.
        /// </summary>
        public bool IsScrolling
        {
            get { return (bool)GetValue(IsScrollingProperty); }
        }

        /// <summary>
        /// Sets the value of the <see cref="IsScrolling"/> dependency property.
        /// </summary>
        /// <param name="value">A value indicating whether the content is scrolling.</param>
        protected void SetIsScrolling(bool value)
        {
            SetValue(IsScrollingPropertyKey, value);
        }

        /// <summary>
        /// Gets a value indicating that the content is currently flicking.
        /// </summary>
        public bool IsFlicking
        {
            get { return (bool)GetValue(IsFlickingProperty); }
        }

        /// <summary>
        /// Sets the value of the <see cref="IsFlicking"/> dependency property.
        /// </summary>
        /// <param name="value">A value indicating whether the content is flicking.</param>
        protected void SetIsFlicking(bool value)
        {
            SetValue(IsFlickingPropertyKey, value);
        }

        /// <summary>
        /// Gets or sets a value specifying the percentage of Elastisity of the scrollbar.
        /// </summary>
        public double Elasticity
        {
            get { return (double)GetValue(ElasticityProperty); }
            set { SetValue(ElasticityProperty, value); }
        }

        /// <summary>
        /// Sets the value of the <see cref="IsLeftScrollIndicatorVisible"/> dependency property.
        /// </summary>
        /// <param name="value"></param>
        protected void SetIsLeftScrollIndicatorVisible(bool value)
        {
            SetValue(IsLeftScrollIndicatorVisiblePropertyKey, value);
        }

        /// <summary>
        /// Gets a value indicating whether the left scroll indicator is visible.
        /// </summary>
        public bool IsLeftScrollIndicatorVisible
        {
            get { return (bool)GetValue(IsLeftScrollIndicatorVisibleProperty); }
        }

        /// <summary>
        /// Sets the value of the <see cref="IsRightScrollIndicatorVisible"/> dependency property.
        /// </summary>
        /// <param name="value"></param>
        protected void SetIsRightScrollIndicatorVisible(bool value)
        {
            SetValue(IsRightScrollIndicatorVisiblePropertyKey, value);
        }

        /// <summary>
        /// Gets a value indicating whether the right scroll indicator is visible.
        /// </summary>
        public bool IsRightScrollIndicatorVisible
        {
            get { return (bool)GetValue(IsRightScrollIndicatorVisibleProperty); }
        }

        /// <summary>
        /// Gets or sets a scroll indicator (left and right) opacity.
        /// </summary>
        public double ScrollIndicatorOpacity
        {
            get { return (double)GetValue(ScrollIndicatorOpacityProperty); }
            set { SetValue(ScrollIndicatorOpacityProperty, value); }
        }

        /// <summary>
        /// Gets a value (indicating whether the scroll bar is visible) from a specified <see cref="DependencyObject" />.
        /// </summary>
        /// <param name="d">A <see cref="DependencyObject" /> from which the property value is read.</param>
        public static bool GetShowScrollBar(DependencyObject d)
        {
            return (bool)d.GetValue(ShowScrollBarProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the scroll bar is visible (if true).
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject" /> to which to write the attached property.</param>
        /// <param name="value">A value indicating whether the scroll bar is visible.</param>
        public static void SetShowScrollBar(DependencyObject d, bool value)
        {
            d.SetValue(ShowScrollBarProperty, value);
        }

        #endregion

        #region CLR events handlers

        /// <summary>
        /// Occurs when a new scroll operation begins.
        /// </summary>
        public event RoutedEventHandler ScrollStarted
        {
            add { AddHandler(ScrollStartedEvent, value); }
            remove { RemoveHandler(ScrollStartedEvent, value); }
        }

        /// <summary>
        /// Raises an event that occurs when a new scroll operation begins.
        /// </summary>
        /// <returns>A <see cref="RoutedEventArgs" />.</returns>
        protected RoutedEventArgs RaiseScrollStartedEvent()
        {
            return RaiseScrollStartedEvent(this);
        }

        /// <summary>
        /// Raises an event that occurs when a new scroll operation begins.
        /// </summary>
        /// <param name="target">The DependencyObject that this event is routed through.</param>
        /// <returns>A <see cref="RoutedEventArgs" />.</returns>
        internal static RoutedEventArgs RaiseScrollStartedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs routedEventArgs = new RoutedEventArgs();
            routedEventArgs.RoutedEvent = ScrollStartedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, routedEventArgs);

            return routedEventArgs;
        }

        /// <summary>
        /// Occurs when a scroll operation is completed.
        /// </summary>
        public event RoutedEventHandler ScrollCompleted
        {
            add { AddHandler(ScrollCompletedEvent, value); }
            remove { RemoveHandler(ScrollCompletedEvent, value); }
        }
        /// <summary>
        /// Raises an event that occurs when a scroll operation is completed.
        /// </summary>
        /// <returns>A <see cref="RoutedEventArgs" />.</returns>
        protected RoutedEventArgs RaiseScrollCompletedEvent()
        {
            return RaiseScrollCompletedEvent(this);
        }

        /// <summary>
        /// Raises an event that occurs when a scroll operation is completed.
        /// </summary>
        /// <param name="target">The DependencyObject that this event is routed through.</param>
        /// <returns>A <see cref="RoutedEventArgs" />.</returns>
        internal static RoutedEventArgs RaiseScrollCompletedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs routedEventArgs = new RoutedEventArgs();
            routedEventArgs.RoutedEvent = ScrollCompletedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, routedEventArgs);

            return routedEventArgs;
        }
        #endregion

        #region Dependency properties handlers

        /// <summary>
        /// Called when the value of the <see cref="ScrollInfoProperty"/> is changed.
        /// </summary>
        /// <param name="d">The dependency object being queries.</param>
        /// <param name="e">Event information used to report changes in a dependency property value to property system.</param>
        private static void OnScrollInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCircularScrollViewer scrollViewer = (IFWCircularScrollViewer)d;

            IIFWCircularScrollInfo oldScrollInfo = (IIFWCircularScrollInfo)e.OldValue;
            IIFWCircularScrollInfo newScrollInfo = scrollViewer.ScrollInfo;

            scrollViewer.OnScrollInfoChanged(oldScrollInfo, newScrollInfo);
        }

        /// <summary>
        /// Called when the <see cref="ScrollInfoProperty"/> is changed.
        /// </summary>
        /// <param name="oldScrollInfo">Old value of a <see cref="ScrollInfoProperty"/>.</param>
        /// <param name="newScrollInfo">New value of a <see cref="ScrollInfoProperty"/>.</param>
        protected virtual void OnScrollInfoChanged(IIFWCircularScrollInfo oldScrollInfo, IIFWCircularScrollInfo newScrollInfo)
        {
            // The previous scroll info is detached so it no longer reports to this viewer.
            if (oldScrollInfo != null)
            {
                oldScrollInfo.ScrollOwner = null;
            }

            newScrollInfo.ScrollOwner = this;
        }

        /// <summary>
        /// Called when the value of the <see cref="OffsetProperty"/> is changed.
        /// </summary>
        /// <param name="d">The dependency object being queries.</param>
        /// <param name="e">Event information used to report changes in a dependency property value to property system.</param>
        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCircularScrollViewer scrollViewer = (IFWCircularScrollViewer)d;

            double oldOffset = (double)e.OldValue;
            double newOffset = scrollViewer.Offset;

            scrollViewer.OnOffsetChanged(oldOffset, newOffset);
        }

        /// <summary>
        /// Called when the <see cref="OffsetProperty"/> is changed.
        /// </summary>
        /// <param name="oldOffset">Old value of a <see cref="OffsetProperty"/>.</param>
        /// <param name="newOffset">New value of a <see cref="OffsetProperty"/>.</param>
        protected virtual void OnOffsetChanged(double oldOffset, double newOffset)
        {
            // The equality check skips the write-back when ScrollInfo already holds this offset,
            // as it does after InvalidateScrollInfo copies the value in.
            if (ScrollInfo != null && !Equals(ScrollInfo.Offset, newOffset))
            {
                ScrollInfo.SetOffset(newOffset);
            }
        }

        /// <summary>
        /// Called when the value of the <see cref="CanContentScrollProperty"/> is changed.
        /// </summary>
        /// <param name="d">The dependency object being queries.</param>
        /// <param name="e">Event information used to report changes in a dependency property value to property system.</param>
        private static void OnCanContentScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCircularScrollViewer scrollViewer = (IFWCircularScrollViewer)d;

            bool oldCanContentScroll = (bool)e.OldValue;
            bool newCanContentScroll = scrollViewer.CanContentScroll;

            scrollViewer.OnCanContentScrollChanged(oldCanContentScroll, newCanContentScroll);
        }

        /// <summary>
        /// Called when the value of the <see cref="CanContentScrollProperty"/> is changed.
        /// </summary>
        /// <param name="oldCanContentScroll">Old value of a <see cref="CanContentScrollProperty"/>.</param>
        /// <param name="newCanContentScroll">New value of a <see cref="CanContentScrollProperty"/>.</param>
        protected virtual void OnCanContentScrollChanged(bool oldCanContentScroll, bool newCanContentScroll)
        {
        }

        /// <summary>
        /// Called when the value of the <see cref="IsScrollingProperty"/> is changed.
        /// </summary>
        /// <param name="d">The dependency object being queries.</param>
        /// <param name="e">Event information used to report changes in a dependency property value to property system.</param>
        private static void OnIsScrollingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCircularScrollViewer scrollViewer = (IFWCircularScrollViewer)d;

            bool oldIsScrolling = (bool)e.OldValue;
            bool newIsScrolling = scrollViewer.IsScrolling;

            scrollViewer.OnIsScrollingChanged(oldIsScrolling, newIsScrolling);
        }

        /// <summary>
        /// Called when the value of the <see cref="IsScrollingProperty"/> is changed.
        /// </summary>
        /// <param name="oldIsScrolling">Old value of a <see cref="IsScrollingProperty"/>.</param>
        /// <param name="newIsScrolling">New value of a <see cref="IsScrollingProperty"/>.</param>
        protected virtual void OnIsScrollingChanged(bool oldIsScrolling, bool newIsScrolling)
        {
            // Changes to IsScrolling raise ScrollStarted when it becomes true and ScrollCompleted
            // when it becomes false. Each change also refreshes the scroll bar.
            if (newIsScrolling)
            {
                RaiseScrollStartedEvent();
            }
            else
            {
                RaiseScrollCompletedEvent();
            }

            UpdateScrollBarState();
        }

        /// <summary>
        /// Called when the value of the <see cref="IsFlickingProperty"/> is changed.
        /// </summary>
        /// <param name="d">The dependency object being queries.</param>
        /// <param name="e">Event information used to report changes in a dependency property value to property system.</param>
        private static void OnIsFlickingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCircularScrollViewer scrollViewer = (IFWCircularScrollViewer)d;

            bool oldIsFlicking = (bool)e.OldValue;
            bool newIsFlicking = scrollViewer.IsFlicking;

            scrollViewer.OnIsFlickingChanged(oldIsFlicking, newIsFlicking);
        }

        /// <summary>
        /// Called when the value of the <see cref="IsFlickingProperty"/> is changed.
        /// </summary>
        /// <param name="oldIsFlicking">Old value of a <see cref="IsFlickingProperty"/>.</param>
        /// <param name="newIsFlicking">New value of a <see cref="IsFlickingProperty"/>.</param>
        protected virtual void OnIsFlickingChanged(bool oldIsFlicking, bool newIsFlicking)
        {
            UpdateScrollBarState();
        }

        /// <summary>
        /// Called when the value of the <see cref="ElasticityProperty"/> is changed.
        /// </summary>
        /// <param name="d">The dependency object being queries.</param>
        /// <param name="e">Event information used to report changes in a dependency property value to property system.</param>
        private static void OnElasticityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCircularScrollViewer scrollViewer = (IFWCircularScrollViewer)d;

            double oldElasticity = (double)e.OldValue;
            double newElasticity = scrollViewer.Elasticity;

            scrollViewer.OnElasticityChanged(oldElasticity, newElasticity);
        }

        /// <summary>
        /// Called when the <see cref="ElasticityProperty"/> is changed.
        /// </summary>
        /// <param name="oldElasticity">Old value of a <see cref="ElasticityProperty"/>.</param>
        /// <param name="newElasticity">New value of a <see cref="ElasticityProperty"/>.</param>
        protected virtual void OnElasticityChanged(double oldElasticity, double newElasticity)
        {
        }

        /// <summary>
        /// Coerces a value of the <see cref="ElasticityProperty"/>.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="value"></param>
        /// <returns>The value to which the property was coerced.</returns>
        private static object CoerceElasticity(DependencyObject d, object value)
        {
            // Elasticity is kept within [0, 1], so the margin never exceeds one viewport. For
            // example, 1.5 becomes 1 and -0.2 becomes 0.
            return Math.Max(0.0, Math.Min(1.0, (double)value));
        }

        /// <summary>
        /// Called when the value of the <see cref="ScrollIndicatorOpacityProperty"/> is changed.
        /// </summary>
        /// <param name="d">The dependency object being queries.</param>
        /// <param name="e">Event information used to report changes in a dependency property value to property system.</param>
        private static void OnScrollIndicatorOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCircularScrollViewer scrollViewer = (IFWCircularScrollViewer)d;

            double oldScrollIndicatorOpacity = (double)e.OldValue;
            double newScrollIndicatorOpacity = scrollViewer.ScrollIndicatorOpacity;

            scrollViewer.OnScrollIndicatorOpacityChanged(oldScrollIndicatorOpacity, newScrollIndicatorOpacity);
        }

        /// <summary>
        /// Called when the <see cref="ScrollIndicatorOpacityProperty"/> is changed.
        /// </summary>
        /// <param name="oldScrollIndicatorOpacity">Old value of a <see cref="ScrollIndicatorOpacityProperty"/>.</param>
        /// <param name="newScrollIndicatorOpacity">New value of a <see cref="ScrollIndicatorOpacityProperty"/>.</param>
        protected virtual void OnScrollIndicatorOpacityChanged(double oldScrollIndicatorOpacity, double newScrollIndicatorOpacity)
        {
        }

        /// <summary>
        /// Coerces a value of the <see cref="ScrollIndicatorOpacityProperty"/>.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="value"></param>
        /// <returns>The value to which the property was coerced.</returns>
        private static object CoerceScrollIndicatorOpacity(DependencyObject d, object value)
        {
            // Opacity is clamped to [0, 1].
            double opacity = (double)value;
            if (opacity > 1.0)
            {
                return 1.0;
            }
            else if (opacity < 0)
            {
                return 0.0;
            }
            else
            {
                return opacity;
            }
        }

        /// <summary>
        /// Called when the <see cref="ShowScrollBarProperty"/> is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnShowScrollBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCircularScrollViewer scrollViewer = d as IFWCircularScrollViewer;

            if (scrollViewer != null)
            {
                bool oldIsScrolling = (bool)e.OldValue;
                bool newIsScrolling = (bool)d.GetValue(ShowScrollBarProperty);

                scrollViewer.OnShowScrollBarChanged(oldIsScrolling, newIsScrolling);
            }
        }

        /// <summary>
        /// Called when the <see cref="ShowScrollBarProperty"/> is changed.
        /// </summary>
        /// <param name="oldIsScrolling">Old value of a <see cref="ShowScrollBarProperty"/>.</param>
        /// <param name="newIsScrolling">New value of a <see cref="ShowScrollBarProperty"/>.</param>
        protected virtual void OnShowScrollBarChanged(bool oldIsScrolling, bool newIsScrolling)
        {
            UpdateScrollBarState();
        }

        /// <summary>
        /// Coerces a value of the <see cref="ShowScrollBarProperty"/>.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="value"></param>
        /// <returns>The value to which the property was coerced.</returns>
        private static object CoerceShowScrollBar(DependencyObject d, object value)
        {
            return (bool)value;
        }
        #endregion

        #region Overrides and event handlers

        /// <summary>
        /// Called when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            HookupScrollingComponents();
            UpdateScrollBarState();
        }

        /// <summary>
        /// Called when the element is loaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateBounds();
            UpdateShadows();
            UpdateScrollBarState();
        }

        /// <summary>
        /// Called when the element is unloaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        protected void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // All motion is stopped on unload so that no storyboard or inertia keeps writing
            // Offset on a detached control.
            m_inertiaProcessor.StopInertia();
            StopElasticity();
            StopOffsetAnimation();
        }

        /// <summary>
        /// Called when the inertia processor updates a value.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        protected void OnInertiaProcessorInertiaUpdated(object sender, IFWInertiaUpdatedEventArgs e)
        {
            UpdateInertia(e.Value);
        }

        /// <summary>
        /// Called when the inertia processor completes.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        protected void OnInertiaProcessorInertiaCompleted(object sender, EventArgs e)
        {
            StopInertia();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Updates scroll information.
        /// </summary>
        public void InvalidateScrollInfo()
        {
            if (ScrollInfo != null)
            {
                // Offset is synchronised from ScrollInfo first, so OnOffsetChanged finds the
                // values equal and does not write back.
                Offset = ScrollInfo.Offset;

                UpdateBounds();
                UpdateShadows();

                // Scrolling is needed either for rotation mode (CanContentScroll false) or when
                // the content is at least as large as the viewport.
                m_needToScrool = !CanContentScroll || (ScrollInfo.Extent >= ScrollInfo.Viewport); ;
                // When the content fits, all motion is stopped and any positive offset is reset to
                // zero.
                if (!m_needToScrool)
                {
                    StopInertia();
                    StopElasticity();
                    StopOffsetAnimation();
                    if (ScrollInfo.Offset > double.Epsilon)
                    {
                        ScrollInfo.SetOffset(0.0);
                    }
                }

                // In rotation mode the offset is used directly as the rotation angle in degrees.
                if (!CanContentScroll && m_contentTransform != null)
                {
                    m_contentTransform.Angle = ScrollInfo.Offset;
                }
            }
        }

        /// <summary>
        /// Scrolls the content backward (down) a specified index.
        /// </summary>
        /// <param name="scrollBy">Count of items.</param>
        public void Backward(int scrollBy)
        {
            // Backward and Forward animate by the offset of the given item count and clamp to zero
            // or to Extent minus Viewport.
            double offset = ScrollInfo.GetScrollByOffset(scrollBy);
            AnimateToOffset(Math.Max(0.0, Offset - offset));
        }

        /// <summary>
        /// Scrolls the content forward (up) a specified index.
        /// </summary>
        /// <param name="scrollBy">Count of items.</param>
        public void Forward(int scrollBy)
        {
            double offset = ScrollInfo.GetScrollByOffset(scrollBy);
            AnimateToOffset(Math.Min(ScrollInfo.Extent - ScrollInfo.Viewport, Offset + offset));
        }

        /// <summary>
        /// Sets a <see cref="IFWCircularScrollViewer"/> to a specified item.
        /// </summary>
        /// <param name="nIndex">Index of a model item.</param>
        public void ScrollTo(int nIndex)
        {
            // ScrollTo animates only when the item is outside the viewport. An item that is
            // already visible leaves the offset unchanged.
            if (!ScrollInfo.IsItemInViewport(nIndex))
            {
                double targetOffset = ScrollInfo.GetScrollToItemOffset(nIndex);
                AnimateToOffset(targetOffset);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Hooks up the scroll content and scroll info.
        /// </summary>
        internal void HookupScrollingComponents()
        {
            // The content must be a FrameworkElement. Any other content leaves m_contentElement
            // null and no transform is applied.
            m_contentElement = Content as FrameworkElement;

            UpdateScrollMethod();
        }

        /// <summary>
        /// Updates scroll method.
        /// </summary>
        protected void UpdateScrollMethod()
        {
            // Logical scrolling is used only when enabled and the content implements the scroll
            // info itself. In that case the content moves on its own, and any rotation is removed.
            if (CanContentScroll && m_contentElement is IIFWCircularScrollInfo)
            {
                m_contentElement.RenderTransform = null;
                SetScrollInfo(m_contentElement as IIFWCircularScrollInfo);

                ScrollInfo.CanScroll = true;

                if (m_contentElement.RenderTransform == m_contentTransform)
                {
                    m_contentElement.RenderTransform = null;
                }
            }
            else
            {
                // Otherwise the content is rotated as a whole. A content that could scroll itself
                // is told not to, so that the two do not both move it.
                if (m_contentElement is IIFWCircularScrollInfo)
                {
                    (m_contentElement as IIFWCircularScrollInfo).CanScroll = false;
                }
                SetScrollInfo(new IFWSimpleCircularScrollInfo());

                // A new rotation about the centre of the content is created, and the offset in
                // degrees drives its angle.
                m_contentTransform = new RotateTransform();
                if (m_contentElement != null)
                {
                    m_contentElement.RenderTransformOrigin = new Point(0.5, 0.5);
                    m_contentElement.RenderTransform = m_contentTransform;
                }
            }

            // The owner is set again here, so a scroll info assigned by either branch reports to
            // this viewer before it is refreshed.
            ScrollInfo.ScrollOwner = this;
            InvalidateScrollInfo();
        }

        /// <summary>
        /// Calculates a angle of a specified point.
        /// </summary>
        /// <param name="position">Coordinates of a point</param>
        /// <returns>The angle of a point.</returns>
        public double CalculateAngle(Point position)
        {
            // The origin is moved to the centre of the control and Y is flipped so that up is
            // positive. Atan2 returns a value in (-180, 180] degrees. For example, the top-centre
            // point (ActualWidth / 2, 0) maps to (0, ActualHeight / 2), which gives 90.
            Point newPoint = new Point(position.X - ActualWidth / 2, ActualHeight / 2 - position.Y);
            return (Math.Atan2(newPoint.Y, newPoint.X) * 180 / Math.PI);
        }

        /// <summary>
        /// Updates bounds.
        /// </summary>
        protected void UpdateBounds()
        {
            // The elastic margin is a fraction of the viewport. With Viewport 100, Elasticity 0.4
            // and Extent 300, the margin is 40, m_scrollBoundMin is -40.01 and m_scrollBoundMax is
            // 300 - 100 + 40 = 240.
            double elasticitySize = ScrollInfo.Viewport * Elasticity;
            m_scrollBoundMin = -elasticitySize - 0.01;
            // When the content is smaller than the viewport, the upper hard bound is the free
            // space with no elastic margin added. For example, Viewport 100 and Extent 60 give 40.
            m_scrollBoundMax = ScrollInfo.Viewport > ScrollInfo.Extent ? Math.Max(0.0, ScrollInfo.Viewport - ScrollInfo.Extent) : ScrollInfo.Extent - ScrollInfo.Viewport + elasticitySize;

            // The elastic bounds are the rest range that elasticity animates back to. With the
            // numbers above, that range is 0 to 200.
            m_elasticBoundsMin = 0.0;
            m_elasticBoundsMax = Math.Max(0.0, ScrollInfo.Extent - ScrollInfo.Viewport);

            // The Extent property exposes the scrollable range (Extent - Viewport, never below
            // zero), not the raw content size.
            SetExtent(m_elasticBoundsMax);
            SetViewport(ScrollInfo.Viewport);
        }

        /// <summary>
        /// Updates shadows.
        /// </summary>
        protected void UpdateShadows()
        {
            // In rotation mode there are no ends, so both indicators stay hidden.
            if (!CanContentScroll)
            {
                SetIsLeftScrollIndicatorVisible(false);
                SetIsRightScrollIndicatorVisible(false);
                return;
            }

            // The indicators show whether content lies before or after the current offset,
            // measured against the rest range rather than the hard bounds.
            SetIsLeftScrollIndicatorVisible(ScrollInfo.Offset > m_elasticBoundsMin);
            SetIsRightScrollIndicatorVisible(ScrollInfo.Offset < m_elasticBoundsMax);
        }

        /// <summary>
        /// Updates scroll bar state.
        /// </summary>
        protected void UpdateScrollBarState()
        {
            // The scroll bar state is shown only while dragging, animating or flicking, and only
            // when ShowScrollBar allows it. Otherwise the hidden state is used.
            if (IsScrolling || IsFlicking)
            {
                if (GetShowScrollBar(this))
                {
                    VisualStateManager.GoToState(this, "HorizontalScrollBarVisible", false);
                    return;
                }
            }
            VisualStateManager.GoToState(this, "HorizontalScrollBarHidden", false);
        }

        /// <summary>
        /// Starts an elastic animation.
        /// </summary>
        /// <returns></returns>
        protected bool StartElasticity()
        {
            StopElasticity();

            // The target is the nearest elastic bound. An offset already inside the bounds starts
            // no animation and returns false.
            double targetOffset = 0.0;
            //if elastic animation is enable
            if (ScrollInfo.Offset < m_elasticBoundsMin)
            {
                targetOffset = m_elasticBoundsMin;
            }
            else if (ScrollInfo.Offset > m_elasticBoundsMax)
            {
                targetOffset = m_elasticBoundsMax;
            }
            else
            {
                //else stop an elastic animation
                return false;
            }

            // The storyboard animates Offset. OnOffsetChanged then pushes each frame into
            // ScrollInfo.
            m_stbElastucity = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = ScrollInfo.Offset;
            animation.To = targetOffset;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(500f));
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OffsetProperty));
            m_stbElastucity.Children.Add(animation);
            m_stbElastucity.Completed += new EventHandler(OnElasticityCompleted);
            // Begin is called as controllable, which is required for Stop(this) to have any effect
            // later.
            m_stbElastucity.Begin(this, true);

            return true;
        }

        /// <summary>
        /// Called when an event occur elasticity completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        protected void OnElasticityCompleted(object sender, EventArgs e)
        {
            StopElasticity();
        }

        /// <summary>
        /// Stops an elastic animation.
        /// </summary>
        protected void StopElasticity()
        {
            // Completed is detached before Stop, so stopping cannot re-enter this method through
            // OnElasticityCompleted.
            if (m_stbElastucity != null)
            {
                m_stbElastucity.Completed -= new EventHandler(OnElasticityCompleted);
                // Stopping a controllable storyboard removes its animated value, and Offset would
                // fall back to its base value. The current animated value is read first and
                // written back as a local value so the content stays where it is.
                double currentOffset = Offset;
                m_stbElastucity.Stop(this);
                Offset = currentOffset;
                m_stbElastucity = null;
            }
        }

        /// <summary>
        /// Starts an offset animation.
        /// </summary>
        /// <param name="targetOffset"></param>
        protected void AnimateToOffset(double targetOffset)
        {
            // Any running offset animation, elasticity and inertia state are stopped first, so
            // that only one source writes Offset at a time.
            StopOffsetAnimation();
            m_inertiaProcessor.StopInertia();
            SetIsFlicking(false);
            StopElasticity();

            m_stbOffsetAnimation = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            // The animation starts from the offset held by ScrollInfo, which can differ from
            // Offset if a drag or inertia wrote to ScrollInfo directly.
            animation.From = ScrollInfo.Offset;
            animation.To = targetOffset;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(500f));
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OffsetProperty));
            m_stbOffsetAnimation.Children.Add(animation);
            m_stbOffsetAnimation.Completed += new EventHandler(OnOffsetAnimationCompleted);
            m_stbOffsetAnimation.Begin(this, true);

            // IsScrolling stays true until the animation completes or is stopped. Its change
            // raises ScrollStarted and ScrollCompleted.
            SetIsScrolling(true);
        }

        /// <summary>
        /// Called when an event occur offset animation completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        protected void OnOffsetAnimationCompleted(object sender, EventArgs e)
        {
            StopOffsetAnimation();
        }

        /// <summary>
        /// Stops a offset animation.
        /// </summary>
        protected void StopOffsetAnimation()
        {
            if (m_stbOffsetAnimation != null)
            {
                // The animated value is kept as a local value, as in StopElasticity.
                double currentOffset = Offset;
                m_stbOffsetAnimation.Stop(this);
                Offset = currentOffset;
                m_stbOffsetAnimation = null;
            }

            // IsScrolling is cleared on every call, even when no animation was running.
            SetIsScrolling(false);
        }

        /// <summary>
        /// A command handler that translate a control in a specified <see cref="Matrix" />
        /// </summary>
        /// <param name="sender">The sender of a control.</param>
        /// <param name="e">Routed event data for the control to specify.</param>
        protected virtual void CommandTranslateHandler(object sender, ExecutedRoutedEventArgs e)
        {
            MultitouchGestureEventArgs eventArgs = e.Parameter as MultitouchGestureEventArgs;
            // The gesture coordinates are read in the parent's space and translated into this
            // control's space, because CalculateAngle expects local coordinates.
            UIElement parent = VisualTreeHelper.GetParent(this) as UIElement;
            Point currentPoint = new Point(eventArgs.Coordinates2D.fX, eventArgs.Coordinates2D.fY);
            currentPoint = parent.TranslatePoint(currentPoint, this);

            switch (eventArgs.EventType)
            {
                case MultitouchGestureEventType.Begin:
                    StartManipulation(currentPoint);
                    break;
                case MultitouchGestureEventType.Update:
                    UpdateManipulation(currentPoint);
                    break;
                case MultitouchGestureEventType.Complete:
                    StopManipulation(currentPoint);
                    break;
            }

            // The command is always marked handled, so translate gestures do not reach outer
            // elements.
            e.Handled = true;
        }

        /// <summary>
        /// Starts a manipulation.
        /// </summary>
        /// <param name="position">Coordinates of point.</param>
        protected virtual void StartManipulation(Point position)
        {
            // Inertia is stopped on the processor directly rather than through StopInertia,
            // because StopInertia would clear IsScrolling and restart elasticity at the moment a
            // new drag begins.
            m_inertiaProcessor.StopInertia();
            StopElasticity();

            // A new touch ends any flick state before the drag starts.
            SetIsFlicking(false);

            // Both the previous and the accumulated angles start at the touch angle, so the first
            // update measures only real movement.
            m_prevManipulationAngle = CalculateAngle(position);
            m_currentManipulationAngle = m_prevManipulationAngle;
            SetIsScrolling(true);
        }

        /// <summary>
        /// Updates a manipulation.
        /// </summary>
        /// <param name="position">Coordinates of point.</param>
        protected virtual void UpdateManipulation(Point position)
        {
            // When the content fits and scrolling is off, drags are ignored. IsScrolling was still
            // set on Begin, and StartManipulation does not check this flag.
            if (!m_needToScrool)
            {
                return;
            }

            // The angle is taken around the centre of this control, in degrees. The screen Y axis
            // is flipped, so counterclockwise movement gives positive steps.
            double dAngle = CalculateAngle(position);
            double diff;

            // This condition determines when a user click over zero border.
            if ((Math.Abs(m_prevManipulationAngle) > 100) && ((m_prevManipulationAngle * dAngle) < 0))
            {
                double sign = Math.Sign(m_prevManipulationAngle);
                // For example, with a previous angle of 170 and a new angle of -170, sign is +1
                // and diff = 360 - 170 - 170 = 20.
                diff = sign * 360 + dAngle - m_prevManipulationAngle;
            }
            else
            {
                diff = dAngle - m_prevManipulationAngle;
            }
            // Offset moves against the angle step. The result is clamped to the hard bounds, which
            // include the elastic margin, so a drag can pull past the ends by at most that margin.
            double newOffset = ScrollInfo.Offset - diff;
            newOffset = Math.Max(m_scrollBoundMin, Math.Min(m_scrollBoundMax, newOffset));
            ScrollInfo.SetOffset(newOffset);

            // The accumulated angle follows the same sign as the offset. This gives the inertia
            // processor a running value rather than the raw angle, which wraps around.
            m_currentManipulationAngle -= diff;

            m_inertiaProcessor.RegisterManipulationSample(m_currentManipulationAngle);

            // The raw angle is stored only after the step is applied, so the next update measures
            // from this sample.
            m_prevManipulationAngle = dAngle;
        }

        /// <summary>
        /// Stops a manipulation.
        /// </summary>
        /// <param name="position">Coordinates of point.</param>
        protected virtual void StopManipulation(Point position)
        {
            // Skips inertia and elasticity when no scrolling is needed, matching
            // UpdateManipulation.
            if (!m_needToScrool)
            {
                SetIsScrolling(false);
                return;
            }

            // The final sample is registered before inertia starts, so the release velocity
            // includes the last position.
            m_inertiaProcessor.RegisterManipulationSample(m_currentManipulationAngle);

            // StartInertia decides from the samples whether a flick happened. Both flags then
            // follow that result.
            bool bInertiaActivated = m_inertiaProcessor.StartInertia(ScrollInfo.Offset);

            SetIsScrolling(bInertiaActivated);
            SetIsFlicking(bInertiaActivated);

            // Without a flick, an offset left in the elastic margin is animated back to the
            // nearest end.
            if (!bInertiaActivated)
            {
                //start Elastisity if necessary
                StartElasticity();
            }
        }

        /// <summary>
        /// Updates an inertia.
        /// </summary>
        /// <param name="offset">New offset to scroll within.</param>
        protected virtual void UpdateInertia(double offset)
        {
            // Inertia may not carry the offset past the hard bounds. It is clamped there and the
            // processor is stopped, and any overshoot is then handled by elasticity.
            if (offset < m_scrollBoundMin)
            {
                ScrollInfo.SetOffset(m_scrollBoundMin);
                m_inertiaProcessor.StopInertia();
                return;
            }
            else if (offset > m_scrollBoundMax)
            {
                ScrollInfo.SetOffset(m_scrollBoundMax);
                m_inertiaProcessor.StopInertia();
                return;
            }
            ScrollInfo.SetOffset(offset);
        }

        /// <summary>
        /// Stops an inertia.
        /// </summary>
        protected virtual void StopInertia()
        {
            // Both flags are cleared before elasticity starts. StartElasticity does not set
            // IsScrolling, so no scroll bar is shown while the content bounces back.
            SetIsScrolling(false);
            SetIsFlicking(false);

            //start Elastisity if necessary
            StartElasticity();
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Called before the TouchDown event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);

            OnInputDeviceDown(e);
        }

        /// <summary>
        /// Called before the GotTouchCapture event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);

            OnGotInputDeviceCapture(e);
        }

        /// <summary>
        /// Called before the TouchMove event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);

            OnInputDeviceMove(e);
        }

        /// <summary>
        /// Called before the LostTouchCapture event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            base.OnLostTouchCapture(e);

            OnLostInputDeviceCapture(e);
        }

        /// <summary>
        /// Called before the TouchUp event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);

            OnInputDeviceUp(e);
        }

        /// <summary>
        /// Called before the MouseDown event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Mouse input is used only for the left button, and only when it does not come from a
            // touch. Otherwise promoted touch events would drive the gesture twice.
            if (e.LeftButton == MouseButtonState.Pressed &&
               e.ChangedButton == MouseButton.Left &&
               IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceDown(e);
            }

            // Mouse events are marked handled in every case, so clicks inside the viewer do not
            // bubble up.
            e.Handled = true;
        }

        /// <summary>
        /// Called before the GotMouseCapture event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnGotInputDeviceCapture(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Called before the MouseMove event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceMove(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Called before the LostMouseCapture event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnLostInputDeviceCapture(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Called before the MouseUp event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.LeftButton == MouseButtonState.Released &&
               e.ChangedButton == MouseButton.Left &&
               IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceUp(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Called when input device down event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            // Capturing the device makes the following move and up events come here even when the
            // pointer leaves the control.
            e.Device.Capture(this);

            e.Handled = true;
        }

        /// <summary>
        /// Called when the input device gets capture.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            // The gesture manager is fed only after capture is confirmed for this control.
            if (e.Device.GetCaptured() == this)
            {
                MultitouchGestureManager.ProcessTouchDown(this, e.Device);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when the input device move event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                MultitouchGestureManager.ProcessTouchMove(this, e.Device);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when the input device lost capture.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            // Only a capture lost by this control itself ends the gesture. Releasing capture in
            // OnInputDeviceUp leads here and sends the touch-up.
            if (e.OriginalSource == this)
            {
                MultitouchGestureManager.ProcessTouchUp(this, e.Device);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when the input device up event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            // Releasing capture on up raises lost capture, which completes the gesture.
            e.Device.Capture(null);

            e.Handled = true;
        }
        #endregion
    }
}
