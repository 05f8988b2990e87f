using System;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Globalization;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Common
{
    /// <summary>
    /// Defines a color type converter
    /// </summary>
    public class IFWColorTypeConverter : TypeConverter
    {
        /// <summary>
        /// Test if the object can be convert from a given type
        /// </summary>
        /// <param name="context">context of the type tested</param>
        /// <param name="sourceType">type to convert</param>
        /// <returns>true if ok, false elsewise</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Test if the destination type is a string
        /// </summary>
        /// <param name="context">context of the destination type</param>
        /// <param name="destinationType">destination type</param>
        /// <returns></returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Convert a color
        /// </summary>
        /// <param name="context">Type context</param>
        /// <param name="culture">Given culture</param>
        /// <param name="value">Object to convert</param>
        /// <returns>Object with a new type</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            // A null value is passed on as a null string, which gives the default-valued color;
            // other non-string types go to the base converter.
            if (value == null || value.GetType() == typeof(string))
                return new IFWColor((string)value);
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Convert a string from a given color and a culture
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="culture">Given culture</param>
        /// <param name="value">Color object</param>
        /// <param name="destinationType">destination type</param>
        /// <returns></returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return value.ToString();

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Definition of a IFW Color.
    /// </summary>
    [TypeConverter(typeof(IFWColorTypeConverter))]
    public class IFWColor : IFWViewModel, ICloneable
    {
        protected byte m_A;
        protected byte m_B;
        protected byte m_G;
        protected byte m_R;

        /// <summary>
        /// Only the eight-digit form with a leading '#' matches; the string constructor also
        /// accepts six digits and a missing '#'.
        /// </summary>
        public static readonly Regex ColorRegex = new Regex("^\\#([a-fA-F0-9]{8})$");

        /// <summary>
        /// Alpha
        /// </summary>
        public byte A
        {
            get { return m_A; }
            set
            {
                if (value == m_A)
                    return;
                m_A = value;

                NotifyPropertyChanged("A");
            }
        }

        public byte B
        {
            get { return m_B; }
            set
            {
                if (value == m_B)
                    return;
                m_B = value;

                NotifyPropertyChanged("B");
            }
        }

        public byte G
        {
            get { return m_G; }
            set
            {
                if (value == m_G)
                    return;
                m_G = value;

                NotifyPropertyChanged("G");
            }
        }

        public byte R
        {
            get { return m_R; }
            set
            {
                if (value == m_R)
                    return;
                m_R = value;

                NotifyPropertyChanged("R");
            }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public IFWColor()
        {
            // Default is opaque black (#FF000000).
            A = 255;
            B = 0;
            G = 0;
            R = 0;
        }

        /// <summary>
        /// Constructor of IFWColor by a color in hexadecimal format (ex: #FFFFFFFF)
        /// Where FF is the hexdecimal decimal of A R G B color.
        /// </summary>
        /// <param name="colorString">the color string</param>
        public IFWColor(string colorString)
        {
            // A null, empty or blank string leaves every channel at 0, which is fully transparent
            // black and differs from the parameterless constructor.
            if (!string.IsNullOrWhiteSpace(colorString))
            {
                if (colorString.StartsWith("#"))
                    colorString = colorString.Substring(1);

                try
                {
                    // For 8 digits the first pair is alpha and is removed so the R, G, B parsing
                    // below works on the same offsets as the 6-digit form.
                    if (colorString.Length == 8)
                    {
                        A = Byte.Parse(colorString.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                        colorString = colorString.Substring(2);
                    }
                    else if (colorString.Length == 6)
                    {
                        // Six digits means no alpha part, so the color is made opaque.
                        A = 255;
                    }

                    // Any other length, or a non-hex digit, throws here; the catch keeps the
                    // channels already set, so "#FF12" can leave only alpha filled in.
                    R = Byte.Parse(colorString.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    G = Byte.Parse(colorString.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    B = Byte.Parse(colorString.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                }
                catch (Exception e)
                {
                    // Parse errors are written to the console and not passed on; the caller gets a
                    // partly filled color.
                    Console.WriteLine("Error while parsing color, :" + e.Message);
                }
            }
        }

        /// <summary>
        /// Compare each A, R, G, B of the given IFWColor
        /// </summary>
        /// <param name="obj">The IFWColor to compare</param>
        /// <returns>true if the two IFWColor are the same, false otherwise</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is IFWColor))
                return false;

            IFWColor clr = (IFWColor)obj;
            return (A == clr.A) &&
                (R == clr.R) &&
                (G == clr.G) &&
                (B == clr.B);
        }

        public override int GetHashCode()
        {
            // The hash is built from the same channels that Equals compares.
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        /// <summary>
        /// Return the string representation of the IFWColor in format "#AARRGGBB"
        /// </summary>
        /// <returns>The string representation in format "#AARRGGBB"</returns>
        public override string ToString()
        {
            // Byte order is A, R, G, B so that the text matches the format the string constructor
            // reads.
            byte[] parts = new byte[4];
            parts[0] = A;
            parts[1] = R;
            parts[2] = G;
            parts[3] = B;

            // A = 154
            // R = 56
            // G = 12
            // B = 178
            // 9A	38	0C	B2   9A380CB2

            var hex = BitConverter.ToString(parts);
            // BitConverter gives "9A-38-0C-B2"; taking out the dashes gives "9A380CB2".
            hex = hex.Replace("-", string.Empty);

            return "#" + hex;
        }

        /// <summary>
        /// Deep clone method
        /// </summary>
        /// <returns>The cloned object</returns>
        public object Clone()
        {
            // The setters fire change notifications on the new object, which has no listeners yet.
            var clone = new IFWColor
            {
                A = this.A,
                R = this.R,
                G = this.G,
                B = this.B
            };
            return clone;
        }

    }
}
