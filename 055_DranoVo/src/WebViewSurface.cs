/*
 * A WPF control that shows one web view through a 32-bit BGRA WriteableBitmap kept at the view's
 * size. Initialize binds the view and builds a new bitmap only when the size changes. Paint copies
 * rectangles from the renderer's pixel buffer into the bitmap's back buffer, and Scroll shifts
 * rows already inside it. OnRender draws the result. Paint and Scroll do nothing until the
 * bitmap's pixel size equals the view's current width and height; both lock the bitmap while
 * copying and then mark all of it dirty.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Controls;
using System.ComponentModel.Composition;

using Awesomium.Core;
using Awesomium.Core.Data;
//---- Project References ----//
using SellaNex.WebBrowser;

namespace DranoVo
{
    class WebViewSurface : Control, ISurface, IDisposable
    {

        /// <summary>
        /// Null until Initialize succeeds, and null again after a failed creation or Dispose.
        /// </summary>
        private WriteableBitmap m_refBitmap;
        /// <summary>
        /// Once set, any other view passed to Initialize throws until Dispose clears this.
        /// </summary>
        private IWebView m_refWebView;

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void Initialize(IWebView view, int width, int height)
        {
            // -1 means no bitmap was replaced, so the finally block skips the collection.
            int genBefore = -1;
           
            if (m_refBitmap != null)
            {
                // At 96 dpi, Width and Height in device-independent units equal the pixel counts,
                // so an unchanged size keeps the current bitmap and its pixels.
                if (m_refBitmap.Width == width && m_refBitmap.Height == height)
                    return;

                // Cache the bitmap's generation before we dispose of it.
                genBefore = GC.GetGeneration(m_refBitmap);
                // Freeze it or else we'll crash the CLR when trying to dispose of it.
                if (m_refBitmap.CanFreeze)
                    m_refBitmap.Freeze();
            }
 
            // This runs after the size check, so a call with an unchanged size returns before the
            // view is compared or stored.
            if (m_refWebView != null && view != m_refWebView)
                throw new InvalidOperationException("You can't use a Surface with multiple WebViews");

            m_refWebView = view;

            try
            {

                // Bgra32 gives 4 bytes per pixel, which the pointer arithmetic in Paint and Scroll
                // relies on.
                m_refBitmap = new WriteableBitmap(width,
                    height,
                    96,
                    96,
                    PixelFormats.Bgra32,
                    BitmapPalettes.WebPaletteTransparent);

                // Queues an OnRender so the new bitmap is drawn.
                InvalidateVisual();
            }

            catch (AccessViolationException ex)
            {
                throw ex;
            }

            catch
            {
                // With no bitmap, Paint, Scroll and OnRender all skip their work until a later
                // Initialize succeeds.
                m_refBitmap = null;
            }

            // And try to collect it at the old bitmap's generation to reduce the prolonged garbage
            // from disposing of several large (undisposed) WriteableBitmaps.
            finally
            {
                if (genBefore > -1)
                    GC.Collect(genBefore, GCCollectionMode.Optimized);
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public unsafe void Paint(IntPtr srcBuffer,
            int srcRowSpan,
            AweRect srcRect,
            AweRect destRect)
        {
            if (m_refBitmap == null || m_refWebView == null || !this.IsVisible )
                return;

            // The copy loops use the view width as the back buffer's row length, so they run only
            // when it matches the bitmap.
            if (m_refWebView.Width != m_refBitmap.PixelWidth)
                return;

            if (m_refWebView.Height != m_refBitmap.PixelHeight)
                return;

            try
            {

                m_refBitmap.Lock();
                try
                {

                UInt32* pBackBuffer = (UInt32*)m_refBitmap.BackBuffer;
                UInt32* pSrcBuffer = (UInt32*)srcBuffer;

                // Bytes per copied row, e.g. a 100-pixel-wide srcRect gives 400.
                int destSpan = srcRect.Width * 4;
                // Counted in pixels, because pBackBuffer steps in UInt32 units; the back buffer is
                // treated as exactly one view width per row.
                int backBufferSpan = m_refWebView.Width;

                // Turns the source stride from bytes into pixels for the UInt32 pointer.
                srcRowSpan /= 4;

                // E.g. destRect at (10, 20) in an 800-wide view starts 10 + 800 × 20 = 16010
                // pixels in. Only srcRect's width and height size the copy.
                pBackBuffer += destRect.X + backBufferSpan * destRect.Y;
                pSrcBuffer += srcRowSpan * srcRect.Y + srcRect.X;
                for (int y = srcRect.Height; y > 0; --y)
                {
                    WebViewSurfaceInterop.CustomCopy(pBackBuffer, pSrcBuffer, destSpan);
                    pBackBuffer += backBufferSpan;
                    pSrcBuffer += srcRowSpan;
                }

                // The whole bitmap is marked dirty, not just destRect.
                m_refBitmap.AddDirtyRect(new Int32Rect(0, 0, m_refBitmap.PixelWidth, m_refBitmap.PixelHeight));

                }
                finally
                {
                    m_refBitmap.Unlock();
                }
            }

            catch { }

        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public unsafe void Scroll(int dx,
            int dy,
            AweRect clipRect)
        {

            if (m_refBitmap == null || m_refWebView == null || !this.IsVisible)
                return;

            if (m_refWebView.Width != m_refBitmap.PixelWidth)
                return;

            if (m_refWebView.Height != m_refBitmap.PixelHeight)
                return;

            // The area the content comes from: the clip size, offset by the scroll delta.
            AweRect source = new AweRect(dx, dy, clipRect.Width, clipRect.Height);
            AweRect damaged = clipRect;
            damaged.Intersect(source);

            // Negative deltas become positive start offsets and positive ones become 0. E.g. dy =
            // -30 on an 800×600 clip gives damaged (0, 0, 800, 570) and range (0, 30, 800, 570).
            Int32Rect range = new Int32Rect(Math.Abs(Math.Min(dx, 0)),
                    Math.Abs(Math.Min(dy, 0)),
                    damaged.Width,
                    damaged.Height);

            try
            {
                m_refBitmap.Lock();
                try
                {

                Byte* backBuffer = (Byte*)m_refBitmap.BackBuffer;
                UInt64 length = (UInt64)(damaged.Width * 4);

                // Rows move toward the top, so copying top-down reads each source row before it is
                // overwritten. In the dy = -30 example, row i + 30 goes to row i.
                if (range.Y > damaged.Y)
                {
                    for (int i = 0; i < range.Height; ++i)
                    {
                        UnsafeMethods.CopyMemory(backBuffer + (m_refWebView.Width * 4) * (i + damaged.Y) + damaged.X * 4,
                            backBuffer + (m_refWebView.Width * 4) * (i + range.Y) + range.X * 4,
                            length);
                    }
                }

                else
                {
                    // Rows move down (or stay), so going bottom-up keeps unread source rows
                    // intact. E.g. dy = 30 gives damaged.Y = 30 and range.Y = 0.
                    for (int i = range.Height - 1; i > -1; --i)
                    {
                        UnsafeMethods.CopyMemory(backBuffer + (m_refWebView.Width * 4) * (i + damaged.Y) + damaged.X * 4,
                            backBuffer + (m_refWebView.Width * 4) * (i + range.Y) + range.X * 4,
                            length);
                    }
                }

                m_refBitmap.AddDirtyRect(new Int32Rect(0, 0, m_refWebView.Width, m_refWebView.Height));

                }
                finally
                {
                    m_refBitmap.Unlock();
                }
            }

            catch { }
        }

        /// <summary>
        /// Draws the bitmap at its own size from the top-left corner, and draws nothing when there
        /// is no bitmap.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (m_refBitmap != null)
            {
                base.OnRender(drawingContext);
                drawingContext.DrawImage(m_refBitmap, new Rect(0, 0, m_refBitmap.Width, m_refBitmap.Height));
            }
        }

        public void Dispose()
        {
            // Frozen rather than released, matching how Initialize discards an old bitmap. The
            // view is let go too, so a view created again can bind the surface.
            if (m_refBitmap != null)
                m_refBitmap.Freeze();
            m_refBitmap = null;
            m_refWebView = null;
        }
    }
}
