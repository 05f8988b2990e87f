/*
 * Panel item view model that shows itself under the data-store category using the given experience
 * name. It reports itself available and not needing deployment. It supplies no external-asset
 * descriptors and no catalog.
 */
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
    public class CMSExternalAssetsRepositoryItemVM : AbstractRepositoryInterfaceAssetPanelItem
    {
        public override bool NeedsDeployment { get { return false; } }
        public CMSExternalAssetsRepositoryItemVM(IIFWServicesLocator refServicesLocator, string strExperienceName, List<string> lstDictionnaryNames)
            : base(refServicesLocator)
        {
            Name = strExperienceName;
            Description = "";
            Category = "SellaNex DataStore";
            Icon = new System.Uri("TBD: Snapshot of the dico");
            IsAvailable = true;
        }
        /// <summary>
        /// Both getters return null rather than empty results, so any caller that enumerates or
        /// dereferences them must check for null first.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<ComposerExternalAssetDescriptor> GetExternalAssetDescriptors()
        {
            return null;
        }
        public override ComposerCatalogDescriptor GetCatalogDescriptor()
        {
            return null;
        }
        protected override void ExecuteAddExternalAssetToPresentation(object param)
        {
        }
    }
}
