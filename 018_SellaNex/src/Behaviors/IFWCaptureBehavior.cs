/*
 * Makes a UI element take input capture of the touch or left-mouse device that presses on it and
 * release it when the device lifts, using the Surface SDK's TouchExtensions for both kinds of
 * device. Handlers are added with handledEventsToo, so they run even for events already handled by
 * descendants. The down path marks the event handled and captures only when it was not already
 * handled or CaptureInteractionWithinAssociatedObject is set. The up path releases capture only if
 * the associated element holds it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Input;

namespace SellaNex.Behaviors
{
    #region declarations

    #endregion

    #region class definition

    public class IFWCaptureBehavior : Behavior<UIElement>
    {
        #region public members

        #region dependency properties

        /// <summary>
        /// When false, a press that a descendant already handled is not captured; when true,
        /// presses anywhere within the element capture too.
        /// </summary>
        public static readonly DependencyProperty CaptureInteractionWithinAssociatedObjectProperty = DependencyProperty.Register("CaptureInteractionWithinAssociatedObject", typeof(bool), typeof(IFWCaptureBehavior), new FrameworkPropertyMetadata(false));

        [Description("Gets or sets the CaptureInteractionWithinAssociatedObject property. This dependency property "
                   + "indicates if the behavior capture every interraction within the associated object or just ones "
                   + "directly on associated object."), Category("IFWCaptureBehavior Properties")]
        public bool CaptureInteractionWithinAssociatedObject
        {
            get { return (bool)GetValue(CaptureInteractionWithinAssociatedObjectProperty); }
            set { SetValue(CaptureInteractionWithinAssociatedObjectProperty, value); }
        }

        /// <summary>
        /// When false, both the down and up paths return at once: nothing is captured, released or
        /// marked handled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(IFWCaptureBehavior), new FrameworkPropertyMetadata(true));
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        #endregion

        #endregion

        #region protected members

        #region overridden methods

        /// <summary>
        /// The true argument registers for events even after another handler marked them handled,
        /// which lets CaptureInteractionWithinAssociatedObject act on presses over children.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            if (!DesignerProperties.GetIsInDesignMode(this.AssociatedObject))
            {
                UIElement refElement = this.AssociatedObject;
                if (refElement != null)
                {
                    refElement.AddHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(OnAssociatedElementTouchDown), true);
                    refElement.AddHandler(UIElement.TouchUpEvent, new EventHandler<TouchEventArgs>(OnAssociatedElementTouchUp), true);
                    refElement.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnAssociatedElementMouseDown), true);
                    refElement.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(OnAssociatedElementMouseUp), true);
                }
            }
        }

        protected override void OnDetaching()
        {
            if (!DesignerProperties.GetIsInDesignMode(this.AssociatedObject))
            {
                UIElement refElement = this.AssociatedObject;
                if (refElement != null)
                {
                    // RemoveHandler matches delegates by target and method, so these new delegate
                    // instances remove the ones added in OnAttached.
                    refElement.RemoveHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(OnAssociatedElementTouchDown));
                    refElement.RemoveHandler(UIElement.TouchUpEvent, new EventHandler<TouchEventArgs>(OnAssociatedElementTouchUp));
                    refElement.RemoveHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnAssociatedElementMouseDown));
                    refElement.RemoveHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(OnAssociatedElementMouseUp));
                }
            }
            base.OnDetaching();
        }
        #endregion

        #region event handlers
        protected virtual void OnAssociatedElementTouchDown(object sender, TouchEventArgs e)
        {
            OnAssociatedObjectInputDeviceDown(e);
        }
        protected virtual void OnAssociatedElementTouchUp(object sender, TouchEventArgs e)
        {
            OnAssociatedObjectInputDeviceUp(e);
        }
        /// <summary>
        /// Only a left button press is forwarded, and only when
        /// IFWInputHelpers.MouseEventIsNotATouch returns true; other buttons are ignored.
        /// </summary>
        protected virtual void OnAssociatedElementMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnAssociatedObjectInputDeviceDown(e);
            }
        }
        protected virtual void OnAssociatedElementMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same filter as the press: only a left button release accepted by
            // IFWInputHelpers.MouseEventIsNotATouch is forwarded.
            if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnAssociatedObjectInputDeviceUp(e);
            }
        }

        #endregion

        #region private members

        #region input related methods
        /// <summary>
        /// When enabled, the event is always marked handled, even if no capture follows, so
        /// ordinary handlers further up no longer see it. wasHandled keeps the earlier state: a
        /// press already handled by a child button is captured only when
        /// CaptureInteractionWithinAssociatedObject is true.
        /// </summary>
        protected virtual void OnAssociatedObjectInputDeviceDown(InputEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            bool wasHandled = e.Handled;
            e.Handled = true;

            IInputElement element = this.AssociatedObject;
            if (element != null)
            {
                if (wasHandled == false || CaptureInteractionWithinAssociatedObject == true)
                {
                    // Skips re-capturing a device this element already holds.
                    if (Microsoft.Surface.Presentation.Input.TouchExtensions.GetCaptured(e.Device) != element)
                    {
                        Microsoft.Surface.Presentation.Input.TouchExtensions.Capture(e.Device, element);
                    }
                }
            }
        }
        /// <summary>
        /// Releases capture by passing null, and only when this element holds it, so a capture
        /// owned by another element is left alone; the event's Handled flag is not changed.
        /// </summary>
        protected virtual void OnAssociatedObjectInputDeviceUp(InputEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            IInputElement element = this.AssociatedObject;
            if (element != null)
            {
                if (Microsoft.Surface.Presentation.Input.TouchExtensions.GetCaptured(e.Device) == element)
                {
                    Microsoft.Surface.Presentation.Input.TouchExtensions.Capture(e.Device, null);
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }
    #endregion
}
