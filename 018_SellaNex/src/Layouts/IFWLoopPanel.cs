using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Shapes;
using SellaNex.Maths;
using System.Windows.Controls.Primitives;

namespace SellaNex.Layouts
{
    /// <summary>
    /// <para>Loop panel: looping panel with infinite animation.</para>
    /// <para>If there are not enough Children to fill-up a Panel, it may be empty. If
    /// ClipToBounds equals TRUE, then Children will simply not get drawn outside the bounds of the IFWLoopPanel.</para>
    /// <para>If there are not enough Children to fill-up a Panel, it may be empty. If ClipToBounds equals FALSE,
    /// then the last Child before the empty space will circle and get drawn in the empty space before the first
    /// Child to appear.</para>
    /// </summary>
    public class IFWLoopPanel : System.Windows.Controls.Panel, System.Windows.Controls.Primitives.IScrollInfo
    {
        #region Constructor
        /// <summary>Constructor of the IFWLoopPanel</summary>
        public IFWLoopPanel()
        {
            // The ghost rectangle is only created at runtime, so the designer shows the children
            // without the extra visual child.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_refGhost = new Rectangle();
                m_refGhost.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                m_refGhost.VerticalAlignment = VerticalAlignment.Stretch;
                m_refGhost.Fill = null;

                // Registering the ghost as both a logical and visual child lets it render and take
                // part in layout, although it is not in Children.
                AddLogicalChild(m_refGhost);
                AddVisualChild(m_refGhost);
            }
        }
        #endregion

