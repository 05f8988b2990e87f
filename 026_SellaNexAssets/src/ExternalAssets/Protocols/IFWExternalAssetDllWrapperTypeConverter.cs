/*
 * Converts a wrapper's wrapped object to a requested type. CanConvertTo accepts every destination
 * type, and ConvertTo decides the result.
 */
namespace SellaNex.Assets.ExternalAssets.Protocols
{
    using System.ComponentModel;

    public class IFWExternalAssetDllWrapperTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
        {
            return true;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value,
            System.Type destinationType)
        {
            var wrapper = value as IFWExternalAssetDllWrapper;
            if (wrapper == null)
                return null;

            if (wrapper.WrappedObject == null)
                return null;
            // The wrapped object is returned as-is only when its exact runtime type equals
            // destinationType. A subclass does not count, so it falls through to ToString. A
            // non-wrapper value or a null wrapped object yields null.
            if (wrapper.WrappedObject.GetType() == destinationType)
            {
                return wrapper.WrappedObject;
            }
            return wrapper.WrappedObject.ToString();
        }
    }
}
