/*
 * Describes an enumeration type as a GUID and an observable collection of its value meta models.
 * Each setter notifies only when the assigned reference or string differs.
 */
using SellaNex.MVVM.ViewModel;
using System.Collections.ObjectModel;
using SellaNex.DataModel.MetaModel.Attributes;

namespace SellaNex.DataModel.MetaModel
{
    public class IFWEnumerationTypeMetaModel : IFWViewModel
    {
        protected string m_strGUID = "";
        public string GUID
        {
            get { return m_strGUID; }
            set
            {
                if (m_strGUID != value)
                {
                    m_strGUID = value;
                    NotifyPropertyChanged("GUID");
                }
            }
        }

        /// <summary>
        /// Adding or removing items is reported by the ObservableCollection itself; the Values
        /// notification fires only when a different collection instance is assigned.
        /// </summary>
        protected ObservableCollection<IFWEnumerationValueMetaModel> m_refValues = new ObservableCollection<IFWEnumerationValueMetaModel>();
        public ObservableCollection<IFWEnumerationValueMetaModel> Values
        {
            get { return m_refValues; }
            set
            {
                if(m_refValues != value)
                {
                    m_refValues = value;
                    NotifyPropertyChanged("Values");
                }
            }
        }
    }
}
