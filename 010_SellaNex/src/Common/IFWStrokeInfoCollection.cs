/*
 * Lets a stroke-info collection round-trip through an XElement using XmlSerializer over the whole
 * collection type. Serialize renders the collection to an in-memory text stream and parses that
 * text into an element. Deserialize reads a temporary collection from the element, then replaces
 * this instance's contents with its items.
 */
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Common
{
    [TypeConverter(typeof(IFWStrokeInfoCollectionTypeConverter))]
    public class IFWStrokeInfoCollection : IFWObservableSet<IFWStrokeInfo>, IIFWXmlSerializable
    {
        #region IIFWXmlSerializable Members

        public XElement Serialize()
        {
            using (MemoryStream refMemoryStream = new MemoryStream())
            {
                using (TextWriter refTxtWriter = new StreamWriter(refMemoryStream))
                {
                    XmlSerializer refXmlSerializer = new XmlSerializer(typeof(IFWStrokeInfoCollection));
                    refXmlSerializer.Serialize(refTxtWriter, this);
                    // Flushing pushes buffered text into the memory stream before ToArray reads
                    // it; without it the XML could be cut short.
                    refTxtWriter.Flush();
                    return XElement.Parse(Encoding.ASCII.GetString(refMemoryStream.ToArray()));
                }
            }
        }

        public void Deserialize(XElement refElement)
        {
            XmlSerializer refXmlSerializer = new XmlSerializer(typeof(IFWStrokeInfoCollection));
            IFWStrokeInfoCollection refStrokeInfo = (IFWStrokeInfoCollection)refXmlSerializer.Deserialize(refElement.CreateReader());
            // The existing instance is emptied and refilled rather than replaced, so references to
            // it stay valid.
            this.Clear();
            foreach (var refValue in refStrokeInfo.Items)
            {
                this.Add(refValue);
            }
        }

        #endregion
    }
}
