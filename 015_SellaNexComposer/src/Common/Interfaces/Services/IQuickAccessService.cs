/*
 * Service holding a quick-access properties section and its visibility, with events for visibility
 * changes and detected shortcuts.
 */
using System;
using System.Windows;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
namespace SellaNex.Composer.Common.Interfaces.Services {
	public interface IQuickAccessService : IIFWService {
		PropertiesSectionDescription PropertiesSection {
			get;
			set;
		}

		bool IsQuickAccessVisible {
			get;
		}

		/// <summary>
		/// Placement is described by the requestor's bounds, an orientation, and x and y offsets.
		/// </summary>
		void RequireQuickAccess(Rect requestorBounds, IFWOrientation placement, double offsetX, double offsetY);

		event IFWPropertyChangedEventHandler<bool> IsQuickAccessVisibleChanged;
		event EventHandler ShortcutQuickAccessDetected;
	}
}
