using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Containers.Variations
{
    /// <summary>
    /// Marks the interfaces that define a variation of containers: the containers libraries list
    /// the interfaces deriving from it that carry IFWContainerVariationDefinitionAttribute.
    /// </summary>
    public interface IIFWContainerVariation
    {
    }

    /// <summary>
    /// The variation that containers have when they have no other.
    /// </summary>
    [IFWContainerVariationDefinition(Name = "Default container variation")]
    public interface IIFWDefaultContainerVariation : IIFWContainerVariation
    {
    }
}
