using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SellaNex.Composer.Utilities
{ 
    public static class ImageHelper
    {
        /// <summary>Loads the byte data from an image file.</summary>
        /// <param name="filePath">Full path of the file to load.</param>
        /// <returns>Byte data read from the file.</returns>
        public static byte[] LoadImageData(string filePath)
        {
            // The whole file is read into memory at once; a missing file throws.
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);

            byte[] imageData = br.ReadBytes((int)fs.Length);

            // Done with the file.
            br.Close();
            fs.Close();

            return imageData;
        }

        /// <summary>Saves byte data to a file.</summary>
        /// <param name="imageData">Byte data to save.</param>
        /// <param name="filePath">Path and name of file to save the data to.</param>
        /// <returns>None.</returns>
        public static void SaveImageData(byte[] imageData, string filePath)
        {
            // FileMode.Create overwrites an existing file.
            FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);

            bw.Write(imageData);

            // Done with the file.
            bw.Close();
            fs.Close();
        }

        /// <summary>Creates an image object from an array of bytes.</summary>
        /// <param name="imageData">Image data.</param>
        /// <param name="decodePixelWidth">Desired width of the image.</param>
        /// <param name="decodePixelHeight">Desired height of the image.</param>
        /// <returns>Image object created from the byte array.</returns>
        public static BitmapImage CreateImage(byte[] imageData, int decodePixelWidth, int decodePixelHeight)
        {
            // Null data gives null rather than an exception.
            if(imageData == null)
                return null;

            var imgSource = new BitmapImage();
            imgSource.BeginInit();
            // Zero or negative leaves that dimension at its natural size. Setting only one of the
            // two keeps the aspect ratio.
            if(decodePixelWidth > 0)
                imgSource.DecodePixelWidth = decodePixelWidth;
            if(decodePixelHeight > 0)
                imgSource.DecodePixelHeight = decodePixelHeight;
            imgSource.StreamSource = new MemoryStream(imageData);
            imgSource.CreateOptions = BitmapCreateOptions.None;
            imgSource.CacheOption = BitmapCacheOption.Default;
            imgSource.EndInit();

            return imgSource;
        }

        ///<summary>Convert ImageSource into byte tab</summary>
        /// <param name="image">The image</param>
        /// <param name="preferredFormat">PNG, JPG, GIF, BMP, TIF, WMP</param>
        /// <returns>A byte tab</returns>
        internal static byte[] GetEncodedImageData(ImageSource image, string preferredFormat)
        {
            byte[] imageBytes = null;
            BitmapEncoder encoder = null;

            // preferredFormat is a file extension with its dot, matched case-insensitively.
            // Anything else falls back to PNG, including "jpg" without the dot.
            switch(preferredFormat.ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                case ".tif":
                case ".tiff":
                    encoder = new TiffBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                case ".wmp":
                    encoder = new WmpBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }

            // Only a BitmapSource can be framed. Other ImageSource types, such as a DrawingImage,
            // return null.
            if(image is BitmapSource)
            {
                var memoryStream = new MemoryStream();
                encoder.Frames.Add(BitmapFrame.Create(image as BitmapSource));
                encoder.Save(memoryStream);
                // Saving leaves the position at the end, so rewind before copying the bytes out.
                memoryStream.Seek(0, SeekOrigin.Begin);
                imageBytes = new byte[memoryStream.Length];
                var binaryReader = new BinaryReader(memoryStream);
                binaryReader.Read(imageBytes, 0, (int)memoryStream.Length);

                binaryReader.Close();
                memoryStream.Close();
            }

            return imageBytes;
        }

        /// <summary>
        /// Retourne la largeur et la hauteur de l'image
        /// </summary>
        /// <param name="bitmapPath"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static void GetImageDimension(string bitmapPath, out int width, out int height)
        {
            // A missing file yields 0 by 0.
            width = height = 0;

            if (File.Exists(bitmapPath))
            {
                // new Uri needs an absolute path here; a relative bitmapPath throws.
                var frame = BitmapFrame.Create(new Uri(bitmapPath), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);               
                width  = frame.PixelWidth;
                height = frame.PixelHeight;
            }
        }
    }
}
