/*
 * Holds a latitude in decimal degrees, clamped to -90..90 on construction, and builds one from
 * text. TryParse tries these forms in order: a plain number (read as E6 when it is outside the
 * range), a degrees-minutes-seconds form carrying a sign or an N/S letter, a decimal form with a
 * fractional part, and an integer E6 pair. It uses the patterns shared in IFWMapCoordinates. The
 * IConvertible members expose the value as a double or as an E6 integer, and equality compares
 * values through IFWMathHelper.Equal rather than by reference.
 */
namespace SellaNex.Common
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    using SellaNex.Helpers;
    using SellaNex.Maths;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;

    /// <summary>
    /// Conversions made through TypeDescriptor for this type go to IFWLatitudeTypeConverter.
    /// </summary>
    [TypeConverter(typeof(IFWLatitudeTypeConverter))]
    public class IFWLatitude : IConvertible
    {
        #region Public Properties

        /// <summary>
        /// Decimal degrees. Only the constructor clamps this value; a subclass writing through the
        /// protected setter skips that range.
        /// </summary>
        public double Value { get; protected set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWLatitude" /> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public IFWLatitude(double value = 0.0)
        {
            // Clamps rather than rejects: 95 becomes 90 and -120 becomes -90, so a constructed
            // value lies within -90..90.
            this.Value = Math.Min(Math.Max(value, -90.0), 90.0);
        }

        #endregion

        /// <summary>
        /// Scales to millionths of a degree and truncates toward zero: 45.5 gives 45500000 and
        /// -12.25 gives -12250000. At ±90 the result is ±90000000, which still fits in an int.
        /// </summary>
        public long GetE6Value()
        {
            return (long)(this.Value * 1e6);
        }

        #region Implementation of IConvertible

        public TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        /// <summary>
        /// Conversions with no meaning for a latitude return a fixed default and ignore the
        /// provider. Only the integer, floating, decimal and string conversions use Value.
        /// </summary>
        public bool ToBoolean(IFormatProvider provider)
        {
            return false;
        }

        public char ToChar(IFormatProvider provider)
        {
            return (char)0;
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return 0;
        }

        public byte ToByte(IFormatProvider provider)
        {
            return 0;
        }

        public short ToInt16(IFormatProvider provider)
        {
            return 0;
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return 0;
        }

        /// <summary>
        /// Integer conversions return the E6 form, not whole degrees: 45.5 converts to 45500000.
        /// </summary>
        public int ToInt32(IFormatProvider provider)
        {
            return ((int)GetE6Value());
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return ((uint)GetE6Value());
        }

        public long ToInt64(IFormatProvider provider)
        {
            return GetE6Value();
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return ((uint)GetE6Value());
        }

        /// <summary>
        /// Floating conversions return the degrees themselves.
        /// </summary>
        public float ToSingle(IFormatProvider provider)
        {
            return (float)Value;
        }

        public double ToDouble(IFormatProvider provider)
        {
            return Value;
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return new decimal(this.Value);
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return new DateTime();
        }

        /// <summary>
        /// Formats with the caller's provider, unlike ToString(), which uses the invariant culture.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return this.Value.ToString(provider);
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return null;
        }

        /// <summary>
        /// Tries to extract the Latitude from a string value,
        /// using available conversions and prefixes.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <param name="latitude">Result: the Latitude.</param>
        /// <returns>true if Latitude was extracted, false otherwise</returns>
        public static bool TryParse(string value, out IFWLatitude latitude)
        {
            // Any exception thrown while parsing is caught below and logged, and the call then
            // returns false with a zero latitude.
            try
            {
                double dValue = double.NaN;
                // Step one reads the whole string as a plain number, trying the invariant culture
                // first and then the current culture. The styles allow only surrounding spaces, a
                // leading sign and a decimal point.
                if (!IFWMathHelper.TryConvertToDouble(value, out dValue, CultureInfo.InvariantCulture, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint))
                {
                    IFWMathHelper.TryConvertToDouble(value, out dValue, CultureInfo.CurrentCulture, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint);
                }
                // IsValidNumeric decides whether step one produced a usable number. If it did not,
                // the text moves on to the pattern-based forms.
                if (IFWMathHelper.IsValidNumeric(dValue))
                {
                    // A number outside -90..90 is taken as millionths of a degree: "48856600"
                    // gives 48.8566. A result still beyond ±90 after scaling is clamped by the
                    // constructor.
                    if (dValue < -90.0 || dValue > 90.0)
                    {
                        Debug.WriteLine("E6 latitude value given: '" + value + "'. Converting to decimal format");
                        latitude = new IFWLatitude(dValue / 1e6);
                        return true;
                    }
                    latitude = new IFWLatitude(dValue);
                    return true;
                }

                // In the DMS search, a single match is used as it is. Several matches mean the
                // text may hold a latitude-longitude pair, so the pair pattern is applied and its
                // latitude part is matched again. If several pairs qualify, the last successful
                // one wins because the loop keeps overwriting match.
                MatchCollection matches = IFWMapCoordinates.DMSCoordinatesRegex.Matches(value);
                Match match = null;
                if (1 == matches.Count)
                {
                    match = matches[0];
                }
                else if (matches.Count > 1)
                {
                    matches = IFWMapCoordinates.FullCoordinatesDMSRegex.Matches(value);
                    foreach (Match coordinatesMatch in matches)
                    {
                        if (coordinatesMatch.Success)
                        {
                            Match latMatch = IFWMapCoordinates.DMSCoordinatesRegex.Match(coordinatesMatch.Groups["latitude"].Value);
                            if (latMatch.Success)
                            {
                                match = latMatch;
                            }
                        }
                    }
                }

                // Try DMS format first.
                if (match != null && match.Success)
                {
                    var sign = match.Groups["sign"].Value;
                    // Looks, ignoring case, for an N or S letter next to the matched text, either
                    // before it or after it, with no other word character touching it. For
                    // example, in N 48°51'24" the N is found before the number.
                    var directionMatch = Regex.Match(value,@"((?<!\w)(?<before>[NS])\s*" + Regex.Escape(match.Value) + @")|(" + Regex.Escape(match.Value) + @"\s*(?<after>[NS])(?!\w))", System.Text.RegularExpressions.RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    // The DMS result is used only when the text carries a sign or an N/S letter.
                    // An unmarked pair such as "48.8566, 2.3522" skips this branch and is read by
                    // the decimal form below.
                    if (!(String.IsNullOrWhiteSpace(sign) && !directionMatch.Success))
                    {
                        // Parse degrees
                        var strDegrees = match.Groups["degrees"].Value.Replace(',', '.');
                        double doubleDegrees = 0.0;
                        // Degrees are read after a comma separator is turned into a dot, with the
                        // invariant culture tried first. If neither culture can read them, the DMS
                        // branch is dropped and decimal parsing is tried.
                        if (IFWMathHelper.TryConvertToDouble(strDegrees, out doubleDegrees, CultureInfo.InvariantCulture, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint) || IFWMathHelper.TryConvertToDouble(strDegrees, out doubleDegrees, CultureInfo.CurrentCulture, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint))
                        {
                            double doubleValue = doubleDegrees;
                            double totalSeconds = 0.0;

                            // Append minutes
                            double tmpMinutes = 0.0;
                            var strMinutes = match.Groups["minutes"].Value.Replace(',', '.');
                            if (IFWMathHelper.TryConvertToDouble(strMinutes, out tmpMinutes, CultureInfo.InvariantCulture, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint) || IFWMathHelper.TryConvertToDouble(strMinutes, out tmpMinutes, CultureInfo.CurrentCulture, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint))
                            {
                                totalSeconds = tmpMinutes * 60.0;
                            }

                            // Append seconds
                            double tmpSeconds = 0.0;
                            var strSeconds = match.Groups["seconds"].Value.Replace(',', '.');
                            if (IFWMathHelper.TryConvertToDouble(strSeconds, out tmpSeconds, CultureInfo.InvariantCulture, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint) || IFWMathHelper.TryConvertToDouble(strSeconds, out tmpSeconds, CultureInfo.CurrentCulture, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint))
                            {
                                totalSeconds += tmpSeconds;
                            }

                            // Worked example: 48°51'24" gives 48 + (51×60 + 24)/3600 =
                            // 48.856666..., which is rounded to six decimals as 48.856667.
                            doubleValue += totalSeconds / 3600.0;
                            doubleValue = Math.Round(doubleValue, 6);

                            // An explicit sign takes precedence over a letter, and a letter before
                            // the number takes precedence over one after it.
                            var strDirection = sign;
                            if (string.IsNullOrWhiteSpace(strDirection))
                            {
                                strDirection = directionMatch.Groups["before"].Value;
                                if (string.IsNullOrWhiteSpace(strDirection))
                                {
                                    strDirection = directionMatch.Groups["after"].Value;
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(strDirection))
                            {
                                strDirection = strDirection.ToUpperInvariant();
                                // A + or N keeps the value positive, and a - or S negates it. Any
                                // other direction is logged, and the call returns false with a
                                // zero latitude without trying the remaining forms.
                                switch (strDirection)
                                {
                                    case "N":
                                    case "+":
                                        latitude = new IFWLatitude(doubleValue);
                                        return true;
                                    case "S":
                                    case "-":
                                        latitude = new IFWLatitude(-doubleValue);
                                        return true;
                                    default:
                                        IFWLoggerHelper.WriteErrorEntry(null, "Invalide cardinal point for latitude parsing '" + strDirection + "'. Value='" + value + "'.", IFWLogPriority.Medium);
                                        latitude = new IFWLatitude(0.0);
                                        return false;
                                }
                            }
                        }
                    }
                }

                // If DMS_Format not successful try decimal format
                matches = IFWMapCoordinates.DecimalCoordinatesRegex.Matches(value);
                // The decimal search mirrors the DMS selection: one match is used directly, and
                // several go through the pair pattern and its latitude part. This pattern needs a
                // fractional part, so "48,8566" or "-12.5°" match but a whole number does not.
                if (1 == matches.Count)
                {
                    match = matches[0];
                }
                else if (matches.Count > 1)
                {
                    matches = IFWMapCoordinates.FullCoordinatesDecimalRegex.Matches(value);
                    foreach (Match coordinatesMatch in matches)
                    {
                        if (coordinatesMatch.Success)
                        {
                            Match latMatch = IFWMapCoordinates.DecimalCoordinatesRegex.Match(coordinatesMatch.Groups["latitude"].Value);
                            if (latMatch.Success)
                            {
                                match = latMatch;
                            }
                        }
                    }
                }
                {
                    if (match != null && match.Success)
                    {
                        // The comma is turned into a dot so both separators read the same. Values
                        // outside -90..90 are rejected here rather than clamped.
                        var strDecimal = match.Groups["decimal"].Value.Replace(',', '.');
                        double dResult;
                        if (IFWMathHelper.TryConvertToDouble(strDecimal, out dResult, CultureInfo.InvariantCulture, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint) || IFWMathHelper.TryConvertToDouble(strDecimal, out dResult, CultureInfo.CurrentCulture, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint))
                        {
                            if (dResult >= -90 && dResult <= 90)
                            {
                                latitude = new IFWLatitude(dResult);
                                return true;
                            }
                        }
                    }
                }
                // Last resort: a pair of 6-to-9-digit integers such as "48856600 2352200". The
                // latitude half is parsed recursively, where step one reads it as E6 and scales it
                // to 48.8566.
                matches = IFWMapCoordinates.FullCoordinatesE6Regex.Matches(value);
                foreach (Match coordinatesMatch in matches)
                {
                    if (coordinatesMatch.Success && TryParse(coordinatesMatch.Groups["latitude"].Value, out latitude))
                    {
                        return true;
                    }
                }
            }
            catch (Exception parseEx)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Error while parsing longitude '" + value + "'.", parseEx, IFWLogPriority.Medium);
            }
            // no conversion succeeded
            latitude = new IFWLatitude(0.0);

            // Each failing path returns false with latitude 0, so callers must check the return
            // value to tell a failed parse from an input of zero.
            return false;
        }

        #endregion

        #region Overrides of Object

        public override string ToString()
        {
            // The invariant culture keeps the text independent of machine settings: 48.5 is
            // written as "48.5", never "48,5".
            return this.Value.ToString(CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            // Null and objects that are not latitudes both compare unequal, since the cast yields
            // null for them.
            return Equals(obj as IFWLatitude);
        }

        public bool Equals(IFWLatitude other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Values are compared through IFWMathHelper.Equal rather than with ==.
            return IFWMathHelper.Equal(other.Value, this.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        #endregion
    }
}
