/*
 * Rotates a group-layout element by writing its model "Orientation" property, both live during a
 * mouse drag and in 15-degree steps from the keyboard. InitializeRotation reads the model X, Y and
 * Orientation at drag start and turns X, Y into the pivot point in panel coordinates.
 * PerformRotation then writes each dragged angle as a non-undoable value, while Ctrl+Left/Right
 * writes an undoable one. UpdateParentAdornerElement must have set the parent resize panel before
 * a drag starts, because the start vector is measured against it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SellaNex.Helpers;
using SellaNex.Layouts;
using SellaNex.Composer.Contracts.Services;
using Scene.Plugin.Composer.Manipulation;
using SellaNex.ServicesLocator.Interfaces;
using System.Globalization;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// This class inherit from manipulation component.
    /// It implements an advanced rotation setting dragging,
    /// key handling, and modification of the undoable value on the selected
    /// element.
    /// </summary>
    public class GroupLayoutRotateManipulationThumb : RotateManipulationThumb
    {
        #region members

        /// <summary>
        /// Display-to-content scale factors of the enclosing resize panel, refreshed at every
        /// rotation start; only the smaller one is applied, so both axes share one scale.
        /// </summary>
        private double m_dWidthRatio;
        private double m_dHeightRatio;
        private double m_dMinRatio;
        #endregion

        #region protected methods

        protected override void UpdateOrientationProperty(double dOrientation, bool bUndoable)
        {
            // Every orientation change in this class goes through here, and the invariant culture
            // keeps a dot as decimal separator whatever the user's locale.
            UpdateProperty("Orientation", dOrientation.ToString(CultureInfo.InvariantCulture), bUndoable, true);
        }

        protected override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);
           
            if (refKey == Key.Left || refKey == Key.Right)
            {
                // Only an exact Ctrl modifier snaps; Ctrl+Shift or any other combination gets the
                // base handling alone.
                if (refModifierKeys == ModifierKeys.Control)
                {
                    double dOriginalOrientation = (double)DesignComposite.GetModelProperty("Orientation").CurrentValue;
                    // Truncates toward zero to a multiple of 15 before stepping: 37 becomes 30, so
                    // Right gives 45 and Left gives 15; -37 becomes -30, which the shift below
                    // turns into 330.
                    double dOrientation = ((int)(dOriginalOrientation / 15) * 15);

                    // Outside [0.360] interval
                    if (dOrientation > 360)
                        dOrientation = dOrientation % 360;
                    else if (dOrientation < 0)
                        dOrientation = dOrientation + 360;

                    // inside [0.360] interval

                    if (refKey == Key.Right)
                        dOrientation += 15;
                    else if (refKey == Key.Left)
                        dOrientation -= 15;

                    // Undoable, unlike the drag path, so each key step becomes its own undo entry.
                    UpdateOrientationProperty(dOrientation, true);
                }
            }
        }

        protected override void InitializeRotation(MouseEventArgs e)
        {
            IFWResizePanel resizePanel = IFWVisualHelper.FindAncestor<IFWResizePanel>(AdornedItem);
            // For example, ActualWidth 800 over ContentWidth 1600 gives 0.5 and 600 over 900 gives
            // about 0.667, so the minimum of 0.5 maps model X 200 to 100.
            m_dWidthRatio = resizePanel.ActualWidth / resizePanel.ContentWidth;
            m_dHeightRatio = resizePanel.ActualHeight / resizePanel.ContentHeight;
            m_dMinRatio = Math.Min(m_dWidthRatio, m_dHeightRatio);
            
            double dX = (double)DesignComposite.GetModelProperty("X").CurrentValue;
            double dY = (double)DesignComposite.GetModelProperty("Y").CurrentValue;
            double dOrientation = (double)DesignComposite.GetModelProperty("Orientation").CurrentValue;

            // Keeps the orientation at drag start so the dragged angles can be related to it.
            m_dOrigineAngle = dOrientation;

            double dCurrentX = (dX * m_dMinRatio);
            double dCurrentY = (dY * m_dMinRatio);
            // The pivot is the model X, Y position scaled into the panel, not the element's visual
            // centre.
            m_ptCenterPoint = new Point(dCurrentX, dCurrentY);


            // Retrieves cumulated mouse position : 
            // computes vector between center point and start point
            Point ptMousePosition = e.GetPosition(m_refParentAdornedElement);
            m_vctStartVector = Point.Subtract(ptMousePosition, m_ptCenterPoint);
        }

        protected override void PerformRotation(double dAngle)
        {
            // Non-undoable so the intermediate angles of a drag do not each create an undo entry.
            UpdateOrientationProperty(dAngle, false);
        }

        #endregion

        #region events

        public override void UpdateParentAdornerElement()
        {
            // A hidden or absent item keeps the previous parent reference.
            if (AdornedItem != null && AdornedItem.IsVisible)
            {
                // Invalidates the parent adorned element,
                // as the adornded element could have been reparented
                m_refParentAdornedElement = IFWVisualHelper.FindAncestor<IFWResizePanel>(AdornedItem);
            }
        }

        #endregion
    }
}
