using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace SellaNex.Composer.Utilities
{
    /// <summary>
    /// Image file resizing (written from its callers: the image content converter and the
    /// PowerPoint importer's slide thumbnails).
    /// </summary>
    public static class BitmapHelper
    {
        /// <summary>
        /// Writes strDestinationFile as strSourceFile scaled down to fit nMaxWidth x nMaxHeight
        /// (source and destination may be the same file). An image that already fits is copied
        /// unchanged. With bKeepAspectRatio the width/height ratio is kept.
        /// </summary>
        public static void ResizeImage(string strSourceFile, string strDestinationFile, int nMaxWidth, int nMaxHeight, bool bKeepAspectRatio)
        {
            // Read into memory first, so the source file is not locked when it is overwritten.
            using (MemoryStream refStream = new MemoryStream(File.ReadAllBytes(strSourceFile)))
            using (Image refSource = Image.FromStream(refStream))
            {
                int nWidth = Math.Min(refSource.Width, nMaxWidth);
                int nHeight = Math.Min(refSource.Height, nMaxHeight);

                if (nWidth == refSource.Width && nHeight == refSource.Height)
                {
                    if (!string.Equals(Path.GetFullPath(strSourceFile), Path.GetFullPath(strDestinationFile), StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(strSourceFile, strDestinationFile, true);
                    }
                    return;
                }

                if (bKeepAspectRatio)
                {
                    double dScale = Math.Min((double)nMaxWidth / refSource.Width, (double)nMaxHeight / refSource.Height);
                    nWidth = Math.Max(1, (int)Math.Round(refSource.Width * dScale));
                    nHeight = Math.Max(1, (int)Math.Round(refSource.Height * dScale));
                }

                ImageFormat refFormat = string.Equals(Path.GetExtension(strDestinationFile), ".png", StringComparison.OrdinalIgnoreCase)
                    ? ImageFormat.Png : refSource.RawFormat;

                using (Bitmap refResized = new Bitmap(nWidth, nHeight))
                {
                    using (Graphics refGraphics = Graphics.FromImage(refResized))
                    {
                        refGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        refGraphics.DrawImage(refSource, 0, 0, nWidth, nHeight);
                    }
                    refResized.Save(strDestinationFile, refFormat);
                }
            }
        }
    }
}
