using System;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Services;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows;
namespace SellaNex.Composer.Contracts.Services {
	/// <summary>
	/// Interface of the service which manages drag and drop process.
	/// </summary>
	public interface IDragAndDropManager : IIFWService, IIFWServicesClient {

		/// <summary>
		/// Data currently being dragged; SetDraggedData and ResetData also act on it.
		/// </summary>
		object DraggedData {
			get;
			set;
		}

		/// <summary>
		/// Current drop target; SetDropTarget fills it.
		/// </summary>
		DropTarget DropTarget {
			get;
			set;
		}

		/// <summary>
		/// When true, the drop is not performed automatically.
		/// </summary>
		bool SkipAutomaticDrop {
			get;
			set;
		}

		/// <summary>
		/// Tells whether dropping is currently allowed.
		/// </summary>
		bool AllowDrop {
			get;
			set;
		}

		/// <summary>
		/// Tells whether a draggable item has focus.
		/// </summary>
		bool IsDraggableItemFocused {
			get;
			set;
		}

		/// <summary>
		/// Defines a command handling a set of dropped files from a tree item in explorer to the project medias.
		/// </summary>
		IFWDelegateCommand Drop {
			get;
		}
		/// <summary>
		/// Defines a command marking to open list collection wizard with the list of dropped excel file.
		/// </summary>
		IFWDelegateCommand CreateCollectionFromDroppedData {
			get;
		}

		/// <summary>
		/// Each drag event below has a Raise method so callers can trigger it.
		/// </summary>
		event EventHandler<IFWGenericEventArgs<object>> DragStarted;
		void RaiseDragStarted(object refDraggedObject);

		event EventHandler<IFWGenericEventArgs<object>> DragEntered;
		void RaiseDragEntered(object refDropZone);

		event DragEventHandler DragMovedOver;
		void RaiseDragMovedOver(DragEventArgs args);

		event EventHandler<IFWGenericEventArgs<object>> DragLeft;
		void RaiseDragLeft(object refDropZone);

		event EventHandler<IFWGenericEventArgs<object>> ItemDropped;
		void RaiseItemDropped(object refDropZone);

		event EventHandler<IFWGenericEventArgs<SellaNex.Composer.Common.Workspace.Panels.IPanelItemVM>> PanelItemDropped;
		void RaisePanelItemDropped(SellaNex.Composer.Common.Workspace.Panels.IPanelItemVM refItem);

		/// <summary>
		/// DragCompleted, DragEnded and DragCanceled report the possible ends of a drag.
		/// </summary>
		event EventHandler DragCompleted;
		void RaiseDragCompleted();

		event EventHandler DragEnded;
		void RaiseDragEnded();

		event EventHandler DragCanceled;
		void RaiseDragCanceled();

		event IFWGenericEventHandler<List<string>, List<string>> ExcelFilesDropped;
		/// <summary>
		/// Raises ExcelFilesDropped; lstAdditionalFiles is optional and defaults to null.
		/// </summary>
		void RaiseExcelFilesDropped(List<string> lstExcelFiles, List<string> lstAdditionalFiles = null);
		void SetDraggedData(object refDraggedObject);
		/// <summary>
		/// Sets the drop target with an optional position; nTargetIndex of -1 means no index given.
		/// </summary>
		void SetDropTarget(object refTargetModel, System.Nullable<System.Windows.Point> refTargetPosition = default(System.Nullable<System.Windows.Point>), int nTargetIndex = -1);
		/// <summary>
		/// Clears the drag data and drop target.
		/// </summary>
		void ResetData();
		/// <summary>
		/// Tells whether a drop on the given target type is allowed.
		/// </summary>
		bool IsAllowedDrop(DropTargetType refDropTargetType);
		/// <summary>
		/// Drops the given external asset.
		/// </summary>
		void DropExternalAsset(DesignLocalExternalAssetVM refDesignLocalExternalAssetVM);
	}
}
