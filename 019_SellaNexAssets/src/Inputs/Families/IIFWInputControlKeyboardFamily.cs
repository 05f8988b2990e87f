using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Inputs.Families
{
    /// <summary>
    /// Family of the keyboards that input controls show to type text.
    /// </summary>
    [IFWInputVisualFamilyDefinition(Name = "Keyboard")]
    public interface IIFWInputControlKeyboardFamily : IIFWInputVisualFamily
    {
    }
}
