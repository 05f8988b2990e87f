/*
 * Gives the nested 3D view a size taken from the view model's Width and Height divided by
 * PixelsPer3dUnit, not from the container's SizeX and SizeY, so its pixel-defined size is kept;
 * depth reuses the width.
 */
namespace SellaNex.Assets.Containers.ContainerControls
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Containers;
    using SellaNex.Assets.Controller3D;

    [IFWViewControlDefinition(InterfaceType = typeof(IFWNonResizableGroupContainerVM), Renderer = "WPF 3D")]
    public class IFWNonResizableGroupContainerControl3D : IFWAbstractGroupContainerControl3D<IFWNonResizableGroupContainerVM>
    {
        /// <summary>
        /// Updates the size of the NestedViewControl to fit container size
        /// </summary>
        protected override void UpdateNestedViewSize()
        {
            // Requiring PixelsPer3dUnit above zero keeps the divisions finite; for example, Width
            // 200 at 100 pixels per unit gives 2 units.
            if (NestedViewControl != null && Position != null && SizeX > 0 && SizeY > 0 && PixelsPer3dUnit > 0)
            {
                (NestedViewControl as IFWControl3D).SetSizes(
                    TypedInterface.Width / PixelsPer3dUnit,
                    TypedInterface.Height / PixelsPer3dUnit,
                    TypedInterface.Width / PixelsPer3dUnit);
            }
        }
    }
}
