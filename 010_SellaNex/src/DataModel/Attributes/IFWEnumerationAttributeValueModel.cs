/*
 * Holds the chosen enumeration value of an attribute and exposes it through the base Value. A
 * change raises both the specific and the generic change notifications.
 */
using SellaNex.DataModel.MetaModel;

namespace SellaNex.DataModel.Attributes
{
    /// <summary>
    /// Value of an enumeration attribute
    /// </summary>
    public class IFWEnumerationAttributeValueModel : IFWAbstractAttributeValueModel
    {
        protected IFWEnumerationValueMetaModel m_refEnumerationValue;

        /// <summary>
        /// The value of the attribute
        /// </summary>
        public override object Value
        {
            get { return EnumerationValue; }
        }

        /// <summary>
        /// The selected enumeration value
        /// </summary>
        public IFWEnumerationValueMetaModel EnumerationValue
        {
            get { return m_refEnumerationValue; }
            set
            {
                // The old value is captured before the field is overwritten, so ValueChanged
                // receives both the old and the new value.
                IFWEnumerationValueMetaModel oldValue = m_refEnumerationValue;
                // This is a reference comparison, so only assigning a different instance counts as
                // a change and raises notifications.
                if (m_refEnumerationValue != value)
                {
                    m_refEnumerationValue = value;
                    NotifyPropertyChanged("EnumerationValue");
                    RaiseValueChanged(oldValue, EnumerationValue);
                }
            }
        }
    }
}
