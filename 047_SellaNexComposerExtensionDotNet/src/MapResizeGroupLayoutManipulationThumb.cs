/*
 * Lets a user resize a map container on the design surface by dragging a thumb, turning each drag
 * step into a new width, height, latitude and longitude. InitializeResize snapshots the map's
 * aspect ratio, heading, position and size, and opens a continuous change on the Width and Height
 * design properties. PerformResize turns each local drag delta into a clamped size and a shifted
 * position, using the heading and render origin, and hands them to
 * UpdatePositionAndSizeProperties. FinalizeResize closes the continuous change. The snapshot
 * fields and the two crossing flags are the state these calls share.
 */
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Composer.Common;
using SellaNex.Helpers;
using SellaNex.Maps.Controls.GreatMaps;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet
{
    public class MapResizeGroupLayoutManipulationThumb : ResizeManipulationThumb
    {
        /// <summary>
        /// Set by PerformResize when the width was clamped to MinWidth or MaxWidth, or would have
        /// dropped to zero or below. It is cleared at the start of every PerformResize call. While
        /// set, the position falls back to a plain half-size offset.
        /// </summary>
        protected bool minMaxWidthCrossed = false;
        /// <summary>
        /// Height counterpart of the width flag. It is set and cleared at the same points in
        /// PerformResize.
        /// </summary>
        protected bool minMaxHeightCrossed = false;

        /// <summary>
        /// Writes the computed geometry back to the design model. dX and dY are local pixel
        /// positions that are converted to latitude and longitude. dWidth and dHeight become
        /// explicit integer sizes.
        /// </summary>
        protected override void UpdatePositionAndSizeProperties(double dX, double dY, double dWidth, double dHeight, bool bUndoable)
        {
            bool bUduateWidth = true;
            bool bUpdateHeight = true;
            bool bUpdateLat = true;
            bool bUpdateLong = true;

            // With only proportional resizing allowed, a binding on either size blocks every
            // write. With free resizing, both sizes are always written, and only the position
            // follows the bindings: latitude is skipped when the width is bound, and longitude is
            // skipped when the height is bound.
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

            // A zero or negative size ends the call before anything is written, so the previous
            // position and size stay in place.
            if (dWidth <= 0 || dHeight <= 0)
                return;

            // Holding exactly Alt, with no other modifier, changes the size without moving the
            // map's geographic position.
            if (Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt)
            {
                bUpdateLat = false;
                bUpdateLong = false;
            }

            IFWMapContainerControl refAdornedElement = AdornedItem as IFWMapContainerControl;
            // The position is truncated to whole pixels before conversion. The conversion runs
            // even when neither coordinate will be written.
            GMap.NET.PointLatLng coord = refAdornedElement.GetLatLongPosition((int)dX, (int)dY);

            if (bUpdateLat)
            {
                // Invariant culture keeps a period as the decimal separator whatever the user's
                // locale, so the stored string reads the same everywhere.
                UpdateProperty("Latitude", coord.Lat.ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (bUpdateLong)
            {
                UpdateProperty("Longitude", coord.Lng.ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            if (bUduateWidth)
            {
                DesignPropertyVM refWidthProperty = DesignComposite.GetProperty("Width");

                if (refWidthProperty != null)
                {
                    // Only a default or explicit value is replaced; any other kind of value held
                    // by the property is left alone. The int cast drops the fraction, so 240.8
                    // becomes 240.
                    if (refWidthProperty.Value is DesignDefaultValueVM || refWidthProperty.Value is DesignExplicityValueVM)
                    {
                        refWidthProperty.SetValue(new DesignExplicityValueVM((int)dWidth));
                    }
                }

            }

            if (bUpdateHeight)
            {
                DesignPropertyVM refHeightProperty = DesignComposite.GetProperty("Height");

                if (refHeightProperty != null)
                {
                    // Same rule as for the width: a default or explicit value is replaced, any
                    // other kind is kept, and the height is truncated to an integer.
                    if (refHeightProperty.Value is DesignDefaultValueVM || refHeightProperty.Value is DesignExplicityValueVM)
                    {
                        refHeightProperty.SetValue(new DesignExplicityValueVM((int)dHeight));
                    }
                }

            }
        }

        /// <summary>
        /// Disables the thumb when dragging it would have to change a bound size. With
        /// proportional-only resizing, a binding on either size disables every thumb.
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
                // Under free resizing, a bound width disables every thumb on the left or right
                // side, corners included, and returns at once. A bound height disables the top and
                // bottom thumbs. Thumbs centred on the bound axis stay enabled.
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
        /// Snapshots the map before a drag. PerformResize measures every delta against these values
        /// rather than the live size, so each step is recomputed from the start of the drag and
        /// nothing accumulates.
        /// </summary>
        protected override void InitializeResize()
        {
            if (AdornedItem != null)
            {
                IFWMapContainerControl refMap = AdornedItem as IFWMapContainerControl;
                // Width over height: a 400 by 200 map gives 2. Restricted resizing scales one axis
                // from the other with this ratio.
                m_dRatio = refMap.ActualWidth / refMap.ActualHeight;
                // The heading is converted from degrees to radians for Math.Sin and Math.Cos, so
                // 90 becomes about 1.5708.
                m_dOrigineAngle = ((IIFWMapContainerFamily)refMap.ContainerInterface).Heading * Math.PI / 180.0;
                m_ptOriginalPosition = refMap.GetCurrentLocalPosition();
                m_sizOriginalSize = new Size(refMap.ActualWidth, refMap.ActualHeight);

                DesignPropertyVM refWidthProperty = DesignComposite.GetProperty("Width");
                DesignPropertyVM refHeightProperty = DesignComposite.GetProperty("Height");

                // Each size property that exists starts a continuous change here, and
                // FinalizeResize ends it. The two calls must stay paired.
                if (refWidthProperty != null)
                    refWidthProperty.InitializeContinueousPropertyChange();

                if (refHeightProperty != null)
                    refHeightProperty.InitializeContinueousPropertyChange();
            }
        }

        /// <summary>
        /// Derives the new size and position for one drag step from the local delta and the
        /// snapshot, then writes them without undo.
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

            // Restricted, proportional resizing applies only to corner thumbs. It also requires
            // that free resizing is disallowed or that exactly Shift is held.
            bool bRestrictedResize = ((this.HorizontalAlignment != HorizontalAlignment.Center) && (this.VerticalAlignment != VerticalAlignment.Center));
            bRestrictedResize &= (!AllowNonProportionalResize || Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift);

            // The deltas are signed so that a negative value means growth. Dragging the bottom
            // thumb down by 10 gives -10 and a height of original plus 10. Dragging the right
            // thumb right by 10 gives -10 and widens the map the same way.
            double dHeightLocalDelta = ((this.VerticalAlignment == VerticalAlignment.Bottom) ? -localDeltaPoint.Y : localDeltaPoint.Y);
            double dWidthLocalDelta = ((this.HorizontalAlignment == HorizontalAlignment.Left) ? localDeltaPoint.X : -localDeltaPoint.X);

            // Each delta is capped by the other axis's raw delta converted with the ratio, so the
            // axis that grows more wins and the other follows it. Example: a 400 by 200 map, ratio
            // 2, with the bottom-right thumb moved by (40, 10). The deltas are -40 and -10. The
            // height cap is -40 / 2 = -20, which replaces -10. The width cap is -10 * 2 = -20,
            // which does not replace -40. The result is 440 by 220.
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

            // Only Top and Bottom thumbs change the height. Any other vertical alignment keeps the
            // original height and adds no vertical shift.
            switch (this.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    {
                        // A result of zero or less is treated as hitting the minimum. Otherwise
                        // the height is clamped to MinHeight..MaxHeight, and reaching either
                        // bound, inclusive, sets the flag.
                        if (m_sizOriginalSize.Height - dHeightLocalDelta > 0)
                        {
                            // Moves the position by half the height change along the rotated axis,
                            // with a correction from the render transform origin. At heading 0
                            // this reduces to -delta/2 in Y and nothing in X, so growing the
                            // bottom by 20 moves Y by +10.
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
                            // For the top thumb at heading 0, the shift reduces to +delta/2 in Y,
                            // so growing upward by 20 (delta -20) moves Y by -10.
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

            // Only Left and Right thumbs change the width. Their shift goes into sizeShiftValue
            // and is added to the vertical shift below.
            switch (this.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    {
                        if (m_sizOriginalSize.Width - dWidthLocalDelta > 0)
                        {
                            // At heading 0 the left-thumb shift is +delta/2 in X and nothing in Y,
                            // so widening leftward by 20 moves X by -10.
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
                            // At heading 0 the right-thumb shift is -delta/2 in X, so widening
                            // rightward by 20 moves X by +10.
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

            // In a restricted drag that reached a minimum, the other axis is rebuilt from the
            // ratio. A wide map (ratio above 1) pins the height to MinHeight and sets the width to
            // MinHeight times the ratio. A tall map (ratio below 1) pins the width to MinWidth and
            // derives the height. A ratio of exactly 1 takes neither branch.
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

            // The final position adds both shift vectors to the snapshot position.
            double dNewX = m_ptOriginalPosition.X + centerShiftValue.X + sizeShiftValue.X;
            double dNewY = m_ptOriginalPosition.Y + centerShiftValue.Y + sizeShiftValue.Y;

            // Once any bound is hit, the rotation-aware shift is replaced on each dragged axis by
            // half the size difference. Example: a width of 400 clamped to MinWidth 100 with the
            // right thumb gives X = original X - 150.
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

            // Drag steps are written with undo off.
            UpdatePositionAndSizeProperties(dNewX, dNewY, dNewWidth, dNewHeight, false);
        }

        /// <summary>
        /// Ends the continuous changes opened by InitializeResize. The drag time and total delta
        /// are not used.
        /// </summary>
        protected override void FinalizeResize(TimeSpan timDragTime, Point ptTotalDelta)
        {
            DesignPropertyVM refWidthProperty = DesignComposite.GetProperty("Width");
            DesignPropertyVM refHeightProperty = DesignComposite.GetProperty("Height");

            if (refWidthProperty != null)
                refWidthProperty.EndContinueousPropertyChange();

            if (refHeightProperty != null)
                refHeightProperty.EndContinueousPropertyChange();
        }

        /// <summary>
        /// Stores the nearest IFWGreatMaps ancestor, but only while the adorned item is visible.
        /// Otherwise the previously stored parent is kept.
        /// </summary>
        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible)
                m_refParentAdornedElement = IFWVisualHelper.FindAncestor<IFWGreatMaps>(AdornedItem);
        }
    }
}
