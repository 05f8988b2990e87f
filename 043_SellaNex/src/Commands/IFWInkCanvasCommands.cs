using System.Windows.Input;

namespace SellaNex.Commands
{
    /// <summary>
    /// Command for the IFWInkCanvas
    /// </summary>
    public static class IFWInkCanvasCommands
    {
        /// <summary>
        /// Command allowing to set the ink edit mode to erase by point
        /// </summary>
        public static RoutedUICommand GoToEraseByPointMode = new RoutedUICommand("Go to erase by point mode", "GoToEraseByPointMode", typeof(IFWInkCanvasCommands));

        /// <summary>
        /// Command allowing to set the ink edit mode to erase by stroke
        /// </summary>
        public static RoutedUICommand GoToEraseByStrokeMode = new RoutedUICommand("Go to erase by point mode", "GoToEraseByStrokeMode", typeof(IFWInkCanvasCommands));

        /// <summary>
        /// Command allowing to set the ink edit mode to ink
        /// </summary>
        public static RoutedUICommand GoToInkMode = new RoutedUICommand("Go to ink mode", "GoToInkMode", typeof(IFWInkCanvasCommands));

        /// <summary>
        /// Command allowing to set the ink edit mode to none
        /// </summary>
        public static RoutedUICommand GoToNoneMode = new RoutedUICommand("Go to none mode", "GoToNoneMode", typeof(IFWInkCanvasCommands));

        /// <summary>
        /// Command allowing to clear all shapes
        /// </summary>
        public static RoutedUICommand ClearAllShapes = new RoutedUICommand("Clear all shapes", "ClearAllShapes", typeof(IFWInkCanvasCommands));
    }
}
