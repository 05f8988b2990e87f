/*
 * Turns drags on a resize thumb of a scatter-view item into new X, Y, Width and Height values in
 * the item's design model. A mouse down records the baseline: the rendered size and its
 * width-to-height ratio, the model's X and Y, and its Orientation in radians. Each ManageDrag call
 * works out the new size from that baseline and the local drag delta, and can keep the ratio for
 * corner thumbs. It then shifts the position to match the size change along the rotated axes.
 * UpdatePositionAndSizeProperties writes the results, moving Min/Max limits first so they never
 * contradict the new size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SellaNex.Assets.Collections.CollectionViewControls;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Composer.Utilities;
using SellaNex.Assets.Collections;
using SellaNex.Presentation.Model.Common;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Reflection;

namespace SellaNex.Composer.Extension.DotNet.Controls
{
    public class SVIResizeManipulationThumbForManager : ManipulationThumbForManager
    {   
        /// <summary>
        /// Defaults to true. When true, a corner thumb keeps the aspect ratio only while Shift is
        /// held; when false, a corner thumb always keeps it.
        /// </summary>
        public static readonly DependencyProperty AllowNonProportionalResizeProperty
            = DependencyProperty.Register("AllowNonProportionalResize",
                                          typeof(bool),
                                          typeof(SVIResizeManipulationThumbForManager),
                                          new FrameworkPropertyMetadata(true));

        public bool AllowNonProportionalResize
        {
            get { return (bool)GetValue(AllowNonProportionalResizeProperty); }
            set { SetValue(AllowNonProportionalResizeProperty, value); }
        }

        /// <summary>
        /// Orientation read on mouse down, in radians.
        /// </summary>
        double m_dOrigineAngle;
        /// <summary>
        /// Rendered size at mouse down; every drag measures the new size from this, not from the
        /// current size.
        /// </summary>
        Size m_sizOriginalSize;
        /// <summary>
        /// Model X and Y at mouse down; if either property is absent, the values from an earlier
        /// press remain.
        /// </summary>
        Point m_ptOriginalPosition;
        /// <summary>
        /// Width divided by height at mouse down, used to keep proportions on corner thumbs.
        /// </summary>
        double m_dRatio;
        /// <summary>
        /// Set by ManageDrag when a dimension would reach zero or below; either flag switches the
        /// position to the unrotated fallback.
        /// </summary>
        bool minMaxWidthCrossed = false;
        bool minMaxHeightCrossed = false;
        double m_dWidthRatio;
        double m_dHeightRatio;

        /// <summary>
        /// After the base handling, records the baseline for a scatter-view item; for other adorned
        /// items the fields stay unchanged. The design composite is requested and released under
        /// the same tag string.
        /// </summary>
        protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseDownEvent(sender, e);
            if (AdornedItem is IFWScatterViewCollectionViewControl)
            {
                IFWScatterViewCollectionViewControl verticalItem = (IFWScatterViewCollectionViewControl)AdornedItem;
                
                m_dRatio = verticalItem.ActualWidth / verticalItem.ActualHeight;
                m_sizOriginalSize = new Size(verticalItem.ActualWidth, verticalItem.ActualHeight);


                CompositeModel compState = ((verticalItem.Collection as IModelConsumer).GetModel() as CompositeModel);
                DesignLocalCompositeVM objState = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(compState, "SVIRManTFM_OMDE");
                if (objState.GetProperty("X") != null && objState.GetProperty("Y") != null)
                {
                    double x = (double)objState.GetProperty("X").CurrentValue;
                    double y = (double)objState.GetProperty("Y").CurrentValue;
                    m_ptOriginalPosition = new Point(x, y);
                }

                if (objState.GetProperty("Orientation") != null)
                {
                    double angle = (double)objState.GetProperty("Orientation").CurrentValue;
                    // The conversion treats Orientation as degrees, e.g. 90 becomes about 1.5708
                    // radians, as the Sin/Cos calls in ManageDrag need.
                    m_dOrigineAngle = angle * Math.PI / 180;
                }

                objState.RemoveReference("SVIRManTFM_OMDE");
            }
        }

        /// <summary>
        /// Works out size and position from the mouse-down baseline and the local drag delta. The
        /// thumb's alignments pick which edges move, and Center on an axis leaves that axis
        /// unchanged. The crossing flags are fields, so they are cleared first to stop them
        /// carrying over from the previous call.
        /// </summary>
        protected override void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {
            minMaxWidthCrossed = false;
            minMaxHeightCrossed = false;
            IFWScatterViewCollectionViewControl verticalItem = AdornedItem as IFWScatterViewCollectionViewControl;
            if (verticalItem == null)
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
            // the bottom thumb down by 10 gives delta_vy -10 and a height 10 larger.
            double delta_vy = this.VerticalAlignment == VerticalAlignment.Bottom ? -localDeltaPoint.Y : localDeltaPoint.Y;
            double delta_vx = this.HorizontalAlignment == HorizontalAlignment.Left ? localDeltaPoint.X : -localDeltaPoint.X;
            // Each delta is capped by the other axis's raw delta, converted through the ratio, so
            // the axis asking for more growth wins. With ratio 2 and a bottom-right thumb dragged
            // by (40, 10), delta_vx is -40 and delta_vy is -10, capped to -40/2 = -20. delta_vx
            // stays -40 because it is below -10*2 = -20, so 200 by 100 becomes 240 by 120.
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
            // Changes the height and shifts the position along the rotated vertical axis. At angle
            // 0 a bottom change moves Y by -delta_vy/2 and a top change by +delta_vy/2, keeping
            // the opposite edge in place; e.g. growing 20 at the bottom moves Y by 10.
            switch (this.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    if (((m_sizOriginalSize.Height - delta_vy) > 0))
                    {
                        translation.Y = Math.Cos(m_dOrigineAngle) * (-delta_vy / 2) + AdornedItem.RenderTransformOrigin.Y * delta_vy * (1 - Math.Cos(m_dOrigineAngle));
                        translation.X = Math.Sin(m_dOrigineAngle) * (delta_vy / 2) - delta_vy * AdornedItem.RenderTransformOrigin.Y * Math.Sin(-m_dOrigineAngle);
                        
                        adornedHeight = m_sizOriginalSize.Height - delta_vy;
                    }
                    else
                    {
                        // A height of zero or less becomes 0 and is flagged, and no translation is
                        // computed for this axis.
                        minMaxHeightCrossed = true;
                        adornedHeight = 0;
                    }

                    break;
                case VerticalAlignment.Top:
                    if ((m_sizOriginalSize.Height - delta_vy) > 0)
                    {
                        translation.Y = Math.Cos(m_dOrigineAngle) * (-delta_vy / 2) + delta_vy * Math.Cos(-m_dOrigineAngle) + AdornedItem.RenderTransformOrigin.Y * delta_vy * (1 - Math.Cos(-m_dOrigineAngle));
                        translation.X = Math.Sin(m_dOrigineAngle) * (delta_vy / 2) + delta_vy * Math.Sin(-m_dOrigineAngle) - AdornedItem.RenderTransformOrigin.Y * delta_vy * Math.Sin(-m_dOrigineAngle);
                        adornedHeight = m_sizOriginalSize.Height - delta_vy;
                    }
                    else
                    {
                        minMaxHeightCrossed = true;
                        adornedHeight = 0;
                    }

                    break;
            }
            // Width follows the same pattern: at angle 0 a left change moves X by +delta_vx/2 and
            // a right change by -delta_vx/2.
            switch (this.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    if ((m_sizOriginalSize.Width - delta_vx) > 0)
                    {
                        translation2.Y = Math.Sin(m_dOrigineAngle) * (-delta_vx) / 2 + delta_vx * Math.Sin(m_dOrigineAngle) - AdornedItem.RenderTransformOrigin.X * delta_vx * Math.Sin(m_dOrigineAngle);
                        translation2.X = Math.Cos(m_dOrigineAngle) * (-delta_vx) / 2 + delta_vx * Math.Cos(m_dOrigineAngle) + AdornedItem.RenderTransformOrigin.X * delta_vx * (1 - Math.Cos(m_dOrigineAngle));

                        adornedWidth = m_sizOriginalSize.Width - delta_vx;
                    }
                    else
                    {
                        minMaxWidthCrossed = true;
                        adornedWidth = 0;
                    }
                    break;
                case HorizontalAlignment.Right:
                    if ((m_sizOriginalSize.Width - delta_vx) > 0)
                    {
                        translation2.Y = Math.Sin(m_dOrigineAngle) * (-delta_vx) / 2 - AdornedItem.RenderTransformOrigin.X * delta_vx * Math.Sin(m_dOrigineAngle);
                        translation2.X = Math.Cos(m_dOrigineAngle) * (-delta_vx) / 2 + delta_vx * AdornedItem.RenderTransformOrigin.X * (1 - Math.Cos(m_dOrigineAngle));

                        adornedWidth = m_sizOriginalSize.Width - delta_vx;
                    }
                    else
                    {
                        minMaxWidthCrossed = true;
                        adornedWidth = 0;
                    }
                    break;
            }

            double posX = m_ptOriginalPosition.X + translation.X + translation2.X;
            double posY = m_ptOriginalPosition.Y + translation.Y + translation2.Y;

            // If either dimension was flagged, the rotation-aware result is dropped. Each
            // edge-aligned axis is then shifted by half its size change, ignoring rotation, while
            // a Center axis keeps the translated value.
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

            UpdatePositionAndSizeProperties(posX, posY, adornedWidth, adornedHeight, false);
        }

        /// <summary>
        /// Writes position, then limits, then size. Values are truncated toward zero (12.9 becomes
        /// 12, -3.7 becomes -3) and formatted with the invariant culture. A limit that would
        /// contradict the new size is set to it before Width and Height are written; e.g. MinWidth
        /// 50 with a new width of 30 first writes MinWidth 30.
        /// </summary>
        protected void UpdatePositionAndSizeProperties(double dX, double dY, double dWidth, double dHeight, bool bUndoable)
        {
            UpdateProperty("X", ((int)dX).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            UpdateProperty("Y", ((int)dY).ToString(System.Globalization.CultureInfo.InvariantCulture), false);

            var verticalItem = AdornedItem as IFWScatterViewCollectionViewControl;
            if (verticalItem.MinWidth > dWidth)
                UpdateProperty("MinWidth", ((int)dWidth).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            if (verticalItem.MinHeight > dHeight)
                UpdateProperty("MinHeight", ((int)dHeight).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            if (verticalItem.MaxWidth < dWidth)
                UpdateProperty("MaxWidth", ((int)dWidth).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            if (verticalItem.MaxHeight < dHeight)
                UpdateProperty("MaxHeight", ((int)dHeight).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            UpdateProperty("Width", ((int)dWidth).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            UpdateProperty("Height", ((int)dHeight).ToString(System.Globalization.CultureInfo.InvariantCulture), false);
        }
       
    }
}
