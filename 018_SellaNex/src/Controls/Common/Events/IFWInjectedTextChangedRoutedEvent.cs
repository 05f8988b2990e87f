/*
 * Declares the handler signature for injected-text changes, taking a sender and
 * IFWInjectedTextChangedRoutedEventArgs.
 */
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Controls.Common.Events
{
    public delegate void IFWInjectedTextChangedRoutedEventHandler(object sender, IFWInjectedTextChangedRoutedEventArgs e);
}
