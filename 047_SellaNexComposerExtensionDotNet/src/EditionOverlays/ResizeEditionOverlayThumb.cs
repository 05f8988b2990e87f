/*
 * Resizes an element by dragging a handle whose HorizontalAlignment and VerticalAlignment mark
 * which edges it represents. Mouse down captures the container's size, position and
 * width-to-height ratio. Each drag step turns the local delta into a per-axis change: growing when
 * dragged outward, and zero on a centred axis. With Shift held on a corner handle, the change is
 * clamped to keep the ratio. Width and Height are written as the original size plus twice the
 * change.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using SellaNex.Assets.Controls;
using SellaNex.Assets.Containers;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class ResizeEditionOverlayThumb : EditionOverlayThumb
    {
        #region fields
        protected Size m_sizOriginalSize;
        protected Point m_ptOriginalPosition;
        /// <summary>
        /// Width divided by height at mouse down; a zero height makes it infinite or NaN and
        /// disturbs the ratio clamp.
        /// </summary>
        protected double m_dRatio;
        #endregion fields
                
        #region methods protected

        /// <summary>
        /// Truncates both sizes to whole units before writing Width and Height.
        /// </summary>
        protected virtual void UpdateSizeArguments(double dSizeX, double dSizeY, bool bUndoable)
        {
            UpdateArgument("Width", "Width", (int)dSizeX);
            UpdateArgument("Height", "Height", (int)dSizeY);
        }

        protected virtual void InitializeResize()
        {
            if (EditedControl is IIFWVisualControl)
            {
                IIFWContainerWithPosition contPosition = (((EditedControl as IIFWVisualControl).ViewModel as SellaNex.Assets.Visuals.IFWContainableVisualVM).ContainerInterface) as IIFWContainerWithPosition;
                IIFWContainerWithSize contSize = (((EditedControl as IIFWVisualControl).ViewModel as SellaNex.Assets.Visuals.IFWContainableVisualVM).ContainerInterface) as IIFWContainerWithSize;
                // Example: a 200 by 100 container gives a ratio of 2.
                m_dRatio = contSize.Width / contSize.Height;
                m_ptOriginalPosition = new Point(contPosition.X, contPosition.Y);
                m_sizOriginalSize = new Size(contSize.Width, contSize.Height);
            }
        }

        protected virtual void PerformResize(double dDeltaX, double dDeltaY)
        {
            if (EditedControl != null)
            {
                // The ratio is kept only on corner handles, since neither alignment may be Center,
                // and only when Shift is the sole modifier.
                bool bKeepRatio = (HorizontalAlignment != HorizontalAlignment.Center && VerticalAlignment != VerticalAlignment.Center);
                bKeepRatio &= System.Windows.Input.Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift;

                double dDeltaDimY = 0;
                double dDeltaDimX = 0;
                // Dragging a top handle upward (negative Y) enlarges the height; a vertically
                // centred handle leaves the height change at 0.
                if (VerticalAlignment == VerticalAlignment.Top)
                {
                    dDeltaDimY = -dDeltaY;
                }
                else if (VerticalAlignment == VerticalAlignment.Bottom)
                {
                    dDeltaDimY = dDeltaY;
                }

                if (HorizontalAlignment == HorizontalAlignment.Left)
                {
                    dDeltaDimX = -dDeltaX;
                }
                else if (HorizontalAlignment == HorizontalAlignment.Right)
                {
                    dDeltaDimX = dDeltaX;
                }

                // Each axis keeps the smaller of its own change and the change implied by the
                // other axis through the ratio. Example: bottom-right handle, ratio 2, delta (10,
                // 20): dDeltaDimY is clamped from 20 to 5, and dDeltaDimX stays 10 because 40 is
                // larger.
                if (bKeepRatio)
                {
                    if (HorizontalAlignment == HorizontalAlignment.Right)
                    {
                        double dYBasedOnWidth = dDeltaX / m_dRatio;
                        if (dDeltaDimY > dYBasedOnWidth)
                            dDeltaDimY = dYBasedOnWidth;
                    }
                    else
                    {
                        double dYBasedOnWidth = -dDeltaX / m_dRatio;
                        if (dDeltaDimY > dYBasedOnWidth)
                            dDeltaDimY = dYBasedOnWidth;
                    }

                    if (VerticalAlignment == VerticalAlignment.Bottom)
                    {
                        double dXBasedOnHeight = dDeltaY * m_dRatio;
                        if (dDeltaDimX > dXBasedOnHeight)
                            dDeltaDimX = dXBasedOnHeight;
                    }
                    else
                    {
                        double dXBasedOnHeight = (-dDeltaY * m_dRatio);
                        if (dDeltaDimX > dXBasedOnHeight)
                            dDeltaDimX = dXBasedOnHeight;
                    }
                }

                // The change is doubled, as if both opposite edges moved. In the example above,
                // 200 by 100 becomes 220 by 110, keeping the 2:1 ratio.
                UpdateSizeArguments(m_sizOriginalSize.Width + 2 * dDeltaDimX, m_sizOriginalSize.Height + 2 * dDeltaDimY, false);
            }
        }

        #endregion methods protected

        protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseDownEvent(sender, e);
            InitializeResize();
        }

        /// <summary>
        /// The base handler runs first. PerformResize then adds localDeltaPoint to the size
        /// captured at mouse down, not to the current size.
        /// </summary>
        protected override void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {
            base.ManageDrag(deltaPoint, localDeltaPoint);
            PerformResize(localDeltaPoint.X, localDeltaPoint.Y);
        }
    }
}
