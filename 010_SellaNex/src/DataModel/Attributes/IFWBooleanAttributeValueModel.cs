namespace SellaNex.DataModel.Attributes
{
    /// <summary>
    /// Value of a boolean attribute
    /// </summary>
    public class IFWBooleanAttributeValueModel : IFWAbstractAttributeValueModel
    {
        protected bool m_bBooleanValue;

        /// <summary>
        /// The value of the attribute
        /// </summary>
        public override object Value
        {
            get { return BooleanValue; }
        }

        /// <summary>
        /// The boolean value
        /// </summary>
        public bool BooleanValue
        {
            get { return m_bBooleanValue; }
            set
            {
                // The old value is captured before the write so that ValueChanged can report both
                // values.
                bool oldValue = m_bBooleanValue;
                if (m_bBooleanValue != value)
                {
                    m_bBooleanValue = value;
                    // Raises two property changes in turn, first "BooleanValue" and then "Value"
                    // from the base class.
                    NotifyPropertyChanged("BooleanValue");
                    RaiseValueChanged(oldValue, BooleanValue);
                }
            }
        }
    }
}
