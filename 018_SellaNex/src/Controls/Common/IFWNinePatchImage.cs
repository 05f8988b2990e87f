/*
 * Draws a bitmap scaled to the element's size in one of two ways, chosen when Source changes. If
 * the source's string form ends with the 9-patch suffix, its one-pixel border is cropped off.
 * Opaque black pixels in the left column and top row mark stretchable rows and columns, and
 * OnRender builds and caches a resized bitmap in which each marked row or column is repeated to
 * fill the extra space. Otherwise the NinePatchMargin rectangle splits the source into nine cells:
 * the corners keep the margin size while the edges and centre stretch. The cached bitmap is
 * rebuilt only when Source changes, or when the rendered size moves by about half a
 * device-independent pixel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// IFWNinePatchImage is a control that allow to display any kind of bitmap source by handling Android 9-Patch mechanism.
    /// An android 9-patch image is a png image with filename ending with ".9.png" that includes a 1 pixel thick black border on four sides that define the stretched regions (top and left) and the expected final content.
    /// </summary>
    public class IFWNinePatchImage : FrameworkElement, IDisposable
    {
        #region Constants

        ///The zero epsilon.
        public const double EPSILON = 0.5;

        ///Define byte per pixel for performance purpose.
        public const int BYTES_PER_PIXEL = 4;

        ///DPI use in rendering.
        public const double DPI = 96.0;

        ///Suffix of android 9-patch
        public const string ANDROID_NINEPATCH_EXTENSION = ".9.png";

        #endregion

        /// <summary>
        /// Set by OnSourceChanged from the source's string suffix. It selects the rendering path in
        /// OnRender, and layout rounding is turned off while it is true.
        /// </summary>
        protected bool m_bIsSourceAnAndroid9Patch;
        /// <summary>
        /// Size of the last cached bitmap, in whole pixels after clamping to the cropped image
        /// size. The initial -1 makes the first size check fail, so the first Android render
        /// computes a bitmap.
        /// </summary>
        protected double m_fPreviousWidth = -1;
        protected double m_fPreviousHeight = -1;

        /// <summary>
        /// The 9-patch source converted to Bgra32, with its one-pixel marker border removed, and
        /// frozen. It is null when the Android source is 2 pixels or less in either dimension.
        /// </summary>
        protected CroppedBitmap      m_refOriginalBitmap;
        /// <summary>
        /// Cached frozen bitmap drawn by the Android path. It is cleared on each Source change and
        /// rebuilt lazily by ComputeBitampToRender.
        /// </summary>
        protected WriteableBitmap    m_refBitmapToRender;

        #region Properties

        /// <summary>
        /// Ascending indices, in cropped-bitmap coordinates, of rows marked stretchable by the left
        /// border column. They drive the vertical mapping.
        /// </summary>
        List<int> m_lstLeftPatches;
        /// <summary>
        /// Ascending indices of columns marked stretchable by the top border row, in cropped-bitmap
        /// coordinates. They drive the horizontal mapping.
        /// </summary>
        List<int> m_lstTopPatches;

        /// <summary>
        /// Identifies the NinePatchMargin dependency property.
        /// </summary>
        public static readonly DependencyProperty NinePatchMarginProperty = DependencyProperty.Register("NinePatchMargin", typeof(Rect), typeof(IFWNinePatchImage), new FrameworkPropertyMetadata(new Rect(0, 0, 0, 0), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnNinePatchMarginChanged), new CoerceValueCallback(CoerceNinePatchMarginValue)));

        /// <summary>
        /// Gets / sets nine patch margin in pixel
        /// Stretched regions / content regions : 
        /// +----+-------------+----+
        /// |    |  STRETCHED  |    |
        /// +----+-------------+----+
        /// |    |             |    |
        /// | S  |   CONTENT   |    |
        /// | T  |             |    |
        /// | R  |             |    |
        /// | E  |             |    |
        /// | T  |             |    |
        /// | C  |             |    |
        /// | H  |             |    |
        /// | E  |             |    |
        /// | D  |             |    |
        /// |    |             |    |
        /// +----+-------------+----+ 
        /// </summary>
        public Rect NinePatchMargin
        {
            // Only the margin-based path reads this value. Left and Top are the left and top
            // margins, while Width and Height are reused as the right and bottom margins, not as a
            // size.
            get { return (Rect)GetValue(NinePatchMarginProperty); }
            set { SetValue(NinePatchMarginProperty, value); }
        }

        /// <summary>
        /// Forwards to the virtual hook. The base hook is empty, because AffectsRender on the
        /// metadata already schedules a redraw.
        /// </summary>
        private static void OnNinePatchMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWNinePatchImage)d).OnNinePatchMarginChanged(e);
        }

        protected virtual void OnNinePatchMarginChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Accepts every value unchanged. Negative or oversized margins are clamped later, at
        /// render time, in OnRenderSimpleNinePatch.
        /// </summary>
        private static object CoerceNinePatchMarginValue(DependencyObject d, object value)
        {
            return value;
        }

        /// <summary>
        /// Identifies the Source dependency property.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(BitmapSource), typeof(IFWNinePatchImage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnSourceChanged)));

        /// <summary>
        /// Gets / sets  the source of the bitmap.
        /// </summary>
        public BitmapSource Source
        {
            get { return (BitmapSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWNinePatchImage)d).OnSourceChanged(e);
        }

        /// <summary>
        /// Reanalyses the new source and resets the cache. The next OnRender, triggered by
        /// AffectsRender, rebuilds what it needs.
        /// </summary>
        protected virtual void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // The values are compared as objects, so by reference. Assigning the same bitmap
            // instance again skips the analysis, but the layout-rounding line below still runs.
            if(e.OldValue != e.NewValue)
            {
                m_refBitmapToRender = null;

                if (Source != null)
                {
                    // Detection depends only on the string form of the source. A bitmap whose
                    // string form lacks the suffix goes to the margin-based path, even if it
                    // carries border markers.
                    String strFilename = Source.ToString();

                    if (!String.IsNullOrEmpty(strFilename) && strFilename.EndsWith(ANDROID_NINEPATCH_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        m_bIsSourceAnAndroid9Patch = true;

                        // At least 3 pixels per side are needed, so that removing one border pixel
                        // from each side leaves a content area of one pixel or more.
                        if(Source.PixelWidth > 2 && Source.PixelHeight >2)
                        {
                            // Converting to Bgra32 fixes the layout at 4 bytes per pixel.
                            // ComputeBitampToRender relies on that when it copies bytes and writes
                            // the result as Bgra32.
                            m_refOriginalBitmap = new CroppedBitmap(new FormatConvertedBitmap(Source, PixelFormats.Bgra32, null, 0), new Int32Rect(1, 1, Source.PixelWidth - 2, Source.PixelHeight - 2));
                            m_refOriginalBitmap.Freeze();

                            // Scans the uncropped Source, so each patch index is shifted down by
                            // one to match this cropped bitmap.
                            FindNinePatchRegions();
                        }
                        else
                        {
                            // Too small to hold both a border and content. ComputeBitampToRender
                            // then builds nothing, and OnRender draws Source unchanged, border
                            // included.
                            m_refOriginalBitmap = null;
                        }
                    }
                    else
                    {
                        m_bIsSourceAnAndroid9Patch = false;
                    }
                }
                else
                {
                    m_bIsSourceAnAndroid9Patch = false;
                }
            }

            // For Android sources ActualWidth and ActualHeight may be fractional.
            // ComputeBitampToRender rounds them itself when it chooses the target pixel size.
            UseLayoutRounding = !m_bIsSourceAnAndroid9Patch;
        }

        #endregion
       
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the IFWNinePatchImage class.
        /// </summary>
        public IFWNinePatchImage()
        {
            
        }

        /// <summary>
        /// Destructor of IFWNinePatchImage.
        /// </summary>
        ~IFWNinePatchImage()
        {
            // With true, Dispose(bool) skips SuppressFinalize and has nothing else to do.
            Dispose(true);
        }
        #endregion


        #region Public behaviours

        /// <summary>
        /// Rendering method
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // The flag is updated only in OnSourceChanged, so the path changes only when Source
            // changes.
            if (m_bIsSourceAnAndroid9Patch)
                OnRenderAndroidNinePatch(drawingContext);
            else
                OnRenderSimpleNinePatch(drawingContext);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Only removes the object from finalization. The cached bitmaps stay referenced by the
            // fields.
            Dispose(false);            
        }

        protected void Dispose( Boolean bCallByDestructor )
        {
            if (!bCallByDestructor)
                GC.SuppressFinalize(this);
        }

        #endregion

        #region Simple ninepatch algorithm

        /// <summary>
        /// Margin-based path: it crops the source into up to nine cells and draws each into its
        /// slot of the element's area. Every render crops afresh and caches nothing.
        /// </summary>
        protected void OnRenderSimpleNinePatch(DrawingContext drawingContext)
        {
            if (Source != null)
            {
                // The rectangle's Width and Height hold the right and bottom margins.
                double fNinePatchMarginLeft      = NinePatchMargin.Left;
                double fNinePatchMarginRight     = NinePatchMargin.Width;
                double fNinePatchMarginTop       = NinePatchMargin.Top;
                double fNinePatchMarginBottom    = NinePatchMargin.Height;

                // Uses the smaller of the control and source sizes in device-independent units.
                // Each margin is capped at half of it, so two opposite margins never overlap.
                double fMaxWidth  = Math.Min(ActualWidth, Source.Width);
                double fMaxHeight = Math.Min(ActualHeight, Source.Height);

                // Example: source 40 px wide at 96 DPI, ActualWidth 30, Left 20, right 10. Half of
                // min(30, 40) is 15, so left becomes 15 and right stays 10.
                fNinePatchMarginLeft   = Math.Max(0.0, Math.Min(fNinePatchMarginLeft, (int)(fMaxWidth / 2.0)));
                fNinePatchMarginRight  = Math.Max(0.0, Math.Min(fNinePatchMarginRight, (int)(fMaxWidth / 2.0)));
                fNinePatchMarginTop    = Math.Max(0.0, Math.Min(fNinePatchMarginTop, (int)(fMaxHeight / 2.0)));
                fNinePatchMarginBottom = Math.Max(0.0, Math.Min(fNinePatchMarginBottom, (int)(fMaxHeight / 2.0)));

                // Source boundaries in pixels, with the right and bottom ones measured back from
                // the far edges. In the example, nNPLeft is 15 and nNPRight is 40 - 10 = 30.
                int nNPLeft = (int)fNinePatchMarginLeft;
                int nNPRight = (int)(Source.PixelWidth - fNinePatchMarginRight);
                int nNPTop = (int)fNinePatchMarginTop;
                int nNPbottom = (int)(Source.PixelHeight - fNinePatchMarginBottom);

                // Destination boundaries: the corners keep the margin size, and the middle column
                // and row take the rest. In the example the target right is 30 - 10 = 20, so the
                // 15-pixel middle strip is squeezed into 5 units. Each cell below is drawn only
                // when its source extent is non-zero, so a zero margin drops that whole row or
                // column of cells.
                double fTargetNPLeft   = fNinePatchMarginLeft;
                double fTargetNPRight  = ActualWidth - fNinePatchMarginRight;
                double fTargetNPTop    = fNinePatchMarginTop;
                double fTargetNPbottom = ActualHeight - fNinePatchMarginBottom;

                //Render the top row
                if (nNPTop != 0)
                {
                    //top left
                    if (nNPLeft != 0)
                        drawingContext.DrawImage(CreateCroppedBitmap(Source, 0, 0, nNPLeft, nNPTop), new Rect(0, 0, fTargetNPLeft, fTargetNPTop));

                    //top middle
                    if (nNPRight - nNPLeft != 0)
                        drawingContext.DrawImage(CreateCroppedBitmap(Source, nNPLeft, 0, nNPRight, nNPTop), new Rect(fTargetNPLeft, 0, fTargetNPRight - fTargetNPLeft, fTargetNPTop));

                    //top right
                    if (Source.PixelWidth - nNPRight != 0)
                        drawingContext.DrawImage(CreateCroppedBitmap(Source, nNPRight, 0, Source.PixelWidth, nNPTop), new Rect(fTargetNPRight, 0, ActualWidth - fTargetNPRight, fTargetNPTop));
                }

                //Render the middle row
                if (nNPbottom - nNPTop != 0)
                {
                    //middle left
                    if (nNPLeft != 0)
                        drawingContext.DrawImage(CreateCroppedBitmap(Source, 0, nNPTop, nNPLeft, nNPbottom), new Rect(0, fTargetNPTop, fTargetNPLeft, fTargetNPbottom - fTargetNPTop));

                    //middle middle
                    if (nNPRight - nNPLeft != 0)
                        drawingContext.DrawImage(CreateCroppedBitmap(Source, nNPLeft, nNPTop, nNPRight, nNPbottom), new Rect(fTargetNPLeft, fTargetNPTop, fTargetNPRight - fTargetNPLeft, fTargetNPbottom - fTargetNPTop));

                    //middle right
                    if (Source.PixelWidth - nNPRight != 0)
                        drawingContext.DrawImage(CreateCroppedBitmap(Source, nNPRight, nNPTop, Source.PixelWidth, nNPbottom), new Rect(fTargetNPRight, fTargetNPTop, ActualWidth - fTargetNPRight, fTargetNPbottom - fTargetNPTop));
                }

                //Render the bottom row
                if (Source.PixelHeight - nNPbottom != 0)
                {
                    //bottom left
                    if (nNPLeft != 0)
                        drawingContext.DrawImage(CreateCroppedBitmap(Source, 0, nNPbottom, nNPLeft, Source.PixelHeight), new Rect(0, fTargetNPbottom, fTargetNPLeft, ActualHeight - fTargetNPbottom));

                    //bottom middle
                    if (nNPRight - nNPLeft != 0)
                        drawingContext.DrawImage(CreateCroppedBitmap(Source, nNPLeft, nNPbottom, nNPRight, Source.PixelHeight), new Rect(fTargetNPLeft, fTargetNPbottom, fTargetNPRight - fTargetNPLeft, ActualHeight - fTargetNPbottom));

                    //bottom right
                    if (Source.PixelWidth - nNPRight != 0)
                        drawingContext.DrawImage(CreateCroppedBitmap(Source, nNPRight, nNPbottom, Source.PixelWidth, Source.PixelHeight), new Rect(fTargetNPRight, fTargetNPbottom, ActualWidth - fTargetNPRight, ActualHeight - fTargetNPbottom));
                }
            }
        }

        /// <summary>
        /// Takes two corners, the second exclusive, and turns them into a width and height. For
        /// example, (15,0)-(30,40) becomes a 15 by 40 rectangle. The result is frozen before being
        /// handed to the drawing context.
        /// </summary>
        private CroppedBitmap CreateCroppedBitmap(BitmapSource refBitmapSource, int nX1, int nY1, int nX2, int nY2)
        {
            CroppedBitmap refCroppedBitmap = new CroppedBitmap(refBitmapSource, new Int32Rect(nX1, nY1, nX2 - nX1, nY2 - nY1));
            refCroppedBitmap.Freeze();
            return refCroppedBitmap;
        }

        #endregion

        #region Android ninepatch algorithm

        /// <summary>
        /// Draws the whole element from the cached stretched bitmap. The cache is built here, at
        /// render time, rather than in a resize handler.
        /// </summary>
        protected void OnRenderAndroidNinePatch(DrawingContext drawingContext)
        {
            if (Source != null)
            {
                // A rebuild happens on a first render after a Source change (cache null), or when
                // the size has moved by half a unit or more since the last build.
                if( Math.Abs(ActualWidth - m_fPreviousWidth) >= EPSILON || 
                    Math.Abs(ActualHeight - m_fPreviousHeight) > EPSILON ||
                    (Source != null && m_refBitmapToRender == null) )
                {
                    ComputeBitampToRender();
                }

                // The cache stays null only when no cropped bitmap exists. In that case the raw
                // source is drawn, border markers included.
                if(m_refBitmapToRender != null)
                    drawingContext.DrawImage(m_refBitmapToRender, new Rect(0, 0, ActualWidth, ActualHeight));
                else
                    drawingContext.DrawImage(Source, new Rect(0, 0, ActualWidth, ActualHeight));
            }
        }

        /// <summary>
        /// Find's the stretched region 
        /// </summary>
        protected void FindNinePatchRegions()
        {
            // The lists are replaced on every call, so marks from an earlier source never carry
            // over.
            m_lstLeftPatches  = new List<int>();
            m_lstTopPatches   = new List<int>();

            // Reads the full uncropped source, border included. Rows and columns of the border are
            // what this scan inspects.
            int nOGWidth         = Source.PixelWidth;
            int nOGHeight        = Source.PixelHeight;
            // The source is read as Bgra32, so indexing below uses 4 bytes per pixel. The
            // stride is the exact row width in bytes, with no padding.
            BitmapSource refBgraSource = new FormatConvertedBitmap(Source, PixelFormats.Bgra32, null, 0);
            int nBytesPerPixel   = BYTES_PER_PIXEL;
            // Bgra32 rows are exactly width * 4 bytes, so this stride leaves no padding in the
            // buffer.
            int nStride          = nOGWidth * nBytesPerPixel;
            byte[] pixels        = new byte[nStride * nOGHeight];

            refBgraSource.CopyPixels(pixels, nStride, 0);

            // 2.1. Left stretched region
            int offset;

            // Visits rows 1 to height-2 of column 0, skipping the two corner pixels. Row y becomes
            // index y-1 in the cropped bitmap.
            for (int y = 1; y < nOGHeight - 1; y++)
            {
                offset       = y * nOGWidth *nBytesPerPixel;
                byte r = pixels[offset];
                byte g = pixels[offset + 1];
                byte b = pixels[offset + 2];
                byte a = pixels[offset + 3];

                // Only fully opaque pure black counts as a mark. Because all three colour bytes
                // must be zero, the channel order of the format does not affect the test, and
                // partially transparent black is ignored.
                if (b == 0 && g == 0 && r == 0 && a == 255)
                {
                    m_lstLeftPatches.Add(y - 1);
                }
            }

            // 2.2. Top stretched region
            for (int x = 1; x < nOGWidth - 1; x++)
            {
                // Row 0, column x: the top border row, again skipping both corners.
                offset       = x * nBytesPerPixel;
                byte r = pixels[offset];
                byte g = pixels[offset + 1];
                byte b = pixels[offset + 2];
                byte a = pixels[offset + 3];

                if (b == 0 && g == 0 && r == 0 && a == 255)
                {
                    m_lstTopPatches.Add(x - 1);
                }
            }
        }

        /// <summary>
        /// Compute best bitmap that will be used in rendering.
        /// For performance perposes, we compute a bitmap only of size is changing (of the control and image) and save this bitmap
        /// to be as such from now.
        /// </summary>
        protected void ComputeBitampToRender()
        {
            // Cleared first so the cache stays null when no cropped bitmap exists.
            m_refBitmapToRender = null;

            // Without a cropped bitmap the previous size is not recorded either, so every Android
            // render retries and then falls back to drawing Source.
            if (m_refOriginalBitmap != null)
            {
                int nOriginalBitmapWidth  = m_refOriginalBitmap.PixelWidth;
                int nOriginalBitmapHeight = m_refOriginalBitmap.PixelHeight;
                // The target never shrinks below the cropped size. For example, a 50-pixel image
                // in a 30.4-wide control yields 50, and DrawImage then scales that bitmap down to
                // the element's size.
                int nTargetWidth          = (int)Math.Max(Math.Round(ActualWidth), nOriginalBitmapWidth);
                int nTargetHeight         = (int)Math.Max(Math.Round(ActualHeight), nOriginalBitmapHeight);

                // At exactly the cropped size no stretching is needed, and the image is copied as
                // is.
                if (nOriginalBitmapWidth != nTargetWidth || nOriginalBitmapHeight != nTargetHeight)
                {
                    // Each mapping lists, for every target row or column, the source row or column
                    // it copies.
                    List<int> lstXMapping = CalculateXMapping(nTargetWidth);
                    List<int> lstYMapping = CalculateYMapping(nTargetHeight);

                    // A null mapping means that axis has no marks. The image is then copied
                    // unscaled, and DrawImage stretches it uniformly, with no nine-patch behaviour
                    // on either axis.
                    if (lstXMapping != null && lstYMapping != null)
                    {
                        // Create Bitmap from target dimensions.
                        int       nBytesPerPixel         = m_refOriginalBitmap.Format.BitsPerPixel / 8;
                        // Source stride: 4 bytes per pixel, since the cropped bitmap was built
                        // from a Bgra32 conversion.
                        int       nOriginalBitmapByteSize= nOriginalBitmapWidth * nBytesPerPixel;
                        byte[]    arrOriginal            = new byte[nOriginalBitmapByteSize * nOriginalBitmapHeight];

                        m_refOriginalBitmap.CopyPixels(arrOriginal, nOriginalBitmapByteSize, 0);

                        // One target pixel per mapping entry, in the same byte layout as the
                        // source.
                        byte[] arrTmp = new byte[nTargetWidth * nTargetHeight * nBytesPerPixel];

                        // Nearest-pixel copy driven by the mappings. With a Y mapping of
                        // [0,1,1,1,2], target rows 1 to 3 all repeat source row 1.
                        for (int nRow = 0; nRow < nTargetHeight; nRow++)
                        {
                            int nSourceRow = lstYMapping[nRow];

                            for (int nColumn = 0; nColumn < nTargetWidth; nColumn++)
                            {
                                int nSourceColumn = lstXMapping[nColumn];

                                for (int nByteIndex = 0; nByteIndex < nBytesPerPixel; nByteIndex++)
                                {
                                    // Both indices are row * stride + column * 4 + channel, in
                                    // their respective buffers.
                                    int nSource           = nSourceRow * nOriginalBitmapWidth * nBytesPerPixel + nSourceColumn * nBytesPerPixel + nByteIndex;
                                    int nResultTmpRelIndx = nRow * nTargetWidth * nBytesPerPixel + nColumn * nBytesPerPixel + nByteIndex ;

                                    arrTmp[nResultTmpRelIndx] = arrOriginal[nSource];
                                }
                            }
                        }

                        // At 96 DPI, one pixel of the new bitmap equals one device-independent
                        // unit of the element.
                        m_refBitmapToRender = new WriteableBitmap(nTargetWidth, nTargetHeight, DPI, DPI, System.Windows.Media.PixelFormats.Bgra32, null);
                        m_refBitmapToRender.WritePixels(new Int32Rect(0, 0, nTargetWidth, nTargetHeight), arrTmp, nTargetWidth * nBytesPerPixel, 0);
                    }
                    else
                    {
                        // Reached when either axis lacks marks.
                        m_refBitmapToRender = new WriteableBitmap(m_refOriginalBitmap);
                    }
                }
                else
                {
                    m_refBitmapToRender = new WriteableBitmap(m_refOriginalBitmap);
                }

                // Frozen so the render path can draw it repeatedly without it being modified.
                if (m_refBitmapToRender != null)
                    m_refBitmapToRender.Freeze();


                // Stores the rounded, clamped target rather than the raw ActualWidth and
                // ActualHeight.
                m_fPreviousWidth    = nTargetWidth;
                m_fPreviousHeight   = nTargetHeight;
            }
        }

        /// <summary>
        /// Calculate horizontal bitmap mapping for nine patch.
        /// </summary>
        /// <param name="nTargetWidth">The target width.</param>
        /// <returns>The list of mapping elements or null.</returns>
        protected List<int> CalculateXMapping(int nTargetWidth)
        {
            // Null if no cropped bitmap exists, which the caller treats as no stretching.
            List<int> lstRet = null;
            
            if (m_refOriginalBitmap != null)
            {
                // Columns are governed by the marks in the top border row.
                lstRet = CalculateMapping(m_refOriginalBitmap.PixelWidth, nTargetWidth, m_lstTopPatches);
            }

            return lstRet;
        }

        /// <summary>
        /// Calculate vertical bitmap mapping for nine patch.
        /// </summary>
        /// <param name="nTargetHeight">The target height.</param>
        /// <returns>The list of mapping elements or null.</returns>
        protected List<int> CalculateYMapping(int nTargetHeight)
        {
            List<int> lstRet = null;
            
            if (m_refOriginalBitmap != null)
            {
                // Rows are governed by the marks in the left border column.
                lstRet = CalculateMapping(m_refOriginalBitmap.PixelHeight, nTargetHeight, m_lstLeftPatches);
            }

            return lstRet;
        }

        /// <summary>
        /// Calculate bitmap mapping based on source length and patches info.
        /// </summary>
        /// <param name="nSourceLength">The source bitmap length.</param>
        /// <param name="nTargetLength">The target length.</param>
        /// <param name="lstPatches">The list of patches.</param>
        /// <returns>The list of mapping elements or null.</returns>
        protected List<int> CalculateMapping(int nSourceLength, int nTargetLength, List<int> lstPatches)
        {
            // Stays null when there are no marks, and the caller then copies the image unscaled.
            List<int> lstRet = null;

            if (lstPatches != null && lstPatches.Count > 0)
            {
                lstRet = new List<int>(nTargetLength);

                // Extra pixels to share among the marked indices. The caller passes a target no
                // smaller than the source, so this is zero or positive.
                int nNbIterationPerStretchedElement = (nTargetLength - nSourceLength);
                int nSource                         = 0;
                int nIterations                     = 0;

                // Every index is emitted at least once and marked ones repeat, so the total is
                // exactly the target length. The loop therefore ends as nSource reaches
                // nSourceLength.
                while (nIterations < nTargetLength)
                {
                    // The position within the mark list decides which marks receive the leftover
                    // pixels.
                    int nIndex = lstPatches.IndexOf(nSource);

                    if (nIndex != -1)
                    {
                        // Example: source 10, target 15, marks [3,4] give 5 extra pixels. Each
                        // mark gets 5/2 + 1 = 3 copies, and the remainder 1 gives index 3 a
                        // fourth, for 8 + 4 + 3 = 15.
                        int nIteration = (nNbIterationPerStretchedElement / lstPatches.Count) + 1;

                        // The first (extra % count) marks in list order take one extra copy each,
                        // spreading the remainder.
                        if (nIndex < (nNbIterationPerStretchedElement % lstPatches.Count))
                        {
                            nIteration += 1;
                        }
                        
                        for (int nIter = 0; nIter < nIteration; nIter++)
                        {
                            // The insert position always equals the list's current count, so this
                            // appends.
                            lstRet.Insert(nIterations++, nSource);
                        }
                    }
                    else
                    {
                        // Unmarked indices appear exactly once, which keeps their pixel size
                        // fixed.
                        lstRet.Insert(nIterations++, nSource);
                    }

                    nSource += 1;
                }
            }

            return lstRet;
        }

        #endregion
    }
}
