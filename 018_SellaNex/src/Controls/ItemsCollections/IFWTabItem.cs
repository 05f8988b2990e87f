/*
 * Tab item that selects itself when a touch or left mouse button is released while that same
 * device still holds capture from the press. Touch overrides, and mouse overrides filtered through
 * IFWInputHelpers.MouseEventIsNotATouch, all feed five virtual OnInputDevice handlers. Down
 * captures the device and focuses the item. Up selects the item and releases capture. Every mouse
 * event is marked handled, even when it is ignored.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.Input;
using Microsoft.Surface.Presentation.Input;

namespace SellaNex.Controls.ItemsCollections
{
    public class IFWTabItem : TabItem
    {
        #region Constructors

        static IFWTabItem()
        {
            // Resolves the default style keyed on IFWTabItem instead of on TabItem.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWTabItem), new FrameworkPropertyMetadata(typeof(IFWTabItem)));
        }

		#endregion

        #region Overrides

        /// <summary>
        /// The touch overrides do not call base, so touch goes only through the shared handlers.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            OnInputDeviceDown(e);
        }
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            OnGotInputDeviceCapture(e);
        }
        protected override void OnTouchMove(TouchEventArgs e)
        {
            OnInputDeviceMove(e);
        }
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            OnLostInputDeviceCapture(e);
        }
        protected override void OnTouchUp(TouchEventArgs e)
        {
            OnInputDeviceUp(e);
        }


        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // ChangedButton must be Left, so a right or middle press made while the left button is
            // held is ignored.
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceDown(e);
            }
            // Marked handled even when the press is ignored, so it stops routing here.
            e.Handled = true;
        }
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnGotInputDeviceCapture(e);
            }
            e.Handled = true;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceMove(e);
            }
            e.Handled = true;
        }
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnLostInputDeviceCapture(e);
            }
            e.Handled = true;
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Released together with ChangedButton Left means this event is the left button going
            // up.
            if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceUp(e);
            }
            e.Handled = true;
        }

        #endregion

        #region Event Handlers

        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Handled = true;
            // In the case that children IFWPushButton doesn't set e.Handled = true;
            if (e.Device.Capture(this) && Focusable)
            {
                 Focus();
            }
        }
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
			// Capture events route through the tree, so only the item's own capture is consumed
			// and a child's capture passes on.
			if (e.OriginalSource == this)
			{
				e.Handled = true;
			}
        }
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;
            }
        }
        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
			if (e.OriginalSource == this)
			{
				e.Handled = true;
			}
        }
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                // The lifting touch is still captured here, so a count of 1 means it is the only
                // touch; lifting one of two captured touches does not select.
                if (TouchesCaptured.Count() == 1 || IsMouseCaptured)
                {
                    IsSelected = true;
                }
                // Capture is released whether or not the item was selected.
                e.Device.Capture(null);
                e.Handled = true;
            }
        }

        #endregion
    }
}
