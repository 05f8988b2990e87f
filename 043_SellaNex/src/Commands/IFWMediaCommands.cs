/*
 * Defines five shared routed UI commands for media-style controls (play, pause, rewind, stop,
 * navigate), each created once in a static readonly field and exposed through a read-only property
 * so every binding refers to the same instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SellaNex.Commands
{
    public static class IFWMediaCommands
    {
        /// <summary>
        /// Each command uses the same string as its text and its name, with FrameworkElement as its
        /// owner type.
        /// </summary>
        private static readonly RoutedUICommand m_cmdPlay = new RoutedUICommand("Play", "Play", typeof(FrameworkElement));
        private static readonly RoutedUICommand m_cmdPause = new RoutedUICommand("Pause", "Pause", typeof(FrameworkElement));
        private static readonly RoutedUICommand m_cmdRewind = new RoutedUICommand("Rewind", "Rewind", typeof(FrameworkElement));
        private static readonly RoutedUICommand m_cmdStop = new RoutedUICommand("Stop", "Stop", typeof(FrameworkElement));
        private static readonly RoutedUICommand m_cmdNavigate = new RoutedUICommand("Navigate", "Navigate", typeof(FrameworkElement));

        public static RoutedUICommand Play { get { return m_cmdPlay; } }
        public static RoutedUICommand Pause { get { return m_cmdPause; } }
        public static RoutedUICommand Rewind { get { return m_cmdRewind; } }
        public static RoutedUICommand Stop { get { return m_cmdStop; } }
        public static RoutedUICommand Navigate { get { return m_cmdNavigate; } }
    }
}
