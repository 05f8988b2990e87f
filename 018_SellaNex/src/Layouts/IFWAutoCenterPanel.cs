/*
 * Stacks its children along one axis and scrolls them so that the parent Selector's selected item
 * sits at the panel's center. It acts as the IScrollInfo of an enclosing ScrollViewer: measuring
 * records an extent that runs from the first child's center to the last child's center, plus an
 * elasticity margin at each end, and m_offset is the position within that extent. The ScrollViewer
 * moves m_offset through SetHorizontalOffset or SetVerticalOffset, and ArrangeOverride positions
 * every child from it, letting it overshoot the margins with a rubber-band effect. When the
 * selection changes, the AnimatableOffset property is animated to the selected item's offset, and
 * its change callback copies every frame into m_offset. When a touch manipulation on the
 * ScrollViewer ends, the selection either steps one item or snaps back to the child nearest the
 * current position, and that selection change starts the animation.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SellaNex.Layouts
{
	/// <summary>
	/// Custom Panel that stacks its children and centers the selected one within the available size.
	/// </summary>
    public class IFWAutoCenterPanel : Panel, IScrollInfo
	{

		#region Dependency Properties

		#region AnimatableOffset

        /// <summary>
        /// Offset used for rendering the elements : this is the current transition offset when
        /// scrolling the list between its scroll positions.
        /// </summary>
        public static readonly DependencyProperty AnimatableOffsetProperty =
            DependencyProperty.Register("AnimatableOffset", typeof(double), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata(1.0, OnAnimatableOffsetChanged));

        /// <summary>
        /// The scroll position as a dependency property, which lets a DoubleAnimation drive it. The
        /// default is 1.0 while the constructor sets m_offset to 0, so the two differ until the
        /// property is first set.
        /// </summary>
        public double AnimatableOffset
        {
            get { return (double)GetValue(AnimatableOffsetProperty); }
            set { SetValue(AnimatableOffsetProperty, value); }
        }

        /// <summary>
        /// Forwards to the virtual instance overload. It passes the coerced current value as the
        /// new value.
        /// </summary>
        private static void OnAnimatableOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (IFWAutoCenterPanel)d;
            var oldAnimatableOffset = (double)e.OldValue;
            var newAnimatableOffset = panel.AnimatableOffset;
            panel.OnAnimatableOffsetChanged(oldAnimatableOffset, newAnimatableOffset);
        }

        /// <summary>
        /// Copies the value into m_offset, which ArrangeOverride, GetPivotIndex and the IScrollInfo
        /// offsets read, so each animation frame moves the children. Overrides should keep the
        /// copy, the scroll-info refresh and the re-arrange.
        /// </summary>
        protected virtual void OnAnimatableOffsetChanged(double oldAnimatableOffset, double newAnimatableOffset)
        {
            m_offset = newAnimatableOffset;
            if (m_scrollOwner != null) { m_scrollOwner.InvalidateScrollInfo(); }
            InvalidateArrange();
        }

        #endregion

        #region Orientation

        /// <summary>
        /// Orientation of the panel.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata(Orientation.Vertical, OnOrientationChanged));
        
        /// <summary>
        /// Chooses the stacking axis for measure and arrange, the axis of item offsets, and which
        /// IScrollInfo axis reports the real extent and offset.
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (IFWAutoCenterPanel)d;
            var oldOrientation = (Orientation)e.OldValue;
            var newOrientation = panel.Orientation;
            panel.OnOrientationChanged(oldOrientation, newOrientation);
        }

        /// <summary>
        /// Only tells the ScrollViewer to re-read the scroll info, because every extent and offset
        /// getter switches axis with Orientation.
        /// </summary>
        protected virtual void OnOrientationChanged(Orientation oldOrientation, Orientation newOrientation)
        {
            if (m_scrollOwner != null) { m_scrollOwner.InvalidateScrollInfo(); }
        }

        #endregion

        #region AnimationEasing

        /// <summary>
        /// Easing function used for animation when the children are cycled.
        /// </summary>
        public static readonly DependencyProperty AnimationEasingProperty =
            DependencyProperty.Register("AnimationEasing", typeof(IEasingFunction), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata((object)null));

        /// <summary>
        /// Applied only to animations longer than 0.1 s. When null, the DoubleAnimation
        /// interpolates linearly.
        /// </summary>
        public IEasingFunction AnimationEasing
        {
            get { return (IEasingFunction)GetValue(AnimationEasingProperty); }
            set { SetValue(AnimationEasingProperty, value); }
        }

        #endregion

        #region AnimationSpeed

        /// <summary>
        /// Speed used to determine the animation duration when the children are cycled
        /// and AnimationDuration is not used.
        /// </summary>
        public static readonly DependencyProperty AnimationSpeedProperty =
            DependencyProperty.Register("AnimationSpeed", typeof(double), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata(50.0));

        /// <summary>
        /// Offset units per second, used when AnimationDuration is NaN: a 200-unit move at the
        /// default 50 takes 200 / 50 = 4 s.
        /// </summary>
        public double AnimationSpeed
        {
            get { return (double)GetValue(AnimationSpeedProperty); }
            set { SetValue(AnimationSpeedProperty, value); }
        }

        #endregion

        #region AnimationDuration

        /// <summary>
        /// Animation duration when the children are cycled.
        /// If it is not specified (i.e. NaN), it will be calculated from the AnimationSpeed.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register("AnimationDuration", typeof(double), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata(double.NaN));

        /// <summary>
        /// Expressed in milliseconds; OnSelectionChanged divides it by 1000. NaN switches to the
        /// AnimationSpeed-based duration.
        /// </summary>
        public double AnimationDuration
        {
            get { return (double)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        #endregion

        #region AreGesturesManaged

        /// <summary>
        /// Boolean used to manage gestures using AnimatableList behavior or standard way.
        /// </summary>
        public static readonly DependencyProperty AreGesturesManagedProperty =
            DependencyProperty.Register("AreGesturesManaged", typeof(bool), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// When true, a short quick drag steps the selection one item in the drag's direction. When
        /// false, every completed drag snaps to the child that GetPivotIndex finds.
        /// </summary>
        public bool AreGesturesManaged
        {
            get { return (bool)GetValue(AreGesturesManagedProperty); }
            set { SetValue(AreGesturesManagedProperty, value); }
        }

        #endregion

        #region MinGestureSize

        /// <summary>
        /// Minimum displacement of a manipulation to be managed in a specific way by the panel.
        /// </summary>
        public static readonly DependencyProperty MinGestureSizeProperty =
            DependencyProperty.Register("MinGestureSize", typeof(double), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata(100.0));

        /// <summary>
        /// Compared with the absolute drag displacement, which is summed in offset units by
        /// SetHorizontalOffset or SetVerticalOffset while a manipulation runs.
        /// </summary>
        public double MinGestureSize
        {
            get { return (double)GetValue(MinGestureSizeProperty); }
            set { SetValue(MinGestureSizeProperty, value); }
        }

        #endregion

        #region MaxGestureSize

        /// <summary>
        /// Maximum displacement of a manipulation to be managed in a specific way by the panel.
        /// </summary>
        public static readonly DependencyProperty MaxGestureSizeProperty =
            DependencyProperty.Register("MaxGestureSize", typeof(double), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata(1000.0));

        /// <summary>
        /// Upper bound on that absolute displacement; a longer drag counts as a free scroll and
        /// snaps to the pivot child instead of stepping.
        /// </summary>
        public double MaxGestureSize
        {
            get { return (double)GetValue(MaxGestureSizeProperty); }
            set { SetValue(MaxGestureSizeProperty, value); }
        }

        #endregion

        #region MaxGestureDuration

        /// <summary>
        /// Maximum duration of a manipulation to be managed in a specific way by the panel.
        /// </summary>
        public static readonly DependencyProperty MaxGestureDurationProperty =
            DependencyProperty.Register("MaxGestureDuration", typeof(int), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata(700));

        /// <summary>
        /// Milliseconds between ManipulationStarting and ManipulationCompleted, both timed with
        /// DateTime.Now.
        /// </summary>
        public int MaxGestureDuration
        {
            get { return (int)GetValue(MaxGestureDurationProperty); }
            set { SetValue(MaxGestureDurationProperty, value); }
        }

        #endregion

        #region Elasticity

        /// <summary>
        /// Elasticity of the panel relative to the first and last children width or height depending on the Orientation.
        /// </summary>
        public static readonly DependencyProperty ElasticityProperty =
            DependencyProperty.Register("Elasticity", typeof(Vector), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata(new Vector(0.0, 0.0), FrameworkPropertyMetadataOptions.AffectsMeasure, OnElasticityChanged, CoerceElasticity));
        
        /// <summary>
        /// Fractions in [0,1] of the panel's measured size on the stacking axis. Only the component
        /// that matches Orientation is used, X when horizontal and Y when vertical, to size the
        /// overshoot margin at each end of the extent.
        /// </summary>
        public Vector Elasticity
        {
            get { return (Vector)GetValue(ElasticityProperty); }
            set { SetValue(ElasticityProperty, value); }
        }

        private static void OnElasticityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (IFWAutoCenterPanel)d;
            var oldElasticity = (Vector)e.OldValue;
            var newElasticity = panel.Elasticity;
            panel.OnElasticityChanged(oldElasticity, newElasticity);
        }

        /// <summary>
        /// Empty hook. The margins themselves are recomputed in MeasureOverride, which the
        /// AffectsMeasure flag triggers.
        /// </summary>
        protected virtual void OnElasticityChanged(Vector oldElasticity, Vector newElasticity)
        {
        }

        /// <summary>
        /// Clamps each component into [0,1] on its own, so (1.5, -0.2) becomes (1, 0).
        /// </summary>
        private static object CoerceElasticity(DependencyObject d, object value)
        {
            var panel = (IFWAutoCenterPanel)d;
            var elasticity = (Vector)value;
            elasticity.X = Math.Max(Math.Min(elasticity.X, 1.0), 0.0);
            elasticity.Y = Math.Max(Math.Min(elasticity.Y, 1.0), 0.0);
            return elasticity;
        }

        #endregion

        #region ElasticityResistance

        /// <summary>
        /// Elasticity Resistance [0,1] : the bigger the value, the lesser the resistance
        /// </summary>
        public static readonly DependencyProperty ElasticityResistanceProperty =
            DependencyProperty.Register("ElasticityResistance", typeof(double), typeof(IFWAutoCenterPanel),
            new FrameworkPropertyMetadata(0.5, OnElasticityResistanceChanged, CoerceElasticityResistance));

        /// <summary>
        /// In vertical arrange this factor scales how far the children follow an overshoot past a
        /// margin: 1 follows fully and 0 pins them at the margin. Horizontal arrange uses a fixed
        /// 0.5 instead. MeasureOverride also enlarges the margins by (1 + value).
        /// </summary>
        public double ElasticityResistance
        {
            get { return (double)GetValue(ElasticityResistanceProperty); }
            set { SetValue(ElasticityResistanceProperty, value); }
        }

        private static void OnElasticityResistanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (IFWAutoCenterPanel)d;
            var oldElasticityResistance = (double)e.OldValue;
            var newElasticityResistance = panel.ElasticityResistance;
            panel.OnElasticityResistanceChanged(oldElasticityResistance, newElasticityResistance);
        }

        protected virtual void OnElasticityResistanceChanged(double oldElasticityResistance, double newElasticityResistance)
        {
        }

        /// <summary>
        /// Clamps the value into [0,1], so 2.0 becomes 1.0 and -0.3 becomes 0.
        /// </summary>
        private static object CoerceElasticityResistance(DependencyObject d, object value)
        {
            var panel = (IFWAutoCenterPanel)d;
            var elasticityResistance = (double)value;
            return Math.Max(Math.Min(elasticityResistance, 1.0), 0.0);
        }

        #endregion

        #endregion

        #region Constructors


        /// <summary>
        /// In design mode no events are wired, so the panel never finds a selector, never animates
        /// and keeps m_offset at 0.
        /// </summary>
        public IFWAutoCenterPanel()
		{
            if (!DesignerProperties.GetIsInDesignMode(this))
			{
				Loaded += OnLoaded;
				Unloaded += OnUnloaded;
				IsVisibleChanged += OnVisibilityChanged;
			}
			m_offset = 0.0;
		}

		#endregion

		#region Protected Methods

        /// <summary>
        /// Places children in Children order along the axis. Each child gets its desired length on
        /// the stacking axis and the full final size across it, and the run is shifted so that
        /// m_offset maps to the panel's center.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
		{
			if (VisualChildrenCount > 0)
			{
                if (Orientation == Orientation.Horizontal)
				{
                    var firstVisual = GetVisualChild(0) as UIElement;
                    double offset = m_offset;
                    // Below the lower margin, only part of the overshoot is applied. With margin
                    // 45 and m_offset 5, the offset becomes 45 - 40 * 0.5 = 25.
                    if (m_offset < m_elasticityMargins.X)
                    {
                        offset = m_elasticityMargins.X - (m_elasticityMargins.X -  offset) * 0.5;
                    }
                    else if(m_offset > (m_extentSize.Width - m_elasticityMargins.X))
                    {
                        // Past the upper bound (extent minus margin), only half of the excess is
                        // applied. With bound 195 and m_offset 215, the offset becomes 20 * 0.5 +
                        // 195 = 205.
                        offset = (offset - (m_extentSize.Width - m_elasticityMargins.X)) * 0.5 + m_extentSize.Width - m_elasticityMargins.X;
                    }
					// Center the horizontal positions of the non selected children.
                    double childOffset = finalSize.Width / 2.0 - (firstVisual != null ? firstVisual.DesiredSize.Width / 2.0 : 0) - offset + m_elasticityMargins.X;
                    foreach (UIElement item in Children)
                    {
                        item.Arrange(new Rect(childOffset, 0.0, item.DesiredSize.Width, finalSize.Height));
                        childOffset += item.DesiredSize.Width;
                    }
				}
				else // Vertical
				{
                    UIElement firstVisual = GetVisualChild(0) as UIElement;
                    double offset = m_offset;
                    if (m_offset < m_elasticityMargins.Y)
                    {
                        // Same rubber band as the horizontal case, scaled by ElasticityResistance.
                        // With margin 45, m_offset 5 and resistance 0.2, the offset becomes 45 -
                        // 40 * 0.2 = 37.
                        offset = m_elasticityMargins.Y - (m_elasticityMargins.Y - offset) * ElasticityResistance;
                    }
                    else if (m_offset > (m_extentSize.Height - m_elasticityMargins.Y))
                    {
                        offset = (offset - (m_extentSize.Height - m_elasticityMargins.Y)) * ElasticityResistance + m_extentSize.Height - m_elasticityMargins.Y;
                    }
					// Center the vertical positions of the non selected children.
                    double childOffset = finalSize.Height / 2.0 - (firstVisual != null ? firstVisual.DesiredSize.Height / 2.0 : 0) - offset + m_elasticityMargins.Y;
                    // The start puts the first child's center at the panel's center when the
                    // offset equals the margin. With heights 100, 50, 100 and margin 45,
                    // GetItemOffset(1) gives 120, so the start is H/2 - 50 - 120 + 45 = H/2 - 125,
                    // and child 1 spans H/2 - 25 to H/2 + 25, centered.
                    foreach (UIElement item in Children)
                    {
                        item.Arrange(new Rect(0.0, childOffset, finalSize.Width, item.DesiredSize.Height));
                        childOffset += item.DesiredSize.Height;
                    }
				}
			}
			// Always claims the whole final size; children beyond it are still arranged at their
			// computed positions.
			return finalSize;
		}

		/// <summary>
		/// Returns the content size clamped to the available size. Along the way it records
		/// m_extentSize and m_elasticityMargins, which arrange, item offsets, the pivot search and
		/// the IScrollInfo extent all depend on.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			Size totalSize = new Size();
			if (Children.Count > 0)
			{
				if (Orientation == Orientation.Horizontal)
				{
                    // An unbounded length on the stacking axis lets each child report its natural
                    // length there.
                    Size sizeAvailable = new Size(double.PositiveInfinity, availableSize.Height);
					foreach (UIElement child in Children)
					{
						if (child != null)
						{
                            child.Measure(sizeAvailable);
                            totalSize.Width += child.DesiredSize.Width;
                            totalSize.Height = Math.Max(child.DesiredSize.Height, totalSize.Height);
						}
					}
                    // Removing half of the first and half of the last child makes the extent run
                    // center to center. For heights 100, 50, 100 the total is 250 - 50 - 50 = 150,
                    // which is the distance from 50 (first center) to 200 (last center).
                    UIElement first = GetVisualChild(0) as UIElement;
                    if (first != null)
                    {
                        totalSize.Width -= first.DesiredSize.Width / 2.0;
                    }
                    first = GetVisualChild(VisualChildrenCount - 1) as UIElement;
                    if (first != null)
                    {
                        totalSize.Width -= first.DesiredSize.Width / 2.0;
                    }
                }
				else // Vertical
				{
                    Size sizeAvailable = new Size(availableSize.Width, double.PositiveInfinity);
                    foreach (UIElement child in Children)
                    {
                        if (child != null)
                        {
                            child.Measure(sizeAvailable);
                            totalSize.Width = Math.Max(totalSize.Width, child.DesiredSize.Width);
                            totalSize.Height += child.DesiredSize.Height;
                        }
                    }
                    UIElement first = GetVisualChild(0) as UIElement;
                    if (first != null)
                    {
                        totalSize.Height -= first.DesiredSize.Height / 2.0;
                    }
                    first = GetVisualChild(VisualChildrenCount - 1) as UIElement;
                    if (first != null)
                    {
                        totalSize.Height -= first.DesiredSize.Height / 2.0;
                    }
                }
            }
            // Keeps the unclamped center-to-center length before the desired size is limited to
            // the available size.
            m_extentSize = new Size(totalSize.Width, totalSize.Height);
            totalSize.Width = Math.Min(availableSize.Width, totalSize.Width);
            totalSize.Height = Math.Min(availableSize.Height, totalSize.Height);
            // The margin derives from the clamped size. With a clamped height of 150, Elasticity.Y
            // 0.2 and resistance 0.5, the margin is 150 * 0.2 * 1.5 = 45. The other axis's margin
            // is 0.
            m_elasticityMargins = new Vector(
                (Orientation == Orientation.Horizontal ? totalSize.Width * Elasticity.X * (1.0 + ElasticityResistance) : 0.0),
                (Orientation == Orientation.Vertical ? totalSize.Height * Elasticity.Y * (1.0 + ElasticityResistance) : 0.0));
            // The extent grows by one margin at each end, so 150 becomes 240. The offset of the
            // first item then equals the margin.
            m_extentSize.Width += m_elasticityMargins.X * 2.0;
            m_extentSize.Height += m_elasticityMargins.Y * 2.0;

            // The ScrollViewer caches extent values, so it is told to re-read them after each
            // measure.
            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
            return totalSize;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Attaches to the owning Selector and moves straight to its current selection, or selects
		/// the first item when nothing is selected.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				// GetItemsOwner yields the ItemsControl only when this panel is its items host.
				// Any owner that is not a Selector leaves the field null, and the panel then
				// scrolls without following a selection.
				m_parentSelector = ItemsControl.GetItemsOwner(this) as Selector;
                if (m_parentSelector != null)
				{
                    m_parentSelector.SelectionChanged += OnSelectionChanged;
                    if (m_parentSelector.SelectedIndex >= 0)
                    {
                        // Jumps directly to the item without animation; this relies on the
                        // children's ActualHeight or ActualWidth from the layout pass that
                        // precedes Loaded.
                        AnimatableOffset = GetItemOffset(m_parentSelector.SelectedIndex);
                    }
                    else
                    {
                        // Selecting index 0 raises SelectionChanged, and OnSelectionChanged then
                        // moves to that item.
                        m_parentSelector.SelectedIndex = 0;
                        if (m_scrollOwner != null) { m_scrollOwner.ScrollToHome(); }
                    }
				}
                if (ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }
                InvalidateArrange();
                // Forces layout to run synchronously now rather than on a later pass.
                UpdateLayout();
			}
		}

		/// <summary>
		/// Freezes any running animation and detaches from the Selector, so its later selection
		/// changes no longer reach this panel.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
                StopOffsetAnimation();
				if (m_parentSelector != null)
				{
                    m_parentSelector.SelectionChanged -= OnSelectionChanged;
					m_parentSelector = null;
				}
			}
		}

        /// <summary>
        /// While hidden, OnSelectionChanged sets the offset to 0 rather than to the item's, so on
        /// becoming visible the offset is realigned to the selection.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (m_parentSelector != null)
                {
                    if (m_parentSelector.SelectedIndex >= 0)
                    {
                        AnimatableOffset = GetItemOffset(m_parentSelector.SelectedIndex);
                    }
                    else
                    {
                        m_parentSelector.SelectedIndex = 0; 
                    }
                }
                // The ScrollViewer refresh leads to layout; without an owner, layout is forced
                // directly.
                if (ScrollOwner != null) { ScrollOwner.InvalidateScrollInfo(); }
                else { UpdateLayout(); }
            }
        }

        /// <summary>
        /// Moves the scroll position to the newly selected item. It animates when the panel is
        /// visible and the move lasts over 0.05 s; otherwise it jumps straight to the target.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                StopOffsetAnimation();
                // Deselections, where SelectedIndex is -1 or nothing is added, only stop the
                // animation. The snap-back in OnScrollOwnerManipulationCompleted depends on this.
                if (m_parentSelector.SelectedIndex >= 0 && e.AddedItems.Count > 0)
                {
                    if (m_parentSelector != null)
                    {
                        if (double.IsNaN(m_offset))
                        {
                            m_offset = 0.0;
                        }
                        // Writes the live position back into the property, because
                        // SetHorizontalOffset and SetVerticalOffset change m_offset without
                        // touching it. The animation then starts from where the user left the
                        // list.
                        AnimatableOffset = m_offset;
                        double newOffset = 0.0;
                        if (IsVisible)
						{
                            // Calculate the scroll offset for this item
                            newOffset = GetItemOffset(m_parentSelector.SelectedIndex);
                            // An explicit AnimationDuration in milliseconds wins; otherwise the
                            // duration is distance / speed. A move from 40 to 240 at speed 50
                            // lasts 4 s.
                            double duration = !double.IsNaN(AnimationDuration)
                                ? AnimationDuration / 1000.0
                                : Math.Abs(newOffset - m_offset) / AnimationSpeed;
                            // Moves of 0.05 s or less jump instead of animating, and easing is
                            // applied only above 0.1 s.
                            if (duration > 0.05)
                            {
                                // The animation has only a To value, so it runs from the
                                // property's current value, which was just set to m_offset.
                                m_offsetAnimation = new DoubleAnimation(newOffset, new Duration(TimeSpan.FromSeconds(duration)));
                                if (duration > 0.1)
                                {
                                    m_offsetAnimation.EasingFunction = AnimationEasing;
                                }
                                // Returns early: the animation's own property changes will arrange
                                // and refresh scroll info on every frame.
                                BeginAnimation(AnimatableOffsetProperty, m_offsetAnimation);
                                return;
                            }
						}
                        // Scroll instantly to the determined offset
                        AnimatableOffset = newOffset;
                        // A hidden panel lands here with newOffset still 0; OnVisibilityChanged
                        // realigns it later.
                        UpdateLayout();
                        if (m_scrollOwner != null) { m_scrollOwner.InvalidateScrollInfo(); }
                    }
                }
            }
        }

        /// <summary>
        /// Only manipulations whose original source is the ScrollViewer itself are tracked. Each
        /// tracked start freezes any animation and resets the gesture measurements.
        /// </summary>
        private void OnScrollOwnerManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (e.OriginalSource != m_scrollOwner)
            {
                return;
            }
            StopOffsetAnimation();
            m_isManipulating = true;
            // Starts the gesture clock that is compared with MaxGestureDuration on completion.
            m_manipulationStartTime = DateTime.Now;
            m_manipulationDisplacement = 0.0;
        }

		private void OnScrollOwnerManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
		{
		}

        /// <summary>
        /// Decides where the list settles after a drag on the ScrollViewer: the neighbouring item
        /// for a quick, mid-sized gesture, otherwise the child at the current position.
        /// </summary>
        private void OnScrollOwnerManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (e.OriginalSource != m_scrollOwner)
            {
                return;
            }
            m_isManipulating = false;
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (m_parentSelector != null)
                {
                    TimeSpan timeElapsed = DateTime.Now - m_manipulationStartTime;
                    // With the defaults, a 150-unit drag lasting 300 ms qualifies (150 is within
                    // 100 to 1000, and 300 ms is at most 700 ms). A 50-unit drag or a 900 ms drag
                    // does not.
                    if (AreGesturesManaged && timeElapsed.TotalMilliseconds <= MaxGestureDuration
                        && Math.Abs(m_manipulationDisplacement) >= MinGestureSize && Math.Abs(m_manipulationDisplacement) <= MaxGestureSize)
                    {
                        // A negative displacement, meaning the offset decreased, selects the
                        // previous item, and a positive one selects the next. At either end, the
                        // code falls through to the snap-back.
                        if (m_manipulationDisplacement < 0.0 && m_parentSelector.SelectedIndex > 0)
                        {
                            m_parentSelector.SelectedIndex -= 1;
                        }
                        else if (m_manipulationDisplacement > 0.0 && m_parentSelector.SelectedIndex < m_parentSelector.Items.Count - 1)
                        {
                            m_parentSelector.SelectedIndex += 1;
                        }
                        else
                        {
                            // Scroll back to the selected item from its beginning offset
                            m_parentSelector.SelectedIndex = -1;
                            // Passing through -1 makes the selection change even when the pivot
                            // equals the old selection, so the animation back to that item still
                            // runs. OnSelectionChanged ignores the -1 step.
                            m_parentSelector.SelectedIndex = GetPivotIndex();
                        }
                    }
                    else
                    {
                        // Scroll back to the selected item from its beginning offset
                        m_parentSelector.SelectedIndex = -1;
                        m_parentSelector.SelectedIndex = GetPivotIndex();
                    }
                }
            }
        }
		#endregion

		#region Utils
        /// <summary>
        /// Captures m_offset, which holds the last animated frame. Removing the animation reverts
        /// the property to its base value, so the captured position is then written back to freeze
        /// the list where it stood.
        /// </summary>
        private void StopOffsetAnimation()
        {
            if (m_offsetAnimation != null)
            {
                double currentAnimatableOffset = m_offset;
				BeginAnimation(AnimatableOffsetProperty, null);
                AnimatableOffset = currentAnimatableOffset;
                m_offsetAnimation = null;
            }
        }

        /// <summary>
        /// Get the index of the visual at the center of the IScrollInfo owner
        /// </summary>
        /// <returns>Pivot index</returns>
        private int GetPivotIndex()
        {
            // A NaN position is treated as 0 before searching.
            if (double.IsNaN(m_offset))
            {
                m_offset = 0.0;
            }
            int pivotIndex = 0;
            if (Children.Count > 0)
            {
                double offset = 0.0;
                // Calculate the index from the current offset and the maximum offset: a part of the offset is based on the relative size
                // computed from the fact the more the selected item is at the list extrema, the more unbalanced it is.
                if (Orientation == Orientation.Vertical)
                {
                    // The position is taken relative to the first child's center, which is where
                    // the margin places it. With margin 45 and m_offset 120, half is 75.
                    double half = m_offset - m_elasticityMargins.Y;
                    if (half < 0)
                    {
                        pivotIndex = 0;
                    }
                    else if (half > m_extentSize.Height - m_elasticityMargins.Y * 2.0)
                    {
                        // Positions beyond the center-to-center length select the last child.
                        pivotIndex = Children.Count - 1;
                    }
                    else
                    {
                        FrameworkElement child = GetVisualChild(pivotIndex) as FrameworkElement;
                        if (child != null)
                        {
                            offset = child.ActualHeight / 2.0;
                        }
                        // Steps forward a child at a time until the accumulated far edge reaches
                        // the position. For heights 100, 50, 100 and half 75: the first edge is
                        // 50, then 100, which is at least 75, so index 1. For half 105 the edge
                        // reaches 200, giving index 2.
                        while (offset < half)
                        {
                            pivotIndex++;
                            child = GetVisualChild(pivotIndex) as FrameworkElement;
                            if (child != null)
                            {
                                offset += child.ActualHeight;
                            }
                        }
                    }
                }
                else
                {
                    double half = m_offset - m_elasticityMargins.X;
                    if (half < 0)
                    {
                        pivotIndex = 0;
                    }
                    else if (half > m_extentSize.Width - m_elasticityMargins.X * 2.0)
                    {
                        pivotIndex = Children.Count - 1;
                    }
                    else
                    {
                        FrameworkElement child = GetVisualChild(pivotIndex) as FrameworkElement;
                        if (child != null)
                        {
                            offset = child.ActualWidth / 2.0;
                        }
                        // Same search along the widths.
                        while (offset < half)
                        {
                            pivotIndex++;
                            child = GetVisualChild(pivotIndex) as FrameworkElement;
                            if (child != null)
                            {
                                offset += child.ActualWidth;
                            }
                        }
                    }
                }
            }
            return pivotIndex;
        }

        /// <summary>
        /// Returns the offset that centers the child at index: the sum of lengths up to and
        /// including it, minus half of the first child and half of this child, plus the margin. It
        /// reads Actual sizes, so it needs a completed layout pass.
        /// </summary>
        private double GetItemOffset(int index)
        {
            // An empty panel or an out-of-range index yields 0.
            if (VisualChildrenCount <= 0 || index < 0 || index >= VisualChildrenCount)
            {
                return 0.0;
            }
            double offset = 0.0;
            if (Orientation == Orientation.Vertical)
            {
                FrameworkElement child = null;
                for (int childIndex = 0; childIndex <= index; childIndex++)
                {
                    child = GetVisualChild(childIndex) as FrameworkElement;
                    if (child != null)
                    {
                        offset += child.ActualHeight;
                    }
                }
                child = GetVisualChild(0) as FrameworkElement;
                if (child != null)
                {
                    offset -= child.ActualHeight / 2.0;
                }
                // For heights 100, 50, 100 and index 1: 150 - 50 - 25 = 75, then adding margin 45
                // gives 120.
                child = GetVisualChild(index) as FrameworkElement;
                if (child != null)
                {
                    offset -= child.ActualHeight / 2.0;
                }
                // Correct the offset to take into account the elasticity
                offset += m_elasticityMargins.Y;
            }
            else
            {
                FrameworkElement child = null;
                for (int childIndex = 0; childIndex <= index; childIndex++)
                {
                    child = GetVisualChild(childIndex) as FrameworkElement;
                    if (child != null)
                    {
                        offset += child.ActualWidth;
                    }
                }
                child = GetVisualChild(0) as FrameworkElement;
                if (child != null)
                {
                    offset -= child.ActualWidth / 2.0;
                }
                // Same computation along the widths, with the X margin.
                child = GetVisualChild(index) as FrameworkElement;
                if (child != null)
                {
                    offset -= child.ActualWidth / 2.0;
                }
                // Correct the offset to take into account the elasticity
                offset += m_elasticityMargins.X;
            }
            return offset;
        }

        /// <summary>
        /// Clamps m_offset into [0, extent] on the active axis and refreshes the ScrollViewer only
        /// when clamping happened. Overshoot inside the margins stays intact, because the margins
        /// are part of the extent.
        /// </summary>
        protected virtual void NormalizeOffset()
        {
            if ((m_offset < 0.0))
            {
                m_offset = 0.0;
                if (m_scrollOwner != null) { m_scrollOwner.InvalidateScrollInfo(); }
            }
            else if ((m_offset >= m_extentSize.Height && Orientation == Orientation.Vertical)
                || (m_offset >= m_extentSize.Width && Orientation == Orientation.Horizontal))
            {
                m_offset = Orientation == Orientation.Vertical ? m_extentSize.Height : m_extentSize.Width;
                if (m_scrollOwner != null) { m_scrollOwner.InvalidateScrollInfo(); }
            }
        }
        #endregion


        #region IScrollInfo


        /// <summary>
        /// Assignments by the ScrollViewer are ignored; each axis's scrollability follows
        /// Orientation only.
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get { return this.Orientation == Orientation.Horizontal; }
            set { /* fake setter */ }
        }

        public bool CanVerticallyScroll
        {
            get { return this.Orientation == Orientation.Vertical; }
            set { /* fake setter */ }
        }

        /// <summary>
        /// Only the stacking axis reports the real extent; the cross axis reports 1.
        /// </summary>
        public double ExtentWidth
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                {
                    return m_extentSize.Width;
                }
                else
                {
                    return 1.0;
                }
            }
        }

        public double ExtentHeight
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                {
                    return 1.0;
                }
                else
                {
                    return m_extentSize.Height;
                }
            }
        }

        /// <summary>
        /// The ScrollViewer's scrollable length is extent minus viewport, so a one-unit viewport
        /// leaves nearly the whole extent scrollable. Centering is then done by ArrangeOverride.
        /// </summary>
        public double ViewportWidth
        {
            get { return 1.0; }
        }

        public double ViewportHeight
        {
            get { return 1.0; }
        }

        /// <summary>
        /// Reports m_offset on the stacking axis and 0 on the other.
        /// </summary>
        public double HorizontalOffset
        {
            get
            {
                if (this.Orientation == Orientation.Horizontal)
                {
                    return m_offset;
                }
                else
                {
                    return 0.0;
                }
            }
        }

        /// <summary>
        /// Accepts offsets only when horizontal. Any infinite request, and a NaN current position,
        /// reset the position to 0; other values are clamped by NormalizeOffset before arranging.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (this.Orientation == Orientation.Horizontal)
            {
                if (double.IsInfinity(offset) || double.IsNaN(m_offset))
                {
                    m_offset = 0;
                }
                else
                {
                    if (m_isManipulating)
                    {
                        // During a tracked manipulation, each step's delta is summed. Offsets
                        // moving 40 then 70 upward give a displacement of 110, which is checked
                        // against the gesture limits on completion.
                        m_manipulationDisplacement += offset - m_offset;
                    }
                    m_offset = offset;
                }
                NormalizeOffset();
                InvalidateArrange();
            }
        }

        public double VerticalOffset
        {
            get
            {
                if (this.Orientation == Orientation.Vertical)
                {
                    return m_offset;
                }
                else
                {
                    return 0.0;
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of SetHorizontalOffset, with the same reset, displacement tracking
        /// and clamping.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            if (this.Orientation == Orientation.Vertical)
            {
                if (double.IsInfinity(offset) || double.IsNaN(m_offset))
                {
                    m_offset = 0;
                }
                else
                {
                    if (m_isManipulating)
                    {
                        m_manipulationDisplacement += offset - m_offset;
                    }
                    m_offset = offset;
                }
                NormalizeOffset();
                InvalidateArrange();
            }
        }

        /// <summary>
        /// Moves the manipulation handlers from the previous ScrollViewer to the new one and
        /// realigns the position to the current selection.
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get { return m_scrollOwner; }
            set
            {
                if (m_scrollOwner != null)
                {
                    // A new delegate over the same method and target compares equal, so these
                    // calls remove the earlier registrations.
                    m_scrollOwner.RemoveHandler(UIElement.ManipulationStartingEvent, new EventHandler<ManipulationStartingEventArgs>(OnScrollOwnerManipulationStarting));
                    m_scrollOwner.RemoveHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(OnScrollOwnerManipulationCompleted));
                }
                m_scrollOwner = value;
                if (m_scrollOwner != null)
                {
                    // Passing true delivers the manipulation events even after the ScrollViewer
                    // marks them handled.
                    m_scrollOwner.AddHandler(UIElement.ManipulationStartingEvent, new EventHandler<ManipulationStartingEventArgs>(OnScrollOwnerManipulationStarting), true);
                    m_scrollOwner.AddHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(OnScrollOwnerManipulationCompleted), true);
                    m_scrollOwner.InvalidateScrollInfo();
                    if (m_parentSelector != null)
                    {
                        StopOffsetAnimation();
                        if (m_parentSelector.SelectedIndex >= 0)
                        {
                            // Sets the field directly, without animation or a property callback;
                            // the refreshed scroll info picks it up.
                            m_offset = GetItemOffset(m_parentSelector.SelectedIndex);
                        }
                        else
                        {
                            m_parentSelector.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    InvalidateArrange();
                }
            }
        }

        public void LineDown() { /* not implemented */ }

        public void LineLeft() { /* not implemented */ }

        public void LineRight() { /* not implemented */ }

        public void LineUp() { /* not implemented */ }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        public void MouseWheelDown() { /* not implemented */ }

        public void MouseWheelLeft() { /* not implemented */ }

        public void MouseWheelRight() { /* not implemented */ }

        public void MouseWheelUp() { /* not implemented */ }

        public void PageDown() { /* not implemented */ }

        public void PageLeft() { /* not implemented */ }

        public void PageRight() { /* not implemented */ }

        public void PageUp() { /* not implemented */ }


        #endregion

        #region Private Members

        /// <summary>
        /// The ScrollViewer that hosts this panel as its IScrollInfo; the panel listens to its
        /// manipulation events.
        /// </summary>
        protected ScrollViewer m_scrollOwner;
        /// <summary>
        /// Scroll position along the stacking axis, in extent units, where the first item sits at
        /// the margin. Written by the property callback, the offset setters, NormalizeOffset and
        /// the ScrollOwner setter.
        /// </summary>
        protected double m_offset;
        /// <summary>
        /// Owning Selector, set while loaded; its SelectedIndex drives where the list settles.
        /// </summary>
        protected Selector m_parentSelector;
        /// <summary>
        /// The running selection animation, or null; StopOffsetAnimation uses it to tell whether
        /// anything needs freezing.
        /// </summary>
        protected DoubleAnimation m_offsetAnimation;
        /// <summary>
        /// Center-to-center content length plus both elasticity margins on the stacking axis; the
        /// cross axis holds the largest child size.
        /// </summary>
        private Size m_extentSize;
		/// <summary>
		/// Overshoot allowance at each end; only the component for the current Orientation is
		/// nonzero.
		/// </summary>
		protected Vector m_elasticityMargins;

        /// <summary>
        /// True between a tracked ManipulationStarting and ManipulationCompleted; while true,
        /// offset changes are added to m_manipulationDisplacement.
        /// </summary>
        private bool m_isManipulating;
        private DateTime m_manipulationStartTime;
        private double m_manipulationDisplacement;

        #endregion
    }
}
