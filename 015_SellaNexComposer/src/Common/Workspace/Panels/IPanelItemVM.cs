using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;


namespace SellaNex.Composer.Common.Workspace.Panels {
	#region Delegates
	/// <summary>
	/// Defines filtering function used to filter panel items.
	/// </summary>
	/// <returns>True if panel item matches the filter.</returns>
	public delegate bool PanelFilterItemDelegate(IPanelItemVM item);
	#endregion

	#region PanelItemsSizeState
	/// <summary>
	/// Defines a enum for sizes
	/// </summary>
	public enum PanelItemsSizeState {
		/// <summary>
		/// minimum size
		/// </summary>
		Minimum,
		/// <summary>
		/// normal size
		/// </summary>
		Normal,
		/// <summary>
		/// maximum size
		/// </summary>
		Maximum
	}
	#endregion

	#region PanelItemVisualState
	/// <summary>
	/// Defines available states for panel items.
	/// </summary>
	public enum PanelItemVisualState {
		/// <summary>
		/// Default state.
		/// </summary>
		Normal,

		/// <summary>
		/// Item is displayed as a list element.
		/// </summary>
		List,

		/// <summary>
		/// Item is displayed with more details.
		/// </summary>
		FullDetails,

		/// <summary>
		/// Item is displayed as minimized.
		/// </summary>
		Minimized
	}
	#endregion

	#region PanelItemSelectionMode
	/// <summary>
	/// Defines available selection modes.
	/// </summary>
	public enum PanelItemSelectionMode {
		/// <summary>
		/// Only one item is selected at a time. The last selected item becomes the anchor.
		/// </summary>
		Single,

		/// <summary>
		/// The selected item are toggled. The last selected item becomes the anchor.
		/// </summary>
		Toggle,

		/// <summary>
		/// Items are selected from the last selected item during the anchor creation to the currently selected item.
		/// </summary>
		Range,

		/// <summary>
		/// Items are toggled from the last selected item during the anchor creation to the currently selected item.
		/// </summary>
		ToggleRange
	}
	#endregion

	/// <summary>
	/// Panel items view model.
	/// </summary>
	public interface IPanelItemVM {
		/// <summary>
		/// Name, description, icon and category are read-only display data of the item.
		/// </summary>
		string Name { get; }
		string Description { get; }
		Uri Icon { get; }
		string Category { get; }
		/// <summary>
		/// How the item is currently displayed.
		/// </summary>
		PanelItemVisualState VisualState { get; set; }
		/// <summary>
		/// True when the item matches the given search words.
		/// </summary>
		bool Match(List<string> words);
	}

	/// <summary>
	/// Panel item that can be selected; IsSelectedChanged signals selection changes.
	/// </summary>
	public interface ISelectablePanelItemVM : IPanelItemVM {
		bool IsSelected { get; set; }
		event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;
	}

	/// <summary>
	/// Group of panel items shown under a category name.
	/// </summary>
	public interface IPanelItemsCategoryVM {
		string Name { get; }
		bool IsExpanded { get; set; }
		event IFWPropertyChangedEventHandler<bool> IsExpandedChanged;
		IFWObservableCollection<IPanelItemVM> Items { get; }
		/// <summary>
		/// Sorts items by the named property, ascending unless told otherwise.
		/// </summary>
		void SortItems(string propertyName, bool ascending = true);
		/// <summary>
		/// Filters the items by a text pattern.
		/// </summary>
		void FilterItems(string pattern);
		/// <summary>
		/// ApplyFilterMode adds a filter mode and RemoveFilterMode takes it off again.
		/// </summary>
		void ApplyFilterMode(PanelFilterMode filter);
		void RemoveFilterMode(PanelFilterMode filter);
		/// <summary>
		/// Collects items between from and to for range selection; selectionStarted carries state
		/// across categories and stop reports that the end was reached.
		/// </summary>
		List<ISelectablePanelItemVM> GetRangeSelection(ISelectablePanelItemVM from, ISelectablePanelItemVM to, bool selectionStarted, out bool stop);
	}
}
