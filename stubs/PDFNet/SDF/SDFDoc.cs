// Stands in for pdftron.SDF.SDFDoc of the pdftron PDFNet SDK: only its save options, which the
// stand-in's PDFDoc.Save accepts and does not need.
namespace pdftron.SDF
{
    public class SDFDoc
    {
        public enum SaveOptions
        {
            e_incremental = 1,
            e_remove_unused = 2,
            e_hex_strings = 4,
            e_omit_xref = 8,
            e_linearized = 16,
            e_compatibility = 32
        }
    }
}
