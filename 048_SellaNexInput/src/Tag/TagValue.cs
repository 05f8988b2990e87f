using System;
using System.ComponentModel;
using System.Globalization;

namespace SellaNex.Input.Tag
{
    /// <summary>
    /// Represents the value of a tag recognized by the system.
    /// </summary>
    [TypeConverter(typeof(TagValueConverter))]
    public struct TagValue : IEquatable<TagValue>
    {
        #region Members

        /// <summary>
        /// When isValid is false, value and pattern are ignored by ==, IsSpecific, IsAny and Value.
        /// default(TagValue) has isValid false, so it compares equal to Invalid.
        /// </summary>
        private readonly Int64 value;
        /// <summary>
        /// Any values built by FromString carry value 0, so two "*" values compare equal.
        /// </summary>
        private readonly TagValuePattern pattern;
        private readonly bool isValid;

        /// <summary>
        /// Represents an invalid tag value.
        /// </summary>
        public static readonly TagValue Invalid;

        #endregion

        #region Constructor

        static TagValue()
        {
            // Built through the private constructor, because every other constructor produces a
            // valid value.
            Invalid = new TagValue(false);
        }

        private TagValue(bool isValid)
        {
            this.value = 0;
            this.pattern = TagValuePattern.Specific;
            this.isValid = isValid;
        }

        internal TagValue(Int64 value, TagValuePattern pattern)
        {
            this.value = value;
            this.pattern = pattern;
            this.isValid = true;
        }

        /// <summary>
        /// Creates a tag value with the specified 64-bit integer value.
        /// </summary>
        /// <param name="value">The 64-bit integer value.</param>
        public TagValue(Int64 value)
            : this(value, TagValuePattern.Specific)
        { }

        #endregion

        #region Implicit Casts

        /// <summary>
        /// Defines an implicit conversion of a TagValue to a 64-bit integer.
        /// </summary>
        /// <param name="tagValue">A tag value.</param>
        /// <returns>The 64-bit value of the specified TagValue.</returns>
        public static implicit operator Int64?(TagValue tagValue)
        {
            // Invalid and Any both convert to null, never to 0.
            if (tagValue.isValid && tagValue.IsSpecific)
            {
                return tagValue.Value;
            }
            return null;
        }

        /// <summary>
        /// Defines an implicit conversion of a 64-bit integer to TagValue.
        /// </summary>
        /// <param name="value">A 64-bit integer.</param>
        /// <returns>A TagValue with that value.</returns>
        public static implicit operator TagValue(Int64 value)
        {
            return new TagValue(value);
        }

        /// <summary>
        /// Defines an implicit conversion of a TagValue to a string.
        /// </summary>
        /// <param name="tagValue">A tag value.</param>
        /// <returns>The string with same value.</returns>
        public static implicit operator string(TagValue tagValue)
        {
            return tagValue.ToString();
        }

