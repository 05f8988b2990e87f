namespace SellaNex.DataModel.Attributes
{
    /// <summary>
    /// Value of an integer attribute
    /// </summary>
    public class IFWIntAttributeValueModel : IFWAbstractAttributeValueModel
    {
        protected int m_nIntValue;

        /// <summary>
        /// The value of the attribute
        /// </summary>
        public override object Value
        {
            get { return IntValue; }
        }

        /// <summary>
        /// The integer value
        /// </summary>
        public int IntValue
        {
            get { return m_nIntValue; }
            set
            {
                int oldValue = m_nIntValue;
                // Only a real change notifies; setting the same integer again raises neither
                // event.
                if (m_nIntValue != value)
                {
                    m_nIntValue = value;
                    NotifyPropertyChanged("IntValue");
                    RaiseValueChanged(oldValue, IntValue);
                }
            }
        }
    }
}
