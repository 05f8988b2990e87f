// Stands in for GMap.NET.WindowsPresentation.WindowsPresentationImage and WindowsPresentationImageProxy
// of GMap.NET: tile images as WPF image sources, decoded from and encoded to PNG or JPEG bytes.
namespace GMap.NET.WindowsPresentation
{
    using System;
    using System.IO;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class WindowsPresentationImage : PureImage
    {
        public ImageSource Img;

        public override void Dispose()
        {
            if (Data != null) {
                Data.Dispose();
                Data = null;
            }

            Img = null;
        }
    }

    public class WindowsPresentationImageProxy : PureImageProxy
    {
        public static readonly WindowsPresentationImageProxy Instance = new WindowsPresentationImageProxy();

        /// <summary>
        /// Decodes a whole stream into a frozen bitmap, usable from any thread; null when the bytes
        /// are no image.
        /// </summary>
        public override PureImage FromStream(Stream stream)
        {
            if (stream == null) {
                return null;
            }

            try {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();

                return new WindowsPresentationImage { Img = bitmap };
            }
            catch (NotSupportedException) {
                return null;
            }
            catch (FileFormatException) {
                return null;
            }
        }

        /// <summary>Writes the image as PNG.</summary>
        public override bool Save(Stream stream, PureImage image)
        {
            var wpfImage = image as WindowsPresentationImage;
            var source = wpfImage != null ? wpfImage.Img as BitmapSource : null;

            if (source == null) {
                return false;
            }

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            encoder.Save(stream);
            return true;
        }
    }
}
