/*
 * WPF validation rule that fails only when the input converts to a negative number, and then
 * reports ErrorMessage; input that doesn't convert passes.
 */
using System.Windows.Controls;
using System.Globalization;
using SellaNex.Maths;

namespace SellaNex.Composer.Controls
{
    public class PositiveValuesValidationRule : ValidationRule
    {
        private string _errorMessage;

        public string ErrorMessage
        {
            get { return this._errorMessage; }
            set { this._errorMessage = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            // Null becomes an empty string, so ToString is never called on null.
            string strValue = (value ?? string.Empty).ToString();
            double dblValue;

            bool isDbl = IFWMathHelper.TryConvertToDouble(strValue, out dblValue, CultureInfo.InvariantCulture, NumberStyles.Any);
            
            // Text that doesn't convert is accepted, and zero passes, so "-1" fails but "0"
            // passes.
            if (isDbl && dblValue < 0)
            {
                result = new ValidationResult(false, this._errorMessage);
            }

            return result;
        }
    }
}
