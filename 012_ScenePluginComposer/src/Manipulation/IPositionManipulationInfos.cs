/*
 * Exposes the read-only position, size and orientation of a manipulated item, the design
 * properties behind its width and height, and its initial bounding box.
 */
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using System.Windows;

namespace Scene.Plugin.Composer.Manipulation
{
    public interface IPositionManipulationInfos
    {
        double X { get; }
        double Y { get; }
        double Width { get; }
        double Height { get; }
        double Orientation { get; }
        DesignPropertyVM WidthProperty { get; }
        DesignPropertyVM HeightProperty { get; }
        Rect InitialBoundingBox { get; }
    }
}
