using System;
using System.Windows;

namespace SellaNex.Events
{
    /// <summary>
    /// Only UIElement and ContentElement define routed event methods. Any other DependencyObject,
    /// including UIElement3D, is ignored without error.
    /// </summary>
    public static class IFWRoutedEventHelper
    {
        /// <summary>
        /// raise event on any DependencyObject
        /// </summary>
        /// <param name="target"></param>
        /// <param name="args"></param>
        public static void RaiseEvent(DependencyObject target, RoutedEventArgs args)
        {
            // A target of another type raises nothing, and the caller gets no sign of it.
            if (target is UIElement)
            {
                (target as UIElement).RaiseEvent(args);
            }
            else if (target is ContentElement)
            {
                (target as ContentElement).RaiseEvent(args);
            }
        }

        /// <summary>
        /// Add Handler for RoutedEvent on any DependencyObject
        /// </summary>
        /// <param name="element"></param>
        /// <param name="routedEvent"></param>
        /// <param name="handler"></param>
        public static void AddHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            UIElement uiElt = element as UIElement;
            if (uiElt != null)
            {
                // The handler's type must match the routed event's handler type, or AddHandler
                // throws ArgumentException.
                uiElt.AddHandler(routedEvent, handler);
            }
            else
            {
                ContentElement contentElt = element as ContentElement;
                if (contentElt != null)
                 contentElt.AddHandler(routedEvent, handler);
            }
        }

        /// <summary>
        /// Remove Handler for RoutedEvent on any DependencyObject
        /// </summary>
        /// <param name="element"></param>
        /// <param name="routedEvent"></param>
        /// <param name="handler"></param>
        public static void RemoveHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            UIElement uiElt = element as UIElement;
            if (uiElt != null)
            {
                // Removes only a handler equal to the one added, with the same target and method.
                // Removing one that was never added does nothing.
                uiElt.RemoveHandler(routedEvent, handler);
            }
            else
            {
                ContentElement contentElt = element as ContentElement;
                if (contentElt != null)
                    contentElt.RemoveHandler(routedEvent, handler);
            }
        }
    }
}
