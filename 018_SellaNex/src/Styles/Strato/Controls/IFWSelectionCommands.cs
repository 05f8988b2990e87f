using System.Windows.Input;

namespace SellaNex.Styles.Strato.Controls
{
    /// <summary>
    /// Selection commands.
    /// </summary>
    public static class IFWSelectionCommands
    {
        /// <description>The Select command.</description>
        public static RoutedUICommand Select = new RoutedUICommand("Select", "Select", typeof (IFWSelectionCommands));

        /// <description>The Unselect command.</description>
        public static RoutedUICommand Unselect = new RoutedUICommand("Unselect", "Unselect",
                                                                     typeof (IFWSelectionCommands));
    }
}
