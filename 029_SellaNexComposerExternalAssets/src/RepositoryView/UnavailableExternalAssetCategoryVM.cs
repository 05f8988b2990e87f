/*
 * Category view model titled "Available for testing only" that clears the inherited
 * m_bFilterUnavailableItem flag and uses a YYY_ prefixed SortName.
 */
namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
    public class UnavailableExternalAssetCategoryVM : ExternalAssetCategoryVM
    {
        public override string SortName { get { return "YYY_Unavailable"; } }

        public UnavailableExternalAssetCategoryVM() : base("Available for testing only")
        {
            m_bFilterUnavailableItem = false;
        }
    }
}
