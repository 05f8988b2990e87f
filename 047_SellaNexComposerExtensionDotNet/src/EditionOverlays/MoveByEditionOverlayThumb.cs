/*
 * Shifts an element by an offset, either by dragging the thumb or by pressing arrow keys. The
 * action's "X offset"/"Y offset" arguments and the container's absolute "X"/"Y" are written
 * together. When the target changes, the container's base position is taken as its current
 * position minus the current offset. Mouse down records the current offsets as the drag start.
 * Each drag step adds the cumulated local delta to that start, optionally locked to one axis, and
 * writes the offset and base-plus-offset values as invariant-culture integers. Arrow keys step the
 * stored offsets only while no drag is in progress, inside one undo recording.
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
    public class MoveByEditionOverlayThumb : EditionOverlayThumb
    {
        #region fields

        protected Point m_ptOriginalPosition;

        /// <summary>
        /// Arrow-key nudge sizes: 1 unit normally and 10 units when Shift is the only modifier
        /// held.
        /// </summary>
        protected int m_dDefaultStep = 1;
        protected int m_dShiftStep = 10;

        /// <summary>
        /// Offsets read at mouse down; every drag step is added to these rather than to the last
        /// written value.
        /// </summary>
        protected double m_dInitialDragXOffset;
        protected double m_dInitialDragYOffset;
        /// <summary>
        /// Container position with the offset removed, i.e. the point the offset is measured from;
        /// recomputed only in OnTargetChanged.
        /// </summary>
        protected double m_dInitialContainerX;
        protected double m_dInitialContainerY;

        #endregion fields

        #region methods protected
       protected override void OnTargetChanged(Composer.Common.DesignLocalCompositeVM oldTarget, Composer.Common.DesignLocalCompositeVM newTarget)
        {
            base.OnTargetChanged(oldTarget, newTarget);

            if (DesignAction != null && Target != null)
            {
                Double dOffsetX = 0;
                Double dOffsetY = 0;

                // A missing argument counts as a zero offset.
                object objOffsetX = GetArgumentValue("X offset");
                object objOffsetY = GetArgumentValue("Y offset");

                dOffsetX = objOffsetX != null ? Convert.ToDouble(objOffsetX) : 0;
                dOffsetY = objOffsetY != null ? Convert.ToDouble(objOffsetY) : 0;

                if (Target.Definition is Composer.Common.DesignLocalCompositeDefinitionVM)
                {
                    // Assumes the runtime instance is a containable visual whose container exposes
                    // a position. Example: container X 120 and "X offset" 20 give a base X of 100.
                    m_dInitialContainerX = ((((Target.Definition as Composer.Common.DesignLocalCompositeDefinitionVM).RuntimeInstanceId as SellaNex.Assets.Visuals.IFWContainableVisualVM).ContainerInterface) as IIFWContainerWithPosition).X - dOffsetX;
                    m_dInitialContainerY = ((((Target.Definition as Composer.Common.DesignLocalCompositeDefinitionVM).RuntimeInstanceId as SellaNex.Assets.Visuals.IFWContainableVisualVM).ContainerInterface) as IIFWContainerWithPosition).Y - dOffsetY;
                }
            }
        }

        /// <summary>
        /// Manage the drag of the thumb
        /// </summary>
        /// <param name="deltaPoint">The mouse delta</param>
        protected override void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {
            // Uses the cumulated local delta rather than the per-event deltaPoint, so each call
            // recomputes the whole move from the drag-start offset instead of adding increments.
            var dMoveX = m_ptCumulatedLocalDelta.X;
            var dMoveY = m_ptCumulatedLocalDelta.Y;
            // Holding Left Shift keeps only the dominant axis, truncated toward zero; ties go to
            // Y. Example: cumulated (12.7, -5) becomes (12, 0), and (3, 3) becomes (0, 3).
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
        /// Only captures offsets when the edited control is a visual control; otherwise the
        /// previous drag's start offsets stay in place.
        /// </summary>
        protected virtual void InitializeMove()
        {
            if (EditedControl is IIFWVisualControl)
            {
                Double dOffsetX = 0;
                Double dOffsetY = 0;

                object objOffsetX = GetArgumentValue("X offset");
                object objOffsetY = GetArgumentValue("Y offset");

                dOffsetX = objOffsetX != null ? Convert.ToDouble(objOffsetX) : 0;
                dOffsetY = objOffsetY != null ? Convert.ToDouble(objOffsetY) : 0;

                m_dInitialDragXOffset = dOffsetX;
                m_dInitialDragYOffset = dOffsetY;
            }
        }

        /// <summary>
        /// Offset and absolute position are both truncated to int. Example: start offset 20, base X
        /// 100 and cumulated 15.6 write "X offset" "35" and X "135".
        /// </summary>
        protected virtual void PerformMove(double dCumulatedOffsetX, double dCumulatedOffsetY)
        {
            UpdateArgument("X offset", null, ((int)(m_dInitialDragXOffset + dCumulatedOffsetX)).ToString(System.Globalization.CultureInfo.InvariantCulture));
            UpdateArgument("Y offset", null, ((int)(m_dInitialDragYOffset + dCumulatedOffsetY)).ToString(System.Globalization.CultureInfo.InvariantCulture));

            UpdateArgument(null, "X", ((int)(m_dInitialContainerX + m_dInitialDragXOffset + dCumulatedOffsetX)).ToString(System.Globalization.CultureInfo.InvariantCulture));
            UpdateArgument(null, "Y", ((int)(m_dInitialContainerY + m_dInitialDragYOffset + dCumulatedOffsetY)).ToString(System.Globalization.CultureInfo.InvariantCulture));           
        }

        protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            // The base handler runs first, so the start offsets are read after its mouse-down
            // handling.
            base.OnMouseDownEvent(sender, e);
            InitializeMove();
        }

        #endregion methods protected

        public override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);
            // Ignored while a drag is in progress, so a key press cannot overwrite a drag in
            // progress.
            if (m_bIsMoving == false)
            {
                bool bIsArrowKey = refKey == Key.Left || refKey == Key.Up || refKey == Key.Right || refKey == Key.Down;
                // Only the exact Ctrl modifier is excluded; Ctrl+Shift still passes and moves by
                // the default step.
                if (bIsArrowKey && refModifierKeys != ModifierKeys.Control)
                {
                    object objX = GetArgumentValue("X offset");
                    object objY = GetArgumentValue("Y offset");
                    // If either offset argument is missing, nothing is written and no undo
                    // recording is started.
                    if (objX != null && objY != null)
                    {
                        // The start and stop calls bracket all four updates, so one key press is
                        // recorded as a single "Moving element" action.
                        UndoHelper.TryStartActionRecording(DesignAction.ServicesLocator, "Moving element");
                        double dX = Convert.ToDouble(objX);
                        double dY = Convert.ToDouble(objY);
                        // Shift must be the only modifier for the large step; Shift+Alt uses the
                        // default step of 1.
                        int nStep = refModifierKeys == ModifierKeys.Shift ? m_dShiftStep : m_dDefaultStep;
                        if (refKey == Key.Right)
                        {
                            dX += nStep;
                        }
                        else if (refKey == Key.Left)
                        {
                            dX -= nStep;
                        }
                        else if (refKey == Key.Down)
                        {
                            dY += nStep;
                        }
                        else if (refKey == Key.Up)
                        {
                            dY -= nStep;
                        }

                        UpdateArgument("X offset", null, ((int)dX).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        UpdateArgument("Y offset", null, ((int)dY).ToString(System.Globalization.CultureInfo.InvariantCulture));

                        // Uses the base stored at the last target change. Example: "X offset" 20,
                        // base 100 and Shift+Right write offset "30" and X "130".
                        UpdateArgument(null, "X", ((int)(m_dInitialContainerX + dX)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        UpdateArgument(null, "Y", ((int)(m_dInitialContainerY + dY)).ToString(System.Globalization.CultureInfo.InvariantCulture));

                        UndoHelper.TryStopActionRecording(DesignAction.ServicesLocator);
                    }

                }
            }
        }
    }
}
