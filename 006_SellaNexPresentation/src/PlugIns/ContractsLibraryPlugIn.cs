using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Presentation.Librairies.PlugIns;

namespace SellaNex.Presentation.PlugIns
{
    /// <summary>
    /// "Contracts" contents are defined in this plug-in.
    /// </summary>
    [Export(typeof(IIFWCollectionViewsLibraryPlugIn))]
    [Export(typeof(IIFWDomainComponentsLibraryPlugIn))]
    [Export(typeof(IPlayerViewsLibraryPlugIn))]
    [Export(typeof(IIFWStylesLibraryPlugIn))]
    [Export(typeof(IIFWViewControlsLibraryPlugIn))]
    [Export(typeof(IIFWContainersLibraryPlugIn))]
    [Export(typeof(IIFWAssetViewsLibraryPlugIn))]
    [Export(typeof(IIFWInputVisualViewsLibraryPlugIn))]
    [Export(typeof(IIFWContractsLibraryPlugIn))]
	public class ContractsLibraryPlugIn : PlayerLibraryPlugIn
	{
        #region *** Class informations ***
        /*!
            \brief Gets the name of the plug-in.
         */
        public override string Name
        {
            // This text identifies the plug-in and is returned by all nine exported library
            // plug-in interfaces.
            get { return "Contracts"; }
        }
        /*!
            \brief Gets the description of the plug-in.
         */
        public override string Description
        {
            get { return "Contracts being handled by this plug-in are : ..."; }
        }
        /*!
            \brief Gets the author of the plug-in.
         */
        public override string Author
        {
            get { return "(c)SellaNex-2011"; }
        }
        #endregion

        /// <summary>
        /// The class is exported as a style plug-in yet returns false here, which switches off the
        /// style part for this plug-in.
        /// </summary>
        protected override bool IsStylePlugInEnabled
        {
            get { return false; }
        }
    }
}
