using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Inputs.Variations
{
    /// <summary>
    /// Marks the interfaces that define a variation of input visuals: the input visuals
    /// libraries list the interfaces deriving from it that carry
    /// IFWInputVisualVariationDefinitionAttribute.
    /// </summary>
    public interface IIFWInputVisualVariation
    {
    }

    /// <summary>
    /// The variation that input visuals have when they have no other.
    /// </summary>
    [IFWInputVisualVariationDefinition(Name = "Default input visual variation")]
    public interface IIFWDefaultInputVisualVariation : IIFWInputVisualVariation
    {
    }
}
