using System;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Workspace.Settings ;
using SellaNex.Composer.Common.ViewModel ;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common ;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Contracts.Services {
	/// <summary>
	/// Defines an interface of a service which allows client to mark a value as source or target. 
	/// When the service knows both value it will notify interested client elements to create a binding between them.
	/// </summary>
	public interface IBindingPickerService : IIFWService {
		/// <summary>
		/// Current state of the picker; CurrentPickerStateChanged signals changes.
		/// </summary>
		BindingPanelState CurrentPickerState {
			get;
		}
		/// <summary>
		/// Value marked as source; once source and target are both set, a binding is requested.
		/// </summary>
		DesignNamedValueVM CurrentBindingSource {
			get;
		}
		DesignNamedValueVM CurrentBindingTarget {
			get;
		}

		event IFWPropertyChangedEventHandler<BindingPanelState> CurrentPickerStateChanged;
		event IFWPropertyChangedEventHandler<DesignNamedValueVM> CurrentBindingSourceChanged;
		event IFWPropertyChangedEventHandler<DesignNamedValueVM> CurrentBindingTargetChanged;

		/// <summary>
		/// Enters binding mode, optionally for a given panel zone.
		/// </summary>
		void SwitchToBindingMode(PanelZone zone = PanelZone.Undefined);
		void LeaveBindingMode();
		void SetBindingSource(DesignNamedValueVM refSource);
		/// <summary>
		/// Marks the target for the requesting client, with an optional position.
		/// </summary>
		void SetBindingTarget(BindingServiceClientVM refClient, DesignNamedValueVM refTarget, System.Nullable<System.Windows.Point> ptPosition = default);		
		/// <summary>
		/// Cancels picking for the given client only.
		/// </summary>
		void CancelPicking(BindingServiceClientVM refClient);
		/// <summary>
		/// Cancels any picking or binding in progress, whatever the client.
		/// </summary>
		void CancelAnyPickingOrBinding();

		/// <summary>
		/// Highlights the source bound to the given target.
		/// </summary>
		void HighlightValueBindingSource(DesignNamedValueVM refTarget);
		/// <summary>
		/// Moves to the source of the given bound value.
		/// </summary>
		void NavigateToSource(DesignBindingValueVM refValue);
		/// <summary>
		/// Opens converter edition between source and target, from the source composite and
		/// property path.
		/// </summary>
		void EditConverter(DesignNamedValueVM refBindingSourceValue, DesignNamedValueVM refBindingTargetValue, OriginalBindingTypes eOriginalBindingType, CompositeModel refSourceComposite, string strSourcePropertyPath);
	}
}
