/*
 * Names the two orientations a guide line can take.
 */
using System.Windows;
using System.Windows.Controls;

namespace Scene.Plugin.Composer
{
    public enum GuideLineOrientation
    {
        Horizontal,
        Vertical
    }
}
