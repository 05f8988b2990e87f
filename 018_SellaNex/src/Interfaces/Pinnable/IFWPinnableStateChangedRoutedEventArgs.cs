/*
 * Carries the previous and new pinnable state of a routed state-change event; the default
 * constructor leaves OldState as Unpinned and NewState at the enum's default value, and the
 * private Clone builds a new instance through the copy constructor.
 */
using System.Windows;

using SellaNex.Common;

namespace SellaNex.Interfaces.Pinnable
{
    public class IFWPinnableStateChangedRoutedEventArgs : RoutedEventArgs
    {
        protected IFWPinnableState m_eOldState = IFWPinnableState.Unpinned;
        public IFWPinnableState OldState
        {
            get { return m_eOldState; }
        }

        protected IFWPinnableState m_eNewState;
        public IFWPinnableState NewState
        {
            get { return m_eNewState; }
        }

        public IFWPinnableStateChangedRoutedEventArgs()
        {

        }

        public IFWPinnableStateChangedRoutedEventArgs(IFWPinnableState eOldState, IFWPinnableState eNewState)
        {
            this.m_eOldState = eOldState;
            this.m_eNewState = eNewState;
        }

        /// <summary>
        /// Copies only the two states; RoutedEvent, Source and Handled are not carried over.
        /// </summary>
        public IFWPinnableStateChangedRoutedEventArgs(IFWPinnableStateChangedRoutedEventArgs refEventArgs)
        {
            this.m_eOldState = refEventArgs.OldState;
            this.m_eNewState = refEventArgs.NewState;
        }

        private IFWPinnableStateChangedRoutedEventArgs Clone()
        {
            return new IFWPinnableStateChangedRoutedEventArgs(this);
        }
    }
}
