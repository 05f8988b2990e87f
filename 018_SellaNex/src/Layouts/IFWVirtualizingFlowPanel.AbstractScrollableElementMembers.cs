/*
 * Scroll information for the panel: only the axis that matches Orientation can scroll. The extent
 * along that axis is SwipeSensitivityThreshold times the item count plus 2, and the other axis is
 * one threshold long. Both offset setters write the same m_virtualOffset field, normalize it and
 * then request a new measure and arrange pass.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Surface.Presentation.Controls;

namespace SellaNex.Layouts
{
    partial class IFWVirtualizingFlowPanel
    {
        public override bool CanHorizontallyScroll
        {
            get { return Orientation == Orientation.Horizontal; }
            // The value passed in is discarded, so whether the panel scrolls depends only on
            // Orientation.
            set { }
        }

        public override bool CanVerticallyScroll
        {
            get { return Orientation == Orientation.Vertical; }
            set { }
        }

        public override double ExtentHeight
        {
            get
            {
                if (Orientation == Orientation.Vertical)
                {
                    // For example, a threshold of 100 and 5 items give an extent of 100 * 5 + 2 =
                    // 502.
                    return (SwipeSensitivityThreshold * GetItemsControlItemsCount()) + 2;
                }
                else
                {
                    return SwipeSensitivityThreshold;
                }
            }
        }

        public override double ExtentWidth
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                {
                    return (SwipeSensitivityThreshold * GetItemsControlItemsCount()) + 2;
                }
                else
                {
                    return SwipeSensitivityThreshold;
                }
            }
        }

        public override double HorizontalOffset
        {
            // Both axes share m_virtualOffset, so the axis that is not active always reports 0.
            get { return Orientation == Orientation.Horizontal ? m_virtualOffset : 0; }
        }

        public override void SetHorizontalOffset(double offset)
        {
            // Calls for the axis that is not active are ignored, so they never overwrite the
            // offset of the active axis.
            if (Orientation == Orientation.Horizontal)
            {
                m_virtualOffset = offset;
                NormalizeOffset();
                InvalidateMeasure();
                InvalidateArrange();
            }
        }

        public override double VerticalOffset
        {
            get { return Orientation == Orientation.Vertical ? m_virtualOffset : 0; }
        }

        public override void SetVerticalOffset(double offset)
        {
            if (Orientation == Orientation.Vertical)
            {
                m_virtualOffset = offset;
                NormalizeOffset();
                InvalidateMeasure();
                InvalidateArrange();
            }
        }
    }
}
