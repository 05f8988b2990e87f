using System.Windows.Input;

namespace SellaNex.Commands
{
    /// <summary>
    /// Shared routed UI commands that an item raises towards the container that holds it.
    /// Bindings match on these instances.
    /// </summary>
    public static class IFWItemContainerCommands
    {
        public static RoutedUICommand OpenItem
        {
            get { return m_cmdOpenItem; }
        }

        public static RoutedUICommand RemoveItem
        {
            get { return m_cmdRemoveItem; }
        }

        private static RoutedUICommand m_cmdOpenItem = new RoutedUICommand("Open item", "OpenItem", typeof(IFWItemContainerCommands));
        private static RoutedUICommand m_cmdRemoveItem = new RoutedUICommand("Remove item", "RemoveItem", typeof(IFWItemContainerCommands));
    }
}
