using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Surface.Presentation.Controls;
using SellaNex.Helpers;
using SellaNex.Notifiers;

namespace SellaNex.Layouts
{
    /// <summary>
    /// A panel similar to VirtualizingStackPanel that supports
    /// transforms on items. It enables for example a virtualizing carousel layout.
    /// </summary>
    public abstract class IFWVirtualizingFluidPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Default duration, in milliseconds, of the animated move that brings the selected item to
        /// the centre.
        /// </summary>
        public const double c_dRECENTER_TIME_IN_MILLISECONDS = 800d;
        public const double c_dADD_ITEM_TIME_IN_MILLISECONDS = 800d;
        /// <summary>
        /// Default distance in offset units between two neighbouring items. The item at index i is
        /// centred when the offset is i * 200 + 1, so index 3 is centred at 601.
        /// </summary>
        public const double c_dSWIPE_SENSITIVITY_THRESHOLD = 200d;
        public const bool c_bINITIAL_SCROLL_EFFECT = true;
        /// <summary>
        /// Default duration, in milliseconds, of the sweep played when the panel is first shown.
        /// </summary>
        public const double c_dINITIAL_RECENTER_TIME_IN_MILLISECONDS = 2000d;
        /// <summary>
        /// One-based default for InitialFocusItem. The initial sweep targets the item at index
        /// InitialFocusItem - 1.
        /// </summary>
        public const int c_nINITIAL_FOCUS_ITEM = 1;
        public const bool c_bORIENT_ITEMS_TO_PATH_DIRECTION = false;
        public const HorizontalAlignment c_dITEM_HORIZONTAL_ALIGNMENT = HorizontalAlignment.Center;
        public const VerticalAlignment c_dITEM_VERTICAL_ALIGNMENT = VerticalAlignment.Center;
        /// <summary>
        /// Default for SoftMoveSpeed, which must stay within 0 to 1. CoerceSoftMoveSpeed keeps the
        /// previous value when a new one falls outside that range.
        /// </summary>
        public const double c_dSOFT_MOVE_SPEED = 0.95;

        protected ScrollViewer m_refScrollOwner;
        /// <summary>
        /// Current scroll position in offset units. OnAnimatableOffsetChanged copies every
        /// AnimatableOffset change into it, so it always follows that property. The value 1 matches
        /// the default of AnimatableOffsetProperty, and an offset of 1 centres item 0.
        /// </summary>
        protected double m_virtualOffset;
        protected Selector m_parentSelector;
        protected DoubleAnimation m_offsetAnimation;
        protected IFWPropertyChangeNotifier m_refIsScrollingNotifier;
        /// <summary>
        /// Set while the user drags the list far enough from where the drag started.
        /// ArrangeOverride consumes it by clearing the parent's SelectedIndex.
        /// </summary>
        protected bool m_bNeedClearSelectedIndex;
        protected Storyboard m_refAnimationForInitialScrollEffect;
        /// <summary>
        /// Offset recorded when a scroll gesture begins. Each later offset change is measured
        /// against it to decide whether the drag has gone far enough.
        /// </summary>
        protected double m_dStarterVirtualOffset;
        protected IFWPropertyChangeNotifier m_refHorizontalOffsetNotifier;
        protected IFWPropertyChangeNotifier m_refVerticalOffsetNotifier;
        /// <summary>
        /// Index the initial sweep should leave selected. OnInitialScrollEffectAnimationCompleted
        /// clamps it to the item count before applying it.
        /// </summary>
        protected int m_nTargetIndexOnceAnimationIsOver;

