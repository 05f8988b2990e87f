/*
 * Lists the zoom view's modifier states: none, pan, zoom in, zoom out.
 */
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Controls;

namespace Scene.Plugin.Composer.Controls
{
    public enum ZoomViewModifierMode
    {
        None,
        Pan,
        ZoomIn,
        ZoomOut
    }
}
