namespace SellaNex.Presentation.PlugIns
{
    using SellaNex.Assets.Librairies.PlugIns;
    using SellaNex.Presentation.Librairies.PlugIns;
    using System.ComponentModel.Composition;

    /// <summary>
    /// This class is a domain components playerLibrary plug-in class declaration.
    /// </summary>
    [Export(typeof(IIFWAssetViewsLibraryPlugIn))]
    [Export(typeof(IIFWCollectionViewsLibraryPlugIn))]
    [Export(typeof(IIFWContainersLibraryPlugIn))]
    [Export(typeof(IIFWContractsLibraryPlugIn))]
    [Export(typeof(IIFWDomainComponentsLibraryPlugIn))]
    [Export(typeof(IIFWInputVisualViewsLibraryPlugIn))]
    [Export(typeof(IIFWStylesLibraryPlugIn))]
    [Export(typeof(IIFWViewControlsLibraryPlugIn))]
    [Export(typeof(IPlayerViewsLibraryPlugIn))]
    public class DomainComponentsLibraryPlugIn : PlayerLibraryPlugIn
    {
        /// <summary>
        /// Return NAme of Domain Components PlugIn
        /// </summary>
        public override string Name
        {
            // Display name of the domain components plug-in; both plug-ins derive from
            // PlayerLibraryPlugIn and differ only in these descriptive values.
            get { return "Domain Components"; }
        }

        /// <summary>
        /// return description of Domain Components PlugIn
        /// </summary>
        public override string Description
        {
            get
            {
                return
                    "DC being handled by this plug-in are :...";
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
            // Returning false turns off the styles part of this plug-in, though it is still
            // exported under the styles plug-in contract.
            get { return false; }
        }
    }
}
