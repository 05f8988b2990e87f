using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using SellaNex.Events;
using SellaNex.Input;
using SellaNex.Helpers;
using Microsoft.Surface.Presentation.Input;
using Microsoft.Surface.Presentation.Controls.Primitives;

namespace SellaNex.Controls.Common.Primitives
{
    /// <summary>
    /// Represents a toggle-style button that allows for Surface input. Derived from <see cref="SurfaceToggleButton"/>
    /// </summary>
    public class IFWToggleButton : SurfaceToggleButton
    {
        #region Dependency properties

        #region IsPressOnEnter : Property
        /// <summary>
        /// The <see cref="DependencyProperty"/> for property IsPressOnEnter. 
        /// </summary>
        public static readonly DependencyProperty IsPressOnEnterEnabledProperty = DependencyProperty.Register("IsPressOnEnterEnabled", typeof(bool), typeof(IFWToggleButton),
            new FrameworkPropertyMetadata(false, OnIsPressOnEnterEnabledChanged));
                        
        /// <summary>
        /// This property indicates if the IsPressed property is updated on touch enters or leaves when the touch down was outside the control.
        /// </summary>
        [Category("IFWToggleButton Properties")]
        [Description("This property indicates if the IsPressed property is updated on touch enters or leaves when the touch down was outside the control.")]
        public bool IsPressOnEnterEnabled
        {
            get { return (bool)this.GetValue(IsPressOnEnterEnabledProperty); }
            set { this.SetValue(IsPressOnEnterEnabledProperty, value); }
        }

        /// <summary>
        /// IsPressOnEnter property changed handler.
        /// </summary>
        /// <param name="d">IFWToggleButton that changed its IsPressOnEnter.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnIsPressOnEnterEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWToggleButton)d;
            bool oldIsPressOnEnterEnabled = (bool)e.OldValue;
            bool newIsPressOnEnterEnabled = source.IsPressOnEnterEnabled;
            source.OnIsPressOnEnterEnabledChanged(oldIsPressOnEnterEnabled, newIsPressOnEnterEnabled);
        }

        /// <summary>
        /// IsPressOnEnter property changed handler.
        /// </summary>
        /// <param name="oldIsPressOnEnterEnabled">Old value.</param>
        /// <param name="newIsPressOnEnterEnabled">New value.</param>
        protected virtual void OnIsPressOnEnterEnabledChanged(bool oldIsPressOnEnterEnabled, bool newIsPressOnEnterEnabled)
        {
        }

        #endregion

        #region IsPressedChanged : Event
        /// <summary>
        /// Occurs when when the IsPressed property has been changed.
        /// </summary>
        [Description("Occurs when when the IsPressed property has been changed.")]
        public event IFWGenericRoutedEventHandler<bool, bool> IsPressedChanged
        {
            add { AddHandler(IsPressedChangedEvent, value); }
            remove { RemoveHandler(IsPressedChangedEvent, value); }
        }

