using System.Xml.Linq;

namespace SellaNex.Common
{
    /// <summary>
    /// Represents a object that can be serialize in Xml.
    /// </summary>
    public interface IIFWXmlSerializable
    {
        /// <summary>
        /// Serialize as an Xml document element.
        /// </summary>
        /// <returns>Xml element of the serialized object.</returns>
        XElement Serialize();

        /// <summary>
        /// Deserialize from an Xml element.
        /// </summary>
        /// <param name="refElement">Xml element to deserialize from.</param>
        void Deserialize(XElement refElement);
    }
}
