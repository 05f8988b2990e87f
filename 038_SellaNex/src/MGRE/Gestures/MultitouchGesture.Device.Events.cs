using System;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.MGRE.Gestures
{
    #region MultitouchGestureDevice
    /// <summary>
    /// A polymorphyc class is needed to use the common architecture of WPF events and trigger GestureBindings.
    /// </summary>
    public partial class MultitouchGestureDevice : InputDevice
    {
        #region Events
        /// <summary>
        /// Identifies the PreviewMultitouchGesture routed event.
        /// </summary>
        public static readonly RoutedEvent PreviewMultitouchGestureEvent = EventManager.RegisterRoutedEvent(
                                                                           "PreviewMultitouchGestureEvent",
                                                                           RoutingStrategy.Tunnel,
                                                                           typeof(MultitouchGestureEventHandler),
                                                                           typeof(MultitouchGestureDevice));

        /// <summary>
        /// Identifies the MultitouchGesture routed event.
        /// </summary>
        public static readonly RoutedEvent MultitouchGestureEvent = EventManager.RegisterRoutedEvent(
                                                                    "MultitouchGestureEvent",
                                                                    RoutingStrategy.Bubble,
                                                                    typeof(MultitouchGestureEventHandler),
                                                                    typeof(MultitouchGestureDevice));

        /// <summary>
        /// Adds a handler for event PreviewMultitouchGestureEvent.
        /// </summary>
        /// <param name="element">Object that will receive the event notification.</param>
        /// <param name="handler">Event handler to add.</param>
        public static void AddPreviewMultitouchGestureEventHandler(DependencyObject element,
                                                                    MultitouchGestureEventHandler handler)
        {
            //add the event handler to the WPF element
            ((UIElement)element).AddHandler(MultitouchGestureDevice.PreviewMultitouchGestureEvent, handler);
        }

        /// <summary>
        /// Removes a handler for event PreviewMultitouchGestureEvent.
        /// </summary>
        /// <param name="element">Object that will receive the event notification.</param>
        /// <param name="handler">Event handler to remove.</param>
        public static void RemovePreviewMultitouchGestureEventHandler(DependencyObject element,
                                                                       MultitouchGestureEventHandler handler)
        {
            //remove the event from the WPF element
            ((UIElement)element).RemoveHandler(MultitouchGestureDevice.PreviewMultitouchGestureEvent, handler);
        }

        /// <summary>
        /// Adds a handler for event MultitouchGestureEvent.
        /// </summary>
        /// <param name="element">Object that will receive the event notification.</param>
        /// <param name="handler">Event handler to add.</param>
        public static void AddMultitouchGestureEventHandler(DependencyObject element,
                                                             MultitouchGestureEventHandler handler)
        {
            //add the event handler to the WPF element
            ((UIElement)element).AddHandler(MultitouchGestureDevice.MultitouchGestureEvent, handler);
        }

        /// <summary>
        /// Removes a handler for event MultitouchGestureEvent.
        /// </summary>
        /// <param name="element">Object that will receive the event notification.</param>
        /// <param name="handler">Event handler to remove.</param>
        public static void RemoveMultitouchGestureEventHandler(DependencyObject element,
                                                                MultitouchGestureEventHandler handler)
        {
            //remove the event from the WPF element
            ((UIElement)element).RemoveHandler(MultitouchGestureDevice.MultitouchGestureEvent, handler);
        }
        #endregion
    }
    #endregion
}
