using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using SellaNex.SystemCore;

namespace SellaNex.Common
{
    /// <summary>
    /// An observable list of colors.
    /// </summary>
    public class IFWColorCollection : IFWObservableCollection<IFWColor>
    {
        /// <summary>
        /// Written the same way as IFWStrokeInfoCollection.Serialize: XmlSerializer into memory,
        /// flushed, read back and parsed into an XElement.
        /// </summary>
        public XElement Serialize()
        {
            using (MemoryStream refMemoryStream = new MemoryStream())
            {
                using (TextWriter refTxtWriter = new StreamWriter(refMemoryStream))
                {
                    XmlSerializer refXmlSerializer = new XmlSerializer(typeof(IFWColorCollection));
                    refXmlSerializer.Serialize(refTxtWriter, this);
                    refTxtWriter.Flush();
                    return XElement.Parse(Encoding.ASCII.GetString(refMemoryStream.ToArray()));
                }
            }
        }
    }
}
