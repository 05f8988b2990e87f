/*
 * Holds four routed UI commands that move an items list's selection to its first, last, next or
 * previous item. Each command is created once in a static field, returned by a get-only property,
 * and owned by IFWItemsListCommands.
 */
using System.Windows.Input;

namespace SellaNex.Commands
{
    /// <summary>
    /// Shared routed UI commands that move the selection of an items list. Bindings match on these instances.
    /// </summary>
    public static class IFWItemsListCommands
    {
        public static RoutedUICommand SelectFirst
        {
            get { return m_cmdSelectFirst; }
        }

        public static RoutedUICommand SelectLast
        {
            get { return m_cmdSelectLast; }
        }

        public static RoutedUICommand SelectNext
        {
            get { return m_cmdSelectNext; }
        }

        public static RoutedUICommand SelectPrevious
        {
            get { return m_cmdSelectPrevious; }
        }

        /// <summary>
        /// Each Name equals its property name: SelectFirst, SelectLast, SelectNext or
        /// SelectPrevious.
        /// </summary>
        private static RoutedUICommand m_cmdSelectFirst = new RoutedUICommand("Select first", "SelectFirst", typeof(IFWItemsListCommands));
        private static RoutedUICommand m_cmdSelectLast = new RoutedUICommand("Select last", "SelectLast", typeof(IFWItemsListCommands));
        private static RoutedUICommand m_cmdSelectNext = new RoutedUICommand("Select next", "SelectNext", typeof(IFWItemsListCommands));
        private static RoutedUICommand m_cmdSelectPrevious = new RoutedUICommand("Select previous", "SelectPrevious", typeof(IFWItemsListCommands));
    }
}
