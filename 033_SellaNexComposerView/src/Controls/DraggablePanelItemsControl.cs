/*
 * Wraps every item that is not already a DraggablePanelItem in a new DraggablePanelItem. Any touch
 * or mouse press that reaches the control clears the IsSelected flag of each selectable item view
 * model.
 */
using SellaNex.Composer.Common.Workspace.Panels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SellaNex.Composer.View.Controls
{
	public class DraggablePanelItemsControl : ItemsControl
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new DraggablePanelItem();
		}

		/// <summary>
		/// An item that already is a DraggablePanelItem serves as its own container, so it is not
		/// wrapped a second time.
		/// </summary>
		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is DraggablePanelItem;
		}

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);
		}

		protected override void ClearContainerForItemOverride(DependencyObject element, object item)
		{
			base.ClearContainerForItemOverride(element, item);
		}

		protected bool m_bIgnoreSelectectionChanges;

		protected override void OnTouchDown(TouchEventArgs e)
		{
			base.OnTouchDown(e);
			// Runs after the base handler for each press that reaches this control.
			UnselectAllItems();
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			UnselectAllItems();
		}

		/// <summary>
		/// Skips items that do not implement ISelectablePanelItemVM, and writes IsSelected only on
		/// items that are currently selected.
		/// </summary>
		protected void UnselectAllItems()
		{
			if (Items != null)
			{
				foreach (var item in Items)
				{
					if (item is ISelectablePanelItemVM)
					{
						if ((item as ISelectablePanelItemVM).IsSelected)
						{
							(item as ISelectablePanelItemVM).IsSelected = false;
						}
					}
				}
			}
		}
	}
}
