using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Variations;

namespace SellaNex.Assets.Containers.ContainerVariations
{
    /// <summary>
    /// Variation of circular panel containers whose content fits in the slot.
    /// </summary>
    [IFWContainerVariationDefinition(Name = "Fit")]
    public interface IIFWFitContainerVariation : IIFWContainerVariation
    {
    }
}
