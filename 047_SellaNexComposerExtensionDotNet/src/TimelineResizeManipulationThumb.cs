/*
 * Resize handle for items on a timeline panel, where horizontal extent stands for time. The left
 * handle moves the item's start date in whole hour, day or month steps, while the right, top and
 * bottom handles change Width and Height directly. InitializeResize records the item's size,
 * aspect ratio, start date and vertical offset. On each move, PerformResize recomputes from those
 * values, clamps to the element's Min/Max sizes and writes through
 * UpdatePositionAndSizeProperties. UpdateParentAdornerElement must already have found the
 * enclosing timeline panel.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SellaNex.Controls.ItemsCollections.Timeline;
using SellaNex.Helpers;
using Scene.Plugin.Composer.Controls;

namespace SellaNex.Composer.Extension.DotNet
{
    internal class TimelineResizeManipulationThumb : ResizeManipulationThumb
    {
        #region Fields
        /// <summary>
        /// Timelines whose Duration is at most this many days move the start date in hour steps.
        /// </summary>
        private const int m_nHourThreshold = 5;
        /// <summary>
        /// Durations up to this many days use day steps; longer durations use month steps, each
        /// drawn as 30 days wide.
        /// </summary>
        private const int m_nDayThreshold = 250;

        /// <summary>
        /// Set whenever a width or height limit clamps the result, and reset at the start of each
        /// PerformResize call. When set, Y is pinned instead of following the pointer.
        /// </summary>
        private bool minMaxWidthCrossed;
        private bool minMaxHeightCrossed;

        /// <summary>
        /// Captured in InitializeResize; every resize step is computed from these values, not from
        /// the item's current values.
        /// </summary>
        private DateTime m_datOriginalStartDate;
        private double m_dOriginalY;
        #endregion

        /// <summary>
        /// dX is ignored, so no horizontal position is ever written. Values are truncated toward
        /// zero before being formatted with the invariant culture, so 12.9 becomes "12" and -3.7
        /// becomes "-3". A data-bound Width or Height is never overwritten.
        /// </summary>
        protected override void UpdatePositionAndSizeProperties(double dX, double dY, double dWidth, double dHeight, bool bUndoable)
        {
            bool updateWidth = !IsWidthPropertyBound;
            bool updateHeight = !IsHeightPropertyBound;

            bool updateY = !IsHeightPropertyBound;
            // Only Alt on its own keeps Y in place; Alt combined with another modifier does not
            // match.
            if (Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt)
            {
                updateY = false;
            }

            // Order is important
            if (updateY)
            {
                UpdateProperty("Y", ((int)dY).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (updateWidth)
            {
                UpdateProperty("Width", ((int)dWidth).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (updateHeight)
            {
                UpdateProperty("Height", ((int)dHeight).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }
        }

        /// <summary>
        /// Disables a handle that would change a bound dimension: the left and right handles when
        /// Width is bound, the top and bottom handles when Height is bound. A corner handle is
        /// disabled if either dimension is bound.
        /// </summary>
        protected override void UpdateIsEnabledProperty()
        {
            bool enabled = true;

            if (IsWidthPropertyBound)
            {
                if (HorizontalAlignment == HorizontalAlignment.Left || HorizontalAlignment == HorizontalAlignment.Right)
                {
                    enabled = false;
                }
            }

            if (IsHeightPropertyBound)
            {
                if (VerticalAlignment == VerticalAlignment.Top || VerticalAlignment == VerticalAlignment.Bottom)
                {
                    enabled = false;
                }
            }

            IsEnabled = enabled;
        }

        /// <summary>
        /// Takes the drag's starting state from the enclosing timeline item; without one, the
        /// fields keep whatever an earlier drag left. The original offset is read only once
        /// UpdateParentAdornerElement has set the parent panel.
        /// </summary>
        protected override void InitializeResize()
        {

            // Initialize ratio
            IFWTimelineItem timelineItem = AdornedItem.FindAncestor<IFWTimelineItem>();
            if (timelineItem != null)
            {
                m_dRatio = timelineItem.ActualWidth / timelineItem.ActualHeight;
                m_datOriginalStartDate = timelineItem.StartDate;

                if (m_refParentAdornedElement != null)
                {
                    m_dOriginalY = IFWTimelineHorizontalPanel.GetVerticalOffset(timelineItem);
                }
                m_sizOriginalSize = new Size(timelineItem.ActualWidth, timelineItem.ActualHeight);
            }
        }

        /// <summary>
        /// Every size is the captured original minus localDeltaPoint, so each call starts over from
        /// the drag's origin instead of building on the last call.
        /// </summary>
        protected override void PerformResize(Point deltaPoint, Point localDeltaPoint)
        {
            // Local
            minMaxWidthCrossed = false;
            minMaxHeightCrossed = false;

            // Try to get the associetd FrameworkElement to define min max
            FrameworkElement elt = AdornedItem as FrameworkElement;
            if (elt == null)
            {
                return;
            }

            // Helper variables
            Point computedPosition = new Point(0, 0);
            Point computedSize = new Point(0, 0);

            // Delta points
            double newHeight = m_sizOriginalSize.Height;
            double newWidth = m_sizOriginalSize.Width;
            // The signs are flipped so that a positive delta always shrinks the item. For example,
            // dragging the bottom handle down 20 gives verticalDelta -20, and a height of 100
            // becomes 120.
            double verticalDelta = VerticalAlignment == VerticalAlignment.Bottom ? -localDeltaPoint.Y : localDeltaPoint.Y;
            double horizontalDelta = HorizontalAlignment == HorizontalAlignment.Left ? localDeltaPoint.X : -localDeltaPoint.X;

            switch (VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    // A drag that would leave the height at zero or below falls back to MinHeight.
                    // Otherwise the height is clamped into MinHeight..MaxHeight, and reaching
                    // either limit marks minMaxHeightCrossed.
                    if (m_sizOriginalSize.Height - verticalDelta > 0)
                    {
                        computedPosition.Y = 0;
                        computedPosition.X = 0;

                        if (m_sizOriginalSize.Height - verticalDelta <= elt.MinHeight)
                        {
                            newHeight = elt.MinHeight;
                            minMaxHeightCrossed = true;
                        }
                        else if (m_sizOriginalSize.Height - verticalDelta >= elt.MaxHeight)
                        {
                            newHeight = elt.MaxHeight;
                            minMaxHeightCrossed = true;
                        }
                        else
                        {
                            newHeight = m_sizOriginalSize.Height - verticalDelta;
                        }
                    }
                    else
                    {
                        newHeight = elt.MinHeight;
                        minMaxHeightCrossed = true;
                    }
                    break;
                case VerticalAlignment.Top:
                    if (m_sizOriginalSize.Height - verticalDelta > 0)
                    {
                        // The top edge follows the pointer: dragging down 20 on a height of 100
                        // shifts Y by 20 and leaves a height of 80.
                        computedPosition.Y = verticalDelta;
                        computedPosition.X = 0;

                        if (m_sizOriginalSize.Height - verticalDelta <= elt.MinHeight)
                        {
                            newHeight = elt.MinHeight;
                            minMaxHeightCrossed = true;
                        }
                        else if (m_sizOriginalSize.Height - verticalDelta >= elt.MaxHeight)
                        {
                            newHeight = elt.MaxHeight;
                            minMaxHeightCrossed = true;
                        }
                        else
                        {
                            newHeight = m_sizOriginalSize.Height - verticalDelta;
                        }
                    }
                    else
                    {
                        newHeight = elt.MinHeight;
                        minMaxHeightCrossed = true;
                    }
                    break;
            }

            switch (HorizontalAlignment)
            {
                // The left handle moves the start date rather than the position. The width changes
                // in whole snapped steps, limited so it stays within MinWidth and MaxWidth.
                case HorizontalAlignment.Left:
                    IFWTimelineItem timelineItem = AdornedItem.FindAncestor<IFWTimelineItem>();
                    if (timelineItem != null && m_refParentAdornedElement != null)
                    {
                        // Compute delta
                        DateTime deltaDateTime;
                        double linearInterval;
                        int multiplier;
                        // The width of one step on screen is ActualWidth divided by the number of
                        // hours, days or 30-day months shown. For example, ActualWidth 960 over 4
                        // days gives 10 per hour. A drag of 35 then truncates to 3 steps, so the
                        // start date moves 3 hours later and the width shrinks by 30.
                        if ((m_refParentAdornedElement as IFWTimelinePanel).Duration <= TimeSpan.FromDays(m_nHourThreshold))
                        {
                            // Hour granularity
                            linearInterval = (m_refParentAdornedElement as IFWTimelinePanel).ActualWidth / (m_refParentAdornedElement as IFWTimelinePanel).Duration.TotalHours;
                            multiplier = ClampOffset((int)(localDeltaPoint.X / linearInterval), linearInterval, elt);
                            deltaDateTime = m_datOriginalStartDate.AddHours(multiplier);
                            newWidth = m_sizOriginalSize.Width - multiplier * linearInterval;
                        }
                        else if ((m_refParentAdornedElement as IFWTimelinePanel).Duration <= TimeSpan.FromDays(m_nDayThreshold))
                        {
                            // Day granularity
                            linearInterval = (m_refParentAdornedElement as IFWTimelinePanel).ActualWidth / (m_refParentAdornedElement as IFWTimelinePanel).Duration.TotalDays;
                            multiplier = ClampOffset((int)(localDeltaPoint.X / linearInterval), linearInterval, elt);
                            deltaDateTime = m_datOriginalStartDate.AddDays(multiplier);
                            newWidth = m_sizOriginalSize.Width - multiplier * linearInterval;
                        }
                        else
                        {
                            // Month granularity
                            linearInterval = (m_refParentAdornedElement as IFWTimelinePanel).ActualWidth / ((m_refParentAdornedElement as IFWTimelinePanel).Duration.TotalDays / 30);
                            multiplier = ClampOffset((int)(localDeltaPoint.X / linearInterval), linearInterval, elt);
                            deltaDateTime = m_datOriginalStartDate.AddMonths(multiplier);
                            newWidth = m_sizOriginalSize.Width - multiplier * linearInterval;
                        }

                        // Update Date
                        UpdateProperty("ItemStartDate", deltaDateTime.ToString(CultureInfo.InvariantCulture), false, false);
                    }

                    break;
                case HorizontalAlignment.Right:
                    // Same rule as for the height: a result of zero or below falls back to
                    // MinWidth. Otherwise the width is clamped into MinWidth..MaxWidth, and
                    // reaching either limit marks minMaxWidthCrossed.
                    if (m_sizOriginalSize.Width - horizontalDelta > 0)
                    {
                        computedSize.Y = 0;
                        computedSize.X = 0;

                        if (m_sizOriginalSize.Width - horizontalDelta <= elt.MinWidth)
                        {
                            newWidth = elt.MinWidth;
                            minMaxWidthCrossed = true;
                        }
                        else if (m_sizOriginalSize.Width - horizontalDelta >= elt.MaxWidth)
                        {
                            newWidth = elt.MaxWidth;
                            minMaxWidthCrossed = true;
                        }
                        else
                        {
                            newWidth = m_sizOriginalSize.Width - horizontalDelta;
                        }
                    }
                    else
                    {
                        newWidth = elt.MinWidth;
                        minMaxWidthCrossed = true;
                    }
                    break;
            }

            // Ratio multiplier
            if (newHeight <= elt.MinHeight && m_dRatio > 1)
            {
                newHeight = elt.MinHeight;
                newWidth = newHeight * m_dRatio;
            }
            else if (newWidth <= elt.MinWidth && m_dRatio < 1)
            {
                newWidth = elt.MinWidth;
                newHeight = newWidth / m_dRatio;
            }

            double currentY = m_dOriginalY + computedPosition.Y + computedSize.Y;
            // When a limit was hit, Y (the item's top) follows the clamped height instead of the
            // pointer, so the edge opposite the dragged handle stays where it was.
            if (minMaxWidthCrossed || minMaxHeightCrossed)
            {
                if (VerticalAlignment == VerticalAlignment.Bottom)
                {
                    currentY = m_dOriginalY;
                }
                else if (VerticalAlignment == VerticalAlignment.Top)
                {
                    // Example: a top drag that would leave a height of 10 is clamped to MinHeight
                    // 40 on an original height of 100. Y becomes the original plus 60, so the
                    // bottom edge stays put.
                    currentY = m_dOriginalY + (m_sizOriginalSize.Height - newHeight);
                }
            }

            // Update the underlying XAML
            UpdatePositionAndSizeProperties(0, currentY, newWidth, newHeight, false);
        }

        /// <summary>
        /// Limits the left-handle step count so the width stays within MinWidth and MaxWidth.
        /// Example: with width 100, MinWidth 20 and step 25, dMax = floor(80/25) = 3, so 5 steps
        /// become 3. With an infinite MaxWidth, dMin is negative infinity and never clamps.
        /// </summary>
        private int ClampOffset(int nOffset, double dUnitWidth, FrameworkElement elt)
        {
            double dMax = Math.Floor((m_sizOriginalSize.Width - elt.MinWidth) / dUnitWidth);
            double dMin = Math.Ceiling((m_sizOriginalSize.Width - elt.MaxWidth) / dUnitWidth);
            if (nOffset > dMax)
            {
                minMaxWidthCrossed = true;
                return (int)dMax;
            }
            if (nOffset < dMin)
            {
                minMaxWidthCrossed = true;
                return (int)dMin;
            }
            return nOffset;
        }

        /// <summary>
        /// All property writes already happen in PerformResize, so the end of the drag adds
        /// nothing.
        /// </summary>
        protected override void FinalizeResize(TimeSpan timDragTime, Point ptTotalDelta)
        {
            // Nothing
        }

        /// <summary>
        /// Refreshes the cached timeline panel only when the adorned item exists and is visible;
        /// otherwise the previous panel is kept for the date steps and the original offset.
        /// </summary>
        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible)
            {
                m_refParentAdornedElement = AdornedItem.FindAncestor<IFWTimelinePanel>();
            }
        }
    }
}
