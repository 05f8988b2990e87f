
/*
 * Binds CollectionPanelsManipulator to AssetFlowCollectionManipulationManager; the class adds no
 * members.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    public class CollectionAssetFlowManipulator : CollectionPanelsManipulator<AssetFlowCollectionManipulationManager>
    {
    }
}
