/*
 * Declares the handler signature for camera viewport changes, taking a sender and an
 * IFWCameraViewportChangedRoutedEventArgs.
 */
using SellaNex.Controls.Common;
using SellaNex.Layouts;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Controls.Common.Events
{
    public delegate void IFWCameraViewportChangedRoutedEventHandler(object sender, IFWCameraViewportChangedRoutedEventArgs e);
}
