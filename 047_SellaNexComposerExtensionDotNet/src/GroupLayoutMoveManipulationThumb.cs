/*
 * Moves an item inside a resizing layout panel by rewriting its X and Y model properties.
 * InitializeMove takes the smaller of the panel's two actual-to-content size ratios and keeps the
 * start position scaled into screen units. PerformMove adds the cumulative drag offset and divides
 * by that ratio to get model values again. Arrow keys instead change the model values directly by
 * a fixed step, as undoable edits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using SellaNex.MVVM.ViewModel;

using SellaNex.SystemCore;

using SellaNex.Composer.Common;
using SellaNex.Composer.Controls;
using SellaNex.Layouts;

using SellaNex.Presentation.Model.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using System.Globalization;

namespace SellaNex.Composer.Extension.DotNet
{
    public class GroupLayoutMoveManipulationThumb : MoveManipulationThumb
    {
        /// <summary>
        /// Actual-to-content scale of the ancestor panel, captured once per move by InitializeMove;
        /// PerformMove divides by the smaller of the two.
        /// </summary>
        private Double m_dWidthRatio;
        private Double m_dHeightRatio;
        private Double m_dMinRatio;

        protected override void UpdatePositionProperties(Double dX, Double dY, Boolean bUndoable)
        {
            // Casting to int drops the fraction toward zero, so 140.9 is written as "140" and -3.7
            // as "-3".
            UpdateProperty("X", ((int)dX).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            UpdateProperty("Y", ((int)dY).ToString(CultureInfo.InvariantCulture), bUndoable, true);
        }

        public override void InitializeMove()
        {
            // Clears the flag that the base class raises when it starts a move on its own after
            // the thumb first appears.
            m_bIsInitiallyMoving = false;

            IFWResizePanel contentLayout = IFWVisualHelper.FindAncestor<IFWResizePanel>(AdornedItem);
            m_dWidthRatio = contentLayout.ActualWidth / contentLayout.ContentWidth;
            m_dHeightRatio = contentLayout.ActualHeight / contentLayout.ContentHeight;
            // Example: a panel shown at 400x300 with content 800x400 gives ratios 0.5 and 0.75, so
            // 0.5 is used for both axes.
            m_dMinRatio = Math.Min(m_dWidthRatio, m_dHeightRatio);
            
            // With that ratio, model X 100 becomes a start position of 50 screen units.
            Double dX = (Double)DesignComposite.GetModelProperty("X").CurrentValue * m_dMinRatio;
            Double dY = (Double)DesignComposite.GetModelProperty("Y").CurrentValue * m_dMinRatio;

            m_ptOriginalPosition = new Point(dX, dY);
        }

        protected override void PerformMove(Double dCumulatedOffsetX, Double dCumulatedOffetY)
        {
            // Continuing the example, a cumulative offset of 20 gives (50 + 20) / 0.5 = 140 in
            // model units. Drag steps are written as non-undoable.
            Double dX = (m_ptOriginalPosition.X + dCumulatedOffsetX) / m_dMinRatio;
            Double dY = (m_ptOriginalPosition.Y + dCumulatedOffetY) / m_dMinRatio;
            UpdatePositionProperties(dX, dY, false);
        }

        protected override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);

            // Take the key only if we are on it and only for directionnal arrows  
            if (IsMainMoveManipulationThumb && refKey > Key.Home && refKey < Key.Select && refModifierKeys != ModifierKeys.Control)
            {
                // The key test admits only Left, Up, Right and Down, which sit between Home and
                // Select in the Key enumeration. Values here are read unscaled, so a step moves by
                // model units, not screen pixels.
                Double dX = (Double)DesignComposite.GetModelProperty("X").CurrentValue;
                Double dY = (Double)DesignComposite.GetModelProperty("Y").CurrentValue;

                //modify the drag operation when the shift key is pressed
                Int32 nStep = refModifierKeys == ModifierKeys.Shift ? m_dShiftStep : m_dDefaultStep;

                // Shift alone selects the step of 10. Any other combination that is not exactly
                // Control, such as Shift+Control, uses 1.
                if (refKey == Key.Right)
                    dX += nStep;
                else if (refKey == Key.Left)
                    dX -= nStep;
                else if (refKey == Key.Down)
                    dY += nStep;
                else if (refKey == Key.Up)
                    dY -= nStep;

                // Unlike drag steps, each key press is recorded as an undoable change.
                UpdatePositionProperties((Int32)dX, (Int32)dY, true);
            }
        }

        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible)
            {
                // When the item is hidden or absent, the previous parent element is kept.
                m_refParentAdornedElement = IFWVisualHelper.FindAncestor<IFWResizePanel>(AdornedItem);
            }
        }
    }
}
