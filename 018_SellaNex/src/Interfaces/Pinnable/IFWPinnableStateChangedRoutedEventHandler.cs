/*
 * Declares the handler signature for pin-state changes, taking a sender and
 * IFWPinnableStateChangedRoutedEventArgs.
 */
namespace SellaNex.Interfaces.Pinnable
{
    public delegate void IFWPinnableStateChangedRoutedEventHandler(object sender, IFWPinnableStateChangedRoutedEventArgs e);
}
