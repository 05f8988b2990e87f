/*
 * Sets an element's absolute "Angle"/Orientation by dragging around the container's X/Y point or
 * by pressing Left/Right. Mouse down records the current orientation, the pivot and the start
 * vector. Each move adds the swept angle, brought into 0–360, to that orientation, optionally
 * snapping the result to 15 degrees with Left Shift. It then picks the equivalent angle within 180
 * degrees of the property's explicit value, so the written value does not jump by a full turn. Key
 * presses snap the current "Angle" to 15, bring it toward 0–360 and step it by 15 inside one undo
 * recording.
 */
using System;

using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using SellaNex.Assets.Controls;
using SellaNex.Assets.Containers;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Extensibility.Helpers;


namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class RotateToEditionOverlayThumb : EditionOverlayThumb
    {
        #region fields

        protected const Int32 m_dDefaultStep = 15;
        /// <summary>
        /// Container orientation at mouse down; drag angles are added to it rather than to the last
        /// written value.
        /// </summary>
        protected Double m_dOrigineAngle;

        protected Vector m_vctStartVector;

        /// <summary>
        /// Pivot for the drag angle, taken from the container's X/Y position.
        /// </summary>
        protected Point m_ptCenterPoint;

        #endregion fields

        #region methods protected

        protected virtual void InitializeRotation(MouseEventArgs e)
        {
            if (EditedControl is IIFWVisualControl)
            {
                IIFWContainerWithPosition rect = (((EditedControl as IIFWVisualControl).ViewModel as SellaNex.Assets.Visuals.IFWContainableVisualVM).ContainerInterface) as IIFWContainerWithPosition;
                IIFWContainerWithOrientation containerWithOrientation = (((EditedControl as IIFWVisualControl).ViewModel as SellaNex.Assets.Visuals.IFWContainableVisualVM).ContainerInterface) as IIFWContainerWithOrientation;
                m_dOrigineAngle = containerWithOrientation.Orientation;
                m_ptCenterPoint = new Point(rect.X, rect.Y);

                Point ptMouse = e.GetPosition(CollectionControl);

                m_vctStartVector = Point.Subtract(ptMouse, m_ptCenterPoint);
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
            if (IsPressed)
            {
                base.OnMouseMoveEvent(sender, e);
                if (EditedControl != null && CollectionControl != null)
                {
                    Point ptMouse = e.GetPosition(CollectionControl);

                    Vector offsetVector = Point.Subtract(ptMouse, m_ptCenterPoint);

                    // The signed result is shifted into 0–360 below. Example: -30 becomes 330.
                    double dAngle = Vector.AngleBetween(m_vctStartVector, offsetVector);

                    if (dAngle < 0)
                    {
                        dAngle += 360;
                    }

                    if (Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        // Snaps the absolute angle, not the swept delta. Example: origin 50 plus
                        // 37 gives 87, which snaps to 75.
                        dAngle = ((int)(m_dOrigineAngle + dAngle) / m_dDefaultStep) * m_dDefaultStep;
                    }
                    else
                    {
                        dAngle = ((int)(m_dOrigineAngle + dAngle));
                    }
                    
                    // The first modulo already brings the value below 360, so the loop body runs
                    // at most once; exactly 360 is left as is.
                    while (dAngle > 360)
                    {
                        dAngle = dAngle % 360;
                    }

                    // Test interval
                    DesignPropertyVM relatedDefinition = Target.GetProperty("Container", "Orientation");
                    // With only a default value, dPrevious stays 0 and the angle is kept within
                    // 180 degrees of 0.
                    if (relatedDefinition != null && (relatedDefinition.Value as DesignExplicityValueVM != null || relatedDefinition.Value as DesignDefaultValueVM != null))
                    {
                        try
                        {
                            double dPrevious = 0;
                            if (relatedDefinition.Value as DesignExplicityValueVM != null)
                            {
                                dPrevious = Convert.ToDouble((relatedDefinition.Value as DesignExplicityValueVM).ExplicitValue, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            // Example: previous 350 and new angle 10: 10 is below 170, so 370 is
                            // written instead of a jump back to 10.
                            if (dAngle < (dPrevious - 180))
                            {
                                dAngle += 360;
                            }
                            else if (dAngle > (dPrevious + 180))
                            {
                                dAngle -= 360;
                            }

                        }
                        catch (Exception)
                        { }
                    }
                    UpdateArgument("Angle", "Orientation", ((int)dAngle).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        public override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);
            // Key steps apply only when no drag is in progress.
            if (m_bIsMoving == false)
            {
                if (refKey == Key.Left || refKey == Key.Right)
                {
                    object objArgValue = GetArgumentValue("Angle");
                    if (objArgValue != null)
                    {
                        UndoHelper.TryStartActionRecording(DesignAction.ServicesLocator, "Moving element");
                        // Truncates the current angle toward zero to a multiple of 15, e.g. 52
                        // becomes 45.
                        double dAngle = (Convert.ToInt32(objArgValue) / m_dDefaultStep) * m_dDefaultStep;

                        // A negative value gets 360 added once. After the step, the written value
                        // can still leave 0–360: 360 plus Right gives 375, and 0 plus Left gives
                        // -15.
                        if (dAngle > 360)
                        {
                            dAngle = dAngle % 360;
                        }
                        else if (dAngle < 0)
                        {
                            dAngle = dAngle + 360;
                        }

                        if (refKey == Key.Right)
                        {
                            dAngle = dAngle + m_dDefaultStep;
                        }
                        else if (refKey == Key.Left)
                        {
                            dAngle = dAngle - m_dDefaultStep;
                        }

                        UpdateArgument("Angle", "Orientation", ((int)dAngle).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        UndoHelper.TryStopActionRecording(DesignAction.ServicesLocator);
                    }

                }
            }
        }
    }
}
