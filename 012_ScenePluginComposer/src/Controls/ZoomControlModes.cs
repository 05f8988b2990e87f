/*
 * Declares a handler that receives a content's new Size, and three zoom modes: fill, original and
 * custom.
 */
using System.Windows;
using System.Windows.Controls;
using Scene.Plugin.Composer.View;
using Scene.Plugin.Composer;

namespace Scene.Plugin.Composer.Controls
{
    public delegate void ContentSizeChangedHandler(object sender, Size newSize);

    public enum ZoomControlModes
    {
        Fill,
        Original,
        Custom
    }

}
