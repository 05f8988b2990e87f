/*
 * Binding converter that turns a Uri into a bitmap by handing it to
 * IFWFileHelper.GetBitmapFromUri; any other value, including null or a plain string, converts to
 * null. Only the forward direction is supported, since ConvertBack always throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using SellaNex.IO;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(Uri), typeof(BitmapImage))]
    public class IFWUriToBitmapImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is Uri)
            {
                Uri uri = value as Uri;
                return IFWFileHelper.GetBitmapFromUri(uri);
            }
            else return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("IFWUriToBitmapImageConverter::ConvertBack: the method or operation is not implemented.");
        }

        #endregion
    }
}
