using System;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Services
{
	/// <summary>
	/// A service to manage visual guides used by behaviors to show/move/connect assets on the design surface.
	/// Dynamic visual guides are magnetic: they often modify or align themself against near existing visual guides
	/// in order to be better used and positioned one against the others, making them suitable for visual design:
	/// a change to a visual guide may trigger successive changes to other linked visual guides.
	/// If IsMagnetismEnabled is true, these so-called magnetic movements will regularly be occuring 
	/// when changes to any dynamic magnetic visual guide are requested or performed.
	/// A typical example of visual guide is a timeline marker that is not dynamic while being
	/// magnetic (in order to superimpose on other timeline markers).
	/// A tangeant or control point on the surface is dynamic while not being magnetic.
	/// A typical example of magnetic visual guide that is not dynamic is the snapping line 
	/// that is automatically created when the user resizes an asset: the other assets align themself 
	/// against this visual guide.
	/// </summary>
	public class VisualGuidesManagementService : IFWViewModel, IVisualGuidesManagementService
	{
		// Model Events
		/// <summary>
		/// An event invoked when the value of the 'AreDynamicGuidesVisible' Property has changed.
		/// </summary>
		public event EventHandler<IFWPropertyChangedEventArgs<bool>> AreDynamicGuidesVisibleChanged;

		/// <summary>
		/// Copies of the old and new values are passed so handlers can react to the transition.
		/// </summary>
		protected void RaiseAreDynamicGuidesVisibleChanged(bool refOldValue, bool refNewValue)
		{
			if (AreDynamicGuidesVisibleChanged != null)
				AreDynamicGuidesVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}


		// properties
		protected bool m_refAreDynamicGuidesVisible = true;
		/// <summary>
		/// Defaults to true. Setting the same value raises nothing.
		/// </summary>
		public bool AreDynamicGuidesVisible
		{
			get { return m_refAreDynamicGuidesVisible; }
			set
			{
				bool refOldValue = m_refAreDynamicGuidesVisible;
				if (m_refAreDynamicGuidesVisible != value)
				{
					m_refAreDynamicGuidesVisible = value;

					// Order per change: the virtual hook first, then the binding notification,
					// then the typed event, so subclasses update state before any listener sees
					// it.
					HandleAreDynamicGuidesVisibleChanged(refOldValue, m_refAreDynamicGuidesVisible);
					NotifyPropertyChanged("AreDynamicGuidesVisible");
					RaiseAreDynamicGuidesVisibleChanged(refOldValue, m_refAreDynamicGuidesVisible);
				}
			}
		}


		// Model Events
		/// <summary>
		/// An event invoked when the value of the 'IsMagnetismEnabled' Property has changed.
		/// </summary>
		public event EventHandler<IFWPropertyChangedEventArgs<bool>> IsMagnetismEnabledChanged;

		protected void RaiseIsMagnetismEnabledChanged(bool refOldValue, bool refNewValue)
		{
			if (IsMagnetismEnabledChanged != null)
				IsMagnetismEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}


		// properties
		protected bool m_refIsMagnetismEnabled = true;
		/// <summary>
		/// Defaults to true, so magnetic movements occur until a caller turns them off.
		/// </summary>
		public bool IsMagnetismEnabled
		{
			get { return m_refIsMagnetismEnabled; }
			set
			{
				bool refOldValue = m_refIsMagnetismEnabled;
				if (m_refIsMagnetismEnabled != value)
				{
					m_refIsMagnetismEnabled = value;

					HandleIsMagnetismEnabledChanged(refOldValue, m_refIsMagnetismEnabled);
					NotifyPropertyChanged("IsMagnetismEnabled");
					RaiseIsMagnetismEnabledChanged(refOldValue, m_refIsMagnetismEnabled);
				}
			}
		}


		// Model Events
		/// <summary>
		/// An event invoked when the value of the 'Containables' Property has changed.
		/// </summary>
		public event EventHandler<IFWPropertyChangedEventArgs<IFWObservableCollection<object>>> ContainablesChanged;

		protected void RaiseContainablesChanged(IFWObservableCollection<object> refOldValue, IFWObservableCollection<object> refNewValue)
		{
			if (ContainablesChanged != null)
				ContainablesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<object>>(refOldValue, refNewValue));
		}


		// properties
		protected IFWObservableCollection<object> m_refContainables = new IFWObservableCollection<object>();
		/// <summary>
		/// Starts as an empty collection, not null. Replacing it with the same instance raises
		/// nothing, and changes to its contents do not go through this setter.
		/// </summary>
		public IFWObservableCollection<object> Containables
		{
			get { return m_refContainables; }
			set
			{
				IFWObservableCollection<object> refOldValue = m_refContainables;
				// Reference comparison: a different collection with equal contents still counts as
				// a change.
				if (m_refContainables != value)
				{
					m_refContainables = value;

					HandleContainablesChanged(refOldValue, m_refContainables);
					NotifyPropertyChanged("Containables");
					RaiseContainablesChanged(refOldValue, m_refContainables);
				}
			}
		}


		/// <summary>
		/// Empty hooks for subclasses; they run before NotifyPropertyChanged and the typed event.
		/// </summary>
		protected virtual void HandleAreDynamicGuidesVisibleChanged(bool refOldValue, bool refNewValue)
		{
		}

		protected virtual void HandleIsMagnetismEnabledChanged(bool refOldValue, bool refNewValue)
		{
		}

		protected virtual void HandleContainablesChanged(IFWObservableCollection<object> refOldValue, IFWObservableCollection<object> refNewValue)
		{
		}

		

	}
}
