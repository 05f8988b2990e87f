#region Using directives
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.ServicesLocator.Interfaces;
#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// View VM DesignCefSharpFlashDocumentViewVM
    /// </summary>
    [DesignPartAssetViewDefinition(View = "CefSharpFlash")]
    public class DesignCefSharpFlashDocumentViewVM : DesignDefaultFlashDocumentViewVM
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignCefSharpFlashDocumentViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        public DesignCefSharpFlashDocumentViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {

        }

        #endregion
    }
}
