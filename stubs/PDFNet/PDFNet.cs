// Stands in for pdftron.PDFNet of the pdftron PDFNet SDK: the start and end of the library's use.
// The stand-in holds no state; the key is not checked (the renderer draws plain pages anyway).
namespace pdftron
{
    public static class PDFNet
    {
        public static void Initialize(string strLicenseKey)
        {
        }

        public static void Terminate()
        {
        }
    }
}
