/*
 * Declares the handler signature for media state changes, taking a sender and
 * IFWMediaStateChangedRoutedEventArgs.
 */
namespace SellaNex.Controls.Common.Media.Events
{
    public delegate void IFWMediaStateChangedRoutedEventHandler(object sender, IFWMediaStateChangedRoutedEventArgs e);
}
