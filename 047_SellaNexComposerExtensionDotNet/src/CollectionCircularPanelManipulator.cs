
/*
 * Binds CollectionPanelsManipulator to CircularPanelCollectionManipulationManager; the class adds
 * no members.
 */
namespace SellaNex.Composer.Extension.DotNet
{
	public class CollectionCircularPanelManipulator : CollectionPanelsManipulator<CircularPanelCollectionManipulationManager>
    {
	}
}
