/*
 * Turns drags on a resize thumb of a group layout into new X, Y, InitialWidth, InitialHeight,
 * Width and Height values in its design model. A mouse down reads the model's X, Y, Width, Height
 * and Orientation as the baseline, keeping the angle in radians and the width-to-height ratio.
 * ManageDrag follows the same delta, proportion and rotation steps as the scatter-view thumb. In
 * addition it clamps each dimension to the group's MinWidth/MaxWidth and MinHeight/MaxHeight, and
 * it rebuilds the other side from the ratio when a proportional resize stops at a minimum. Nothing
 * is written when a resulting size is not positive.
 */
using SellaNex.Assets.Collections;
using SellaNex.Assets.Collections.CollectionViewControls;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace SellaNex.Composer.Extension.DotNet
{
    class GroupLayoutResizeManipulationThumbForManager : ManipulationThumbForManager
    {
        /// <summary>
        /// Defaults to true. When true, a corner thumb keeps the aspect ratio only while Shift is
        /// held; when false, a corner thumb always keeps it.
        /// </summary>
        public static readonly DependencyProperty AllowNonProportionalResizeProperty
            = DependencyProperty.Register("AllowNonProportionalResize",
                                          typeof(bool),
                                          typeof(GroupLayoutResizeManipulationThumbForManager),
                                          new FrameworkPropertyMetadata(true));

        public bool AllowNonProportionalResize
        {
            get { return (bool)GetValue(AllowNonProportionalResizeProperty); }
            set { SetValue(AllowNonProportionalResizeProperty, value); }
        }

        /// <summary>
        /// Baseline read on mouse down; ManageDrag measures every drag from these values rather
        /// than from the group's current state.
        /// </summary>
        double m_dOrigineAngle;
        Size m_sizOriginalSize;
        Point m_ptOriginalPosition;
        double m_dRatio;
        /// <summary>
        /// Set when a dimension is clamped to a limit or would reach zero or below; either flag
        /// switches the position to the unrotated fallback.
        /// </summary>
        bool minMaxWidthCrossed = false;
        bool minMaxHeightCrossed = false;

        /// <summary>
        /// After the base handling, records the baseline for a group layout; for other adorned
        /// items the fields stay unchanged. The design composite is requested and released under
        /// the same tag string.
        /// </summary>
        protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseDownEvent(sender, e);
            if (AdornedItem is IFWGroupCollectionViewControl)
            {
                IFWGroupCollectionViewControl groupLayout = (IFWGroupCollectionViewControl)AdornedItem;

                CompositeModel compState = ((groupLayout.Collection as IModelConsumer).GetModel() as CompositeModel);
                DesignLocalCompositeVM objState = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(compState, "GLRManTFM_OMDE");
                if (objState.GetProperty("X") != null && objState.GetProperty("Y") != null)
                {
                    double x = (double)objState.GetProperty("X").CurrentValue;
                    double y = (double)objState.GetProperty("Y").CurrentValue;
                    m_ptOriginalPosition = new Point(x, y);
                }

                double width = 0;
                double height = 0;
                // Size and ratio come from the model's Width and Height, not from the rendered
                // size. If either property is absent, the values from an earlier press remain.
                if (objState.GetProperty("Width") != null && objState.GetProperty("Height") != null)
                {
                    width = (double)objState.GetProperty("Width").CurrentValue;
                    height = (double)objState.GetProperty("Height").CurrentValue;
                    m_dRatio = width / height;
                    m_sizOriginalSize = new Size(width, height);
                }

                if (objState.GetProperty("Orientation") != null)
                {
                    double angle = (double)objState.GetProperty("Orientation").CurrentValue;
                    // The conversion treats Orientation as degrees, e.g. 180 becomes about 3.1416
                    // radians.
                    m_dOrigineAngle = angle * Math.PI / 180;
                }

                objState.RemoveReference("GLRManTFM_OMDE");
            }
        }

        /// <summary>
        /// Works out size and position from the mouse-down baseline and the local drag delta. The
        /// thumb's alignments pick which edges move, and a Center axis stays unchanged. The
        /// crossing flags are cleared first because they are fields shared across calls.
        /// </summary>
        protected override void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {
            minMaxWidthCrossed = false;
            minMaxHeightCrossed = false;
            double delta_vy;
            double delta_vx;
            IFWGroupCollectionViewControl group = AdornedItem as IFWGroupCollectionViewControl;
            if (group == null)
                return;

            Point translation = new Point(0, 0);
            Point translation2 = new Point(0, 0);
            double adornedHeight = m_sizOriginalSize.Height;
            double adornedWidth = m_sizOriginalSize.Width;

            // Proportions are kept only for corner thumbs, and only when non-proportional resizing
            // is off or Shift is the only modifier held.
            bool allowedProportion = (this.HorizontalAlignment != HorizontalAlignment.Center && this.VerticalAlignment != VerticalAlignment.Center)
                        & (!AllowNonProportionalResize || Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift);

            // Signs are flipped so a positive delta always shrinks that dimension, e.g. dragging
            // the left thumb right by 15 gives delta_vx 15 and a width 15 smaller.
            delta_vy = this.VerticalAlignment == VerticalAlignment.Bottom ? -localDeltaPoint.Y : localDeltaPoint.Y;
            delta_vx = this.HorizontalAlignment == HorizontalAlignment.Left ? localDeltaPoint.X : -localDeltaPoint.X;
            // Each delta is capped by the other axis's raw delta, converted through the ratio, so
            // the axis asking for more growth sets both. With ratio 0.5 and a top-left thumb
            // dragged by (-10, -10), delta_vx -10 and delta_vy -10 become -10 and -20: 100 by 200
            // grows to 110 by 220.
            if (allowedProportion)
            {
                if (this.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    double deltaVyValidator = (-localDeltaPoint.X / m_dRatio);
                    if (delta_vy > deltaVyValidator)
                    {
                        delta_vy = deltaVyValidator;
                    }
                }
                else
                {
                    double deltaVyValidator = (localDeltaPoint.X / m_dRatio);
                    if (delta_vy > deltaVyValidator)
                    {
                        delta_vy = deltaVyValidator;
                    }
                }

                if (this.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    double deltaVxValidator = (-localDeltaPoint.Y * m_dRatio);
                    if (delta_vx > deltaVxValidator)
                    {
                        delta_vx = deltaVxValidator;
                    }
                }
                else
                {
                    double deltaVxValidator = (localDeltaPoint.Y * m_dRatio);
                    if (delta_vx > deltaVxValidator)
                    {
                        delta_vx = deltaVxValidator;
                    }
                }
            }
            // The translation is computed before clamping, from the unclamped delta; the clamped
            // height only affects the position through the fallback below.
            switch (this.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    if (((m_sizOriginalSize.Height - delta_vy) > 0))
                    {
                        translation.Y = Math.Cos(m_dOrigineAngle) * (-delta_vy / 2) + AdornedItem.RenderTransformOrigin.Y * delta_vy * (1 - Math.Cos(m_dOrigineAngle));
                        translation.X = Math.Sin(m_dOrigineAngle) * (delta_vy / 2) - delta_vy * AdornedItem.RenderTransformOrigin.Y * Math.Sin(-m_dOrigineAngle);
                        // A result at or below MinHeight snaps to MinHeight and sets the flag, and
                        // equality counts: original 100, MinHeight 60 and delta_vy 40 give 60 with
                        // the flag set.
                        if ((m_sizOriginalSize.Height - delta_vy) <= group.MinHeight)
                        {
                            adornedHeight = group.MinHeight;
                            minMaxHeightCrossed = true;
                        }
                        else
                            if ((m_sizOriginalSize.Height - delta_vy) >= group.MaxHeight)
                            {
                                adornedHeight = group.MaxHeight;
                                minMaxHeightCrossed = true;
                            }
                            else
                                adornedHeight = m_sizOriginalSize.Height - delta_vy;
                    }
                    else
                    {
                        // A non-positive result takes MinHeight and is flagged, and no translation
                        // is computed for this axis.
                        adornedHeight = group.MinHeight;
                        minMaxHeightCrossed = true;
                    }

                    break;
                case VerticalAlignment.Top:
                    if ((m_sizOriginalSize.Height - delta_vy) > 0)
                    {
                        translation.Y = Math.Cos(m_dOrigineAngle) * (-delta_vy / 2) + delta_vy * Math.Cos(-m_dOrigineAngle) + AdornedItem.RenderTransformOrigin.Y * delta_vy * (1 - Math.Cos(-m_dOrigineAngle));
                        translation.X = Math.Sin(m_dOrigineAngle) * (delta_vy / 2) + delta_vy * Math.Sin(-m_dOrigineAngle) - AdornedItem.RenderTransformOrigin.Y * delta_vy * Math.Sin(-m_dOrigineAngle);
                        if ((m_sizOriginalSize.Height - delta_vy) <= group.MinHeight)
                        {
                            adornedHeight = group.MinHeight;
                            minMaxHeightCrossed = true;
                        }
                        else
                            if ((m_sizOriginalSize.Height - delta_vy) >= group.MaxHeight)
                            {
                                adornedHeight = group.MaxHeight;
                                minMaxHeightCrossed = true;
                            }
                            else
                                adornedHeight = m_sizOriginalSize.Height - delta_vy;
                    }
                    else
                    {
                        adornedHeight = group.MinHeight;
                        minMaxHeightCrossed = true;
                    }

                    break;
            }
            // Width follows the same clamping as height, against MinWidth and MaxWidth.
            switch (this.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    if ((m_sizOriginalSize.Width - delta_vx) > 0)
                    {
                        translation2.Y = Math.Sin(m_dOrigineAngle) * (-delta_vx) / 2 + delta_vx * Math.Sin(m_dOrigineAngle) - AdornedItem.RenderTransformOrigin.X * delta_vx * Math.Sin(m_dOrigineAngle);
                        translation2.X = Math.Cos(m_dOrigineAngle) * (-delta_vx) / 2 + delta_vx * Math.Cos(m_dOrigineAngle) + AdornedItem.RenderTransformOrigin.X * delta_vx * (1 - Math.Cos(m_dOrigineAngle));
                        if ((m_sizOriginalSize.Width - delta_vx) <= group.MinWidth)
                        {
                            adornedWidth = group.MinWidth;
                            minMaxWidthCrossed = true;
                        }
                        else
                            if ((m_sizOriginalSize.Width - delta_vx) >= group.MaxWidth)
                            {
                                adornedWidth = group.MaxWidth;
                                minMaxWidthCrossed = true;
                            }
                            else
                                adornedWidth = m_sizOriginalSize.Width - delta_vx;
                    }
                    else
                    {
                        adornedWidth = group.MinWidth;
                        minMaxWidthCrossed = true;
                    }
                    break;
                case HorizontalAlignment.Right:
                    if ((m_sizOriginalSize.Width - delta_vx) > 0)
                    {
                        translation2.Y = Math.Sin(m_dOrigineAngle) * (-delta_vx) / 2 - AdornedItem.RenderTransformOrigin.X * delta_vx * Math.Sin(m_dOrigineAngle);
                        translation2.X = Math.Cos(m_dOrigineAngle) * (-delta_vx) / 2 + delta_vx * AdornedItem.RenderTransformOrigin.X * (1 - Math.Cos(m_dOrigineAngle));
                        if ((m_sizOriginalSize.Width - delta_vx) <= group.MinWidth)
                        {
                            adornedWidth = group.MinWidth;
                            minMaxWidthCrossed = true;
                        }
                        else
                            if ((m_sizOriginalSize.Width - delta_vx) >= group.MaxWidth)
                            {
                                adornedWidth = group.MaxWidth;
                                minMaxWidthCrossed = true;
                            }
                            else
                                adornedWidth = m_sizOriginalSize.Width - delta_vx;
                    }
                    else
                    {
                        adornedWidth = group.MinWidth;
                        minMaxWidthCrossed = true;
                    }
                    break;
            }

            // For a proportional corner resize stopped at a minimum, the other side is rebuilt
            // from the ratio. A wide item with ratio 2 at MinHeight 50 gets width 100; otherwise a
            // tall item with ratio 0.5 at MinWidth 40 gets height 80. Ratio 1 matches neither
            // branch.
            if (adornedHeight <= group.MinHeight && m_dRatio > 1 && allowedProportion)
            {
                adornedHeight = group.MinHeight;
                adornedWidth = adornedHeight * m_dRatio;
            }
            else if (adornedWidth <= group.MinWidth && m_dRatio < 1 && allowedProportion)
            {
                adornedWidth = group.MinWidth;
                adornedHeight = adornedWidth / m_dRatio;
            }

            double posX = m_ptOriginalPosition.X + translation.X + translation2.X;
            double posY = m_ptOriginalPosition.Y + translation.Y + translation2.Y;

            // If either dimension was flagged, each edge-aligned axis is placed by half the
            // difference between the baseline and final size, ignoring rotation. For example,
            // width 200 clamped to MinWidth 120 with a right thumb moves X left by 40.
            if (minMaxWidthCrossed || minMaxHeightCrossed)
            {
                if (this.HorizontalAlignment == HorizontalAlignment.Right)
                    posX = m_ptOriginalPosition.X - (m_sizOriginalSize.Width - adornedWidth) / 2;
                else
                    if (this.HorizontalAlignment == HorizontalAlignment.Left)
                        posX = m_ptOriginalPosition.X + (m_sizOriginalSize.Width - adornedWidth) / 2;

                if (this.VerticalAlignment == VerticalAlignment.Bottom)
                    posY = m_ptOriginalPosition.Y - (m_sizOriginalSize.Height - adornedHeight) / 2;
                else
                    if (this.VerticalAlignment == VerticalAlignment.Top)
                        posY = m_ptOriginalPosition.Y + (m_sizOriginalSize.Height - adornedHeight) / 2;
            }

            // A non-positive size ends the update before anything is written, so the position is
            // not moved for a size that is never stored.
            if (adornedWidth <= 0 || adornedHeight <= 0)
                return;
            // Values are truncated to integers and formatted with the invariant culture, so the
            // stored strings never depend on the user's decimal separator.
            UpdateProperty("X", ((int)posX).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            UpdateProperty("Y", ((int)posY).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            // InitialWidth and InitialHeight receive the same truncated values as Width and
            // Height.
            UpdateProperty("InitialWidth", ((int)adornedWidth).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            UpdateProperty("InitialHeight", ((int)adornedHeight).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            UpdateProperty("Width", ((int)adornedWidth).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            UpdateProperty("Height", ((int)adornedHeight).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
        }
    }
}
