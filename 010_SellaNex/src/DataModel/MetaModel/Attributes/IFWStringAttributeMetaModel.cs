namespace SellaNex.DataModel.MetaModel.Attributes
{
    /// <summary>
    /// This class describes a string attribute.
    /// </summary>
	public class IFWStringAttributeMetaModel : IFWAbstractAttributeMetaModel
	{
	}
}
