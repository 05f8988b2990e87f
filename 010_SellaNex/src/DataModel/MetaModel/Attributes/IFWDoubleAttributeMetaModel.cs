using SellaNex.Interfaces;

namespace SellaNex.DataModel.MetaModel.Attributes
{
    /// <summary>
    /// This class describes a double attribute.
    /// </summary>
    public class IFWDoubleAttributeMetaModel : IFWAbstractAttributeMetaModel
    {
        /// <summary>
        /// Internal field for Unit.
        /// </summary>
        protected IIFWResourceModel m_refUnit;

        /// <summary>
        /// Get or set the unit of the attribute.
        /// </summary>
        public IIFWResourceModel Unit
        {
            get { return m_refUnit; }
            set
            {
                // This compares by reference. Only PropertyChanged is raised; there is no typed
                // event or hook for Unit.
                if (m_refUnit != value)
                {
                    m_refUnit = value;
                    NotifyPropertyChanged("Unit");
                }
            }
        }
    }
}
