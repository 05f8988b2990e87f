/*
 * Extends a panel item with drag support: settable dragged data and a CanBeDragged flag, each with
 * a change event, plus a settable services locator and a read-only drag ghost key.
 */
using SellaNex.Composer.Services ;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Composer.Common.Workspace.Panels {
	/// <summary>
	/// Defines a draggable panel item having a value
	/// </summary>
	public interface IDraggablePanelItemVM : IPanelItemVM {
		object DraggedData {
			get;
			set;
		}

		event IFWPropertyChangedEventHandler<object> DraggedDataChanged;
		IIFWServicesLocator ServicesLocator {
			get;
			set;
		}
		bool CanBeDragged {
			get;
			set;
		}
		event IFWPropertyChangedEventHandler<bool> CanBeDraggedChanged;
		string DragGhostKey {
			get;
		}
	}
}
