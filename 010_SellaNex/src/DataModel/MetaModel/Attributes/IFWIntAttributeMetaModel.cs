using SellaNex.Interfaces;

namespace SellaNex.DataModel.MetaModel.Attributes
{
    /// <summary>
    /// This class describes an integer attribute.
    /// </summary>
    public class IFWIntAttributeMetaModel : IFWAbstractAttributeMetaModel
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
                // This compares by reference. Like the double attribute's Unit, only
                // PropertyChanged is raised.
                if (m_refUnit != value)
                {
                    m_refUnit = value;
                    NotifyPropertyChanged("Unit");
                }
            }
        }
    }
}
