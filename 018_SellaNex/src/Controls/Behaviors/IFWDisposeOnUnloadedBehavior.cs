/*
 * Disposes the element on its first Unloaded event if it implements IDisposable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Markup;

namespace SellaNex.Controls.Behaviors
{
    public class IFWDisposeOnUnloadedBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
        }

        protected void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            // Unhooking first makes this run only once, so a later reload and unload does not
            // dispose the element again.
            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            if (AssociatedObject is IDisposable)
            {
                (AssociatedObject as IDisposable).Dispose();
            }
        }
    }
}
