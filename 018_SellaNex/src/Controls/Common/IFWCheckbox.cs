using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using SellaNex.Events;
using SellaNex.Input;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Helpers;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Helper control that handle surface multi-touch input.<br />
    /// You should extend from IFWCheckBoX rather than from SurfaceCheckBox.
    /// </summary>
    public class IFWCheckBox : SurfaceCheckBox
    {
    
        #region IsPressOnEnterEnabled Dependency Property
   
        /// <summary>
        /// Identifies the
        /// <see cref="IFWCheckBox.IsPressOnEnterEnabled"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPressOnEnterEnabledProperty =
            DependencyProperty.Register(nameof(IsPressOnEnterEnabled),
                typeof(bool),
                typeof(IFWCheckBox),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsPressOnEnterEnabledChanged)));


        /// <summary>
        /// This property indicates if the IsPressed property is updated on touch enters or leaves when the touch down was outside the control.
        /// </summary>
        [Description("This property indicates if the IsPressed property is updated on touch enters or leaves when the touch down was outside the control.")]
        public bool IsPressOnEnterEnabled
        {
            get { return (bool)GetValue(IsPressOnEnterEnabledProperty); }
            set { SetValue(IsPressOnEnterEnabledProperty, value); }
        }

        private static void OnIsPressOnEnterEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the callback is ever attached to a type other than IFWCheckBox.
            IFWCheckBox target = (IFWCheckBox)d;
            bool oldIsPressOnEnterEnabled = (bool)e.OldValue;
            // This reads the property rather than e.NewValue. Inside the callback both hold the
            // same value.
            bool newIsPressOnEnterEnabled = target.IsPressOnEnterEnabled;
            target.OnIsPressOnEnterEnabledChanged(oldIsPressOnEnterEnabled, newIsPressOnEnterEnabled);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsPressOnEnterEnabled property.
        /// </summary>
        protected virtual void OnIsPressOnEnterEnabledChanged(bool oldIsPressOnEnterEnabled, bool newIsPressOnEnterEnabled)
        {
        }

        #endregion


        #region IsPressedChanged Routed Event

        /// <summary>
        /// Identifies the IsPressedChanged routed event.
        /// </summary>
        public static readonly RoutedEvent IsPressedChangedEvent =
            EventManager.RegisterRoutedEvent("IsPressedChanged",
                RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<bool, bool>), typeof(IFWCheckBox));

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
        /// Raises an 'IsPressedChanged' event (bubbled up through visual tree).
        /// </summary>
        /// <param name="bOldValue">Old value.</param>
        /// <param name="bNewValue">New value.</param>
        protected IFWGenericRoutedEventArgs<bool, bool> RaiseIsPressedChangedEvent(bool bOldValue, bool bNewValue)
        {
            return RaiseIsPressedChangedEvent(this, bOldValue, bNewValue);
        }

        /// <summary>
        /// Raises an 'IsPressedChanged' event on the target (bubbled up through visual tree).
        /// </summary>
        /// <param name="target">Target object.</param>
        /// <param name="bOldValue">Old value.</param>
        /// <param name="bNewValue">New value.</param>
        internal static IFWGenericRoutedEventArgs<bool, bool> RaiseIsPressedChangedEvent(DependencyObject target,
                                                                                                   bool bOldValue,
                                                                                                   bool bNewValue)
        {
            // With no target nothing is raised. Callers get null and must check for it before
            // reading the arguments.
            if (target == null)
            {
                return null;
            }

            IFWGenericRoutedEventArgs<bool, bool> newEventArgs = new IFWGenericRoutedEventArgs<bool, bool>(bOldValue, bNewValue);
            newEventArgs.RoutedEvent = IFWCheckBox.IsPressedChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, newEventArgs);

            // The arguments are returned after routing so the caller can inspect what handlers
            // set, such as Handled.
            return newEventArgs;
        }

        #endregion


        /// <summary>
        ///  Static constructor to override the default style key.
        /// </summary>
        static IFWCheckBox()
        {
            // Override the metadata for DefaultStyleKey.
            Type typeFromHandle = typeof(IFWCheckBox);
            // Without this override, the style lookup would use SurfaceCheckBox's key. A style
            // keyed by IFWCheckBox would then never be applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));
        }
        
        /// <summary>
        /// Initialise a new instance of the <see cref="IFWCheckBox"/> class.
        /// </summary>
        public IFWCheckBox()
        {
        }

        /// <summary>
        /// Called when the <see cref="IsPressed"/> property value is changed.
        /// </summary>
        /// <param name="e">Information about the change.</param>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handling runs before IsPressedChanged is raised. The event fires on every
            // IsPressed change, including those made by OnInputDeviceEnter and OnInputDeviceLeave.
            base.OnIsPressedChanged(e);

            bool bNewIsPressed = (bool)e.NewValue;
            bool bOldIsPressed = (bool)e.OldValue;

            // Raise 'IsPressedChanged' Routed Event
            this.RaiseIsPressedChangedEvent(bOldIsPressed, bNewIsPressed);
        }


        #region Touch overriden members

        /// <summary>
        /// Provides class handling for the TouchEnter routed event that occurs 
        /// when a touch moves from outside to inside the bounds of this element.
        /// </summary>
        /// <param name="e">Event arguments for the TouchEnter event.</param>
        protected override void OnTouchEnter(TouchEventArgs e)
        {
            // Each touch override runs the base handling first, then the shared input helper.
            // Mouse and touch therefore reach the same logic.
            base.OnTouchEnter(e);
            OnInputDeviceEnter(e);
        }

        /// <summary>
        /// <para>Provides class handling for the TouchMove routed event that occurs 
        /// when a touch moves while the touch is inside the bounds of this element.</para>
        /// </summary>
        /// <param name="e">Event arguments for the TouchMove event.</param>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            OnInputDeviceMove(e);
        }

        /// <summary>
        /// <para>Provides class handling for the TouchLeave routed event that occurs 
        /// when a touch moves from inside to outside the bounds of this element.</para>
        /// </summary>
        /// <param name="e">Event arguments for the TouchLeave event.</param>
        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);
            OnInputDeviceLeave(e);
        }

        /// <summary>
        /// <para>Provides class handling for the TouchDown routed event that occurs 
        /// when a touch initially makes contact inside the bounds of this element.</para>
        /// </summary>
        /// <param name="e">Event arguments for the TouchDown event.</param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            OnInputDeviceDown(e);
        }

        /// <summary>
        /// <para>Provides class handling for the TouchUp routed event that occurs 
        /// when a touch initially releases contact inside the bounds of this element.</para>
        /// </summary>
        /// <param name="e">Event arguments for the TouchUp event.</param>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            OnInputDeviceUp(e);
        }

        /// <summary>
        /// <para>Provides class handling for the GotTouchCapture event that occurs
        /// when the specified element has gotten touch capture.</para>
        /// </summary>
        /// <param name="e">Event arguments for the GotTouchCapture event.</param>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);
            OnGotInputDeviceCapture(e);
        }

        /// <summary>
        /// <para>Provides class handling for the LostTouchCapture event that occurs
        /// when the specified element has lost touch capture.</para>
        /// </summary>
        /// <param name="e">Event arguments for the LostTouchCapture event.</param>
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            base.OnLostTouchCapture(e);
            OnLostInputDeviceCapture(e);
        }

        #endregion

        #region Mouse overriden methods

        /// <summary>
        /// <para>Provides class handling for the MouseEnter routed event that occurs
        /// when a touch moves from outside to inside the bounds of this element.</para>
        /// </summary>
        /// <param name="e">Event arguments for the MouseEnter event.</param>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);

            // The helper runs only for a left-button drag that passes MouseEventIsNotATouch. Touch
            // input already reaches OnInputDeviceEnter through OnTouchEnter.
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceEnter(e);
            }

            // The event is marked handled even when the helper is skipped. Ordinary handlers on
            // ancestors therefore never see it bubble up.
            e.Handled = true;
		}

        /// <summary>
        /// <para>Provides class handling for mouse move that occurs
        /// when a touch moves while the touch is inside the bounds of this element.</para>
        /// </summary>
        /// <param name="e">Event arguments for the MouseMove event.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceMove(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// <para>Provides class handling for the MouseLeave routed event that occurs
        /// when a touch moves from inside to outside the bounds of this element.</para>
        /// </summary>
        /// <param name="e">Event arguments for the MouseLeave event.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceLeave(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// <para>Provides class handling for the GotMouseCapture event that occurs
        /// when the specified element has gotten mouse capture.</para>
        /// </summary>
        /// <param name="e">Event arguments for the GotMouseCapture event.</param>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            // Unlike the enter, move and leave overrides, this has no button check. Only the touch
            // filter applies.
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnGotInputDeviceCapture(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// <para>Provides class handling for the LostMouseCapture event that occurs 
        /// when the specified element has lost mouse capture.</para>
        /// </summary>
        /// <param name="e">Event arguments for the LostMouseCapture event.</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // This path has no MouseEventIsNotATouch filter. Every lost mouse capture reaches the
            // helper.
            OnLostInputDeviceCapture(e);
        }

        /// <summary>
        /// <para>Provides class handling for the MouseDown routed event that occurs
        /// when a touch initially makes contact inside the bounds of this element.</para>
        /// </summary>
        /// <param name="e">Event arguments for the MouseDown event.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Any mouse button counts as a down here. On the up side, only the left button reaches
            // the helper.
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceDown(e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// <para>Provides class handling for the MouseUp routed event that occurs
        /// when a touch initially releases contact inside the bounds of this element.</para>
        /// </summary>
        /// <param name="e">Event arguments for the MouseUp event.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceUp(e);
            }

            e.Handled = true;
        }

        #endregion


        #region Input device members

        /// <summary>
        /// Method helper called when a touch/mouse enters the control.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnInputDeviceEnter(InputEventArgs e)
        {
            // With the property off, entering only does the base handling. A touch that went down
            // outside never presses the control.
            if (IsPressOnEnterEnabled)
            {
                e.Handled = true;
                // Capturing sends later moves to this control even outside its bounds.
                // OnInputDeviceMove relies on this to release the capture when the device leaves.
                e.Device.Capture(this);
                // IsPressed is set only when it is false. This keeps repeated enters from writing
                // the property again.
                if(!IsPressed)
                    IsPressed = true;
            }

        }

        /// <summary>
        /// Method helper called when a touch/mouse gets captured into the control.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            // The capture, down and up helpers only mark the event handled. Derived classes
            // override them to add behaviour.
            e.Handled = true;
        }

        /// <summary>
        /// Method helper called when a touch/mouse lost the capture into the control.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Method helper called when a touch/mouse click down lands in the control.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Method helper called when a touch/mouse click up lands in the control.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Method helper called when a touch/mouse moved in the control.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            // This runs only while the property is on. It is the counterpart of the capture taken
            // in OnInputDeviceEnter.
            if (IsPressOnEnterEnabled)
            {
                try
                {
                    // The position is taken relative to this control, so IsWithinElementBounds
                    // tests it against the control's own bounds.
                    Point pt = e.Device.GetPosition(this);

                    // Detect if the user release close to one of the borders.
                    // In this case the touch is not captured anymore
                    if (!this.IsWithinElementBounds(pt))
                    {
                        // Releasing capture here is what lets OnInputDeviceLeave clear IsPressed.
                        // While any capture is held, leaving keeps the control pressed.
                        e.Device.Capture(null);
                    }
                }
                catch (Exception) { }
            }
        }
        
        /// <summary>
        /// Method helper called when a touch/mouse are no more entered in the control.
        /// </summary>
        /// <param name="e">InputEventArgs</param>
        protected virtual void OnInputDeviceLeave(InputEventArgs e)
        {
            if (IsPressOnEnterEnabled)
            {
                e.Handled = true;
                // IsPressed is cleared only when neither a touch nor the mouse is captured. A
                // device still captured after moving outside leaves the control pressed until the
                // capture ends.
                if (!AreAnyTouchesCaptured && !IsMouseCaptured)
                {
                    IsPressed = false;
                }
            }
            
        }

        #endregion

    }

}
