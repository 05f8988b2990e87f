/*
 * Exposes thirteen routed UI commands for containers as static get-only properties backed by
 * private static fields. Each command is built once, when the class is first used, with a display
 * text, a name and IFWContainerCommands as its owner type. Routing to a matching CommandBinding is
 * handled by WPF's RoutedUICommand, so this class holds no behaviour of its own.
 */
using System.Windows.Input;

namespace SellaNex.Commands
{
    /// <summary>
    /// Shared routed UI commands of containers (scatter items, scroll viewers, tool bars): open, close, pin, resize, scroll and snapshot. Bindings match on these instances.
    /// </summary>
    public static class IFWContainerCommands
    {
        public static RoutedUICommand Open
        {
            get { return m_cmdOpen; }
        }

        public static RoutedUICommand Close
        {
            get { return m_cmdClose; }
        }

        /// <summary>
        /// This is a separate instance from Close, so a binding for one never handles the other.
        /// </summary>
        public static RoutedUICommand ForceClose
        {
            get { return m_cmdForceClose; }
        }

        public static RoutedUICommand Pin
        {
            get { return m_cmdPin; }
        }

        public static RoutedUICommand Unpin
        {
            get { return m_cmdUnpin; }
        }

        public static RoutedUICommand Resize
        {
            get { return m_cmdResize; }
        }

        public static RoutedUICommand ChangeScrollContentSize
        {
            get { return m_cmdChangeScrollContentSize; }
        }

        public static RoutedUICommand ResetScrollBarsPositions
        {
            get { return m_cmdResetScrollBarsPositions; }
        }

        /// <summary>
        /// Scrolling is split into one command per axis, ScrollToX here and ScrollToY below.
        /// </summary>
        public static RoutedUICommand ScrollToX
        {
            get { return m_cmdScrollToX; }
        }

        public static RoutedUICommand ScrollToY
        {
            get { return m_cmdScrollToY; }
        }

        public static RoutedUICommand StopFlicking
        {
            get { return m_cmdStopFlicking; }
        }

        public static RoutedUICommand UpdateIsScrolling
        {
            get { return m_cmdUpdateIsScrolling; }
        }

        public static RoutedUICommand TakeSnapshot
        {
            get { return m_cmdTakeSnapshot; }
        }

        /// <summary>
        /// Static initialisers run once before first use, so each getter returns the same object
        /// for as long as these fields are not reassigned.
        /// </summary>
        private static RoutedUICommand m_cmdOpen = new RoutedUICommand("Open", "Open", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdClose = new RoutedUICommand("Close", "Close", typeof(IFWContainerCommands));
        /// <summary>
        /// The first argument is the text meant for display and may contain spaces. The second is
        /// the command's Name and matches its property name.
        /// </summary>
        private static RoutedUICommand m_cmdForceClose = new RoutedUICommand("Force close", "ForceClose", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdPin = new RoutedUICommand("Pin", "Pin", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdUnpin = new RoutedUICommand("Unpin", "Unpin", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdResize = new RoutedUICommand("Resize", "Resize", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdChangeScrollContentSize = new RoutedUICommand("Change scroll content size", "ChangeScrollContentSize", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdResetScrollBarsPositions = new RoutedUICommand("Reset scroll bars positions", "ResetScrollBarsPositions", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdScrollToX = new RoutedUICommand("Scroll to X", "ScrollToX", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdScrollToY = new RoutedUICommand("Scroll to Y", "ScrollToY", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdStopFlicking = new RoutedUICommand("Stop flicking", "StopFlicking", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdUpdateIsScrolling = new RoutedUICommand("Update is scrolling", "UpdateIsScrolling", typeof(IFWContainerCommands));
        private static RoutedUICommand m_cmdTakeSnapshot = new RoutedUICommand("Take snapshot", "TakeSnapshot", typeof(IFWContainerCommands));
    }
}
