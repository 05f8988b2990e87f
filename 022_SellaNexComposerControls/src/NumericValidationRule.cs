using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;

namespace SellaNex.Composer.Controls
{
    public class NumericValidationRule : ValidationRule
    {
        /// <summary>
        /// Gets or sets the error message to display when the 
        /// validation fails
        /// </summary>
        private string _errorMessage;

        private bool _AcceptFloating = true;

        public bool AcceptFloating
        {
            get { return _AcceptFloating; }
            set { _AcceptFloating = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        /// <summary>
        /// Validates specified value.
        /// </summary>
        /// <param name="value">Value to validate.</param>
        /// <param name="cultureInfo">
        /// Culture-specific information.
        /// </param>
        /// <returns>
        /// Validation result.
        /// </returns>
        public override ValidationResult Validate(object value,
            CultureInfo cultureInfo)
        {
            // Fails only when the text has a character other than digits, '.' and '-'. Order and
            // count are not checked, and null or empty input passes.
            ValidationResult result = new ValidationResult(true, null);
            string inputString = (value ?? string.Empty).ToString();
            // only accept 0-9, "." and "-"
            Regex GeneralRegex = new Regex("[^0-9.-]+");

            if (GeneralRegex.IsMatch(inputString))
            {
                // The error content is ErrorMessage, which is null unless it has been set.
                result = new ValidationResult(false, this.ErrorMessage);
            }
            return result;
        }
    }
}
