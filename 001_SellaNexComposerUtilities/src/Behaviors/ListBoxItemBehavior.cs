namespace SellaNex.Composer.Utilities.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// ListBoxItem behaviors
    /// </summary>
    public static class ListBoxItemBehavior
    {
        /// <summary>
        /// Identifies the <see cref="IsBroughtIntoViewWhenSelectedProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsBroughtIntoViewWhenSelectedProperty =
            DependencyProperty.RegisterAttached(
            "IsBroughtIntoViewWhenSelected",
            typeof(bool),
            typeof(ListBoxItemBehavior),
            new UIPropertyMetadata(false, OnIsBroughtIntoViewWhenSelectedChanged));

        /// <summary>
        /// Gets the value indicating if the ListBoxItem will be brought into view when selected
        /// </summary>
        /// <param name="listBoxItem">The ListBoxItem</param>
        /// <returns>A value indicating if the ListBoxItem will be brought into view when selected</returns>
        public static bool GetIsBroughtIntoViewWhenSelected(ListBoxItem listBoxItem)
        {
            return (bool)listBoxItem.GetValue(IsBroughtIntoViewWhenSelectedProperty);
        }

        /// <summary>
        /// Sets the value indicating if the ListBoxItem will be brought into view when selected
        /// </summary>
        /// <param name="listBoxItem">The ListBoxItem</param>
        /// <param name="value">A value indicating if the ListBoxItem will be brought into view when selected</param>
        public static void SetIsBroughtIntoViewWhenSelected(ListBoxItem listBoxItem, bool value)
        {
            listBoxItem.SetValue(IsBroughtIntoViewWhenSelectedProperty, value);
        }

        /// <summary>
        /// Handles the IsBroughtIntoViewWhenSelectedChanged event
        /// </summary>
        private static void OnIsBroughtIntoViewWhenSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            ListBoxItem item = depObj as ListBoxItem;
            if (item == null)
            {
                return;
            }

            // The property is typed bool, so this only guards the cast below.
            if (!(e.NewValue is bool))
            {
                return;
            }

            // The callback runs only when the value changes, so true cannot arrive twice in a row.
            // At most one handler is attached per item.
            if ((bool)e.NewValue)
            {
                item.Selected += new RoutedEventHandler(OnListBoxItemSelected);
            }
            else
            {
                item.Selected -= new RoutedEventHandler(OnListBoxItemSelected);
            }
        }

        /// <summary>
        /// Handles the Selected event of the ListBoxItem control
        /// </summary>
        private static void OnListBoxItemSelected(object sender, RoutedEventArgs e)
        {
            // Selected is a routed event, so selection of a nested ListBoxItem bubbles up here
            // too. Only the item's own selection scrolls it.
            if (!object.ReferenceEquals(sender, e.OriginalSource))
            {
                return;
            }

            ListBoxItem item = e.OriginalSource as ListBoxItem;
            if (item != null)
            {
                // This asks the enclosing ScrollViewer to scroll the item's bounds into the
                // visible area.
                item.BringIntoView();
            }
        }
    }
}
