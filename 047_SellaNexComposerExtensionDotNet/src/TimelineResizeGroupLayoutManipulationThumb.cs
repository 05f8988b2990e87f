/*
 * Turns resize drags on a timeline item into writes of its Y, Width, Height and ItemStartDate
 * design properties. InitializeResize saves the item's size, width-to-height ratio, start date and
 * vertical offset, and opens a continuous change on Width and Height that FinalizeResize closes.
 * Each PerformResize starts again from those saved values. It gets a clamped height from the
 * vertical handle, then a clamped width or whole-unit date shift from the horizontal handle, then
 * applies a ratio-based minimum and works out Y before writing. The two crossed flags are cleared
 * at the start of each PerformResize and set by every clamp, including ClampOffset.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Globalization;

using SellaNex.Composer.Common;
using SellaNex.Controls.ItemsCollections.Timeline;
using SellaNex.Helpers;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Resize thumb for timeline items. The left handle moves the start date in whole time units
    /// and narrows the item to match. The right handle changes the width. The top and bottom
    /// handles change the height and move Y so the opposite edge stays in place.
    /// </summary>
    class TimelineResizeGroupLayoutManipulationThumb : ResizeManipulationThumb
    {
        /// <summary>
        /// Duration limits in days for the unit of a left-handle step: up to 5 days an hour, up to
        /// 250 days a day, and beyond that a month.
        /// </summary>
        private const int m_nHourThreshold = 5, m_nDayThreshold = 250;

        /// <summary>
        /// Set when a width or height limit was applied in the current PerformResize; they decide
        /// whether Y is recomputed from the final height.
        /// </summary>
        private bool minMaxWidthCrossed;
        private bool minMaxHeightCrossed;

        private DateTime m_datOriginalStartDate;
        private double m_dOriginalY;

        /// <summary>
        /// The X argument is ignored. Width is written only when IsWidthPropertyBound is false.
        /// Height and Y are written only when IsHeightPropertyBound is false, and holding Alt alone
        /// also skips Y.
        /// </summary>
        protected override void UpdatePositionAndSizeProperties(double dX, double dY, double dWidth, double dHeight, bool bUndoable)
        {
            bool bIsWidthPropertyBound = !IsWidthPropertyBound;
            bool bIsHeightPropertyBound = !IsHeightPropertyBound; 
            bool bIsYPropertyBound = !IsHeightPropertyBound;

            // "Alt" option resizes item without resizing its equilibrium
            if (Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt)
            {
                bIsYPropertyBound = false;
            }

            if (bIsYPropertyBound)
            {
                // Y goes through UpdateProperty with the caller's undoable flag, while Width and
                // Height are set on their view models directly whatever bUndoable is.
                UpdateProperty("Y", ((int)dY).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (bIsWidthPropertyBound)
            {
                DesignPropertyVM propertyWidth = DesignComposite.GetProperty("Width");
                if (propertyWidth != null)
                {
                    // Only a default or explicit value is replaced; any other kind of value on the
                    // property is left as it is. The size is truncated to a whole number.
                    if (propertyWidth.Value is DesignDefaultValueVM || propertyWidth.Value is DesignExplicityValueVM)
                    {
                        propertyWidth.SetValue(new DesignExplicityValueVM((int)dWidth));
                    }
                }
            }

            if (bIsHeightPropertyBound)
            {
                DesignPropertyVM propertyHeight = DesignComposite.GetProperty("Height");
                if (propertyHeight != null)
                {
                    if (propertyHeight.Value is DesignDefaultValueVM || propertyHeight.Value is DesignExplicityValueVM)
                    {
                        propertyHeight.SetValue(new DesignExplicityValueVM((int)dHeight));
                    }
                }
            }
        }

        /// <summary>
        /// A handle is disabled when the dimension it changes is bound: left and right handles for
        /// a bound width, top and bottom handles for a bound height. A corner handle is disabled if
        /// either is bound, and centered or stretched handles stay enabled.
        /// </summary>
        protected override void UpdateIsEnabledProperty()
        {
            bool bIsEnabled = true;

            if (IsWidthPropertyBound)
            {
                if (HorizontalAlignment == System.Windows.HorizontalAlignment.Left
                    || HorizontalAlignment == System.Windows.HorizontalAlignment.Right)
                {
                    bIsEnabled = false;
                }
            }
            
            if (IsHeightPropertyBound)
            {
                if (VerticalAlignment == System.Windows.VerticalAlignment.Top
                    || VerticalAlignment == System.Windows.VerticalAlignment.Bottom)
                {
                    bIsEnabled = false;
                }
            }

            IsEnabled = bIsEnabled;
        }

        /// <summary>
        /// Nothing is captured when no IFWTimelineItem is found, so a later PerformResize works
        /// from the values of the previous resize.
        /// </summary>
        protected override void InitializeResize()
        {
            IFWTimelineItem refItem = IFWVisualHelper.FindAncestor<IFWTimelineItem>(AdornedItem);
            if (refItem != null)
            {
                // This is double division, so a zero ActualHeight gives infinity, or NaN when the
                // width is zero too, rather than an exception.
                m_dRatio = refItem.ActualWidth / refItem.ActualHeight;

                m_datOriginalStartDate = refItem.StartDate;
                        
                if (m_refParentAdornedElement != null)
                {
                    // Refreshed only when the timeline panel is known.
                    m_dOriginalY = IFWTimelineHorizontalPanel.GetVerticalOffset(refItem);
                }

                m_sizOriginalSize = new Size(refItem.ActualWidth, refItem.ActualHeight);

                DesignPropertyVM propertyWidth = DesignComposite.GetProperty("Width");
                if (propertyWidth != null)
                {
                    // Paired with EndContinueousPropertyChange in FinalizeResize.
                    propertyWidth.InitializeContinueousPropertyChange();
                }
                DesignPropertyVM propertyHeight = DesignComposite.GetProperty("Height");
                if (propertyHeight != null)
                {
                    propertyHeight.InitializeContinueousPropertyChange();
                }
            }
        }

        protected override void PerformResize(Point deltaPoint, Point localDeltaPoint)
        {
            // Cleared on every call because the result is recomputed from the original size, not
            // from the previous step.
            minMaxWidthCrossed = false;
            minMaxHeightCrossed = false;
            FrameworkElement parent = AdornedItem as FrameworkElement;
            if (parent == null)
                return;

            Point realDelta = new Point(0, 0);
            Point realDelta2 = new Point(0, 0);
            double newHeight = m_sizOriginalSize.Height;
            double newWidth = m_sizOriginalSize.Width;

            // The signs are chosen so that subtracting the delta from the original size grows the
            // item when a handle is dragged outward. Example: with an original height of 100,
            // dragging the bottom handle 30 pixels down gives localDeltaY = -30 and height 130.
            // Dragging the top handle 30 pixels down gives 70. A right-handle drag of 40 pixels to
            // the right gives localDeltaX = -40 and adds 40 to the width.
            double localDeltaY = VerticalAlignment == VerticalAlignment.Bottom ? -localDeltaPoint.Y : localDeltaPoint.Y;
            double localDeltaX = HorizontalAlignment == HorizontalAlignment.Left ? localDeltaPoint.X : -localDeltaPoint.X;

            switch (VerticalAlignment)
            {
                // The bottom edge moves, so the top edge and Y stay put; realDelta remains zero.
                case VerticalAlignment.Bottom:
                    {
                        // A height of zero or less, or any height at or below MinHeight, becomes
                        // MinHeight, and a height at or above MaxHeight becomes MaxHeight. WPF's
                        // default MaxHeight is infinity, so that branch applies only when a limit
                        // is set.
                        if (m_sizOriginalSize.Height - localDeltaY > 0)
                        {
                            realDelta.Y = 0;
                            realDelta.X = 0;
                            if (m_sizOriginalSize.Height - (localDeltaY) <= parent.MinHeight)
                            {
                                newHeight = parent.MinHeight;
                                minMaxHeightCrossed = true;
                            }
                            else if ((m_sizOriginalSize.Height - (localDeltaY)) >= parent.MaxHeight)
                            {
                                newHeight = parent.MaxHeight;
                                minMaxHeightCrossed = true;
                            }
                            else
                            {
                                newHeight = m_sizOriginalSize.Height -  localDeltaY;
                            }
                        }
                        else
                        {
                            newHeight = parent.MinHeight;
                            minMaxHeightCrossed = true;
                        }
                    }
                    break;
                case VerticalAlignment.Top:
                    {
                        if (m_sizOriginalSize.Height - localDeltaY > 0)
                        {
                            // The top edge follows the drag, so Y shifts by the same delta:
                            // dragging down 30 moves Y down 30 and shrinks the height by 30.
                            realDelta.Y = localDeltaY;
                            realDelta.X = 0;
                            if (m_sizOriginalSize.Height - (localDeltaY) <= parent.MinHeight)
                            {
                                newHeight = parent.MinHeight;
                                minMaxHeightCrossed = true;
                            }
                            else if ((m_sizOriginalSize.Height - (localDeltaY)) >= parent.MaxHeight)
                            {
                                newHeight = parent.MaxHeight;
                                minMaxHeightCrossed = true;
                            }
                            else
                            {
                                newHeight = m_sizOriginalSize.Height - localDeltaY;
                            }
                        }
                        else
                        {
                            newHeight = parent.MinHeight;
                            minMaxHeightCrossed = true;
                        }
                    }
                    break;
            }

            switch (HorizontalAlignment)
            {
                // The left handle uses the raw localDeltaPoint.X, so dragging right moves the
                // start later and narrows the item.
                case HorizontalAlignment.Left:
                    {
                        IFWTimelineItem refItem = IFWVisualHelper.FindAncestor<IFWTimelineItem>(AdornedItem);
                        if (refItem != null && m_refParentAdornedElement != null)
                        {
                            DateTime datResize = DateTime.MinValue;

                            if ((m_refParentAdornedElement as IFWTimelinePanel).Duration <= TimeSpan.FromDays(m_nHourThreshold)) // mode hour
                            {
                                // Example: 1200 pixels over 48 hours gives 25 pixels per hour. A
                                // 60-pixel drag gives (int)2.4 = 2, so the start moves 2 hours
                                // later and the width shrinks by 50.
                                double dHourWidth = (m_refParentAdornedElement as IFWTimelinePanel).ActualWidth / (m_refParentAdornedElement as IFWTimelinePanel).Duration.TotalHours;
                                int nOffset = ClampOffset((int)(localDeltaPoint.X / dHourWidth), dHourWidth, parent);
                                datResize = m_datOriginalStartDate.AddHours(nOffset);
                                newWidth = m_sizOriginalSize.Width - (nOffset * dHourWidth);
                            }
                            else if ((m_refParentAdornedElement as IFWTimelinePanel).Duration <= TimeSpan.FromDays(m_nDayThreshold)) // mode day
                            {
                                double dDayWidth = (m_refParentAdornedElement as IFWTimelinePanel).ActualWidth / (m_refParentAdornedElement as IFWTimelinePanel).Duration.TotalDays;
                                int nOffset = ClampOffset((int)(localDeltaPoint.X / dDayWidth), dDayWidth, parent);
                                datResize = m_datOriginalStartDate.AddDays(nOffset);
                                newWidth = m_sizOriginalSize.Width - (nOffset * dDayWidth);
                            }
                            else // mode month
                            {
                                // A month is counted as 30 days when working out its width.
                                double dMonthWidth = (m_refParentAdornedElement as IFWTimelinePanel).ActualWidth / ((m_refParentAdornedElement as IFWTimelinePanel).Duration.TotalDays / 30.0);
                                int nOffset = ClampOffset((int)(localDeltaPoint.X / dMonthWidth), dMonthWidth, parent);
                                datResize = m_datOriginalStartDate.AddMonths(nOffset);
                                newWidth = m_sizOriginalSize.Width - (nOffset * dMonthWidth);
                            }

                            // The offset is limited in whole units so the width stays within
                            // MinWidth and MaxWidth.
                            UpdateProperty("ItemStartDate", datResize.ToString(CultureInfo.InvariantCulture), false, false);
                        }
                    }
                    break;
                case HorizontalAlignment.Right:
                    {
                        if (m_sizOriginalSize.Width - localDeltaX > 0)
                        {
                            realDelta2.Y = 0;
                            realDelta2.X = 0;
                            if (m_sizOriginalSize.Width - (localDeltaX) <= parent.MinWidth)
                            {
                                newWidth = parent.MinWidth;
                                minMaxWidthCrossed = true;
                            }
                            else if ((m_sizOriginalSize.Width - (localDeltaX)) >= parent.MaxWidth)
                            {
                                newWidth = parent.MaxWidth;
                                minMaxWidthCrossed = true;
                            }
                            else
                            {
                                newWidth = m_sizOriginalSize.Width - localDeltaX;
                            }
                        }
                        else
                        {
                            newWidth = parent.MinWidth;
                            minMaxWidthCrossed = true;
                        }
                    }
                    break;
            }


            // Keeps the original shape at the minimum size. A wide item (ratio above 1) at
            // MinHeight gets a width of MinHeight times the ratio, replacing the width worked out
            // above. A tall item at MinWidth gets a height of MinWidth divided by the ratio.
            // Example: ratio 2 and MinHeight 10 give width 20. A ratio of exactly 1 is not
            // adjusted.
            if (newHeight <= parent.MinHeight && m_dRatio > 1)
            {
                newHeight = parent.MinHeight;
                newWidth = newHeight * m_dRatio;
            }
            else if (newWidth <= parent.MinWidth && m_dRatio < 1)
            {
                newWidth = parent.MinWidth;
                newHeight = newWidth / m_dRatio;
            }
            // For a Top handle within limits, this already equals the original Y plus the height
            // lost. For any vertical alignment other than Top or Bottom, realDelta stays zero and
            // Y is unchanged.
            double newY = m_dOriginalY + realDelta.Y + realDelta2.Y;
            // When a limit is hit, Y (the item's top) follows the clamped height, so the edge
            // opposite the dragged handle stays where it was.
            if (minMaxWidthCrossed || minMaxHeightCrossed)
            {
                if (VerticalAlignment == VerticalAlignment.Bottom)
                {
                    newY = m_dOriginalY;
                }
                else if (VerticalAlignment == VerticalAlignment.Top)
                {
                    newY = m_dOriginalY + (m_sizOriginalSize.Height - newHeight);
                }
            }

            // X is passed as 0, which UpdatePositionAndSizeProperties ignores.
            UpdatePositionAndSizeProperties(0, newY, newWidth, newHeight, false);
        }

        /// <summary>
        /// dMax is rounded down and dMin up, so the clamped offset leaves the width on or inside
        /// MinWidth and MaxWidth. Example: width 200, MinWidth 20 and 25 pixels per unit give dMax
        /// = floor(7.2) = 7, so an offset of 9 becomes 7 and the width 25. An infinite MaxWidth
        /// makes dMin negative infinity, so no lower clamp applies.
        /// </summary>
        private int ClampOffset(int nOffset, double dUnitWidth, FrameworkElement parent)
        {
            double dMax = Math.Floor((m_sizOriginalSize.Width - parent.MinWidth) / dUnitWidth);
            double dMin = Math.Ceiling((m_sizOriginalSize.Width - parent.MaxWidth) / dUnitWidth);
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
        /// Closes the continuous changes opened in InitializeResize, for whichever of Width and
        /// Height exists.
        /// </summary>
        protected override void FinalizeResize(TimeSpan timDragTime, Point ptTotalDelta)
        {
            DesignPropertyVM propertyWidth = DesignComposite.GetProperty("Width");
            if (propertyWidth != null)
            {
                propertyWidth.EndContinueousPropertyChange();
            }
            DesignPropertyVM propertyHeight = DesignComposite.GetProperty("Height");
            if (propertyHeight != null)
            {
                propertyHeight.EndContinueousPropertyChange();
            }
        }

        /// <summary>
        /// Looks for the nearest IFWTimelinePanel ancestor only while the item is visible;
        /// otherwise the previous reference is kept.
        /// </summary>
        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible)
            {
                m_refParentAdornedElement = IFWVisualHelper.FindAncestor<IFWTimelinePanel>(AdornedItem);
            }
        }
    }
}
