namespace SellaNex.Composer.Utilities.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Media;

    /// <summary>
    /// Select the parent list box item on sub control mouse down
    /// </summary>
    public class SelectListBoxItemBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The item is kept so OnDetaching removes the handler from the same item it was added to.
        /// </summary>
        private ListBoxItem m_refLBI;
        
        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Get the ListBox item
            m_refLBI = VisualTreeHelper.GetParent(this.AssociatedObject) as ListBoxItem;
            // Only the direct visual parent is checked. If it is not a ListBoxItem, or there is no
            // parent yet when attached, nothing is hooked. The hook is on the item, so any left
            // press anywhere in it selects the item, before child controls see the press.
            if (m_refLBI != null)
            {
                // Register to the item MouseDown event
                m_refLBI.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(AssociatedObject_MouseLeftButtonDown);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the AssociatedObject control
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Select the item
            m_refLBI.IsSelected = true;
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        protected override void OnDetaching()
        {
            if (m_refLBI != null)
            {
                // Unregister to the item MouseDown event
                m_refLBI.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(AssociatedObject_MouseLeftButtonDown);
            }

            base.OnDetaching();
        }
    }
}
