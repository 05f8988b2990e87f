/*
 * Moves a timeline item by changing its Y offset and start date instead of an X position, for both
 * drags and arrow keys. InitializeMove records the item's start date and vertical offset.
 * PerformMove adds the whole drag so far to those saved values each time, not to the current ones,
 * so truncation does not build up across steps. Horizontal distance becomes whole hours, days or
 * months, chosen by the Duration of the parent IFWTimelinePanel found by
 * UpdateParentAdornerElement.
 */
using SellaNex.Controls.ItemsCollections.Timeline;
using SellaNex.Helpers;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;


namespace SellaNex.Composer.Extension.DotNet
{
    class TimelineMoveManipulationThumb : MoveManipulationThumb
    {
        /// <summary>
        /// Duration limits in days: up to 5 days the unit is an hour, up to 250 days a day, and
        /// beyond that a month.
        /// </summary>
        private const int m_nHourThreshold = 5, m_nDayThreshold = 250;

        private DateTime m_datOriginalStartDate;
        private double m_dOriginalY;

        /// <summary>
        /// Empty override: base-class requests to write X and Y do nothing, because this thumb
        /// writes Y and ItemStartDate itself.
        /// </summary>
        protected override void UpdatePositionProperties(double dX, double dY, bool bUndoable)
        {
        }

        protected override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);
            if (IsMainMoveManipulationThumb)
            {
                IFWTimelineItem refItem = AdornedItem as IFWTimelineItem;
                // Key.Left through Key.Down spans exactly the four arrow keys in the Key
                // enumeration.
                if (refItem != null && m_refParentAdornedElement != null && refKey >= Key.Left && refKey <= Key.Down)
                {
                    // Ctrl with an arrow key leaves the item unchanged here.
                    if (refModifierKeys != ModifierKeys.Control)
                    {
                        DateTime datStartDate = refItem.StartDate;
                        int nY = (int)IFWTimelineHorizontalPanel.GetVerticalOffset(refItem);
                        // Shift alone selects the base class's larger step.
                        int nStep = refModifierKeys == ModifierKeys.Shift ? m_dShiftStep : m_dDefaultStep;

                        if (refKey == Key.Right)
                        {
                            // Example: a panel showing 3 days moves the start by one hour, 30 days
                            // by one day, and 365 days by one month.
                            if ((m_refParentAdornedElement as IFWTimelinePanel).Duration <= TimeSpan.FromDays(m_nHourThreshold))
                            {
                                datStartDate = datStartDate.AddHours(1);
                            }
                            else if ((m_refParentAdornedElement as IFWTimelinePanel).Duration <= TimeSpan.FromDays(m_nDayThreshold))
                            {
                                datStartDate = datStartDate.AddDays(1);
                            }
                            else // Month
                            {
                                datStartDate = datStartDate.AddMonths(1);
                            }
                        }
                        else if (refKey == Key.Left)
                        {
                            if ((m_refParentAdornedElement as IFWTimelinePanel).Duration <= TimeSpan.FromDays(m_nHourThreshold))
                            {
                                datStartDate = datStartDate.AddHours(-1);
                            }
                            else if ((m_refParentAdornedElement as IFWTimelinePanel).Duration <= TimeSpan.FromDays(m_nDayThreshold))
                            {
                                datStartDate = datStartDate.AddDays(-1);
                            }
                            else // Month
                            {
                                datStartDate = datStartDate.AddMonths(-1);
                            }
                        }
                        else if (refKey == Key.Down)
                        {
                            nY += nStep;
                        }
                        else if (refKey == Key.Up)
                        {
                            nY -= nStep;
                        }

                        // Both properties are written for every arrow key, so Up or Down also
                        // rewrites the unchanged date. Only the date write passes true as the
                        // undoable flag.
                        UpdateProperty("Y", nY.ToString(CultureInfo.InvariantCulture), false, true);
                        UpdateProperty("ItemStartDate", datStartDate.ToString(CultureInfo.InvariantCulture), true, true);
                    }
                }
            }
        }

        public override void InitializeMove()
        {
            IFWTimelineItem refItem = AdornedItem as IFWTimelineItem;
            if (refItem != null)
            {
                m_datOriginalStartDate = refItem.StartDate;
                        
                if (m_refParentAdornedElement != null)
                {
                    // m_dOriginalY is refreshed only when the panel is known; otherwise the value
                    // from the previous move stays.
                    m_bIsInitiallyMoving = false;
                    m_dOriginalY = IFWTimelineHorizontalPanel.GetVerticalOffset(refItem);
                }
            }
        }

        protected override void PerformMove(double dCumulatedOffsetX, double dCumulatedOffetY)
        {
            // update Y
            double dY = m_dOriginalY + dCumulatedOffetY;
            // Y is cut to whole pixels, truncating toward zero.
            UpdateProperty("Y", ((int)dY).ToString(CultureInfo.InvariantCulture), false, true);

            // update StartDate
            IFWTimelineItem item = AdornedItem as IFWTimelineItem;
            if (m_refParentAdornedElement != null && item != null)
            {
                DateTime datMove = m_datOriginalStartDate;

                if ((m_refParentAdornedElement as IFWTimelinePanel).Duration <= TimeSpan.FromDays(m_nHourThreshold)) // mode hour
                {
                    // Unit width is the panel's pixel width divided by the number of units it
                    // shows. Example: 1200 pixels over 48 hours gives 25 pixels per hour. A
                    // 60-pixel drag gives (int)2.4 = 2 hours, and a -30-pixel drag gives -1, since
                    // the cast truncates toward zero.
                    double dHourWidth = (m_refParentAdornedElement as IFWTimelinePanel).ActualWidth / (m_refParentAdornedElement as IFWTimelinePanel).Duration.TotalHours;
                    int nOffset = (int)(dCumulatedOffsetX / dHourWidth);
                    // Positive and negative offsets both move the date; a zero offset keeps the
                    // original start date.
                    if (nOffset != 0)
                    {
                        datMove = m_datOriginalStartDate.AddHours(nOffset);
                    }
                }
                else if ((m_refParentAdornedElement as IFWTimelinePanel).Duration <= TimeSpan.FromDays(m_nDayThreshold)) // mode day
                {
                    double dDayWidth = (m_refParentAdornedElement as IFWTimelinePanel).ActualWidth / (m_refParentAdornedElement as IFWTimelinePanel).Duration.TotalDays;
                    int nOffset = (int)(dCumulatedOffsetX / dDayWidth);
                    if (nOffset != 0)
                    {
                        datMove = m_datOriginalStartDate.AddDays(nOffset);
                    }
                }
                else // mode month
                {
                    // Months are counted as 30 days: 1200 pixels over 360 days is 12 months of 100
                    // pixels each.
                    double dMonthWidth = (m_refParentAdornedElement as IFWTimelinePanel).ActualWidth / ((m_refParentAdornedElement as IFWTimelinePanel).Duration.TotalDays / 30.0);
                    int nOffset = (int)(dCumulatedOffsetX / dMonthWidth);
                    if (nOffset != 0)
                    {
                        datMove = m_datOriginalStartDate.AddMonths(nOffset);
                    }
                }

                // The date property is written only when the result is later than
                // DateTime.MinValue.
                if(datMove > DateTime.MinValue) 
                {
                    UpdateProperty("ItemStartDate", datMove.ToString(CultureInfo.InvariantCulture), false, true);
                }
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
