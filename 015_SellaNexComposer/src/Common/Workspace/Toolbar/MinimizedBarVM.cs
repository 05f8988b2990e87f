using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;


namespace SellaNex.Composer.Common.Workspace.Toolbar
{
	/// <summary>
	/// View model that represents <see cref="IPanel"/>s that are currently hidden (<see cref="IVisible.IsMinimized"/>).
	/// </summary>
	public class MinimizedBarVM : IFWViewModel, IIFWServicesClient
	{

			/// <summary>
			/// Gets or sets the services locators.
			/// </summary>
			/// <value>The services locators.</value>
			public IIFWServicesLocator ServicesLocator { get; set;}

		#region Items

		/// <summary>The items.</summary>
		protected IFWObservableCollection<IPanel> m_refItems;
		/// <summary>The items changed event.</summary>
		#pragma warning disable 67 // <- To remove warning "The event is never used"
		new public event IFWPropertyChangedEventHandler<IFWObservableCollection<IPanel>> ItemsChanged;
		#pragma warning restore
		/// <summary>
		/// Accessor and mutator to the property <see cref="Items"/>.
		/// </summary>
		/// <value>The items.</value>
		public IFWObservableCollection<IPanel> Items
		{
			// The setter is protected, so outside code adds and removes panels in the existing
			// collection instead of swapping it.
			protected set
			{
				var refOldValue = m_refItems;
				if (ValidateItemsChange (refOldValue, value)) 
				{
					m_refItems = value;
					// The hook runs before notification so bindings that react to the new
					// collection already find its handlers in place.
					HandleItemsChanged (refOldValue, m_refItems);
					NotifyPropertyChanged ("Items");
					RaiseItemsChanged (refOldValue, m_refItems);
				}
			}
			get
			{
				return m_refItems;
			}
		}

		/// <summary>
		/// Raises an <see cref="ItemsChanged"/> event.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseItemsChanged (IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refNewValue)
		{
			if (ItemsChanged != null)
				ItemsChanged (this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IPanel>> (refOldValue, refNewValue));
		}

