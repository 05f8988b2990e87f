using SellaNex.Maths;

namespace SellaNex.DataModel.Attributes
{
    /// <summary>
    /// Value of a double attribute
    /// </summary>
    public class IFWDoubleAttributeValueModel : IFWAbstractAttributeValueModel
    {
        protected double m_dDoubleValue;

        /// <summary>
        /// The value of the attribute
        /// </summary>
        public override object Value
        {
            get { return DoubleValue; }
        }

        /// <summary>
        /// The double value
        /// </summary>
        public double DoubleValue
        {
            get { return m_dDoubleValue; }
            set
            {
                double oldValue = m_dDoubleValue;
                // Uses the helper's default tolerance, so very small changes raise no event and
                // leave the stored value unchanged.
                if (!IFWMathHelper.Equal(m_dDoubleValue, value))
                {
                    m_dDoubleValue = value;
                    NotifyPropertyChanged("DoubleValue");
                    RaiseValueChanged(oldValue, DoubleValue);
                }
            }
        }
    }
}
