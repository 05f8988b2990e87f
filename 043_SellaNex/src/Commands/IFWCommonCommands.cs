using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SellaNex.Commands
{
    /// <summary>
    /// Common routed commands.
    /// </summary>
    public static class IFWCommonCommands
    {

        // Command Dispose.
        public static RoutedUICommand Dispose = new RoutedUICommand
                                        (
                                                "Dispose",
                                                "Dispose",
                                                typeof(IFWCommonCommands)
                                        );

        // Command Clear.
        public static RoutedUICommand Clear = new RoutedUICommand
                                        (
                                                "Clear",
                                                "Clear",
                                                typeof(IFWCommonCommands)
                                        );
    }
}
