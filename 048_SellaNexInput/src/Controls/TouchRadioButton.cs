/*
 * Makes a radio button respond to touch as a press. Touch-down captures the touch device to the
 * control and marks it pressed. Entering and leaving set and clear the pressed state. Losing
 * capture raises a click only if the control is still pressed, then clears the state. Every
 * handler marks its event handled.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SellaNex.Input.Controls
{
    public class TouchRadioButton : RadioButton
    {
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            // Capture routes this touch's later events to the control, so releasing the touch ends
            // in OnLostTouchCapture.
            e.TouchDevice.Capture(this);
            base.IsPressed = true;
            e.Handled = true;
        }

        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);
            e.Handled = true;
        }

        protected override void OnTouchEnter(TouchEventArgs e)
        {
            base.OnTouchEnter(e);
            this.IsPressed = true;
            e.Handled = true;
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);
            this.IsPressed = false;
            e.Handled = true;

        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            e.Handled = true;
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            e.Handled = true;
        }

        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            base.OnLostTouchCapture(e);
            // A click happens only if the touch last entered, rather than left, the control.
            if (IsPressed)
            {
                this.OnClick();
            }
            this.IsPressed = false;
            e.Handled = true;
        }

    }
}
