/*
 * Exports, as an input visual views library plug-in, a library that supplies only its name,
 * description and author text; every other behaviour comes from IFWInputVisualViewsLibraryPlugIn.
 */
using SellaNex.Assets.Librairies.PlugIns;
using System.ComponentModel.Composition;

namespace SellaNex.Assets.PlugIns
{
    [Export(typeof(IIFWInputVisualViewsLibraryPlugIn))]
    public class IFWExtensionsInputVisualViewsLibraryPlugIn : IFWInputVisualViewsLibraryPlugIn
    {
        #region Properties

        public override string Name { get { return "Common input controls"; } }

        public override string Description { get { return "Common input controls."; } }

        public override string Author { get { return "(c)SellaNex - 2013"; } }
        #endregion
    }
}
