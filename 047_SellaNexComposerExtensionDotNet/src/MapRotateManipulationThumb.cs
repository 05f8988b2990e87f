/*
 * Lets a user rotate a map container by writing its Heading property. Mouse rotation passes
 * computed angles to PerformRotation, and Ctrl+Left or Ctrl+Right steps the heading by 15 degrees.
 * InitializeRotation records the starting heading, the item's centre in the parent's coordinates,
 * and the vector from that centre to the mouse. All of these are relative to the parent that
 * UpdateParentAdornerElement found.
 */
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Maps.Controls.GreatMaps;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// A MapRotateManipulationThumb is a manipulation for a container map
    /// </summary>
    public class MapRotateManipulationThumb : RotateManipulationThumb
    {
        protected override void UpdateOrientationProperty(double dOrientation, bool bUndoable)
        {
            // Invariant culture keeps a period as the decimal separator in the stored heading.
            UpdateProperty("Heading", dOrientation.ToString(CultureInfo.InvariantCulture), bUndoable, true);
        }

        protected override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);

            if (refKey == Key.Left || refKey == Key.Right)
            {
                if (refModifierKeys == ModifierKeys.Control && AdornedItem != null)
                {
                    IFWMapContainerControl refContainer = AdornedItem as IFWMapContainerControl;
                    // The int cast and integer division round the heading toward zero to a
                    // multiple of 15, so 37.5 becomes 30. Values above 360 wrap and negative
                    // values gain 360, so -20 becomes -15 and then 345. A Right press from 30 then
                    // gives 45.
                    double dCurrentValue = (int)((IIFWMapContainerFamily)refContainer.ContainerInterface).Heading / 15 * 15;

                    if (dCurrentValue > 360)
                        dCurrentValue %= 360;
                    else if (dCurrentValue < 0)
                        dCurrentValue += 360;

                    if (refKey == Key.Right)
                        dCurrentValue += 15;
                    else if (refKey == Key.Left)
                        dCurrentValue -= 15;

                    // Key steps are undoable, unlike the drag updates from PerformRotation.
                    UpdateOrientationProperty(dCurrentValue, true);
                }
            }
        }

        protected override void InitializeRotation(MouseEventArgs e)
        {
            if (AdornedItem != null)
            {
                IFWMapContainerControl refContainer = AdornedItem as IFWMapContainerControl;

                // If the transform fails, for example when the stored parent is not an ancestor of
                // the item, rotation starts from heading 0 with a zero centre and a vector of (0,
                // 1).
                try
                {
                    GeneralTransform reftrsBetweenRefParentAndRefItem = AdornedItem.TransformToAncestor(m_refParentAdornedElement);

                    // The heading stays in degrees here, while the resize thumbs convert it to
                    // radians.
                    m_dOrigineAngle = ((IIFWMapContainerFamily)refContainer.ContainerInterface).Heading;
                    m_ptCenterPoint = reftrsBetweenRefParentAndRefItem.Transform(new Point(((FrameworkElement)AdornedItem).ActualWidth / 2, ((FrameworkElement)AdornedItem).ActualHeight / 2));
                    Point posStart = e.GetPosition(m_refParentAdornedElement);
                    m_vctStartVector = Point.Subtract(posStart, m_ptCenterPoint);
                }
                catch (Exception)
                {
                    m_dOrigineAngle = 0;
                    m_ptCenterPoint = new Point();
                    m_vctStartVector = new Vector(0, 1);
                }
            }
        }

        protected override void PerformRotation(double dAngle)
        {
            UpdateOrientationProperty(dAngle, false);
        }

        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible)
                m_refParentAdornedElement = SellaNex.Helpers.IFWVisualHelper.FindAncestor<IFWGreatMaps>(AdornedItem);
        }
    }
}
