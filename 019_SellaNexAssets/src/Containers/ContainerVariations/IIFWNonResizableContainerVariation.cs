using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Variations;

namespace SellaNex.Assets.Containers.ContainerVariations
{
    /// <summary>
    /// Variation of group containers that keep their size.
    /// </summary>
    [IFWContainerVariationDefinition(Name = "Non resizable")]
    public interface IIFWNonResizableContainerVariation : IIFWContainerVariation
    {
    }
}
