/*
 * Resizes an element by dragging one of its edge or corner thumbs, working directly on the model
 * values and taking the element's rotation into account. InitializeResize snapshots X, Y, Width,
 * Height and Orientation from the design composite and opens a continuous change on the Width and
 * Height design properties. Each PerformResize rebuilds size and position from that snapshot plus
 * the drag delta, clamps them to the adorned element's limits, and passes them to
 * UpdatePositionAndSizeProperties. FinalizeResize closes the continuous changes. Every drag step
 * starts from the snapshot rather than from the previous step's result, so InitializeResize must
 * run before any PerformResize.
 */
using System;
using System.Globalization;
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
    public class GroupLayoutResizeGroupLayoutManipulationThumb : ResizeManipulationThumb
    {
       

        /// <summary>
        /// Set during PerformResize when a computed width or height reached the minimum, the
        /// maximum or a non-positive value. When either flag is set, the position is recomputed
        /// from the size difference instead of from the rotated drag offsets.
        /// </summary>
        private bool minMaxWidthCrossed, minMaxHeightCrossed;

        /// <summary>
        /// Writes a computed position and size to the design model. X and Y go through
        /// UpdateProperty as truncated integers formatted with the invariant culture, so 12.7
        /// becomes "12" and -3.6 becomes "-3". Width and Height are set as new explicit values on
        /// their design properties.
        /// </summary>
        protected override void UpdatePositionAndSizeProperties(double dX, double dY, double dWidth, double dHeight, bool bUndoable)
        {
          

            bool isWidthPropertyBound = IsWidthPropertyBound;
            bool isHeightPropertyBound = IsHeightPropertyBound;

            bool changeWidth = true, changeHeight = true, changeX = true, changeY = true;

            // When proportional resizing is required, a binding on either dimension blocks every
            // write. Otherwise only the position axis that matches a bound dimension is held, and
            // Width and Height stay writable here.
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
            }
            // A non-positive size aborts the whole update, so neither position nor size is written
            // for that drag step.
            if (dWidth <= 0 || dHeight <= 0)
            {
                return;
            }

            // When Alt alone is held, the position is kept and only the size changes; Alt together
            // with another modifier does not match this test.
            if (Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt)
            {
                changeY = false;
                changeX = false;
            }

            if (changeX)
            {
                UpdateProperty("X", ((int)dX).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }
       
            if (changeY)
            {
                UpdateProperty("Y", ((int)dY).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (changeWidth)
            {
                DesignPropertyVM designWidth = DesignComposite.GetProperty("Width");
                if(designWidth != null)
                {
                    // Only a default or already-explicit value is replaced, and the new value is
                    // the truncated integer width. Any other kind of design value on Width is left
                    // as it is.
                    if (designWidth.Value is DesignDefaultValueVM || designWidth.Value is DesignExplicityValueVM)
                    {
                        designWidth.SetValue(new DesignExplicityValueVM((int)dWidth));
                    }
                }
            }
            if (changeHeight)
            {
                DesignPropertyVM designHeight = DesignComposite.GetProperty("Height");
                if(designHeight != null)
                {
                    // Same rule as for Width: other value kinds on Height are not overwritten.
                    if (designHeight.Value is DesignDefaultValueVM || designHeight.Value is DesignExplicityValueVM)
                    {
                        designHeight.SetValue(new DesignExplicityValueVM((int)dHeight));
                    }
                }
               
            }
        }

        /// <summary>
        /// Enables or disables the thumb from the bindings on Width and Height. In proportional
        /// mode either binding disables it. Otherwise a bound width disables thumbs on the left or
        /// right edge, corners included; failing that, a bound height disables thumbs on the top or
        /// bottom edge. For example, with only Width bound, the top-centre thumb stays enabled.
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
        /// Snapshots the model state that every following PerformResize starts from. The casts
        /// unbox CurrentValue, so each of these model values must hold a boxed double. m_dRatio is
        /// width over height (200 by 100 gives 2), and the orientation is turned from degrees to
        /// radians (90 becomes about 1.571).
        /// </summary>
        protected override void InitializeResize()
        {
            
            double designX = (double)(DesignComposite.GetModelProperty("X").CurrentValue);
            
            double designY = (double)(DesignComposite.GetModelProperty("Y").CurrentValue);
            double designWidth = (double)(DesignComposite.GetModelProperty("Width").CurrentValue);
            double designHeight = (double)(DesignComposite.GetModelProperty("Height").CurrentValue);
            double orientation = (double)(DesignComposite.GetModelProperty("Orientation").CurrentValue);

            m_dRatio = designWidth / designHeight;
            m_dOrigineAngle = orientation *Math.PI/ 180;
            m_ptOriginalPosition = new Point(designX, designY);
            m_sizOriginalSize = new Size(designWidth, designHeight);


            // Opens a continuous change on each design size property that exists; FinalizeResize
            // ends the same two.
            DesignPropertyVM designWidthProperty = DesignComposite.GetProperty("Width");
            if (designWidthProperty != null)
            {
                designWidthProperty.InitializeContinueousPropertyChange();
            }
            DesignPropertyVM designHeightProperty = DesignComposite.GetProperty("Height");

            if (designHeightProperty != null)
            {
                designHeightProperty.InitializeContinueousPropertyChange();
            }

        }

        /// <summary>
        /// Turns the drag delta, given in the element's local unrotated frame, into a new size and
        /// position. An axis is resized only for a thumb on that edge; a Center alignment leaves
        /// that axis at its original size. Results go out as non-undoable through
        /// UpdatePositionAndSizeProperties.
        /// </summary>
        protected override void PerformResize(Point deltaPoint, Point localDeltaPoint)
        {
            minMaxWidthCrossed = false;
            minMaxHeightCrossed = false;

            // These limits come from the adorned element and are compared directly with the model
            // sizes snapshotted in InitializeResize.
            double minWidth = (AdornedItem as FrameworkElement).MinWidth;
            double minHeight = (AdornedItem as FrameworkElement).MinHeight;
            double maxWidth = (AdornedItem as FrameworkElement).MaxWidth;
            double maxHeight = (AdornedItem as FrameworkElement).MaxHeight;
            Point newPosOffset = new Point(0, 0);
            Point newPosOffset2 = new Point(0, 0);


            // the default new height and width are equal to the original size
            double newHeight = m_sizOriginalSize.Height;
            double newWidth = m_sizOriginalSize.Width;

            // the ratio settings block the resizing proportions changes
            bool applyRatioSetting = (HorizontalAlignment != HorizontalAlignment.Center) && (VerticalAlignment != VerticalAlignment.Center);
            // Keeping the ratio needs a corner thumb. It then applies either when non-proportional
            // resize is off or when Shift is the only modifier held.
            applyRatioSetting &= !AllowNonProportionalResize || Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift; 
            // Both deltas are signed so that a positive value shrinks the element. Dragging the
            // bottom edge down by 10 gives -10 (growth), and dragging the left edge right by 10
            // gives +10 (shrink).
            double deltaVertical = (VerticalAlignment == VerticalAlignment.Bottom) ? -localDeltaPoint.Y : localDeltaPoint.Y;
            double deltaHorizontal = (HorizontalAlignment == HorizontalAlignment.Left) ? localDeltaPoint.X : -localDeltaPoint.X;

            // For a corner, each delta is capped by the other axis scaled through the ratio, so
            // the smaller value (the larger growth) wins. Example with m_dRatio 2 on the
            // bottom-right thumb and a drag of (20, 5): deltaVertical -5 is capped to -20/2 = -10,
            // and deltaHorizontal -20 already lies below -5*2 = -10. The result is +20 width and
            // +10 height.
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
            // Height change from the vertical delta, with a position offset rotated by the
            // original angle. At angle 0, dragging the bottom edge down by 10 grows the height by
            // 10 and moves Y by +5. Dragging the top edge up by 10 also grows it by 10 and moves Y
            // by -5.
            switch (VerticalAlignment)
            {
                case VerticalAlignment.Bottom:

                    // A result at or below zero counts as crossing the minimum and leaves the
                    // position offset at zero.
                    if (m_sizOriginalSize.Height - deltaVertical > 0)
                    {
                        newPosOffset.Y = Math.Cos(m_dOrigineAngle) * (- deltaVertical / 2);
                        newPosOffset.X = Math.Sin(m_dOrigineAngle) * ( deltaVertical / 2);
                        // The boundaries count as crossed, so landing exactly on minHeight or
                        // maxHeight also sets the flag.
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

            // Width change from the horizontal delta, mirroring the vertical case along the
            // rotated X axis. At angle 0, dragging the right edge right by 10 moves X by +5, and
            // dragging the left edge left by 10 moves X by -5.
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

            // In ratio mode, once one dimension is pinned to its minimum, the other is derived
            // from the ratio. With m_dRatio 2 and minHeight 10 the width becomes 20; with ratio
            // 0.5 and minWidth 10 the height becomes 20. A ratio of exactly 1 takes neither
            // branch.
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

            // The unclamped position is the snapshot plus both rotated offsets.
            double dPosX = m_ptOriginalPosition.X + newPosOffset.X + newPosOffset2.X;
            double dPosY = m_ptOriginalPosition.Y + newPosOffset.Y + newPosOffset2.Y;

            // When clamped, the rotated offsets are replaced by a half-size-difference shift
            // along the element's rotated axes.
            if (minMaxWidthCrossed || minMaxHeightCrossed)
            {
                // Example at angle 0 on the right edge: shrinking width 100 to a minWidth of 20
                // gives halfDW 40, so X moves by -40, the same shift the unclamped formula gives
                // for that width. If only one dimension was clamped, both axes are still
                // recomputed this way from the final sizes.
                double halfDW = (m_sizOriginalSize.Width - newWidth) / 2;
                double halfDH = (m_sizOriginalSize.Height - newHeight) / 2;
                dPosX = m_ptOriginalPosition.X;
                dPosY = m_ptOriginalPosition.Y;
                if (HorizontalAlignment == HorizontalAlignment.Right)
                {
                    dPosX -= Math.Cos(m_dOrigineAngle) * halfDW;
                    dPosY -= Math.Sin(m_dOrigineAngle) * halfDW;
                }
                else if (HorizontalAlignment == HorizontalAlignment.Left)
                {
                    dPosX += Math.Cos(m_dOrigineAngle) * halfDW;
                    dPosY += Math.Sin(m_dOrigineAngle) * halfDW;
                }

                if (VerticalAlignment == VerticalAlignment.Bottom)
                {
                    dPosX += Math.Sin(m_dOrigineAngle) * halfDH;
                    dPosY -= Math.Cos(m_dOrigineAngle) * halfDH;
                }
                else if (VerticalAlignment == VerticalAlignment.Top)
                {
                    dPosX -= Math.Sin(m_dOrigineAngle) * halfDH;
                    dPosY += Math.Cos(m_dOrigineAngle) * halfDH;
                }
            }

            UpdatePositionAndSizeProperties(dPosX, dPosY, newWidth, newHeight, false);
        }


        /// <summary>
        /// Closes the continuous changes opened in InitializeResize on whichever design size
        /// properties still exist.
        /// </summary>
        protected override void FinalizeResize(TimeSpan timDragTime, Point ptTotalDelta)
        {
            DesignPropertyVM designWidthProperty = DesignComposite.GetProperty("Width");
            if (designWidthProperty != null)
            {
                designWidthProperty.EndContinueousPropertyChange();
            }

            DesignPropertyVM designHeightProperty = DesignComposite.GetProperty("Height");
            if (designHeightProperty != null)
            {
                designHeightProperty.EndContinueousPropertyChange();
            }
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
