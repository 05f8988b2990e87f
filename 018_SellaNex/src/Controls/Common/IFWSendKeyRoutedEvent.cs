/*
 * Declares the handler signature for sending a key, taking a sender and IFWSendKeyRoutedEventArgs.
 */
namespace SellaNex.Controls.Common
{
    public delegate void IFWSendKeyRoutedEventHandler(object sender, IFWSendKeyRoutedEventArgs e);
}
