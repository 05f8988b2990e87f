using System;
using System.Globalization;

namespace SellaNex.Maths
{
    /// <summary>
    /// Number helpers: comparison of doubles with a tolerance, validity tests and conversions.
    /// </summary>
    public static class IFWMathHelper
    {
        /// <summary>
        /// Tolerance used by <see cref="Equal(double, double)"/>.
        /// </summary>
        private const double c_dDefaultTolerance = 0.000001;

        /// <summary>
        /// Tells whether two doubles are equal within the default tolerance. Two NaN are equal.
        /// </summary>
        public static bool Equal(this double dValue1, double dValue2)
        {
            return Equal(dValue1, dValue2, c_dDefaultTolerance);
        }

        /// <summary>
        /// Tells whether two doubles are equal within the given tolerance. Two NaN are equal, and
        /// infinities are equal only to the same infinity.
        /// </summary>
        public static bool Equal(this double dValue1, double dValue2, double dTolerance)
        {
            if (dValue1 == dValue2)
                return true;

            if (double.IsNaN(dValue1) || double.IsNaN(dValue2))
                return double.IsNaN(dValue1) && double.IsNaN(dValue2);

            return Math.Abs(dValue1 - dValue2) <= dTolerance;
        }

        /// <summary>
        /// Tells whether the value is a number, neither NaN nor infinite.
        /// </summary>
        public static bool IsValidNumeric(this double dValue)
        {
            return !double.IsNaN(dValue) && !double.IsInfinity(dValue);
        }

        /// <summary>
        /// Tells whether the value is a valid number greater than zero.
        /// </summary>
        public static bool IsPositiveNumeric(this double dValue)
        {
            return IsValidNumeric(dValue) && dValue > 0;
        }

        /// <summary>
        /// Gives the number of decimals of the value, as written with up to 15 significant digits
        /// in the invariant culture: 0.25 gives 2, 3 gives 0.
        /// </summary>
        public static int GetPrecision(double dValue)
        {
            if (!IsValidNumeric(dValue))
                return 0;

            string strValue = dValue.ToString("R", CultureInfo.InvariantCulture);
            int iExponent = 0;
            int iExponentIndex = strValue.IndexOfAny(new[] { 'E', 'e' });
            if (iExponentIndex >= 0)
            {
                iExponent = int.Parse(strValue.Substring(iExponentIndex + 1), CultureInfo.InvariantCulture);
                strValue = strValue.Substring(0, iExponentIndex);
            }

            int iSeparatorIndex = strValue.IndexOf('.');
            int iDecimals = iSeparatorIndex < 0 ? 0 : strValue.Length - iSeparatorIndex - 1;

            return Math.Max(0, iDecimals - iExponent);
        }

        /// <summary>
        /// Tells whether the value is of an integral type, or a floating point value without
        /// fractional part (so 3.0 counts both as a float and as an integer).
        /// </summary>
        public static bool IsInteger(object refValue)
        {
            if (refValue is sbyte || refValue is byte || refValue is short || refValue is ushort ||
                refValue is int || refValue is uint || refValue is long || refValue is ulong)
                return true;

            if (IsFloat(refValue))
            {
                double dValue = Convert.ToDouble(refValue, CultureInfo.InvariantCulture);
                return IsValidNumeric(dValue) && Math.Floor(dValue) == dValue;
            }

            return false;
        }

        /// <summary>
        /// Tells whether the value is of a floating point type.
        /// </summary>
        public static bool IsFloat(object refValue)
        {
            return refValue is float || refValue is double || refValue is decimal;
        }

        /// <summary>
        /// Converts a value to a double. Text is parsed with the given culture (the current one
        /// when null) and styles; other values go through <see cref="Convert.ToDouble(object, IFormatProvider)"/>.
        /// </summary>
        /// <returns>true when the conversion succeeded; otherwise false, with NaN in the result.</returns>
        public static bool TryConvertToDouble(object refValue, out double dResult, IFormatProvider refProvider = null,
            NumberStyles eStyles = NumberStyles.Float | NumberStyles.AllowThousands)
        {
            dResult = double.NaN;

            if (refValue == null)
                return false;

            if (refProvider == null)
                refProvider = CultureInfo.CurrentCulture;

            if (refValue is string)
                return TryParse((string)refValue, eStyles, refProvider, out dResult);

            if (refValue is IConvertible)
            {
                try
                {
                    dResult = Convert.ToDouble(refValue, refProvider);
                    return true;
                }
                catch (Exception)
                {
                    dResult = double.NaN;
                    return false;
                }
            }

            return TryParse(refValue.ToString(), eStyles, refProvider, out dResult);
        }

        /// <summary>
        /// Parses the text, leaving NaN in the result when it is not a number.
        /// </summary>
        private static bool TryParse(string strValue, NumberStyles eStyles, IFormatProvider refProvider, out double dResult)
        {
            if (double.TryParse(strValue, eStyles, refProvider, out dResult))
                return true;

            dResult = double.NaN;
            return false;
        }
    }
}
