/*
 * Converts timeline viewports to and from their "start;days" string form by delegating to
 * IFWTimelineViewport.Parse and ToString. Any other source or destination type falls through to
 * the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public class IFWTimelineViewportTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // The culture argument is ignored because Parse always uses the invariant culture.
                // Text without exactly one semicolon converts to null rather than throwing.
                return IFWTimelineViewport.Parse((string)value);
            }
            return base.ConvertFrom(context, culture, value);
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            IFWTimelineViewport vp = value as IFWTimelineViewport;
            if (destinationType == typeof(string))
            {
                // When the target is a string, a null or non-viewport value becomes a null string
                // instead of an exception.
                return vp == null ? null : vp.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
