/*
 * Adds a fixed Offset to an int in Convert and subtracts it in ConvertBack, so a round trip
 * returns the original; with Offset 1, 0 displays as 1 and 1 converts back to 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SellaNex.Assets.Medias.Converters
{
    /// <summary>
    /// Offset integer values
    /// </summary>
    public class IFWIntOffsetConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the offset
        /// </summary>
        public int Offset { get; set; }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Only boxed Int32 values qualify, so long, string or null give null; int.MaxValue
            // plus a positive Offset wraps in the default unchecked context.
            if (value is Int32)
                return (Int32)value + Offset;
            else return null;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value is Int32)
                return (Int32)value - Offset;
            else return null;
        }
    }
}