        /// <summary>
        /// Defines an implicit conversion of a string to TagValue.
        /// </summary>
        /// <param name="value">A string.</param>
        /// <returns>A tag value with the same value or Invalid in case of parsing errors.</returns>
        public static implicit operator TagValue(string value)
        {
            // Never throws. Null, empty or unparsable text yields Invalid, so errors show only as
            // IsSpecific and IsAny both being false.
            try
            {
                return FromString(value);
            }
            catch (Exception)
            { }

            return Invalid;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts a string to TagValue.
        /// </summary>
        /// <param name="value">The string that should be parsable either as 64-bit integer decimal or hexadecimal value, or may describe any value.</param>
        /// <returns>The value extracted from string.</returns>
        public static TagValue FromString(string value)
        {
            // Null or empty input throws ArgumentNullException, and any other unparsable text
            // throws FormatException. The implicit string conversion turns both into Invalid.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            // Only the exact text "*" is a wildcard. " * " goes on to number parsing and fails.
            if (value == "*")
            {
                return new TagValue(0, TagValuePattern.Any);
            }

            Int64 parsedValue;
            // The prefix must come first. Spaces before "0x" send the text to decimal parsing,
            // which fails.
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                // Up to 16 hex digits are read as two's complement: "0xff" gives 255 and
                // "0xffffffffffffffff" gives -1. "0x" alone leaves nothing to parse and ends in
                // FormatException.
                if (Int64.TryParse(value.Substring(2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out parsedValue))
                {
                    return new TagValue(parsedValue);
                }
            }
            else if (Int64.TryParse(value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out parsedValue))
            {
                // Decimal text may have surrounding spaces and a sign. "-5" gives -5, which
                // ToString shows as 0xfffffffffffffffb.
                return new TagValue(parsedValue);
            }

            throw new FormatException();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Compares two TagValue for equality.
        /// </summary>
        /// <param name="left">Value to compare with right.</param>
        /// <param name="right">Value to compare with left.</param>
        /// <returns>True if and only if two specified values are equal in the same manner - either both are invalid, or both represent some specific value and are equal.</returns>
        public static bool operator ==(TagValue left, TagValue right)
        {
            // Two invalid values are always equal, whatever their fields. Otherwise pattern and
            // raw value must both match.
            return (!left.isValid && !right.isValid) || (left.isValid == right.isValid && left.pattern == right.pattern && left.value == right.value);
        }

        /// <summary>
        /// Compares two TagValue for inequality.
        /// </summary>
        /// <param name="left">Value to compare with right.</param>
        /// <param name="right">Value to compare with left.</param>
        /// <returns>True if and only if two specified values are not equal.</returns>
        public static bool operator !=(TagValue left, TagValue right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Compares an object with this TagValue for equality. An object is considered to be equal if it is TagValue and have the same internal structure (same as == operator).
        /// </summary>
        /// <param name="obj">The object to compare with this TagValue.</param>
        /// <returns>True if and only if the specified object equals this TagValue.</returns>
        public override bool Equals(object obj)
        {
            if (obj is TagValue)
            {
                TagValue tagValue = (TagValue)obj;
                return this == tagValue;
            }
            return false;
        }

        /// <summary>
        /// Compares a TagValue with this TagValue for equality.
        /// </summary>
        /// <param name="other">The value to compare with this TagValue.</param>
        /// <returns>True if and only if the specified value equals this TagValue.</returns>
        public bool Equals(TagValue other)
        {
            return this == other;
        }

        /// <summary>
        /// Returns a hash for this TagValue. It is a calculated value based on its internal state.
        /// </summary>
        /// <returns>A calculated hash value.</returns>
        public override int GetHashCode()
        {
            // Folds the high 32 bits into the low: value 0x100000002 gives 2 ^ 1 = 3 before the
            // pattern's hash is mixed in. Invalid shares the hash of a specific 0, but == still
            // tells them apart.
            return (int)value ^ ((int)(value >> 32)) ^ pattern.GetHashCode();
        }

        /// <summary>
        /// Returns a string representation of this TagValue. Output either "Invalid", "*" or hexadecimal value with prefix "0x".
        /// </summary>
        /// <returns>A string representation of this TagValue.</returns>
        public override string ToString()
        {
            if (!isValid)
            {
                return "Invalid";
            }
            if (IsAny)
            {
                return "*";
            }
            // Negative values print in their 16-digit two's-complement form, which FromString
            // reads back to the same number.
            return "0x" + Convert.ToString(value, 16);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns true if this TagValue has a 64-bit value (may be read from Value property).
        /// </summary>
        public bool IsSpecific
        {
            get
            {
                if (!isValid)
                {
                    return false;
                }

                return pattern == TagValuePattern.Specific;
            }
        }

        /// <summary>
        /// Returns true if this value is not Invalid and generally being "any" value, in other words, matching any 64-bit value.
        /// </summary>
        public bool IsAny
        {
            get
            {
                if (!isValid)
                {
                    return false;
                }

                return pattern == TagValuePattern.Any;
            }
        }

        /// <summary>
        /// Returns a 64-bit integer value that is being represented by this structure. If this value is either Invalid or just Any, null will be returned.
        /// </summary>
        public Int64? Value
        {
            get
            {
                if (isValid && IsSpecific)
                {
                    return value;
                }

                return null;
            }
        }

        /// <summary>
        /// Unlike IsSpecific and IsAny, this does not check isValid.
        /// </summary>
        internal TagValuePattern TagValuePattern
        {
            get
            {
                return pattern;
            }
        }

        #endregion
    }
}
