using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Helpers;
using SellaNex.Input;
using SellaNex.Events;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Represents a Button control.
    /// </summary>
    public class IFWButton : SurfaceButton
    {
        #region protected members

        /// <summary>
        /// The last position got by touch/mouse move event
        /// </summary>
        protected Point m_ptLastTouchPositionOnMove;

        #endregion protected members

        #region IsPressOnEnterEnabled

        /// <summary>
        /// IsPressOnEnterEnabled DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsPressOnEnterEnabledProperty = DependencyProperty.Register("IsPressOnEnterEnabled", typeof(bool),
                                                                                                              typeof(IFWButton), new FrameworkPropertyMetadata(false, OnIsPressOnEnterEnabledChanged));

        /// <summary>
        /// Gets or sets the IsPressOnEnterEnabled property.  This dependency property 
        /// indicates if the IsPressed property is updated on touch enters or leaves when the touch down was outside the control.
        /// </summary>
        [System.ComponentModel.Description("This property indicates if the IsPressed property is updated on touch enters or leaves when the touch down was outside the control.")]
        [System.ComponentModel.Category("IFWButton Properties")]
        public bool IsPressOnEnterEnabled
        {
            get
            {
                return (bool)GetValue(IsPressOnEnterEnabledProperty);
            }
            set
            {
                SetValue(IsPressOnEnterEnabledProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the IsPressOnEnterEnabled property.
        /// </summary>
        private static void OnIsPressOnEnterEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWButton target = (IFWButton)d;
            bool oldIsPressOnEnterEnabled = (bool)e.OldValue;
            // The new value is read back from the property rather than from e.NewValue; both hold
            // the value just set.
            bool newIsPressOnEnterEnabled = target.IsPressOnEnterEnabled;
            target.OnIsPressOnEnterEnabledChanged(oldIsPressOnEnterEnabled, newIsPressOnEnterEnabled);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle 
        /// changes to the IsPressOnEnterEnabled property.
        /// </summary>
        protected virtual void OnIsPressOnEnterEnabledChanged(bool oldIsPressOnEnterEnabled, bool newIsPressOnEnterEnabled)
        {
        }

        #endregion IsPressOnEnterEnabled

        #region IsPressedChanged

        /// <summary>
        /// IsPressedChanged Routing Event
        /// </summary>
        public static readonly RoutedEvent IsPressedChangedEvent;
       
        /// <summary>
        /// Occurs when when the IsPressed property has been changed.
        /// </summary>
        [System.ComponentModel.Description("Occurs when when the IsPressed property has been changed.")]
        public event IFWGenericRoutedEventHandler<bool, bool> IsPressedChanged
        {
            add
            {
                AddHandler(IsPressedChangedEvent, value);
            }
           remove
            {
                RemoveHandler(IsPressedChangedEvent, value);
            }
        }
       
        /// <summary>
        /// A method to raise the IsPressedChanged event.
        /// </summary>
        protected IFWGenericRoutedEventArgs<bool, bool> RaiseIsPressedChangedEvent(bool bOldValue, bool bNewValue)
        {
            return RaiseIsPressedChangedEvent(this, bOldValue, bNewValue);
        }

        /// <summary>
        /// A static method to raise the IsPressedChanged event on a target element.
        /// </summary>
        /// <param name="target">UIElement or ContentElement on which to raise the event</param>
        /// <param name="bOldValue">Old value</param>
        /// <param name="bNewValue">New value</param>
        internal static IFWGenericRoutedEventArgs<bool, bool> RaiseIsPressedChangedEvent(DependencyObject target, bool bOldValue, bool bNewValue)
        {
            // A null target raises nothing and returns null, so callers must check the result
            // before using it.
            if (target == null)
            {
                return null;
            }

            IFWGenericRoutedEventArgs<bool, bool> args = new IFWGenericRoutedEventArgs<bool, bool>(bOldValue, bNewValue);
            args.RoutedEvent = IsPressedChangedEvent;
            // The args are returned so that a caller can read Handled or other state set by
            // handlers after routing.
            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion IsPressedChanged

        /// <summary>
        /// Static constructor
        /// </summary>
        static IFWButton()
        {
            // The event bubbles, so a container can listen for IsPressedChanged from any button
            // inside it.
            IsPressedChangedEvent = EventManager.RegisterRoutedEvent("IsPressedChanged", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<bool, bool>), typeof(IFWButton));

            Type owner = typeof(IFWButton);
            // Overriding the default style key makes the control look up the theme style keyed to
            // this type rather than the SurfaceButton style.
            DefaultStyleKeyProperty.OverrideMetadata(owner, new FrameworkPropertyMetadata(owner));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IFWButton()
            : base()
        { }

        /// <summary>
        /// Implemented IsPressedChanged routed event.
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            bool bNewValue = (bool)e.NewValue;
            bool bOldValue = (bool)e.OldValue;
            // Raised after the base handling so that listeners see IsPressed already updated to
            // the new value.
            RaiseIsPressedChangedEvent(bOldValue, bNewValue);
        }

        /// <summary>
        /// Implements a behavior to use this control with touch and GazeSelection input.
        /// </summary>
        /// <param name="e">TouchEventArgs on which this method core-relies</param>
        protected override void OnTouchEnter(TouchEventArgs e)
        {
            try
            {
                base.OnTouchEnter(e);
                // Runs after the base enter handling so that the shared enter logic sees the state
                // the base class has just set.
                OnInputDeviceEnter(e);
            }
            catch (Exception ex)
            {
                // Exceptions from touch handling are logged and swallowed here, so a failing
                // handler never propagates out of the input event.
                IFWLoggerHelper.WriteErrorEntry(null, "Button:OnTouchEnter error", ex, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Implements a behavior to use this control with touch and GazeSelection input.
        /// </summary>
        /// <param name="e">TouchEventArgs on which this method core-relies</param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            try
            {
                // Recording the position before base.OnTouchDown lets any handler reached from the
                // base call already read the down position rather than one from an earlier
                // gesture.
                m_ptLastTouchPositionOnMove = e.Device.GetPosition(this);
                base.OnTouchDown(e);
                OnInputDeviceDown(e);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Button:OnTouchDown error", ex, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Implements a behavior to use this control with touch and GazeSelection input.
        /// </summary>
        /// <param name="e">TouchEventArgs on which this method core-relies</param>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            try
            {
                base.OnTouchUp(e);
                OnInputDeviceUp(e);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Button:OnTouchUp error", ex, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Implements a behavior to use this control with touch and GazeSelection input.
        /// </summary>
        /// <param name="e">TouchEventArgs on which this method core-relies</param>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            try
            {
                // Kept current on every move so that derived classes can read the latest device
                // position without querying the device again.
                m_ptLastTouchPositionOnMove = e.Device.GetPosition(this);
                base.OnTouchMove(e);
                OnInputDeviceMove(e);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Button:OnTouchMove error", ex, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Implements a behavior to use this control with touch and GazeSelection input.
        /// </summary>
        /// <param name="e">TouchEventArgs on which this method core-relies</param>
        protected override void OnTouchLeave(TouchEventArgs e)
        {
            try
            {
                base.OnTouchLeave(e);
                OnInputDeviceLeave(e);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Button:OnTouchLeave error", ex, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Implements a behavior to use this control with touch and GazeSelection input.
        /// </summary>
        /// <param name="e">TouchEventArgs on which this method core-relies</param>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            try
            {
                base.OnGotTouchCapture(e);
                OnGotInputDeviceCapture(e);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Button:OnGotTouchCapture error", ex, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Implements a behavior to use this control with touch and GazeSelection input.
        /// </summary>
        /// <param name="e">TouchEventArgs on which this method core-relies</param>
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            try
            {
                base.OnLostTouchCapture(e);
                OnLostInputDeviceCapture(e);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Button:OnLostTouchCapture error", ex, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Implements a behavior to use this control with mouse and keyboard input.
        /// </summary>
        /// <param name="e">MouseEventArgs on which this method core-relies</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Mouse enter is treated as a press only while the left button is held and the event
            // was not promoted from touch, so a touch is never handled twice.
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceEnter(e);
            }
            // The mouse event is marked handled even when the shared logic is skipped, so it does
            // not bubble to parent controls.
            e.Handled = true;
        }

        /// <summary>
        /// Implements a behavior to use this control with mouse and keyboard input.
        /// </summary>
        /// <param name="e">MouseEventArgs on which this method core-relies</param>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnGotInputDeviceCapture(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Implements a behavior to use this control with mouse and keyboard input.
        /// </summary>
        /// <param name="e">MouseEventArgs on which this method core-relies</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e); 
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnLostInputDeviceCapture(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Implements a behavior to use this control with mouse and keyboard input.
        /// </summary>
        /// <param name="e">MouseButtonEventArgs on which this method core-relies</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Recorded before the base call, matching the touch down path, so both input kinds
            // keep the same last-position rule.
            m_ptLastTouchPositionOnMove = e.Device.GetPosition(this);
            base.OnMouseDown(e); 
            // Only a left button press that is not touch-promoted reaches the shared down logic;
            // right or middle clicks are ignored here.
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceDown(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Implements a behavior to use this control with mouse and keyboard input.
        /// </summary>
        /// <param name="e">MouseEventArgs on which this method core-relies</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            m_ptLastTouchPositionOnMove = e.Device.GetPosition(this);
            base.OnMouseMove(e);
            // Unlike the other mouse overrides, the move event is left unhandled when the
            // condition fails, so it still bubbles to ancestors.
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceMove(e);
            } 
        }

        /// <summary>
        /// Implements a behavior to use this control with mouse and keyboard input.
        /// </summary>
        /// <param name="e">MouseButtonEventArgs on which this method core-relies</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // The left button state is not checked on up because the button has already been
            // released when this event fires.
            if (e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceUp(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Implements a behavior to use this control with mouse and keyboard input.
        /// </summary>
        /// <param name="e">MouseEventArgs on which this method core-relies</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceLeave(e);
            }
            e.Handled = true;
        }

        #region derived attributes management

        /// <summary>
        /// Computes specific ways for the button to manage on input device enter.
        /// </summary>
        /// <param name="e">Input event</param>
        protected virtual void OnInputDeviceEnter(InputEventArgs e)
        {
            // Entering with press-on-enter enabled captures the device so that later move and
            // leave events still arrive when the finger slides outside the control.
            e.Handled = true;
            if (IsPressOnEnterEnabled)
            {
                e.Device.Capture(this);
                // The check avoids setting IsPressed again and raising a redundant change when the
                // button is already pressed.
                if (IsPressed == false)
                {
                    IsPressed = true;
                }
            }
        }

        /// <summary>
        /// Computes specific ways for the button to manage on input device GotCapture.
        /// </summary>
        /// <param name="e">Input event</param>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            e.Handled = true;
        }
        
        /// <summary>
        /// Computes specific ways for the button to manage on input device LostCapture.
        /// </summary>
        /// <param name="e">Input event</param>
        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Computes specific ways for the button to manage on input device down.
        /// </summary>
        /// <param name="e">Input event</param>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Computes specific ways for the button to manage on input device up.
        /// </summary>
        /// <param name="e">Input event</param>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Computes specific ways for the button to manage on input device move.
        /// </summary>
        /// <param name="e">Input event</param>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            // Only the device that is captured by this control is handled; moves over it from
            // other devices pass through.
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;
                if (IsPressOnEnterEnabled)
                {
                    try
                    {
                        Point deviceLocation = e.Device.GetPosition(this);
                        // Releasing capture once the device leaves the bounds lets the leave logic
                        // unpress the button, as with a normal slide-off.
                        if (!IFWVisualHelper.IsWithinElementBounds(this, deviceLocation))
                        {
                            e.Device.Capture(null);
                        }
                    }
                    catch (Exception)
                    {
                        // Well, control and it's surface is probably in detached from logical otherwise here whatever is but not capture.
                    }
                }
            }
        }

        /// <summary>
        /// Computes specific ways for the button to manage on input device leaves.
        /// </summary>
        /// <param name="e">Input event</param>
        protected virtual void OnInputDeviceLeave(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;
                // IsPressed is cleared only when no touch and no mouse remain captured, so lifting
                // one of several fingers keeps the button pressed.
                if (IsPressOnEnterEnabled && this.AreAnyTouchesCaptured == false && this.IsMouseCaptured == false)
                {
                    IsPressed = false;
                }
            }
        }

        #endregion derived attributes management
    }
}
