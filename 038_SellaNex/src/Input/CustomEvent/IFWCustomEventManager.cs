/*
 * Registers the bubbling Custom routed event and the IsCustomEventListener attached property, and
 * owns the single device that raises custom events. Setting the property to true or false on an
 * element adds it to or removes it from that device's listener list. RaiseCustomEvent then sends
 * the event from each listener. A class handler on every UIElement passes unhandled events to
 * CommandManager's TranslateInput, reached by reflection, so input bindings such as
 * IFWCustomEventInputBinding get a chance to match.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

namespace SellaNex.Input.CustomEvent
{
    public class IFWCustomEventManager
    {
        static IFWCustomEventManager()
        {
            IFWCustomEventManager.s_refTranslateInputMethod = null;
            IFWCustomEventManager.s_refPrimaryDevice = null;

            // Registered before the class handler below, which needs this event to exist.
            IFWCustomEventManager.CustomEvent = EventManager.RegisterRoutedEvent("Custom", RoutingStrategy.Bubble,
                typeof(EventHandler<IFWCustomEventInputEventArgs>), typeof(IFWCustomEventManager));

            IFWCustomEventManager.IsCustomEventListenerProperty =
                DependencyProperty.RegisterAttached("IsCustomEventListener", typeof(bool), typeof(IInputElement),
                    new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsCustomEventListenerChanged)));

            BindingFlags refBindingFlags = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public;
            // TranslateInput is looked up by name with non-public members included; if it is not
            // found the field stays null and TriggerInputBindings does nothing.
            IFWCustomEventManager.s_refTranslateInputMethod = typeof(CommandManager).GetMethod("TranslateInput",
                refBindingFlags);

            s_refPrimaryDevice = new IFWCustomEventInputDevice();
            // Class handlers run for each UIElement on the bubble route, before instance handlers
            // added with AddCustomHandler.
            EventManager.RegisterClassHandler(typeof(UIElement), IFWCustomEventManager.CustomEvent,
                new EventHandler<IFWCustomEventInputEventArgs>(IFWCustomEventManager.TriggerInputBindings));
        }

        public static void AddCustomHandler(DependencyObject element, EventHandler<IFWCustomEventInputEventArgs> handler)
        {
            // Elements that are not UIElements, such as ContentElements, are ignored without
            // error.
            if (element is UIElement)
            {
                UIElement refUIElement = element as UIElement;
                if (refUIElement != null)
                {
                    refUIElement.AddHandler(IFWCustomEventManager.CustomEvent, handler);
                }
            }
        }

        public static void RemoveCustomHandler(DependencyObject element, EventHandler<IFWCustomEventInputEventArgs> handler)
        {
            if (element is UIElement)
            {
                UIElement refUIElement = element as UIElement;
                if (refUIElement != null)
                {
                    refUIElement.RemoveHandler(IFWCustomEventManager.CustomEvent, handler);
                }
            }
        }

        public static bool GetIsCustomEventListener(DependencyObject d)
        {
            return (bool)d.GetValue(IFWCustomEventManager.IsCustomEventListenerProperty);
        }

        public static void SetIsCustomEventListener(DependencyObject d, bool value)
        {
            d.SetValue(IFWCustomEventManager.IsCustomEventListenerProperty, value);
        }

        private static void OnIsCustomEventListenerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback fires only when the value actually changes, so setting true twice does
            // not add an element twice.
            if (s_refPrimaryDevice != null)
            {
                if ((bool)e.NewValue)
                {
                    s_refPrimaryDevice.AddListener(d as IInputElement);
                }
                else
                {
                    s_refPrimaryDevice.RemoveListener(d as IInputElement);
                }
            }
        }

        public static bool RaiseCustomEvent(string strEventName)
        {
            bool bWasProcessed = false;
            if (s_refPrimaryDevice != null)
            {
                bWasProcessed = s_refPrimaryDevice.RaiseCustomEvent(strEventName);
            }

            return bWasProcessed;
        }

        private static void TriggerInputBindings(object sender, IFWCustomEventInputEventArgs refEventArgs)
        {
            // Once the event is marked handled, elements further up the route do not translate it
            // again.
            if (!refEventArgs.Handled && s_refTranslateInputMethod != null)
            {
                try
                {
                    s_refTranslateInputMethod.Invoke(null, new object[] { sender, refEventArgs });
                }
                catch (Exception ex)
                {
                    // Exceptions from the reflected call, including those thrown by a command, are
                    // logged and swallowed so routing continues.
                    Console.WriteLine("IFWCustomEventManager error: " + ex);
                }
            }
        }

        private static MethodInfo s_refTranslateInputMethod;
        private static IFWCustomEventInputDevice s_refPrimaryDevice;

        public static readonly RoutedEvent CustomEvent;
        public static readonly DependencyProperty IsCustomEventListenerProperty;
    }
}
