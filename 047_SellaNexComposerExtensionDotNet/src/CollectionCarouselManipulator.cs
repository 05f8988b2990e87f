
/*
 * Binds CollectionPanelsManipulator to CarouselCollectionManipulationManager; the class adds no
 * members.
 */
namespace SellaNex.Composer.Extension.DotNet
{
	public class CollectionCarouselManipulator : CollectionPanelsManipulator<CarouselCollectionManipulationManager>
    {
	}
}
