using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Variations;

namespace SellaNex.Assets.Containers.ContainerVariations
{
    /// <summary>
    /// Variation of circular panel containers whose content fills the slot.
    /// </summary>
    [IFWContainerVariationDefinition(Name = "Fill")]
    public interface IIFWFillContainerVariation : IIFWContainerVariation
    {
    }
}
