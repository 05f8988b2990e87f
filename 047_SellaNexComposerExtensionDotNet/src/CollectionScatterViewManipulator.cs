
/*
 * Binds CollectionPanelsManipulator to PinboardCollectionManipulationManager; the class adds no
 * members.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    public class CollectionScatterViewManipulator : CollectionPanelsManipulator<PinboardCollectionManipulationManager>
    {
    }
}