		/// <summary>
		/// Checks whether the change of <see cref="Items"/> is valid.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refRequestedValue">The requested value.</param>
		/// <returns><c>true</c> if the new value is valid, <c>false</c> otherwise.</returns>
		protected virtual bool ValidateItemsChange (IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Handles the change of the <see cref="Items"/> property.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected virtual void HandleItemsChanged (IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refNewValue)
		{
			// Handlers are detached from the outgoing collection so it no longer drives IsVisible
			// on this bar once replaced or cleared.
			if (refOldValue != null)
			{
				refOldValue.ItemAdded -= OnPanelAdded;
				refOldValue.ItemRemoved -= OnPanelRemoved;
			}

			// A null collection is allowed, as Dispose sets one; then no handlers are attached and
			// IsVisible stops tracking.
			if (refNewValue != null)
			{
				refNewValue.ItemAdded += OnPanelAdded;
				refNewValue.ItemRemoved += OnPanelRemoved;
			}
		}

		#endregion

		#region Width

		/// <summary>The width.</summary>
		protected int m_refWidth;
		/// <summary>The width changed event.</summary>
		#pragma warning disable 67 // <- To remove warning "Event not used"
		new public event IFWPropertyChangedEventHandler<int> WidthChanged;
		#pragma warning restore
		/// <summary>
		/// Accessor and mutator to the property <see cref="Width"/>.
		/// </summary>
		public int Width
		{
			set
			{
				var refOldValue = m_refWidth;
				if (ValidateWidthChange (refOldValue, value))
				{
					m_refWidth = value;
					HandleWidthChanged (refOldValue, m_refWidth);
					NotifyPropertyChanged ("Width");
					RaiseWidthChanged (refOldValue, m_refWidth);
				}
			}
			get
			{
				return m_refWidth;
			}
		}

		/// <summary>
		/// Raises an <see cref="WidthChanged"></see> event.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseWidthChanged (int refOldValue, int refNewValue)
		{
			if (WidthChanged != null)
				WidthChanged (this, new IFWPropertyChangedEventArgs<int> (refOldValue, refNewValue));
		}

		/// <summary>
		/// Checks whether the change of <see cref="Width"></see> is valid.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refRequestedValue">The requested value.</param>
		/// <returns>True if the new value is valid.</returns>
		protected virtual bool ValidateWidthChange (int refOldValue, int refRequestedValue)
		{
            return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Handles the change of the <see cref="Width"></see> property.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected virtual void HandleWidthChanged (int refOldValue, int refNewValue) {}

		#endregion

		#region IsVisible

		/// <summary>Whether the panel is visible or not.</summary>
		protected bool m_refIsVisible;
		/// <summary>Event raised when the property <see cref="IsVisible">IsVisible</see> has changed.</summary>
		#pragma warning disable 67 // <- To remove warning "The event is never used"
		new public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;
		#pragma warning restore
		/// <summary>
		/// Accessor and mutator to the property <see cref="IsVisible"/>.
		/// </summary>
		/// <value>true if the panels is visible; false otherwise.</value>
		public bool IsVisible
		{
			protected set
			{
				bool refOldValue = m_refIsVisible;
				if (ValidateIsVisibleChange (refOldValue, value))
				{
					m_refIsVisible = value;
					HandleIsVisibleChanged (refOldValue, m_refIsVisible);
					NotifyPropertyChanged ("IsVisible");
					RaiseIsVisibleChanged (refOldValue, m_refIsVisible);
				}
			}
			get
			{
				return m_refIsVisible;
			}
		}

		/// <summary>
		/// Raises an <see cref="IsVisibleChanged">IsVisibleChanged</see> event.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseIsVisibleChanged (bool refOldValue, bool refNewValue)
		{
			if (IsVisibleChanged != null)
				IsVisibleChanged (this, new IFWPropertyChangedEventArgs<bool> (refOldValue, refNewValue));
		}

		/// <summary>
		/// Checks whether the change of <see cref="IsVisible">IsVisible</see> is valid.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refRequestedValue">The requested value.</param>
		/// <returns>True if the new value is valid.</returns>
		protected virtual bool ValidateIsVisibleChange (bool refOldValue, bool refRequestedValue)
		{
			// Only real transitions pass, so repeated adds while already visible raise no
			// IsVisibleChanged.
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Handles the change of the <see cref="IsVisible">IsVisible</see> property.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected virtual void HandleIsVisibleChanged (bool refOldValue, bool refNewValue) {}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="MinimizedBarVM"/> class.
		/// </summary>
		public MinimizedBarVM(IIFWServicesLocator servicesLocator)
		{	
			this.ServicesLocator = servicesLocator;
			// Assigning through the property, not the field, is what wires the add and remove
			// handlers to the new collection.
			Items = new IFWObservableCollection<IPanel> ();

			// Fixed width applied at construction; the setter notifies because the field starts at
			// zero and 29 differs.
			Width = 29;
		}

		private void OnPanelAdded (object sender, IFWGenericEventArgs<object> args)
		{
			// Visibility follows the count, so the bar appears with the first minimized panel; an
			// unchanged value raises no notification.
			IsVisible = Items.Count > 0;
		}
			
		private void OnPanelRemoved (object sender, IFWGenericEventArgs<object> args)
		{
			// Removing the last panel drops the count to zero and hides the bar.
			IsVisible = Items.Count > 0;
		}

	public override void Dispose ()
	{
		// Items are cleared and disposed while the handlers are still attached, so the removals
		// may update IsVisible before the collection is dropped.
		Items.ClearDisposingItems ();
		// Setting null through the property detaches OnPanelAdded and OnPanelRemoved from the old
		// collection; Items stays null afterwards.
		Items = null;

		// The base dispose runs last, after this bar's own collection is released.
		base.Dispose ();
		
	}
	}
}
