/*
 * Declares the handler signature for storyboard player state changes. It takes a sender and an
 * IFWXamlStoryboardPlayerStateChangedRoutedEventArgs.
 */
using SellaNex.Controls.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SellaNex.Controls.Advanced.Events
{
    public delegate void IFWXamlStoryboardPlayerStateChangedRoutedEventHandler(object sender, IFWXamlStoryboardPlayerStateChangedRoutedEventArgs e);
}
