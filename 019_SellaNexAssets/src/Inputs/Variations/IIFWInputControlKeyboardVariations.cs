using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Inputs.Variations
{
    /// <summary>
    /// Keyboard with letters and digits.
    /// </summary>
    [IFWInputVisualVariationDefinition(Name = "Alphanumeric keyboard")]
    public interface IIFWInputControlAlphaNumericKeyboardVariation : IIFWInputVisualVariation
    {
    }

    /// <summary>
    /// Keyboard with digits only.
    /// </summary>
    [IFWInputVisualVariationDefinition(Name = "Numeric keyboard")]
    public interface IIFWInputControlNumericKeyboardVariation : IIFWInputVisualVariation
    {
    }
}
