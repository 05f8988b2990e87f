/*
 * Container control contract adding a drag-and-drop refresh event and an orientation-driven
 * behavior update.
 */
namespace SellaNex.Assets.Controls
{
	using System.Windows;
	using SellaNex.Common;

	public interface IIFWDragAndDroppableContainerControl
		: IIFWContainerControl
	{
		event RoutedEventHandler UpdateDragAndDropRequested;
		void UpdateDragDropBehavior(IFWOrientation refOrientation);
	}
}
