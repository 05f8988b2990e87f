using System;
using System.Windows;
using System.Windows.Data;

using SellaNex.Controls.Common.Enums;

namespace SellaNex.Controls.Common.Converters
{
    /// <Doc>
    /// -EN:Converter that allows/(don't) display a button according to user's defined Keyboard type.
    /// -FR:Convertisseur qui permet d'afficher/(ne pas afficher) un bouton en fonction du type de clavier de l'utilisateur.
    /// </Doc> 
    public class IFWKeyboardTypeToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <Doc>
        /// -EN: Converts the value (KeyboardType) to a boolean value.
        /// -FR: Convertit la valeur (KeyboardType) en valeur booléenne.    
        /// </Doc>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visible by default: a value of the wrong type, a null or unknown parameter leave the
            // key shown.
            bool bDisplay = true;

            if (value is IFWKeyboardType)
            {
                IFWKeyboardType oKeyboardType = (IFWKeyboardType)value;
                string strKeyboardType = parameter as string;

                if (strKeyboardType != null)
                {
                    // The parameter is compared in lower case, so "Numeric" and "NUMERIC" both
                    // match.
                    switch (strKeyboardType.ToLowerInvariant())
                    {
                        case "numeric":
                            // Numeric keys show only for AlphaNumeric or NumericOnly; any other
                            // keyboard type hides them.
                            bDisplay = oKeyboardType != IFWKeyboardType.AlphaNumeric && oKeyboardType != IFWKeyboardType.NumericOnly ? false : true;
                            break;
                        case "alpha":
                            // Alpha keys show only for AlphaNumeric or AlphaOnly.
                            bDisplay = oKeyboardType == IFWKeyboardType.AlphaNumeric || oKeyboardType == IFWKeyboardType.AlphaOnly ? true : false;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                return bDisplay;
            }

            return bDisplay;
        }

        /// <Doc>
        /// -EN: [NOT USED] Converts a value back.
        /// -FR: [NON UTILISE] Converti une valeur en arrière.
        /// </Doc>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way bindings only; a TwoWay binding using this converter throws on write-back.
            throw new NotImplementedException();
        }
        #endregion
    }
}
