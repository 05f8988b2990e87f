/*
 * Category view model titled "Additional installation required" that clears the inherited
 * m_bFilterUnavailableItem flag. Its ZZZ_ SortName compares after YYY_Unavailable.
 */
namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
    public class UntestableExternalAssetCategoryVM : ExternalAssetCategoryVM
    {
        public override string SortName { get { return "ZZZ_Untestable"; } }
        public UntestableExternalAssetCategoryVM() : base("Additional installation required")
        {
            m_bFilterUnavailableItem = false;
        }
    }
}
