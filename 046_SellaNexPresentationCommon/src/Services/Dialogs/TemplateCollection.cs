/*
 * Bindable list of template items. XmlSerializer reads and writes it as an <items> root with one
 * <item> element per entry and no wrapper element.
 */
using System.Xml.Serialization;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    [XmlRoot("items")]    
    public class TemplateCollection : IFWViewModel
    {
        /// <summary>
        /// Created up front, so Items is non-null unless something assigns null.
        /// </summary>
        protected IFWObservableCollection<TemplateItem> m_refItems = new IFWObservableCollection<TemplateItem>();
        [XmlElement("item")]
        public IFWObservableCollection<TemplateItem> Items
        {
            get
            {
                return m_refItems;
            }
            set
            {
                if (m_refItems != value)
                {
                    m_refItems = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }
    }
}
