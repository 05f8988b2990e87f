/*
 * Translates between the framework's selection-mode enum and WPF's SelectionMode for bindings,
 * with one case per mode (Single, Multiple, Extended) in each direction. Input may be the enum
 * value or its name as a string; targetType, parameter and culture are not used, and Single is the
 * fallback both ways.
 */
using SellaNex.Common;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace SellaNex.Assets.Collections.Converters
{
    /// <summary>
    /// Convert a IFWSelectionMode into a WPF equivalent
    /// </summary>
    public class IFWSelectionModeToWPFConverter : IValueConverter
    {
        #region IFWSelectionModeToWPFConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IFWSelectionMode selectionMode;

            // A string is parsed case-sensitively; on failure selectionMode is left at
            // IFWSelectionMode's zero value and still goes through the switch, while null or any
            // other type returns Single at once. For example "Extended" yields
            // SelectionMode.Extended.
            if (value is string)
                Enum.TryParse(value as string, out selectionMode);
            else if (value is IFWSelectionMode)
                selectionMode = (IFWSelectionMode)value;
            else return SelectionMode.Single;

            switch (selectionMode)
            {
                case IFWSelectionMode.Single:
                    return SelectionMode.Single;
                case IFWSelectionMode.Multiple:
                    return SelectionMode.Multiple;
                case IFWSelectionMode.Extended:
                    return SelectionMode.Extended;
                default:
                    return SelectionMode.Single;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unknown values map back to Single.
            SelectionMode selectionMode;

            // Same parse rules as Convert, in reverse; because WPF's SelectionMode has Single as
            // its zero value, an unparsable string ends up as IFWSelectionMode.Single.
            if (value is string)
                Enum.TryParse(value as string, out selectionMode);
            else if (value is SelectionMode)
                selectionMode = (SelectionMode)value;
            else return IFWSelectionMode.Single;

            switch (selectionMode)
            {
                case SelectionMode.Single:
                    return IFWSelectionMode.Single;
                case SelectionMode.Multiple:
                    return IFWSelectionMode.Multiple;
                case SelectionMode.Extended:
                    return IFWSelectionMode.Extended;
                default:
                    return IFWSelectionMode.Single;
            }
        }

        #endregion IFWSelectionModeToWPFConverter Members
    }
}
