/*
 * Disables moving: mouse down, move setup, the move itself and position writes are all empty
 * overrides, so dragging changes nothing. Only the parent lookup still works, storing the nearest
 * IFWCollectionControl ancestor while the item is visible.
 */
using SellaNex.Assets.Controls;
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet
{
    public class UnmovableManipulationThumb : MoveManipulationThumb
    {
        protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
        }

        public override void InitializeMove()
        {
        }

        protected override void PerformMove(double dCumulatedOffsetX, double dCumulatedOffetY)
        {
        }

        protected override void UpdatePositionProperties(double dX, double dY, bool bUndoable)
        {
        }

        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible)
                m_refParentAdornedElement = SellaNex.Helpers.IFWVisualHelper.FindAncestor<IFWCollectionControl>(AdornedItem);
        }
    }
}
