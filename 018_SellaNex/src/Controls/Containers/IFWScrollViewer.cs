/*
 * Extends the Surface scroll viewer with touch-driven content resizing, scroll offset properties
 * that can be set or bound, and flags that report manipulation state. Touch and mouse input from
 * the control and from its template's scroll bars goes into shared virtual handlers. These raise
 * IsManipulated while a device holds capture and clear it when the last one is released. A
 * two-finger TranslateRotateScale gesture binding is added on Loaded and removed on Unloaded; its
 * TranslateResize command scales the content inside PART_ElasticBorder around the pinch center,
 * moves the offsets to keep that point under the fingers, and reduces the border padding. Optional
 * modes keep the relative scroll position or the content proportions when the extent or the
 * control size changes.
 */
using SellaNex.Controls.Common;
using SellaNex.Input;
using SellaNex.Maths;
using SellaNex.MGRE.Gestures;
using Microsoft.Surface.Presentation.Controls;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Linq;
using SellaNex.Commands;
using SellaNex.Interfaces;
using Microsoft.Surface.Presentation.Input;

namespace SellaNex.Controls.Containers
{
    /// <summary>
    /// Declares the template parts that OnApplyTemplate looks up by name; a template without them
    /// leaves the matching fields null, and only some of the code below checks for that.
    /// </summary>
    [TemplatePart(Name = "PART_VerticalScrollBar", Type = typeof(ScrollBar))]
    [TemplatePart(Name = "PART_ElasticBorder", Type = typeof(Border))]
    [TemplatePart(Name = "PART_HorizontalScrollBar", Type = typeof(ScrollBar))]
    public class IFWScrollViewer : SurfaceScrollViewer, IIFWControllableScrollViewer
    {
        #region Private properties

        /// <summary>
        /// Shared value compared against the elastic border's Padding; Thickness equality compares
        /// the four sides by value, so any padding left on one side counts as non-zero.
        /// </summary>
        private static readonly Thickness ZeroThickness = new Thickness(0);
        /// <summary>
        /// The PART_ElasticBorder from the template; its child is expected to be the
        /// ScrollContentPresenter whose Content gets resized, and its Padding is shrunk during
        /// pinch resizing.
        /// </summary>
        protected Border m_bdElasticBorder;
        /// <summary>
        /// Template scroll bars; their preview touch and mouse events feed IsManipulated, and their
        /// minimum sizes are reported by GetScrollBarSizes.
        /// </summary>
        protected ScrollBar m_sbHorizontalScrollBar;
        protected ScrollBar m_sbVerticalScrollBar;
        /// <summary>
        /// Held only so the instance lives as long as this viewer.
        /// </summary>
        protected IFWCaptureThief m_refCaptureThief;
        /// <summary>
        /// Gesture binding created in OnLoaded and dropped in OnUnloaded; null means none is
        /// currently registered in InputBindings.
        /// </summary>
        protected MultitouchGestureBinding m_refTRSGestureBinding;

        #endregion

        #region Public Properties

        /// <summary>
        /// This property determines whether the scrollviewer contains at least one touch
        /// </summary>
        private static readonly DependencyPropertyKey IsManipulatedPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IsManipulated",
                typeof(bool),
                typeof(IFWScrollViewer),
                new FrameworkPropertyMetadata(false)
            );

        /// <summary>
        /// This property determines whether the scrollviewer contains at least one touch
        /// </summary>
        public static readonly DependencyProperty IsManipulatedProperty =
            IsManipulatedPropertyKey.DependencyProperty;

        /// <summary>
        /// This property determines whether the fixed scroll on resize is enabled
        /// </summary>
        public static readonly DependencyProperty IsFixedScrollOnResizeEnabledProperty =
            DependencyProperty.Register(
                "IsFixedScrollOnResizeEnabled",
                typeof(bool),
                typeof(IFWScrollViewer),
                new FrameworkPropertyMetadata(false)
            );

