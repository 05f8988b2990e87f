/*
 * Declares two routed UI commands that drag-and-drop code raises while an item moves and when it
 * is dropped on a target.
 */
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Behaviors
{
    public class IFWDragDropCommands
    {
        public static RoutedUICommand ItemMoved = new RoutedUICommand("Item Moved", "ItemMoved", typeof(IFWDragDropCommands));
        public static RoutedUICommand ItemDropped = new RoutedUICommand("Item Dropped", "ItemDropped", typeof(IFWDragDropCommands));
    }
}
