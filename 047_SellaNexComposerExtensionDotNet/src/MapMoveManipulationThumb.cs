/*
 * Moves an element on a map by converting pixel positions into latitude and longitude and writing
 * those as model properties. InitializeMove records the map's current local position, and
 * PerformMove adds the drag's cumulated offset to it and writes non-undoable values. Arrow keys
 * move from the current position by a fixed step and write undoable values. Every write goes
 * through UpdatePositionProperties.
 */
using System.Windows;
using System.Windows.Input;
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Helpers;
using SellaNex.Maps.Controls.GreatMaps;

namespace SellaNex.Composer.Extension.DotNet
{
    public class MapMoveManipulationThumb : MoveManipulationThumb
    {
        #region protected methods

        protected override void UpdatePositionProperties(double dX, double dY, bool bUndoable)
        {
            // Writes happen only when the adorned item is itself the map container; any other item
            // leaves both properties unchanged.
            if (AdornedItem is IFWMapContainerControl)
            {
                // Coordinates are truncated to whole pixels before conversion, so 120.9 becomes
                // 120.
                GMap.NET.PointLatLng latlong = (AdornedItem as IFWMapContainerControl).GetLatLongPosition((int)dX, (int)dY);
                // A result equal to PointLatLng.Zero is treated as no position and writes nothing;
                // otherwise Latitude is written before Longitude, both in invariant culture.
                if (latlong != GMap.NET.PointLatLng.Zero)
                {
                    UpdateProperty("Latitude", latlong.Lat.ToString(System.Globalization.CultureInfo.InvariantCulture), bUndoable, true);
                    UpdateProperty("Longitude", latlong.Lng.ToString(System.Globalization.CultureInfo.InvariantCulture), bUndoable, true);
                }
            }                
        }

        public override void InitializeMove()
        {
            //Gets original X and Y values
            IFWMapContainerControl map = AdornedItem is IFWMapContainerControl ? AdornedItem as IFWMapContainerControl : IFWVisualHelper.FindAncestor<IFWMapContainerControl>(AdornedItem);
            if (map != null)
            {
                m_bIsInitiallyMoving = false;
                m_ptOriginalPosition = map.GetCurrentLocalPosition();
            }
        }

        protected override void PerformMove(double dCumulatedOffsetX, double dCumulatedOffetY)
        {         
            double dNewX = m_ptOriginalPosition.X + dCumulatedOffsetX;
            // For example, an original position of (200,150) with a cumulated offset of (-20,35)
            // gives (180,185).
            double dNewY = m_ptOriginalPosition.Y + dCumulatedOffetY;

            UpdatePositionProperties(dNewX, dNewY, false);
        }

        protected override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            
            base.HandleKeyPressed(refKey, refModifierKeys);
            // In the WPF Key enumeration, the values strictly between Home and Select are Left,
            // Up, Right and Down, so only arrow keys qualify, on the main thumb and without an
            // exact Ctrl modifier.
            if (IsMainMoveManipulationThumb && refKey > Key.Home && refKey < Key.Select && refModifierKeys != ModifierKeys.Control)
            {
                IFWMapContainerControl map = AdornedItem as IFWMapContainerControl;
                // Unlike InitializeMove, this path does not search ancestors, so nothing moves
                // when the adorned item is not itself a map container.
                if (map != null)
                {
                    Point currentPosition = map.GetCurrentLocalPosition();
                    int nNewX = (int)currentPosition.X;
                    int nNewY = (int)currentPosition.Y;

                    // Shift selects m_dShiftStep; with a step of 5, Right from (100.7, 50.2)
                    // writes (105, 50), since the position is truncated first.
                    int nOffset = (refModifierKeys == ModifierKeys.Shift) ? m_dShiftStep : m_dDefaultStep;

                    if (refKey == Key.Right)
                        nNewX += nOffset;
                    else if (refKey == Key.Left)
                        nNewX -= nOffset;
                    else if (refKey == Key.Down)
                        nNewY += nOffset;
                    else if (refKey == Key.Up)
                        nNewY -= nOffset;

                    // Undoable, so each key press becomes its own undo entry.
                    UpdatePositionProperties(nNewX, nNewY, true);
                }
            }
        }

        #endregion

        #region events

        public override void UpdateParentAdornerElement()
        {
            // For a visible item, the parent becomes the nearest IFWGreatMaps ancestor rather than
            // a resize panel.
            if (AdornedItem != null && AdornedItem.IsVisible)
            {
                // Invalidates the parent adorned element,
                // as the adornded element could have been reparented
                m_refParentAdornedElement = IFWVisualHelper.FindAncestor<IFWGreatMaps>(AdornedItem);
            }
        }

        #endregion
    }
}
