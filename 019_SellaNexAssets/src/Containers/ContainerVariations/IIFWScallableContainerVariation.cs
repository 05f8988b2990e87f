using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Variations;

namespace SellaNex.Assets.Containers.ContainerVariations
{
    /// <summary>
    /// Variation of group containers that the visitor can scale.
    /// </summary>
    [IFWContainerVariationDefinition(Name = "Scallable")]
    public interface IIFWScallableContainerVariation : IIFWContainerVariation
    {
    }
}
