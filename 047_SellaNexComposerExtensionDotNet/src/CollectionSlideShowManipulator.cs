
/*
 * Binds CollectionPanelsManipulator to SlideShowCollectionManipulationManager; the class adds no
 * members.
 */
namespace SellaNex.Composer.Extension.DotNet
{
	public class CollectionSlideShowManipulator : CollectionPanelsManipulator<SlideShowCollectionManipulationManager>
    {
	}
}
