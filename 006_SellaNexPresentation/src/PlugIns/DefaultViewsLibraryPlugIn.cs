namespace SellaNex.Presentation.PlugIns
{
    using SellaNex.Assets.Librairies.PlugIns;
    using SellaNex.Presentation.Librairies.PlugIns;
    using System.ComponentModel.Composition;

    /// <summary>
    /// This class is a default view playerLibrary plug-in class declaration.
    /// </summary>
    [Export(typeof(IIFWStylesLibraryPlugIn))]
    [Export(typeof(IIFWAssetViewsLibraryPlugIn))]
    [Export(typeof(IIFWCollectionViewsLibraryPlugIn))]
    [Export(typeof(IIFWContainersLibraryPlugIn))]
    [Export(typeof(IIFWContractsLibraryPlugIn))]
    [Export(typeof(IIFWDomainComponentsLibraryPlugIn))]
    [Export(typeof(IIFWInputVisualViewsLibraryPlugIn))]
    [Export(typeof(IIFWViewControlsLibraryPlugIn))]
    [Export(typeof(IPlayerViewsLibraryPlugIn))]
    public class DefaultViewsLibraryPlugIn : PlayerLibraryPlugIn
    {
        /// <summary>
        /// Return NAme of Default Views PlugIn
        /// </summary>
        public override string Name
        {
            // Shown as this plug-in's display name; it is fixed text and carries no behaviour of
            // its own.
            get { return "Default layer and group view viewmodels"; }
        }

        /// <summary>
        /// return description of Default Views PlugIn
        /// </summary>
        public override string Description
        {
            get
            {
                return
                    "Default layer and group view viewmodels are ScatterView, Canvas viewmodels";
            }
        }

        /// <summary>
        /// return author of this PlugIn
        /// </summary>
        public override string Author
        {
            get { return "(c)SellaNex-2011"; }
        }

        /// <summary>
        /// Is the styles plug-in enabled
        /// </summary>
        protected override bool IsStylePlugInEnabled
        {
            // Returning false turns off the styles part of this plug-in, though the class is still
            // exported under the styles plug-in contract.
            get { return false; }
        }
    }
}
