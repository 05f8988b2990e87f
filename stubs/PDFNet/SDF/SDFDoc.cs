// Stands in for pdftron.SDF.SDFDoc of the pdftron PDFNet SDK: only its save options, which the
// stand-in's PDFDoc.Save accepts and does not need.
namespace pdftron.SDF
{
    public class SDFDoc
    {
        public enum SaveOptions
        {
            e_linearized = 16
        }
    }
}