        /// <summary>
        /// This property determines whether the scrollviewer is performing an elastic deformation (inertia)
        /// </summary>
        private static readonly DependencyPropertyKey IsFlickingPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IsFlicking",
                typeof(bool),
                typeof(IFWScrollViewer),
                new FrameworkPropertyMetadata(false)
            );

        /// <summary>
        /// This property determines whether the scrollviewer is performing an elastic deformation (inertia) 
        /// </summary>
        public static readonly DependencyProperty IsFlickingProperty =
            IsFlickingPropertyKey.DependencyProperty;

        /// <summary>
        /// This property determines whether the scrollviewer content could be resized with a gesture
        /// </summary>
        public static readonly DependencyProperty IsContentResizeEnabledProperty =
            DependencyProperty.Register(
                "IsContentResizeEnabled",
                typeof(bool),
                typeof(IFWScrollViewer),
                new FrameworkPropertyMetadata(false)
            );

        /// <summary>
        /// This property determines whether the scrollviewer content must be resized when the scrollviewer is too.
        /// </summary>
        public static readonly DependencyProperty IsResizingContentOnResizeProperty =
            DependencyProperty.Register(
                "IsResizingContentOnResize",
                typeof(bool),
                typeof(IFWScrollViewer),
                new FrameworkPropertyMetadata(false)
            );

        /// <summary>
        /// The value which define the limit of the contents resize in dezoom
        /// </summary>
        public static readonly DependencyProperty MinContentResizeRatioProperty =
            DependencyProperty.Register(
                "MinContentResizeRatio",
                typeof(double),
                typeof(IFWScrollViewer),
                new FrameworkPropertyMetadata(0.5)
            );

        /// <summary>
        /// The value which define the limit of the contents resize in zoom
        /// </summary>
        public static readonly DependencyProperty MaxContentResizeRatioProperty =
            DependencyProperty.Register(
                "MaxContentResizeRatio",
                typeof(double),
                typeof(IFWScrollViewer),
                new FrameworkPropertyMetadata(2.0)
            );

        /// <summary>
        /// The value which represent the scrollviewer horizontal scroll offset
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollOffsetProperty =
            DependencyProperty.Register(
                "HorizontalScrollOffset",
                typeof(double),
                typeof(IFWScrollViewer),
                new FrameworkPropertyMetadata(0.0, OnHorizontalScrollOffsetChanged, CoerceHorizontalScrollOffset)
            );

        /// <summary>
        /// Called when <see cref="HorizontalScrollOffset"/> is changed on <paramref name="d" />.
        /// </summary>
        private static void OnHorizontalScrollOffsetChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callback that forwards to the virtual instance overload, so derived classes
            // can override the reaction without touching the metadata.
            IFWScrollViewer target = (IFWScrollViewer)d;
            double oldHorizontalScrollOffset = (double)e.OldValue;
            // Reads the value after coercion, so a NaN that was set arrives here as 0.
            double newHorizontalScrollOffset = target.HorizontalScrollOffset;
            target.OnHorizontalScrollOffsetChanged(oldHorizontalScrollOffset, newHorizontalScrollOffset);
        }

        /// <summary>
        /// Called when <see cref="HorizontalScrollOffset"/> is changed.
        /// </summary>
        protected virtual void OnHorizontalScrollOffsetChanged(
            double oldHorizontalScrollOffset, double newHorizontalScrollOffset)
        {
            // Skips the scroll when the built-in HorizontalOffset already matches. This breaks the
            // loop with OnPropertyChanged, which writes HorizontalOffset back into this property
            // after each scroll.
            if (!(newHorizontalScrollOffset.Equal(this.HorizontalOffset)))
            {
                this.ScrollToHorizontalOffset(newHorizontalScrollOffset);
            }
        }

        /// <summary>
        /// Coerces the <see cref="HorizontalScrollOffset"/> value.
        /// </summary>
        private static object CoerceHorizontalScrollOffset(DependencyObject d, object value)
        {
            // NaN is replaced by 0 so a NaN written or bound to the property never reaches
            // ScrollToHorizontalOffset; other values, including negative or too-large ones, pass
            // through unchanged.
            double newHorizontalScrollOffset = (double) value;
            if (Double.IsNaN(newHorizontalScrollOffset))
            {
                newHorizontalScrollOffset = 0;
            }
            return newHorizontalScrollOffset;
        }

        /// <summary>
        /// The value which represent the scrollviewer vertical scroll offset
        /// </summary>
        public static readonly DependencyProperty VerticalScrollOffsetProperty =
            DependencyProperty.Register(
                "VerticalScrollOffset",
                typeof(double),
                typeof(IFWScrollViewer),
                new FrameworkPropertyMetadata(0.0, OnVerticalScrollOffsetChanged, CoerceVerticalScrollOffset)
            );

        /// <summary>
        /// Called when <see cref="VerticalScrollOffset"/> is changed on <paramref name="d" />.
        /// </summary>
        private static void OnVerticalScrollOffsetChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Same forwarding pattern as the horizontal case, passing the coerced value to the
            // virtual overload.
            IFWScrollViewer target = (IFWScrollViewer)d;
            double oldVerticalScrollOffset = (double)e.OldValue;
            double newVerticalScrollOffset = target.VerticalScrollOffset;
            target.OnVerticalScrollOffsetChanged(oldVerticalScrollOffset, newVerticalScrollOffset);
        }

        /// <summary>
        /// Called when <see cref="VerticalScrollOffset"/> is changed.
        /// </summary>
        protected virtual void OnVerticalScrollOffsetChanged(
            double oldVerticalScrollOffset, double newVerticalScrollOffset)
        {
            // Scrolls only when the requested value differs from the current VerticalOffset, which
            // stops the round trip through OnPropertyChanged from scrolling again.
            if (!(newVerticalScrollOffset.Equal(this.VerticalOffset)))
            {
                this.ScrollToVerticalOffset(newVerticalScrollOffset);
            }
        }

        /// <summary>
        /// Coerces the <see cref="VerticalScrollOffset"/> value.
        /// </summary>
        private static object CoerceVerticalScrollOffset(DependencyObject d, object value)
        {
            // NaN becomes 0; every other value is returned unchanged.
            double newVerticalScrollOffset = (double)value;
            if (Double.IsNaN(newVerticalScrollOffset))
            {
                newVerticalScrollOffset = 0;
            }
            return newVerticalScrollOffset;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Points the default style key at this type so the theme style, and the template that
        /// holds the named parts, is looked up for IFWScrollViewer instead of the base class.
        /// </summary>
        static IFWScrollViewer()
        {
            var type = typeof(IFWScrollViewer);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        public IFWScrollViewer()
        {
            // Created once per instance and never used again in this class.
            this.m_refCaptureThief = new IFWCaptureThief(this);

            // ScrollViewer Commands
            this.CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.TranslateResize, this.ExecuteTranslateResizeCommand, this.CanExecuteTranslateResizeCommand));
            // Routed commands these handlers answer: resetting scroll positions, setting the
            // content size, and scrolling to an explicit X or Y offset given as a double
            // parameter.
            this.CommandBindings.Add(new CommandBinding(IFWContainerCommands.ResetScrollBarsPositions, this.ExecuteResetScrollBarsPositionsCommand));
            this.CommandBindings.Add(new CommandBinding(IFWContainerCommands.ChangeScrollContentSize, this.ExecuteChangeScrollContentSizeCommand));
            this.CommandBindings.Add(new CommandBinding(IFWContainerCommands.ScrollToX, this.ExecuteScrollToXCommand));
            this.CommandBindings.Add(new CommandBinding(IFWContainerCommands.ScrollToY, this.ExecuteScrollToYCommand));

            // The gesture binding is tied to the loaded lifetime, so a viewer that is unloaded and
            // loaded again gets a fresh binding each time.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            // Subscribed so derived classes can react through the virtual OnIsVisibleChanged.
            this.IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Empty here; a hook that derived classes override.
        /// </summary>
        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Registers a TranslateRotateScale gesture that needs at least two contact points.
        /// Single-finger drags are left to normal scrolling, while two or more fingers raise
        /// TranslateResize, which only runs when IsContentResizeEnabled allows it.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The null check keeps a second Loaded without an Unloaded in between from adding a
            // duplicate binding.
            if (m_refTRSGestureBinding == null)
            {
                this.m_refTRSGestureBinding = new MultitouchGestureBinding()
                {
                    Gesture = new MultitouchGestureManipulation()
                    {
                        GestureName = MultitouchGestureName.TranslateRotateScale,
                        MinContactPoints = 2
                    },
                    Command = MultitouchGestureCommands.TranslateResize
                };
                // Adding the binding to InputBindings is what connects the gesture to the
                // TranslateResize command bound in the constructor.
                this.InputBindings.Add(this.m_refTRSGestureBinding);
            }
        }

        /// <summary>
        /// Removes the binding added in OnLoaded and clears the field so the next OnLoaded builds a
        /// new one.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (m_refTRSGestureBinding != null)
            {
                // Checked first so removal works even if the collection was changed elsewhere.
                if (this.InputBindings.Contains(this.m_refTRSGestureBinding))
                {
                    this.InputBindings.Remove(this.m_refTRSGestureBinding);
                }

                this.m_refTRSGestureBinding = null;
            }
        }

        /// <summary>
        /// The scrollviewer IsManipulated DependencyProperty getter
        /// </summary>
        public bool IsManipulated
        {
            // Read-only from outside; only this class and derived classes can change it, through
            // SetIsManipulated with the private key.
            get { return (bool)base.GetValue(IsManipulatedProperty); }
        }

        /// <summary>
        /// The scrollviewer IsManipulated DependencyProperty setter
        /// </summary>
        protected void SetIsManipulated(bool value)
        {
            // Writing through the key is the only way to set a read-only dependency property;
            // setting the public property directly would throw.
            base.SetValue(IsManipulatedPropertyKey, value);
        }

        /// <summary>
        /// The scrollviewer IsContentResizeEnabled DependencyProperty getter
        /// </summary>
        public bool IsContentResizeEnabled
        {
            get { return (bool)GetValue(IsContentResizeEnabledProperty); }
            set { SetValue(IsContentResizeEnabledProperty, value); }
        }

        /// <summary>
        /// The scrollviewer IsResizingContentOnResize DependencyProperty getter
        /// </summary>
        public bool IsResizingContentOnResize
        {
            get { return (bool) GetValue(IsResizingContentOnResizeProperty); }
            set { SetValue(IsResizingContentOnResizeProperty, value); }
        }

        /// <summary>
        /// The scrollviewer MinContentResizeRatio DependencyProperty getter
        /// </summary>
        public double MinContentResizeRatio
        {
            // Lower bound on the content width compared with the viewer width during pinch
            // resizing; the check in ExecuteTranslateResizeCommand is strict, so reaching the
            // exact value is refused.
            get { return (double)base.GetValue(MinContentResizeRatioProperty); }
            set { SetValue(MinContentResizeRatioProperty, value); }
        }

        /// <summary>
        /// The scrollviewer MaxContentResizeRatio DependencyProperty getter
        /// </summary>
        public double MaxContentResizeRatio
        {
            // Upper bound for the same width ratio, also strict; with the default 2.0, content may
            // grow to just under twice the viewer width.
            get { return (double)GetValue(MaxContentResizeRatioProperty); }
            set { SetValue(MaxContentResizeRatioProperty, value); }
        }

        /// <summary>
        /// The scrollviewer <see cref="HorizontalScrollOffsetProperty"/> DependencyProperty getter
        /// </summary>
        public double HorizontalScrollOffset
        {
            // Setting this scrolls the viewer, and scrolling updates it again, so it can be bound
            // two-way.
            get { return (double)GetValue(HorizontalScrollOffsetProperty); }
            set { SetValue(HorizontalScrollOffsetProperty, value); }
        }

        /// <summary>
        /// The scrollviewer <see cref="VerticalScrollOffsetProperty"/> DependencyProperty getter
        /// </summary>
        public double VerticalScrollOffset
        {
            get { return (double)GetValue(VerticalScrollOffsetProperty); }
            set { SetValue(VerticalScrollOffsetProperty, value); }
        }

        /// <summary>
        /// The scrollviewer IsFixedScrollOnResizeEnabled DependencyProperty getter
        /// </summary>
        public bool IsFixedScrollOnResizeEnabled
        {
            get { return (bool)GetValue(IsFixedScrollOnResizeEnabledProperty); }
            set { SetValue(IsFixedScrollOnResizeEnabledProperty, value); }
        }

        /// <summary>
        /// The scrollviewer IsFlicking DependencyProperty getter
        /// </summary>
        public bool IsFlicking
        {
            get { return (bool)GetValue(IsFlickingProperty); }
        }

        /// <summary>
        /// The scrollviewer IsFlicking DependencyProperty setter
        /// </summary>
        protected void SetIsFlicking(bool value)
        {
            // Set true when inertia starts and false when the manipulation completes, so it stays
            // true only while a flick is gliding.
            base.SetValue(IsFlickingPropertyKey, value);
        }
        /// <summary>
        /// The scrollviewer applys the control template
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The base call comes first so the base class connects its own parts before this class
            // reads the named children.
            base.OnApplyTemplate();

            // Each lookup uses a soft cast, so a part with the right name but another type counts
            // as missing.
            m_bdElasticBorder = GetTemplateChild("PART_ElasticBorder") as Border;

            m_sbHorizontalScrollBar = GetTemplateChild("PART_HorizontalScrollBar") as ScrollBar;
            m_sbVerticalScrollBar = GetTemplateChild("PART_VerticalScrollBar") as ScrollBar;

            // The same four preview handlers go on both bars. A touch or click on a bar sets
            // IsManipulated before the bar handles the event itself.
            if (m_sbHorizontalScrollBar != null)
            {
                m_sbHorizontalScrollBar.PreviewTouchDown += this.OnScrollBarPreviewTouchDown;
                m_sbHorizontalScrollBar.PreviewTouchUp += this.OnScrollBarPreviewTouchUp;
                m_sbHorizontalScrollBar.PreviewMouseDown += this.OnScrollBarPreviewMouseDown;
                m_sbHorizontalScrollBar.PreviewMouseUp += this.OnScrollBarPreviewMouseUp;
            }

            if (m_sbVerticalScrollBar != null)
            {
                m_sbVerticalScrollBar.PreviewTouchDown += this.OnScrollBarPreviewTouchDown;
                m_sbVerticalScrollBar.PreviewTouchUp += this.OnScrollBarPreviewTouchUp;
                m_sbVerticalScrollBar.PreviewMouseDown += this.OnScrollBarPreviewMouseDown;
                m_sbVerticalScrollBar.PreviewMouseUp += this.OnScrollBarPreviewMouseUp;
            }
        }

        #endregion

        #region Manipulations Events
        
        /// <summary>
        /// Decides whether the base class scrolls for this delta, then applies the translation
        /// itself when the elastic border has no padding.
        /// </summary>
        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            // The soft cast gives null when Manipulators is another collection type, and that case
            // is handled like a multi-finger manipulation.
            ReadOnlyCollection<IManipulator> p_refManipulators = e.Manipulators as ReadOnlyCollection<IManipulator>;

            // With resize enabled, multi-finger or unknown input cancels the built-in manipulation
            // so the pinch gesture can drive resizing instead; a single finger still reaches the
            // base handler.
            if ((p_refManipulators == null || p_refManipulators.Count > 1) && this.IsContentResizeEnabled)
            {
                e.Cancel();
            }
            else
            {
                base.OnManipulationDelta(e);
            }

            // Translate the content
            if (this.m_bdElasticBorder == null || this.m_bdElasticBorder.Padding == ZeroThickness)
            {
                // This block runs whether or not the manipulation was cancelled above. Each axis
                // moves only if its ScrollableWidth or ScrollableHeight is not equal to 0 under
                // the Equal helper with argument 1.
                if (!this.ScrollableWidth.Equal(0, 1))
                {
                    // The offset moves against the finger: with HorizontalOffset 100 and a delta
                    // translation X of 20, the viewer scrolls to 80, so the content follows the
                    // finger to the right.
                    var horizontalScrollOffset = this.HorizontalOffset - e.DeltaManipulation.Translation.X;
                    this.ScrollToHorizontalOffset(horizontalScrollOffset);
                }

                if (!this.ScrollableHeight.Equal(0, 1))
                {
                    var verticalScrollOffset = this.VerticalOffset - e.DeltaManipulation.Translation.Y;
                    this.ScrollToVerticalOffset(verticalScrollOffset);
                }
            }
        }

        /// <summary>
        /// When IsFixedScrollOnResizeEnabled is set, keeps the view at the same fraction of the
        /// content whenever the extent changes size.
        /// </summary>
        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);

            // The base handler runs first, so listeners see the raw change before this handler
            // requests any correcting scroll.
            if (IsFixedScrollOnResizeEnabled)
            {
                if (!e.ExtentWidthChange.Equal(0, 1))
                {

                    // Rebuilds the extent and offset from before the change by subtracting the
                    // reported deltas.
                    double oldExtentWidth = e.ExtentWidth - e.ExtentWidthChange;
                    double newExtentWidth = e.ExtentWidth;
                    // A zero or negative old extent would give a meaningless ratio, so nothing is
                    // done in that case; IsValidNumeric also screens the quotient before it is
                    // used.
                    if (oldExtentWidth.IsPositiveNumeric())
                    {
                        // Example: the old extent was 1000 and grew by 500 to 1500, with an old
                        // offset of 300. The ratio is 0.3, so the viewer scrolls to 450, the same
                        // relative position.
                        double horizontalRatio = (e.HorizontalOffset - e.HorizontalChange) / oldExtentWidth;
                        if (horizontalRatio.IsValidNumeric())
                        {
                            this.ScrollToHorizontalOffset(newExtentWidth * horizontalRatio);
                        }
                    }
                }

                // The vertical axis follows the same steps, using height, VerticalOffset and
                // VerticalChange.
                if (!e.ExtentHeightChange.Equal(0, 1))
                {
                    double oldExtentHeight = e.ExtentHeight - e.ExtentHeightChange;
                    double newExtentHeight = e.ExtentHeight;

                    if (oldExtentHeight.IsPositiveNumeric())
                    {
                        double verticalRatio = (e.VerticalOffset - e.VerticalChange) / oldExtentHeight;
                        if (verticalRatio.IsValidNumeric())
                        {
                            this.ScrollToVerticalOffset(newExtentHeight * verticalRatio);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Start of an inertia
        /// </summary>
        protected override void OnManipulationInertiaStarting(ManipulationInertiaStartingEventArgs e)
        {
            // Step 1: Call the native code
            base.OnManipulationInertiaStarting(e);

            // Step 2: Set the IsFlicking DependencyProperty
            SetIsFlicking(true);
        }

        /// <summary>
        /// End of a manipulation
        /// </summary>
        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            // Step 1: Call the native code
            base.OnManipulationCompleted(e);

            // Step 2: Set the IsFlicking DependencyProperty
            SetIsFlicking(false);
        }

        /// <summary>
        /// Mirrors the built-in read-only offsets into the writable HorizontalScrollOffset and
        /// VerticalScrollOffset properties.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Matches by property name, so a HorizontalOffset property on any type that reaches
            // this override triggers it.
            if (e.Property.Name == "HorizontalOffset")
            {
                if (HorizontalOffset.IsValidNumeric())
                {
                    // SetCurrentValue keeps any binding or local value on HorizontalScrollOffset
                    // in place. The changed callback then sees the offsets already equal and does
                    // not scroll again.
                    SetCurrentValue(HorizontalScrollOffsetProperty, HorizontalOffset);
                }
            }

            if (e.Property.Name == "VerticalOffset")
            {
                if (VerticalOffset.IsValidNumeric())
                {
                    SetCurrentValue(VerticalScrollOffsetProperty, VerticalOffset);
                }
            }
        }

        /// <summary>
        /// When IsResizingContentOnResize is set, scales the content in proportion to the change in
        /// the viewer's inner size and keeps the same relative scroll position.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (IsResizingContentOnResize)
            {
                // The very first layout, with no previous size, is skipped because there is no
                // ratio to scale by; the content must sit in a ScrollContentPresenter inside the
                // elastic border.
                if (sizeInfo.PreviousSize != default(Size) && this.m_bdElasticBorder != null && m_bdElasticBorder.Child != null && m_bdElasticBorder.Child is ScrollContentPresenter)
                {
                    FrameworkElement content = (m_bdElasticBorder.Child as ScrollContentPresenter).Content as FrameworkElement;
                    if (content != null)
                    {
                        // An auto-sized content is fixed at its current actual size so it can be
                        // multiplied below.
                        if (double.IsNaN(content.Width))
                        {
                            content.Width = content.ActualWidth;
                        }

                        if (double.IsNaN(content.Height))
                        {
                            content.Height = content.ActualHeight;
                        }

                        // The border thickness on each axis is subtracted from both the old and
                        // the new size, so only the inner area sets the ratio.
                        double bw = BorderThickness.Left + BorderThickness.Right;
                        double bh = BorderThickness.Top + BorderThickness.Bottom;

                        // Example: borders of 1 and 1 give bw = 2. Going from a width of 402 to
                        // 802 gives (802 - 2) / (402 - 2) = 2. Equal old and new sizes give 1, and
                        // an inner size of 0 gives a value that IsValidNumeric is there to screen
                        // out.
                        Size newSizeRatio = new Size((sizeInfo.NewSize.Width - bw) / (sizeInfo.PreviousSize.Width - bw), (sizeInfo.NewSize.Height - bh) / (sizeInfo.PreviousSize.Height - bh));
                        // The offset ratios are taken before the content is resized. For example,
                        // an offset of 150 on content 600 wide gives 0.25.
                        Size horizontalAndVerticalOffsetRatio = new Size(HorizontalOffset / content.Width, VerticalOffset / content.Height);

                        if (newSizeRatio.Width.IsValidNumeric())
                            content.Width *= newSizeRatio.Width;

                        if (newSizeRatio.Height.IsValidNumeric())
                            content.Height *= newSizeRatio.Height;

                        // Applies the saved ratio to the new content size: content that grew from
                        // 600 to 1200 with ratio 0.25 scrolls to 300.
                        double hoff = horizontalAndVerticalOffsetRatio.Width * content.Width;
                        double voff = horizontalAndVerticalOffsetRatio.Height * content.Height;
                        if (hoff.IsValidNumeric())
                            ScrollToHorizontalOffset(hoff);

                        if (voff.IsValidNumeric())
                            ScrollToVerticalOffset(voff);

                    }
                }
            }
        }

        #endregion

        #region Touch/Mouse Events

        /// <summary>
        /// Each touch override calls the base first, then the shared input-device hook, so touch
        /// and mouse share one path through the virtual handlers.
        /// </summary>
        protected override void OnTouchEnter(TouchEventArgs e)
        {
            base.OnTouchEnter(e);

            this.OnInputDeviceEnter(e);
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);

            this.OnInputDeviceDown(e);
        }

        /// <summary>
        /// Feeds the gesture manager only when this element itself holds the capture, not a
        /// descendant, so touches captured by child controls never join the gesture.
        /// </summary>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);

            if (e.Device.GetCaptured() == this)
            {
                MultitouchGestureManager.ProcessTouchDown(this, e.TouchDevice);
                this.OnGotInputDeviceCapture(e);
            }
        }

        /// <summary>
        /// Moves are sent to the gesture manager only for touches this element has captured,
        /// keeping it in step with the touch-down sent from OnGotTouchCapture.
        /// </summary>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);

            if (this.TouchesCaptured.Contains(e.TouchDevice))
            {
                MultitouchGestureManager.ProcessTouchMove(this, e.TouchDevice);
            }

            this.OnInputDeviceMove(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);

            this.OnInputDeviceUp(e);
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);

            this.OnInputDeviceLeave(e);
        }

        /// <summary>
        /// Reports the touch as lifted to the gesture manager whenever capture is lost, which also
        /// covers capture that ends without a touch-up, and then updates IsManipulated.
        /// </summary>
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            MultitouchGestureManager.ProcessTouchUp(this, e.TouchDevice);
            this.OnLostInputDeviceCapture(e);
        }

        /// <summary>
        /// Scroll bar touches take the same path as scroll bar mouse presses, so touching a bar
        /// also counts as a manipulation.
        /// </summary>
        private void OnScrollBarPreviewTouchDown(object sender, TouchEventArgs e)
        {
            this.OnScrollBarPreviewInputDeviceDown(e);
        }

        private void OnScrollBarPreviewTouchUp(object sender, TouchEventArgs e)
        {
            this.OnScrollBarPreviewInputDeviceUp(e);
        }

        /// <summary>
        /// Mouse overrides act only while the left button is pressed and only for events for which
        /// MouseEventIsNotATouch returns true; every one of them marks the event handled.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceEnter(e);
            }
            // Marked handled even when the conditions above fail, so a mouse event routed through
            // this viewer does not bubble further.
            e.Handled = true;
        }

        protected override void OnGotMouseCapture(System.Windows.Input.MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            if (e.MouseEventIsNotATouch())
            {
                this.OnGotInputDeviceCapture(e);
            }
            e.Handled = true;
        }

        protected override void OnLostMouseCapture(System.Windows.Input.MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            if (e.MouseEventIsNotATouch())
            {
                this.OnLostInputDeviceCapture(e);
            }
            e.Handled = true;
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Requires the left button to be both pressed and the button that changed, so pressing
            // another button while the left one is held does not count as a new press.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && e.ChangedButton == System.Windows.Input.MouseButton.Left && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceDown(e);
            }
            e.Handled = true;
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceMove(e);
            }
            e.Handled = true;
        }

        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // The release counts only when the left button is the one that changed and is no
            // longer pressed.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed && e.ChangedButton == System.Windows.Input.MouseButton.Left && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceUp(e);
            }
            e.Handled = true;
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceLeave(e);
            }
            e.Handled = true;
        }

        private void OnScrollBarPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.MouseEventIsNotATouch())
            {
                this.OnScrollBarPreviewInputDeviceDown(e);
            }
        }

        private void OnScrollBarPreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.MouseEventIsNotATouch())
            {
                this.OnScrollBarPreviewInputDeviceUp(e);
            }
        }

        /// <summary>
        /// Input hooks shared by touch and mouse. By default they only mark the event handled;
        /// derived classes override them to add behavior.
        /// </summary>
        protected virtual void OnInputDeviceEnter(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Any capture gained by this viewer marks it as manipulated, whether by touch or by mouse.
        /// </summary>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            this.SetIsManipulated(true);
            e.Handled = true;
        }

        /// <summary>
        /// Clears IsManipulated only when nothing is left holding capture within the viewer.
        /// </summary>
        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            // The second branch covers a lost capture that is still listed: if the only device
            // captured within is the one being released, the viewer is treated as empty.
            if ((!this.AreAnyTouchesCapturedWithin && !this.IsMouseCaptureWithin) || ((this.GetInputDevicesCapturedWithin().Count() == 1) && (this.GetInputDevicesCapturedWithin().ElementAt(0) == e.Device)))
            {
                this.SetIsManipulated(false);
            }

            e.Handled = true;
        }
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Handled = true;
        }
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Move and leave are marked handled only for a device captured by this element, so events
        /// passing through from a child's capture keep routing.
        /// </summary>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;
            }
        }

        protected virtual void OnInputDeviceLeave(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// InputDevice Down on scrollbar event handler
        /// </summary>
        /// <param name="e"></param>
        private void OnScrollBarPreviewInputDeviceDown(InputEventArgs e)
        {
            // Sets IsManipulated as soon as a bar is pressed, before the bar handles the press.
            this.SetIsManipulated(true);
        }

        /// <summary>
        /// InputDevice Up on scrollbar event handler
        /// </summary>
        /// <param name="e"></param>
        private void OnScrollBarPreviewInputDeviceUp(InputEventArgs e)
        {
            // Uses the same release test as OnLostInputDeviceCapture, so IsManipulated stays set
            // while another device still holds capture within the viewer.
            if ((!this.AreAnyTouchesCapturedWithin && !this.IsMouseCaptureWithin) || ((this.GetInputDevicesCapturedWithin().Count() == 1) && (this.GetInputDevicesCapturedWithin().ElementAt(0) == e.Device)))
            {
                this.SetIsManipulated(false);
            }
        }
        
        #endregion

        #region Command Bindings

        /// <summary>
        /// Handles the pinch gesture: scales the content around the pinch center, then shifts the
        /// offsets so the point under the fingers stays put, and takes the growth out of the
        /// elastic padding.
        /// </summary>
        private void ExecuteTranslateResizeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Parameters that are not gesture arguments, or arguments without an affine transform,
            // leave the command unhandled.
            var p_refArgs = e.Parameter as MultitouchGestureEventArgs;
            if (p_refArgs != null)
            {
                if (p_refArgs.HasAffineTransformation2D())
                {
                    FrameworkElement p_refTarget = null;
                    // The resized element is the Content of the ScrollContentPresenter that is the
                    // elastic border's child; any other child leaves the target null and nothing
                    // is resized.
                    if (this.m_bdElasticBorder.Child != null && this.m_bdElasticBorder.Child is ScrollContentPresenter)
                    {
                        p_refTarget = (this.m_bdElasticBorder.Child as ScrollContentPresenter).Content as FrameworkElement;
                    }

                    if (p_refTarget != null)
                    {
                        // A NaN Width or Height is fixed at the actual size so the later size and
                        // padding math has concrete values.
                        if (double.IsNaN(p_refTarget.Width))
                        {
                            p_refTarget.Width = p_refTarget.ActualWidth;
                        }

                        if (double.IsNaN(p_refTarget.Height))
                        {
                            p_refTarget.Height = p_refTarget.ActualHeight;
                        }

                        // Only the width ratio is checked. For example, content 800 wide scaled by
                        // 1.5 against a viewer 1000 wide gives 1.2, which lies between the
                        // defaults 0.5 and 2, so the step goes ahead; a step that would leave that
                        // range is ignored entirely.
                        if ((((p_refTarget.ActualWidth * p_refArgs.AffineTransformation2D.fScaleX) / this.ActualWidth) > this.MinContentResizeRatio)
                            && (((p_refTarget.ActualWidth * p_refArgs.AffineTransformation2D.fScaleX) / this.ActualWidth) < this.MaxContentResizeRatio))
                        {
                            // The target size scales each axis by its own factor, so the width and
                            // height can change by different amounts.
                            Point p_objContentSize = new Point((p_refTarget.ActualWidth * p_refArgs.AffineTransformation2D.fScaleX), (p_refTarget.ActualHeight * p_refArgs.AffineTransformation2D.fScaleY));
                            // The pinch center is moved into viewport coordinates by removing the
                            // left and top padding, then expressed as a fraction of the viewport.
                            Point p_objScaleCenter = new Point(p_refArgs.AffineTransformation2D.fScaleCenterX - this.m_bdElasticBorder.Padding.Left, p_refArgs.AffineTransformation2D.fScaleCenterY - this.m_bdElasticBorder.Padding.Top);
                            Point p_objScaleCenterRatio = new Point(p_objScaleCenter.X / this.ViewportWidth, p_objScaleCenter.Y / this.ViewportHeight);

                            // Converts the center to content coordinates: a viewport 500 wide with
                            // the center at 250 gives ratio 0.5, and with offset 100 the content
                            // point is 350.
                            Point p_objCurrentScaleCenter = new Point((this.ViewportWidth * p_objScaleCenterRatio.X) + this.HorizontalOffset, (this.ViewportHeight * p_objScaleCenterRatio.Y) + this.VerticalOffset);

                            // The new offset puts the scaled content point back at the same
                            // viewport position. At scale 2 with no translation: 350 * 2 - 0.5 *
                            // 500 = 450, and 700 - 450 = 250, the same screen spot. The fTx term
                            // adds the pan part of the gesture.
                            this.ScrollToHorizontalOffset(((p_objCurrentScaleCenter.X * p_refArgs.AffineTransformation2D.fScaleX) - (p_objScaleCenterRatio.X * this.ViewportWidth) - this.m_bdElasticBorder.Padding.Left) - (p_refArgs.AffineTransformation2D.fTx * p_refArgs.AffineTransformation2D.fScaleX));
                            this.ScrollToVerticalOffset(((p_objCurrentScaleCenter.Y * p_refArgs.AffineTransformation2D.fScaleY) - (p_objScaleCenterRatio.Y * this.ViewportHeight) - this.m_bdElasticBorder.Padding.Top) - (p_refArgs.AffineTransformation2D.fTy * p_refArgs.AffineTransformation2D.fScaleY));

                            // Growth in each dimension, measured against the Width and Height set
                            // before this step.
                            double diw = p_objContentSize.X - p_refTarget.Width;
                            double dih = p_objContentSize.Y - p_refTarget.Height;

                            // Where the pinch center lies within the whole extent; it splits the
                            // growth between the two opposite padding sides.
                            Point p_objOffsetRatio = new Point(p_objCurrentScaleCenter.X / this.ExtentWidth, p_objCurrentScaleCenter.Y / this.ExtentHeight);

                            double top = this.m_bdElasticBorder.Padding.Top;
                            double left = this.m_bdElasticBorder.Padding.Left;
                            double right = this.m_bdElasticBorder.Padding.Right;
                            double bottom = this.m_bdElasticBorder.Padding.Bottom;

                            // Each non-zero padding side gives up its share of the growth and is
                            // clamped at 0. Example: width growth 400 with ratio 0.25 takes 100
                            // from a left padding of 50, leaving 0; the right side takes 300.
                            if (top > 0)
                            {
                                top -= dih * p_objOffsetRatio.Y;
                                if (top < 0)
                                    top = 0;
                            }

                            if (left > 0)
                            {
                                left -= diw * p_objOffsetRatio.X;
                                if (left < 0)
                                    left = 0;
                            }

                            // The far sides take the remaining share, 1 minus the ratio, so on
                            // each axis the two sides together absorb all of the growth.
                            if (right > 0)
                            {
                                right -= diw * (1 - p_objOffsetRatio.X);
                                if (right < 0)
                                    right = 0;
                            }

                            if (bottom > 0)
                            {
                                bottom -= dih * (1 - p_objOffsetRatio.Y);
                                if (bottom < 0)
                                    bottom = 0;
                            }

                            // The new padding is applied before the content size, and both take
                            // effect in the next layout pass.
                            this.m_bdElasticBorder.Padding = new Thickness(left, top, right, bottom);

                            p_refTarget.Width = p_objContentSize.X;
                            p_refTarget.Height = p_objContentSize.Y;
                        }
                    }

                    // Both the gesture arguments and the routed command are marked handled even
                    // when the ratio check or a missing target prevented any resize.
                    p_refArgs.Handled = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The gesture command is available only while IsContentResizeEnabled is true; handling the
        /// query keeps it from being asked of ancestors.
        /// </summary>
        private void CanExecuteTranslateResizeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = this.IsContentResizeEnabled;
        }

        /// <summary>
        /// Together these calls move both offsets back to the start of the content.
        /// </summary>
        private void ExecuteResetScrollBarsPositionsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.ScrollToHome();
            this.ScrollToLeftEnd();
        }

        /// <summary>
        /// Parameters of any type other than double are ignored, so the command does nothing.
        /// </summary>
        private void ExecuteScrollToXCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is double)
                this.ScrollToHorizontalOffset((double)e.Parameter);
        }

        private void ExecuteScrollToYCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is double)
                this.ScrollToVerticalOffset((double)e.Parameter);
        }

        /// <summary>
        /// Sets the presented content to an exact size given as a Size parameter; any other
        /// parameter, or a missing border, presenter or content, does nothing.
        /// </summary>
        private void ExecuteChangeScrollContentSizeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.m_bdElasticBorder != null 
                && this.m_bdElasticBorder.Child != null 
                && (this.m_bdElasticBorder.Child as ScrollContentPresenter) != null)
            {
                var content = (this.m_bdElasticBorder.Child as ScrollContentPresenter).Content as FrameworkElement;
                // The nullable cast checks that the parameter is a boxed Size before it is unboxed
                // twice below.
                if (content != null && (e.Parameter as Size?) != null)
                {
                    content.Width = ((Size) e.Parameter).Width;
                    content.Height = ((Size) e.Parameter).Height;
                }
            }
        }

        /// <summary>
        /// Reports the vertical bar's MinWidth as the width and the horizontal bar's MinHeight as
        /// the height, using 0 for a bar the template does not provide; these are the declared
        /// minimums, not the rendered sizes.
        /// </summary>
        public Size GetScrollBarSizes()
        {
            double width = 0;
            double height = 0;

            if (this.m_sbVerticalScrollBar != null)
            {
                width = this.m_sbVerticalScrollBar.MinWidth;
            }

            if (this.m_sbHorizontalScrollBar != null)
            {
                height = this.m_sbHorizontalScrollBar.MinHeight;
            }

            return new Size(width, height);
        }

        #endregion 
    }
}
