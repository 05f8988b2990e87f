using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;

using WinRect = System.Drawing.Rectangle;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    /// <summary>
    /// Helper class to manage snapshots
    /// </summary>
    public static class SnapshotMaker
    {
        public const int DEFAULT_JPEG_QUALITY = 75;

        /// <summary>
        /// Looked up lazily on first encode and then reused; concurrent first calls may each
        /// perform the lookup, which only repeats work.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo s_refImageEncoder;

        /// <summary>
        /// Get current window snapshot as JPEG in memory stream
        /// </summary>
        /// <param name="refWindow">Window to process</param>
        /// <returns>Current window snapshot as JPEG in memory stream</returns>
        public static Stream GetWindowSnapshotAsStream(Window refWindow)
        {
            return GetWindowSnapshotAsStream(refWindow, DEFAULT_JPEG_QUALITY);
        }

        /// <summary>
        /// Get current window snapshot as JPEG in memory stream with given quality
        /// </summary>
        /// <param name="refWindow">Window to process</param>
        /// <param name="nQuality">Quality JPEG level to use</param>
        /// <returns>Current window snapshot as JPEG in memory stream</returns>
        public static Stream GetWindowSnapshotAsStream(Window refWindow, int nQuality)
        {
            return GetWindowSnapshotAsStream(refWindow, nQuality, null, null);
        }

        /// <summary>
        /// Get the snapshot of an entire window
        /// </summary>
        /// <param name="refWindow">Window we want to snap</param>
        /// <param name="nQuality">Quality JPEG level to use</param>
        /// <param name="nDesiredWith">Desired width</param>
        /// <param name="nDesiredHeight">Desired height</param>
        /// <returns>Snapshot of the entire window</returns>
        public static Stream GetWindowSnapshotAsStream(Window refWindow, int nQuality,
                int? nDesiredWith, int? nDesiredHeight)
        {
            if (refWindow != null)
            {
                // RestoreBounds gives the normal-state bounds, so a maximized window is taken from
                // its on-screen corners instead; a minimized window is captured at its restored
                // position and size, not what is on screen.
                Rect rectBounds = refWindow.WindowState == WindowState.Maximized
                        ? new Rect(refWindow.PointToScreen(new System.Windows.Point(0, 0)),
                                refWindow.PointToScreen(new System.Windows.Point(refWindow.ActualWidth, refWindow.ActualHeight)))
                        : refWindow.RestoreBounds;

                return GetAreaSnapshotAsStream(rectBounds, nQuality, nDesiredWith, nDesiredHeight);
            }

            return null;
        }

        /// <summary>
        /// Get a defined area snapshot as JPEG in memory stream
        /// </summary>
        /// <param name="rectBounds">Rectangle defining desired area</param>
        /// <returns>Area snapshot as JPEG in memory stream</returns>
        public static Stream GetAreaSnapshotAsStream(Rect rectBounds)
        {
            return GetAreaSnapshotAsStream(rectBounds, DEFAULT_JPEG_QUALITY);
        }

        /// <summary>
        /// Get a defined area snapshot as JPEG in memory stream with given quality
        /// </summary>
        /// <param name="rectBounds">Rectangle defining desired area</param>
        /// <param name="nQuality">Quality JPEG level to use</param>
        /// <returns>Area snapshot as JPEG in memory stream</returns>
        public static Stream GetAreaSnapshotAsStream(Rect rectBounds, int nQuality)
        {
            return GetAreaSnapshotAsStream(rectBounds, nQuality, null, null);
        }

        /// <summary>
        /// Get a defined area snapshot as JPEG in memory stream with given quality
        /// </summary>
        /// <param name="rect">Rectangle defining desired area</param>
        /// <param name="nQuality">Quality JPEG level to use</param>
        /// <param name="nDesiredWidth">Desired width</param>
        /// <param name="nDesiredHeight">Desired height</param>        
        /// <returns>Area snapshot as JPEG in memory stream</returns>
        public static Stream GetAreaSnapshotAsStream(Rect rect, int nQuality, int? nDesiredWidth, int? nDesiredHeight)
        {
            MemoryStream refImageAsStream = null;
            // Coordinates are truncated to whole pixels, e.g. a Left of 10.7 captures from 10.
            Bitmap refSnapshot = GetAreaSnapshot((int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height);
            if (refSnapshot != null)
            {
                if (nDesiredWidth.HasValue || nDesiredHeight.HasValue)
                {
                    // An unspecified side falls back to the area size, so only one side constrains
                    // the aspect-preserving resize.
                    int nWidth = nDesiredWidth.HasValue ? nDesiredWidth.Value : (int)rect.Width;
                    int nHeight = nDesiredHeight.HasValue ? nDesiredHeight.Value : (int)rect.Height;

                    Bitmap refImageResized = ResizeImage(refSnapshot, nWidth, nHeight);

                    // The original is disposed only when a new bitmap was returned; ResizeImage
                    // can hand back the same instance, which must stay alive.
                    if (refImageResized != null)
                    {
                        refSnapshot.Dispose();
                        refSnapshot = refImageResized;
                    }
                }

                refImageAsStream = new MemoryStream();

                // The JPEG quality parameter is clamped to 0..100, e.g. 150 becomes 100 and -5
                // becomes 0.
                nQuality = nQuality < 0 ? 0 : nQuality;
                nQuality = nQuality > 100 ? 100 : nQuality;

                if (s_refImageEncoder == null)
                {
                    s_refImageEncoder = GetImageEncoder(ImageFormat.Jpeg);
                }

                if (s_refImageEncoder != null)
                {
                    System.Drawing.Imaging.EncoderParameters refEncoderParams
                            = new System.Drawing.Imaging.EncoderParameters(1);

                    System.Drawing.Imaging.EncoderParameter param =
                            new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, nQuality);
                    refEncoderParams.Param[0] = param;
                    refSnapshot.Save(refImageAsStream, s_refImageEncoder, refEncoderParams);
                    refEncoderParams.Dispose();
                }
                else
                {
                    // Without a matching codec the image is saved with default JPEG settings and
                    // the requested quality is ignored.
                    refSnapshot.Save(refImageAsStream, ImageFormat.Jpeg);
                }

                // Rewound so callers can read the stream from the start; the caller owns and must
                // dispose it.
                refImageAsStream.Position = 0;
                refSnapshot.Dispose();
            }

            return refImageAsStream;
        }

        /// <summary>
        /// Get the snapshot of an entire window
        /// </summary>
        /// <param name="refWindow">Window we want to snap</param>
        /// <returns>Snapshot of the entire window</returns>
        public static Bitmap GetWindowSnapshot(Window refWindow)
        {
            Bitmap refSnapshot = null;

            if (refWindow != null)
            {
                Rect rectBounds = refWindow.WindowState == WindowState.Maximized
                        ? new Rect(refWindow.PointToScreen(new System.Windows.Point(0, 0)),
                                refWindow.PointToScreen(new System.Windows.Point(refWindow.ActualWidth, refWindow.ActualHeight)))
                        : refWindow.RestoreBounds;

                refSnapshot = GetAreaSnapshot((int)rectBounds.Left, (int)rectBounds.Top, (int)rectBounds.Width, (int)rectBounds.Height);
            }

            return refSnapshot;
        }

        /// <summary>
        /// Get the snapshot of a specific area of the screen
        /// </summary>
        /// <param name="nX">Left position</param>
        /// <param name="nY">Top position</param>
        /// <param name="nWidth">Width</param>
        /// <param name="nHeight">Height</param>
        /// <returns>Snapshot of the area</returns>
        public static Bitmap GetAreaSnapshot(int nX, int nY, int nWidth, int nHeight)
        {
            // A zero size would make the Bitmap constructor throw, so it is raised to 1; negative
            // sizes are not corrected and still throw.
            nWidth = nWidth == 0 ? 1 : nWidth;
            nHeight = nHeight == 0 ? 1 : nHeight;

            System.Drawing.Bitmap refImage = new Bitmap(nWidth, nHeight);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(refImage);
            // Copies screen pixels at the given position into the bitmap origin; the caller owns
            // the returned bitmap.
            graphics.CopyFromScreen(nX, nY,
                        0, 0,
                        new System.Drawing.Size(nWidth, nHeight));
            graphics.Dispose();

            return refImage;
        }

        private static ImageCodecInfo GetImageEncoder(ImageFormat format)
        {
            // Searched among decoders; a format GUID that has a decoder but no encoder would make
            // the later Save fail.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }


        private static Bitmap ResizeImage(Bitmap refBitmap, int nDesiredWidth, int nDesiredHeight)
        {
            Bitmap refImage = null;

            if (refBitmap != null && refBitmap.Width != 0 && refBitmap.Height != 0)
            {
                double fRatioWidth = nDesiredWidth / (double)refBitmap.Width;
                double fRatioHeight = nDesiredHeight / (double)refBitmap.Height;
                // The smaller ratio keeps the aspect ratio inside the requested box: 1920x1080
                // into 800x800 gives min(0.4167, 0.7407), so 800x450.
                double fRatio = System.Math.Min(fRatioWidth, fRatioHeight);

                // Abs turns a negative requested size into a positive one; a result truncated to 0
                // is raised to 1 so the Bitmap can be created.
                int nNewWidth = System.Math.Abs((int)(refBitmap.Width * fRatio));
                if (nNewWidth == 0)
                {
                    nNewWidth = 1;
                }
                int nNewHeight = System.Math.Abs((int)(refBitmap.Height * fRatio));
                if (nNewHeight == 0)
                {
                    nNewHeight = 1;
                }

                refImage = new System.Drawing.Bitmap(nNewWidth, nNewHeight);
                using (System.Drawing.Graphics refGraphics = System.Drawing.Graphics.FromImage(refImage))
                {
                    refGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    refGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    refGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    refGraphics.DrawImage(refBitmap, 0, 0, refImage.Width, refImage.Height);
                }
            }
            else
            {
                // A null or empty bitmap is returned as the same instance, not a copy.
                refImage = refBitmap;
            }

            return refImage;
        }
    }
}
