/*
 * Convert stores the last Rect it receives in a field. ConvertBack rebuilds a Rect by putting the
 * edited component into that stored copy, so each ConvertBack depends on an earlier Convert on the
 * same instance.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SellaNex.Converters
{
    /// <summary>
    /// Converter from Rect to Double
    /// Converter can be configured with a parameter to set property of rect returned: i.e "0" return rect.X, "1" return rect.Y etc
    /// </summary>
    public class IFWRectToDoubleConverter : IValueConverter
    {
        /// <summary>
        /// Holds the default zero Rect until the first Convert, so a ConvertBack before that fills
        /// the other three components with 0.
        /// </summary>
        private Rect m_rctValue;
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Rect rct = (Rect)value;
            m_rctValue = rct;

            // The parameter must be a string holding an integer; null or non-numeric text makes
            // Int32.Parse throw.
            int paramPosition = Int32.Parse((string)parameter);
            if (paramPosition >= 0 && paramPosition < 4)
            {
                switch (paramPosition)
                {
                    case 0: return rct.X;
                    case 1: return rct.Y;
                    case 2: return rct.Width;
                    case 3: return rct.Height;
                    default: break;
                }
            }
            // Positions outside 0 to 3, such as "4" or "-1", are logged and return null.
            Console.WriteLine("IFWRectToDoubleConverter::Convert: wrong parameter type");
            return null;
         }

        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            double doubleValue = (double)value;
            int paramPosition = Int32.Parse((string)parameter);

            if (paramPosition >= 0 && paramPosition < 4)
            {
                switch (paramPosition)
                {
                    // For example, after Convert saw (10, 20, 30, 40), ConvertBack of 50 with
                    // parameter "2" returns (10, 20, 50, 40).
                    case 0: return new Rect(doubleValue, m_rctValue.Y, m_rctValue.Width, m_rctValue.Height);
                    case 1: return new Rect(m_rctValue.X, doubleValue, m_rctValue.Width, m_rctValue.Height);
                    case 2: return new Rect(m_rctValue.X, m_rctValue.Y, doubleValue, m_rctValue.Height);
                    case 3: return new Rect(m_rctValue.X, m_rctValue.Y, m_rctValue.Width, doubleValue);
                    default: break;
                }
            }
            Console.WriteLine("IFWRectToDoubleConverter::ConvertBack: wrong parameter type");
            return null;
        }

        #endregion
    }
}
