// Stands in for pdftron.PDF.Page of the pdftron PDFNet SDK: one page of a document and its size
// in points (1/72 inch), from its MediaBox.
namespace pdftron.PDF
{
    public class Page
    {
        private readonly double m_dWidth;
        private readonly double m_dHeight;

        internal Page(double dWidth, double dHeight)
        {
            m_dWidth = dWidth;
            m_dHeight = dHeight;
        }

        public double GetPageWidth()
        {
            return m_dWidth;
        }

        public double GetPageHeight()
        {
            return m_dHeight;
        }
    }
}
