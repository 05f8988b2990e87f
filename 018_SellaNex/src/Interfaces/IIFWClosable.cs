/*
 * Sets the contract for openable and closable objects. It has a settable IsClosable flag and
 * CloseState, read-only flags for opening, opened, closing and closed, a state-change event and
 * one routed event per phase, and Open and Close methods that each take a transition flag.
 */
using System.Windows;
using SellaNex.Common;
using SellaNex.Interfaces.Closable;

namespace SellaNex.Interfaces
{
    public interface IIFWClosable
    {
        #region Properties
        bool IsClosable { get; set; }
        IFWClosableState CloseState { get; set; }

        bool IsOpening { get; }
        bool IsOpened { get; }

        bool IsClosing { get; }
        bool IsClosed { get; }
        #endregion

        #region Events
        event IFWClosableStateChangedRoutedEventHandler CloseStateChanged;

        event RoutedEventHandler Opening;
        event RoutedEventHandler Opened;

        event RoutedEventHandler Closing;
        event RoutedEventHandler Closed;
        #endregion

        #region Methods
        void Open(bool bUseTransition);
        void Close(bool bUseTransition);
        #endregion
    }
}
