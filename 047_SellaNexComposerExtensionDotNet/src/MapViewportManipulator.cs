/*
 * Defines a VisualManipulator subclass with no members of its own, so it behaves exactly as its
 * base class does.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Style;
using SellaNex.Presentation.Model.Visuals;
using Scene.Plugin.Composer;
using Scene.Plugin.Composer.Manipulation;
using System.Windows;
using Composer = Scene.Plugin.Composer;

namespace SellaNex.Composer.Extension.DotNet
{
    public class MapViewportManipulator : VisualManipulator
    {
    }
}
