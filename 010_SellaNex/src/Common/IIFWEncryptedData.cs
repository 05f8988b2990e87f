/*
 * An XML-serializable contract that adds an untyped GetValue accessor.
 */
namespace SellaNex.Common
{
    public interface IIFWEncryptedData : IIFWXmlSerializable
    {
        object GetValue();
    }
}
