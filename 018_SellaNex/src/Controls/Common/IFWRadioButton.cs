/*
 * Extends the Surface radio button so that touch and mouse input go through one set of
 * device-neutral handlers, and so that each change of IsPressed is raised again as a bubbling
 * IsPressedChanged routed event carrying the old and new values. Touch overrides call the base
 * handler and then the matching OnInputDevice method. Mouse overrides do the same only for the
 * expected left-button state, and they mark every mouse event handled. With IsPressOnEnterEnabled
 * true, a device that enters while down captures and presses the button. Moving outside releases
 * that capture, and leaving unpresses it once no capture remains.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;

using SellaNex.Input;
using SellaNex.Helpers;
using SellaNex.Events;


namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Represents an IFW implementation of the  yet familiar <c>System.Windows.RadioButton</c> control
    /// but enriched for IFW need (multiple input devices compatibility)
    /// </summary>
    public class IFWRadioButton : SurfaceRadioButton
    {

        #region Dependency properties

        /// <summary>
        /// Defines the <see cref="IsPressOnEnterEnabled"/> <c>System.Windows.DependencyProperty</c>
        /// </summary>
        public static readonly DependencyProperty IsPressOnEnterEnabledProperty =
            DependencyProperty.Register(
            "IsPressOnEnterEnabled",
            typeof(bool),
            typeof(IFWRadioButton),
            new FrameworkPropertyMetadata(
                false,
                new PropertyChangedCallback(OnIsPressOnEnterEnabledChanged))
            );

        /// <summary>
        /// Gets or sets a value indicating if the <see cref="IFWRadioButton"/>'s <see cref="IsPressed"/> property 
        /// is automatically set on input devices enters/leaves events.
        /// </summary>
        [Description("This property indicates if the IsPressed property is updated on touch enters or leaves when the touch down was outside the control.")]
        public bool IsPressOnEnterEnabled
        {
            get { return (bool)GetValue(IsPressOnEnterEnabledProperty); }
            set { SetValue(IsPressOnEnterEnabledProperty, value); }
        }

        /// <summary>
        /// <see cref="IsPressOnEnterEnabled"/> property changed callback, raising the associated <see cref="OnIsPressOnEnterEnabledChanged"/> event.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> raising the event.</param>
        /// <param name="e">IsPressOnEnterEnabled old and new values.</param>
        private static void OnIsPressOnEnterEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Dependency property callbacks are static, so the instance is recovered from d and
            // the change is passed on to the overridable instance method. The new value is read
            // back from the property, which at this point equals e.NewValue.
            IFWRadioButton radioButton = (IFWRadioButton)d;
            bool oldIsPressOnEnterEnabled = (bool)e.OldValue;
            bool newIsPressOnEnterEnabled = radioButton.IsPressOnEnterEnabled;
            radioButton.OnIsPressOnEnterEnabledChanged(oldIsPressOnEnterEnabled, newIsPressOnEnterEnabled);
        }

        /// <summary>
        /// A routed event raised the <see cref="IsPressOnEnterEnabledProperty"/> has been changed.
        /// </summary>
        /// <param name="oldIsPressOnEnterEnabled">Specifies the old <see cref="IsPressOnEnterEnabled"/> value</param>
        /// <param name="newIsPressOnEnterEnabled">Specifies the new <see cref="IsPressOnEnterEnabled"/> value</param>
        protected virtual void OnIsPressOnEnterEnabledChanged(
            bool oldIsPressOnEnterEnabled,
            bool newIsPressOnEnterEnabled)
        {
        }

        #endregion

        #region Routed Events and CLR Event wrappers

        #region IsPressedChanged

        /// <summary>
        /// Defines the <see cref="IsPressedChanged"/> <c>System.Windows.RoutedEvent</c>.
        /// </summary>
        public static readonly RoutedEvent IsPressedChangedEvent = EventManager.RegisterRoutedEvent(
            "IsPressedChanged",
            RoutingStrategy.Bubble,
            typeof(IFWGenericRoutedEventHandler<bool, bool>),
            typeof(IFWRadioButton)
            );

        /// <summary>
        /// Occurs when when the <see cref="IsPressed"/> property has been changed.
        /// </summary>
        [Description("Occurs when when the IsPressed property has been changed.")]
        public event IFWGenericRoutedEventHandler<bool, bool> IsPressedChanged
        {
            add { AddHandler(IsPressedChangedEvent, value); }
            remove { RemoveHandler(IsPressedChangedEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="IsPressedChangedEvent"/> <c>System.Windows.RoutedEvent</c>.
        /// </summary>
        /// <param name="bOldValue">Old value before modification.</param>
        /// <param name="bNewValue">New value after modification.</param>
        /// <returns>Returns an instance of <see cref="IFWGenericRoutedEventArgs{T,V}"/></returns>
        protected IFWGenericRoutedEventArgs<bool, bool> RaiseIsPressedChangedEvent(bool bOldValue, bool bNewValue)
        {
            // Raises the event on this control itself; the static overload holds the null and
            // return rules.
            return RaiseIsPressedChangedEvent(this, bOldValue, bNewValue);
        }

        /// <summary>
        /// Raises the <see cref="IsPressedChangedEvent"/> <c>System.Windows.RoutedEvent</c>.
        /// </summary>
        /// <param name="target">The target to raise the event.</param>
        /// <param name="bOldValue">Old value before modification.</param>
        /// <param name="bNewValue">New value after modification.</param>
        /// <returns>Returns an instance of <see cref="IFWGenericRoutedEventArgs{T,V}"/></returns>
        internal static IFWGenericRoutedEventArgs<bool, bool> RaiseIsPressedChangedEvent(
            DependencyObject target,
            bool bOldValue,
            bool bNewValue)
        {
            // A null target raises nothing and returns null, so callers must check the result
            // before using it.
            if (target == null)
                return null;

            IFWGenericRoutedEventArgs<bool, bool> args = new IFWGenericRoutedEventArgs<bool, bool>(bOldValue, bNewValue);
            args.RoutedEvent = IsPressedChangedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            // The same args are returned after routing, so the caller can inspect Handled or
            // anything the handlers set on them.
            return args;
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// The static contructor registers the control <c>System.Windows.DependencyProperty</c>,
        /// <c>System.Windows.RoutedEvent</c>.
        /// </summary>
        static IFWRadioButton()
        {
            Type objectType = typeof(IFWRadioButton);

            // Overriding the default style key makes WPF look up the theme style keyed by
            // IFWRadioButton instead of using the SurfaceRadioButton style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                objectType,
                new FrameworkPropertyMetadata(objectType));
        }

        /// <summary>
        /// The default control's constructor.
        /// </summary>
        public IFWRadioButton()
        {
        }
        #endregion


        /// <summary>
        /// Runs the base handling first and then raises IsPressedChanged again. For example, a
        /// press gives old false and new true, and a release gives the reverse. Every change of
        /// IsPressed passes through here, whether it comes from base input handling or from the
        /// OnInputDevice methods below.
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);

            bool bNewValue = (bool)e.NewValue;
            bool bOldValue = (bool)e.OldValue;
 
            RaiseIsPressedChangedEvent(bOldValue, bNewValue);
        }

        #region Input handling overrides


        #region Touch events

        /// <summary>
        /// Each touch override lets the Surface base class process the event first, then hands it
        /// to the device-neutral handler of the same kind, so touch and mouse share one behaviour.
        /// </summary>
        protected override void OnTouchEnter(TouchEventArgs e)
        {
            base.OnTouchEnter(e);
            OnInputDeviceEnter(e);
        }


        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            OnInputDeviceMove(e);
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);
            OnInputDeviceLeave(e);
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            OnInputDeviceDown(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            OnInputDeviceUp(e);
        }

        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);
            OnGotInputDeviceCapture(e);
        }

        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            base.OnLostTouchCapture(e);
            OnLostInputDeviceCapture(e);
        }

        #endregion

        #region Mouse events

        /// <summary>
        /// Enter, move and leave are passed on only while the left button is held, so plain
        /// hovering never presses the button. They are also passed on only when
        /// IFWInputHelpers.MouseEventIsNotATouch accepts the event.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (e.LeftButton == MouseButtonState.Pressed &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceEnter(e);
            }

            // The event is marked handled whether or not it was passed on, so ordinary handlers on
            // ancestors do not see it while it bubbles.
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceMove(e);
            }

            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (e.LeftButton == MouseButtonState.Pressed &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceLeave(e);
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

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnLostInputDeviceCapture(e);
            }

            e.Handled = true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // A press counts only when the left button is the one that changed and is now down.
            // Right or middle clicks are still marked handled below but do nothing else.
            if (e.ChangedButton == MouseButton.Left &&
                e.LeftButton == MouseButtonState.Pressed &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceDown(e);
            }

            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // This mirrors the press test: the left button must be the one that changed, and it
            // must now be up.
            if (e.ChangedButton == MouseButton.Left &&
                e.LeftButton == MouseButtonState.Released &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceUp(e);
            }

            e.Handled = true;
        }

        #endregion


        #region IFW input events routed methods

        /// <summary>
        /// With IsPressOnEnterEnabled, a device that arrives while already down, such as a finger
        /// slid in from outside, takes capture to this control and presses it. With the property
        /// false, nothing happens and the event is left unhandled.
        /// </summary>
        protected virtual void OnInputDeviceEnter(InputEventArgs e)
        {
            if (IsPressOnEnterEnabled)
            {
                e.Handled = true;

                // Capture keeps later moves routed here after the device slides out, which lets
                // OnInputDeviceMove see it leave the bounds.
                e.Device.Capture(this);

                if (!IsPressed)
                {
                    IsPressed = true;
                }
            }
        }

        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            if (IsPressOnEnterEnabled)
            {
                try
                {
                    // The position is taken relative to this control. Once IsWithinElementBounds
                    // reports it outside, capture is released so the device is no longer bound to
                    // the button. Any exception from reading the position or releasing capture is
                    // discarded, and the move is ignored.
                    Point ptPositionRelativeToParent = e.Device.GetPosition(this);

                    if (!this.IsWithinElementBounds(ptPositionRelativeToParent))
                    {
                        e.Device.Capture(null);
                    }
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnInputDeviceLeave(InputEventArgs e)
        {
            if (IsPressOnEnterEnabled)
            {
                e.Handled = true;

                // A touch or the mouse that still holds capture keeps the button pressed. For
                // example, with two fingers captured, one sliding away leaves IsPressed true until
                // the last capture is gone.
                if (!AreAnyTouchesCaptured && !IsMouseCaptured)
                {
                    IsPressed = false;
                }
            }
        }

        /// <summary>
        /// These four hooks only mark the event handled. Pressing and checking on down and up stay
        /// with the base class handlers, which the overrides call first.
        /// </summary>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            e.Handled = true;

        }

        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            e.Handled = true;
        }

        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Handled = true;
        }

        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #endregion
    }

}
