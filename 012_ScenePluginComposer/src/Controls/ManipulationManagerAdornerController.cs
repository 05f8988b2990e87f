namespace Scene.Plugin.Composer.Controls
{
	#region IFW Using Declarations
	using System.Windows;
	using SellaNex.Composer.Common;
		
	using Scene.Plugin.Composer.Manipulation.Managers;
	#endregion

	/// <summary>
	/// Adorner controller for a whole collection: follows the lock state of the collection's design
	/// visual and reports size changes of the adorned control.
	/// </summary>
	public class ManipulationManagerAdornerController : VisualAdornerController
	{
		#region private fields

		#endregion

		/// <summary>
		/// The manager that the adorner belongs to.
		/// </summary>
		protected CollectionManipulationManager m_refManipulationManager;

		/// <summary>
		/// The adorned control whose size changes are followed.
		/// </summary>
		protected FrameworkElement m_refAssociatedControl;
		
		/// <summary>
		/// Get or set the collection manipulation manager.
		/// </summary>        
        public CollectionManipulationManager ManipulationManager
		{
			get
			{
				return m_refManipulationManager;
			}
			set
			{
				CollectionManipulationManager refOldValue = m_refManipulationManager;

				// The default check only rejects a value identical to the current one, so
				// assigning the same manager again raises no notification.
				if (ValidateManipulationManagerChange(refOldValue, value))
				{
					m_refManipulationManager = value;

					// The handler runs after the field is stored and before any notification, so
					// listeners already see the new manager.
					HandleManipulationManagerChanged(refOldValue, m_refManipulationManager);

					// Bindings on ManipulationManager are notified of the new value.
					NotifyPropertyChanged("ManipulationManager");
					RaiseManipulationManagerChanged(refOldValue, m_refManipulationManager);
				}
			}
		}

		/// <summary>
		/// Occurs when property <see cref="ManipulationManager"/> value changes.
		/// </summary>
		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<CollectionManipulationManager> ManipulationManagerChanged;

		/// <summary>
		/// raises the <see cref="ManipulationManagerChanged"/> event. 
		/// </summary>
		protected void RaiseManipulationManagerChanged(CollectionManipulationManager refOldValue, CollectionManipulationManager refNewValue)
		{
			if (ManipulationManagerChanged != null)
			{
				ManipulationManagerChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<CollectionManipulationManager>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validate proposed value.
		/// This method is invoked when the value of the <see cref="ManipulationManager"/>
		/// property is about to change.
		/// </summary>
		/// <param name="refOldValue">The current value of the property.</param>
		/// <param name="refRequestedValue">The new value proposed for the property.</param>
		/// <returns>True if the value should be applied to the property; false otherwise.</returns>
		/// <remarks>
		/// Override this method to validate new values for the property.
		/// This method is not called if the new value equals the current value.
		/// </remarks>
		protected virtual bool ValidateManipulationManagerChange(CollectionManipulationManager refOldValue, CollectionManipulationManager refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Occurs when size of the adorner changes.
		/// </summary>
		public event System.EventHandler SizeChanged;

		/// <summary>
		/// Raise SizeChanged event.
		/// </summary>
		protected void RaiseSizeChanged()
		{
			if (SizeChanged != null)
			{
				SizeChanged(this, new System.EventArgs());
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ManipulationManagerAdornerController"/> class.
		/// </summary>
		/// <param name="refManipulationManager"> </param>
		public ManipulationManagerAdornerController(CollectionManipulationManager refManipulationManager)
		{
			// The setter runs before Visual is assigned, so an override of
			// HandleManipulationManagerChanged cannot rely on Visual yet.
			ManipulationManager = refManipulationManager;
			
			// Assigning Visual goes through HandleVisualChanged, which hooks the lock event and
			// sets IsEnabled from the current lock state.
			Visual = refManipulationManager.DesignCollection;
			RuntimeInstanceID = refManipulationManager.Collection;

			// If the adorned control change size, we update the geometry of the adorner
			m_refAssociatedControl = GetAdornedControl();
			// GetAdornedControl may return null; in that case size changes are never forwarded.
			if (m_refAssociatedControl != null)
			{
				m_refAssociatedControl.SizeChanged += OnAssociatedControlSizeChanged;
			}
		}

		/// <summary>
		/// Handles the SizeChanged event of the AssociatedControl.
		/// </summary>
		protected void OnAssociatedControlSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			RaiseSizeChanged();
		}

		/// <summary>
		/// Adorners are enabled only while the visual is unlocked; the event args are ignored and
		/// the state is read again from Visual.
		/// </summary>
		protected void OnIsLockedChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
		{
			if (Visual != null)
			{
				IsEnabled = !Visual.IsLocked;
			}
		}

		#region Manipulator adorner controller overrides

		protected override void HandleVisualChanged(DesignLocalVisualVM refOldValue, DesignLocalVisualVM refNewValue)
		{
			base.HandleVisualChanged(refOldValue, refNewValue);

			// Unhook the old visual first so a replaced visual can no longer change IsEnabled.
			if (refOldValue != null)
			{
				refOldValue.IsLockedChanged -= OnIsLockedChanged;
			}

			if (refNewValue != null)
			{
				refNewValue.IsLockedChanged += OnIsLockedChanged;
				// Sync once right away, since the lock event only reports later changes.
				IsEnabled = !refNewValue.IsLocked;
			}
		}

		/// <summary>
		/// Management of ManipulationManager.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refNewValue">new value.</param>
		protected virtual void HandleManipulationManagerChanged(CollectionManipulationManager refOldValue, CollectionManipulationManager refNewValue)
		{
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Performs tasks related to freeing/releasing unmanaged resources within the class.
		/// </summary>
		public override void Dispose()
		{
			// Remove the size handler so the adorned control does not keep this controller alive
			// after disposal.
			if(m_refAssociatedControl != null)
			{
				m_refAssociatedControl.SizeChanged -= OnAssociatedControlSizeChanged;
			}
			// Clearing the manager runs the change handler and the change events with a null new
			// value before the base class disposes.
			ManipulationManager = null;
			base.Dispose();
		}
		#endregion // IDisposable implementation
	}
}
