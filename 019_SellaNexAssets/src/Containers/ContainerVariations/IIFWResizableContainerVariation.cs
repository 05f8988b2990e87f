using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Variations;

namespace SellaNex.Assets.Containers.ContainerVariations
{
    /// <summary>
    /// Variation of group containers that the visitor can resize.
    /// </summary>
    [IFWContainerVariationDefinition(Name = "Resizable")]
    public interface IIFWResizableContainerVariation : IIFWContainerVariation
    {
    }
}
