
/*
 * Binds CollectionPanelsManipulator to TimeLineCollectionManipulationManager; the class adds no
 * members.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    public class CollectionTimeLineManipulator : CollectionPanelsManipulator<TimeLineCollectionManipulationManager>
    {
    }
}
