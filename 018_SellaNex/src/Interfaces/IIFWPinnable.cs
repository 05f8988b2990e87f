/*
 * Sets the contract for pinnable objects. It has a settable IsPinnable flag and PinState, a
 * read-only IsPinned, a PinStateChanged event, Pinned and Unpinned routed events, and Pin and
 * Unpin methods.
 */
using SellaNex.Common;
using SellaNex.Interfaces.Pinnable;
using System.Windows;

namespace SellaNex.Interfaces
{
    public interface IIFWPinnable
    {
        #region Properties
        bool IsPinnable { get; set; }
        IFWPinnableState PinState { get; set; }

        bool IsPinned { get; }
        #endregion

        #region Events
        event IFWPinnableStateChangedRoutedEventHandler PinStateChanged;

        event RoutedEventHandler Pinned;
        event RoutedEventHandler Unpinned;
        #endregion

        #region Methods
        void Pin();
        void Unpin();
        #endregion
    }
}
