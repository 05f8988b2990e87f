/*
 * Wraps a WPF tile image so it can be shown faded or hidden according to a shared configuration.
 * The constructor copies the inner image and its data, and re-encodes the image as PNG into a
 * private stream. When opacity is strictly between 0 and 1, UpdateImage decodes that stream into a
 * GDI+ bitmap, redraws it with the alpha scaled, and converts the result back into a frozen WPF
 * image source. Setting Configuration registers the image with that configuration, which calls
 * UpdateImage on its registered images whenever visibility or opacity changes.
 */
namespace SellaNex.Maps.Controls.GreatMaps.TileProxy
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using GMap.NET.WindowsPresentation;
    using SellaNex.MVVM.ViewModel;
    using WindowsMedia = System.Windows.Media;

    public class IFWGreatMapsPureImage : WindowsPresentationImage
    {
        /// <summary>
        /// Inner image; its Img is the full-opacity picture that is restored when opacity reaches
        /// 1.
        /// </summary>
        protected WindowsPresentationImage m_refInternalPureImage;
        /// <summary>
        /// PNG copy of the tile, rewound and decoded again each time a faded version has to be
        /// computed.
        /// </summary>
        protected Stream m_refStreamSource;
        /// <summary>
        /// Last faded image, initially the original image. It also serves as the lock object around
        /// Img assignment.
        /// </summary>
        protected WindowsMedia.ImageSource m_refComputedImage;

        /// <summary>
        /// Makes Dispose run its body once, whether it is called directly or from the finalizer.
        /// </summary>
        protected bool m_bIsDisposed;
        protected IFWGreatMapsPureImageConfiguration m_refConfiguration;

        /// <summary>
        /// Releases the GDI bitmap handles created by GetHbitmap during conversion.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public IFWGreatMapsPureImageConfiguration Configuration {
            get {
                return m_refConfiguration;
            }
            set {
                var refOldValue = m_refConfiguration;

                if (ValidateConfigurationChange(refOldValue, value)) {
                    m_refConfiguration = value;
                    HandleConfigurationChanged(refOldValue, m_refConfiguration);
                }
            }
        }

        /// <summary>
        /// Only a different configuration reference counts as a change.
        /// </summary>
        protected virtual bool ValidateConfigurationChange(IFWGreatMapsPureImageConfiguration refOldValue, IFWGreatMapsPureImageConfiguration refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Leaves the old configuration's image list, joins the new one and refreshes Img right
        /// away. A null value, as set by Dispose, only unregisters.
        /// </summary>
        protected virtual void HandleConfigurationChanged(IFWGreatMapsPureImageConfiguration refOldValue, IFWGreatMapsPureImageConfiguration refNewValue)
        {
            if (refOldValue != null) {
                refOldValue.RemoveAssociatedImage(this);
            }

            if (refNewValue != null) {
                refNewValue.AddAssociatedImage(this);

                UpdateImage();
            }
        }

        /// <summary>
        /// Opacity at which m_refComputedImage was produced. It starts at 1, so a first request for
        /// 0.5 differs by more than the 0.03 threshold and triggers a computation.
        /// </summary>
        protected float m_refComputedOpacity = 1.0f;

        public IFWGreatMapsPureImage(WindowsPresentationImage image)
        {
            m_refInternalPureImage = image;
            m_refComputedImage = m_refInternalPureImage.Img;
            Img = m_refInternalPureImage.Img;
            Data = m_refInternalPureImage.Data;

            // PNG keeps the alpha channel. Img must be a BitmapSource for the frame to be created.
            m_refStreamSource = new MemoryStream();

            BitmapEncoder refEncoder = new PngBitmapEncoder();

            refEncoder.Frames.Add(BitmapFrame.Create(Img as BitmapSource));
            refEncoder.Save(m_refStreamSource);
        }

        ~IFWGreatMapsPureImage()
        {
            Dispose();
        }

        private void OnOpacityChanged(object sender, IFWPropertyChangedEventArgs<float> args)
        {
            UpdateImage();
        }

        private void OnIsVisisbleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateImage();
        }

        /// <summary>
        /// Without a configuration Img is left unchanged. When visible, an opacity between 0 and 1
        /// gives a faded image, and an opacity of 1 or more restores the original. When hidden, or
        /// at opacity 0 or below, Img becomes null.
        /// </summary>
        internal virtual void UpdateImage()
        {
            if (Configuration == null) {
                return;
            }

            if (Configuration.IsVisisble && Configuration.Opacity > 0) {
                if (Configuration.Opacity < 1) {
                    ComputeImage(m_refStreamSource, Configuration.Opacity);
                }
                else {
                    Img = m_refInternalPureImage.Img;
                }
            }
            else {
                Img = null;
            }
        }

        private void ComputeImage(Stream source, float opacity)
        {

            // Recomputes only when the requested opacity differs from the last computed one by
            // more than 0.03. For example, computed 0.5 and requested 0.52 reuses the 0.5 image;
            // Img is assigned from the cached result in either case.
            if (Math.Abs(m_refComputedOpacity - opacity) > IFWGreatMapsPureImageConfiguration.OpacityMinChange) {
                m_refComputedOpacity = opacity;

                if (source != null) {
                    var refImage = Convert(source);

                    if (refImage != null) {
                        var refTransparentImage = SetImageOpacity(refImage, opacity);

                        refImage.Dispose();

                            var refComputedImage = Convert(refTransparentImage);

                        refTransparentImage.Dispose();

                        if (refComputedImage != null) {
                            lock (m_refComputedImage) {
                                m_refComputedImage = refComputedImage;
                            }
                        }
                    }
                }
            }

            lock (m_refComputedImage) {
                Img = m_refComputedImage;
            }
        }

        protected Bitmap Convert(Stream stream)
        {
            Bitmap refBitmap;

            // Seeking and decoding share the stream position, so both run under one lock, and each
            // decode starts from the first byte.
            lock (stream) {
                stream.Seek(0, SeekOrigin.Begin);
                refBitmap = new Bitmap(stream);
            }

            return refBitmap;
        }

        /// <summary>
        /// GetHbitmap creates a GDI handle that the finally block deletes even if the conversion
        /// throws. Freeze makes the result usable from other threads.
        /// </summary>
        protected BitmapSource Convert(Bitmap bitmap)
        {
            var refBitmapSource = bitmap.GetHbitmap();
            BitmapSource refBitmapImage;

            try {
                var refSizeOptions = BitmapSizeOptions.FromEmptyOptions();

                refBitmapImage = Imaging.CreateBitmapSourceFromHBitmap(refBitmapSource, IntPtr.Zero, System.Windows.Int32Rect.Empty, refSizeOptions);
                refBitmapImage.Freeze();
            }
            finally {
                DeleteObject(refBitmapSource);
            }

            return refBitmapImage;
        }

        protected Bitmap SetImageOpacity(Bitmap image, float opacity)
        {
            try {
                var refNewBitmap = new Bitmap(image.Width, image.Height);

                using (var refGraphic = Graphics.FromImage(refNewBitmap)) {
                    var refMatrix = new ColorMatrix();
                    // Matrix33 scales the alpha channel while the identity diagonal leaves colours
                    // unchanged. Opacity 0.5 halves every pixel's alpha.
                    refMatrix.Matrix33 = opacity;

                    var refImageAtt = new ImageAttributes();
                    refImageAtt.SetColorMatrix(refMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                    refGraphic.DrawImage(image, new Rectangle(0, 0, refNewBitmap.Width, refNewBitmap.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, refImageAtt);
                }

                return refNewBitmap;
            }
            catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Clearing Configuration removes the image from the configuration's list before the inner
        /// image and the PNG stream are released; the base Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (m_bIsDisposed) {
                return;
            }

            m_bIsDisposed = true;

            Configuration = null;

            m_refComputedImage = null;

            if (m_refInternalPureImage != null) {
                m_refInternalPureImage.Dispose();
            }

            m_refInternalPureImage = null;

            if (m_refStreamSource != null) {
                m_refStreamSource.Close();
                m_refStreamSource.Dispose();
                m_refStreamSource = null;
            }

            base.Dispose();
        }
    }
}
