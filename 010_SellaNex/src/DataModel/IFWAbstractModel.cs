/*
 * Adds a string GUID to the view-model base; setting it raises a property-changed notification
 * only when the new string differs from the current one.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.DataModel 
{
    public class IFWAbstractModel : IFWViewModel 
    {
        #region Properties

        protected string m_strGUID;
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

        #endregion
    }
}
