/*
 * Holds a list of design accelerator items as an XML-serializable view model. The XmlRoot and
 * XmlElement attributes map a root named items with repeated item elements onto Items, and
 * assigning a different collection notifies bound views.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.SystemCore;
using System.Xml.Serialization;

namespace SellaNex.Composer.ViewModel
{
    [XmlRoot("items")]
    public class DesignAcceleratorCollection : IFWViewModel
    {
        #region items
        [XmlElement("item")]
        public IFWObservableCollection<DesignAcceleratorItem> Items
        {
            get { return m_refItems; }
            set
            {
                if (m_refItems != value)
                {
                    m_refItems = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }
        /// <summary>
        /// Starts as an empty collection, so Items is non-null before any assignment or
        /// deserialization.
        /// </summary>
        protected IFWObservableCollection<DesignAcceleratorItem> m_refItems = new IFWObservableCollection<DesignAcceleratorItem>();
        #endregion
    }
}
