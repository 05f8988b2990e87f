/*
 * Lets the user drag the window that contains the associated element by pressing the left mouse
 * button on the element and moving the pointer. A press captures the mouse and records the pointer
 * position. Each move then shifts the window by the distance since the last position, and
 * releasing the button ends the capture.
 */
using System;
using System.Windows.Interactivity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.Helpers;

namespace SellaNex.Presentation.View.WPF.Behaviors
{
    public class MoveParentWindowBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Last pointer position in screen units; it is updated after every move, so each step adds
        /// only the newly covered distance.
        /// </summary>
        private Point m_ptLastPosition = new Point();
        /// <summary>
        /// Found on the first press and cached; while no Window ancestor is found it stays null and
        /// the lookup is retried on the next press.
        /// </summary>
        private Window m_refWindow = null;

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown_AssociatedObject);
            this.AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove_AssociatedObject);
            this.AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp_AssociatedObject);
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(OnMouseLeftButtonDown_AssociatedObject);
            this.AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove_AssociatedObject);
            this.AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp_AssociatedObject);

            base.OnDetaching();
        }

        #region EventHandlers

        private void OnMouseLeftButtonDown_AssociatedObject(object sender, MouseButtonEventArgs e)
        {
            if (m_refWindow == null)
            {
                m_refWindow = this.AssociatedObject.FindAncestor<Window>();
            }

            if (m_refWindow != null)
            {
                // Capture keeps mouse moves arriving here when a quick drag leaves the element,
                // and the capture check in the move handler tells a drag apart from plain
                // hovering.
                Mouse.Capture(this.AssociatedObject);
                // Positions are measured in screen units (window position plus the offset inside it),
                // so the offsets still add up correctly while the window being dragged moves under the pointer.
                m_ptLastPosition = e.GetPosition(m_refWindow) + new Vector(m_refWindow.Left, m_refWindow.Top);
            }
        }

        private void OnMouseMove_AssociatedObject(object sender, MouseEventArgs e)
        {
            if (Mouse.Captured == this.AssociatedObject && m_refWindow != null)
            {
                Point currentPos = e.GetPosition(m_refWindow) + new Vector(m_refWindow.Left, m_refWindow.Top);

                // Example: last position (500, 300) and current position (512, 296) give Left +=
                // 12 and Top -= 4.
                double xIncrement = currentPos.X - m_ptLastPosition.X;
                double yIncrement = currentPos.Y - m_ptLastPosition.Y;

                // Changes of 0.0001 or less are not applied to Left or Top.
                if (Math.Abs(xIncrement) > 0.0001)
                {
                    this.m_refWindow.Left += xIncrement;
                }

                if (Math.Abs(yIncrement) > 0.0001)
                {
                    this.m_refWindow.Top += yIncrement;
                }

                m_ptLastPosition = currentPos;
            }
        }

        private void OnMouseLeftButtonUp_AssociatedObject(object sender, MouseButtonEventArgs e)
        {
            // Releases the capture only when this element holds it, so a capture taken by another
            // element is left alone.
            if (Mouse.Captured == this.AssociatedObject)
            {
                Mouse.Capture(null);
            }
        }

        #endregion
    }
}
