namespace SellaNex.DataModel.MetaModel.Attributes
{
    /// <summary>
    /// This class describes an enumeration attribute.
    /// </summary>
    public class IFWEnumerationAttributeMetaModel : IFWAbstractAttributeMetaModel
    {
        /// <summary>
        /// The type of the enumeration.
        /// </summary>
        protected IFWEnumerationTypeMetaModel m_refEnumerationType;

        /// <summary>
        /// Gets or sets the specific type of the enumeration.
        /// </summary>
        public IFWEnumerationTypeMetaModel EnumerationType
        {
            get { return m_refEnumerationType; }
            set
            {
                // The enumeration type is compared by reference. Its change raises only
                // PropertyChanged, with no typed event.
                if (m_refEnumerationType != value)
                {
                    m_refEnumerationType = value;
                    NotifyPropertyChanged("EnumerationType");
                }
            }
        }
    }
}
