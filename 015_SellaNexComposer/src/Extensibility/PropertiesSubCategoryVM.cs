/*
 * View model for a named, positioned group of property views whose IsVisible follows its items.
 * IsVisible becomes true as soon as any tracked item reports visible and false once a rescan finds
 * no visible item. The Properties setter moves the ItemAdded, ItemRemoved and per-item
 * IsVisibleChanged subscriptions from the old collection to the new one. It then raises the
 * standard change notification and the typed PropertiesChanged event, which carries both the old
 * and the new value.
 */
using SellaNex.Composer.Common;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Extensibility
{
	public class PropertiesSubCategoryVM : IFWViewModel
	{
		#region Variables

		/// <summary>
		/// Starts true, so a group with no properties, or with an empty collection, counts as
		/// visible until an item reports hidden.
		/// </summary>
		protected bool					m_bIsVisible = true;
		protected string						m_strName;
		protected int								m_refPosition;
		protected IFWObservableCollection<NamedValueViewVM>	m_refProperties;

		#endregion

		#region Accessors

		public string Name
		{
			get { return m_strName; }
			set
			{
				if(m_strName != value)
				{
					m_strName = value;
					NotifyPropertyChanged("Name");
				}
			}
		}
		public int Position
		{
			get { return m_refPosition; }
			set
			{
				if(m_refPosition != value)
				{
					m_refPosition = value;
					NotifyPropertyChanged("Position");
				}
			}
		}

		public bool IsVisible
		{
			get
			{
				return m_bIsVisible;
			}

			set
			{
				if(m_bIsVisible != value)
				{
					m_bIsVisible = value;
					NotifyPropertyChanged("IsVisible");
				}
			}
		}

		public IFWObservableCollection<NamedValueViewVM> Properties
		{
			get { return m_refProperties; }
			set
			{
				// Used if the handler need the old value
				IFWObservableCollection<NamedValueViewVM> refOldValue = m_refProperties;

				if(m_refProperties != value)
				{
					m_refProperties = value;
					// Handlers are moved before notifying, so listeners see a collection that
					// already tracks visibility, including items already in the new collection.
					HandlePropertiesChanged(refOldValue, m_refProperties);
					NotifyPropertyChanged("Properties");
					RaisePropertiesChanged(refOldValue, m_refProperties);
				}
			}
		}
		/// <summary>
		/// Raised after the "Properties" notification with the old and new collections; it is not
		/// raised when the same instance is assigned again.
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWObservableCollection<NamedValueViewVM>> PropertiesChanged;

		protected void RaisePropertiesChanged(IFWObservableCollection<NamedValueViewVM> refOldValue, IFWObservableCollection<NamedValueViewVM> refNewValue)
		{
			if(PropertiesChanged != null)
				PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<NamedValueViewVM>>(refOldValue, refNewValue));
		}

		#endregion
		#region Methods

		/// <summary>
		/// Also seeds visibility from the items already in the new collection. For example, with
		/// the items [hidden, visible], the first item triggers a rescan that finds the second, so
		/// IsVisible becomes true. If the new collection is null or empty, IsVisible keeps its
		/// previous value.
		/// </summary>
		protected virtual void HandlePropertiesChanged(IFWObservableCollection<NamedValueViewVM> refOldValue, IFWObservableCollection<NamedValueViewVM> refNewValue)
		{
			if(refOldValue != null)
			{
				refOldValue.ItemAdded -= OnPropertiesItemAdded;
				refOldValue.ItemRemoved -= OnPropertiesItemRemoved;
				foreach(NamedValueViewVM refOldProperty in refOldValue)
					refOldProperty.IsVisibleChanged -= OnPropertyViewIsVisibleChanged;
			}
			if(refNewValue != null)
			{
				refNewValue.ItemAdded += OnPropertiesItemAdded;
				refNewValue.ItemRemoved += OnPropertiesItemRemoved;
				foreach(NamedValueViewVM refNewProperty in refNewValue)
				{
					refNewProperty.IsVisibleChanged += OnPropertyViewIsVisibleChanged;
					UpdateVisibility(refNewProperty.IsVisible);
				}
			}
		}
		/// <summary>
		/// Items added later are subscribed and counted toward visibility in the same way as items
		/// present when the collection was assigned.
		/// </summary>
		protected void OnPropertiesItemAdded(object sender, IFWGenericEventArgs<object> e)
		{
			NamedValueViewVM refProperty = e.Param as NamedValueViewVM;
			if(refProperty != null)
			{
				refProperty.IsVisibleChanged += OnPropertyViewIsVisibleChanged;

				UpdateVisibility(refProperty.IsVisible);
			}
		}
		/// <summary>
		/// Removal only unsubscribes the item; IsVisible is not recomputed here, so it keeps its
		/// current value.
		/// </summary>
		protected void OnPropertiesItemRemoved(object sender, IFWGenericEventArgs<object> e)
		{
			NamedValueViewVM refProperty = e.Param as NamedValueViewVM;
			if(refProperty != null)
			{
				refProperty.IsVisibleChanged -= OnPropertyViewIsVisibleChanged;
			}
		}

		void OnPropertyViewIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			UpdateVisibility(args.NewValue);
		}

		/// <summary>
		/// A visible report sets IsVisible to true at once. A hidden report rescans every item and
		/// stays true if any item is still visible. Properties must be non-null when bIsVisible is
		/// false, because the rescan enumerates it.
		/// </summary>
		protected void UpdateVisibility(bool bIsVisible)
		{
			if(bIsVisible)
			{
				IsVisible = true;
				return;
			}
			else
			{
				bool bNewIsVisible = false;
				foreach(NamedValueViewVM propertyView in Properties)
				{
					if(propertyView.IsVisible)
					{
						bNewIsVisible = true;
						break;
					}
				}
				IsVisible = bNewIsVisible;
			}
		}

		#endregion
	}
}
