using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SellaNex.Common;
using SellaNex.SystemCore;

namespace SellaNex.Assets.ExternalAssets.Protocols.Format
{
    /// <summary>
    /// This class provides a value container for typed values from different external asset format (JSON, XML ...).
    /// It provide all conversions from parameters or 'dynamic' JSON values like Uri, DateTime, ... to usable c# existing types.
    /// It also provide all conversion from 'proper' domain component declaration and 'native' parameters declaration of external asset file.
    /// </summary>
    public class IFWExternalAssetDataValueWrapper : IConvertible
    {
        /// <summary>
        /// The raw text; null means no value and makes GetTypeCode return Empty and ToType return
        /// null.
        /// </summary>
        protected readonly string m_sValue;
        /// <summary>
        /// Base used to turn relative URI values into absolute ones; when null, relative URIs are
        /// returned unchanged.
        /// </summary>
        protected readonly Uri m_refRootPath;

        /// <summary>
        /// Creates a wrapper around a text value.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="rootPath">Base path used to resolve relative URIs.</param>
        public IFWExternalAssetDataValueWrapper(string value, Uri rootPath)
        {
            m_sValue = value;
            m_refRootPath = rootPath;
        }

        /// <summary>
        /// <para>Returns the <see cref="T:System.TypeCode" /> for this instance.</para>
        /// </summary>
        /// <returns>The enumerated constant that is the <see cref="T:System.TypeCode" /> of the class or value type that implements this interface.</returns>
        public TypeCode GetTypeCode()
        {
            if (m_sValue == null)
                return TypeCode.Empty;

            return TypeCode.String;
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent Boolean value using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// A Boolean value equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public bool ToBoolean(IFormatProvider provider)
        {
            return ConvertAs<bool>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent Unicode character value using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// A Unicode character equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public char ToChar(IFormatProvider provider)
        {
            return ConvertAs<char>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent 8-bit signed integer using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// An 8-bit signed integer equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported.</exception>
        public sbyte ToSByte(IFormatProvider provider)
        {
            return ConvertAs<sbyte>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent 8-bit unsigned integer using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// An 8-bit unsigned integer equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public byte ToByte(IFormatProvider provider)
        {
            return ConvertAs<byte>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent 16-bit signed integer using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// An 16-bit signed integer equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public short ToInt16(IFormatProvider provider)
        {
            return ConvertAs<short>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent 16-bit unsigned integer using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// An 16-bit unsigned integer equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported.</exception>
        public ushort ToUInt16(IFormatProvider provider)
        {
            return ConvertAs<ushort>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent 32-bit signed integer using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// An 32-bit signed integer equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public int ToInt32(IFormatProvider provider)
        {
            return ConvertAs<int>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent 32-bit unsigned integer using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// An 32-bit unsigned integer equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public uint ToUInt32(IFormatProvider provider)
        {
            return ConvertAs<uint>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent 64-bit signed integer using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// An 64-bit signed integer equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public long ToInt64(IFormatProvider provider)
        {
            return ConvertAs<long>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent 64-bit unsigned integer using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// An 64-bit unsigned integer equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public ulong ToUInt64(IFormatProvider provider)
        {
            return ConvertAs<ulong>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent single-precision floating-point number using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// A single-precision floating-point number equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public float ToSingle(IFormatProvider provider)
        {
            return ConvertAs<float>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent double-precision floating-point number using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// A double-precision floating-point number equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public double ToDouble(IFormatProvider provider)
        {
            return ConvertAs<double>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent <see cref="T:System.Decimal"/> number using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Decimal"/> number equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public decimal ToDecimal(IFormatProvider provider)
        {
            return ConvertAs<decimal>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent <see cref="T:System.DateTime"/> using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.DateTime"/> instance equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        /// <exception cref="T:System.InvalidCastException">This conversion is not supported. </exception>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            return ConvertAs<DateTime>();
        }

        /// <summary>
        /// Converts the value of this instance to an equivalent <see cref="T:System.String"/> using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> instance equivalent to the value of this instance.
        /// </returns>
        /// <param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param>
        public string ToString(IFormatProvider provider)
        {
            return m_sValue;
        }

        /// <summary>
        /// Converts the value of this instance to an <see cref="T:System.Object"/> of the specified <see cref="T:System.Type"/> that has an equivalent value, using the specified culture-specific formatting information.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Object"/> instance of type conversionType whose value is equivalent to the value of this instance.
        /// </returns>
        /// <param name="conversionType">The <see cref="T:System.Type"/> to which the value of this instance is converted.</param><param name="provider"> An <see cref="T:System.IFormatProvider"/> interface implementation that supplies culture-specific formatting information.</param><exception cref="T:System.InvalidCastException">This conversion is not supported.-or- conversionType is null.</exception>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            if (m_sValue == null)
                return null;

            // The comparison is made against the Type object passed in, not a value of that type.
            if (m_sValue.GetType().IsInstanceOfType(conversionType))
                return m_sValue;

            try
            {
                if (conversionType == typeof(Uri))
                {
                    var uriResult = new Uri(m_sValue, UriKind.RelativeOrAbsolute);
                    uriResult = ComputeAbsoluteUri(uriResult);
                    return uriResult;
                }

                if (conversionType == typeof(IFWLatitude))
                {
                    var refTypeConverter = new IFWLatitudeTypeConverter();
                    return refTypeConverter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, m_sValue);
                }

                if (conversionType == typeof(IFWLongitude))
                {
                    var refTypeConverter = new IFWLongitudeTypeConverter();
                    return refTypeConverter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, m_sValue);
                }

                // convert standard types
                return IFWReflection.ConvertToType(conversionType, m_sValue);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Compute an absolute URI from relative URI contained relative to this wrapper path.
        /// </summary>
        protected Uri ComputeAbsoluteUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri && m_refRootPath != null)
            {
                return new Uri(m_refRootPath, uri);
            }
            return uri;
        }

        /// <summary>
        /// Uses the component-model converter for T with the invariant culture; bad text
        /// throws from ConvertFromString instead of returning default, so the IConvertible methods
        /// propagate format errors.
        /// </summary>
        protected T ConvertAs<T>()
        {
            var refConvert = TypeDescriptor.GetConverter(typeof(T));

            if (refConvert != null)
            {
                return (T) refConvert.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, m_sValue);
            }
            return default(T);
        }

        #region to protect dynamics parents property in the wrapper

        /// <summary>
        /// ToString, Equals and GetHashCode all work on the raw text, so two wrappers with the same
        /// text are equal and a wrapper also equals that plain string.
        /// </summary>
        public override string ToString()
        {
            return m_sValue;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj is IFWExternalAssetDataValueWrapper) return Equals((IFWExternalAssetDataValueWrapper)obj);
            // A wrapper with null text never equals a non-wrapper object.
            if (ReferenceEquals(null, m_sValue)) return false;
            return Equals(m_sValue, obj);
        }

        public bool Equals(IFWExternalAssetDataValueWrapper other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.m_sValue, m_sValue);
        }

        public override int GetHashCode()
        {
            return m_sValue == null ? 0 : m_sValue.GetHashCode();
        }
        #endregion  
    }
}