        /// <summary>
        /// The design surface gets no lifecycle handlers, so the panel stays static there.
        /// </summary>
        protected IFWVirtualizingFluidPanel()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Loaded += OnLoaded;
                Unloaded += OnUnloaded;
                IsVisibleChanged += OnVisibilityChanged;
            }

            m_virtualOffset = 1;
        }

        /// <summary>
        /// Places every realized container along the path. The position, scale and z-order come
        /// from the container's abscissa, which is its distance in items from the current offset.
        /// Item 0 is at abscissa 0 when the offset is 1.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var generator = ItemContainerGenerator;

            var pivotChildIndex = GetPivotIndex();
            // Converts the offset into a fractional item count with the sign flipped. With the
            // threshold at 200 and the offset at 601, this gives -3, so item 3 gets abscissa 0 and
            // item 4 gets abscissa 1.
            double currentVirtualOffsetInItemCount = -(m_virtualOffset - 1) / SwipeSensitivityThreshold;

            var itemsControl = ItemsControl.GetItemsOwner(this);
            var totalItemsCount = itemsControl.Items.Count;
            int firstVisibleItemIndex = GetFirstVisibleItemIndex();
            int lastVisibleItemIndex = GetLastVisibleItemIndex();

            // Clamp the subclass's visible range to the real item indexes, so the comparison below
            // never rejects every item because of an out-of-range bound.
            firstVisibleItemIndex = (firstVisibleItemIndex < 0) ? 0 : firstVisibleItemIndex;
            lastVisibleItemIndex = (lastVisibleItemIndex > totalItemsCount - 1) ? totalItemsCount - 1 : lastVisibleItemIndex;

            for (int childIndex = 0; childIndex < Children.Count; childIndex++)
            {
                UIElement child = Children[childIndex];
                // Maps the child slot back to its item index. Children are kept in item order by
                // MeasureOverride, so the slot and the generator position agree.
                int nItemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(childIndex, 0));
                var currentCurvilinearAbscissa = (double)(currentVirtualOffsetInItemCount + nItemIndex);

                Point arrangedPosition = ComputeItemArrangedPosition(finalSize, child, currentCurvilinearAbscissa);

                // Containers that are loaded for preloading but fall outside the visible range
                // stay arranged but are hidden.
                if (nItemIndex < firstVisibleItemIndex || nItemIndex > lastVisibleItemIndex)
                    child.Visibility = Visibility.Collapsed;
                else
                    child.Visibility = Visibility.Visible;

                child.Arrange(new Rect(arrangedPosition.X, arrangedPosition.Y, child.DesiredSize.Width, child.DesiredSize.Height));

                double dCurrentScale = ComputeItemScale(currentCurvilinearAbscissa);
                double dCurrentAngle = GetItemAngle(child);
                child.RenderTransformOrigin = ComputeRenderTransformOrigin();

                // Each container carries one TransformGroup in a fixed order: scale, skew, rotate,
                // translate. Only the scale (slot 0) and rotate (slot 2) are driven here.
                var transformGroup = child.RenderTransform as TransformGroup;
                if (transformGroup == null)
                {
                    transformGroup = new TransformGroup();
                    transformGroup.Children.Add(new ScaleTransform(dCurrentScale, dCurrentScale));
                    transformGroup.Children.Add(new SkewTransform());
                    transformGroup.Children.Add(new RotateTransform(dCurrentAngle));
                    transformGroup.Children.Add(new TranslateTransform());
                    child.RenderTransform = transformGroup;
                }
                else if (transformGroup.Children.Count == 4)
                {
                    var scaleTransform = transformGroup.Children[0] as ScaleTransform;
                    if (scaleTransform != null)
                    {
                        scaleTransform.ScaleX = dCurrentScale;
                        scaleTransform.ScaleY = dCurrentScale;
                    }

                    var rotateTransform = transformGroup.Children[2] as RotateTransform;
                    if (rotateTransform != null)
                        rotateTransform.Angle = dCurrentAngle;
                }

                // The z-index depends on the distance from the pivot, so the centred item can be
                // drawn above its neighbours.
                Panel.SetZIndex(child, ComputeItemZIndex(pivotChildIndex, nItemIndex));
            }

            // Clearing the selection here, once per drag, means the pivot index assigned when
            // scrolling stops counts as a real SelectionChanged. This holds even if the pivot is
            // the item that was selected before.
            if (m_bNeedClearSelectedIndex && m_parentSelector != null)
            {
                m_bNeedClearSelectedIndex = false;
                m_parentSelector.SelectedIndex = -1;
            }

            return finalSize;
        }

        protected abstract Point ComputeItemArrangedPosition(Size sizReferenceSize, UIElement child, double currentCurvilinearAbscissa);

        protected abstract double ComputeItemScale(double currentCurvilinearAbscissa);

        protected abstract int ComputeItemZIndex(int nPivotChildIndex, int nItemIndex);

        /// <summary>
        /// Makes scaling and rotation pivot on the same point the item is aligned to. For example,
        /// Left with Top gives (0, 0), and Center or Stretch gives 0.5.
        /// </summary>
        protected virtual Point ComputeRenderTransformOrigin()
        {
            double relativeX = 0.5;
            double relativeY = 0.5;
            switch (ItemHorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch:
                    relativeX = .5;
                    break;
                case HorizontalAlignment.Left:
                    relativeX = 0;
                    break;
                case HorizontalAlignment.Right:
                    relativeX = 1;
                    break;
            }
            switch (ItemVerticalAlignment)
            {
                case VerticalAlignment.Center:
                case VerticalAlignment.Stretch:
                    relativeY = .5;
                    break;
                case VerticalAlignment.Top:
                    relativeY = 0;
                    break;
                case VerticalAlignment.Bottom:
                    relativeY = 1;
                    break;
            }

            return new Point(relativeX, relativeY);
        }

        protected abstract int GetFirstVisibleItemIndex();
        protected abstract int GetLastVisibleItemIndex();
        protected abstract int GetMaxVisibleItems();

        /// <summary>
        /// Releases the containers of items outside [firstLoadedItemIndex, lastLoadedItemIndex]. It
        /// walks backwards so that removing a slot does not shift the slots still to be visited.
        /// </summary>
        protected virtual void CleanUpItems(int firstLoadedItemIndex, int lastLoadedItemIndex)
        {
            var children = InternalChildren;
            var generator = ItemContainerGenerator;

            for (int i = children.Count - 1; i >= 0; i--)
            {
                var childGeneratorPos = new GeneratorPosition(i, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);
                if (itemIndex < firstLoadedItemIndex || itemIndex > lastLoadedItemIndex)
                {
                    generator.Remove(childGeneratorPos, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        /// <summary>
        /// Realizes the containers in the loaded range, measures them, and then removes the rest.
        /// The panel reports the whole available size, not the size of its content.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size;
            size = new Size();
            var itemsControl = ItemsControl.GetItemsOwner(this);

            // An infinite width would make the panel unmeasurable. It falls back to the owner's
            // actual width, then to the default item spacing of 200.
            if (!double.IsInfinity(availableSize.Width))
                size.Width = availableSize.Width;
            else
                if (itemsControl != null &&
                !double.IsInfinity(itemsControl.ActualWidth) &&
                !double.IsNaN(itemsControl.ActualWidth))
                size.Width = itemsControl.ActualWidth;
            else
                size.Width = c_dSWIPE_SENSITIVITY_THRESHOLD;

            // Same fallback for the height, ending at 100.
            if (!double.IsInfinity(availableSize.Height))
                size.Height = availableSize.Height;
            else
                if (itemsControl != null &&
                !double.IsInfinity(itemsControl.ActualHeight) &&
                !double.IsNaN(itemsControl.ActualHeight))
                size.Height = itemsControl.ActualHeight;
            else
                size.Height = 100;

            UIElementCollection children = InternalChildren;
            int itemsCount = ItemsControl.GetItemsOwner(this).Items.Count;

            int firstLoadedItemIndex = GetFirstLoadedItemIndex();
            int lastLoadedItemIndex = GetLastLoadedItemIndex();
            // Generating and removing containers can disturb the parent's selection. The current
            // index is saved here and written back after cleanup.
            int selectedIndex = 0;

            if (m_parentSelector != null)
            {
                selectedIndex = m_parentSelector.SelectedIndex;
            }

            // With no items, the generator is not touched and cleanup removes any leftover
            // containers.
            if (itemsCount != 0)
            {
                // Clamp the loaded range the subclass asked for to real item indexes. For example,
                // with 10 items, -2..12 becomes 0..9.
                firstLoadedItemIndex = (firstLoadedItemIndex < 0) ? 0 : firstLoadedItemIndex;
                lastLoadedItemIndex = (lastLoadedItemIndex > itemsCount - 1) ? itemsCount - 1 : lastLoadedItemIndex;

                var generator = ItemContainerGenerator;
                var startPos = generator.GeneratorPositionFromIndex(firstLoadedItemIndex);
                // An offset of 0 means the start item already has a container at Index. Otherwise
                // a new container is inserted after that slot.
                int childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;
                bool newlyRealized;
                using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
                {
                    for (int itemIndex = firstLoadedItemIndex; itemIndex <= lastLoadedItemIndex; ++itemIndex, ++childIndex)
                    {
                        var child = generator.GenerateNext(out newlyRealized) as UIElement;
                        if (child != null)
                        {
                            // Check whether the next child has already been realized
                            if (newlyRealized)
                            {
                                // Newly realized child needs to be inserted to the correct position in the Children collection
                                if (childIndex >= children.Count)
                                    AddInternalChild(child);
                                else
                                    InsertInternalChild(childIndex, child);

                                // Preparing the container after it joins the children applies the
                                // owner's item template and style to it.
                                generator.PrepareItemContainer(child);
                            }

                            child.Measure(size);
                        }
                    }
                }
            }

            CleanUpItems(firstLoadedItemIndex, lastLoadedItemIndex);

            if (m_parentSelector != null)
            {
                m_parentSelector.SelectedIndex = selectedIndex;
            }

            return size;
        }

        /// <summary>
        /// Hooks up to a parent Selector and brings its current selection into view. When the panel
        /// is already visible, it also starts the initial sweep or selects item 0.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (IsItemsHost && !DesignerProperties.GetIsInDesignMode(this))
            {
                var parentItemsControl = ItemsControl.GetItemsOwner(this);
                if (parentItemsControl != null && parentItemsControl is Selector)
                {
                    m_parentSelector = parentItemsControl as Selector;
                    // Without content scrolling, the ScrollViewer would not hand scrolling over to
                    // this panel's IScrollInfo.
                    ScrollViewer.SetCanContentScroll(m_parentSelector, true);

                    m_parentSelector.SelectionChanged += OnSelectionChanged;

                    if (m_parentSelector.SelectedIndex >= 0)
                    {
                        // Deferred to Loaded priority so that the move runs after the pending
                        // layout pass has realized the containers.
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            // Resets the offset before moving, so that AnimateToItem starts from a
                            // known value.
                            AnimatableOffset = 0;
                            if (AnimateWhenSelectedItemChanged)
                                AnimateToItem(m_parentSelector.SelectedIndex);
                            else
                                GoToItemWithoutAnimation(m_parentSelector.SelectedIndex);
                        }), DispatcherPriority.Loaded);
                    }
                }

                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();

                UpdateLayout();

                if (IsVisible)
                {
                    // Either the sweep runs or the selection is forced to item 0. Any selection
                    // that was there before is replaced.
                    if (InitialScrollEffect)
                        StartInitialScrollEffect();
                    else if (m_parentSelector != null)
                        m_parentSelector.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Stops every motion and detaches from the Selector. A later Loaded can then attach again
        /// without a duplicate SelectionChanged handler.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (IsItemsHost && !DesignerProperties.GetIsInDesignMode(this))
            {
                StopOffsetAnimation();
                StopFlick();

                if (m_parentSelector != null)
                {
                    m_parentSelector.SelectionChanged -= OnSelectionChanged;
                    // Leaves the parent with no selection and the offset at 0.
                    m_parentSelector.SelectedIndex = -1;
                    AnimatableOffset = 0;
                    m_parentSelector = null;
                }
            }
        }

        /// <summary>
        /// Re-runs the entrance behaviour each time the panel becomes visible. Only the visible
        /// direction is handled.
        /// </summary>
        protected virtual void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (m_parentSelector != null && m_parentSelector.SelectedIndex >= 0)
                    AnimatableOffset = m_parentSelector.SelectedIndex * SwipeSensitivityThreshold;

                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();
                else
                {
                    UpdateLayout();
                }

                // Before Loaded has fired there is no Selector yet, so the entrance is left to
                // OnLoaded.
                if (IsLoaded)
                {
                    if (InitialScrollEffect)
                        StartInitialScrollEffect();
                    else if (m_parentSelector != null)
                        m_parentSelector.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Recentres on a new selection. It ignores events that bubble up from nested selectors
        /// (OriginalSource check) and events that only remove items.
        /// </summary>
        protected virtual void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this) &&
                    m_parentSelector != null &&
                e.OriginalSource == m_parentSelector &&
                    m_parentSelector.SelectedIndex >= 0 &&
                    e.AddedItems.Count != 0)
            {
                // Any flick or earlier move is stopped first, so they do not fight the new target.
                StopFlick();
                StopOffsetAnimation();

                if (AnimateWhenSelectedItemChanged)
                    AnimateToItem(m_parentSelector.SelectedIndex);
                else
                    GoToItemWithoutAnimation(m_parentSelector.SelectedIndex);
            }
        }

        /// <summary>
        /// Jumps straight to an item: index i goes to offset i * threshold + 1. For example, index
        /// 2 with threshold 200 goes to 401.
        /// </summary>
        private void GoToItemWithoutAnimation(int nItemIndex)
        {
            double dOffset = (nItemIndex * SwipeSensitivityThreshold) + 1;
            AnimatableOffset = dOffset;
            UpdateLayout();

            if (m_refScrollOwner != null)
                m_refScrollOwner.InvalidateScrollInfo();
        }

        /// <summary>
        /// Called when the Surface scroll viewer starts or stops scrolling.
        /// </summary>
        protected virtual void OnIsScrollingPropertyChanged(object sender, IFWValueChangedEventArgs e)
        {
            var isScrolling = (bool)e.NewValue;

            // When scrolling stops, the panel snaps to the nearest item. If that item is already
            // selected, SelectedIndex would not change and no SelectionChanged would fire, so it
            // recentres directly. Otherwise it sets the index and lets OnSelectionChanged do the
            // move.
            if (!isScrolling)
            {
                if (m_parentSelector != null)
                {
                    try
                    {
                        int nPivotIndex = GetPivotIndex();

                        if (nPivotIndex == m_parentSelector.SelectedIndex && nPivotIndex >= 0)
                        {
                            StopFlick();
                            StopOffsetAnimation();

                            if (AnimateWhenSelectedItemChanged)
                                AnimateToItem(m_parentSelector.SelectedIndex);
                            else
                                GoToItemWithoutAnimation(m_parentSelector.SelectedIndex);
                        }
                        else
                            m_parentSelector.SelectedIndex = nPivotIndex;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                // When a gesture begins, any programmatic motion is cancelled and the start offset
                // is recorded for the drag-distance test.
                StopOffsetAnimation();
                StopInitialScrollEffect();
                m_dStarterVirtualOffset = m_virtualOffset;
            }
        }

        /// <summary>
        /// Watches the scroll owner's offsets during a touch drag.
        /// </summary>
        protected virtual void OnAnyOffsetPropertyChanged(object sender, IFWValueChangedEventArgs e)
        {
            var currentOffset = (double)e.NewValue;
            SurfaceScrollViewer ScrollOwnerSurface = m_refScrollOwner as SurfaceScrollViewer;

            if (ScrollOwnerSurface == null || m_parentSelector == null)
                return;

            if (ScrollOwnerSurface.IsScrolling && m_parentSelector.SelectedIndex != -1 && !m_bNeedClearSelectedIndex)
            {
                double dDeltaOffset = Math.Abs(currentOffset - m_dStarterVirtualOffset);
                // Half of one item spacing is the drag distance that counts as a real swipe. With
                // the threshold at 200, that is 100 units.
                if (dDeltaOffset >= 0.5 * SwipeSensitivityThreshold)
                {
                    // set the attribute to clear the selected index
                    // at the correct method call to disable the reclick
                    m_bNeedClearSelectedIndex = true;
                }
            }
        }

        /// <summary>
        /// Updates the panning deceleration value of the parent ScrollViewer
        /// </summary>
        protected void UpdatePanningDeceleration()
        {
            // SoftMoveSpeed is turned into the scroll viewer's panning deceleration. Without a
            // scroll owner, nothing happens.
            if (ScrollOwner != null)
                ScrollViewer.SetPanningDeceleration(ScrollOwner, IFWVisualHelper.GetPanningDeceleration(SoftMoveSpeed));
        }

        protected virtual int GetItemsControlItemsCount()
        {
            return ItemsControl.GetItemsOwner(this).Items.Count;
        }

        /// <summary>
        /// Index of the item closest to the current offset, clamped to [0, count - 1]. It returns
        /// -1 only when there is no items owner.
        /// </summary>
        protected virtual int GetPivotIndex()
        {
            // A NaN offset would make Math.Round meaningless, so it is reset here as a side
            // effect.
            if (Double.IsNaN(m_virtualOffset))
                m_virtualOffset = 0;

            var itemsOwner = ItemsControl.GetItemsOwner(this);

            if (itemsOwner == null || itemsOwner.Items == null)
                return -1;

            int itemsCount = itemsOwner.Items.Count;

            // for views without carousel effect
            if (m_virtualOffset >= itemsCount * SwipeSensitivityThreshold)
                return itemsCount - 1;
            else if (m_virtualOffset <= 1)
                return 0;
            else
                return Math.Min(itemsCount - 1, (int)Math.Round((m_virtualOffset - 1) / SwipeSensitivityThreshold));
        }

        /// <summary>
        /// Keeps the containers and the offset consistent with the item collection.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    InvalidateMeasure();
                    InvalidateArrange();
                    NormalizeOffset();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    // Containers at the affected positions are dropped outright. The next measure
                    // pass realizes fresh ones for whatever item now occupies those indexes.
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    InvalidateMeasure();
                    InvalidateArrange();
                    NormalizeOffset();
                    break;
            }
            // Runs after layout so that the pivot reflects the new items. It is skipped while the
            // initial sweep is running, so the sweep's own target selection is not overridden.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (UpdateSelectedIndexWhenAddingItem && (m_parentSelector != null) && !IsInitialScrollEffectRunning)
                    m_parentSelector.SelectedIndex = GetPivotIndex();
            }), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Animates the offset so that item index ends up centred, at offset index * threshold + 1.
        /// Negative indexes and the design surface are ignored.
        /// </summary>
        protected virtual void AnimateToItem(int index)
        {
            if (DesignerProperties.GetIsInDesignMode(this) || index < 0)
                return;

            StopOffsetAnimation();

            if (m_parentSelector != null)
            {
                if (Double.IsNaN(m_virtualOffset))
                    m_virtualOffset = 1;
                // Pins the property to the offset already reached, so the new animation starts
                // from where the list currently is.
                AnimatableOffset = m_virtualOffset;

                double dFinalPosition = ((index) * SwipeSensitivityThreshold) + 1;
                double dDeltaOffset = Math.Abs(dFinalPosition - m_virtualOffset);

                // Small distances (10 units or less), or a panel that is hidden or not loaded, get
                // an instant jump instead of an animation.
                if (IsVisible && IsLoaded && dDeltaOffset > 10)
                {
                    double aRecenterTime = RecenterTime;
                    // A recentre time of 0.05 ms or less counts as no animation.
                    if (aRecenterTime > .05)
                    {
                        m_offsetAnimation = new DoubleAnimation(dFinalPosition, new Duration(TimeSpan.FromMilliseconds(aRecenterTime)))
                        {
                            EasingFunction = new QuarticEase() { EasingMode = EasingMode.EaseInOut }
                        };
                        m_offsetAnimation.Completed += OnOffsetAnimationCompleted;
                        BeginAnimation(AnimatableOffsetProperty, m_offsetAnimation);
                        SetIsOffsetAnimationRunning(true);
                    }
                    else
                        GoToItemWithoutAnimation(index);
                }
                else
                    GoToItemWithoutAnimation(index);
            }
        }

        /// <summary>
        /// Once the animation finishes, the final value is kept as a local value and the running
        /// flag is cleared.
        /// </summary>
        protected virtual void OnOffsetAnimationCompleted(object sender, EventArgs e)
        {
            StopOffsetAnimation();
        }

        protected virtual void OnInitialScrollEffectAnimationCompleted(object sender, EventArgs e)
        {
            if ((m_parentSelector != null) && (m_parentSelector.SelectedIndex != m_nTargetIndexOnceAnimationIsOver))
            {
                int iInitialIndex = m_nTargetIndexOnceAnimationIsOver;
                if (iInitialIndex >= m_parentSelector.Items.Count)
                    iInitialIndex = m_parentSelector.Items.Count - 1;

                m_parentSelector.SelectedIndex = iInitialIndex;
            }

            StopInitialScrollEffect();
        }

        /// <summary>
        /// Freezes the offset where it currently is and drops the animation.
        /// </summary>
        protected virtual void StopOffsetAnimation()
        {
            if (m_offsetAnimation != null)
            {
                // Removing the animation makes the property fall back to its base value. The live
                // value is captured first and written back after, so the list does not jump.
                double dCurrentValue = m_virtualOffset;

                BeginAnimation(AnimatableOffsetProperty, null);
                AnimatableOffset = dCurrentValue;

                m_offsetAnimation.Completed -= OnOffsetAnimationCompleted;
                m_offsetAnimation = null;

                // Raises AnimationEnded through the property-changed callback. It does so only
                // when an animation was actually running.
                SetIsOffsetAnimationRunning(false);
            }
        }

        /// <summary>
        /// Stops and removes the initial sweep and clears its running flag. Calling it with nothing
        /// running is a no-op.
        /// </summary>
        protected virtual void StopInitialScrollEffect()
        {
            if (m_refAnimationForInitialScrollEffect != null)
            {
                // Remove also releases the storyboard's hold on AnimatableOffset, so the property
                // returns to its base value.
                m_refAnimationForInitialScrollEffect.Stop(this);
                m_refAnimationForInitialScrollEffect.Remove(this);
                m_refAnimationForInitialScrollEffect.Completed -= OnInitialScrollEffectAnimationCompleted;
                m_refAnimationForInitialScrollEffect = null;

                SetIsInitialScrollEffectRunning(false);
            }
        }

        /// <summary>
        /// Only a Surface scroll viewer has flick inertia to stop.
        /// </summary>
        protected virtual void StopFlick()
        {
            if (m_refScrollOwner != null && m_refScrollOwner is SurfaceScrollViewer)
            {
                (m_refScrollOwner as SurfaceScrollViewer).StopFlick();
            }
        }

        /// <summary>
        /// Keeps the offset from pointing past the last item after the item count changes.
        /// </summary>
        protected virtual void NormalizeOffset()
        {
            if (m_virtualOffset < 1)
            {
                if (m_refScrollOwner != null)
                    m_refScrollOwner.InvalidateScrollInfo();
            }
            else if (m_virtualOffset >= SwipeSensitivityThreshold * (GetItemsControlItemsCount() - 1))
            {
                m_virtualOffset = SwipeSensitivityThreshold * (GetItemsControlItemsCount() - 1);
                if (m_refScrollOwner != null)
                    m_refScrollOwner.InvalidateScrollInfo();
            }
        }

        #region IScrollInfo Members

        /// <summary>
        /// One viewport equals one item spacing on either axis, so the scroll owner pages one item
        /// at a time.
        /// </summary>
        public double ViewportWidth
        {
            get
            {
                return SwipeSensitivityThreshold;
            }
        }

        public double ViewportHeight
        {
            get
            {
                return SwipeSensitivityThreshold;
            }
        }

        public abstract bool CanHorizontallyScroll { get; set; }
        public abstract bool CanVerticallyScroll { get; set; }

        public abstract double ExtentHeight { get; }
        public abstract double ExtentWidth { get; }
        public abstract double HorizontalOffset { get; }
        public abstract void SetHorizontalOffset(double offset);

        public abstract double VerticalOffset { get; }
        public abstract void SetVerticalOffset(double offset);

        /// <summary>
        /// Offset at which the initial sweep ends for a given index. For example, index 2 with
        /// threshold 200 gives 400.
        /// </summary>
        public virtual double GetAbscissa(int nChildIndex)
        {
            return nChildIndex * SwipeSensitivityThreshold;
        }

        public ScrollViewer ScrollOwner
        {
            get
            {
                return m_refScrollOwner;
            }
            // Replaces the scroll owner. The watchers on the old owner are detached and disposed
            // first, so they never call back into this panel after the switch.
            set
            {
                if (m_refIsScrollingNotifier != null)
                {
                    m_refIsScrollingNotifier.ValueChanged -= OnIsScrollingPropertyChanged;
                    m_refIsScrollingNotifier.Dispose();
                    m_refIsScrollingNotifier = null;
                }
                if (m_refHorizontalOffsetNotifier != null)
                {
                    m_refHorizontalOffsetNotifier.ValueChanged -= OnAnyOffsetPropertyChanged;
                    m_refHorizontalOffsetNotifier.Dispose();
                    m_refHorizontalOffsetNotifier = null;
                }
                if (m_refVerticalOffsetNotifier != null)
                {
                    m_refVerticalOffsetNotifier.ValueChanged -= OnAnyOffsetPropertyChanged;
                    m_refVerticalOffsetNotifier.Dispose();
                    m_refVerticalOffsetNotifier = null;
                }
                // A running initial sweep is stopped when the owner changes.
                if (m_refAnimationForInitialScrollEffect != null)
                {
                    m_refAnimationForInitialScrollEffect.Stop(this);
                    m_refAnimationForInitialScrollEffect.Remove(this);
                }

                m_refScrollOwner = value;

                if (m_refScrollOwner != null)
                {
                    // Touch-specific tracking is used only with a Surface scroll viewer. It covers
                    // the IsScrolling start and stop, the offset changes for the drag test, and
                    // the deceleration.
                    if (m_refScrollOwner is SurfaceScrollViewer)
                    {
                        m_refIsScrollingNotifier = new IFWPropertyChangeNotifier(m_refScrollOwner, SurfaceScrollViewer.IsScrollingProperty);
                        m_refIsScrollingNotifier.ValueChanged += OnIsScrollingPropertyChanged;

                        m_refHorizontalOffsetNotifier = new IFWPropertyChangeNotifier(m_refScrollOwner, ScrollViewer.HorizontalOffsetProperty);
                        m_refHorizontalOffsetNotifier.ValueChanged += OnAnyOffsetPropertyChanged;

                        m_refVerticalOffsetNotifier = new IFWPropertyChangeNotifier(m_refScrollOwner, ScrollViewer.VerticalOffsetProperty);
                        m_refVerticalOffsetNotifier.ValueChanged += OnAnyOffsetPropertyChanged;

                        (m_refScrollOwner as SurfaceScrollViewer).Elasticity = new Vector(0, 0);
                        UpdatePanningDeceleration();
                    }

                    m_refScrollOwner.InvalidateScrollInfo();

                    if (m_parentSelector != null)
                    {
                        StopOffsetAnimation();
                    }
                }
                else
                {
                    InvalidateMeasure();
                    InvalidateArrange();
                }
            }
        }

        public void LineDown()
        {
        }

        public void LineLeft()
        {
        }

        public void LineRight()
        {
        }

        public void LineUp()
        {
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        public void MouseWheelDown()
        {
        }

        public void MouseWheelLeft()
        {
        }

        public void MouseWheelRight()
        {
        }

        public void MouseWheelUp()
        {
        }

        public void PageDown()
        {
        }

        public void PageLeft()
        {
        }

        public void PageRight()
        {
        }

        public void PageUp()

        {
        }

        #endregion IScrollInfo Members

        #region Velocity start animation

        /// <summary>
        /// Plays the entrance sweep. The offset starts before item 0 and eases to InitialFocusItem
        /// - 1. It requires a controllable scroll owner, a Selector and at least one item.
        /// Otherwise it does nothing.
        /// </summary>
        public virtual void StartInitialScrollEffect()
        {
            if (!(m_refScrollOwner is Interfaces.IIFWControllableScrollViewer)
                || m_parentSelector == null
                || m_parentSelector.Items == null
                || m_parentSelector.Items.Count < 1)
                return;

            // Any earlier sweep is removed first, so two storyboards never drive AnimatableOffset
            // at once.
            StopInitialScrollEffect();
            SetIsInitialScrollEffectRunning(true);

            m_refAnimationForInitialScrollEffect = new Storyboard();
            DoubleAnimationUsingKeyFrames dakf = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetProperty(dakf, new PropertyPath("AnimatableOffset"));
            Storyboard.SetTarget(dakf, this);

            // The starting point is half the visible window plus half an item before item 0. For
            // example, 5 visible items with threshold 200 gives -(6 / 2 * 200) = -600.
            var initialValue = -((GetMaxVisibleItems() + 1) / 2.0 * SwipeSensitivityThreshold);
            // InitialFocusItem is one-based and coerced to at least 1, so this index is never
            // negative.
            int InitialIndex = InitialFocusItem - 1;
            m_nTargetIndexOnceAnimationIsOver = InitialIndex;
            double target = GetAbscissa(InitialIndex);

            SplineDoubleKeyFrame sdkf1 = new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero),
                Value = initialValue,
            };
            dakf.KeyFrames.Add(sdkf1);

            SplineDoubleKeyFrame sdkf2 = new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(InitialRecenterTime)),
                KeySpline = new System.Windows.Media.Animation.KeySpline(0.25, 0, 0.25, 1),
                Value = target
            };
            dakf.KeyFrames.Add(sdkf2);

            m_refAnimationForInitialScrollEffect.Children.Add(dakf);
            m_refAnimationForInitialScrollEffect.Completed += OnInitialScrollEffectAnimationCompleted;
            // Begun as controllable, which lets StopInitialScrollEffect stop and remove it.
            m_refAnimationForInitialScrollEffect.Begin(this, true);
        }
        #endregion

        /// <summary>
        /// Gets the recommended first loaded item index, this may be more out-of-screen for preloading and cacheing purpose.
        /// </summary>
        /// <returns>The first loaded item index</returns>
        protected abstract int GetFirstLoadedItemIndex();

        /// <summary>
        /// Gets the recommended last loaded item index, this may be more out-of-screen for preloading and cacheing purpose.
        /// </summary>
        /// <returns>The last loaded item index</returns>
        protected abstract int GetLastLoadedItemIndex();

        /// <summary>
        /// Identifies the <see cref="IsOffsetAnimationRunning"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey IsOffsetAnimationRunningPropertyKey = DependencyProperty.RegisterReadOnly("IsOffsetAnimationRunning", typeof(bool), typeof(IFWVirtualizingFluidPanel), new FrameworkPropertyMetadata(false, OnIsOffsetAnimationRunningChanged));

        /// <summary>
        /// Identifies the <see cref="IsOffsetAnimationRunning"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsOffsetAnimationRunningProperty = IsOffsetAnimationRunningPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets a value indicating whether <see cref="IFWVirtualizingFluidPanel"/> is running the offset animation or not.
        /// </summary>
        public bool IsOffsetAnimationRunning
        {
            get { return (bool)GetValue(IsOffsetAnimationRunningProperty); }
        }

        /// <summary>
        /// Provides a secure method for setting the <see cref="IsOffsetAnimationRunning"/> property.  
        /// </summary>
        /// <param name="value">The new value for the property.</param>
        protected void SetIsOffsetAnimationRunning(bool value)
        {
            SetValue(IsOffsetAnimationRunningPropertyKey, value);
        }

        /// <summary>
        /// Called when the value of <see cref="IsOffsetAnimationRunning"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnIsOffsetAnimationRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldIsOffsetAnimationRunning = (bool)e.OldValue;
            var newIsOffsetAnimationRunning = source.IsOffsetAnimationRunning;

            source.OnIsOffsetAnimationRunningChanged(oldIsOffsetAnimationRunning, newIsOffsetAnimationRunning);
        }

        /// <summary>
        /// Called when the value of <see cref="IsOffsetAnimationRunning"/> property is changed.
        /// </summary>
        /// <param name="oldIsOffsetAnimationRunning">Old value of the <see cref="IsOffsetAnimationRunning"/> property.</param>
        /// <param name="newIsOffsetAnimationRunning">New value of the <see cref="IsOffsetAnimationRunning"/> property.</param>
        protected virtual void OnIsOffsetAnimationRunningChanged(bool oldIsOffsetAnimationRunning, bool newIsOffsetAnimationRunning)
        {
            if (newIsOffsetAnimationRunning)
            {
                RaiseAnimationStartedEvent();
            }
            else
            {
                RaiseAnimationEndedEvent();
            }
        }

        /// <summary>
        /// Identifies the <see cref="IsInitialScrollEffectRunning"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey IsInitialScrollEffectRunningPropertyKey = DependencyProperty.RegisterReadOnly("IsInitialScrollEffectRunning", typeof(bool), typeof(IFWVirtualizingFluidPanel), new FrameworkPropertyMetadata(false, OnIsInitialScrollEffectRunningChanged));

        /// <summary>
        /// Identifies the <see cref="IsInitialScrollEffectRunning"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInitialScrollEffectRunningProperty = IsInitialScrollEffectRunningPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets a value indicating whether <see cref="IFWVirtualizingFluidPanel"/> is running the initial scroll effect or not.
        /// </summary>
        public bool IsInitialScrollEffectRunning
        {
            get { return (bool)GetValue(IsInitialScrollEffectRunningProperty); }
        }

        /// <summary>
        /// Provides a secure method for setting the <see cref="IsInitialScrollEffectRunning"/> property.  
        /// </summary>
        /// <param name="value">The new value for the property.</param>
        protected void SetIsInitialScrollEffectRunning(bool value)
        {
            SetValue(IsInitialScrollEffectRunningPropertyKey, value);
        }

        /// <summary>
        /// Called when the value of <see cref="IsInitialScrollEffectRunning"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnIsInitialScrollEffectRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldIsInitialScrollEffectRunning = (bool)e.OldValue;
            var newIsInitialScrollEffectRunning = source.IsInitialScrollEffectRunning;

            source.OnIsInitialScrollEffectRunningChanged(oldIsInitialScrollEffectRunning, newIsInitialScrollEffectRunning);
        }

        /// <summary>
        /// Called when the value of <see cref="IsInitialScrollEffectRunning"/> property is changed.
        /// </summary>
        /// <param name="oldIsInitialScrollEffectRunning">Old value of the <see cref="IsInitialScrollEffectRunning"/> property.</param>
        /// <param name="newIsInitialScrollEffectRunning">New value of the <see cref="IsInitialScrollEffectRunning"/> property.</param>
        protected virtual void OnIsInitialScrollEffectRunningChanged(bool oldIsInitialScrollEffectRunning, bool newIsInitialScrollEffectRunning)
        {
        }

        /// <summary>
        /// Identifies the <see cref="AnimatableOffset"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimatableOffsetProperty = DependencyProperty.Register("AnimatableOffset", typeof(double), typeof(IFWVirtualizingFluidPanel), new FrameworkPropertyMetadata(1.0, OnAnimatableOffsetChanged));

        /// <summary>
        /// Gets or sets the animatable offset of <see cref="IFWVirtualizingFluidPanel"/>.
        /// </summary>
        public double AnimatableOffset
        {
            get { return (double)GetValue(AnimatableOffsetProperty); }
            set { SetValue(AnimatableOffsetProperty, value); }
        }

        /// <summary>
        /// Called when the value of <see cref="AnimatableOffset"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnAnimatableOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldAnimatableOffset = (double)e.OldValue;
            var newAnimatableOffset = source.AnimatableOffset;

            source.OnAnimatableOffsetChanged(oldAnimatableOffset, newAnimatableOffset);
        }

        /// <summary>
        /// Called when the value of <see cref="AnimatableOffset"/> property is changed.
        /// </summary>
        /// <param name="oldAnimatableOffset">Old value of the <see cref="AnimatableOffset"/> property.</param>
        /// <param name="newAnimatableOffset">New value of the <see cref="AnimatableOffset"/> property.</param>
        protected virtual void OnAnimatableOffsetChanged(double oldAnimatableOffset, double newAnimatableOffset)
        {
            // The layout code reads this field rather than the property.
            m_virtualOffset = newAnimatableOffset;

            if (m_refScrollOwner != null)
            {
                m_refScrollOwner.InvalidateScrollInfo();
            }

            InvalidateMeasure();
            InvalidateArrange();
        }

        public double RecenterTime
        {
            get { return (double)GetValue(RecenterTimeProperty); }
            set { SetValue(RecenterTimeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for RecenterTime.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RecenterTimeProperty =
            DependencyProperty.Register("RecenterTime", typeof(double), typeof(IFWVirtualizingFluidPanel), new FrameworkPropertyMetadata(c_dRECENTER_TIME_IN_MILLISECONDS));

        public double AddItemTime
        {
            get { return (double)GetValue(AddItemTimeProperty); }
            set { SetValue(AddItemTimeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AddItemTime.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AddItemTimeProperty =
            DependencyProperty.Register("AddItemTime", typeof(double), typeof(IFWVirtualizingFluidPanel), new FrameworkPropertyMetadata(c_dADD_ITEM_TIME_IN_MILLISECONDS));

        public double SwipeSensitivityThreshold
        {
            get { return (double)GetValue(SwipeSensitivityThresholdProperty); }
            set { SetValue(SwipeSensitivityThresholdProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SwipeSensitivityThreshold.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SwipeSensitivityThresholdProperty =
            DependencyProperty.Register("SwipeSensitivityThreshold", typeof(double), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(c_dSWIPE_SENSITIVITY_THRESHOLD, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public bool InitialScrollEffect
        {
            get { return (bool)GetValue(InitialScrollEffectProperty); }
            set { SetValue(InitialScrollEffectProperty, value); }
        }

        // Using a DependencyProperty as the backing store for InitialScrollEffect.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InitialScrollEffectProperty =
            DependencyProperty.Register("InitialScrollEffect", typeof(bool), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(c_bINITIAL_SCROLL_EFFECT, OnInitialScrollEffectChanged));

        /// <summary>
        /// Called when the value of <see cref="InitialScrollEffect"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnInitialScrollEffectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldInitialScrollEffect = (bool)e.OldValue;
            var newInitialScrollEffect = source.InitialScrollEffect;

            source.OnInitialScrollEffectChanged(oldInitialScrollEffect, newInitialScrollEffect);
        }

        /// <summary>
        /// Called when the value of <see cref="InitialScrollEffect"/> property is changed.
        /// </summary>
        /// <param name="oldInitialScrollEffect">Old value of the <see cref="InitialScrollEffect"/> property.</param>
        /// <param name="newInitialScrollEffect">New value of the <see cref="InitialScrollEffect"/> property.</param>
        protected virtual void OnInitialScrollEffectChanged(bool oldInitialScrollEffect, bool newInitialScrollEffect)
        {
        }

        public int InitialFocusItem
        {
            get { return (int)GetValue(InitialFocusItemProperty); }
            set { SetValue(InitialFocusItemProperty, value); }
        }

        // Using a DependencyProperty as the backing store for InitialFocusItem.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InitialFocusItemProperty =
            DependencyProperty.Register("InitialFocusItem", typeof(int), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(c_nINITIAL_FOCUS_ITEM, OnInitialFocusItemChanged, CoerceInitialFocusItem));

        /// <summary>
        /// Called when the value of <see cref="InitialFocusItem"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnInitialFocusItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldInitialFocusItem = (int)e.OldValue;
            var newInitialFocusItem = source.InitialFocusItem;

            source.OnInitialFocusItemChanged(oldInitialFocusItem, newInitialFocusItem);
        }

        /// <summary>
        /// Called when the value of <see cref="InitialFocusItem"/> property is changed.
        /// </summary>
        /// <param name="oldInitialFocusItem">Old value of the <see cref="InitialFocusItem"/> property.</param>
        /// <param name="newInitialFocusItem">New value of the <see cref="InitialFocusItem"/> property.</param>
        protected virtual void OnInitialFocusItemChanged(int oldInitialFocusItem, int newInitialFocusItem)
        {
            // Each change of the target restarts the initial sweep toward the new item.
            StartInitialScrollEffect();
        }

        /// <summary>
        /// Coerces the value of <see cref="InitialFocusItem"/> property when its value is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="value">The new value of the property, prior to any coercion attempt.</param>
        private static object CoerceInitialFocusItem(DependencyObject d, object value)
        {
            var initialFocusItem = (int)value;

            if (initialFocusItem <= 0)
                return 1;
            else
                return initialFocusItem;
        }

        public double InitialRecenterTime
        {
            get { return (double)GetValue(InitialRecenterTimeProperty); }
            set { SetValue(InitialRecenterTimeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for InitialRecenterTime.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InitialRecenterTimeProperty =
            DependencyProperty.Register("InitialRecenterTime", typeof(double), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(c_dINITIAL_RECENTER_TIME_IN_MILLISECONDS, OnInitialRecenterTimeChanged));

        /// <summary>
        /// Called when the value of <see cref="InitialRecenterTime"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnInitialRecenterTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldInitialRecenterTime = (double)e.OldValue;
            var newInitialRecenterTime = source.InitialRecenterTime;

            source.OnInitialRecenterTimeChanged(oldInitialRecenterTime, newInitialRecenterTime);
        }

        /// <summary>
        /// Called when the value of <see cref="InitialRecenterTime"/> property is changed.
        /// </summary>
        /// <param name="oldInitialRecenterTime">Old value of the <see cref="InitialRecenterTime"/> property.</param>
        /// <param name="newInitialRecenterTime">New value of the <see cref="InitialRecenterTime"/> property.</param>
        protected virtual void OnInitialRecenterTimeChanged(double oldInitialRecenterTime, double newInitialRecenterTime)
        {
        }

        public bool UpdateSelectedIndexWhenAddingItem
        {
            get { return (bool)GetValue(UpdateSelectedIndexWhenAddingItemProperty); }
            set { SetValue(UpdateSelectedIndexWhenAddingItemProperty, value); }
        }

        // Using a DependencyProperty as the backing store for UpdateSelectedIndexWhenAddingItem.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UpdateSelectedIndexWhenAddingItemProperty =
            DependencyProperty.Register("UpdateSelectedIndexWhenAddingItem", typeof(bool), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(true));

        public bool OrientItemsToPathDirection
        {
            get { return (bool)GetValue(OrientItemsToPathDirectionProperty); }
            set { SetValue(OrientItemsToPathDirectionProperty, value); }
        }

        // Using a DependencyProperty as the backing store for OrientItemsToPathDirection.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OrientItemsToPathDirectionProperty =
            DependencyProperty.Register("OrientItemsToPathDirection", typeof(bool), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(c_bORIENT_ITEMS_TO_PATH_DIRECTION,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                OnOrientItemsToPathDirectionChanged));

        /// <summary>
        /// Called when the value of <see cref="OrientItemsToPathDirection"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnOrientItemsToPathDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldOrientItemsToPathDirection = (bool)e.OldValue;
            var newOrientItemsToPathDirection = source.OrientItemsToPathDirection;

            source.OnOrientItemsToPathDirectionChanged(oldOrientItemsToPathDirection, newOrientItemsToPathDirection);
        }

        /// <summary>
        /// Called when the value of <see cref="OrientItemsToPathDirection"/> property is changed.
        /// </summary>
        /// <param name="oldOrientItemsToPathDirection">Old value of the <see cref="OrientItemsToPathDirection"/> property.</param>
        /// <param name="newOrientItemsToPathDirection">New value of the <see cref="OrientItemsToPathDirection"/> property.</param>
        protected virtual void OnOrientItemsToPathDirectionChanged(bool oldOrientItemsToPathDirection, bool newOrientItemsToPathDirection)
        {
        }

        public HorizontalAlignment ItemHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(ItemHorizontalAlignmentProperty); }
            set { SetValue(ItemHorizontalAlignmentProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ItemHorizontalAlignment.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemHorizontalAlignmentProperty =
            DependencyProperty.Register("ItemHorizontalAlignment", typeof(HorizontalAlignment), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(c_dITEM_HORIZONTAL_ALIGNMENT,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                OnItemHorizontalAlignmentChanged));

        /// <summary>
        /// Called when the value of <see cref="ItemHorizontalAlignment"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnItemHorizontalAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldItemHorizontalAlignment = (HorizontalAlignment)e.OldValue;
            var newItemHorizontalAlignment = source.ItemHorizontalAlignment;

            source.OnItemHorizontalAlignmentChanged(oldItemHorizontalAlignment, newItemHorizontalAlignment);
        }

        /// <summary>
        /// Called when the value of <see cref="ItemHorizontalAlignment"/> property is changed.
        /// </summary>
        /// <param name="oldItemHorizontalAlignment">Old value of the <see cref="ItemHorizontalAlignment"/> property.</param>
        /// <param name="newItemHorizontalAlignment">New value of the <see cref="ItemHorizontalAlignment"/> property.</param>
        protected virtual void OnItemHorizontalAlignmentChanged(HorizontalAlignment oldItemHorizontalAlignment, HorizontalAlignment newItemHorizontalAlignment)
        {
        }

        public VerticalAlignment ItemVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(ItemVerticalAlignmentProperty); }
            set { SetValue(ItemVerticalAlignmentProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ItemVerticalAlignment.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemVerticalAlignmentProperty =
            DependencyProperty.Register("ItemVerticalAlignment", typeof(VerticalAlignment), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(c_dITEM_VERTICAL_ALIGNMENT,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                OnItemVerticalAlignmentChanged));

        /// <summary>
        /// Called when the value of <see cref="ItemVerticalAlignment"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnItemVerticalAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldItemVerticalAlignment = (VerticalAlignment)e.OldValue;
            var newItemVerticalAlignment = source.ItemVerticalAlignment;

            source.OnItemVerticalAlignmentChanged(oldItemVerticalAlignment, newItemVerticalAlignment);
        }

        /// <summary>
        /// Called when the value of <see cref="ItemVerticalAlignment"/> property is changed.
        /// </summary>
        /// <param name="oldItemVerticalAlignment">Old value of the <see cref="ItemVerticalAlignment"/> property.</param>
        /// <param name="newItemVerticalAlignment">New value of the <see cref="ItemVerticalAlignment"/> property.</param>
        protected virtual void OnItemVerticalAlignmentChanged(VerticalAlignment oldItemVerticalAlignment, VerticalAlignment newItemVerticalAlignment)
        {
        }

        public bool AnimateWhenSelectedItemChanged
        {
            get { return (bool)GetValue(AnimateWhenSelectedItemChangedProperty); }
            set { SetValue(AnimateWhenSelectedItemChangedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AnimateWhenSelectedItemChanged.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AnimateWhenSelectedItemChangedProperty =
            DependencyProperty.Register("AnimateWhenSelectedItemChanged", typeof(bool), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(true, OnAnimateWhenSelectedItemChangedChanged));

        /// <summary>
        /// Called when the value of <see cref="AnimateWhenSelectedItemChanged"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnAnimateWhenSelectedItemChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldAnimateWhenSelectedItemChanged = (bool)e.OldValue;
            var newAnimateWhenSelectedItemChanged = source.AnimateWhenSelectedItemChanged;

            source.OnAnimateWhenSelectedItemChangedChanged(oldAnimateWhenSelectedItemChanged, newAnimateWhenSelectedItemChanged);
        }

        /// <summary>
        /// Called when the value of <see cref="AnimateWhenSelectedItemChanged"/> property is changed.
        /// </summary>
        /// <param name="oldAnimateWhenSelectedItemChanged">Old value of the <see cref="AnimateWhenSelectedItemChanged"/> property.</param>
        /// <param name="newAnimateWhenSelectedItemChanged">New value of the <see cref="AnimateWhenSelectedItemChanged"/> property.</param>
        protected virtual void OnAnimateWhenSelectedItemChangedChanged(bool oldAnimateWhenSelectedItemChanged, bool newAnimateWhenSelectedItemChanged)
        {
        }

        public double SoftMoveSpeed
        {
            get { return (double)GetValue(SoftMoveSpeedProperty); }
            set { SetValue(SoftMoveSpeedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SoftMoveSpeed.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SoftMoveSpeedProperty =
            DependencyProperty.Register("SoftMoveSpeed", typeof(double), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(c_dSOFT_MOVE_SPEED, OnSoftMoveSpeedChanged, CoerceSoftMoveSpeed));

        /// <summary>
        /// Called when the value of <see cref="SoftMoveSpeed"/> property is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnSoftMoveSpeedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var oldSoftMoveSpeed = (double)e.OldValue;
            var newSoftMoveSpeed = source.SoftMoveSpeed;

            source.OnSoftMoveSpeedChanged(oldSoftMoveSpeed, newSoftMoveSpeed);
        }

        /// <summary>
        /// Called when the value of <see cref="SoftMoveSpeed"/> property is changed.
        /// </summary>
        /// <param name="oldSoftMoveSpeed">Old value of the <see cref="SoftMoveSpeed"/> property.</param>
        /// <param name="newSoftMoveSpeed">New value of the <see cref="SoftMoveSpeed"/> property.</param>
        protected virtual void OnSoftMoveSpeedChanged(double oldSoftMoveSpeed, double newSoftMoveSpeed)
        {
            UpdatePanningDeceleration();
        }

        /// <summary>
        /// Coerces the value of <see cref="SoftMoveSpeed"/> property when its value is changed.
        /// </summary>
        /// <param name="d">The property that changed.</param>
        /// <param name="value">The new value of the property, prior to any coercion attempt.</param>
        private static object CoerceSoftMoveSpeed(DependencyObject d, object value)
        {
            var source = (IFWVirtualizingFluidPanel)d;
            var softMoveSpeed = (double)value;

            if (softMoveSpeed >= 0 && softMoveSpeed <= 1)
            {
                return softMoveSpeed;
            }
            else
            {
                return source.SoftMoveSpeed;
            }
        }

        /// <summary>
        /// Angle in degrees applied to the container's RotateTransform on each arrange pass.
        /// </summary>
        public static double GetItemAngle(DependencyObject d)
        {
            return (double)d.GetValue(ItemAngleProperty);
        }

        public static void SetItemAngle(DependencyObject d, double value)
        {
            d.SetValue(ItemAngleProperty, value);
        }

        public static readonly DependencyProperty ItemAngleProperty =
            DependencyProperty.RegisterAttached("ItemAngle", typeof(double), typeof(IFWVirtualizingFluidPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        #region AnimationStarted Event

        /// <summary>
        /// Identifies the <see cref="AnimationStarted"/> routed event.
        /// </summary>
        public static readonly RoutedEvent AnimationStartedEvent = EventManager.RegisterRoutedEvent("AnimationStarted",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWVirtualizingFluidPanel));

        /// <summary>
        /// Occurs when the offset animation is started.
        /// </summary>
        public event RoutedEventHandler AnimationStarted
        {
            add
            {
                AddHandler(AnimationStartedEvent, value);
            }
            remove
            {
                RemoveHandler(AnimationStartedEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="AnimationStarted"/> routed event.
        /// </summary>
        protected RoutedEventArgs RaiseAnimationStartedEvent()
        {
            return (RaiseAnimationStartedEvent(this));
        }

        /// <summary>
        /// Raises the <see cref="AnimationStarted"/> routed event.
        /// </summary>
        internal static RoutedEventArgs RaiseAnimationStartedEvent(DependencyObject target)
        {
            // A null target raises nothing and returns null.
            if (target == null)
            {
                return null;
            }

            var routedEventArgs = new RoutedEventArgs() { RoutedEvent = IFWVirtualizingFluidPanel.AnimationStartedEvent };

            Events.IFWRoutedEventHelper.RaiseEvent(target, routedEventArgs);

            return routedEventArgs;
        }

        #endregion AnimationStarted

        #region AnimationEnded Event

        /// <summary>
        /// Identifies the <see cref="AnimationEnded"/> routed event.
        /// </summary>
        public static readonly RoutedEvent AnimationEndedEvent = EventManager.RegisterRoutedEvent("AnimationEnded",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWVirtualizingFluidPanel));

        /// <summary>
        /// Occurs when the offset animation is ended.
        /// </summary>
        public event RoutedEventHandler AnimationEnded
        {
            add
            {
                AddHandler(AnimationEndedEvent, value);
            }
            remove
            {
                RemoveHandler(AnimationEndedEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="AnimationEnded"/> routed event.
        /// </summary>
        protected RoutedEventArgs RaiseAnimationEndedEvent()
        {
            return (RaiseAnimationEndedEvent(this));
        }

        /// <summary>
        /// Raises the <see cref="AnimationEnded"/> routed event.
        /// </summary>
        internal static RoutedEventArgs RaiseAnimationEndedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var routedEventArgs = new RoutedEventArgs() { RoutedEvent = IFWVirtualizingFluidPanel.AnimationEndedEvent };

            Events.IFWRoutedEventHelper.RaiseEvent(target, routedEventArgs);

            return routedEventArgs;
        }

        #endregion AnimationEnded
    }
}
