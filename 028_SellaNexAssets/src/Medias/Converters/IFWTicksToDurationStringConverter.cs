using System;
using System.Globalization;
using System.Windows.Data;

namespace SellaNex.Assets.Medias.Converters
{
    /// <summary>
    /// Convert ticks into a more readable remaining time (HH:mm:ss format)
    /// </summary>
    public class IFWTicksToDurationStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert double ticks value into a more readable remaining time (HH:mm:ss format)
        /// </summary>
        /// <returns>Representative string</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double is accepted; long or TimeSpan values show the "--:--"
            // placeholder.
            if (value != null && value is double)
            {
                double ticks = (double)value;

                // Truncates fractional ticks. A double beyond the long range does not convert to a
                // meaningful value.
                long ticksAsLong = (long)ticks;

                TimeSpan ts = TimeSpan.FromTicks(ticksAsLong);

                // Uses TotalHours so durations over a day keep counting up, for example 26:00:05.
                // Hours are omitted when zero, giving 04:05.
                int hour = (int)ts.TotalHours;
                int minute = ts.Minutes;
                int seconds = ts.Seconds;

                string resultString = string.Format("{0}{1}{2}", hour > 0 ? string.Format("{0:00}:", hour) : string.Empty,
                    string.Format("{0:00}:", minute),
                    string.Format("{0:00}", seconds));


                return resultString;
            }

            return "--:--";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
