/*
 * Rotates an element by an angle offset, by dragging around the container's X/Y point or by
 * pressing Left/Right. When the target changes, the base orientation is the container's
 * orientation minus the current "Angle offset". Mouse down records the vector from that point to
 * the mouse and the current offset. Each move measures the signed angle between the start and
 * current vectors, optionally snapped to 15 degrees with Left Shift. It writes both the new offset
 * and base plus offset as the container "Orientation". Key presses snap the stored offset to a
 * multiple of 15, then step it by 15.
 */
using System;
using System.Windows;
using System.Windows.Input;

using SellaNex.Assets.Controls;
using SellaNex.Composer.Common;
using SellaNex.Assets.Templates;
using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class RotateByEditionOverlayThumb : EditionOverlayThumb
    {
        #region fields

        /// <summary>
        /// Snap size and key step, in degrees.
        /// </summary>
        protected const Int32 m_dDefaultStep = 15;
        protected Vector m_vctStartVector;
        
        /// <summary>
        /// The container's X/Y position is used as the pivot for the drag angle.
        /// </summary>
        protected Point m_ptCenterPoint;
        
        protected double m_dInitialAngleOffset;
        /// <summary>
        /// Container orientation with the offset removed; recomputed only when the target changes.
        /// </summary>
        protected double m_dInitialContainerAngle;
        #endregion fields

        #region methods protected
        protected override void OnTargetChanged(DesignLocalCompositeVM oldTarget, DesignLocalCompositeVM newTarget)
        {
            base.OnTargetChanged(oldTarget, newTarget);
            if (DesignAction != null && Target != null)
            {
                Double dOffsetAlpha = 0;

                object objOffsetAlpha = GetArgumentValue("Angle offset");

                // A missing "Angle offset" counts as 0.
                dOffsetAlpha = objOffsetAlpha != null ? Convert.ToDouble(objOffsetAlpha) : 0;
                if (newTarget.Definition is DesignLocalCompositeDefinitionVM)
                {
                    // Assumes the runtime instance is a containable visual whose container has an
                    // orientation. Example: orientation 50 and offset 20 give a base of 30.
                    m_dInitialContainerAngle = ((((newTarget.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as SellaNex.Assets.Visuals.IFWContainableVisualVM).ContainerInterface) as SellaNex.Assets.Containers.IIFWContainerWithOrientation).Orientation - dOffsetAlpha;
                }
            }
        }
        protected virtual void InitializeRotation(MouseEventArgs e)
        {
            if (EditedControl is IIFWVisualControl)
            {
                SellaNex.Assets.Containers.IIFWContainerWithPosition rect = (((EditedControl as IIFWVisualControl).ViewModel as SellaNex.Assets.Visuals.IFWContainableVisualVM).ContainerInterface) as SellaNex.Assets.Containers.IIFWContainerWithPosition;
                m_ptCenterPoint = new Point(rect.X, rect.Y);

                // Mouse positions are taken relative to CollectionControl here and in
                // OnMouseMoveEvent, so both vectors share one origin.
                Point ptMouse = e.GetPosition(CollectionControl);

                m_vctStartVector = Point.Subtract(ptMouse, m_ptCenterPoint);
                Double dValueAngle = 0;

                object objAngle = GetArgumentValue("Angle offset");

                dValueAngle = objAngle != null ? Convert.ToDouble(objAngle) : 0;

                m_dInitialAngleOffset = dValueAngle;
            }
        }

        #endregion methods protected

        protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseDownEvent(sender, e);
            InitializeRotation(e);
        }
        protected override void OnMouseMoveEvent(object sender, MouseEventArgs e)
        {
            // Moves are handled only while the thumb is pressed, after InitializeRotation has set
            // the pivot and start vector.
            if (IsPressed)
            {
                base.OnMouseMoveEvent(sender, e);
                if (EditedControl != null && CollectionControl != null)
                {
                    Point ptMouse = e.GetPosition(CollectionControl);

                    Vector offsetVector = Point.Subtract(ptMouse, m_ptCenterPoint);

                    // Vector.AngleBetween returns a signed angle in degrees, so dragging either
                    // way from the start gives a positive or negative offset.
                    double dAngle = Vector.AngleBetween(m_vctStartVector, offsetVector);

                    if (Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        // Integer division truncates toward zero: 37.9 becomes 30, and -37.9
                        // becomes -30.
                        dAngle = ((int)dAngle / m_dDefaultStep) * m_dDefaultStep;
                    }

                    // Example: start offset 20, base 30 and a 30-degree drag write "Angle offset"
                    // "50" and Orientation "80".
                    UpdateArgument("Angle offset", null , ((int)(m_dInitialAngleOffset + dAngle)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    UpdateArgument(null, "Orientation", ((int)(m_dInitialContainerAngle + m_dInitialAngleOffset + dAngle)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        public override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);
            // Key steps apply only when no drag is in progress, and only Left and Right are
            // handled.
            if (m_bIsMoving == false)
            {
                if (refKey == Key.Left || refKey == Key.Right)
                {
                    object objArgValue = GetArgumentValue("Angle offset");
                    if (objArgValue != null)
                    {
                        UndoHelper.TryStartActionRecording(DesignAction.ServicesLocator, "Moving element");
                        // The current offset is first truncated toward zero to a multiple of 15.
                        // Example: offset 20 becomes 15, and Right then writes 30 with Orientation
                        // base plus 30.
                        double dAngle = (Convert.ToInt32(objArgValue) / m_dDefaultStep) * m_dDefaultStep;

                        if (refKey == Key.Right)
                        {
                            dAngle = dAngle + m_dDefaultStep;
                        }
                        else if (refKey == Key.Left)
                        {
                            dAngle = dAngle - m_dDefaultStep;
                        }
                        
                        UpdateArgument("Angle offset", null, ((int)dAngle).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        UpdateArgument(null, "Orientation", ((int)(m_dInitialContainerAngle + dAngle)).ToString(System.Globalization.CultureInfo.InvariantCulture));                        
                        UndoHelper.TryStopActionRecording(DesignAction.ServicesLocator);
                    }

                }
            }
        }
    }
}
