/*
 * Exports, as an asset views library plug-in, a library that supplies only its name, description
 * and author text; every other behaviour comes from IFWAssetViewsLibraryPlugIn.
 */
using SellaNex.Assets.Librairies.PlugIns;
using System.ComponentModel.Composition;

namespace SellaNex.Assets.PlugIns
{
    [Export(typeof(IIFWAssetViewsLibraryPlugIn))]
    public class IFWExtensionsAssetsViewLibraryPlugIn : IFWAssetViewsLibraryPlugIn
    {
        #region Properties

        public override string Name { get { return "Common asset views"; } }

        public override string Description { get { return "Common asset views."; } }

        public override string Author { get { return "(c)SellaNex - 2013"; } }
        #endregion
    }
}
