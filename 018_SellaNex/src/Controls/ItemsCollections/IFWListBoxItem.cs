/*
 * Makes a list box item that tracks a pressed state from touch or mouse and selects itself when
 * released. Touch overrides and filtered left-button mouse overrides all route into one set of
 * virtual input handlers. Pressing captures the device, gaining capture sets IsPressed, and moving
 * while captured keeps IsPressed in step with whether the pointer is over the item. Releasing
 * raises Released, selects the item if it is still pressed, then lets go of capture, which clears
 * IsPressed. Every change of IsPressed raises the bubbling IsPressedChanged routed event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.Controls.Common;
using SellaNex.Events;
using SellaNex.Input;
using Microsoft.Surface.Presentation.Input;
using System;
using System.Linq;

namespace SellaNex.Controls.ItemsCollections
{
    public class IFWListBoxItem : ListBoxItem
    {
        #region IsPressed

        /// <summary>
        /// Read-only registration, so outside code can only read IsPressed; this class and
        /// subclasses write it through SetIsPressed with the key. WPF calls the change callback
        /// only when the value actually differs, so setting the same value twice raises nothing.
        /// </summary>
        private static readonly DependencyPropertyKey IsPressedPropertyKey =
            DependencyProperty.RegisterReadOnly("IsPressed",
                                                typeof(bool),
                                                typeof(IFWListBoxItem),
                                                new FrameworkPropertyMetadata(false,
                                                                              OnIsPressedChanged));

        public static readonly DependencyProperty IsPressedProperty = IsPressedPropertyKey.DependencyProperty;

        public bool IsPressed
        {
            get
            {
                return (bool)GetValue(IsPressedProperty);
            }
        }

        protected void SetIsPressed(bool value)
        {
            SetValue(IsPressedPropertyKey, value);
        }

        /// <summary>
        /// Forwards the old value and the control's current value to the instance virtual, so
        /// subclasses can react without a static callback.
        /// </summary>
        private static void OnIsPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWListBoxItem)d;
            var oldIsPressed = (bool)e.OldValue;
            var newIsPressed = control.IsPressed;

            control.OnIsPressedChanged(oldIsPressed, newIsPressed);
        }

        /// <summary>
        /// Overrides must call base to keep IsPressedChanged firing. For example, dragging off the
        /// item sets false and raises the event with false; dragging back raises it with true.
        /// </summary>
        protected virtual void OnIsPressedChanged(bool oldIsPressed, bool newIsPressed)
        {
            RaiseIsPressedChangedEvent(this, newIsPressed);
        }

        #endregion

        #region IsPressedChanged

        /// <summary>Identifies the IsPressedChanged routed event.</summary>
        public static readonly RoutedEvent IsPressedChangedEvent =
            EventManager.RegisterRoutedEvent("IsPressedChanged",
                                            RoutingStrategy.Bubble,
                                            typeof(IFWGenericRoutedEventHandler<bool>),
                                            typeof(IFWListBoxItem));

        /// <summary>
        /// Adds a handler for the IsPressedChanged attached event
        /// <param name="element">DependencyObject that listens to the attached event</param>
        /// <param name="handler">Event handler to be added</param>
        /// </summary>
        public static void AddIsPressedChangedHandler(DependencyObject element, IFWGenericRoutedEventHandler<bool> handler)
        {
            IFWRoutedEventHelper.AddHandler(element, IsPressedChangedEvent, handler);
        }

        /// <summary>
        /// Removes a handler for the IsPressedChanged attached event
        /// <param name="element">DependencyObject that listens to the attached event</param>
        /// <param name="handler">Event handler to be removed</param>
        /// </summary>
        public static void RemoveIsPressedChangedHandler(DependencyObject element, IFWGenericRoutedEventHandler<bool> handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, IsPressedChangedEvent, handler);
        }

        /// <summary>
        /// Returns the args so a caller can check whether a handler set Handled; a null target
        /// raises nothing and returns null.
        /// </summary>
        internal static IFWGenericRoutedEventArgs<bool> RaiseIsPressedChangedEvent(DependencyObject target, bool arg)
        {
            if (target == null) return null;

            var newArgs = new IFWGenericRoutedEventArgs<bool>(arg)
            {
                RoutedEvent = IsPressedChangedEvent
            };

            IFWRoutedEventHelper.RaiseEvent(target, newArgs);

            return newArgs;
        }
        #endregion

        #region Released

        /// <summary>Identifies the Released routed event.</summary>
        public static readonly RoutedEvent ReleasedEvent =
            EventManager.RegisterRoutedEvent("Released",
                                            RoutingStrategy.Bubble,
                                            typeof(RoutedEventHandler),
                                            typeof(IFWListBoxItem));

        /// <summary>
        /// Adds a handler for the Released attached event
        /// <param name="element">DependencyObject that listens to the attached event</param>
        /// <param name="handler">Event handler to be added</param>
        /// </summary>
        public static void AddReleasedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, ReleasedEvent, handler);
        }

        /// <summary>
        /// Removes a handler for the Released attached event
        /// <param name="element">DependencyObject that listens to the attached event</param>
        /// <param name="handler">Event handler to be removed</param>
        /// </summary>
        public static void RemoveReleasedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, ReleasedEvent, handler);
        }

        /// <summary>
        /// Raised from OnInputDeviceUp before any selection, and whether or not the item is still
        /// pressed.
        /// </summary>
        internal static RoutedEventArgs RaiseReleasedEvent(DependencyObject target)
        {
            if (target == null) return null;

            var newArgs = new RoutedEventArgs
            {
                RoutedEvent = ReleasedEvent
            };

            IFWRoutedEventHelper.RaiseEvent(target, newArgs);

            return newArgs;
        }
        #endregion

        /// <summary>
        /// Keys the default style to this type so its own template is looked up. It also defaults
        /// the IFWCaptureThief.AllowsParentToStealCapture property to true for items of this type.
        /// </summary>
        static IFWListBoxItem()
        {
            var type = typeof(IFWListBoxItem);
            DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));

            IFWCaptureThief.AllowsParentToStealCaptureProperty.OverrideMetadata(typeof(IFWListBoxItem),
                                                                                         new FrameworkPropertyMetadata(true));
        }
        
        #region Override methods

        /// <summary>
        /// Returning null means the item exposes no automation peer.
        /// </summary>
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return null;
        }

        /// <summary>
        /// Edges count as inside: with ActualWidth 100, X = 100 is inside but X = 100.5 or X = -1
        /// is outside.
        /// </summary>
        protected virtual bool IsInsideBoundingBox(Point ptPositionRelativeToControl)
        {
            return (ptPositionRelativeToControl.X >= 0 &&
                    ptPositionRelativeToControl.X <= ActualWidth &&
                    ptPositionRelativeToControl.Y >= 0 &&
                    ptPositionRelativeToControl.Y <= ActualHeight);
        }

        /// <summary>
        /// Single mode always selects, so tapping a selected item keeps it selected; Multiple mode
        /// toggles. Extended mode, or a container that is not a ListBox, leaves the selection
        /// unchanged.
        /// </summary>
        protected virtual void TryToSelect()
        {
            var parent = ItemsControl.ItemsControlFromItemContainer(this) as ListBox;

            if (parent != null)
            {
                switch (parent.SelectionMode)
                {
                    case SelectionMode.Single:
                        IsSelected = true;
                        break;

                    case SelectionMode.Multiple:
                        IsSelected = !IsSelected;
                        break;
                }
            }
        }

        /// <summary>
        /// Touch overrides don't call base, so ListBoxItem's default touch handling is skipped and
        /// the shared handlers do all the work.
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

        protected override void OnTouchEnter(TouchEventArgs e)
        {
            OnInputDeviceEnter(e);
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            OnInputDeviceLeave(e);
        }

        /// <summary>
        /// Only a left-button press that is not promoted from touch starts a press, so a touch
        /// isn't handled twice. The event is marked handled even when it is ignored, which stops it
        /// from bubbling further.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.LeftButton == MouseButtonState.Pressed
                && e.ChangedButton == MouseButton.Left
                && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceDown(e);
            }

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

            if (e.LeftButton == MouseButtonState.Pressed
                && IFWInputHelpers.MouseEventIsNotATouch(e))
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

            // By the time of a mouse up the left button already reads as released, so the check is
            // that Left changed and is no longer pressed.
            if (e.LeftButton != MouseButtonState.Pressed
                && e.ChangedButton == MouseButton.Left
                && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceUp(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Enter and leave are forwarded only while the left button is held, which matches a drag
        /// across the item.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceEnter(e);
            }

            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceLeave(e);
            }

            e.Handled = true;
        }
        #endregion

        #region Input handlers
        protected virtual void OnInputDeviceEnter(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Capturing raises got-capture, which sets IsPressed. Focus is taken only when that
        /// capture succeeds and the item is focusable.
        /// </summary>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Handled = true;

            if (e.Device.Capture(this) && Focusable)
            {
                Focus();
            }
        }

        /// <summary>
        /// Capture events bubble, so the OriginalSource check ignores capture taken by child
        /// elements. IsPressed is tested first so that repeated captures don't write the property
        /// again.
        /// </summary>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                e.Handled = true;

                if (!IsPressed)
                    SetIsPressed(true);
            }
        }

        /// <summary>
        /// Moves matter only while this item holds the device. If the position lookup throws,
        /// IsPressed keeps its value. Moves it doesn't own are left unhandled so they keep routing.
        /// </summary>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;

                try
                {
                    var ptPositionRelativeToControl = e.Device.GetPosition(this);

                    var isInsideBoundingBox = IsInsideBoundingBox(ptPositionRelativeToControl);

                    SetIsPressed(isInsideBoundingBox);
                }
                catch (Exception )
                {

                }
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// With two fingers captured, lifting one leaves AreAnyTouchesCaptured true, so the item
        /// stays pressed until the last touch or the mouse capture goes.
        /// </summary>
        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                if (IsPressed && !AreAnyTouchesCaptured && !IsMouseCaptured)
                    SetIsPressed(false);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Selection needs the item still pressed and either the mouse captured or exactly one
        /// touch left. With two fingers down, lifting the first sees a count of 2 and does not
        /// select. A finger dragged off the item has already cleared IsPressed, so Released fires
        /// but nothing is selected. Capture(null) then raises lost-capture, which clears IsPressed.
        /// </summary>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                RaiseReleasedEvent(this);

                if (IsPressed && (TouchesCaptured.Count() == 1 || IsMouseCaptured))
                {
                    TryToSelect();
                }

                e.Device.Capture(null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Leaving only marks the event handled; the pressed state follows moves, not enter or
        /// leave.
        /// </summary>
        protected virtual void OnInputDeviceLeave(InputEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

    }
}
