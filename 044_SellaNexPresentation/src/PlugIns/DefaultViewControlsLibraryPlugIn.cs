/*
 * Declares a composition plug-in with no behaviour of its own beyond three descriptive strings. It
 * is exported under nine contract types, so any import of one of those library kinds can receive
 * this same class. Everything else it does comes from PlayerLibraryPlugIn.
 */
using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;

namespace SellaNex.Presentation.PlugIns
{
    #region IFWViewControlsLibraryPlugIn assets view plugin

    /// <summary>
    /// Each Export attribute registers the class under one more contract. Removing one hides the
    /// plug-in from imports of that type.
    /// </summary>
    [Export(typeof(Presentation.Librairies.PlugIns.IPlayerViewsLibraryPlugIn))]
    [Export(typeof(IIFWContractsLibraryPlugIn))]
    [Export(typeof(IIFWStylesLibraryPlugIn))]
    [Export(typeof(IIFWViewControlsLibraryPlugIn))]
    [Export(typeof(IIFWDomainComponentsLibraryPlugIn))]
    [Export(typeof(IIFWAssetViewsLibraryPlugIn))]
    [Export(typeof(IIFWContainersLibraryPlugIn))]
    [Export(typeof(IIFWCollectionViewsLibraryPlugIn))]
    [Export(typeof(IIFWInputVisualViewsLibraryPlugIn))]
    public class DefaultViewControlsLibraryPlugIn : PlayerLibraryPlugIn
    {
        #region IIFWLibraryPlugIn implementation

        public override string Name
        {
            get { return "Default asset views view model"; }
        }

        public override string Description
        {
            get { return "Default asset views view model are LanguageChooser, ..."; }
        }

        public override string Author
        {
            get { return "(c)SellaNex-2011"; }
        }

        #endregion
    }

    #endregion //IFWViewControlsLibraryPlugIn assets view plugin	
}
