// Stands in for pdftron.PDF.Convert of the pdftron PDFNet SDK, the converter of other documents
// to PDF. The SDK converts office documents through its virtual PDF printer driver, which does not
// exist here: the printer is never installed, office formats always require it, and a conversion
// that needs it throws.
using System;
using System.IO;

namespace pdftron.PDF
{
    public static class Convert
    {
        public static class Printer
        {
            /// <summary>
            /// No PDF printer driver is installed with the stand-in.
            /// </summary>
            public static bool IsInstalled()
            {
                return false;
            }

            public static void SetPrinterName()
            {
            }
        }

        /// <summary>
        /// Every format except PDF itself is converted through the printer in the SDK.
        /// </summary>
        public static bool RequiresPrinter(string strFilename)
        {
            return !string.Equals(Path.GetExtension(strFilename), ".pdf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Appends the pages of the file to the document; only PDF files can be read here.
        /// </summary>
        public static void ToPdf(PDFDoc refDoc, string strFilename)
        {
            if (RequiresPrinter(strFilename) && !Printer.IsInstalled())
                throw new NotSupportedException("Converting '" + Path.GetFileName(strFilename) + "' to PDF needs the PDF printer driver, which is not installed.");

            PDFDoc refSource = new PDFDoc(strFilename);
            refDoc.AppendPages(refSource);
        }
    }
}
