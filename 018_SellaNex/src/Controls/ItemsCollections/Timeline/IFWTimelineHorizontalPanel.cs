/*
 * Lays out timeline children along the horizontal axis, mapping each date linearly to an x
 * position from the panel's StartDate, Duration and ActualWidth. Measure and arrange both derive a
 * start and end date for each visual child: a tick from its date and its level's span, an item
 * from its StartDate plus Duration. Both dates become points through GetPointFromDate, so a
 * child's width is its time span scaled to pixels. Items can override width, height and vertical
 * position with attached properties, while ticks always take the full height at the top. Children
 * whose points fail the numeric check get the available size in measure and an empty rectangle in
 * arrange.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SellaNex.SystemCore;
using SellaNex.Maths;

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    #region IFWTimelineHorizontalPanel class

    public class IFWTimelineHorizontalPanel : IFWTimelinePanel
    {
        #region Attached Dependency properties

        // Define the offset from the top of the panel to the top of an item

        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.RegisterAttached(
            "VerticalOffset",
            typeof(double),
            typeof(IFWTimelineHorizontalPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        /// <summary>
        /// Arrange reads this only for IFWTimelineItem children, where it replaces the y position;
        /// AffectsParentArrange makes a change on the child re-arrange this panel.
        /// </summary>
        public static double GetVerticalOffset( DependencyObject d )
        {
            return (double)d.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset( DependencyObject d, double value )
        {
            d.SetValue(VerticalOffsetProperty, value);
        }
        

        // Define the width of an item

        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.RegisterAttached(
            "ItemWidth",
            typeof(double),
            typeof(IFWTimelineHorizontalPanel),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        /// <summary>
        /// NaN, the default, means the width comes from the item's date span; any other value
        /// replaces that width for items, but never below the item's MinWidth. Ticks ignore it.
        /// </summary>
        public static double GetItemWidth( DependencyObject d )
        {
            return (double)d.GetValue(ItemWidthProperty);
        }

        public static void SetItemWidth( DependencyObject d, double value )
        {
            d.SetValue(ItemWidthProperty, value);
        }


        // Define the height of an item

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.RegisterAttached(
            "ItemHeight",
            typeof(double),
            typeof(IFWTimelineHorizontalPanel),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        /// <summary>
        /// NaN means the item takes the panel's full available or final height; ticks ignore this
        /// value.
        /// </summary>
        public static double GetItemHeight( DependencyObject d )
        {
            return (double)d.GetValue(ItemHeightProperty);
        }

        public static void SetItemHeight( DependencyObject d, double value )
        {
            d.SetValue(ItemHeightProperty, value);
        } 

        #endregion

        #region Panel methods

        /// <summary>
        /// Sizes each child to the pixel span of its dates so that its content lays out within that
        /// width, while the panel itself asks for all the space it is offered.
        /// </summary>
        protected override Size MeasureOverride( Size availableSize )
        {
            UIElementCollection curCollection = this.Children;

            for ( int i = 0; i < this.VisualChildrenCount; i++ )
            {
                Visual refCurrentVisual = GetVisualChild(i);

                // A child that is neither a tick nor an item keeps these default dates, so both of
                // its points coincide and its width is zero before the MinWidth floor is applied.
                DateTime curStartDate = new DateTime();
                DateTime curEndDate = new DateTime();

                if ( refCurrentVisual is IFWTimelineTick )
                {
                    curStartDate = ((IFWTimelineTick)refCurrentVisual).Date;

                    try
                    {
                        // A tick ends one level span after its date; if GetEndDate throws
                        // ArgumentOutOfRangeException, the end is clamped to DateTime.MaxValue,
                        // which maps far past the right edge.
                        curEndDate = ((IFWTimelineTick)refCurrentVisual).Level.Duration.GetEndDate(curStartDate);
                    }
                    catch ( ArgumentOutOfRangeException )
                    {
                        curEndDate = DateTime.MaxValue;
                    }
                }
                else if ( refCurrentVisual is IFWTimelineItem )
                {
                    curStartDate = ((IFWTimelineItem)refCurrentVisual).StartDate;
                    curEndDate = curStartDate + ((IFWTimelineItem)refCurrentVisual).Duration;
                }

                Point curStartPoint = GetPointFromDate(curStartDate);
                Point curEndPoint = GetPointFromDate(curEndDate);

                double curItemHeight = availableSize.Height;

                FrameworkElement curFrameworkElement = refCurrentVisual as FrameworkElement;

                if ( curStartPoint.X.IsValidNumeric() &&
                     curStartPoint.Y.IsValidNumeric() &&
                     curEndPoint.X.IsValidNumeric() &&
                     curEndPoint.Y.IsValidNumeric() )
                {
                    // Example: with StartDate 10:00, Duration one hour and ActualWidth 600, a
                    // 15-minute tick at 10:30 runs from x 300 to x 450 and is measured 150 wide.
                    double curDefinedItemWidth = curEndPoint.X - curStartPoint.X;

                    if ( curFrameworkElement != null )
                    {
                        if ( curFrameworkElement is IFWTimelineItem )
                        {
                            curDefinedItemWidth = !double.IsNaN(GetItemWidth(curFrameworkElement)) ?
                                GetItemWidth(curFrameworkElement) :
                                curEndPoint.X - curStartPoint.X;

                            curItemHeight = !double.IsNaN(GetItemHeight(curFrameworkElement)) ?
                                GetItemHeight(curFrameworkElement) :
                                availableSize.Height;
                        }

                        // Math.Max raises the width to at least MinWidth, so an end date before
                        // the start can't yield a negative width, which Size rejects with an
                        // exception.
                        curFrameworkElement.Measure(new Size(Math.Max(curDefinedItemWidth, curFrameworkElement.MinWidth), curItemHeight));
                    }
                }
                else
                {
                    // If the item is out of the panel bounds, measure it with the available size
                    if ( curFrameworkElement != null )
                        curFrameworkElement.Measure(availableSize);
                }
            }

            // If the panel doesn't have a reference width, use a default one,
            // and use the width for a missing height
            if ( double.IsPositiveInfinity(availableSize.Width) )
                availableSize.Width = 10000;

            // Example: in an unconstrained host both dimensions are infinite, and the panel
            // reports 10000 by 10000; otherwise it returns the available size unchanged.
            if ( double.IsPositiveInfinity(availableSize.Height) )
                availableSize.Height = availableSize.Width;

            return availableSize;
        }

        /// <summary>
        /// Repeats the date-to-point computation of measure, then places each child's rectangle at
        /// its start x, with height and y following the item and tick rules.
        /// </summary>
        protected override Size ArrangeOverride( Size finalSize )
        {
            // Get the collection of children
            UIElementCollection curCollection = this.Children;

            for ( int i = 0; i < this.VisualChildrenCount; i++ )
            {
                Visual refCurrentVisual = GetVisualChild(i);

                DateTime curStartDate = new DateTime();
                DateTime curEndDate = new DateTime();

                if ( refCurrentVisual is IFWTimelineTick )
                {
                    curStartDate = ((IFWTimelineTick)refCurrentVisual).Date;

                    try
                    {
                        curEndDate = ((IFWTimelineTick)refCurrentVisual).Level.Duration.GetEndDate(curStartDate);
                    }
                    catch ( ArgumentOutOfRangeException )
                    {
                        curEndDate = DateTime.MaxValue;
                    }
                }
                else if ( refCurrentVisual is IFWTimelineItem )
                {
                    curStartDate = ((IFWTimelineItem)refCurrentVisual).StartDate;
                    curEndDate = curStartDate + ((IFWTimelineItem)refCurrentVisual).Duration;
                }

                Point curStartPoint = GetPointFromDate(curStartDate);
                Point curEndPoint = GetPointFromDate(curEndDate);

                // Apply the offset of the item
                double curItemHeight = finalSize.Height;

                if ( refCurrentVisual is IFWTimelineItem )
                {
                    IFWTimelineItem curTimelineItem = refCurrentVisual as IFWTimelineItem;

                    double curOffset = GetVerticalOffset(curTimelineItem);
                    // Items move to their VerticalOffset in place of the y of 0 that
                    // GetPointFromDate always returns, while ticks stay at the top.
                    curStartPoint.Y = curOffset;

                    curItemHeight = !double.IsNaN(GetItemHeight(curTimelineItem)) ?
                        GetItemHeight(curTimelineItem) :
                        finalSize.Height;
                }

                FrameworkElement curFrameworkElement = refCurrentVisual as FrameworkElement;

                if ( curStartPoint.X.IsValidNumeric() &&
                     curStartPoint.Y.IsValidNumeric() &&
                     curEndPoint.X.IsValidNumeric() &&
                     curEndPoint.Y.IsValidNumeric() )
                {
                    double curDefinedItemWidth = curEndPoint.X - curStartPoint.X;

                    if ( curFrameworkElement is IFWTimelineItem )
                    {
                        curDefinedItemWidth = !double.IsNaN(GetItemWidth(curFrameworkElement)) ?
                            GetItemWidth(curFrameworkElement) :
                            curEndPoint.X - curStartPoint.X;
                    }

                    if ( curFrameworkElement != null )
                    {
                        // Arrange the UIElements to match their StartDate and Duration
                        Rect itemRect = new Rect(curStartPoint,
                                                 new Size(Math.Max(curDefinedItemWidth,
                                                 curFrameworkElement.MinWidth),
                                                 curItemHeight));
                         
                        // The rectangle starts at the start date's x, so a child that begins
                        // before StartDate gets a negative x and sits partly left of the panel.
                        curFrameworkElement.Arrange(itemRect);
                    }
                }
                else
                {
                    // If the item is out of the panel bounds, add it anyway 
                    // but make it so it doesn't take up space in the panel
                    if ( curFrameworkElement != null )
                        curFrameworkElement.Arrange(new Rect());
                }
            }

            return finalSize;
        }

        #endregion

        #region IFWTimeLinePanel methods

        /// <summary>
        /// x is the fraction of Duration elapsed since StartDate, times ActualWidth. Dates before
        /// StartDate give a negative x, and dates past the end exceed ActualWidth. Duration is
        /// coerced to at least one tick, so the divisor is never zero.
        /// </summary>
        public override Point GetPointFromDate( DateTime date )
        {
            TimeSpan offsetTimeSpan = date - this.StartDate;
            return new Point((offsetTimeSpan.Ticks / (double)this.Duration.Ticks) * this.ActualWidth, 0);
        }

        /// <summary>
        /// Inverts GetPointFromDate from point.X alone and truncates to a whole tick. Example: with
        /// a one-hour Duration and width 600, x 150 maps back to StartDate plus 15 minutes.
        /// </summary>
        public override DateTime GetDateFromPoint( Point point )
        {
            double offsetTicks = point.X * this.Duration.Ticks / ActualWidth;
            return this.StartDate.Add(TimeSpan.FromTicks((long)offsetTicks));
        }

        #endregion
    }

    #endregion
}
