/*
 * Resizes an element inside an IFWResizePanel whose actual size differs from its content size. The
 * drag arithmetic is done in on-screen working units and converted back to model units on write.
 * InitializeResize finds the panel, takes the smaller of its width and height scale factors, and
 * snapshots the model position and size multiplied by that factor. PerformResize rebuilds size and
 * position from that snapshot and the drag delta, clamps them, and hands them to
 * UpdatePositionAndSizeProperties, which divides by the same factor before writing X, Y, Width and
 * Height. The factor and the snapshot are shared state, so InitializeResize must run before
 * PerformResize.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common;
using SellaNex.Helpers;
using SellaNex.Layouts;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Represents a  thumb with which you can resize
    /// an container element that is specified by the <see cref="AdornedItem"/> property.
    /// </summary>
    public class GroupLayoutResizeManipulationThumb : ResizeManipulationThumb
    {
       

        /// <summary>
        /// Per-step flags, set when a size reached a limit or a non-positive value. When either is
        /// set, the position is recomputed axis-aligned from the size difference.
        /// </summary>
        private bool minMaxWidthCrossed, minMaxHeightCrossed;
        /// <summary>
        /// Scale factors of the panel (actual size over content size), taken in InitializeResize.
        /// m_dMinRatio converts model units to working units and back.
        /// </summary>
        private double m_dWidthRatio, m_dHeightRatio, m_dMinRatio;

        /// <summary>
        /// Converts a working-unit position and size back to model units and writes them through
        /// UpdateProperty. Each value is divided by m_dMinRatio and truncated: a width of 60 with
        /// factor 0.5 is written as "120", and 60.9 gives 121.8, written as "121".
        /// </summary>
        protected override void UpdatePositionAndSizeProperties(double dX, double dY, double dWidth, double dHeight, bool bUndoable)
        {

            bool isWidthPropertyBound = IsWidthPropertyBound;
            bool isHeightPropertyBound = IsHeightPropertyBound;

            bool changeWidth = true, changeHeight = true, changeX = true, changeY = true;

            // In proportional mode a binding on either dimension blocks every write. Otherwise
            // each bound dimension blocks both its size and its matching position axis; for
            // example, a bound Width leaves X and Width untouched.
            if (AllowNonProportionalResize == false)
            {
                if (isWidthPropertyBound || isHeightPropertyBound)
                {
                    changeY = false;
                    changeX = false;
                    changeWidth = false;
                    changeHeight = false;
                }
            }
            else
            {
                changeY = (isHeightPropertyBound == false);
                changeX = (isWidthPropertyBound == false);
                changeHeight = (isHeightPropertyBound == false);
                changeWidth = (isWidthPropertyBound == false);
            }

            // With Alt as the sole modifier, the position is kept and only the size is written.
            if (Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt)
            {
                changeY = false;
                changeX = false;
            }

            if (changeX)
            {
                UpdateProperty("X", ((int)(dX / m_dMinRatio)).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (changeY)
            {
                UpdateProperty("Y", ((int)(dY / m_dMinRatio)).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (changeWidth)
            {
                UpdateProperty("Width", ((int)(dWidth / m_dMinRatio)).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (changeHeight)
            {
                UpdateProperty("Height", ((int)(dHeight / m_dMinRatio)).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }
        }

        /// <summary>
        /// Uses the same enabling rules as GroupLayoutResizeGroupLayoutManipulationThumb. In
        /// proportional mode either binding disables the thumb. Otherwise a bound width disables
        /// left and right edge thumbs, and a bound height disables top and bottom edge thumbs when
        /// the width rule did not apply.
        /// </summary>
        protected override void UpdateIsEnabledProperty()
        {
            bool isWidthPropertyBound = IsWidthPropertyBound;
            bool isHeightPropertyBound = IsHeightPropertyBound;

            bool isEnabled = true;

            if (AllowNonProportionalResize == false)
            {
                if (isWidthPropertyBound || isHeightPropertyBound)
                {
                    isEnabled = false;
                }
            }
            else
            {
                if (IsWidthPropertyBound && (HorizontalAlignment == HorizontalAlignment.Left || HorizontalAlignment == HorizontalAlignment.Right))
                {
                    isEnabled = false;
                }
                else if (IsHeightPropertyBound)
                {
                    if (VerticalAlignment == VerticalAlignment.Top || VerticalAlignment == VerticalAlignment.Bottom)
                    {
                        isEnabled = false;
                    }
                }
            }
            IsEnabled = isEnabled;
        }


        /// <summary>
        /// Computes the working scale and snapshots the model state in it. With ActualWidth 400
        /// over ContentWidth 800 (0.5) and ActualHeight 300 over ContentHeight 300 (1), m_dMinRatio
        /// is 0.5. A model rectangle at (40, 20) sized 100 by 60 then becomes (20, 10) sized 50 by
        /// 30.
        /// </summary>
        protected override void InitializeResize()
        {
            IFWResizePanel panel = IFWVisualHelper.FindAncestor<IFWResizePanel>(AdornedItem);
            m_dWidthRatio = panel.ActualWidth / panel.ContentWidth;
            m_dHeightRatio = panel.ActualHeight / panel.ContentHeight;

            m_dMinRatio = Math.Min(m_dWidthRatio, m_dHeightRatio);


            double designX = (double)(DesignComposite.GetModelProperty("X").CurrentValue);
            double designY = (double)(DesignComposite.GetModelProperty("Y").CurrentValue);
            double designWidth = (double)(DesignComposite.GetModelProperty("Width").CurrentValue);
            double designHeight = (double)(DesignComposite.GetModelProperty("Height").CurrentValue);
            double orientation = (double)(DesignComposite.GetModelProperty("Orientation").CurrentValue);


            // Ratio and angle come from the unscaled values. The ratio matches the scaled one
            // because both sides use the same factor.
            m_dRatio = designWidth / designHeight;
            m_dOrigineAngle = orientation * Math.PI / 180;

            double realDesignX = designX * m_dMinRatio;
            double realDesignY = designY * m_dMinRatio;
            m_ptOriginalPosition = new Point(realDesignX, realDesignY);
            m_sizOriginalSize = new Size(designWidth * m_dMinRatio, designHeight * m_dMinRatio);
        }

        /// <summary>
        /// Same drag arithmetic as in GroupLayoutResizeGroupLayoutManipulationThumb, done in the
        /// scaled working units. Deltas are signed so that positive shrinks, capped against each
        /// other by m_dRatio for corner thumbs, applied per edge with rotated position offsets, and
        /// clamped to the adorned element's limits.
        /// </summary>
        protected override void PerformResize(Point deltaPoint, Point localDeltaPoint)
        {
            minMaxWidthCrossed = false;
            minMaxHeightCrossed = false;

            Point newPosOffset = new Point(0, 0);
            Point newPosOffset2 = new Point(0, 0);


            // the default new height and width are equal to the original size
            double newHeight = m_sizOriginalSize.Height;
            double newWidth = m_sizOriginalSize.Width;
            // These limits are compared directly with the scaled working sizes, without dividing
            // by m_dMinRatio.
            double minWidth = (AdornedItem as FrameworkElement).MinWidth;
            double minHeight = (AdornedItem as FrameworkElement).MinHeight;
            double maxWidth = (AdornedItem as FrameworkElement).MaxWidth;
            double maxHeight = (AdornedItem as FrameworkElement).MaxHeight;

            // the ratio settings block the resizing proportions changes
            bool applyRatioSetting = (HorizontalAlignment != HorizontalAlignment.Center) && (VerticalAlignment != VerticalAlignment.Center);
            // Ratio mode needs a corner thumb, plus either proportional-only resizing or Shift
            // held as the sole modifier.
            applyRatioSetting &= !AllowNonProportionalResize || Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift; 
            double deltaVertical = (VerticalAlignment == VerticalAlignment.Bottom) ? -localDeltaPoint.Y : localDeltaPoint.Y;
            double deltaHorizontal = (HorizontalAlignment == HorizontalAlignment.Left) ? localDeltaPoint.X : -localDeltaPoint.X;

            // Example with m_dRatio 0.5 on the top-left thumb and a drag of (-10, -30):
            // deltaVertical -30 already lies below -10/0.5 = -20, and deltaHorizontal -10 is
            // capped to -30*0.5 = -15. The result is +15 width and +30 height, keeping the 0.5
            // ratio.
            if (applyRatioSetting)
            {
                if (HorizontalAlignment == HorizontalAlignment.Right)
                {
                    double dVMaxDelta = -localDeltaPoint.X / m_dRatio;
                    if (deltaVertical > dVMaxDelta)
                    {
                        deltaVertical = dVMaxDelta;
                    }
                }
                else
                {
                    double dVMaxDelta = localDeltaPoint.X / m_dRatio;
                    if (deltaVertical > dVMaxDelta)
                    {
                        deltaVertical = dVMaxDelta;
                    }
                }


                if (VerticalAlignment == VerticalAlignment.Bottom)
                {
                    double dHMaxDelta = -localDeltaPoint.Y * m_dRatio;
                    if (deltaHorizontal > dHMaxDelta)
                    {
                        deltaHorizontal = dHMaxDelta;
                    }
                }
                else
                {
                    double dHMaxDelta = localDeltaPoint.Y * m_dRatio;
                    if (deltaHorizontal > dHMaxDelta)
                    {
                        deltaHorizontal = dHMaxDelta;
                    }
                }
            }
            // At angle 0, the top edge dragged up by 10 grows the height by 10 and moves Y by -5,
            // and the bottom edge dragged down by 10 moves Y by +5. A non-positive result becomes
            // minHeight with no offset.
            switch (VerticalAlignment)
            {
                case VerticalAlignment.Bottom:

                    if (m_sizOriginalSize.Height - deltaVertical > 0)
                    {
                        newPosOffset.Y = Math.Cos(m_dOrigineAngle) * (- deltaVertical / 2);
                        newPosOffset.X = Math.Sin(m_dOrigineAngle) * ( deltaVertical / 2);
                        if (m_sizOriginalSize.Height - deltaVertical <= minHeight)
                        {
                            newHeight = minHeight;
                            minMaxHeightCrossed = true;
                        }
                        else if (m_sizOriginalSize.Height - deltaVertical >= maxHeight)
                        {
                            newHeight = maxHeight;
                            minMaxHeightCrossed = true;
                        }
                        else
                        {
                            newHeight = m_sizOriginalSize.Height - deltaVertical;
                        }
                    }
                    else
                    {
                        newHeight = minHeight;
                        minMaxHeightCrossed = true;
                    }
                    break;
                case VerticalAlignment.Top:
                    if (m_sizOriginalSize.Height - deltaVertical > 0)
                    {
                        newPosOffset.Y = Math.Cos(m_dOrigineAngle) * (- deltaVertical / 2) + deltaVertical * Math.Cos(- m_dOrigineAngle);
                        newPosOffset.X = Math.Sin(m_dOrigineAngle) * ( deltaVertical / 2) + deltaVertical * Math.Sin(- m_dOrigineAngle);
                        if (m_sizOriginalSize.Height - deltaVertical <= minHeight)
                        {
                            newHeight = minHeight;
                            minMaxHeightCrossed = true;
                        }
                        else if (m_sizOriginalSize.Height - deltaVertical >= maxHeight)
                        {
                            newHeight = maxHeight;
                            minMaxHeightCrossed = true;
                        }
                        else
                        {
                            newHeight = m_sizOriginalSize.Height - deltaVertical;
                        }
                    }
                    else
                    {
                        newHeight = minHeight;
                        minMaxHeightCrossed = true;
                    }
                    break;
            }

            // At angle 0, left-edge growth by 10 moves X by -5 and right-edge growth by 10 moves
            // it by +5. Sizes at or past a limit are pinned and flagged.
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    if (m_sizOriginalSize.Width - deltaHorizontal > 0)
                    {
                        newPosOffset2.Y = Math.Sin(m_dOrigineAngle) * - deltaHorizontal / 2 + deltaHorizontal * Math.Sin(m_dOrigineAngle);
                        newPosOffset2.X = Math.Cos(m_dOrigineAngle) * - deltaHorizontal / 2 + deltaHorizontal * Math.Cos(m_dOrigineAngle);
                        if (m_sizOriginalSize.Width - deltaHorizontal <= minWidth)
                        {
                            newWidth = minWidth;
                            minMaxWidthCrossed = true;
                        }
                        else if (m_sizOriginalSize.Width - deltaHorizontal >= maxWidth)
                        {
                            newWidth = maxWidth;
                            minMaxWidthCrossed = true;
                        }
                        else
                        {
                            newWidth = m_sizOriginalSize.Width - deltaHorizontal;
                        }
                    }
                    else
                    {
                        newWidth = minWidth;
                        minMaxWidthCrossed = true;
                    }
                    break;
                case HorizontalAlignment.Right:
                    if (m_sizOriginalSize.Width - deltaHorizontal > 0)
                    {
                        newPosOffset2.Y = Math.Sin(m_dOrigineAngle) * - deltaHorizontal / 2;
                        newPosOffset2.X = Math.Cos(m_dOrigineAngle) * - deltaHorizontal / 2;
                        if (m_sizOriginalSize.Width - deltaHorizontal <= minWidth)
                        {
                            newWidth = minWidth;
                            minMaxWidthCrossed = true;
                        }
                        else if (m_sizOriginalSize.Width - deltaHorizontal >= maxWidth)
                        {
                            newWidth = maxWidth;
                            minMaxWidthCrossed = true;
                        }
                        else
                        {
                            newWidth = m_sizOriginalSize.Width - deltaHorizontal;
                        }
                    }
                    else
                    {
                        newWidth = minWidth;
                        minMaxWidthCrossed = true;
                    }
                    break;
            }

            // In ratio mode the other dimension is rebuilt from a pinned minimum; for example,
            // ratio 2 and minHeight 10 give width 20. A ratio of exactly 1 takes neither branch.
            if (newHeight <= minHeight && m_dRatio > 1 && applyRatioSetting != false)
            {
                newHeight = minHeight;
                newWidth = newHeight * m_dRatio;
            }
            else if (newWidth <= minWidth && m_dRatio < 1)
            {
                if (applyRatioSetting)
                {
                    newWidth = minWidth;
                    newHeight = newWidth / m_dRatio;                   
                }
            }

            double dPosX = m_ptOriginalPosition.X + newPosOffset.X + newPosOffset2.X;
            double dPosY = m_ptOriginalPosition.Y + newPosOffset.Y + newPosOffset2.Y;

            // When a limit was crossed, the position ignores rotation and shifts by half the size
            // difference on each edge axis. For example, the right edge shrinking from 100 to a
            // minWidth of 20 sets X to its snapshot minus 40. A Center-aligned axis keeps the
            // value computed above.
            if (minMaxWidthCrossed || minMaxHeightCrossed)
            {
                if (HorizontalAlignment == HorizontalAlignment.Right)
                {
                    dPosX = m_ptOriginalPosition.X - (m_sizOriginalSize.Width - newWidth) / 2;
                }
                else if (HorizontalAlignment == HorizontalAlignment.Left)
                {
                    dPosX = m_ptOriginalPosition.X + (m_sizOriginalSize.Width - newWidth) / 2;
                }

                if (VerticalAlignment == VerticalAlignment.Bottom)
                {
                    dPosY = m_ptOriginalPosition.Y - (m_sizOriginalSize.Height - newHeight) / 2;
                }
                else if (VerticalAlignment == VerticalAlignment.Top)
                {
                    dPosY = m_ptOriginalPosition.Y + (m_sizOriginalSize.Height - newHeight) / 2;
                }
            }

            UpdatePositionAndSizeProperties(dPosX, dPosY, newWidth, newHeight, false);
        }


       

        /// <summary>
        /// Empty, because InitializeResize in this class opens no continuous property change, so
        /// there is none to close.
        /// </summary>
        protected override void FinalizeResize(TimeSpan timDragTime, Point ptTotalDelta)
        {
  
        }



        /// <summary>
        /// Refreshes the parent reference to the nearest IFWResizePanel ancestor, but only while
        /// the adorned item exists and is visible; otherwise the previous reference is kept.
        /// </summary>
        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible == true)
            {
                m_refParentAdornedElement = IFWVisualHelper.FindAncestor<IFWResizePanel>(AdornedItem);
            }
        }
    }

}
