/*
 * Turns a path or URI string into a BitmapImage, trying three sources in order: an existing local
 * file, an application resource, and any other URI, which WPF fetches itself. File and resource
 * images are decoded at once with OnLoad caching so their stream can be closed afterwards. Any
 * exception, and null or empty input, gives a null result.
 */
using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows;
using SellaNex.IO;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(string), typeof(BitmapImage))]
    public class IFWPathToBitmapImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage bmpRes = null;
            Exception exc = null;

            try
            {
                string strPath = (string)value;

                if (!string.IsNullOrEmpty(strPath))
                {
                    Uri uriPath = new Uri(strPath, UriKind.RelativeOrAbsolute);
                    // File.Exists keeps missing files out of this branch, so they are tried as
                    // resources or plain URIs instead.
                    if (IFWFileHelper.IsFile(uriPath) && File.Exists(strPath))
                    {
                        bmpRes = new BitmapImage();
                        bmpRes.BeginInit();
                        bmpRes.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        bmpRes.StreamSource = new FileStream(strPath, FileMode.Open, FileAccess.Read);
                        // OnLoad makes EndInit read the whole image, which is what lets the stream
                        // be disposed after the try block.
                        bmpRes.CacheOption = BitmapCacheOption.OnLoad;
                        bmpRes.EndInit();
                    }
                    else if (IFWFileHelper.IsResource(uriPath))
                    {
                        StreamResourceInfo imgSource = Application.GetResourceStream(uriPath);
                        if (imgSource != null && imgSource.Stream != null)
                        {
                            bmpRes = new BitmapImage();
                            bmpRes.BeginInit();
                            // Resource images skip the image cache, so each call decodes fresh
                            // from the resource stream.
                            bmpRes.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                            bmpRes.StreamSource = imgSource.Stream;
                            bmpRes.CacheOption = BitmapCacheOption.OnLoad;
                            bmpRes.EndInit();
                        }
                    }
                    else if (uriPath != null)
                    {
                        bmpRes = new BitmapImage();
                        bmpRes.BeginInit();
                        bmpRes.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        bmpRes.UriSource = uriPath;
                        // No StreamSource is set in this branch, so the disposal below leaves it
                        // alone and WPF loads from the URI.
                        bmpRes.CacheOption = BitmapCacheOption.None;
                        bmpRes.EndInit();
                    }
                }

            }
            //Ignore la plupart du temps, il arrive que le flux soit fermé, dans ce cas
            //un exception est générée dans ce cas on retourne un null.
            catch(Exception ex)
            {
                exc = ex;
            }

            // Disposing the source stream releases the file handle; the decoded pixels stay in the
            // image because of OnLoad.
            if (bmpRes != null && bmpRes.StreamSource != null)
                bmpRes.StreamSource.Dispose();

            // A failure after the image object was created still discards it, so callers get
            // either a finished image or null.
            if (exc != null)
                bmpRes = null;

            return bmpRes;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("IFWPathToBitmapImageConverter::ConvertBack: the method or operation is not implemented.");
        }

        #endregion
    }
}
