/*
 * Finds the master model behind a visual, and attaches a master model to an asset view model.
 * GetMasterModelFromVisualVM climbs from the visual to its parent collection, then to the realized
 * item for that visual, then to the item's provider, and returns null at the first link that is
 * missing or of another type. SetMasterToAssetFromMasterModel gives the asset a new master view
 * and then stores the master as its "RootVisual" parameter input.
 */
namespace SellaNex.Presentation.ViewModel.Master
{
    using Assets.Assets;
    using Assets.AssetViews;
    using Assets.Collections;
    using Assets.Composites;

    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.ViewModel.Visuals.Collection;
    using Visuals;

    /// <summary>
    /// Helper methods for a Master
    /// </summary>
    public static class MasterHelper
    {
        /// <summary>
        /// Gets the Master Model from a Visual ViewModel
        /// </summary>
        /// <param name="refVisualVM">the Corresponding ViewModel</param>
        /// <returns>the Master</returns>
        public static PropertyValueModel GetMasterModelFromVisualVM(Assets.Visuals.IFWVisualVM refVisualVM)
        {
            if (refVisualVM != null)
            {
                // Only a visual whose parent is a collection view model can have a master; any
                // other parent yields null.
                var refParentVMCollectionVM = refVisualVM.Parent as IFWCollectionVM;
                if (refParentVMCollectionVM == null)
                {
                    return null;
                }

                // The `as` cast passes null for a visual that is not containable.
                var refIFWCollectionRealizedItemVM = refParentVMCollectionVM.GetRealizedItemFromVisual(refVisualVM as Assets.Visuals.IFWContainableVisualVM);
                if (refIFWCollectionRealizedItemVM == null)
                {
                    return null;
                }

                // Only items supplied by a data-source provider carry a master; other providers
                // yield null.
                var refDataSourceCollectionItemProviderVM = refIFWCollectionRealizedItemVM.Provider as DataSourceCollectionItemProviderVM;
                if (refDataSourceCollectionItemProviderVM == null)
                {
                    return null;
                }

                return refDataSourceCollectionItemProviderVM.Master;
            }

            return null;
        }

        /// <summary>
        /// Sets a Master to a ViewModel Asset.
        /// </summary>
        /// <param name="refAssetVM">The Asset</param>
        /// <param name="refMasterModel">The Master</param>
        public static void SetMasterToAssetFromMasterModel(IFWAssetVM refAssetVM, PropertyValueModel refMasterModel)
        {
            if (refAssetVM == null)
            {
                return;
            }

            // Each call replaces the asset's current view with a new MasterViewVM that uses the
            // asset's own services locator.
            refAssetVM.AssetView = new MasterViewVM() { ServicesLocator = refAssetVM.ServicesLocator };
            refAssetVM.SetPartPropertyValue(IFWCompositePartTypes.ePart_ParameterInput, "RootVisual", refMasterModel);
        }
    }
}
