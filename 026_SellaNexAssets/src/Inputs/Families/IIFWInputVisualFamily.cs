namespace SellaNex.Assets.Inputs.Families
{
    /// <summary>
    /// Marks the interfaces that define a family of input visuals (keyboards, pads...): the input
    /// visuals libraries list the interfaces deriving from it that carry
    /// IFWInputVisualFamilyDefinitionAttribute.
    /// </summary>
    public interface IIFWInputVisualFamily
    {
    }
}