        /// <summary>
        /// Routed event used for IsPressedChanged.
        /// </summary>
        public static readonly RoutedEvent IsPressedChangedEvent = EventManager.RegisterRoutedEvent(
                "IsPressedChanged", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<bool, bool>), typeof(IFWToggleButton));

        /// <summary>
        /// Raises the IsPressedChanged event.
        /// This method provides a event savvy way for derived classes to raise an IsPressedChanged event along with providing old and new value
        /// from within the owner control.
        /// </summary>
        /// <param name="bOldValue">The value for the control before the change.</param>
        /// <param name="bNewValue">The value for the control after the change.</param>
        /// <returns>An IFWGenericRoutedEventArgs object that describes the event to be raised.</returns>
        /// <seealso cref="RaiseIsPressedChangedEvent(DependencyObject, bool, bool)" />
        protected IFWGenericRoutedEventArgs<bool, bool> RaiseIsPressedChangedEvent(bool bOldValue, bool bNewValue)
        {
            return RaiseIsPressedChangedEvent(this, bOldValue, bNewValue);
        }

        /// <summary>
        /// Raises a IFWToggleButton.Events.IsPressedChanged event.
        /// </summary>
        /// <param name="target">The target dependency object that raised the event. Can be null in the case that the focus is set to nothing or to another control.</param>
        /// <param name="bOldValue">The value for the control before the change.</param>
        /// <param name="bNewValue">The value for the control after the change.</param>
        /// <returns>An IFWGenericRoutedEventArgs object that describes the event to be raised.</returns>
        internal static IFWGenericRoutedEventArgs<bool, bool> RaiseIsPressedChangedEvent(DependencyObject target, bool bOldValue, bool bNewValue)
        {
            // A null target raises nothing and returns null, so callers must allow for no event
            // arguments.
            if (target == null)
                return null;

            var newArgs = new IFWGenericRoutedEventArgs<bool, bool>(bOldValue, bNewValue);
            newArgs.RoutedEvent = IsPressedChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, newArgs);
            return newArgs;
        }

        #endregion

        #endregion

        #region Constructor(s)

        static IFWToggleButton()
        {
            // Without this override the button would use the base SurfaceToggleButton style
            // instead of its own theme style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWToggleButton), new FrameworkPropertyMetadata(typeof(IFWToggleButton)));
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWToggleButton()
            : base()
        {
        }

        #endregion

        /// <summary>
        /// Raises the bubbling IsPressedChanged routed event after the base logic, carrying the old
        /// and new value.
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);

            bool bNewValue = (bool)e.NewValue;
            bool bOldValue = (bool)e.OldValue;

            RaiseIsPressedChangedEvent(bOldValue, bNewValue);
        }

        #region Surface inputs enter / move / leave / down / up

        /// <summary>
        /// Invoked when an unhandled TouchEnter attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the TouchEnter event.</param>
        protected override void OnTouchEnter(TouchEventArgs e)
        {
            base.OnTouchEnter(e);
            OnInputDeviceEnter(e);
        }

        /// <summary>
        /// Invoked when an unhandled TouchMove attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the TouchMove event.</param>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            OnInputDeviceMove(e);
        }

        /// <summary>
        /// Invoked when an unhandled TouchLeave attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the TouchLeave event.</param>
        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);
            OnInputDeviceLeave(e);
        }

        /// <summary>
        /// Invoked when an unhandled TouchDown routed event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the TouchDown event.</param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            OnInputDeviceDown(e);
        }

        /// <summary>
        /// Invoked when an unhandled TouchUp attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the TouchUp event.</param>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            OnInputDeviceUp(e);
        }

        /// <summary>
        /// Invoked when an unhandled GotTouchCapture event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">Event data for the GotTouchCapture event.</param>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);
            OnGotInputDeviceCapture(e);
        }

        /// <summary>
        /// Invoked when an unhandled LostTouchCapture event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">Event data for the LostTouchCapture event.</param>
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            base.OnLostTouchCapture(e);
            OnLostInputDeviceCapture(e);
        }

        /// <summary>
        /// Invoked when an unhandled MouseEnter attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the MouseEnter event.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Mouse events promoted from touch are filtered out so a single finger is not handled
            // twice, once as touch and once as mouse; only left-button drags count.
            if ((e.LeftButton == MouseButtonState.Pressed) && e.MouseEventIsNotATouch())
            {
                OnInputDeviceEnter(e);
            }

            // Marked handled whether or not it was acted on, so mouse events never bubble past the
            // button.
            e.Handled = true;
        }

        /// <summary>
        /// Invoked when an unhandled MouseMove attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the MouseMove event.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if ((e.LeftButton == MouseButtonState.Pressed) && e.MouseEventIsNotATouch())
            {
                OnInputDeviceMove(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Invoked when an unhandled MouseLeave attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the MouseLeave event.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if ((e.LeftButton == MouseButtonState.Pressed) && e.MouseEventIsNotATouch())
            {
                OnInputDeviceLeave(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Invoked when an unhandled Mouse.GotMouseCapture attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the GotMouseCapture event.</param>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            if (e.MouseEventIsNotATouch())
            {
                OnGotInputDeviceCapture(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Invoked when an unhandled Mouse.LostMouseCapture attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the LostMouseCapture event.</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            if (e.MouseEventIsNotATouch())
            {
                OnLostInputDeviceCapture(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Invoked when an unhandled MouseDown attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the MouseDown event.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Only a left-button press counts as down, and only a left-button release counts as
            // up.
            if ((e.ChangedButton == MouseButton.Left) && (e.LeftButton == MouseButtonState.Pressed) && e.MouseEventIsNotATouch())
            {
                OnInputDeviceDown(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Invoked when an unhandled MouseUp routed event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the MouseUp event.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if ((e.ChangedButton == MouseButton.Left) && (e.LeftButton == MouseButtonState.Released) && e.MouseEventIsNotATouch())
            {
                OnInputDeviceUp(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Invoked when unhandled Surface Input enter event reaches an element that is derived from this class. 
        /// </summary>
        /// <param name="e">The event data for the enter event.</param>
        protected virtual void OnInputDeviceEnter(InputEventArgs e)
        {
            // Once enabled, a finger or pressed mouse entering from outside captures the device
            // and presses the button, so a slide onto the button presses it as if the press had
            // started there.
            if (IsPressOnEnterEnabled == true)
            {
                e.Handled = true;
                e.Device.Capture(this);

                if (IsPressed == false)
                {
                    IsPressed = true;
                }
            }
        }

        /// <summary>
        /// Invoked when unhandled Surface Input move event reaches an element that is derived from this class. 
        /// </summary>
        /// <param name="e">The event data for the move event.</param>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            // Capture would keep the button pressed after the pointer leaves, so capture is
            // released once the pointer moves outside the bounds; the following leave can then
            // unpress it.
            if (IsPressOnEnterEnabled == true)
            {
                try
                {
                    Point pInput = e.Device.GetPosition(this);

                    if (IFWVisualHelper.IsWithinElementBounds(this, pInput) == false)
                        e.Device.Capture(null);
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }
        }

        /// <summary>
        /// Invoked when unhandled Surface Input leave event reaches an element that is derived from this class. 
        /// </summary>
        /// <param name="e">The event data for the leave event.</param>
        protected virtual void OnInputDeviceLeave(InputEventArgs e)
        {
            if (IsPressOnEnterEnabled == true)
            {
                e.Handled = true;

                // While any touch or the mouse is still captured the pointer counts as over the
                // control, so the button stays pressed.
                if ((AreAnyTouchesCaptured == false) && (IsMouseCaptured == false))
                {
                    // We're no longer over this control so we can unpress it
                    IsPressed = false;
                }
            }
        }

        /// <summary>
        /// Invoked when unhandled Surface Input GotCapture event reaches an element that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the GotCapture event.</param>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Invoked when unhandled Surface Input LostCapture event reaches an element that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the LostCapture event.</param>
        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Invoked when unhandled Surface Input device down event reaches an element that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the down event.</param>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Invoked when unhandled Surface Input device up event reaches an element that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the up event.</param>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            e.Handled = true;
        }

        #endregion
    }
}
