namespace SellaNex.Composer.View.Converters
{
    #region Usings

    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Attributes;
    using SystemCore;

    #endregion

    /// <summary>
    /// One-way converter: an enum value with a display-name attribute becomes that name; any other
    /// value passes through unchanged.
    /// </summary>
    public class EnumToDisplayNameConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Enum)
            {
                var attribute = IFWReflection.GetEnumAttribute<IFWEnumDisplayNameAttribute>(value as Enum);

                if (attribute != null)
                    return attribute.DisplayName;
            }

            // Returning the input lets bindings fall back to the value's own ToString.
            return value;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
