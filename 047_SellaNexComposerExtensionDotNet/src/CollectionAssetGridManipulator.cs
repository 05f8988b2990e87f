
/*
 * Binds CollectionPanelsManipulator to AssetGridCollectionManipulationManager; the class adds no
 * members.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    public class CollectionAssetGridManipulator : CollectionPanelsManipulator<AssetGridCollectionManipulationManager>
    {
    }
}
