/*
 * Fits the nested 3D view inside the container with the same aspect-keeping rule as the resizable
 * variant, then sets the nested view's PixelsPer3dUnit so the view model's pixel Width spans the
 * fitted 3D width.
 */
namespace SellaNex.Assets.Containers.ContainerControls
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Containers;
    using SellaNex.Assets.Controller3D;

    [IFWViewControlDefinition(InterfaceType = typeof(IFWScallableGroupContainerVM), Renderer = "WPF 3D")]
    public class IFWScallableGroupContainerControl3D : IFWAbstractGroupContainerControl3D<IFWScallableGroupContainerVM>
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

                // With container 4 by 2 and view model 400 by 200, both ratios are 2, so the else
                // branch sets 4 by 2. The scale step then divides 400 by the nested SizeX read
                // back after SetSizes, giving 100 pixels per unit.
                if (refActualRatio > refRequiredRatio)
                {
                    (NestedViewControl as IFWControl3D).SetSizes(SizeY * refRequiredRatio, SizeY, SizeY * refRequiredRatio);
                }
                else
                {
                    (NestedViewControl as IFWControl3D).SetSizes(SizeX, SizeX / refRequiredRatio, SizeX);
                }

                (NestedViewControl as IFWControl3D).PixelsPer3dUnit = TypedInterface.Width / (NestedViewControl as IFWControl3D).SizeX;
            }
        }
    }
}
