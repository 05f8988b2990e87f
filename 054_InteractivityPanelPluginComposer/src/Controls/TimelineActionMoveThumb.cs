/*
 * Moves a timeline item by dragging its thumb or by pressing arrow keys. On mouse down the item's
 * start date and vertical offset are saved. Each drag step turns the horizontal distance dragged
 * since the press into 100 ms steps and adds them to the saved start date, so moves are measured
 * from the press and are not chained. Holding Left Shift keeps only the axis that has moved
 * further. Left and Right shift the start date in time, and Up and Down change the item's vertical
 * offset.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Controls.ItemsCollections.Timeline;
namespace InteractivityPanel.Plugin.Composer.Controls
{
    public class TimelineActionMoveThumb : TimelineActionThumb
    {
        protected Point m_ptOriginalPosition;
        private DateTime m_datOriginalStartDate;
        private double m_dOriginalY;
        private IFWTimelineHorizontalPanel m_refTimelinePanel;
        /// <summary>
        /// Vertical offset steps for Up and Down: 1 normally, 10 when Shift is the only modifier.
        /// </summary>
        protected int m_dDefaultStep = 1;
        protected int m_dShiftStep = 10;

        private const int m_nMilisecondThreshold = 2;
        private const int m_nSecondThreshold = 10;

        protected override void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {
            double dDeltaPointX;
            double dDeltaPointY;

            // With Left Shift, only the axis with the larger cumulated distance is kept, truncated
            // to whole pixels; e.g. (15.7, -4.2) becomes (15, 0), and equal distances keep Y.
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                double dCumulatedX = Math.Abs(m_ptCumulatedLocalDelta.X);
                double dCumulatedY = Math.Abs(m_ptCumulatedLocalDelta.Y);

                if (dCumulatedX > dCumulatedY)
                {
                    dDeltaPointX = (int)m_ptCumulatedLocalDelta.X;
                    dDeltaPointY = 0;
                }
                else
                {
                    dDeltaPointX = 0;
                    dDeltaPointY = (int)m_ptCumulatedLocalDelta.Y;
                }
            }
            else
            {
                dDeltaPointX = m_ptCumulatedLocalDelta.X;
                dDeltaPointY = m_ptCumulatedLocalDelta.Y;
            }

            // Only the cumulated delta from the base class is used; the per-move arguments are not
            // read.
            PerformMove(dDeltaPointX, dDeltaPointY);
        }

        protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseDownEvent(sender, e);
            InitializeMove();
        }

        protected override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);
            // The panel here is the visual parent of the thumb itself, whereas InitializeMove uses
            // the visual parent of the item.
            m_refTimelinePanel = VisualTreeHelper.GetParent(this) as IFWTimelineHorizontalPanel;
            // Key values between Home and Select are exactly Left, Up, Right and Down; a modifier
            // set of exactly Control turns key handling off.
            if (AdornedItem != null && m_refTimelinePanel != null && refKey > Key.Home && refKey < Key.Select && refModifierKeys != ModifierKeys.Control)
            {
                DateTime datToTrans = AdornedItem.StartDate;
                int nVTrans = (int)IFWTimelineHorizontalPanel.GetVerticalOffset(AdornedItem);
                int dStep = refModifierKeys == ModifierKeys.Shift ? m_dShiftStep : m_dDefaultStep;
                if (refKey == Key.Right)
                {
                    // With a panel spanning 10 s or less, Right moves the start one second later.
                    if (m_refTimelinePanel.Duration <= TimeSpan.FromSeconds(m_nSecondThreshold))
                    {
                        datToTrans = datToTrans.AddSeconds(1);
                    }
                    else
                    {
                        if (m_refTimelinePanel.Duration <= TimeSpan.FromSeconds(m_nSecondThreshold))
                        {
                            datToTrans = datToTrans.AddMinutes(1);
                        }
                        else
                        {
                            datToTrans = datToTrans.AddHours(1);
                        }
                    }
                }
                else if (refKey == Key.Left)
                {
                    if (m_refTimelinePanel.Duration <= TimeSpan.FromSeconds(m_nSecondThreshold))
                    {
                        datToTrans = datToTrans.AddSeconds(-1);
                    }
                    else
                    {
                        if (m_refTimelinePanel.Duration <= TimeSpan.FromSeconds(m_nSecondThreshold))
                        {
                            datToTrans = datToTrans.AddMinutes(-1);
                        }
                        else
                        {
                            datToTrans = datToTrans.AddHours(-1);
                        }
                    }
                }
                else if (refKey == Key.Down)
                {
                    nVTrans += dStep;
                }
                else if (refKey == Key.Up)
                {
                    nVTrans -= dStep;
                }
                // The start date and vertical offset are both written back on every handled key,
                // even when only one of them changed.
                AdornedItem.StartDate = datToTrans;
                IFWTimelineHorizontalPanel.SetVerticalOffset(AdornedItem, nVTrans);
            }
        }

        protected void InitializeMove()
        {
            m_datOriginalStartDate = AdornedItem.StartDate;
            // PerformMove needs this panel; if the item's parent is not a timeline panel, dragging
            // changes nothing.
            m_refTimelinePanel = VisualTreeHelper.GetParent(AdornedItem) as IFWTimelineHorizontalPanel;
            if (m_refTimelinePanel != null)
            {
                m_dOriginalY = IFWTimelineHorizontalPanel.GetVerticalOffset(AdornedItem);
            }
        }

        protected void PerformMove(double dCumulatedOffsetX, double dCumulatedOffetY)
        {
            int nSnapLocation = (int)m_ptOriginalPosition.X;
            IFWTimelineItem refAdornedItem = AdornedItem;
            if (m_refTimelinePanel != null && refAdornedItem != null)
            {
                // This is pixels per 100 ms; e.g. 1000 pixels over 10 s gives
                // 1000 / 100 = 10.
                double dWidthBy100Ms = m_refTimelinePanel.ActualWidth /
                    (m_refTimelinePanel.Duration.TotalMilliseconds / 100);
                // Steps truncate toward zero; at 10 pixels per 100 ms a drag of 37 pixels gives 3
                // steps, or +300 ms, and -37 pixels gives -300 ms.
                int nOffsetStepToStart = (int)(dCumulatedOffsetX / dWidthBy100Ms);
                DateTime newDate = m_datOriginalStartDate.AddMilliseconds(nOffsetStepToStart*100);
                // A move that would place the item before the panel's start is dropped, and the
                // last accepted date stays.
                if (m_refTimelinePanel.StartDate <= newDate)
                {
                    refAdornedItem.StartDate = newDate;
                }
            }
        }

    }
}
