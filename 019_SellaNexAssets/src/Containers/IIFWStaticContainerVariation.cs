using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Variations;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// Variation of containers that the visitor cannot move, turn or resize.
    /// </summary>
    [IFWContainerVariationDefinition(Name = "Static")]
    public interface IIFWStaticContainerVariation : IIFWContainerVariation
    {
    }
}
