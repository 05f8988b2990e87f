/*
 * A product item whose XML root element is named DesignAccelerator; it reads and writes no
 * properties of its own from that element.
 */
using System.Xml.Linq;
using System.Xml.XPath;

namespace LandeRa.JalvaRix
{
    public class DesignAcceleratorItem : JalvaRixProductItem
    {
        protected override string GetRootXmlToken()
        {
            return "DesignAccelerator";
        }

        protected override void FillPropertiesFromXml(XElement element)
        {
        }

        protected override void FillXmlWithProperties(XElement element)
        {
        }
    }
}
