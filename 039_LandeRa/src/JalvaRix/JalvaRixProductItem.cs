using System.Xml.Linq;

namespace LandeRa.JalvaRix
{
    /// <summary>
    /// One item of a product descriptor; each kind names its own XML element and reads and writes
    /// its own properties. The Icon is written as the Id of one of the product's resources.
    /// </summary>
    public abstract class JalvaRixProductItem
    {
        public JalvaRixProductResource Icon { get; set; }

        protected abstract string GetRootXmlToken();
        protected abstract void FillPropertiesFromXml(XElement element);
        protected abstract void FillXmlWithProperties(XElement element);

        public XElement ToXml()
        {
            XElement element = new XElement(GetRootXmlToken());
            if (Icon != null)
            {
                element.SetAttributeValue(JalvaRixProductDescriptorTokens.Icon, Icon.Id);
            }
            FillXmlWithProperties(element);
            return element;
        }

        /// <summary>
        /// Returns null for an element that names no known kind of item.
        /// </summary>
        public static JalvaRixProductItem ParseXml(XElement element)
        {
            JalvaRixProductItem item = null;
            if (element.Name == JalvaRixProductDescriptorTokens.DesignAccelerator)
            {
                item = new DesignAcceleratorItem();
            }
            if (item != null)
            {
                item.FillPropertiesFromXml(element);
            }
            return item;
        }
    }
}
