/*
 * Lays out the items of a wheel control inside an IFWScrollViewer and keeps the scroll offset in
 * step with the focused item, so that the focused item rests on the centre line of the viewport.
 * Selection and focus form a loop: the owning Selector's SelectionChanged calls AnimateToItem, the
 * scroll offset is animated or set directly, and once it settles GetPivotIndex turns the offset
 * back into FocusedItemIndex, whose change handler writes SelectedIndex back to the selector.
 * Touch manipulations on the scroll viewer stop the running animation when they start and recenter
 * on the nearest item when they complete. m_offsetAnimation is the one animation tracked, and
 * AnimateToItem always calls StopOffsetAnimation first, so the completion handler of a superseded
 * animation never runs. m_nLastFocusedItemIndexBeforeBeingUnvisible keeps a focused index while
 * the view model's collection is hidden and brings the wheel back to it on a later selection
 * change.
 */
namespace SellaNex.Assets.Collections.CollectionViewControls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using SellaNex.Controls.Containers;
    using SellaNex.Assets.Visuals;
    using SellaNex.Assets.Collections.CollectionViews;
    using System.Windows.Input;
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Events;

    /// <summary>
    /// Layout depends only on the number of children and on the fixed ItemsWidth and ItemsHeight;
    /// children are measured with that size, but their desired sizes are never read when they are
    /// placed.
    /// </summary>
    public class IFWWheelListItemsHost : Panel
    {
        #region Dependency Properties

        /// <summary>
        /// Orientation Dependency property indicating if the wheel is vertical or horizontal
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(IFWWheelListItemsHost),
            new FrameworkPropertyMetadata(Orientation.Vertical,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, OnOrientationChanged));

        /// <summary>
        /// Orientation
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// This function is called when the Orientation is changed on the DependencyObject
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Like the other static callbacks below, this one takes the old value from the event
            // args, reads the new value back from the property and forwards both to a virtual
            // instance method that subclasses can override.
            IFWWheelListItemsHost w = (IFWWheelListItemsHost)d;
            Orientation oldOrientation = (Orientation)e.OldValue;
            Orientation newOrientation = w.Orientation;
            w.OnOrientationChanged(oldOrientation, newOrientation);
        }

        /// <summary>
        /// Function called when the Orientation has changed
        /// </summary>
        /// <param name="oldOrientation">old orientation</param>
        /// <param name="newOrientation">new orientation</param>
        protected virtual void OnOrientationChanged(Orientation oldOrientation, Orientation newOrientation)
        {
        }

        /// <summary>
        /// ItemsHeight Dependency property indicating the height of each item in the wheel
        /// </summary>
        public static readonly DependencyProperty ItemsHeightProperty =
            DependencyProperty.Register("ItemsHeight", typeof(double), typeof(IFWWheelListItemsHost),
            new FrameworkPropertyMetadata((double)30,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Height of an item
        /// </summary>
        public double ItemsHeight
        {
            // ItemsHeight is both the arranged height of every child and the vertical scroll
            // distance between two items: with the default 30, item 3 is centred at a vertical
            // offset of 3 * 30 = 90.
            get { return (double)GetValue(ItemsHeightProperty); }
            set { SetValue(ItemsHeightProperty, value); }
        }


        /// <summary>
        /// ItemsWidth Dependency property indicating the width of each item in the wheel
        /// </summary>
        public static readonly DependencyProperty ItemsWidthProperty =
            DependencyProperty.Register("ItemsWidth", typeof(double), typeof(IFWWheelListItemsHost),
            new FrameworkPropertyMetadata((double)30,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Width of an item
        /// </summary>
        public double ItemsWidth
        {
            // ItemsWidth is both the arranged width of every child and, in horizontal mode, the
            // scroll distance between items; in vertical mode it also sets the width this panel
            // reports in MeasureOverride.
            get { return (double)GetValue(ItemsWidthProperty); }
            set { SetValue(ItemsWidthProperty, value); }
        }


        /// <summary>
        /// AnimationEasing Dependency property indicating the type of animation easing function
        /// </summary>
        public static readonly DependencyProperty AnimationEasingProperty =
            DependencyProperty.Register("AnimationEasing", typeof(IEasingFunction), typeof(IFWWheelListItemsHost),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Type of animation easing function
        /// </summary>
        public IEasingFunction AnimationEasing
        {
            // Used only when RecenterTime is above 100 ms; a null value, the default, leaves the
            // DoubleAnimation with linear interpolation.
            get { return (IEasingFunction)GetValue(AnimationEasingProperty); }
            set { SetValue(AnimationEasingProperty, value); }
        }


        /// <summary>
        /// RecenterTime Dependency property indicating the animation time when
        /// the user finish to change the focused item
        /// </summary>
        public static readonly DependencyProperty RecenterTimeProperty =
            DependencyProperty.Register("RecenterTime", typeof(double), typeof(IFWWheelListItemsHost),
            new FrameworkPropertyMetadata((double)800));

        /// <summary>
        /// Animation time when the user finish to change the focused item
        /// </summary>
        public double RecenterTime
        {
            // Milliseconds. AnimateToItem jumps without animating when this is 50 or less,
            // animates without easing between 50 and 100, and animates with AnimationEasing above
            // 100; the default of 800 gives an eased recenter lasting 0.8 s.
            get { return (double)GetValue(RecenterTimeProperty); }
            set { SetValue(RecenterTimeProperty, value); }
        }


        /// <summary>
        /// ParentScrollViewer Dependency property indicating the IFWScrollViewer
        /// on which the wheel is displayed
        /// </summary>
        public static readonly DependencyProperty ParentScrollViewerProperty =
            DependencyProperty.Register("ParentScrollViewer", typeof(IFWScrollViewer), typeof(IFWWheelListItemsHost),
            new FrameworkPropertyMetadata(null, OnParentScrollViewerChanged));

        /// <summary>
        /// IFWScrollViewer on which the wheel is displayed
        /// </summary>
        public IFWScrollViewer ParentScrollViewer
        {
            get { return (IFWScrollViewer)GetValue(ParentScrollViewerProperty); }
            set { SetValue(ParentScrollViewerProperty, value); }
        }

        /// <summary>
        /// This function is called when the ParentScrollViewer is changed on the DependencyObject
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnParentScrollViewerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWWheelListItemsHost w = (IFWWheelListItemsHost)d;
            IFWScrollViewer oldIFWScrollViewer = (IFWScrollViewer)e.OldValue;
            IFWScrollViewer newIFWScrollViewer = w.ParentScrollViewer;
            w.OnParentScrollViewerChanged(oldIFWScrollViewer, newIFWScrollViewer);
        }

        /// <summary>
        /// Function called when ParentScrollViewer changed
        /// </summary>
        /// <param name="oldParentScrollViewer">old ParentScrollViewer</param>
        /// <param name="newParentScrollViewer">new ParentScrollViewer</param>
        protected virtual void OnParentScrollViewerChanged(IFWScrollViewer oldParentScrollViewer, IFWScrollViewer newParentScrollViewer)
        {
            // Passing null to BeginAnimation removes any offset animation this panel started on
            // the old viewer, so the old viewer stops moving before its handlers are detached.
            if (oldParentScrollViewer != null)
            {
                oldParentScrollViewer.BeginAnimation(IFWScrollViewer.VerticalScrollOffsetProperty, null);
                oldParentScrollViewer.RemoveHandler(UIElement.ManipulationStartingEvent, new EventHandler<ManipulationStartingEventArgs>(OnScrollOwnerManipulationStarting));
                oldParentScrollViewer.RemoveHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(OnScrollOwnerManipulationCompleted));
            }
            if (newParentScrollViewer != null)
            {
                // The final true argument registers the handlers for handled events too, so they
                // still run when the scroll viewer or its children mark the manipulation events as
                // handled.
                newParentScrollViewer.AddHandler(UIElement.ManipulationStartingEvent, new EventHandler<ManipulationStartingEventArgs>(OnScrollOwnerManipulationStarting), true);
                newParentScrollViewer.AddHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(OnScrollOwnerManipulationCompleted), true);

                // Update the scrollviewer according to the parentselector
                if (m_parentSelector != null)
                {
                    // A new viewer jumps straight to the selector's item with no animation:
                    // SelectedIndex 4 with ItemsHeight 30 gives an offset of 120, and no selection
                    // (-1) gives 0.
                    StopOffsetAnimation();
                    if (m_parentSelector.SelectedIndex >= 0)
                        newParentScrollViewer.VerticalScrollOffset = m_parentSelector.SelectedIndex * ItemsHeight;
                    else
                        newParentScrollViewer.VerticalScrollOffset = 0;
                }
            }
        }


        /// <summary>
        /// FocusedItemIndex Dependency property indicating the index of the focused item
        /// </summary>
        public static readonly DependencyProperty FocusedItemIndexProperty =
            DependencyProperty.Register("FocusedItemIndex", typeof(int), typeof(IFWWheelListItemsHost),
            new FrameworkPropertyMetadata(0, OnFocusedItemIndexChanged));

        /// <summary>
        /// Index of the focused item
        /// </summary>
        public int FocusedItemIndex
        {
            get { return (int)GetValue(FocusedItemIndexProperty); }
            set { SetValue(FocusedItemIndexProperty, value); }
        }

        /// <summary>
        /// This function is called when the FocusedItemIndex is changed on the DependencyObject
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnFocusedItemIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWWheelListItemsHost w = (IFWWheelListItemsHost)d;
            int oldFocusedItemIndex = (int)e.OldValue;
            int newFocusedItemIndex = w.FocusedItemIndex;
            w.OnFocusedItemIndexChanged(oldFocusedItemIndex, newFocusedItemIndex);
        }

        /// <summary>
        /// Function called when the FocusedItemIndex has changed
        /// </summary>
        /// <param name="oldFocusedItemIndex">old FocusedItemIndex</param>
        /// <param name="newFocusedItemIndex">new FocusedItemIndex</param>
        protected virtual void OnFocusedItemIndexChanged(int oldFocusedItemIndex, int newFocusedItemIndex)
        {
            // The previous index is stored first, so OldFocusedItemIndex is already current when
            // the selector's SelectionChanged handler runs again below.
            SetOldFocusedItemIndex(oldFocusedItemIndex);
                    
            // Setting SelectedIndex can raise SelectionChanged and so reach OnSelectionChanged,
            // which may start an animation; StopOffsetAnimation below cancels that animation
            // before the final AnimateToItem.
            if (m_parentSelector != null)
            {
                // Tell the parent selector to change the selected index
                m_parentSelector.SelectedIndex = newFocusedItemIndex;
            }

            /////////this code was writted to be able to handle a well the case that the User changed the player's focused item while the initial scroll is running
            IFWWheelListCollectionViewVM wheelListContext = DataContext as IFWWheelListCollectionViewVM;
            // The stored index is consumed by OnSelectionChanged on a later selection change that
            // happens while the panel is visible, and the wheel then animates back to it.
            if (wheelListContext != null && wheelListContext.Collection != null && wheelListContext.Collection.IsVisible == false && wheelListContext.IsInitialScrollEffectRunning == true)
                m_nLastFocusedItemIndexBeforeBeingUnvisible = newFocusedItemIndex;

            // Flick and any running offset animation are stopped first, so the new animation
            // starts from wherever the offset currently is.
            StopFlick();
            StopOffsetAnimation();
            AnimateToItem(newFocusedItemIndex);
        }

        /// <summary>
        /// The key is private, so the value can be set only through the protected
        /// SetOldFocusedItemIndex, by this class or a subclass.
        /// </summary>
        private static readonly DependencyPropertyKey OldFocusedItemIndexPropertyKey =
            DependencyProperty.RegisterReadOnly("OldFocusedItemIndex", typeof(int), typeof(IFWWheelListItemsHost),
            new FrameworkPropertyMetadata(0, OnOldFocusedItemIndexChanged));

        public static readonly DependencyProperty OldFocusedItemIndexProperty =
            OldFocusedItemIndexPropertyKey.DependencyProperty;

        /// <summary>
        /// Holds the focused index from before the last change. After a recenter that lands on the
        /// item that is already focused, it is set equal to FocusedItemIndex.
        /// </summary>
        public int OldFocusedItemIndex
        {
            get { return (int)GetValue(OldFocusedItemIndexProperty); }
        }

        protected void SetOldFocusedItemIndex(int value)
        {
            SetValue(OldFocusedItemIndexPropertyKey, value);
        }

        /// <summary>
        /// This function is called when the OldFocusedItemIndex is changed on the DependencyObject
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnOldFocusedItemIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWWheelListItemsHost w = (IFWWheelListItemsHost)d;
            int oldOldFocusedItemIndex = (int)e.OldValue;
            int newOldFocusedItemIndex = w.OldFocusedItemIndex;
            w.OnOldFocusedItemIndexChanged(oldOldFocusedItemIndex, newOldFocusedItemIndex);
        }

        /// <summary>
        /// Function called when the OldFocusedItemIndex has changed
        /// </summary>
        /// <param name="oldOldFocusedItemIndex">old OldFocusedItemIndex</param>
        /// <param name="newOldFocusedItemIndex">new OldFocusedItemIndex</param>
        protected virtual void OnOldFocusedItemIndexChanged(int oldOldFocusedItemIndex, int newOldFocusedItemIndex)
        {
        }

        /// <summary>
        /// IsInitialScrollEffectRunning Dependency property indicating if the initial scroll effect is running or not
        /// </summary>
        public static readonly DependencyProperty IsInitialScrollEffectRunningProperty =
            DependencyProperty.Register("IsInitialScrollEffectRunning", typeof(bool), typeof(IFWWheelListItemsHost),
            new FrameworkPropertyMetadata(false, OnIsInitialScrollEffectRunningChanged));

        /// <summary>
        /// Indicating if the initial scroll effect is running or not
        /// </summary>
        public bool IsInitialScrollEffectRunning
        {
            get { return (bool)GetValue(IsInitialScrollEffectRunningProperty); }
            set { SetValue(IsInitialScrollEffectRunningProperty, value); }
        }

        /// <summary>
        /// This function is called when the IsInitialScrollEffectRunning is changed on the DependencyObject
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnIsInitialScrollEffectRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWWheelListItemsHost w = (IFWWheelListItemsHost)d;
            bool oldIsInitialScrollEffectRunning = (bool)e.OldValue;
            bool newIsInitialScrollEffectRunning = w.IsInitialScrollEffectRunning;
            w.OnIsInitialScrollEffectRunningChanged(oldIsInitialScrollEffectRunning, newIsInitialScrollEffectRunning);
        }

        /// <summary>
        /// Function called when the IsInitialScrollEffectRunning has changed
        /// </summary>
        /// <param name="oldIsInitialScrollEffectRunning">old IsInitialScrollEffectRunning</param>
        /// <param name="newIsInitialScrollEffectRunning">new IsInitialScrollEffectRunning</param>
        protected virtual void OnIsInitialScrollEffectRunningChanged(bool oldIsInitialScrollEffectRunning, bool newIsInitialScrollEffectRunning)
        {
        }

        #endregion

        #region Routed events

        /// <summary>
        /// AnimationStarted RoutedEvent raised when the wheel animation is started
        /// </summary>
        public static readonly RoutedEvent AnimationStartedEvent =
            EventManager.RegisterRoutedEvent("AnimationStarted", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(IFWWheelListItemsHost));

        /// <summary>
        /// Event raised when the wheel animation is started
        /// </summary>
        public event RoutedEventHandler AnimationStarted
        {
            add { AddHandler(AnimationStartedEvent, value); }
            remove { RemoveHandler(AnimationStartedEvent, value); }
        }

        /// <summary>
        /// Raise the event AnimationStartedEvent
        /// </summary>
        protected RoutedEventArgs RaiseAnimationStartedEvent()
        {
            // Raises the event with this panel as the source, so the bubbling event reaches its
            // ancestors.
            return RaiseAnimationStartedEvent(this);
        }

        /// <summary>
        /// Raise the event AnimationStartedEvent
        /// </summary>
        /// <param name="target">target</param>
        internal static RoutedEventArgs RaiseAnimationStartedEvent(DependencyObject target)
        {
            // A null target raises nothing and returns null. Otherwise the args are returned after
            // raising, and the caller can read Handled from them.
            if (target == null)
                return null;

            RoutedEventArgs eventArgs = new RoutedEventArgs() { RoutedEvent = IFWWheelListItemsHost.AnimationStartedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, eventArgs);
            return eventArgs;
        }

        /// <summary>
        /// AnimationEnded RoutedEvent raised when the wheel animation is ended
        /// </summary>
        public static readonly RoutedEvent AnimationEndedEvent =
            EventManager.RegisterRoutedEvent("AnimationEnded", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(IFWWheelListItemsHost));

        /// <summary>
        /// Event raised when the wheel animation is ended
        /// </summary>
        public event RoutedEventHandler AnimationEnded
        {
            add { AddHandler(AnimationEndedEvent, value); }
            remove { RemoveHandler(AnimationEndedEvent, value); }
        }

        /// <summary>
        /// Raise the event AnimationEndedEvent
        /// </summary>
        protected RoutedEventArgs RaiseAnimationEndedEvent()
        {
            return RaiseAnimationEndedEvent(this);
        }

        /// <summary>
        /// Raise the event AnimationEndedEvent
        /// </summary>
        /// <param name="target">target</param>
        internal static RoutedEventArgs RaiseAnimationEndedEvent(DependencyObject target)
        {
            // Mirrors the AnimationStarted helper: a null target gives null, and otherwise the
            // raised args are returned.
            if (target == null)
                return null;

            RoutedEventArgs eventArgs = new RoutedEventArgs() { RoutedEvent = IFWWheelListItemsHost.AnimationEndedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, eventArgs);
            return eventArgs;
        }

        #endregion

        #region attributes

        /// <summary>
        /// Extent of the panel
        /// </summary>
        protected Size m_extent;
        /// <summary>
        /// Viewport of the panel
        /// </summary>
        protected Size m_viewport;
        /// <summary>
        /// Parent selector
        /// </summary>
        protected Selector m_parentSelector;

        /// <summary>
        /// -1 means no index is stored. The field is set when the view model's collection becomes
        /// hidden, or when focus changes during a hidden initial scroll, and OnSelectionChanged
        /// uses it once and resets it to -1.
        /// </summary>
        protected int m_nLastFocusedItemIndexBeforeBeingUnvisible = -1;

        /// <summary>
        /// Animation when the user move the wheel to the center
        /// </summary>
        protected DoubleAnimation m_offsetAnimation;
        /// <summary>
        /// Border used to rebound the wheel
        /// </summary>
        protected Border m_elasticBorder;

        #endregion

        /// <summary>
        /// In the designer no events are hooked, so the selector, scroll viewer and view-model
        /// logic runs only at run time.
        /// </summary>
        public IFWWheelListItemsHost()
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                Loaded += new RoutedEventHandler(OnLoaded);
                Unloaded += new RoutedEventHandler(OnUnloaded);
                IsVisibleChanged += OnVisibilityChanged;
                DataContextChanged += OnDataContextChanged;
            }
        }

        /// <summary>
        /// Children are placed side by side along the orientation, with child 0 centred in the
        /// viewport when the offset is zero. Because m_extent adds (count - 1) item sizes to the
        /// viewport, a scroll offset of i item sizes brings child i to the centre line.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (VisualChildrenCount > 0)
            {
                if (Orientation == Orientation.Vertical)
                {
                    // Example: a viewport height of 300 with ItemsHeight 30 gives offsetY 135, so
                    // child 0 spans 135 to 165 and child 2 starts at 195. The horizontal centring
                    // uses finalSize rather than the viewport.
                    double offsetY = (m_viewport.Height - ItemsHeight) / 2;
                    double offsetX = (finalSize.Width - ItemsWidth) / 2;

                    for (int i = 0; i < VisualChildrenCount; i++)
                    {
                        UIElement child = GetVisualChild(i) as UIElement;
                        if (child != null)
                        {
                            child.Arrange(new Rect(
                                offsetX,
                                offsetY + ItemsHeight * i,
                                ItemsWidth, ItemsHeight));
                        }
                    }
                }
                else
                {
                    // Horizontal children are centred on the viewport width in the same way,
                    // placed at the top edge, with their x position advancing by ItemsWidth.
                    double offsetX = (m_viewport.Width - ItemsWidth) / 2;

                    for (int i = 0; i < VisualChildrenCount; i++)
                    {
                        UIElement child = GetVisualChild(i) as UIElement;
                        if (child != null)
                        {
                            child.Arrange(new Rect(
                                offsetX + ItemsWidth * i,
                                0,
                                ItemsWidth, ItemsHeight));
                        }
                    }
                }
            }
            return finalSize;
        }

        /// <summary>
        /// UpdateScrollInfo runs first, so m_viewport and m_extent are up to date before
        /// ArrangeOverride reads m_viewport for centring.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size totalSize = new Size();
            UpdateScrollInfo(availableSize);

            // In horizontal mode the reported height is one item, clamped to the available height.
            if (Orientation == Orientation.Horizontal)
            {
                totalSize.Height = ItemsHeight;
                Size childSize = new Size(ItemsWidth, ItemsHeight);

                foreach (UIElement child in Children)
                {
                    if (child != null)
                    {
                        child.Measure(childSize);
                        totalSize.Width += ItemsWidth;
                        totalSize.Height = ItemsHeight;
                    }
                }
                totalSize.Width = Math.Min(availableSize.Width, totalSize.Width / 2);
                totalSize.Height = Math.Min(availableSize.Height, totalSize.Height);
            }
            else
            {
                // In vertical mode the width is one item, clamped to the available width. The
                // summed item heights are replaced by m_extent.Height, for example a 300 viewport
                // with 5 children of 30 gives 300 + 4 * 30 = 420, which lets the last item scroll
                // up to the centre.
                totalSize.Width = ItemsWidth;

                Size childSize = new Size(ItemsWidth, ItemsHeight);

                foreach (UIElement child in Children)
                {
                    if (child != null)
                    {
                        child.Measure(childSize);
                        totalSize.Width = ItemsWidth;
                        totalSize.Height += ItemsHeight;
                    }
                }
                totalSize.Width = Math.Min(availableSize.Width, totalSize.Width);
                totalSize.Height = m_extent.Height;
            }

            return totalSize;
        }

        /// <summary>
        /// Runs only when this panel is the items host of an ItemsControl. The SelectionChanged
        /// subscription and the initial offset happen only if ParentScrollViewer is already set
        /// when the panel loads.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (IsItemsHost && DesignerProperties.GetIsInDesignMode(this) == false)
            {
                m_parentSelector = ItemsControl.GetItemsOwner(this) as Selector;
                if (m_parentSelector != null && ParentScrollViewer != null)
                {
                    // Register event to watch for transitions
                    m_parentSelector.SelectionChanged += OnSelectionChanged;

                    // Update the ScrollViewer according to the selector
                    if (FocusedItemIndex >= 0)
                        ParentScrollViewer.VerticalScrollOffset = FocusedItemIndex * ItemsHeight;
                    else
                        ParentScrollViewer.VerticalScrollOffset = 0;
                }

                //SetUpElasticEffect
                m_elasticBorder = IFWVisualHelper.FindAncestor<Border>(this);
                // The nearest Border ancestor is kept so that its size changes can re-run measure
                // and arrange, which recompute the viewport and the centring.
                if (m_elasticBorder != null)
                {
                    m_elasticBorder.SizeChanged += OnElasticBorderSizeChanged;
                }
            }
        }

        /// <summary>
        /// Undoes the OnLoaded subscriptions and clears the fields, so a later Loaded looks up the
        /// selector and the border again. Any running offset animation is stopped and its current
        /// value kept.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                StopOffsetAnimation();
                if (m_parentSelector != null)
                {
                    m_parentSelector.SelectionChanged -= OnSelectionChanged;
                    m_parentSelector = null;
                }

                if (m_elasticBorder != null)
                {
                    m_elasticBorder.SizeChanged -= OnElasticBorderSizeChanged;
                    m_elasticBorder = null;
                }
            }
        }

        /// <summary>
        /// Measure is invalidated as well as arrange, because MeasureOverride is where the viewport
        /// and extent are read again from the scroll viewer.
        /// </summary>
        protected void OnElasticBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// When the panel becomes visible, the offset snaps to the selector's item without
        /// animation; hiding the panel changes nothing here.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && m_parentSelector != null && ParentScrollViewer != null)
            {
                if (m_parentSelector.SelectedIndex >= 0)
                    ParentScrollViewer.VerticalScrollOffset = m_parentSelector.SelectedIndex * ItemsHeight;
                else
                    ParentScrollViewer.VerticalScrollOffset = 0;
            }
        }

        /// <summary>
        /// The IsVisibleChanged subscription moves with the DataContext, from the old view model's
        /// Collection to the new one. Contexts of any other type are ignored.
        /// </summary>
        protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IFWWheelListCollectionViewVM oldWheelListContext = e.OldValue as IFWWheelListCollectionViewVM;
            IFWWheelListCollectionViewVM newWheelListContext = e.NewValue as IFWWheelListCollectionViewVM;

            if (oldWheelListContext != null && oldWheelListContext.Collection != null)
            {
                oldWheelListContext.Collection.IsVisibleChanged -= OnCollectionIsVisibleChanged;
            }
            if (newWheelListContext != null && newWheelListContext.Collection != null)
            {
                newWheelListContext.Collection.IsVisibleChanged += OnCollectionIsVisibleChanged;
            }
        }

        /// <summary>
        /// Only the change to hidden is handled, by storing the current focus for
        /// OnSelectionChanged to restore; the change to visible does nothing here.
        /// </summary>
        protected virtual void OnCollectionIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            bool canBeDisplayed = args.NewValue;
            if (canBeDisplayed == false)
            {
                m_nLastFocusedItemIndexBeforeBeingUnvisible = FocusedItemIndex;
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                // The stored index is used at most once: it is copied and reset to -1 before
                // animating. It is used only while the panel is visible and the selector has a
                // selection; otherwise the wheel follows SelectedIndex, and -1 makes AnimateToItem
                // return without moving.
                if (m_nLastFocusedItemIndexBeforeBeingUnvisible != -1 && IsVisible == true && m_parentSelector.SelectedIndex != -1)
                {
                    int nlastFocusedItemIndexBeforeBeingUnvisible = m_nLastFocusedItemIndexBeforeBeingUnvisible;
                    m_nLastFocusedItemIndexBeforeBeingUnvisible = -1;
                    AnimateToItem(nlastFocusedItemIndexBeforeBeingUnvisible);
                }
                else
                    AnimateToItem(m_parentSelector.SelectedIndex);
            }
        }

        /// <summary>
        /// StopOffsetAnimation runs first: it detaches this handler and keeps the final animated
        /// value as the local offset, so the wheel does not fall back to the pre-animation offset.
        /// </summary>
        protected void OnOffsetAnimationCompleted(object sender, EventArgs e)
        {
            StopOffsetAnimation();

            if (m_parentSelector != null && m_parentSelector.IsVisible == true)
            {
                //This is the animation ended event received when the user select a new item
                int newIndex = GetPivotIndex();
                // Example: a drag ends near item 3 while item 1 is focused. Setting
                // FocusedItemIndex to 3 re-enters OnFocusedItemIndexChanged, and its
                // AnimateToItem(3) finds the offset within 5 of the destination and jumps, so no
                // second animation starts before AnimationEnded is raised.
                if (FocusedItemIndex != newIndex)
                {
                    FocusedItemIndex = newIndex;
                    RaiseAnimationEndedEvent();
                }
                else
                    SetOldFocusedItemIndex(FocusedItemIndex);
            }
        }

        /// <summary>
        /// Any recenter animation is frozen at its current offset, so the user's touch moves the
        /// wheel from where it stands.
        /// </summary>
        private void OnScrollOwnerManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            StopOffsetAnimation();
        }

        /// <summary>
        /// When touch ends the wheel recenters on the nearest item. Example with ItemsHeight 30: an
        /// offset of 100 gives 100 / 30 + 0.5 = 3.83, floored to 3, so the offset animates to 90.
        /// </summary>
        private void OnScrollOwnerManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                int newIndex = GetPivotIndex();
                if (newIndex == FocusedItemIndex)
                    SetOldFocusedItemIndex(newIndex);
                AnimateToItem(newIndex);
            }
        }

        /// <summary>
        /// Without a scroll viewer, the viewport is reset to an empty size only when the available
        /// size differs from the stored viewport. The extent then adds (count - 1) item sizes along
        /// the orientation, and Math.Max keeps zero children from giving -30 with the default size.
        /// </summary>
        protected void UpdateScrollInfo(Size availableSize)
        {
            if (ParentScrollViewer != null)
                m_viewport = new Size(ParentScrollViewer.ViewportWidth, ParentScrollViewer.ViewportHeight);
            else if (availableSize != m_viewport)
                m_viewport = new Size();

            m_extent = new Size(m_viewport.Width, m_viewport.Height);
            if (Orientation == Orientation.Vertical)
                m_extent.Height = m_viewport.Height + Math.Max(0, (VisualChildrenCount - 1) * ItemsHeight);
            else
                m_extent.Width = m_viewport.Width + Math.Max(0, (VisualChildrenCount - 1) * ItemsWidth);
        }

        /// <summary>
        /// Nothing moves unless the selector and this panel are both visible and a scroll viewer is
        /// set; in that case focus and offset stay as they are.
        /// </summary>
        protected void AnimateToItem(int i)
        {
            // Cancel any current animation
            StopOffsetAnimation();

            // Do not animate when the index is -1
            if (i == -1)
                return;

            if (m_parentSelector != null && m_parentSelector.IsVisible == true && ParentScrollViewer != null && IsVisible == true)
            {
                // The destination and the animated offset follow Orientation: ItemsHeight and the
                // vertical offset, or ItemsWidth and the horizontal offset.
                DependencyProperty offsetProperty = Orientation == Orientation.Vertical ? IFWScrollViewer.VerticalScrollOffsetProperty : IFWScrollViewer.HorizontalScrollOffsetProperty;
                double destination = i * (Orientation == Orientation.Vertical ? ItemsHeight : ItemsWidth);

                // Example: an offset of 88 with a destination of 90 differs by 2, so the wheel
                // jumps instead of animating. A RecenterTime of 50 or less always jumps.
                if (RecenterTime > 50 && Math.Abs((double)ParentScrollViewer.GetValue(offsetProperty) - destination) > 5)
                {
                    // Launch animation
                    m_offsetAnimation = new DoubleAnimation((double)ParentScrollViewer.GetValue(offsetProperty),
                        destination, new Duration(TimeSpan.FromMilliseconds(RecenterTime)));
                    // This handler is removed again in StopOffsetAnimation, so only the completion
                    // of the current animation is ever handled.
                    m_offsetAnimation.Completed += OnOffsetAnimationCompleted;
                    if (RecenterTime > 100)
                        m_offsetAnimation.EasingFunction = AnimationEasing;
                    // AnimationStarted is raised only for real animations. The jump path raises
                    // only AnimationEnded, and only when it changes the focus.
                    RaiseAnimationStartedEvent();
                    ParentScrollViewer.BeginAnimation(offsetProperty, m_offsetAnimation);
                }
                else
                    GoToItemWithoutAnimation(i);
            }
        }

        /// <summary>
        /// Needs a non-null ParentScrollViewer; its one caller, AnimateToItem, checks this. After
        /// the offset is set, the index is derived again through GetPivotIndex, which clamps:
        /// asking for item 10 with 5 children ends with focus on 4.
        /// </summary>
        private void GoToItemWithoutAnimation(int nItemIndex)
        {
            if (Orientation == Orientation.Vertical)
                ParentScrollViewer.VerticalScrollOffset = nItemIndex * ItemsHeight;
            else
                ParentScrollViewer.HorizontalScrollOffset = nItemIndex * ItemsWidth;
            int newIndex = GetPivotIndex();
            if (FocusedItemIndex != newIndex)
            {
                FocusedItemIndex = newIndex;
                RaiseAnimationEndedEvent();
            }
        }

        /// <summary>
        /// The animated value is read before the animation is removed, because removing an
        /// animation makes a dependency property fall back to its base value. Setting the value
        /// locally keeps the wheel where it stopped, and clearing the field makes repeated calls do
        /// nothing.
        /// </summary>
        private void StopOffsetAnimation()
        {
            if (m_offsetAnimation != null)
            {
                m_offsetAnimation.Completed -= OnOffsetAnimationCompleted;
                if (ParentScrollViewer != null)
                {
                    DependencyProperty offsetProperty = Orientation == Orientation.Vertical ? IFWScrollViewer.VerticalScrollOffsetProperty : IFWScrollViewer.HorizontalScrollOffsetProperty;
                    double value = (double)ParentScrollViewer.GetValue(offsetProperty);
                    ParentScrollViewer.BeginAnimation(offsetProperty, null);
                    ParentScrollViewer.SetValue(offsetProperty, value);
                }
                m_offsetAnimation = null;
            }
        }

        /// <summary>
        /// Virtual, so subclasses can change or extend what happens to the viewer's flick when
        /// focus changes.
        /// </summary>
        protected virtual void StopFlick()
        {
            if (ParentScrollViewer != null)
                ParentScrollViewer.StopFlick();
        }

        /// <summary>
        /// Rounds the offset to the nearest item index by adding 0.5 and flooring, then clamps the
        /// result to 0 through count - 1. With ItemsHeight 30, an offset of 44 gives 1.97, so index
        /// 1, and 45 gives 2.0, so index 2. With no children, the Min gives -1 and the Max raises
        /// it to 0; with no viewer the index is 0.
        /// </summary>
        private int GetPivotIndex()
        {
            int index;

            if (ParentScrollViewer == null)
                index = 0;
            else if (Orientation == Orientation.Vertical)
                index = Math.Max(0, Math.Min((int)Math.Floor(ParentScrollViewer.VerticalScrollOffset / ItemsHeight + 0.5), VisualChildrenCount - 1));
            else
                index = Math.Max(0, Math.Min((int)Math.Floor(ParentScrollViewer.HorizontalScrollOffset / ItemsWidth + 0.5), VisualChildrenCount - 1));

            return index;
        }
    }
}
