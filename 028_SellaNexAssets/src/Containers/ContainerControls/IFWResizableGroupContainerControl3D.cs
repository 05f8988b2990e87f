/*
 * Fits the nested 3D view inside the container's SizeX by SizeY while keeping the view model's
 * Width to Height ratio, leaving spare room along whichever axis is too long; depth always matches
 * the fitted width.
 */
namespace SellaNex.Assets.Containers.ContainerControls
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Containers;
    using SellaNex.Assets.Controller3D;

    [IFWViewControlDefinition(InterfaceType = typeof(IFWResizableGroupContainerVM), Renderer = "WPF 3D")]
    public class IFWResizableGroupContainerControl3D : IFWAbstractGroupContainerControl3D<IFWResizableGroupContainerVM>
    {
        /// <summary>
        /// Updates the size of the NestedViewControl to fit container size
        /// </summary>
        protected override void UpdateNestedViewSize()
        {
            if (NestedViewControl != null && Position != null && SizeX > 0 && SizeY > 0)
            {
                var refWidth = TypedInterface.Width;
                var refHeight = TypedInterface.Height;

                double refRequiredRatio = refWidth / refHeight;

                var refActualRatio = SizeX / SizeY;

                // If the container is wider than required, height fills and width shrinks: 4 by 2
                // with ratio 1 gives 2 by 2. Otherwise width fills: 2 by 4 with ratio 1 gives 2 by
                // 2.
                if (refActualRatio > refRequiredRatio)
                {
                    (NestedViewControl as IFWControl3D).SetSizes(SizeY * refRequiredRatio, SizeY, SizeY * refRequiredRatio);
                }
                else
                {
                    (NestedViewControl as IFWControl3D).SetSizes(SizeX, SizeX / refRequiredRatio, SizeX);
                }
            }
        }
    }
}
