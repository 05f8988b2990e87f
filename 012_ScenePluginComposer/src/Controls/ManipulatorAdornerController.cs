namespace Scene.Plugin.Composer.Controls
{
	#region IFW Using Declarations
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Input;
	using SellaNex.Composer.Common;
	using SellaNex.ServicesLocator.Interfaces;

	using Scene.Plugin.Composer.Manipulation;	
	#endregion

	/// <summary>
	/// Adorner controller for a single visual: mirrors the manipulator's selection and
	/// content-editing state and the lock state of its design visual.
	/// </summary>
	public class ManipulatorAdornerController : VisualAdornerController
	{
		#region private fields

		#endregion

		/// <summary>
		/// The manipulator which the adorner belongs to.
		/// </summary>
		//IFW_PROPERTY_INFORM_CHANGE
		protected VisualManipulator m_refManipulator;

		/// <summary>
		/// The services locator of the manipulator.
		/// </summary>
		protected IIFWServicesLocator m_refServicesLocator;
		
		/// <summary>
		/// Get manipulator object.
		/// </summary>        
        public VisualManipulator Manipulator
		{
			get
			{
				return m_refManipulator;
			}
			set
			{
				VisualManipulator refOldValue = m_refManipulator;

				if (ValidateManipulatorChange(refOldValue, value))
				{
					m_refManipulator = value;

					HandleManipulatorChanged(refOldValue, m_refManipulator);

					// The property name matches the property here.
					NotifyPropertyChanged("Manipulator");
					RaiseManipulatorChanged(refOldValue, m_refManipulator);
				}
			}
		}

		/// <summary>
		/// Occurs when property <see cref="Manipulator"/> value changes.
		/// </summary>
		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<VisualManipulator> ManipulatorChanged;

		/// <summary>
		/// raises the <see cref="ManipulatorChanged"/> event. 
		/// </summary>
		protected void RaiseManipulatorChanged(VisualManipulator refOldValue, VisualManipulator refNewValue)
		{
			if (ManipulatorChanged != null)
			{
				ManipulatorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<VisualManipulator>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validate proposed value.
		/// This method is invoked when the value of the <see cref="Manipulator"/>
		/// property is about to change.
		/// </summary>
		/// <param name="refOldValue">The current value of the property.</param>
		/// <param name="refRequestedValue">The new value proposed for the property.</param>
		/// <returns>True if the value should be applied to the property; false otherwise.</returns>
		/// <remarks>
		/// Override this method to validate new values for the property.
		/// This method is not called if the new value equals the current value.
		/// </remarks>
		protected virtual bool ValidateManipulatorChange(VisualManipulator refOldValue, VisualManipulator refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}		

		//IFW_PROPERTY_INFORM_CHANGE
		protected bool m_refIsSelected;
		
        public bool IsSelected
		{
			get
			{
				return m_refIsSelected;
			}
			set
			{
				bool refOldValue = m_refIsSelected;

				if (ValidateIsSelectedChange(refOldValue, value))
				{
					m_refIsSelected = value;

					// Handler, then property notification, then event, the same order as the other
					// setters; derived handlers see the new field value before listeners do.
					HandleIsSelectedChanged(refOldValue, m_refIsSelected);

					NotifyPropertyChanged("IsSelected");
					RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
				}
			}
		}

		/// <summary>
		/// Occurs when property <see cref="IsSelected"/> value changes.
		/// </summary>
		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

		/// <summary>
		/// raises the <see cref="IsSelectedChanged"/> event. 
		/// </summary>
		protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
		{
			if (IsSelectedChanged != null)
			{
				IsSelectedChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validate proposed value.
		/// This method is invoked when the value of the <see cref="IsSelected"/>
		/// property is about to change.
		/// </summary>
		/// <param name="refOldValue">The current value of the property.</param>
		/// <param name="refRequestedValue">The new value proposed for the property.</param>
		/// <returns>True if the value should be applied to the property; false otherwise.</returns>
		/// <remarks>
		/// Override this method to validate new values for the property.
		/// This method is not called if the new value equals the current value.
		/// </remarks>
		protected virtual bool ValidateIsSelectedChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
	

		//IFW_PROPERTY_INFORM_CHANGE
		protected bool m_refIsEditingContent;
		
        public bool IsEditingContent
		{
			get
			{
				return m_refIsEditingContent;
			}
			set
			{
				bool refOldValue = m_refIsEditingContent;

				if (ValidateIsEditingContentChange(refOldValue, value))
				{
					m_refIsEditingContent = value;

					HandleIsEditingContentChanged(refOldValue, m_refIsEditingContent);

					NotifyPropertyChanged("IsEditingContent");
					RaiseIsEditingContentChanged(refOldValue, m_refIsEditingContent);
				}
			}
		}

		/// <summary>
		/// Occurs when property <see cref="IsEditingContent"/> value changes.
		/// </summary>
		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsEditingContentChanged;

		/// <summary>
		/// raises the <see cref="IsEditingContentChanged"/> event. 
		/// </summary>
		protected void RaiseIsEditingContentChanged(bool refOldValue, bool refNewValue)
		{
			if (IsEditingContentChanged != null)
			{
				IsEditingContentChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validate proposed value.
		/// This method is invoked when the value of the <see cref="IsEditingContent"/>
		/// property is about to change.
		/// </summary>
		/// <param name="refOldValue">The current value of the property.</param>
		/// <param name="refRequestedValue">The new value proposed for the property.</param>
		/// <returns>True if the value should be applied to the property; false otherwise.</returns>
		/// <remarks>
		/// Override this method to validate new values for the property.
		/// This method is not called if the new value equals the current value.
		/// </remarks>
		protected virtual bool ValidateIsEditingContentChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}		

		/// <summary>
		/// Initializes a new instance of the <see cref="ManipulatorAdornerController"/> class.
		/// </summary>
		/// <param name="refManipulator"></param>
		public ManipulatorAdornerController(VisualManipulator refManipulator)
		{
			// The setter subscribes to the manipulator and copies its IsSelected and
			// IsEditingContent before Visual is set.
			Manipulator = refManipulator;
			
			// If DesignComposite is not a DesignLocalVisualVM, Visual becomes null and the lock
			// state is never followed, so IsEnabled keeps its previous value.
			Visual = refManipulator.DesignComposite as DesignLocalVisualVM;
			RuntimeInstanceID = refManipulator.Visual;

            // Read through the property after it has been set; with a null manipulator, the
            // earlier dereferences throw first anyway.
            m_refServicesLocator = Manipulator.ServicesLocator;
		}


		protected void OnManipulatorIsSelectedChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
		{
			// Only the new value is copied; equal values are filtered out by the setter's
			// validation.
			IsSelected = args.NewValue;
		}
		protected void OnManipulatorIsEditingContentChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
		{
			IsEditingContent = args.NewValue;
		}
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

			if (refOldValue != null)
			{
				refOldValue.IsLockedChanged -= OnIsLockedChanged;
			}

			if (refNewValue != null)
			{
				refNewValue.IsLockedChanged += OnIsLockedChanged;
				IsEnabled = !refNewValue.IsLocked;
			}
		}
        
		/// <summary>
		/// Management of Manipulator.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refNewValue">new value.</param>
		protected virtual void HandleManipulatorChanged(VisualManipulator refOldValue, VisualManipulator refNewValue)
		{
			if(refOldValue != null)
			{				
				refOldValue.IsSelectedChanged -= OnManipulatorIsSelectedChanged;
				refOldValue.IsEditingContentChanged -= OnManipulatorIsEditingContentChanged;
				// Reset before the new manipulator is hooked, so a switch can raise false then
				// true. With a null new value, both stay false.
				IsSelected = false;
				IsEditingContent = false;
			}

			if(refNewValue != null)
			{				
				refNewValue.IsSelectedChanged += OnManipulatorIsSelectedChanged;
				refNewValue.IsEditingContentChanged += OnManipulatorIsEditingContentChanged;
				// Subscribe first, then copy the current state, so a change in between is not
				// lost.
				IsSelected = refNewValue.IsSelected;
				IsEditingContent = refNewValue.IsEditingContent;
			}
		}

		/// <summary>
		/// Management of IsSelected.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refNewValue">new value.</param>
		protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
		{
		}

		/// <summary>
		/// Management of IsEditingContent.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refNewValue">new value.</param>
		protected virtual void HandleIsEditingContentChanged(bool refOldValue, bool refNewValue)
		{
		}
		#endregion

		#region shortcuts	
		/// <summary>
		/// Event handler to Specific Key sent to active <see cref="ComponentDescription"/>.
		/// </summary>
		/// <param name="refKey">The pressed key.</param>
		/// <param name="refModifier">The modifier pressed.</param> 
		/// <returns>Returns true if it succeeds.</returns>
		public virtual bool NotifyKeyboardShortcut(Key refKey, ModifierKeys refModifier)
		{
			// Only active components get the key; the first one that handles it stops the search,
			// so the order of Components gives priority.
			foreach (ComponentDescription refComponent in Components)
			{
				if (refComponent.IsActive && refComponent.NotifyKeyboardShortcut(refKey, refModifier))
				{
					return true;
				}
			}

			return false;
		}	
		#endregion

        /// <summary>
        /// The base class returns null; callers must treat null as "no bounds" unless a subclass
        /// overrides this.
        /// </summary>
        public virtual List<Point> GetBounds()
        {
            return null;
        }
	}
}