        #region Orientation property
        /// <summary>DependencyProperty representing the orientation of the IFWLoopPanel.</summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
                                                                                                     typeof(Orientation), typeof(IFWLoopPanel),
                                                                                                     new FrameworkPropertyMetadata(Orientation.Horizontal,
                                                                                                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                                                                                   FrameworkPropertyMetadataOptions.AffectsArrange,
                                                                                                                                   new PropertyChangedCallback(OnOrientationChanged)));

        /// <summary>Accessor of the DependencyProperty OrientationProperty.</summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>Static Callback executed when the VALUE of the DependencyProperty,
        /// OrientationProperty, if well invalidated.</summary>
        /// <param name="d">The VIEW</param>
        /// <param name="e">A container for event data that enables event handlers to receive both - event data and
        /// the old - and new - value of the dependency property.</param>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IFWLoopPanel).OnOrientationChanged(e);
        }

        /// <summary>Callback executed when the VALUE of the DependencyProperty, OrientationProperty, if well invalidated.</summary>
        /// <param name="e">A container for event data that enables event handlers to receive both - event data and
        /// the old - and new - value of the dependency property.</param>
        protected virtual void OnOrientationChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region ScreenOffset property
        /// <summary>DependencyProperty representing the shift of the layout.</summary>
        public static readonly DependencyProperty ScreenOffsetProperty = DependencyProperty.Register("ScreenOffset",
                                                                                                      typeof(double), typeof(IFWLoopPanel),
                                                                                                      new FrameworkPropertyMetadata(0.0d,
                                                                                                                                    FrameworkPropertyMetadataOptions.AffectsArrange,
                                                                                                                                    new PropertyChangedCallback(OnScreenOffsetChanged)));

        /// <summary>Accessor of the DependencyProperty ScreenOffsetProperty.</summary>
        public double ScreenOffset
        {
            get { return (double)GetValue(ScreenOffsetProperty); }
            set { SetValue(ScreenOffsetProperty, value); }
        }

        /// <summary>Static Callback executed when the VALUE of the DependencyProperty,
        /// ScreenOffsetProperty, if well invalidated.</summary>
        /// <param name="d">The VIEW</param>
        /// <param name="e">A container for event data that enables event handlers to receive both - event data and
        /// the old - and new - value of the dependency property.</param>
        private static void OnScreenOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IFWLoopPanel).OnScreenOffsetChanged(e);
        }

        /// <summary>Callback executed when the VALUE of the DependencyProperty, ScreenOffsetProperty,
        /// if well invalidated.</summary>
        /// <param name="e">A container for event data that enables event handlers to receive both - event data and
        /// the old - and new - value of the dependency property.</param>
        protected virtual void OnScreenOffsetChanged(DependencyPropertyChangedEventArgs e)
        {
            // Wrapping only applies while the panel can scroll over an extent longer than one unit.
            double dExtentLen = Orientation == Orientation.Horizontal ? m_extent.Width : m_extent.Height;
            if (!m_canScroll || dExtentLen <= 1)
                return;

            if (Orientation == Orientation.Horizontal)
            {
                if (ScreenOffset > m_extent.Width)
                {
                    // Wraps an offset past the end of the extent back near the start, keeping
                    // ScreenOffset roughly within [1, extent]. Setting the property here re-enters
                    // this callback once with the wrapped value, which then lands in range and
                    // stops.
                    ScreenOffset = ScreenOffset - m_extent.Width + 1;
                    if (ScrollOwner != null)
                        ScrollOwner.InvalidateScrollInfo();
                }
                else if (ScreenOffset < 1)
                {
                    // Offsets below 1 wrap to the far end. Example: with an extent width of 500
                    // and an offset of -10, the new offset is 489.
                    ScreenOffset = ScreenOffset + m_extent.Width - 1;
                    if (ScrollOwner != null)
                        ScrollOwner.InvalidateScrollInfo();
                }
            }
            else
            {
                // Same wrapping rule as the horizontal branch, applied to the extent height.
                if (ScreenOffset > m_extent.Height)
                {
                    ScreenOffset = ScreenOffset - m_extent.Height + 1;
                    if (ScrollOwner != null)
                        ScrollOwner.InvalidateScrollInfo();
                }
                else if (ScreenOffset < 1)
                {
                    ScreenOffset = ScreenOffset + m_extent.Height - 1;
                    if (ScrollOwner != null)
                        ScrollOwner.InvalidateScrollInfo();
                }
            }
        }
        #endregion

        #region Overriden Properties
        /// <summary>Overrides the property accessor that returns the number of hosted Visual Objects.</summary>
        protected override int VisualChildrenCount
        {
            get
            {
                // The ghost counts as an extra visual child only once the panel is loaded, and
                // GetVisualChild must apply the same test so that the count and the indices stay
                // consistent.
                if (m_refGhost != null && IsLoaded)
                {
                    return (base.VisualChildrenCount + 1);
                }
                else
                {
                    return base.VisualChildrenCount;
                }
            }
        }
        #endregion

        #region Overriden Methods
        /// <summary>Overrides the visual child's accessor that returns the host visual Visual object for the element
        /// that has been added using AddVisualChild.</summary>
        /// <param name="index">Indicates the child that should be returned.</param>
        /// <returns>Appropriate element. IF index equals 0, reference ghost, otherwise a child element.</returns>
        protected override Visual GetVisualChild(int index)
        {
            if (m_refGhost != null && IsLoaded)
            {
                // Index 0 is reserved for the ghost, so it is drawn beneath the real children, and
                // every child index shifts by one.
                if (index == 0)
                {
                    return m_refGhost;
                }
                else
                {
                    return base.GetVisualChild(index - 1);
                }
            }
            else
            {
                return base.GetVisualChild(index);
            }
        }

        /// <summary>Update the display according to specific rules. Two situations exist. First, IF there are not
        /// enough Children to fill-up a Panel, it may be empty. If ClipToBounds equals TRUE, then
        /// Children will simply not get drawn outside the bounds of the IFWLoopPanel. Second, IF there are not
        /// enough Children to fill-up a Panel, it may be empty. If ClipToBounds equals FALSE, then
        /// the last Child before the empty space will circle and get drawn in the empty space
        /// before the first Child to appear.</summary>
        /// <param name="finalSize">The final area within the parent that Panel should use to arrange itself and its children.</param>
        /// <returns>Returns finalSize. The computed size that is required of Panel.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (m_owner != null)
            {
                // When a ScrollViewer owns the panel, its actual size is the viewport rather than
                // the size this panel was given.
                m_viewport = new Size(m_owner.ActualWidth, m_owner.ActualHeight);
            }
            else
            {
                m_viewport = new Size(finalSize.Width, finalSize.Height);
            }

            // An unbounded viewport is treated as exactly the extent, so the panel cannot scroll
            // in that direction.
            if (Double.IsPositiveInfinity(m_viewport.Width))
            {
                m_viewport.Width = m_extent.Width;
            }

            if (Double.IsPositiveInfinity(m_viewport.Height))
            {
                m_viewport.Height = m_extent.Height;
            }

            if (m_owner != null)
            {
                // Lets the ScrollViewer re-read the extent, viewport and offset after they change.
                m_owner.InvalidateScrollInfo();
            }

            // compute max scroll
            if (Orientation == Orientation.Horizontal)
                m_canScroll = m_viewport.Width < m_extent.Width;
            else
                m_canScroll = m_viewport.Height < m_extent.Height;

            double offset = 0;
            // Maps ScreenOffset onto [0, m_neededSpace). Adding m_neededSpace first keeps small
            // negative offsets positive; e.g. space 300 and offset -20 give 280. If m_neededSpace
            // is 0 the result is NaN, and the validity check below skips arranging.
            double pos = (m_neededSpace + ScreenOffset) % m_neededSpace;
            int index = 0;
            int iIndiceJonct = -1;
            double dJonctPos = 0;
            double dJonctLen = 0;

            if (IFWMathHelper.IsValidNumeric(pos))
            {
                // count only advances once placement has started, so the loop first walks the
                // children, cycling through the list, until the running offset reaches pos, and
                // then arranges each child exactly once.
                for (int count = 0; count < Children.Count;)
                {
                    UIElement child = Children[index];

                    // Children whose accumulated start is before pos are skipped until the walk
                    // reaches the scroll position; after that, every child is placed relative to
                    // it.
                    if (offset >= pos)
                    {
                        dJonctPos = offset - pos;

                        if (iIndiceJonct == -1)
                        {
                            // The child just before the first one placed straddles the loop seam.
                            // dJonctLen records where the first placed child starts, which is also
                            // where that seam child must end.
                            iIndiceJonct = (Children.Count + index - 1) % Children.Count   ;
                            dJonctLen = dJonctPos;
                        }

                        // Every child except the seam child is simply placed after the previous
                        // one. A single child is always placed directly.
                        if (iIndiceJonct != index || Children.Count == 1)
                        {
                            if (Orientation == Orientation.Horizontal)
                                child.Arrange(new Rect(dJonctPos, 0, child.DesiredSize.Width, finalSize.Height));
                            else
                                child.Arrange(new Rect(0, dJonctPos, finalSize.Width, child.DesiredSize.Height));
                        }
                        else
                        {
                            bool bVisibleDuplicate = false;

                            // If the seam child's normal position still falls inside the viewport,
                            // it is placed there, and it may spill past the right or bottom edge.
                            if ((Orientation == Orientation.Horizontal && dJonctPos < m_viewport.Width) ||
                                Orientation == Orientation.Vertical && dJonctPos < m_viewport.Height)
                            {
                                if (Orientation == Orientation.Horizontal)
                                {
                                    child.Arrange(new Rect(dJonctPos, 0, child.DesiredSize.Width, finalSize.Height));

                                    // When the seam child overflows the panel, a copy is needed at
                                    // the start so that the loop looks continuous.
                                    if (child.DesiredSize.Width + dJonctPos > finalSize.Width)
                                        bVisibleDuplicate = true;
                                }
                                else
                                {
                                    child.Arrange(new Rect(0, dJonctPos, finalSize.Width, child.DesiredSize.Height));

                                    if (child.DesiredSize.Height + dJonctPos > finalSize.Height)
                                        bVisibleDuplicate = true;
                                }
                            }
                            else
                            {
                                // Otherwise the seam child is moved to sit just before the first
                                // placed child, filling the gap at the leading edge.
                                if (Orientation == Orientation.Horizontal)
                                    child.Arrange(new Rect(dJonctLen - child.DesiredSize.Width, 0, child.DesiredSize.Width, finalSize.Height));
                                else
                                    child.Arrange(new Rect(0, dJonctLen - child.DesiredSize.Height, finalSize.Width, child.DesiredSize.Height));
                            }

                            if (bVisibleDuplicate)
                            {
                                FrameworkElement element = child as FrameworkElement;
                                VisualBrush oBruch = null;
                                if (m_refGhost != null)
                                {
                                    oBruch = m_refGhost.Fill as VisualBrush;
                                }

                                // The brush is rebuilt only when the seam child changes, so
                                // scrolling does not allocate a new VisualBrush on every arrange.
                                if (oBruch == null || oBruch.Visual != child)
                                {
                                    oBruch = new VisualBrush(child);
                                    oBruch.Stretch = Stretch.Uniform;
                                    if (m_refGhost != null)
                                    {
                                        m_refGhost.HorizontalAlignment = element.HorizontalAlignment;
                                        m_refGhost.VerticalAlignment = element.VerticalAlignment;
                                        
                                        // The ghost copies the child's alignment. A stretching
                                        // child leaves the ghost size at NaN, which means
                                        // automatic size; otherwise the ghost takes the child's
                                        // measured size.
                                        if (m_refGhost.HorizontalAlignment == System.Windows.HorizontalAlignment.Stretch)
                                        {
                                            m_refGhost.Width = Double.NaN;
                                        }
                                        else
                                        {
                                            m_refGhost.Width = element.DesiredSize.Width;
                                        }

                                        if (m_refGhost.VerticalAlignment == VerticalAlignment.Stretch)
                                        {
                                            m_refGhost.Height = Double.NaN;
                                        }
                                        else
                                        {
                                            m_refGhost.Height = element.DesiredSize.Height;
                                        }
                                        m_refGhost.Fill = oBruch;
                                    }
                                }

                                

                                Rect rectGhostPosition;
                                if (Orientation == Orientation.Horizontal)
                                {
                                    // Places the ghost where the wrapped copy belongs, ending at
                                    // dJonctLen. The margins are removed because DesiredSize
                                    // includes them while the brush only paints the element
                                    // itself.
                                    rectGhostPosition = new Rect(dJonctLen - element.DesiredSize.Width + element.Margin.Left, 0,
                                        element.DesiredSize.Width - (element.Margin.Left + element.Margin.Right) , finalSize.Height);
                                }
                                else
                                {
                                    rectGhostPosition = new Rect(0, dJonctLen - element.DesiredSize.Height + element.Margin.Top, finalSize.Width,
                                        element.DesiredSize.Height - (element.Margin.Top + element.Margin.Bottom));
                                }

                                if (m_refGhost != null)
                                {
                                    m_refGhost.Arrange(rectGhostPosition);
                                }
                            }
                            else
                            {
                                if (m_refGhost != null)
                                {
                                    // An empty rectangle hides the ghost when no wrapped copy is
                                    // visible.
                                    m_refGhost.Arrange(new Rect());
                                }
                            }
                        }

                        count++;
                    }

                    // The offset grows by every child visited, including skipped ones, so
                    // positions stay contiguous around the loop.
                    if (Orientation == Orientation.Horizontal)
                        offset += child.DesiredSize.Width;
                    else
                        offset += child.DesiredSize.Height;

                    index = (index + 1) % Children.Count;
                }
            }

            // When the content fits, scrolling is reset so that the items sit at their natural
            // positions.
            if (!m_canScroll)
            {
                ScreenOffset = 0;
            }

            return finalSize;
        }

        /// <summary>Standard Microsoft's MeasureOverride method overloading.
        /// Measures the size in layout required for child elements and determines a size for the Panel-derived object.</summary>
        /// <param name="availableSize">The available size that the parent element can give to the child element.
        /// Child elements can increase the available size for a parent element by returning a larger size
        /// than was provided in availableSize.</param>
        /// <returns>Reports the size that Panel determines it requires during layout.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size desiredSize = new Size(0, 0);

            if (Orientation == Orientation.Horizontal)
            {
                // Children are measured with no limit along the scroll axis, so each reports its
                // full length and the loop length comes out exact.
                availableSize.Width = Double.PositiveInfinity;

                // VisualChildrenCount includes the ghost once the panel is loaded; the ghost is
                // measured, but its size stays out of the totals.
                for (int counter = 0; counter < VisualChildrenCount; counter++)
                {
                    UIElement child = GetVisualChild(counter) as UIElement;

                    if (child != null)
                    {
                        child.Measure(availableSize);

                        if (child == m_refGhost)
                            continue;

                        desiredSize.Width += child.DesiredSize.Width;
                        desiredSize.Height = Math.Max(desiredSize.Height, child.DesiredSize.Height);
                    }
                }

                // m_neededSpace is the full loop length that ArrangeOverride uses as the modulus.
                m_neededSpace = desiredSize.Width;
            }
            else
            {
                availableSize.Height = Double.PositiveInfinity;

                for (int counter = 0; counter < VisualChildrenCount; counter++)
                {
                    UIElement child = GetVisualChild(counter) as UIElement;

                    if (child != null)
                    {
                        child.Measure(availableSize);

                        if (child == m_refGhost)
                            continue;

                        desiredSize.Width = Math.Max(desiredSize.Width, child.DesiredSize.Width);
                        desiredSize.Height += child.DesiredSize.Height;
                    }
                }

                m_neededSpace = desiredSize.Height;
            }

            // The extent keeps the unclipped total, while the desired size returned below is
            // capped. Along the scroll axis availableSize was set to infinity above, so the cap
            // has no effect on that axis.
            m_extent = new Size(desiredSize.Width, desiredSize.Height);

            desiredSize.Width = Math.Min(desiredSize.Width, availableSize.Width);
            desiredSize.Height = Math.Min(desiredSize.Height, availableSize.Height);

            

            if (m_owner != null)
            {
                m_viewport = new Size(m_owner.ActualWidth, m_owner.ActualHeight);
            }
            else
            {
                m_viewport = new Size(availableSize.Width, availableSize.Height);
            }

            if (Double.IsPositiveInfinity(m_viewport.Width))
            {
                m_viewport.Width = m_extent.Width;
            }

            if (Double.IsPositiveInfinity(m_viewport.Height))
            {
                m_viewport.Height = m_extent.Height;
            }

            if (m_owner != null)
            {
                m_owner.InvalidateScrollInfo();
            }

            return desiredSize;
        }
        #endregion

        #region Retrieved Methods from IScrollInfo
        /// <summary>Gets a value that indicates whether horizontal scrolling is possible.</summary>
        /// <returns>Returns TRUE if scrolling is possible, otherwise FALSE. The default is FALSE.</returns>
        public bool CanHorizontallyScroll
        {
            get { return Orientation == Orientation.Horizontal && m_canScroll; }
            set { }
        }

        /// <summary>Gets a value that indicates whether vertical scrolling is possible.</summary>
        /// <returns>Returns TRUE if scrolling is possible, otherwise FALSE. The default is FALSE.</returns>
        public bool CanVerticallyScroll
        {
            get { return Orientation == Orientation.Vertical && m_canScroll; }
            set { }
        }

        /// <summary>Gets the vertical size of the extent.</summary>
        /// <returns>Returns the vertical size of the extent. The default is 0.0.</returns>
        public double ExtentHeight
        {
            // When vertical scrolling is possible, one viewport plus 2 is added to the extent,
            // leaving the ScrollViewer room to scroll past the end of the content to where the
            // wrap happens.
            get { return m_extent.Height + ((Orientation == Orientation.Vertical && m_canScroll) ? (m_viewport.Height + 2) : 0); }
        }

        /// <summary>Gets the horizontal size of the extent.</summary>
        /// <returns>Returns the horizontal size of the extent. The default is 0.0.</returns>
        public double ExtentWidth
        {
            // Same padding as ExtentHeight, applied along the horizontal axis.
            get { return m_extent.Width + ((Orientation == Orientation.Horizontal && m_canScroll) ? (m_viewport.Width + 2) : 0); }
        }

        /// <summary>Gets the horizontal offset of the scrolled content.</summary>
        /// <returns>Returns the horizontal offset. The default is 0.0.</returns>
        public double HorizontalOffset
        {
            get { return Orientation == Orientation.Horizontal ? ScreenOffset : 0; }
        }

        /// <summary>Scrolls down within content by one logical unit.</summary>
        public void LineDown()
        {
            // A line step is a fixed 10 units, and wrapping is handled by the ScreenOffset
            // callback.
            ScreenOffset += 10;
        }

        /// <summary>Scrolls left within content by one logical unit.</summary>
        public void LineLeft()
        {
            ScreenOffset -= 10;
        }

        /// <summary>Scrolls right within content by one logical unit.</summary>
        public void LineRight()
        {
            ScreenOffset += 10;
        }

        /// <summary>Scrolls up within content by one logical unit.</summary>
        public void LineUp()
        {
            ScreenOffset -= 10;
        }

        /// <summary>Forces content to scroll until the coordinate space of a System.Windows.Media.Visual object is visible.</summary>
        /// <param name="visual">A System.Windows.Media.Visual that becomes visible.</param>
        /// <param name="rectangle">A bounding rectangle that identifies the coordinate space to make visible.</param>
        /// <returns>Returns an empty System.Windows.Rect.</returns>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Makes no change to the offset and returns an empty rectangle for any visual.
            return new Rect();
        }

        /// <summary>Scrolls down within content after a user clicks the wheel button on a mouse.</summary>
        public void MouseWheelDown()
        {
            ScreenOffset += 10;
        }

        /// <summary>Scrolls left within content after a user clicks the wheel button on a mouse.</summary>
        public void MouseWheelLeft()
        {
            ScreenOffset -= 10;
        }

        /// <summary>Scrolls right within content after a user clicks the wheel button on a mouse.</summary>
        public void MouseWheelRight()
        {
            ScreenOffset += 10;
        }

        /// <summary>Scrolls up within content after a user clicks the wheel button on a mouse.</summary>
        public void MouseWheelUp()
        {
            ScreenOffset -= 10;
        }

        /// <summary>Scrolls down within content by one page.</summary>
        public void PageDown()
        {
            // A page step is a fixed 100 units, not the size of the viewport.
            ScreenOffset += 100;
        }

        /// <summary>Scrolls left within content by one page.</summary>
        public void PageLeft()
        {
            ScreenOffset -= 100;
        }

        /// <summary>Scrolls right within content by one page.</summary>
        public void PageRight()
        {
            ScreenOffset += 100;
        }

        /// <summary>Scrolls up within content by one page.</summary>
        public void PageUp()
        {
            ScreenOffset -= 100;
        }

        /// <summary>Gets or sets a ScrollViewer element that controls scrolling behavior.</summary>
        /// <returns>Returns the element that controls scrolling behavior. The default value 
        /// is null.</returns>
        public ScrollViewer ScrollOwner
        {
            get { return m_owner; }
            set
            {
                m_owner = value;

                if (m_owner != null)
                {
                    // Resizing the owner changes the viewport, which is why measure is invalidated
                    // again.
                    m_owner.SizeChanged += OnOwnerSizeChanged;
                }

                InvalidateMeasure();
            }
        }

        /// <summary>Update panel's measure as a consequence of the scrollviewer's new size.</summary>
        /// <param name="sender">Source element</param>
        /// <param name="e">Data associated with the event</param>
        protected virtual void OnOwnerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateMeasure();
        }

        /// <summary>Sets the amount of horizontal offset.</summary>
        /// <param name="offset">The degree to which content is horizontally offset from the containing viewport.</param>
        public void SetHorizontalOffset(double offset)
        {
            // Offset requests along the other axis, or while the content fits, are ignored.
            if (Orientation == Orientation.Horizontal && m_canScroll)
            {
                ScreenOffset = offset;
            }
        }

        /// <summary>Sets the amount of vertical offset.</summary>
        /// <param name="offset">The degree to which content is vertically offset from the containing viewport.</param>
        public void SetVerticalOffset(double offset)
        {
            if (Orientation == Orientation.Vertical && m_canScroll)
            {
                ScreenOffset = offset;
            }
        }

        /// <summary>Gets the vertical offset of the scrolled content.</summary>
        /// <returns>Returns the vertical offset of the scrolled content. Valid values are
        /// between zero and the height of the Extent.</returns>
        public double VerticalOffset
        {
            get { return Orientation == Orientation.Vertical ? ScreenOffset : 0; }
        }

        /// <summary>Gets the vertical size of the viewport for this content.</summary>
        /// <returns>Returns the vertical size of the viewport for this content. The default is 0.0.</returns>
        public double ViewportHeight
        {
            get { return m_viewport.Height; }
        }

        /// <summary>Gets the horizontal size of the viewport for this content.</summary>
        /// <returns>Returns the horizontal size of the viewport for this content. The default is 0.0.</returns>
        public double ViewportWidth
        {
            get { return m_viewport.Width; }
        }
        #endregion

        #region Members
        /// <summary>Represents the total area needed to accomodate all Children height and width.</summary>
        private double m_neededSpace;
        /// <summary>Visible area of the ScrollViewer</summary>
        private Size m_viewport;
        /// <summary>Total area needed to accomodate all Children height and width.</summary>
        private Size m_extent;
        /// <summary>Reference to the parent ScrollViewer</summary>
        private ScrollViewer m_owner;
        /// <summary>Scrolling indicator</summary>
        private bool m_canScroll;
        /// <summary>Ghost rectangle drawing a copy of the child that wraps around the loop.</summary>
        private Rectangle m_refGhost;
        #endregion
    }
}
