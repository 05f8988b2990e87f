namespace SellaNex.DataModel.MetaModel.Attributes
{
    /// <summary>
    /// This class describes a boolean attribute.
    /// </summary>
    public class IFWBooleanAttributeMetaModel : IFWAbstractAttributeMetaModel
    {
    }
}
