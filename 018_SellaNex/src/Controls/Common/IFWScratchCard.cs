/*
 * Shows an image whose pixels the user erases by dragging with mouse or touch, and reports the
 * erased share as a percentage. SetSource converts the image to Bgra32, counts its non-transparent
 * pixels as the total to erase, and installs a WriteableBitmap as the displayed Source. The input
 * handlers capture the device on press and release it on release. Each move inside the control
 * calls ErasePixelsAround, which lowers the alpha of pixels under a square brush with cut corners
 * and updates ScratchedRatio, raising the bubbling ScratchedRatioChanged event. Every stroke point
 * is saved, so a later SetSource replays the strokes on the fresh bitmap. ResetScratchedCard
 * clears the saved strokes and reloads the image.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Events;
using SellaNex.Maths;

namespace SellaNex.Controls.Common
{
    public class IFWScratchCard : IFWImageControl
    {
        #region Class constructor

        static IFWScratchCard()
        {
            
            // Makes the control use the default style keyed by its own type rather than the base
            // class's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWScratchCard), new FrameworkPropertyMetadata(typeof(IFWScratchCard)));
        }

        #endregion

        #region Dependency properties

        #region BrushHarshness
        /// <summary>
        /// Harshness is coerced into the range 0 to 1 before the change callback turns it into an
        /// alpha amount per brush pass.
        /// </summary>
        public static readonly DependencyProperty BrushHarshnessProperty = DependencyProperty.Register("BrushHarshness", typeof(double), typeof(IFWScratchCard), new FrameworkPropertyMetadata(1.0, OnBrushHarshnessChanged, CoerceBrushHarshness));

        public double BrushHarshness
        {
            get { return (double)GetValue(IFWScratchCard.BrushHarshnessProperty); }
            set { SetValue(IFWScratchCard.BrushHarshnessProperty, value); }
        }

        private static void OnBrushHarshnessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWScratchCard scratchCard = (IFWScratchCard)d;

            double oldBrushHarshness = (double)e.OldValue;
            double newBrushHarshness = scratchCard.BrushHarshness;

            scratchCard.OnBrushHarshnessChanged(oldBrushHarshness, newBrushHarshness);
        }

        protected virtual void OnBrushHarshnessChanged(double oldBrushHarshness, double newBrushHarshness)
        {
            // Converts harshness to the alpha removed per brush pass. 1.0 gives 255, clearing a
            // pixel in one pass. 0.5 gives 127, so an opaque pixel of alpha 255 goes to 128, then
            // 1, then 0 over three passes. The field's initial 255 matches the default of 1.0,
            // which never raises this callback.
            m_nBrushHarshnessBase16 = (int)(255d * newBrushHarshness);
        }

        private static Object CoerceBrushHarshness(DependencyObject d, Object value)
        {
            double newValue = (double)value;
            if (newValue < 0.0)
            {
                newValue = 0.0;
            }
            else if (newValue > 1.0)
            {
                newValue = 1.0;
            }

            return newValue;
        }
        #endregion

        #region BrushSize
        /// <summary>
        /// Side length of the square brush in bitmap pixels. A change rebuilds the brush mask.
        /// </summary>
        public static readonly DependencyProperty BrushSizeProperty = DependencyProperty.Register("BrushSize", typeof(int), typeof(IFWScratchCard), new FrameworkPropertyMetadata(10, OnBrushSizeChanged, CoerceBrushSize));

        public int BrushSize
        {
            get { return (int)GetValue(IFWScratchCard.BrushSizeProperty); }
            set { SetValue(IFWScratchCard.BrushSizeProperty, value); }
        }

        private static void OnBrushSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWScratchCard scratchCard = (IFWScratchCard)d;

            int oldBrushSize = (int)e.OldValue;
            int newBrushSize = scratchCard.BrushSize;

            scratchCard.OnBrushSizeChanged(oldBrushSize, newBrushSize);
        }

        protected virtual void OnBrushSizeChanged(int oldBrushSize, int newBrushSize)
        {
            // The mask must match BrushSize, because ErasePixelsAround indexes it with offsets up
            // to BrushSize - 1.
            InitializeNotSquaredBrushMatrix();
        }

        private static Object CoerceBrushSize(DependencyObject d, Object value)
        {
            return (int)value;
        }
        #endregion

        #region ScratchedRatio
        /// <summary>
        /// Outside callers can only read this; this class and its subclasses set it through
        /// SetScratchedRatio.
        /// </summary>
        private static readonly DependencyPropertyKey ScratchedRatioPropertyKey = DependencyProperty.RegisterReadOnly("ScratchedRatio", typeof(int), typeof(IFWScratchCard), new FrameworkPropertyMetadata(0, OnScratchedRatioChanged));

        public static readonly DependencyProperty ScratchedRatioProperty = ScratchedRatioPropertyKey.DependencyProperty;

        public int ScratchedRatio
        {
            get { return (int)GetValue(IFWScratchCard.ScratchedRatioProperty);; }
        }

        protected void SetScratchedRatio(int value)
        {
            // Setting the same integer again raises no change callback, so ScratchedRatioChanged
            // fires only when the whole-percent value moves.
            SetValue(ScratchedRatioPropertyKey, value);
        }

        private static void OnScratchedRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWScratchCard scratchCard = (IFWScratchCard)d;

            int oldScratchedRatio = (int)e.OldValue;
            int newScratchedRatio = scratchCard.ScratchedRatio;

            scratchCard.OnScratchedRatioChanged(oldScratchedRatio, newScratchedRatio);
        }

        protected virtual void OnScratchedRatioChanged(int oldScratchedRatio, int newScratchedRatio)
        {
            // Raise the event indicating the scratched ratio has changed.
            RaiseScratchedRatioChangedEvent(oldScratchedRatio, newScratchedRatio);
        }
        #endregion

        #endregion

        #region Routed events

        #region ScratchedRatioChanged
        public static readonly RoutedEvent ScratchedRatioChangedEvent = EventManager.RegisterRoutedEvent("ScratchedRatioChanged", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<Int32, Int32>), typeof(IFWScratchCard));

        /// <summary>
        /// Occurs when the scratched ratio of the card changes.
        /// </summary>
        public event IFWGenericRoutedEventHandler<Int32, Int32> ScratchedRatioChanged
        {
            add { AddHandler(ScratchedRatioChangedEvent, value); }
            remove { RemoveHandler(ScratchedRatioChangedEvent, value); }
        }

        protected IFWGenericRoutedEventArgs<Int32, Int32> RaiseScratchedRatioChangedEvent(Int32 nOldValue, Int32 nNewValue)
        {
            return RaiseScratchedRatioChangedEvent(this, nOldValue, nNewValue);
        }

        /// <summary>
        /// Returns the args so a caller can inspect them after routing. A null target raises
        /// nothing and returns null.
        /// </summary>
        internal static IFWGenericRoutedEventArgs<Int32, Int32> RaiseScratchedRatioChangedEvent(DependencyObject target, Int32 nOldValue, Int32 nNewValue)
        {
            if (target == null)
                return null;

            IFWGenericRoutedEventArgs<Int32, Int32> refArgs = new IFWGenericRoutedEventArgs<Int32, Int32>(nOldValue, nNewValue);
            refArgs.RoutedEvent = ScratchedRatioChangedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, refArgs);

            return refArgs;
        }
        #endregion

        #endregion

        #region Public methods

        public IFWScratchCard()
            : base()
        {

        }

        #endregion

        #region Methods override

        protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            base.OnLoaded(sender, routedEventArgs);
            
            InitializeNotSquaredBrushMatrix();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            InitializeNotSquaredBrushMatrix();
        }
        #endregion

        #region Members
        protected WriteableBitmap m_refWriteableBitmap;
        protected int m_nErasedPixels = 0;
        protected int m_nMaxErasedPixels = 0;
        private int[,] m_arrNotSquaredBrushMatrix = new int[1, 1];
        private int m_nBrushHarshnessBase16 = 255;
        #endregion Members

        #region InputDevice bindings

        protected override void OnTouchDown(TouchEventArgs e)
        {
            OnInputDeviceDown(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            OnInputDeviceUp(e);
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            OnInputDeviceMove(e);
        }

        /// <summary>
        /// Marking the capture events handled stops them from bubbling to ancestors.
        /// </summary>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            OnInputDeviceDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            OnInputDeviceUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            OnInputDeviceMove(e);
        }

        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// This method is the default behavior for an input device (mouse or touch) down
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            // Takes the device only when nothing holds its capture, so a press while another
            // element has captured that device does not take it over.
            if (e.Device.GetCaptured() == null)
            {
                e.Handled = true;

                e.Device.Capture(this);
            }
        }

        /// <summary>
        /// This method is the default behavior for an input device (mouse or touch) move
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            // Moves count only while this control holds the capture. Because of the capture, moves
            // keep arriving outside the bounds, so positions outside the control are filtered out
            // before erasing.
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;

                try
                {
                    Point ptPosition = e.Device.GetPosition(this);

                    if (ptPosition.X >= 0 && ptPosition.Y >= 0 && (ptPosition.X < ActualWidth && ptPosition.Y < ActualHeight))
                        ErasePixelsAround(ptPosition);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// This method is the default behavior for an input device (mouse or touch) up
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;

                e.Device.Capture(null);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Clears the saved strokes before reloading, so SetSource has nothing to replay and the
        /// card is fully covered again.
        /// </summary>
        public void ResetScratchedCard()
        {
            m_lstErasedPoints.Clear();

            if (BitmapImage != null)
            {
                SetSource(BitmapImage.Bitmap);
            }

            m_nErasedPixels = 0;

            SetScratchedRatio(0);
        }

        /// <summary>
        /// Maps the control position to bitmap pixels, clips a BrushSize square centred there to
        /// the bitmap, and lowers alpha where the mask is set. For example, a bitmap 400 px wide
        /// shown at ActualWidth 200, touched at X 100, gives nX 200. With BrushSize 10, the square
        /// starts at 195 and covers columns 195 to 204.
        /// </summary>
        protected unsafe void ErasePixelsAround(Point ptPosition)
        {
            if (m_refWriteableBitmap != null)
            {
                int nX = (int)ptPosition.X;
                int nY = (int)ptPosition.Y;

                nX = (m_refWriteableBitmap.PixelWidth * nX) / (int)ActualWidth;
                nY = (m_refWriteableBitmap.PixelHeight * nY) / (int)ActualHeight;

                if (!m_bDisableSaveErasedPoint)
                {
                    // The point is stored in the source image's original size units, along with
                    // brush size, harshness and current width, so the replay in SetSource can
                    // rescale both position and brush.
                    Point ptSaved = new Point(ptPosition.X * BitmapImage.Source.OriginalWidth / ActualWidth, ptPosition.Y * BitmapImage.Source.OriginalHeight / ActualHeight);
                    m_lstErasedPoints.Add(new Tuple<Point, int, double, double>(ptSaved, BrushSize, BrushHarshness, ActualWidth));
                }

                int nBrushSize = BrushSize;
                int nHeight = BrushSize;

                nX -= nBrushSize / 2;
                nY -= nHeight / 2;

                int stix = 0;
                int stiy = 0;

                // Clipping at the left: a square starting at -3 gets stix 3, which skips the first
                // three mask columns. Its width shrinks by 3 and drawing starts at column 0. At
                // the right edge, only the width is trimmed.
                if (nX < 0)
                {
                    stix = -nX;
                    nBrushSize += nX;
                    nX = 0;
                }
                else if (nX + nBrushSize > m_refWriteableBitmap.PixelWidth)
                {
                    nBrushSize -= nX + nBrushSize - m_refWriteableBitmap.PixelWidth;
                }

                if (nY < 0)
                {
                    stiy = -nY;
                    nHeight += nY;
                    nY = 0;
                }
                else if (nY + nHeight > m_refWriteableBitmap.PixelHeight)
                {
                    nHeight -= nY + nHeight - m_refWriteableBitmap.PixelHeight;
                }

                Int32Rect int32Rect = new Int32Rect(nX, nY, nBrushSize, nHeight);

                // Lock gives exclusive access to BackBuffer. The Unlock in finally releases the
                // bitmap even if the loop throws.
                m_refWriteableBitmap.Lock();
                try
                {

                // The back buffer is walked through a byte pointer, so any pointer size works.
                byte* pStart = (byte*)m_refWriteableBitmap.BackBuffer;

                // Each Bgra32 pixel is 4 bytes, so offset 3 within a pixel is its alpha.
                pStart += nY * m_refWriteableBitmap.BackBufferStride;
                pStart += nX * 4;

                for (int y = 0; y < nHeight; y++)
                {
                    for (int x = 0; x < nBrushSize; x++)
                    {
                        byte* pCurrent = pStart;

                        // Transparent pixels are skipped, so each pixel is counted into
                        // m_nErasedPixels at most once, on the pass that brings its alpha to 0.
                        if (pCurrent[3] > 0)
                        {
                            if (m_arrNotSquaredBrushMatrix[stiy + y, stix + x] > 0)
                            {
                                int nAlpha = pCurrent[3] - m_nBrushHarshnessBase16;
                                if (nAlpha < 0)
                                {
                                    nAlpha = 0;
                                }

                                pCurrent[3] = (byte)nAlpha;
                            }

                            if (pCurrent[3] == 0)
                                m_nErasedPixels++;
                        }

                        pStart += 4;
                    }

                    // Moves from the end of the clipped row to the start of the next: the stride
                    // minus the bytes just walked.
                    pStart += m_refWriteableBitmap.BackBufferStride - 4 * nBrushSize;
                }
                
                // Only the touched rectangle is marked dirty, so only that region is re-rendered.
                m_refWriteableBitmap.AddDirtyRect(int32Rect);
                }
                finally
                {
                    m_refWriteableBitmap.Unlock();
                }

                // For example, 3000 erased pixels out of 12000 non-transparent ones give 0.25,
                // published as 25.
                double dRatio = m_nErasedPixels / (double) m_nMaxErasedPixels;
                
                SetScratchedRatio((int)(dRatio * 100d));
            }
        }
 
        /// <summary>
        /// Builds a BrushSize-square mask of 1s whose four corner blocks, each a fifth of the size,
        /// are 0. For BrushSize 10, nBound is 2, so the 2x2 block at each corner is never erased.
        /// It only runs once the control has a width and a bitmap exists, which is why OnLoaded,
        /// OnRenderSizeChanged and SetSource all call it.
        /// </summary>
        protected void InitializeNotSquaredBrushMatrix()
        {
            if (ActualWidth > 0 && m_refWriteableBitmap != null && m_refWriteableBitmap.PixelWidth > 0)
            {
                m_arrNotSquaredBrushMatrix = new int[BrushSize, BrushSize];

                int nBound = (int)(0.2 * BrushSize);

                for (int i = 0; i < BrushSize; i++)
                {
                    for (int j = 0; j < BrushSize; j++)
                    {
                        if ((i < nBound && j < nBound) ||
                            (i >= BrushSize - nBound && j >= BrushSize - nBound) ||
                            (i < nBound && j >= BrushSize - nBound) ||
                            (i >= BrushSize - nBound && j < nBound))
                        {
                            m_arrNotSquaredBrushMatrix[i, j] = 0;
                        }
                        else
                        {
                            m_arrNotSquaredBrushMatrix[i, j] = 1;
                        }
                    }
                }
            }
        }
        
        protected override void SetSource(BitmapImage source)
        {
            if (source != null)
            {
                // Converting to Bgra32 gives the 4-byte layout with alpha at offset 3 that
                // ErasePixelsAround relies on.
                var convertBitmap = new FormatConvertedBitmap();
                convertBitmap.BeginInit();

                convertBitmap.Source = source;
                convertBitmap.DestinationFormat = PixelFormats.Bgra32;
                convertBitmap.AlphaThreshold = 0;
                convertBitmap.EndInit();

                var format = convertBitmap;

                int stride = format.PixelWidth * 4; // 4 bytes per pixel
                int arraySize = format.PixelHeight * stride;
                var imageData = new byte[arraySize];

                format.CopyPixels(imageData, stride, 0);

                // Both counters restart for the new image. The total counts only pixels with alpha
                // above 0, since fully transparent pixels can never be erased.
                m_nMaxErasedPixels = 0;
                m_nErasedPixels = 0;

                for (int y = 0; y < format.PixelHeight; y++)
                {
                    for (int x = 0; x < format.PixelWidth; x++)
                    {
                        int nIndex = y * stride + (4 * x);
                        byte A = imageData[nIndex + 3];

                        if (A > 0)
                            m_nMaxErasedPixels++;
                    }
                }

                // The bitmap built from the converted frame becomes the displayed Source, so edits
                // to its back buffer show directly.
                m_refWriteableBitmap = new WriteableBitmap(format);

                Source = m_refWriteableBitmap;

                InitializeNotSquaredBrushMatrix();

                // Replay on new bitmap previous scratch motions
                int nInitialBrushSize = BrushSize;
                // The current brush is saved here and restored after the loop, because the replay
                // overwrites BrushSize and BrushHarshness.
                double dInitialBrushHarshness = BrushHarshness;
                // Each saved point is converted back from original-image units to current control
                // units. The brush is rescaled by the ratio of current to recorded ActualWidth:
                // size 10 recorded at width 200 becomes 20 at width 400. Setting BrushSize
                // rebuilds the mask through its change callback.
                foreach (var refItem in m_lstErasedPoints)
                {
                    int nCrrBrushSize = (int)(refItem.Item2 * ActualWidth / refItem.Item4);
                    if (BrushSize != nCrrBrushSize || !IFWMathHelper.Equal(BrushHarshness, refItem.Item3, 0.01))
                    {
                        BrushSize = nCrrBrushSize;
                        BrushHarshness = refItem.Item3;
                    }
                    Point ptErased = new Point(refItem.Item1.X * ActualWidth / BitmapImage.Source.OriginalWidth, refItem.Item1.Y * ActualHeight / BitmapImage.Source.OriginalHeight);

                    // The flag stops ErasePixelsAround from saving replayed points again, which
                    // would otherwise add duplicate entries to the list on every reload.
                    m_bDisableSaveErasedPoint = true;
                    ErasePixelsAround(ptErased);
                    m_bDisableSaveErasedPoint = false;
                }
                BrushSize = nInitialBrushSize;
                BrushHarshness = dInitialBrushHarshness;
            }
            else
            {
                Source = null;
            }
        }
        #endregion

        #region ErasedPoint

        /// <summary>
        /// Each entry holds the point in original-image units, BrushSize, BrushHarshness and the
        /// ActualWidth at the time of the stroke.
        /// </summary>
        private List<Tuple<Point, int, double, double>> m_lstErasedPoints = new List<Tuple<Point, int, double, double>>();
        private bool m_bDisableSaveErasedPoint = false;

        #endregion
    }
}
