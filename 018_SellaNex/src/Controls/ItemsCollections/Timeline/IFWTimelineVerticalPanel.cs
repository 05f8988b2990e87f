#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SellaNex.Maths;

#endregion

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    /// <summary>
    /// A panel for timeline items that width is based on time duration (also know as timelapse view) and vertical orientation
    /// </summary>
    public class IFWTimelineVerticalPanel : IFWTimelinePanel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWTimelineVerticalPanel"/> class
        /// </summary>
        public IFWTimelineVerticalPanel()
        {
        }

        #endregion

        #region Layout

        /// <summary>
        /// Arranges the ticks and items of the panel according to their dates
        /// </summary>
        /// <param name="finalSize">The final area allocated to the panel</param>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // While m_bIgnoreArrange is set, children keep their previous arrange rectangles.
            if (!m_bIgnoreArrange)
            {
                for (int i = 0; i < VisualChildrenCount; i++)
                {
                    Visual visual = GetVisualChild(i);

                    // Children that are neither ticks nor items keep both dates at
                    // DateTime.MinValue, so they span zero height at the panel's StartDate offset.
                    DateTime startDate = new DateTime(), endDate = new DateTime();
                    if (visual is IFWTimelineTick)
                    {
                        startDate = (((IFWTimelineTick) visual).Date);
                        try
                        {
                            // A tick whose end date would pass DateTime.MaxValue is clamped there
                            // instead of failing the layout pass.
                            endDate = ((IFWTimelineTick) visual).Level.Duration.GetEndDate(startDate);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            endDate = DateTime.MaxValue;
                        }
                    }
                    else if (visual is IFWTimelineItem)
                    {
                        startDate = ((IFWTimelineItem)visual).StartDate;
                        // This addition can throw when StartDate plus Duration exceeds
                        // DateTime.MaxValue; no clamp is applied for items.
                        endDate = startDate + ((IFWTimelineItem)visual).Duration;
                    }
                    Point startPoint = GetPointFromDate(startDate);
                    Point endPoint = GetPointFromDate(endDate);

                    FrameworkElement element = visual as FrameworkElement;

                    // A zero Duration or zero ActualHeight produces NaN or infinity; such children
                    // are collapsed to an empty rect instead of being arranged at invalid
                    // coordinates.
                    if (IFWMathHelper.IsValidNumeric(startPoint.X) && IFWMathHelper.IsValidNumeric(startPoint.Y) &&
                        IFWMathHelper.IsValidNumeric(endPoint.X) && IFWMathHelper.IsValidNumeric(endPoint.Y))
                    {
                        if (element != null)
                        {
                            // Height is never below MinHeight, so very short spans stay visible;
                            // every child takes the full panel width.
                            element.Arrange(new Rect(startPoint, new Size(finalSize.Width, Math.Max(endPoint.Y - startPoint.Y,
                                element.MinHeight))));
                        }
                    }
                    else
                    {
                        if (element != null)
                        {
                            element.Arrange(new Rect());
                        }
                    }
                }
            }
            return finalSize;
        }

        #endregion

        #region Position to Date conversions (for CLI callers)

        /// <summary>
        /// Returns the absolute position in the panel where an item should be placed to reflect a specified start date
        /// </summary>
        /// <param name="date">The date to convert</param>
        /// <returns>The position matching the date</returns>
        public override Point GetPointFromDate(DateTime date)
        {
            TimeSpan duration = date - StartDate;

            // Example: StartDate 08:00, Duration 10 h, ActualHeight 500; 13:00 is half the
            // duration and maps to Y = 250.
            return new Point(0, (duration.Ticks / (double)Duration.Ticks) * ActualHeight);
        }

        /// <summary>
        /// Returns the start date that correspond to the specified point
        /// </summary>
        /// <param name="point">The position to convert</param>
        /// <returns>The date matching the position</returns>
        public override DateTime GetDateFromPoint(Point point)
        {
            // Inverse of GetPointFromDate: with the same numbers, Y = 250 maps back to 08:00 plus
            // 5 h. The cast to long truncates fractional ticks.
            double ticks = (point.Y * Duration.Ticks) / ActualHeight;
            return this.StartDate.Add(TimeSpan.FromTicks((long)ticks));
        }

        #endregion
    }
}
