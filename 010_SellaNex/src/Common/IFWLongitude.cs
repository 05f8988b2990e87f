/*
 * Holds a longitude in degrees, clamped to [-180, 180], and turns free-form text into one.
 * TryParse tries several formats in turn: a plain number, then a degrees-minutes-seconds form that
 * needs a sign or an E/W letter, then a decimal coordinate form, and last an E6 coordinate pair
 * whose longitude part is parsed again recursively. Patterns come from IFWMapCoordinates, and
 * numbers are read through IFWMathHelper with invariant culture first and current culture as a
 * fallback. The IConvertible members return the degrees for floating types and the E6 integer
 * form, degrees times one million, for 32- and 64-bit integer types.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Common
{
    /// <summary>
    /// Value can only be set from this class or derived types, so outside code sees an instance as
    /// fixed once constructed.
    /// </summary>
    [TypeConverter(typeof(IFWLongitudeTypeConverter))]
    public class IFWLongitude : IConvertible
    {
        public double Value { get; protected set; }

        public IFWLongitude(double value = 0)
        {
            // Out-of-range input is clamped, not rejected: 200 becomes 180 and -181.5 becomes
            // -180.
            Value = Math.Min(Math.Max(value, -180), 180);
        }

        public long GetE6Value()
        {
            // The cast truncates toward zero, so 2.3522219 gives 2352221.9 and then 2352221, and
            // -0.1234567 gives -123456.
            return (long) (Value*1000000);
        }

        #region IConvertible implementation

        public TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        /// <summary>
        /// The boolean, char and 8/16-bit integer conversions return fixed defaults whatever Value
        /// holds.
        /// </summary>
        public bool ToBoolean(IFormatProvider provider)
        {
            return false;
        }

        public char ToChar(IFormatProvider provider)
        {
            return '\0';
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

        public int ToInt32(IFormatProvider provider)
        {
            // After clamping, the E6 value is at most 180000000 in magnitude, which fits in an
            // int.
            return (int) GetE6Value();
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return (uint) GetE6Value();
        }

        public long ToInt64(IFormatProvider provider)
        {
            return GetE6Value();
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return (uint) GetE6Value();
        }

        public float ToSingle(IFormatProvider provider)
        {
            return (float) Value;
        }

        public double ToDouble(IFormatProvider provider)
        {
            return Value;
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return (decimal) Value;
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return default(DateTime);
        }

        public string ToString(IFormatProvider provider)
        {
            // This uses the provider's number format, while the parameterless ToString always uses
            // invariant culture.
            return Value.ToString(provider);
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return null;
        }

        #endregion


        /// <summary>
        ///     Tries to parse the specified longitude.
        /// </summary>
        /// <param name="value">The longitude.</param>
        /// <param name="longitude">The parsed longitude</param>
        /// <returns>False if the text could not be parsed</returns>
        public static bool TryParse(string value, out IFWLongitude longitude)
        {
            try
            {
                const NumberStyles signedDecimalStyles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                                         NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
                const NumberStyles unsignedDecimalStyles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                                           NumberStyles.AllowDecimalPoint;

                // simple decimal
                double val;
                // Invariant culture is tried first so that "2.35" is read with a dot. Current
                // culture is the fallback for locale-formatted text, and IsValidNumeric below
                // decides whether either attempt produced a usable number.
                if (!IFWMathHelper.TryConvertToDouble(value, out val, CultureInfo.InvariantCulture, signedDecimalStyles))
                {
                    IFWMathHelper.TryConvertToDouble(value, out val, CultureInfo.CurrentCulture, signedDecimalStyles);
                }

                if (IFWMathHelper.IsValidNumeric(val))
                {
                    // A number outside ±180 is taken as an E6 integer, so 2352222 becomes
                    // 2.352222. Larger inputs still end up clamped to ±180 by the constructor.
                    if (val < -180 || val > 180)
                    {
                        longitude = new IFWLongitude(val/1000000);
                    }
                    else
                    {
                        longitude = new IFWLongitude(val);
                    }
                    return true;
                }

                // DMS  (check full coordinates to get last coordinate found in case of misssing grouping)
                var matches = IFWMapCoordinates.DMSCoordinatesRegex.Matches(value);
                // match stays null when the DMS pattern finds nothing, which skips the whole DMS
                // block.
                Match match = null;
                if (matches.Count == 1)
                {
                    match = matches[0];
                }
                else if (matches.Count > 1)
                {
                    // With more than one DMS hit, the text is read again as full
                    // latitude/longitude pairs. Each later pair overwrites match, so the longitude
                    // of the last matching pair is used.
                    matches = IFWMapCoordinates.FullCoordinatesDMSRegex.Matches(value);
                    foreach (Match m in matches)
                    {
                        if (m.Success)
                        {
                            var longMatch = IFWMapCoordinates.DMSCoordinatesRegex.Match(m.Groups["longitude"].Value);
                            if (longMatch.Success)
                            {
                                match = longMatch;
                            }
                        }
                    }
                }

                if (match != null && match.Success)
                {
                    string sign = match.Groups["sign"].Value;
                    // This pattern looks for an E or W letter just before or just after the
                    // matched text, not joined to other word characters. Regex.Escape keeps degree
                    // and minute symbols literal, and IgnoreCase accepts "e" and "w".
                    Match cardinalPoint = Regex.Match(value,
                        "((?<!\\w)(?<before>[WE])\\s*" + Regex.Escape(match.Value) + ")|(" + Regex.Escape(match.Value) +
                        "\\s*(?<after>[WE])(?!\\w))", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

                    // A DMS match with neither a sign nor a cardinal letter is not accepted here.
                    // Parsing then falls through to the decimal formats.
                    if (!String.IsNullOrWhiteSpace(sign) || cardinalPoint.Success)
                    {
                        // The comma is swapped for a dot so that "2,5" parses as 2.5 under
                        // invariant culture. Unsigned styles are used because the sign was
                        // captured in its own group.
                        string degree = match.Groups["degrees"].Value.Replace(',', '.');
                        double db;
                        if (
                            IFWMathHelper.TryConvertToDouble(degree, out db, CultureInfo.InvariantCulture,
                                unsignedDecimalStyles) ||
                            IFWMathHelper.TryConvertToDouble(degree, out db, CultureInfo.CurrentCulture,
                                unsignedDecimalStyles))
                        {
                            double result = db;
                            double totalSeconds = 0;
                            string min = match.Groups["minutes"].Value.Replace(',', '.');
                            if (
                                IFWMathHelper.TryConvertToDouble(min, out db, CultureInfo.InvariantCulture,
                                unsignedDecimalStyles) ||
                                IFWMathHelper.TryConvertToDouble(min, out db, CultureInfo.CurrentCulture,
                                unsignedDecimalStyles))
                            {
                                // Minutes and seconds are summed as seconds. For 2°21'07.99",
                                // totalSeconds is 21*60 + 7.99 = 1267.99.
                                totalSeconds += (db*60);
                            }

                            string sec = match.Groups["seconds"].Value.Replace(',', '.');
                            if (
                                IFWMathHelper.TryConvertToDouble(sec, out db, CultureInfo.InvariantCulture,
                                unsignedDecimalStyles) ||
                                IFWMathHelper.TryConvertToDouble(sec, out db, CultureInfo.CurrentCulture,
                                unsignedDecimalStyles))
                            {
                                totalSeconds += db;
                            }

                            // Continuing the example, 1267.99/3600 is about 0.352219, so result
                            // becomes 2.352219 after rounding to six decimals, which matches E6
                            // precision.
                            result += (totalSeconds/3600);
                            result = Math.Round(result, 6);

                            // An explicit sign wins over a letter, and a letter before the value
                            // wins over one after it.
                            var cardinalStr = sign;
                            if (String.IsNullOrWhiteSpace(cardinalStr))
                            {
                                cardinalStr = cardinalPoint.Groups["before"].Value;
                                if (String.IsNullOrWhiteSpace(cardinalStr))
                                {
                                    cardinalStr = cardinalPoint.Groups["after"].Value;
                                }
                            }

                            if (!String.IsNullOrWhiteSpace(cardinalStr))
                            {
                                // Upper-casing lets a lower-case letter reach the "E" and "W"
                                // cases.
                                cardinalStr = cardinalStr.ToUpperInvariant();
                                switch (cardinalStr)
                                {
                                    case "E":
                                    case "+":
                                        longitude = new IFWLongitude(result);
                                        return true;
                                    case "W":
                                    case "-":
                                        longitude = new IFWLongitude(-result);
                                        return true;
                                    default:
                                        // Any other string is logged and ends the parse as a
                                        // failure with a zero longitude, without trying the later
                                        // formats.
                                        IFWLoggerHelper.WriteErrorEntry(null, String.Format("Invalide cardinal point for longitude parsing '{0}'. Value='{1}'.", cardinalStr, value), IFWLogPriority.Medium);
                                        longitude = new IFWLongitude();
                                        return false;
                                }
                            }
                        }
                    }
                }

                // Decimal E6 (check full coordinates to get last coordinate found in case of misssing grouping)
                matches = IFWMapCoordinates.DecimalCoordinatesRegex.Matches(value);
                // This uses the same pick-the-last-pair approach as the DMS block, this time with
                // the decimal coordinate patterns.
                if (matches.Count == 1)
                {
                    match = matches[0];
                }
                else if (matches.Count > 1)
                {
                    matches = IFWMapCoordinates.FullCoordinatesDecimalRegex.Matches(value);
                    foreach (Match m in matches)
                    {
                        if (m.Success)
                        {
                            var longMatch = IFWMapCoordinates.DecimalCoordinatesRegex.Match(m.Groups["longitude"].Value);
                            if (longMatch.Success)
                            {
                                match = longMatch;
                            }
                        }
                    }
                }
                if (match != null && match.Success)
                {
                    // The comma becomes a dot here as well. Signed styles are used because a
                    // decimal coordinate carries its own sign.
                    string deg = match.Groups["decimal"].Value.Replace(',', '.');
                    double db;
                    if (
                        IFWMathHelper.TryConvertToDouble(deg, out db, CultureInfo.InvariantCulture,
                            signedDecimalStyles) ||
                        IFWMathHelper.TryConvertToDouble(deg, out db, CultureInfo.CurrentCulture, signedDecimalStyles))
                    {
                        // Unlike the plain-number path, an out-of-range decimal is not
                        // reinterpreted as E6. It is left for the E6 step below.
                        if (db >= -180 && db <= 180)
                        {
                            longitude = new IFWLongitude(db);
                            return true;
                        }
                    }
                }

                // e6 format
                matches = IFWMapCoordinates.FullCoordinatesE6Regex.Matches(value);
                // Each full E6 pair's longitude text goes back through TryParse. There a value
                // beyond ±180 takes the divide-by-one-million path, and the first pair that parses
                // is returned.
                foreach (Match m in matches)
                {
                    if (m.Success && IFWLongitude.TryParse(m.Groups["longitude"].Value, out longitude))
                    {
                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception raised during parsing is logged and turned into a false result.
                IFWLoggerHelper.WriteErrorEntry(null, String.Format("Error while parsing longitude '{0}'.",value), ex, IFWLogPriority.Medium);
            }

            // Every failure path hands back a non-null zero longitude, never null.
            longitude = new IFWLongitude();
            return false;
        }

        public override string ToString()
        {
            // Invariant formatting always writes a dot, so the text reparses through the first
            // step of TryParse.
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IFWLongitude);
        }

        public bool Equals(IFWLongitude other)
        {
            // A null comparand is never equal, and the same instance is equal without comparing
            // values.
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The 1e-10 degree tolerance lets values that differ only by floating-point rounding
            // compare as equal.
            return IFWMathHelper.Equal (other.Value,Value, 1e-10);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
