/*
 * Carries the previous and new closable state of a routed state-change event; the default
 * constructor leaves OldState as Opened and NewState at the enum's default value, and the private
 * Clone builds a new instance through the copy constructor.
 */
using System.Windows;

using SellaNex.Common;

namespace SellaNex.Interfaces.Closable
{
    public class IFWClosableStateChangedRoutedEventArgs : RoutedEventArgs
    {
        protected IFWClosableState m_eOldState = IFWClosableState.Opened;
        public IFWClosableState OldState
        {
            get { return m_eOldState; }
        }

        protected IFWClosableState m_eNewState;
        public IFWClosableState NewState
        {
            get { return m_eNewState; }
        }

        public IFWClosableStateChangedRoutedEventArgs()
        {

        }

        public IFWClosableStateChangedRoutedEventArgs(IFWClosableState eOldState, IFWClosableState eNewState)
        {
            this.m_eOldState = eOldState;
            this.m_eNewState = eNewState;
        }

        /// <summary>
        /// Copies only the two states; RoutedEvent, Source and Handled are not carried over.
        /// </summary>
        public IFWClosableStateChangedRoutedEventArgs(IFWClosableStateChangedRoutedEventArgs refEventArgs)
        {
            this.m_eOldState = refEventArgs.OldState;
            this.m_eNewState = refEventArgs.NewState;
        }

        private IFWClosableStateChangedRoutedEventArgs Clone()
        {
            return new IFWClosableStateChangedRoutedEventArgs(this);
        }
    }
}
