
/*
 * Binds CollectionPanelsManipulator to GroupLayoutCollectionManipulationManager; the class adds no
 * members.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    public class CollectionGroupLayoutManipulator : CollectionPanelsManipulator<GroupLayoutCollectionManipulationManager>
    {
    }
}
