/*
 * Trigger action that walks up the visual tree from its item to the nearest IFWScatterView and
 * asks it to bring the item to the foreground; if no such ancestor exists, nothing happens.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace SellaNex.Controls.ItemsCollections.Actions
{
	public class IFWScatterViewItemBringToFrontAction : TriggerAction<IFWScatterViewItem>
	{
		protected override void Invoke(object parameter)
		{
			DependencyObject parentItem = AssociatedObject;
			while (parentItem != null && !(parentItem is IFWScatterView))
			{
				parentItem = VisualTreeHelper.GetParent(parentItem);
			}
			var parentIFWScatterView = parentItem as IFWScatterView;
			if (parentIFWScatterView != null)
			{
				parentIFWScatterView.SetOnForeground(AssociatedObject);
			}
		}
	}
}
