/*
 * Lets a user resize a map container by dragging a thumb, writing Width, Height, Latitude and
 * Longitude as invariant-culture strings through UpdateProperty. InitializeResize snapshots the
 * size, ratio, heading in radians and position. PerformResize derives a clamped size and a
 * rotation-aware position from each local delta, measured against that snapshot, and passes them
 * to UpdatePositionAndSizeProperties with undo off. FinalizeResize does nothing, so no continuous
 * property change surrounds the drag. The two flags record whether the current step hit a minimum
 * or maximum.
 */
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Controls;
using SellaNex.Composer.Common;
using SellaNex.Helpers;
using SellaNex.Maps.Controls.GreatMaps;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet
{
    public class MapResizeManipulationThumb : ResizeManipulationThumb
    {
        /// <summary>
        /// Cleared at the start of each PerformResize step. It is set when the width hit MinWidth
        /// or MaxWidth, or would have fallen to zero or below.
        /// </summary>
        protected bool minMaxWidthCrossed = false;
        /// <summary>
        /// Same role as the width flag, for the height.
        /// </summary>
        protected bool minMaxHeightCrossed = false;

        /// <summary>
        /// Unlike the group layout variant, this method does not return early on a zero or negative
        /// size; whatever it receives is written.
        /// </summary>
        protected override void UpdatePositionAndSizeProperties(double dX, double dY, double dWidth, double dHeight, bool bUndoable)
        {
            bool bUduateWidth = true;
            bool bUpdateHeight = true;
            bool bUpdateLat = true;
            bool bUpdateLong = true;

            // With proportional-only resizing, a binding on either size suppresses all four
            // writes. Under free resizing, size is always written, and a bound width or height
            // suppresses latitude or longitude respectively.
            if (!AllowNonProportionalResize)
            {
                if (IsWidthPropertyBound || IsHeightPropertyBound)
                {
                    bUpdateLat = false;
                    bUpdateLong = false;
                    bUduateWidth = false;
                    bUpdateHeight = false;
                }
            }
            else
            {
                bUpdateLat = !IsWidthPropertyBound;
                bUpdateLong = !IsHeightPropertyBound;
            }

            // Exactly Alt held keeps the geographic position fixed and changes only the size.
            if (Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt)
            {
                bUpdateLat = false;
                bUpdateLong = false;
            }

            IFWMapContainerControl refAdornedElement = AdornedItem as IFWMapContainerControl;
            // The pixel position is truncated to integers before it is converted to coordinates.
            GMap.NET.PointLatLng coord = refAdornedElement.GetLatLongPosition((int)dX, (int)dY);

            if (bUpdateLat)
            {
                UpdateProperty("Latitude", coord.Lat.ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (bUpdateLong)
            {
                UpdateProperty("Longitude", coord.Lng.ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (bUduateWidth)
            {
                // The width is written as a truncated integer string, so 240.8 is stored as "240".
                UpdateProperty("Width", ((int)dWidth).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (bUpdateHeight)
            {
                UpdateProperty("Height", ((int)dHeight).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }
        }

        /// <summary>
        /// Disables the thumb when its drag would alter a bound size.
        /// </summary>
        protected override void UpdateIsEnabledProperty()
        {
            bool bNewStatus = true;

            if (!AllowNonProportionalResize)
            {
                if (IsWidthPropertyBound || IsHeightPropertyBound)
                {
                    bNewStatus = false;
                }
            }
            else
            {
                // Under free resizing, a bound width disables the left and right side thumbs,
                // corners included, and returns at once. A bound height disables the top and
                // bottom thumbs.
                if (IsWidthPropertyBound)
                {
                    if (HorizontalAlignment == HorizontalAlignment.Left || HorizontalAlignment == HorizontalAlignment.Right)
                    {
                        bNewStatus = false;
                        IsEnabled = bNewStatus;
                        return;
                    }
                }

                if (IsHeightPropertyBound)
                {
                    if (VerticalAlignment == VerticalAlignment.Top || VerticalAlignment == VerticalAlignment.Bottom)
                    {
                        bNewStatus = false;
                    }
                }
            }

            IsEnabled = bNewStatus;
        }

        /// <summary>
        /// Captures the geometry every later PerformResize step is measured from.
        /// </summary>
        protected override void InitializeResize()
        {
            if (AdornedItem != null)
            {
                IFWMapContainerControl refMap = AdornedItem as IFWMapContainerControl;
                // The aspect ratio, such as 2 for a 400 by 200 map, used to keep proportions
                // during restricted drags.
                m_dRatio = refMap.ActualWidth / refMap.ActualHeight;
                // Degrees are converted to radians, which the shift formulas pass to Math.Sin and
                // Math.Cos.
                m_dOrigineAngle = ((IIFWMapContainerFamily)refMap.ContainerInterface).Heading * Math.PI / 180.0;
                m_ptOriginalPosition = refMap.GetCurrentLocalPosition();
                m_sizOriginalSize = new Size(refMap.ActualWidth, refMap.ActualHeight);
            }
        }

        /// <summary>
        /// Turns one drag delta into a size and position, clamped by the map's Min and Max sizes,
        /// and writes them without undo.
        /// </summary>
        protected override void PerformResize(Point deltaPoint, Point localDeltaPoint)
        {
            minMaxWidthCrossed = false;
            minMaxHeightCrossed = false;

            IFWMapContainerControl refMap = AdornedItem as IFWMapContainerControl;
            if (refMap == null)
                return;

            Point centerShiftValue = new Point(0, 0);
            Point sizeShiftValue = new Point(0, 0);
            double dNewHeight = m_sizOriginalSize.Height;
            double dNewWidth = m_sizOriginalSize.Width;

            // Proportions are locked only for corner thumbs, and only when free resizing is off or
            // exactly Shift is held.
            bool bRestrictedResize = ((this.HorizontalAlignment != HorizontalAlignment.Center) && (this.VerticalAlignment != VerticalAlignment.Center));
            bRestrictedResize &= (!AllowNonProportionalResize || Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift);

            // A negative delta means the map grows on that axis, whichever side the thumb sits on.
            double dHeightLocalDelta = ((this.VerticalAlignment == VerticalAlignment.Bottom) ? -localDeltaPoint.Y : localDeltaPoint.Y);
            double dWidthLocalDelta = ((this.HorizontalAlignment == HorizontalAlignment.Left) ? localDeltaPoint.X : -localDeltaPoint.X);

            // Each delta is limited by the other axis's delta scaled by the ratio. With ratio 2
            // and deltas of -40 in width and -10 in height, the height becomes -20, so both axes
            // grow in proportion.
            if (bRestrictedResize)
            {
                double dMaxHeightLocalDelta;
                double dMinHeightLocalDelta;
                double dMaxWidthLocalDelta;
                double dMinWidthLocalDelta;

                if (this.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    dMaxHeightLocalDelta = -localDeltaPoint.X / m_dRatio;
                    if (dHeightLocalDelta > dMaxHeightLocalDelta)
                        dHeightLocalDelta = dMaxHeightLocalDelta;
                }
                else
                {
                    dMinHeightLocalDelta = localDeltaPoint.X / m_dRatio;
                    if (dHeightLocalDelta > dMinHeightLocalDelta)
                        dHeightLocalDelta = dMinHeightLocalDelta;
                }

                if (this.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    dMaxWidthLocalDelta = -localDeltaPoint.Y * m_dRatio;
                    if (dWidthLocalDelta > dMaxWidthLocalDelta)
                        dWidthLocalDelta = dMaxWidthLocalDelta;
                }
                else
                {
                    dMinWidthLocalDelta = localDeltaPoint.Y * m_dRatio;
                    if (dWidthLocalDelta > dMinWidthLocalDelta)
                        dWidthLocalDelta = dMinWidthLocalDelta;
                }
            }

            // Edge and corner thumbs on the top or bottom change the height. A vertically centred
            // thumb leaves the height and vertical shift untouched.
            switch (this.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    {
                        // A height that would reach zero or less counts as a minimum crossing.
                        // Otherwise the height is clamped to MinHeight and MaxHeight, with either
                        // bound inclusive and flagged.
                        if (m_sizOriginalSize.Height - dHeightLocalDelta > 0)
                        {
                            // At heading 0 this shift is -delta/2 in Y, so growing the bottom edge
                            // by 20 moves Y by +10.
                            centerShiftValue.Y = (Math.Cos(m_dOrigineAngle) * (-dHeightLocalDelta / 2.0)) + (AdornedItem.RenderTransformOrigin.Y * dHeightLocalDelta * (1 - Math.Cos(m_dOrigineAngle)));
                            centerShiftValue.X = (Math.Sin(m_dOrigineAngle) * (dHeightLocalDelta / 2.0)) - (dHeightLocalDelta * AdornedItem.RenderTransformOrigin.Y * Math.Sin(-m_dOrigineAngle));

                            if (m_sizOriginalSize.Height - dHeightLocalDelta <= refMap.MinHeight)
                            {
                                dNewHeight = refMap.MinHeight;
                                minMaxHeightCrossed = true;
                            }
                            else if (m_sizOriginalSize.Height - dHeightLocalDelta >= refMap.MaxHeight)
                            {
                                dNewHeight = refMap.MaxHeight;
                                minMaxHeightCrossed = true;
                            }
                            else
                            {
                                dNewHeight = m_sizOriginalSize.Height - dHeightLocalDelta;
                            }
                        }
                        else
                        {
                            dNewHeight = refMap.MinHeight;
                            minMaxHeightCrossed = true;
                        }
                        break;
                    }
                case VerticalAlignment.Top:
                    {
                        if (m_sizOriginalSize.Height - dHeightLocalDelta > 0)
                        {
                            // At heading 0 the top-thumb shift is +delta/2 in Y, which moves Y up
                            // by half the growth.
                            centerShiftValue.Y = (Math.Cos(m_dOrigineAngle) * (-dHeightLocalDelta / 2.0)) + (dHeightLocalDelta * Math.Cos(-m_dOrigineAngle)) + (AdornedItem.RenderTransformOrigin.Y * dHeightLocalDelta * (1 - Math.Cos(-m_dOrigineAngle)));
                            centerShiftValue.X = (Math.Sin(m_dOrigineAngle) * (dHeightLocalDelta / 2.0)) + (dHeightLocalDelta * Math.Sin(-m_dOrigineAngle)) - (AdornedItem.RenderTransformOrigin.Y * dHeightLocalDelta * Math.Sin(-m_dOrigineAngle));

                            if (m_sizOriginalSize.Height - dHeightLocalDelta <= refMap.MinHeight)
                            {
                                dNewHeight = refMap.MinHeight;
                                minMaxHeightCrossed = true;
                            }
                            else if (m_sizOriginalSize.Height - dHeightLocalDelta >= refMap.MaxHeight)
                            {
                                dNewHeight = refMap.MaxHeight;
                                minMaxHeightCrossed = true;
                            }
                            else
                            {
                                dNewHeight = m_sizOriginalSize.Height - dHeightLocalDelta;
                            }
                        }
                        else
                        {
                            dNewHeight = refMap.MinHeight;
                            minMaxHeightCrossed = true;
                        }
                        break;
                    }
            }

            // Left and right thumbs change the width. Their shift is kept separate from the
            // vertical shift and summed with it later.
            switch (this.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    {
                        if (m_sizOriginalSize.Width - dWidthLocalDelta > 0)
                        {
                            // At heading 0 this is +delta/2 in X, so growing leftward by 20 moves
                            // X by -10.
                            sizeShiftValue.Y = (Math.Sin(m_dOrigineAngle) * -dWidthLocalDelta / 2.0) + (dWidthLocalDelta * Math.Sin(m_dOrigineAngle)) - (AdornedItem.RenderTransformOrigin.X * dWidthLocalDelta * Math.Sin(m_dOrigineAngle));
                            sizeShiftValue.X = (Math.Cos(m_dOrigineAngle) * -dWidthLocalDelta / 2.0) + (dWidthLocalDelta * Math.Cos(m_dOrigineAngle)) + (AdornedItem.RenderTransformOrigin.X * dWidthLocalDelta * (1 - Math.Cos(m_dOrigineAngle)));

                            if (m_sizOriginalSize.Width - dWidthLocalDelta <= refMap.MinWidth)
                            {
                                dNewWidth = refMap.MinWidth;
                                minMaxWidthCrossed = true;
                            }
                            else if (m_sizOriginalSize.Width - dWidthLocalDelta >= refMap.MaxWidth)
                            {
                                dNewWidth = refMap.MaxWidth;
                                minMaxWidthCrossed = true;
                            }
                            else
                            {
                                dNewWidth = m_sizOriginalSize.Width - dWidthLocalDelta;
                            }
                        }
                        else
                        {
                            dNewWidth = refMap.MinWidth;
                            minMaxWidthCrossed = true;
                        }
                        break;
                    }
                case HorizontalAlignment.Right:
                    {
                        if (m_sizOriginalSize.Width - dWidthLocalDelta > 0)
                        {
                            // At heading 0 this is -delta/2 in X, so growing rightward by 20 moves
                            // X by +10.
                            sizeShiftValue.Y = (Math.Sin(m_dOrigineAngle) * -dWidthLocalDelta / 2.0) - (AdornedItem.RenderTransformOrigin.X * dWidthLocalDelta * Math.Sin(m_dOrigineAngle));
                            sizeShiftValue.X = (Math.Cos(m_dOrigineAngle) * -dWidthLocalDelta / 2.0) + (dWidthLocalDelta * AdornedItem.RenderTransformOrigin.X * (1 - Math.Cos(m_dOrigineAngle)));

                            if ((m_sizOriginalSize.Width - dWidthLocalDelta) <= refMap.MinWidth)
                            {
                                dNewWidth = refMap.MinWidth;
                                minMaxWidthCrossed = true;
                            }
                            else if ((m_sizOriginalSize.Width - dWidthLocalDelta) >= refMap.MaxWidth)
                            {
                                dNewWidth = refMap.MaxWidth;
                                minMaxWidthCrossed = true;
                            }
                            else
                            {
                                dNewWidth = m_sizOriginalSize.Width - dWidthLocalDelta;
                            }
                        }
                        else
                        {
                            dNewWidth = refMap.MinWidth;
                            minMaxWidthCrossed = true;
                        }
                        break;
                    }
            }

            // When a restricted drag reaches the minimum on the driving axis, the other axis is
            // recomputed from the ratio. A ratio above 1 pins the height; a ratio below 1 pins the
            // width. A ratio of exactly 1 matches neither branch.
            if (dNewHeight <= refMap.MinHeight && m_dRatio > 1 && bRestrictedResize != false)
            {
                dNewHeight = refMap.MinHeight;
                dNewWidth = dNewHeight * m_dRatio;
            }
            else if (dNewWidth <= refMap.MinWidth && m_dRatio < 1)
            {
                if (bRestrictedResize)
                {
                    dNewWidth = refMap.MinWidth;
                    dNewHeight = dNewWidth / m_dRatio;
                }
            }

            double dNewX = m_ptOriginalPosition.X + centerShiftValue.X + sizeShiftValue.X;
            double dNewY = m_ptOriginalPosition.Y + centerShiftValue.Y + sizeShiftValue.Y;

            // After any clamp, the position is offset by half the size difference on each dragged
            // axis, without the heading terms. A height of 200 clamped to 50 with the top thumb
            // gives Y = original Y + 75.
            if (minMaxWidthCrossed || minMaxHeightCrossed)
            {
                if (this.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    dNewX = m_ptOriginalPosition.X - ((m_sizOriginalSize.Width - dNewWidth) / 2.0);
                }
                else if (this.HorizontalAlignment == HorizontalAlignment.Left)
                {
                    dNewX = m_ptOriginalPosition.X + ((m_sizOriginalSize.Width - dNewWidth) / 2.0);
                }

                if (this.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    dNewY = m_ptOriginalPosition.Y - ((m_sizOriginalSize.Height - dNewHeight) / 2.0);
                }
                else if (this.VerticalAlignment == VerticalAlignment.Top)
                {
                    dNewY = m_ptOriginalPosition.Y + ((m_sizOriginalSize.Height - dNewHeight) / 2.0);
                }
            }

            // Undo is off for every drag step.
            UpdatePositionAndSizeProperties(dNewX, dNewY, dNewWidth, dNewHeight, false);
        }

        /// <summary>
        /// Nothing is finalized; each step has already written its values.
        /// </summary>
        protected override void FinalizeResize(TimeSpan timDragTime, Point ptTotalDelta)
        {
        }

        /// <summary>
        /// Only a visible item gets its parent refreshed, to the nearest IFWGreatMaps ancestor.
        /// Otherwise the earlier parent is kept.
        /// </summary>
        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible)
                m_refParentAdornedElement = IFWVisualHelper.FindAncestor<IFWGreatMaps>(AdornedItem);
        }
    }
}
