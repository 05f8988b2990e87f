/*
 * Registers the HTML5Greybox view with only a constructor, so every property, trigger and layout
 * decision is left to DesignPartAssetViewDefinitionVM.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Attributes;


namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartAssetViewDefinition(View = "HTML5Greybox")]
    public class DesignHTML5GreyboxViewVM : DesignPartAssetViewDefinitionVM
    {
        #region PROPERTIES DEFINITION

        /// <summary>
        /// Forwards the locator to the base; there is no further setup.
        /// </summary>
        public DesignHTML5GreyboxViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion

    }
}
