/*
 * Binding validation rule that accepts only strings parsing as an int within the inclusive range
 * Min to Max. Min defaults to 0 and Max to int.MaxValue, so negative numbers fail by default.
 */
using System.Globalization;
using System.Windows.Controls;

namespace SellaNex.Composer.View
{
    public class IntValidationRule : ValidationRule
    {
        private int m_max = int.MaxValue;
        private int m_min;

        #region Public properties

        public int Max
        {
            get
            {
                return m_max;
            }

            set
            {
                m_max = value;
            }
        }

        public int Min
        {
            get
            {
                return m_min;
            }

            set
            {
                m_min = value;
            }
        }

        #endregion

        #region Overridden methods

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int numberValue = 0;

            // Anything that is not a string, null included, fails with the type message rather
            // than the parse message.
            if (value is string)
            {
                // Text such as "3.5", or a number beyond int range, fails here.
                if (!int.TryParse(value as string, out numberValue))
                    return new ValidationResult(false, "Value must be an integer");
            }
            else
            {
                return new ValidationResult(false, "Invalid value type");
            }

            // Bounds are inclusive: with Min 1 and Max 10, "10" passes and "11" fails.
            if (numberValue > Max)
                return new ValidationResult(false, "Value must be lower than " + Max);
            if (numberValue < Min)
                return new ValidationResult(false, "Value must be higher " + Min);

            return new ValidationResult(true, null);
        }

        #endregion
    }
}
