/*
 * Moves an element to an absolute position by dragging the thumb or by pressing arrow keys,
 * writing the "X"/"Y" arguments and properties. Mouse down records the container's current
 * position. Each drag step adds the cumulated local delta to that position, optionally locked to
 * one axis with Left Shift, and writes the result as invariant-culture integers. When no drag is
 * in progress, arrow keys read the current "X"/"Y" argument values and step them by 1, or by 10
 * with Shift. Each key press is wrapped in a single undo recording.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using SellaNex.Assets.Controls;
using SellaNex.Assets.Containers;
using SellaNex.Presentation.Model.Common;
using SellaNex.Assets.Templates;
using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class MoveToEditionOverlayThumb : EditionOverlayThumb
    {
        #region fields

        /// <summary>
        /// Container position captured at mouse down; every drag step is measured from it.
        /// </summary>
        protected Point m_ptOriginalPosition;

        /// <summary>
        /// Arrow-key step sizes: 1 by default, 10 when Shift alone is held.
        /// </summary>
        protected int m_dDefaultStep = 1;
        protected int m_dShiftStep = 10;
        #endregion fields

        #region methods protected

        /// <summary>
        /// Manage the drag of the thumb
        /// </summary>
        /// <param name="deltaPoint">The mouse delta</param>
        protected override void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {
            var dMoveX = m_ptCumulatedLocalDelta.X;
            var dMoveY = m_ptCumulatedLocalDelta.Y;
            // Left Shift keeps only the larger axis, truncated toward zero; equal magnitudes keep
            // Y. Example: (-4, 9.8) becomes (0, 9).
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                double dAbsDeltaX = Math.Abs(m_ptCumulatedLocalDelta.X);
                double dAbsDeltaY = Math.Abs(m_ptCumulatedLocalDelta.Y);
                if (dAbsDeltaX > dAbsDeltaY)
                {
                    dMoveX = (int)m_ptCumulatedLocalDelta.X;
                    dMoveY = 0;
                }
                else
                {
                    dMoveX = 0;
                    dMoveY = (int)m_ptCumulatedLocalDelta.Y;
                }
            }
            PerformMove(dMoveX, dMoveY);
        }
        /// <summary>
        /// Assumes the edited control's view model is a containable visual whose container exposes
        /// a position; a non-visual control leaves the previous origin unchanged.
        /// </summary>
        protected virtual void InitializeMove()
        {
            if (EditedControl is IIFWVisualControl)
            {
                IIFWContainerWithPosition cont = (((EditedControl as IIFWVisualControl).ViewModel as SellaNex.Assets.Visuals.IFWContainableVisualVM).ContainerInterface) as IIFWContainerWithPosition;
                m_ptOriginalPosition = new Point(cont.X, cont.Y);
            }
        }

        /// <summary>
        /// Example: origin (50, 80) and cumulated (-7.4, 3.9) give 42.6 and 83.9, written as "42"
        /// and "83" after truncation.
        /// </summary>
        protected virtual void PerformMove(double dCumulatedOffsetX, double dCumulatedOffetY)
        {
            double dNewPositionX = m_ptOriginalPosition.X + dCumulatedOffsetX;
            double dNewPositionY = m_ptOriginalPosition.Y + dCumulatedOffetY;

            UpdateArgument("X" , "X",  ((int)dNewPositionX).ToString(System.Globalization.CultureInfo.InvariantCulture));
            UpdateArgument("Y" , "Y", ((int)dNewPositionY).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseDownEvent(sender, e);
            InitializeMove();
        }


        #endregion methods protected
        
        public override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);
            // Key nudges run only when no drag is in progress.
            if (m_bIsMoving == false)
            {
                bool bIsArrowKey = refKey == Key.Left || refKey == Key.Up || refKey == Key.Right || refKey == Key.Down;
                // Only the exact Ctrl modifier blocks the nudge; other combinations move by the
                // default step.
                if (bIsArrowKey && refModifierKeys != ModifierKeys.Control)
                {
                    object objX = GetArgumentValue("X");
                    object objY = GetArgumentValue("Y");
                    // Both arguments must have a value; otherwise the key is ignored and no undo
                    // recording starts.
                    if (objX != null && objY != null)
                    {
                        UndoHelper.TryStartActionRecording(DesignAction.ServicesLocator, "Moving element");
                        // Reads the current argument values rather than the drag origin, so
                        // repeated presses accumulate. Example: X 40 and Shift+Right write "50".
                        int nX = Convert.ToInt32(objX);
                        int nY = Convert.ToInt32(objY);

                        int nStep = refModifierKeys == ModifierKeys.Shift ? m_dShiftStep : m_dDefaultStep;

                        if (refKey == Key.Right)
                        {
                            nX += nStep;
                        }
                        else if (refKey == Key.Left)
                        {
                            nX -= nStep;
                        }
                        else if (refKey == Key.Down)
                        {
                            nY += nStep;
                        }
                        else if (refKey == Key.Up)
                        {
                            nY -= nStep;
                        }

                        // Both updates fall between the start and stop recording calls, so each
                        // press is recorded as one undo step.
                        UpdateArgument("X", "X", nX.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        UpdateArgument("Y", "Y", nY.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        UndoHelper.TryStopActionRecording(DesignAction.ServicesLocator);
                    }

                }
            }
        }

    }
}
