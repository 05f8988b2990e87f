/*
 * Lays out the children of a Selector's items host as a wheel: the child nearest the current
 * offset is centred and the others are stacked before and after it, wrapping around when Loop is
 * set. One scroll position, m_virtualOffset, measured in AverageItemSize units per child and
 * shifted by 1, drives the arrange pass, the pivot index and the offsets reported to the owning
 * ScrollViewer. A selection change in the owning Selector animates the AnimatableOffset dependency
 * property toward the selected slot, and each animated value is wrapped back into m_virtualOffset
 * before arranging again. When a touch manipulation on the ScrollViewer ends, the child at the
 * centre becomes the new selection. OnLoaded must find the Selector before any of this selection
 * syncing runs, and OnUnloaded detaches it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SellaNex.Layouts
{
    /// <summary>
    /// Implements IScrollInfo, so an owning ScrollViewer reads extent, viewport and offsets from
    /// this panel and sends offset changes to it through SetVerticalOffset and SetHorizontalOffset.
    /// </summary>
    public class IFWWheelListPanel : Panel, IScrollInfo
    {
        #region Fields

        /// <summary>
        /// Animation target for selection changes; each new value is wrapped into m_virtualOffset
        /// by OnAnimatableOffsetChanged. The default 1.0 matches the initial field value, which
        /// centres child 0.
        /// </summary>
        public static readonly DependencyProperty AnimatableOffsetProperty = DependencyProperty.Register(
            "AnimatableOffset",
            typeof(double),
            typeof(IFWWheelListPanel),
            new FrameworkPropertyMetadata(1.0, OnAnimatableOffsetChanged));

        /// <summary>
        /// The metadata sets no layout flags, so changing orientation only invalidates the owner's
        /// scroll info through the callback.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(Orientation),
            typeof(IFWWheelListPanel),
            new FrameworkPropertyMetadata(
                Orientation.Vertical,
                OnOrientationChanged));

        /// <summary>
        /// Length of one slot in offset units; offsets, extents, the viewport and pivot math are
        /// all multiples of it. Changing it forces a new measure.
        /// </summary>
        public static readonly DependencyProperty AverageItemSizeProperty = DependencyProperty.Register(
            "AverageItemSize",
            typeof(double),
            typeof(IFWWheelListPanel),
            new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Applied only to animations longer than 0.1 s; null leaves the animation linear.
        /// </summary>
        public static readonly DependencyProperty AnimationEasingProperty = DependencyProperty.Register(
            "AnimationEasing",
            typeof(IEasingFunction),
            typeof(IFWWheelListPanel),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Offset units per second, used only when AnimationDuration is NaN; with the defaults a
        /// one-slot move of 30 units takes 30 / 50 = 0.6 s.
        /// </summary>
        public static readonly DependencyProperty AnimationSpeedProperty = DependencyProperty.Register(
            "AnimationSpeed",
            typeof(double),
            typeof(IFWWheelListPanel),
            new FrameworkPropertyMetadata(50.0));

        /// <summary>
        /// Fixed animation length in milliseconds; the NaN default makes the length depend on
        /// distance and AnimationSpeed instead.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register(
            "AnimationDuration",
            typeof(double),
            typeof(IFWWheelListPanel),
            new FrameworkPropertyMetadata(Double.NaN));

        /// <summary>
        /// When true, offsets wrap and children are arranged around the pivot in both directions;
        /// when false, the vertical path places them in index order and NormalizeOffset clamps the
        /// offset.
        /// </summary>
        public static readonly DependencyProperty LoopProperty = DependencyProperty.Register(
            "Loop",
            typeof(bool),
            typeof(IFWWheelListPanel),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure));

        protected ScrollViewer m_scrollOwner;
        /// <summary>
        /// Current position: 1.0 + k * AverageItemSize centres child k. It is written by the
        /// AnimatableOffset callback and directly by the IScrollInfo setters, so it can differ from
        /// AnimatableOffset.
        /// </summary>
        protected double m_virtualOffset;
        protected Selector m_parentSelector;
        protected DoubleAnimation m_offsetAnimation;
        /// <summary>
        /// Offset kept after the previous NormalizeOffset call; the initial -1 counts as "at the
        /// start" for the non-looping upper clamp.
        /// </summary>
        private double m_lastVirtualOffset = -1;

        #endregion

        #region Dependency properties

        public double AnimatableOffset
        {
            get { return (double)GetValue(AnimatableOffsetProperty); }
            set { SetValue(AnimatableOffsetProperty, value); }
        }

        /// <summary>
        /// Static callback required by the metadata; it forwards to the virtual instance method so
        /// derived panels can override the reaction.
        /// </summary>
        private static void OnAnimatableOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWWheelListPanel panel = (IFWWheelListPanel)d;
            double oldOffset = (double)e.OldValue;
            double newOffset = panel.AnimatableOffset;

            panel.OnAnimatableOffsetChanged(oldOffset, newOffset);
        }

        protected virtual void OnAnimatableOffsetChanged(double oldAnimatableOffset, double newAnimatableOffset)
        {
            // Wraps into [0, N * size). With 5 children of size 30, 151 becomes (151 + 150) % 150
            // = 1 and -29 becomes 121. With no children the divisor is 0 and the result is NaN,
            // which GetPivotIndex and OnSelectionChanged later replace.
            m_virtualOffset = (newAnimatableOffset + VisualChildrenCount * AverageItemSize) % (VisualChildrenCount * AverageItemSize);

            if (m_scrollOwner != null)
                m_scrollOwner.InvalidateScrollInfo();

            // Only arrange is invalidated because MeasureOverride does not depend on the offset.
            InvalidateArrange();
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWWheelListPanel panel = (IFWWheelListPanel)d;
            Orientation oldOrientation = (Orientation)e.OldValue;
            Orientation newOrientation = panel.Orientation;

            panel.OnOrientationChanged(oldOrientation, newOrientation);
        }

        protected virtual void OnOrientationChanged(Orientation oldOrientation, Orientation newOrientation)
        {
            if (m_scrollOwner != null)
                m_scrollOwner.InvalidateScrollInfo();
        }

        public double AverageItemSize
        {
            get { return (double)GetValue(AverageItemSizeProperty); }
            set { SetValue(AverageItemSizeProperty, value); }
        }

        public IEasingFunction AnimationEasing
        {
            get { return (IEasingFunction)GetValue(AnimationEasingProperty); }
            set { SetValue(AnimationEasingProperty, value); }
        }

        public double AnimationSpeed
        {
            get { return (double)GetValue(AnimationSpeedProperty); }
            set { SetValue(AnimationSpeedProperty, value); }
        }

        public double AnimationDuration
        {
            get { return (double)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public bool Loop
        {
            get { return (bool)GetValue(LoopProperty); }
            set { SetValue(LoopProperty, value); }
        }

        #endregion
        #region Constructors

        public IFWWheelListPanel()
        {
            // In the designer no events are attached, so selection syncing and animations do not
            // run there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Loaded += OnLoaded;
                Unloaded += OnUnloaded;
                IsVisibleChanged += OnVisibilityChanged;
            }

            // Starts on the same value as the AnimatableOffset default, which centres child 0.
            m_virtualOffset = 1.0;
        }

        #endregion

        #region Panel methods

        /// <summary>
        /// The pivot child is centred and shifted by the fractional distance between the offset and
        /// its slot. The other children are then stacked outward from it, before-children ending
        /// where the next one starts and after-children starting where the previous one ends.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (VisualChildrenCount > 0)
            {
                if (Orientation == Orientation.Vertical)
                {
                    double elementY = 0.0;

                    double y = 0.0;

                    var pivotIndex = GetPivotIndex();
                    // Détermination de l'élement qui sera à mi-hauteur
                    UIElement pivotElement = GetVisualChild(pivotIndex) as UIElement;

                    if (pivotElement != null)
                    {
                        // A gap of more than one slot means the offset is near the wrap point.
                        // With 5 children of size 30 and offset 149, the pivot is 0 and 149 - 1 -
                        // 0 = 148, so a full turn of 150 is subtracted to give -2. That places
                        // child 0 2/30 of its height below centre, not almost a full turn away.
                        if (System.Math.Abs(m_virtualOffset - 1.0 - pivotIndex * AverageItemSize) > AverageItemSize)
                        {
                            elementY = (finalSize.Height - pivotElement.DesiredSize.Height) / 2.0 - ((m_virtualOffset - 1.0 - pivotIndex * AverageItemSize - AverageItemSize * VisualChildrenCount) / AverageItemSize) * pivotElement.DesiredSize.Height;
                        }
                        else
                        {
                            // Example: offset 46 with size 30 gives pivot 2 and 45 - 60 = -15, so
                            // child 2 sits half its height below centre, halfway between children
                            // 1 and 2.
                            elementY = (finalSize.Height - pivotElement.DesiredSize.Height) / 2.0 - ((m_virtualOffset - 1.0 - pivotIndex * AverageItemSize) / AverageItemSize) * pivotElement.DesiredSize.Height;
                        }
                        pivotElement.Arrange(new Rect(0, elementY, finalSize.Width, pivotElement.DesiredSize.Height));
                        // y tracks the top edge for the next child after the pivot, while elementY
                        // stays at the pivot's top for children placed before it.
                        y = elementY + pivotElement.DesiredSize.Height;
                    }

                    if (Loop)
                    {
                        // Start one step on each side of the pivot, wrapping, so each iteration
                        // places one child above and one below.
                        int beforeIndex = (VisualChildrenCount + pivotIndex - 1) % VisualChildrenCount;
                        int afterIndex = (pivotIndex + 1) % VisualChildrenCount;

                        // On place les éléments qui vont devant
                        for (; beforeIndex != afterIndex; beforeIndex = (VisualChildrenCount + beforeIndex - 1) % VisualChildrenCount, afterIndex = (afterIndex + 1) % VisualChildrenCount)
                        {
                            // On commence par placer les éléments en remontant vers le début
                            UIElement beforeElement = GetVisualChild(beforeIndex) as UIElement;
                            UIElement afterElement = GetVisualChild(afterIndex) as UIElement;

                            if (beforeElement != null)
                            {
                                elementY -= beforeElement.DesiredSize.Height;
                                beforeElement.Arrange(new Rect(0, elementY, finalSize.Width, beforeElement.DesiredSize.Height));
                            }

                            if (afterElement != null)
                            {
                                afterElement.Arrange(new Rect(0, y, finalSize.Width, afterElement.DesiredSize.Height));
                                y += afterElement.DesiredSize.Height;
                            }

                            // Stops once the two walks have crossed. With 5 children and pivot 0,
                            // it places 4 and 1, then 3 and 2, and then 3 == (2 + 1) % 5 ends the
                            // loop.
                            if (beforeIndex == (afterIndex + 1) % VisualChildrenCount)
                                break;
                        }

                        // With an even count the walks meet on one leftover child opposite the
                        // pivot, which goes after the others. With 4 children and pivot 0,
                        // children 3 and 1 are placed, then both indices become 2 and child 2 goes
                        // below. With one child the condition is false and only the pivot is
                        // shown.
                        if (beforeIndex == afterIndex && VisualChildrenCount > 1)
                        {
                            UIElement element = GetVisualChild(afterIndex) as UIElement;

                            if (element != null)
                                element.Arrange(new Rect(0, y, finalSize.Width, element.DesiredSize.Height));
                        }
                    }
                    else
                    {
                        // On place les éléments qui vont devant
                        for (int i = pivotIndex - 1; i >= 0; i--)
                        {
                            UIElement prevElement = GetVisualChild(i) as UIElement;

                            if (prevElement != null)
                            {
                                // Without Loop, children before the pivot stack upward in
                                // descending index order, so pivot - 1 sits directly above the
                                // pivot.
                                elementY -= prevElement.DesiredSize.Height;
                                prevElement.Arrange(new Rect(0, elementY, finalSize.Width, prevElement.DesiredSize.Height));
                            }
                        }

                        // On place les éléments qui vont derrière
                        for (int i = pivotIndex + 1; i < VisualChildrenCount; i++)
                        {
                            // Children after the pivot follow below in ascending index order;
                            // nothing wraps.
                            UIElement element = GetVisualChild(i) as UIElement;
                            if (element != null)
                            {
                                element.Arrange(new Rect(0, y, finalSize.Width, element.DesiredSize.Height));
                                y += element.DesiredSize.Height;
                            }
                        }
                    }
                }
                else
                {
                    // Horizontal counterpart of the vertical path, using widths and x positions.
                    // It does not check Loop, so children are always arranged around the pivot in
                    // wrap-around order.
                    double elementX = 0.0;

                    double x = 0.0;

                    var pivotIndex = GetPivotIndex();
                    // Détermination de l'élement qui sera à mi-largeur
                    UIElement pivotElement = GetVisualChild(pivotIndex) as UIElement;

                    if (pivotElement != null)
                    {
                        if (System.Math.Abs(m_virtualOffset - 1.0 - pivotIndex * AverageItemSize) > AverageItemSize)
                        {
                            elementX = (finalSize.Width - pivotElement.DesiredSize.Width) / 2.0 - ((m_virtualOffset - 1.0 - pivotIndex * AverageItemSize - AverageItemSize * VisualChildrenCount) / AverageItemSize) * pivotElement.DesiredSize.Width;
                        }
                        else
                        {
                            elementX = (finalSize.Width - pivotElement.DesiredSize.Width) / 2.0 - ((m_virtualOffset - 1.0 - pivotIndex * AverageItemSize) / AverageItemSize) * pivotElement.DesiredSize.Width;
                        }
                        pivotElement.Arrange(new Rect(elementX, 0, pivotElement.DesiredSize.Width, finalSize.Height));
                        x = elementX + pivotElement.DesiredSize.Width;
                    }


                    // Same stepping and crossing rules as the vertical looping case, applied to
                    // left and right neighbours.
                    int beforeIndex = (VisualChildrenCount + pivotIndex - 1) % VisualChildrenCount;
                    int afterIndex = (pivotIndex + 1) % VisualChildrenCount;

                    // On place les éléments qui vont devant
                    for (; beforeIndex != afterIndex; beforeIndex = (VisualChildrenCount + beforeIndex - 1) % VisualChildrenCount, afterIndex = (afterIndex + 1) % VisualChildrenCount)
                    {
                        // On commence par placer les éléments en remontant vers le début
                        UIElement beforeElement = GetVisualChild(beforeIndex) as UIElement;
                        UIElement afterElement = GetVisualChild(afterIndex) as UIElement;

                        if (beforeElement != null)
                        {
                            elementX -= beforeElement.DesiredSize.Width;
                            beforeElement.Arrange(new Rect(elementX, 0, beforeElement.DesiredSize.Width, finalSize.Height));
                        }

                        if (afterElement != null)
                        {
                            afterElement.Arrange(new Rect(x, 0, afterElement.DesiredSize.Width, finalSize.Height));
                            x += afterElement.DesiredSize.Width;
                        }

                        if (beforeIndex == (afterIndex + 1) % VisualChildrenCount)
                            break;
                    }

                    if (beforeIndex == afterIndex && VisualChildrenCount > 1)
                    {
                        UIElement element = GetVisualChild(afterIndex) as UIElement;

                        if (element != null)
                            element.Arrange(new Rect(x, 0, element.DesiredSize.Width, finalSize.Height));
                    }
                }
            }

            // The panel always takes the full final size; children placed outside it are still
            // arranged.
            return finalSize;
        }

        /// <summary>
        /// Each child is measured without a limit along the stacking axis. The panel asks for half
        /// the summed length, capped by the available size; across the axis it asks for the largest
        /// child. Five children 30 high give a desired height of 75.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size measureSize = new Size();

            if (Orientation == Orientation.Vertical)
            {
                Size elementSize = new Size(availableSize.Width, Double.PositiveInfinity);

                foreach (UIElement element in Children)
                {
                    if (element != null)
                    {
                        element.Measure(elementSize);
                        measureSize.Height += element.DesiredSize.Height;
                        measureSize.Width = Math.Max(element.DesiredSize.Width, measureSize.Width);
                    }
                }

                measureSize.Width = Math.Min(availableSize.Width, measureSize.Width);
                // Only half the total is requested along the axis, since the wheel shows a window
                // around the centred child rather than every child.
                measureSize.Height = Math.Min(availableSize.Height, measureSize.Height / 2.0);
            }
            else
            {
                Size elementSize = new Size(Double.PositiveInfinity, availableSize.Height);

                foreach (UIElement element in Children)
                {
                    if (element != null)
                    {
                        element.Measure(elementSize);
                        measureSize.Width += element.DesiredSize.Width;
                        measureSize.Height = Math.Max(element.DesiredSize.Height, measureSize.Height);
                    }
                }

                measureSize.Width = Math.Min(availableSize.Width, measureSize.Width / 2.0);
                measureSize.Height = Math.Min(availableSize.Height, measureSize.Height);
            }

            return measureSize;
        }

        #endregion

        #region Events handlers

        /// <summary>
        /// Acts only when the panel is the items host of an ItemsControl, because the owner found
        /// there supplies the selection the wheel follows.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (IsItemsHost && !DesignerProperties.GetIsInDesignMode(this))
            {
                // The owner must be a Selector; otherwise no selection syncing happens and the
                // wheel moves only through scrolling.
                m_parentSelector = ItemsControl.GetItemsOwner(this) as Selector;

                if (m_parentSelector != null)
                {
                    // Subscribed before the code below may set SelectedIndex, so that assignment
                    // can already go through OnSelectionChanged.
                    m_parentSelector.SelectionChanged += OnSelectionChanged;

                    if (m_parentSelector.SelectedIndex >= 0)
                    {
                        // Jumps without animation. This value has no +1 shift: index 2 with size
                        // 30 gives 60, which GetPivotIndex still maps to child 2 ((59 + 15) / 30
                        // floors to 2), one unit from exact centre.
                        AnimatableOffset = m_parentSelector.SelectedIndex * AverageItemSize;
                    }
                    else
                    {
                        // With nothing selected, the first item is selected, so the wheel never
                        // rests on an empty selection.
                        m_parentSelector.SelectedIndex = 0;

                        if (ScrollOwner != null)
                            ScrollOwner.ScrollToHome();
                    }
                }

                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();

                // Runs a layout pass at once so the first frame shows the synced position.
                UpdateLayout();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Ends any running animation first so the stored offset keeps the displayed
                // position.
                StopOffsetAnimation();

                if (m_parentSelector != null)
                {
                    // Detaching here lets a later OnLoaded subscribe again without doubling the
                    // handler.
                    m_parentSelector.SelectionChanged -= OnSelectionChanged;
                    m_parentSelector = null;
                }
            }
        }

        /// <summary>
        /// On becoming visible the offset is resynced from the selection, because
        /// OnSelectionChanged jumps without animation while the panel is hidden.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (m_parentSelector != null)
                {
                    if (m_parentSelector.SelectedIndex >= 0)
                    {
                        AnimatableOffset = m_parentSelector.SelectedIndex * AverageItemSize;
                    }
                    else
                    {
                        m_parentSelector.SelectedIndex = 0;
                    }
                }

                // When there is an owner, invalidating its scroll info leads to a new layout;
                // otherwise layout is forced directly.
                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();
                else
                    UpdateLayout();
            }
        }

        /// <summary>
        /// Moves the wheel to the newly selected child: animated when visible and far enough away,
        /// otherwise by setting the offset at once.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // A running animation is stopped first, so the new animation starts from where the
                // wheel actually is.
                StopOffsetAnimation();

                // Deselection (index -1) and changes that add nothing are ignored; this includes
                // the -1 step in OnScrollOwnerManipulationCompleted.
                if (m_parentSelector.SelectedIndex < 0 || e.AddedItems.Count == 0)
                    return;

                if (m_parentSelector != null)
                {
                    // The offset becomes NaN when it was computed with no children; 1.0 restarts
                    // at child 0.
                    if (double.IsNaN(m_virtualOffset))
                        m_virtualOffset = 1.0;

                    // Pins the property to the current position so the animation starts from it
                    // and not from an older base value.
                    AnimatableOffset = m_virtualOffset;

                    double newOffset = m_parentSelector.SelectedIndex * AverageItemSize;

                    if (IsVisible)
                    {
                        // With Loop, picks the shorter way around. With 5 children of size 30 at
                        // offset 121 (child 4), selecting 0 gives 0 - 121 < -75, so the target is
                        // 151, one slot forward, and the callback wraps it to 1. From 1, selecting
                        // 4 gives 119 > 75, so the target is 120 - 149 = -29, which wraps to 121.
                        if ((newOffset - m_virtualOffset) < -VisualChildrenCount * AverageItemSize / 2.0 && Loop)
                            newOffset += VisualChildrenCount * AverageItemSize + 1; // On compense l'offset du départ
                        else if ((newOffset - m_virtualOffset) > VisualChildrenCount * AverageItemSize / 2.0 && Loop)
                            newOffset -= VisualChildrenCount * AverageItemSize - 1; // On compense l'offset du départ
                        else
                            newOffset = m_parentSelector.SelectedIndex * AverageItemSize + 1;

                        double animationDuration;

                        // AnimationDuration is in milliseconds; the distance-based fallback gives
                        // seconds directly.
                        if (!double.IsNaN(AnimationDuration))
                            animationDuration = AnimationDuration / 1000.0;
                        else
                            animationDuration = Math.Abs(newOffset - m_virtualOffset) / AnimationSpeed;

                        // Moves of 0.05 s or less are applied at once instead of animating.
                        if (animationDuration > 0.05)
                        {
                            m_offsetAnimation = new DoubleAnimation(newOffset, new Duration(TimeSpan.FromSeconds(animationDuration)));

                            // Easing is skipped for short animations of 0.1 s or less.
                            if (animationDuration > 0.1)
                                m_offsetAnimation.EasingFunction = AnimationEasing;

                            // Each animated tick runs OnAnimatableOffsetChanged, which wraps the
                            // value and invalidates arrange.
                            BeginAnimation(AnimatableOffsetProperty, m_offsetAnimation);
                        }
                        else
                        {
                            AnimatableOffset = newOffset;
                            UpdateLayout();

                            if (m_scrollOwner != null)
                                m_scrollOwner.InvalidateScrollInfo();
                        }
                    }
                    else
                    {
                        // While hidden, the position is set without animation; OnVisibilityChanged
                        // resyncs it when the panel is shown.
                        AnimatableOffset = newOffset;

                        UpdateLayout();

                        if (m_scrollOwner != null)
                            m_scrollOwner.InvalidateScrollInfo();
                    }
                }
            }
        }

        /// <summary>
        /// A new touch gesture takes over from any selection animation in progress.
        /// </summary>
        private void OnScrollOwnerManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            StopOffsetAnimation();
        }

        /// <summary>
        /// Adjusts the inertia distance. With size 30, displacement 100 and offset 46: 30 - 10 +
        /// 100 = 120, then 30 - 16 = 14 more, giving 134. An exact multiple such as 90 still gains
        /// a full slot before the offset term is added.
        /// </summary>
        private void OnScrollOwnerManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            if (!double.IsNaN(e.TranslationBehavior.DesiredDisplacement))
                e.TranslationBehavior.DesiredDisplacement = AverageItemSize - e.TranslationBehavior.DesiredDisplacement % AverageItemSize + e.TranslationBehavior.DesiredDisplacement + (AverageItemSize - m_virtualOffset % AverageItemSize);
        }

        /// <summary>
        /// Makes the child at the centre after a gesture the selection.
        /// </summary>
        private void OnScrollOwnerManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this) && m_parentSelector != null)
            {
                // Clearing the selection first means the next assignment is always a change, even
                // when the pivot equals the old selection, so OnSelectionChanged runs and settles
                // the wheel on that child.
                m_parentSelector.SelectedIndex = -1;

                m_parentSelector.SelectedIndex = GetPivotIndex();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Freezes a running animation at its current position, wrapped into [1, N * size + 1), and
        /// stores that as the property's base value.
        /// </summary>
        private void StopOffsetAnimation()
        {
            if (m_offsetAnimation != null)
            {
                double newOffset = m_virtualOffset;

                if (newOffset < 1.0)
                {
                    // Below 1 the offset is moved a full turn forward minus the 1 shift. With 5
                    // children of size 30, 0.5 becomes 150 + 0.5 - 1 = 149.5.
                    newOffset = (AverageItemSize * VisualChildrenCount) + newOffset - 1.0;
                }
                else if (newOffset >= AverageItemSize * VisualChildrenCount + 1)
                {
                    newOffset -= AverageItemSize * VisualChildrenCount;
                }

                // Removing the animation makes AnimatableOffset fall back to its base value, so
                // the value is set again on the next line to keep the wheel in place.
                BeginAnimation(AnimatableOffsetProperty, null);

                AnimatableOffset = newOffset;

                m_offsetAnimation = null;
            }
        }

        /// <summary>
        /// Returns the index of the child whose slot is nearest the offset, rounding at half a
        /// slot. With 5 children of size 30 and offset 46: (45 + 150) % 150 = 45, plus 15 is 60,
        /// and 60 / 30 = 2, so the pivot is child 2.
        /// </summary>
        private int GetPivotIndex()
        {
            if (double.IsNaN(m_virtualOffset))
            {
                // Replaces a NaN offset (for example from wrapping with no children) so the
                // arithmetic below stays defined.
                m_virtualOffset = 0;
            }

            // With no children, index 0 is returned and the modulo by zero below is avoided.
            if (VisualChildrenCount == 0)
                return 0;

            int result = (int)System.Math.Floor((((m_virtualOffset - 1.0 + VisualChildrenCount * AverageItemSize) % (VisualChildrenCount * AverageItemSize)) + AverageItemSize / 2.0) / AverageItemSize) % VisualChildrenCount;

            // A negative remainder can occur for offsets below 1 - N * size; such offsets clamp to
            // child 0.
            if (result < 0)
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Keeps an offset set by the ScrollViewer in range. With Loop it wraps into [1, N * size +
        /// 1); without Loop it clamps to [0, size * (N - 1)]. Each change is reported back to the
        /// owner.
        /// </summary>
        protected virtual void NormalizeOffset()
        {
            if (m_virtualOffset < 1.0)
            {
                if (Loop)
                {
                    // Example: 5 children of size 30 and offset 0.5 give 150 + 0.5 - 1 = 149.5,
                    // the same position one turn later.
                    m_virtualOffset = AverageItemSize * VisualChildrenCount + m_virtualOffset - 1.0;
                }
                else
                {
                    m_virtualOffset = 0;
                }

                if (m_scrollOwner != null)
                    m_scrollOwner.InvalidateScrollInfo();
            }
            else if (m_virtualOffset >= (AverageItemSize * VisualChildrenCount + 1) && Loop) // On soustrait 1 pour ne pas que la rotation soit plus rapide quand on change de sens
            {
                m_virtualOffset -= AverageItemSize * VisualChildrenCount;

                if (m_scrollOwner != null)
                    m_scrollOwner.InvalidateScrollInfo();
            }
            else if (m_virtualOffset >= AverageItemSize * (VisualChildrenCount - 1) && !Loop)
            {
                // If the previous offset was 0 or less, including the initial -1, a jump past the
                // end goes to 0 rather than to the last slot.
                if (m_lastVirtualOffset <= 0)
                {
                    m_virtualOffset = 0;
                }
                else
                {
                    m_virtualOffset = AverageItemSize * (VisualChildrenCount - 1);
                }

                if (m_scrollOwner != null)
                    m_scrollOwner.InvalidateScrollInfo();
            }

            // Recorded after every call, whether or not a branch changed the offset.
            m_lastVirtualOffset = m_virtualOffset;
        }

        #endregion

        #region IScrollInfo implementation

        /// <summary>
        /// Only the stacking axis scrolls; values assigned by the ScrollViewer are ignored.
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get { return (Orientation == Orientation.Horizontal) ? true : false; }
            set { }
        }

        public bool CanVerticallyScroll
        {
            get { return (Orientation == Orientation.Vertical) ? true : false; }
            set { }
        }

        /// <summary>
        /// Along the axis the extent is one slot per child plus 2. With 5 children of size 30 it is
        /// 152 against a 30-unit viewport.
        /// </summary>
        public double ExtentHeight
        {
            get
            {
                if (Orientation == Orientation.Vertical)
                    return ((AverageItemSize * VisualChildrenCount) + 2);
                else
                    return AverageItemSize;
            }
        }

        public double ExtentWidth
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                    return ((AverageItemSize * VisualChildrenCount) + 2);
                else
                    return AverageItemSize;
            }
        }

        /// <summary>
        /// The viewport is one slot on both axes, whatever the panel's real size.
        /// </summary>
        public double ViewportHeight
        {
            get { return AverageItemSize; }
        }

        public double ViewportWidth
        {
            get { return AverageItemSize; }
        }

        /// <summary>
        /// The offset is reported only on the active axis; the other axis always reads 0.
        /// </summary>
        public double HorizontalOffset
        {
            get { return (Orientation == Orientation.Horizontal) ? m_virtualOffset : 0.0; }
        }

        /// <summary>
        /// Horizontal counterpart of SetVerticalOffset; calls made while vertical are ignored.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (Orientation == Orientation.Horizontal)
            {
                // An infinite request, or a current offset that is NaN, resets the position to 0
                // instead of storing the request.
                if (double.IsInfinity(offset) || double.IsNaN(m_virtualOffset))
                {
                    m_virtualOffset = 0;
                }
                else
                {
                    m_virtualOffset = offset;
                }

                // The field is written directly rather than through AnimatableOffset, so the next
                // arrange uses it while AnimatableOffset keeps its previous value.
                NormalizeOffset();

                InvalidateArrange();
            }
        }

        public double VerticalOffset
        {
            get { return (Orientation == Orientation.Vertical) ? m_virtualOffset : 0.0; }
        }

        public void SetVerticalOffset(double offset)
        {

            // Offsets requested for the other axis are ignored.
            if (Orientation == Orientation.Vertical)
            {
                // An infinite request, or a current offset that is NaN, resets the position to 0.
                if (double.IsInfinity(offset) || double.IsNaN(m_virtualOffset))
                {
                    m_virtualOffset = 0;
                }
                else
                {
                    m_virtualOffset = offset;
                }

                NormalizeOffset(); // Nous permet d'attacher le VerticalOffset de notre IFWWheelListPanel à une propriété aune autre (attention aux large valeurs toutefois)

                InvalidateArrange();
            }
        }

        /// <summary>
        /// Moving to a new owner detaches the gesture handlers from the old one, attaches them to
        /// the new one, and resyncs the offset from the selection.
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get { return m_scrollOwner; }
            set
            {
                if (m_scrollOwner != null)
                {
                    // A new delegate built from the same method and target compares equal, so this
                    // removes the handler added earlier.
                    m_scrollOwner.RemoveHandler(ManipulationStartingEvent, new EventHandler<ManipulationStartingEventArgs>(OnScrollOwnerManipulationStarting));
                    m_scrollOwner.RemoveHandler(ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(OnScrollOwnerManipulationCompleted));
                }

                m_scrollOwner = value;

                if (m_scrollOwner != null)
                {
                    // The true argument makes the handlers run even after another handler has
                    // already marked the manipulation events handled.
                    m_scrollOwner.AddHandler(ManipulationStartingEvent, new EventHandler<ManipulationStartingEventArgs>(OnScrollOwnerManipulationStarting), true);
                    m_scrollOwner.AddHandler(ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(OnScrollOwnerManipulationCompleted), true);

                    // The new owner is told to read extent, viewport and offset again from this
                    // panel.
                    m_scrollOwner.InvalidateScrollInfo();

                    if (m_parentSelector != null)
                    {
                        // Any running animation is stopped before the offset is overwritten below.
                        StopOffsetAnimation();

                        if (m_parentSelector.SelectedIndex >= 0)
                        {
                            // Set directly with no +1 shift, matching the jump used in OnLoaded;
                            // AnimatableOffset itself is not changed.
                            m_virtualOffset = m_parentSelector.SelectedIndex * AverageItemSize;
                        }
                        else
                        {
                            // With no selection, the first item is selected; if the panel is
                            // subscribed by then, OnSelectionChanged moves the wheel.
                            m_parentSelector.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    // With no owner, only a new arrange pass is requested.
                    InvalidateArrange();
                }
            }
        }

        #region (Not Used)

        /// <summary>
        /// A ScrollViewer forwards line, page and mouse-wheel commands to these members, so such
        /// input does not move this panel. MakeVisible returns an empty Rect.
        /// </summary>
        public void LineDown() { }
        public void LineLeft() { }
        public void LineRight() { }
        public void LineUp() { }
        public Rect MakeVisible(System.Windows.Media.Visual visual, Rect rectangle) { return new Rect(); }
        public void MouseWheelDown() { }
        public void MouseWheelLeft() { }
        public void MouseWheelRight() { }
        public void MouseWheelUp() { }
        public void PageDown() { }
        public void PageLeft() { }
        public void PageRight() { }
        public void PageUp() { }

        #endregion

        #endregion
    }
}
