/*
 * Declares the handler signature for close-state changes, taking a sender and
 * IFWClosableStateChangedRoutedEventArgs.
 */
namespace SellaNex.Interfaces.Closable
{
    public delegate void IFWClosableStateChangedRoutedEventHandler(object sender, IFWClosableStateChangedRoutedEventArgs e);
}
