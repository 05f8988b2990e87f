/*
 * Uses reflection to empty the list that the internal layout manager of the element's dispatcher
 * thread exposes through its AutomationEvents property. Clearing runs when the element first
 * loads, whenever it gets focus, and on the first preview mouse press and the first preview touch
 * press. Once the element unloads, the Loaded, Unloaded and GotFocus handlers are removed, so
 * later focus changes or reloads no longer clear anything. The one-shot press handlers stay until
 * they fire or the behavior detaches.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Reflection;
using System.Windows.Threading;
using SellaNex;
using SellaNex.Helpers;

namespace SellaNex.Presentation.View.WPF.Behaviors
{
    public class DisableAutomationEventsBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.GotFocus += new RoutedEventHandler(AssociatedObject_GotFocus);
            this.AssociatedObject.Loaded += new RoutedEventHandler(AssociatedObject_Loaded);

            this.AssociatedObject.PreviewMouseDown += new MouseButtonEventHandler(AssociatedObject_PreviewMouseDown);
            this.AssociatedObject.PreviewTouchDown += new EventHandler<TouchEventArgs>(AssociatedObject_PreviewTouchDown);
        }

        protected override void OnDetaching()
        {
		    // Removing a handler that was never added, such as Unloaded before the first load, has
		    // no effect, so detaching is valid at any point.
		    this.AssociatedObject.GotFocus -= new RoutedEventHandler(AssociatedObject_GotFocus);
            this.AssociatedObject.Loaded -= new RoutedEventHandler(AssociatedObject_Loaded);
            this.AssociatedObject.Unloaded -= new RoutedEventHandler(AssociatedObject_Unloaded);
            this.AssociatedObject.PreviewMouseDown -= new MouseButtonEventHandler(AssociatedObject_PreviewMouseDown);
            this.AssociatedObject.PreviewTouchDown -= new EventHandler<TouchEventArgs>(AssociatedObject_PreviewTouchDown);

            base.OnDetaching();  
        }

        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            RemoveAutomationClients();
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once: the handler unsubscribes itself and only then starts listening for
            // Unloaded.
            this.AssociatedObject.Loaded -= new RoutedEventHandler(AssociatedObject_Loaded);
            this.AssociatedObject.Unloaded += new RoutedEventHandler(AssociatedObject_Unloaded);

            RemoveAutomationClients();
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            this.AssociatedObject.Loaded -= new RoutedEventHandler(AssociatedObject_Loaded);
            this.AssociatedObject.Unloaded -= new RoutedEventHandler(AssociatedObject_Unloaded);
            this.AssociatedObject.GotFocus -= new RoutedEventHandler(AssociatedObject_GotFocus);
        }

        private void AssociatedObject_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Unsubscribes itself so clearing happens on the first touch press only; the mouse
            // handler below does the same for the first mouse press.
            this.AssociatedObject.PreviewTouchDown -= new EventHandler<TouchEventArgs>(AssociatedObject_PreviewTouchDown);
            RemoveAutomationClients();
        }

        private void AssociatedObject_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.AssociatedObject.PreviewMouseDown -= new MouseButtonEventHandler(AssociatedObject_PreviewMouseDown);
            RemoveAutomationClients();
        }        

        /// <summary>
        /// The static From method returns the layout manager for this dispatcher, its
        /// AutomationEvents property gives the list, and the _head entry is removed repeatedly
        /// while _count is above zero. Example: with _count at 3 and each Remove lowering it by
        /// one, Remove is called three times.
        /// </summary>
        private void RemoveAutomationClients()
        {
            // Looks up the assembly that defines ContentElement, which is where the internal
            // ContextLayoutManager type is then found by name.
            Assembly presenttions = Assembly.GetAssembly(typeof(ContentElement));
            Type mctx = presenttions.GetType("System.Windows.ContextLayoutManager");

            // Get the context layout manager of the current thread
            MethodInfo theFromMethod = mctx.GetMethod("From", BindingFlags.NonPublic | BindingFlags.Static);
            object ctxlm = theFromMethod.Invoke(null, new object[] { this.Dispatcher });

            // Get the AutomationEvents property
            PropertyInfo theAutomationEventsProp = ctxlm.GetType().GetProperty("AutomationEvents", BindingFlags.NonPublic | BindingFlags.Instance);
            object automationEvent = theAutomationEventsProp.GetValue(ctxlm, null);

            // Get a field "_count" in the AutomationEvents property
            FieldInfo theCountField = automationEvent.GetType().GetField("_count", BindingFlags.NonPublic | BindingFlags.Instance);

            FieldInfo headField = automationEvent.GetType().GetField("_head", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo removeMethod = automationEvent.GetType().GetMethod("Remove", BindingFlags.NonPublic | BindingFlags.Instance);

            // The loop runs only when _count, _head and Remove are all found; otherwise the method
            // returns without removing anything.
            if (theCountField != null && headField != null && removeMethod != null)
            {

                while ((int)theCountField.GetValue(automationEvent) > 0)
                {
                    object head = headField.GetValue(automationEvent);
                    removeMethod.Invoke(automationEvent, new object[] { head });
                }
            }


        }
    }
}
