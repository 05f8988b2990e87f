// Stands in for pdftron.PDF.PDFDraw of the pdftron PDFNet SDK, the page rasterizer. The stand-in
// draws no page content: it writes a plain white PNG of the page's size at the set resolution.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace pdftron.PDF
{
    public class PDFDraw : IDisposable
    {
        private double m_dDpi = 92;

        public void SetDPI(double dDpi)
        {
            m_dDpi = dDpi;
        }

        /// <summary>
        /// Writes the page as a PNG file; page sizes are in points (72 per inch).
        /// </summary>
        public void Export(Page refPage, string strFileName)
        {
            int nWidth = Math.Max(1, (int)Math.Round(refPage.GetPageWidth() / 72 * m_dDpi));
            int nHeight = Math.Max(1, (int)Math.Round(refPage.GetPageHeight() / 72 * m_dDpi));

            using (Bitmap refBitmap = new Bitmap(nWidth, nHeight, PixelFormat.Format24bppRgb))
            {
                using (Graphics refGraphics = Graphics.FromImage(refBitmap))
                {
                    refGraphics.Clear(Color.White);
                }
                refBitmap.Save(strFileName, ImageFormat.Png);
            }
        }

        public void Dispose()
        {
        }
    }
}
