/*
 * Names the two directions a ruler can run: vertical or horizontal.
 */
using System.Windows;
using System.Windows.Controls;

namespace Scene.Plugin.Composer.Controls
{
    public enum RulerOrientation
    {
        Vertical,
        Horizontal
    }
}
