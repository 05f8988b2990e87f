using System.Windows;
using System.Windows.Input;

namespace SellaNex.Commands
{
    /// <summary>
    /// Shared routed UI commands for browser and media controls. Each is created once when the
    /// class initializes. Bindings and handlers match on this exact instance, so a separate
    /// RoutedUICommand with the same name elsewhere would not reach them.
    /// </summary>
    public static class IFWWebBrowserCommands
    {
        #region Routed UI Commands

        #region Refresh

        /// <summary>
        /// Gets a value that represents the refresh <see cref="System.Windows.Input.RoutedUICommand" />
        /// </summary>
        public static RoutedUICommand Refresh
        {
            // Returns the same instance on every call. A binding on any element answers this
            // command through routing, not through its name.
            get { return m_cmdRefresh; }
        }

        #endregion Refresh

        #region StopLoading

        /// <summary>
        /// Gets a value that represents the stop loading <see cref="System.Windows.Input.RoutedUICommand" />
        /// </summary>
        public static RoutedUICommand StopLoading
        {
            get { return m_cmdStopLoading; }
        }

        #endregion StopLoading

        #region Backward

        /// <summary>
        /// Gets a value that represents the backward <see cref="System.Windows.Input.RoutedUICommand" />
        /// </summary>
        public static RoutedUICommand Backward
        {
            get { return m_cmdBackward; }
        }


        #endregion Backward

        #region Forward

        /// <summary>
        /// Gets a value that represents the forward <see cref="System.Windows.Input.RoutedUICommand" />
        /// </summary>
        public static RoutedUICommand Forward
        {
            get { return m_cmdForward; }
        }

        #endregion Forward

        #region GoHome

        /// <summary>
        /// Gets a value that represents the go home <see cref="System.Windows.Input.RoutedUICommand" />
        /// </summary>
        public static RoutedUICommand GoHome
        {
            get { return m_cmdGoHome; }
        }

        #endregion GoHome

        #region CloseKeyboard

        /// <summary>
        /// Gets a value that represents the close keyboard <see cref="System.Windows.Input.RoutedUICommand" />
        /// </summary>
        public static RoutedUICommand CloseKeyboard
        {
            // From close keyboard onward, the owner type is this class. Refresh, stop loading,
            // backward, forward and go home take FrameworkElement as owner.
            get { return m_cmdCloseKeyboard; }
        }

        #endregion CloseKeyboard

        #region ClearCache

        /// <summary>
        /// Gets a value that represents the clear cache <see cref="System.Windows.Input.RoutedUICommand" />
        /// </summary>
        public static RoutedUICommand ClearCache
        {
            get { return m_cmdClearCache; }
        }

        #endregion ClearCache

        #region MuteAll

        /// <summary>
        /// Gets a value that represents the mute all <see cref="System.Windows.Input.RoutedUICommand" />
        /// </summary>
        public static RoutedUICommand MuteAll
        {
            get { return m_cmdMuteAll; }
        }

        #endregion MuteAll

        #region UnMuteAll

        /// <summary>
        /// Gets a value that represents the unmute all <see cref="System.Windows.Input.RoutedUICommand" />
        /// </summary>
        public static RoutedUICommand UnMuteAll
        {
            get { return m_cmdUnMuteAll; }
        }

        #endregion UnMuteAll

        #endregion Routed UI Commands

        #region Private Members

        /// <summary>
        /// Backing store for the refresh RoutedUICommand
        /// </summary>
        private static RoutedUICommand m_cmdRefresh = new RoutedUICommand("Refresh", "Refresh", typeof(FrameworkElement));

        /// <summary>
        /// Backing store for the stop loading RoutedUICommand
        /// </summary>
        private static RoutedUICommand m_cmdStopLoading = new RoutedUICommand("StopLoading", "StopLoading", typeof(FrameworkElement));

        /// <summary>
        /// Backing store for the backward RoutedUICommand
        /// </summary>
        private static RoutedUICommand m_cmdBackward = new RoutedUICommand("Backward", "Backward", typeof(FrameworkElement));

        /// <summary>
        /// Backing store for the forward RoutedUICommand
        /// </summary>
        private static RoutedUICommand m_cmdForward = new RoutedUICommand("Forward", "Forward", typeof(FrameworkElement));

        /// <summary>
        /// Backing store for the go home RoutedUICommand
        /// </summary>
        private static RoutedUICommand m_cmdGoHome = new RoutedUICommand("GoHome", "GoHome", typeof(FrameworkElement));
        
        /// <summary>
        /// A public field rather than a getter, owned by this class. Any code can replace it, and
        /// bindings made before a replacement keep the old instance.
        /// </summary>
        public static RoutedUICommand NavigateToPage = new RoutedUICommand("Navigate to page", "NavigateToPage ", typeof(IFWWebBrowserCommands));

        /// <summary>
        /// Backing store for the close keyboard RoutedUICommand
        /// </summary>
        private static RoutedUICommand m_cmdCloseKeyboard = new RoutedUICommand("Close Keyboard", "CloseKeyboard", typeof(IFWWebBrowserCommands));

        /// <summary>
        /// Backing store for the clear cache RoutedUICommand
        /// </summary>
        private static RoutedUICommand m_cmdClearCache = new RoutedUICommand("Clear Cache", "ClearCache", typeof(IFWWebBrowserCommands));

        /// <summary>
        /// Backing store for the mute all RoutedUICommand
        /// </summary>
        private static RoutedUICommand m_cmdMuteAll = new RoutedUICommand("Mute all", "MuteAll", typeof(IFWWebBrowserCommands));

        /// <summary>
        /// Backing store for the unmute all RoutedUICommand
        /// </summary>
        private static RoutedUICommand m_cmdUnMuteAll = new RoutedUICommand("UnMute all", "UnMuteAll", typeof(IFWWebBrowserCommands));
        
        /// <summary>
        /// The media commands are public fields like NavigateToPage. They are matched by instance,
        /// so the text is only for display.
        /// </summary>
        public static RoutedUICommand PlayFlash = new RoutedUICommand("Play Flash", "PlayFlash", typeof(IFWWebBrowserCommands));
        public static RoutedUICommand PauseFlash = new RoutedUICommand("Pause Flash", "PauseFlash", typeof(IFWWebBrowserCommands));
        public static RoutedUICommand StopFlash = new RoutedUICommand("Stop FLash", "StopFlash", typeof(IFWWebBrowserCommands));

        #endregion Private Members
    }
}
