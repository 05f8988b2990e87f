using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/// <summary>
/// Namespace containing some tactile buttons and group of tactile buttons
/// </summary>
namespace SellaNex.Input.Controls
{
    /// <summary>
	/// TactileButton has two states : Pressed or not.        
	/// </summary>
    public class TouchButton : System.Windows.Controls.Button
    {
        #region Inherited Methods

        /// <summary>
        /// Provides protected access to the OnTouchDown method of class Button.
        /// <para>In order to capture the the device. see <see cref="System.Windows.Input.TouchEventArgs.TouchDevice"/> &amp; <see cref="System.Windows.Input.TouchDevice.Capture(System.Windows.IInputElement)"/></para>
        /// </summary>
        /// <param name="e">The object O under the touch point.</param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            // Capturing the device keeps touch events coming to this button after the finger
            // slides off it, so the release always ends in OnLostTouchCapture.
            e.TouchDevice.Capture(this);
            // The pressed state is set by hand here; OnLostTouchCapture reads it to decide whether
            // the release counts as a click.
            base.IsPressed = true;
            e.Handled = true;
        }

        /// <summary>
        /// Provides protected access to the OnGotTouchCapture method of class Button.
        /// </summary>
        /// <param name="e">The object O under the touch point.</param>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);
            e.Handled = true;
        }

        /// <summary>
        /// Provides protected access to the OnTouchEnter method of class Button.
        /// </summary>
        /// <param name="e">The object O under the touch point.</param>
        protected override void OnTouchEnter(TouchEventArgs e)
        {
            base.OnTouchEnter(e);
            // A finger that slides back over the button while captured makes it pressed again, so
            // lifting it there still clicks.
            this.IsPressed = true;
            e.Handled = true;
        }

        /// <summary>
        /// Provides protected access to the OnTouchLeave method of class Button.
        /// </summary>
        /// <param name="e">The object O under the touch point.</param>
        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);
            // Sliding off the button clears the pressed state, so lifting the finger outside it
            // gives no click.
            this.IsPressed = false;
            e.Handled = true;
        }

        /// <summary>
        /// Provides protected access to the OnTouchMove method of class Button.
        /// </summary>
        /// <param name="e">The object O under the touch point.</param>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            e.Handled = true;
        }

        /// <summary>
        /// Provides protected access to the OnTouchUp method of class Button.
        /// </summary>
        /// <param name="e">The object O on which the touch is.</param>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            e.Handled = true;
        }

        /// <summary>
        /// Provides protected access to the OnLostTouchCapture method of class Button.
        /// <para>In order to release the capture of the the device. see <see cref="System.Windows.Input.TouchEventArgs.TouchDevice"/> &amp; <see cref="System.Windows.Input.TouchDevice.Capture(System.Windows.IInputElement)"/></para>
        /// </summary>
        /// <param name="e">The object O on which the touch is.</param>
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            base.OnLostTouchCapture(e);
            // The click fires here, on loss of capture, only if the finger was still over the
            // button. The pressed state is cleared after the click so a later capture loss cannot
            // click again.
            if (IsPressed)
                this.OnClick();
            base.IsPressed = false;
            e.Handled = true;
        }
        #endregion


    }
}
