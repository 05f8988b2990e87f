using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace SellaNex.Converters
{
    /// <summary>
    /// Convert an IFWFlowDirection to a FlowDirection
    /// </summary>
    [ValueConversion(typeof(Common.IFWFlowDirection), typeof(System.Windows.FlowDirection))]
    public class IFWFlowDirectionConverter : IValueConverter
    {
        /// <summary>
        /// Convert an IFWFlowDirection or its name to a FlowDirection
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // LeftToRight is the default for null, unrecognised types and unparsable strings.
            Common.IFWFlowDirection direction = Common.IFWFlowDirection.LeftToRight;
            if (value is String)
            {
                // Parsing is case-sensitive, and a failed TryParse resets direction to the enum's
                // default value, not to the value set above.
                Enum.TryParse((String)value, out direction);
            }
            else if (value is Common.IFWFlowDirection)
            {
                direction = (Common.IFWFlowDirection)value;
            }

            switch (direction)
            {
                case Common.IFWFlowDirection.RightToLeft:
                    return FlowDirection.RightToLeft;
                // The vertical directions have no WPF equivalent, so they fall back to
                // LeftToRight.
                case Common.IFWFlowDirection.LeftToRight:
                default:
                    return FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings in data template cannot be initialized, no TwoWay action used for the moment
            throw new System.NotImplementedException("IFWFlowDirectionConverter::ConvertBack : the method or operation is not implemented.");
        }
    }
}
