using System.Windows;
using SellaNex.Common;

namespace SellaNex.Controls.Common.Media.Events
{
    /// <summary>
    /// Carries the playback state of a media element before and after a change.
    /// </summary>
    public class IFWMediaStateChangedRoutedEventArgs : RoutedEventArgs
    {
        public IFWMediaStateChangedRoutedEventArgs(IFWMediaState eOldState, IFWMediaState eNewState)
        {
            OldState = eOldState;
            NewState = eNewState;
        }

        public IFWMediaState OldState { get; private set; }

        public IFWMediaState NewState { get; private set; }

        protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
        {
            ((IFWMediaStateChangedRoutedEventHandler)genericHandler)(genericTarget, this);
        }
    }
}
