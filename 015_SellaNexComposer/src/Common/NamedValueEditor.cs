using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections;

namespace SellaNex.Composer.Common
{
	
	//////////////////////////////////////////////////////////////////////////
	///<summary>
	///Reprsents a named value editor viewmodel that allow user to edit a value.
	///</summary>	
	//////////////////////////////////////////////////////////////////////////
	public abstract class NamedValueEditor : IFWViewModel, IComparer
	{
		#region DesignNamedValue property
		/// <summary>
		/// Holds a reference taken with AddReference("NVEd_DNV") for as long as it is the edited
		/// value; the handler releases it when the value is replaced or cleared.
		/// </summary>
		protected DesignNamedValueVM m_refDesignNamedValue;

		public DesignNamedValueVM DesignNamedValue
		{
			get { return m_refDesignNamedValue; }
			protected set
			{
				// The old value is captured before assignment so the handler can detach from it
				// and release its reference.
				DesignNamedValueVM refOldValue = m_refDesignNamedValue;

				if (m_refDesignNamedValue != value)
				{
					m_refDesignNamedValue = value;
									
					// Event handle management
					HandleDesignNamedValueChanged(refOldValue, m_refDesignNamedValue);

					// Property changed notification
					base.NotifyPropertyChanged("DesignNamedValue");

					// Event raising
					RaiseDesignNamedValueChanged(refOldValue,m_refDesignNamedValue);
				}
			}			
		}

		/// <summary>
		/// Occurs when value of DesignNamedValueChanged changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<DesignNamedValueVM> DesignNamedValueChanged;

		/// <summary>
		/// Raises the DesignNamedValueChanged event.
		/// </summary>
		protected void RaiseDesignNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
		{
			if( DesignNamedValueChanged != null )
			{
				DesignNamedValueChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue, refNewValue));
			}
		}
		#endregion

		#region Definition property
		protected DesignNamedValueDefinitionVM m_refDefinition;

		public DesignNamedValueDefinitionVM Definition
		{
			get { return m_refDefinition; }
			protected set
			{
				DesignNamedValueDefinitionVM refOldValue = m_refDefinition;

				if (m_refDefinition != value)
				{
					m_refDefinition = value;

					// Event handle management
					HandleDefinitionChanged(refOldValue, m_refDefinition);

					// Property changed notification
					base.NotifyPropertyChanged("Definition");

					// Event raising
					RaiseDefinitionChanged(refOldValue, m_refDefinition);
				}
			}			
		}

		/// <summary>
		/// Occurs when value of DefinitionChanged changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<DesignNamedValueDefinitionVM> DefinitionChanged;

		/// <summary>
		/// Raises the DefinitionChanged event.
		/// </summary>
		protected void RaiseDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
		{
			if( DefinitionChanged != null )
			{
				DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueDefinitionVM>(refOldValue, refNewValue));
			}
		}
		#endregion

		#region EditionValue property
		protected object m_refEditionValue;

		public object EditionValue
		{
			get { return m_refEditionValue; }
			set
			{
				object refOldValue = m_refEditionValue;

				// Coercion runs first and validation checks the coerced value, so a subclass can
				// map input onto an equal stored value and have the set ignored.
				object refCandidate = CoerceEditionValue(value);

				// Unlike the other properties, there is no equality test here; whether a set takes
				// effect is decided only by ValidateEditionValue.
				if (ValidateEditionValue(refCandidate))
				{
					m_refEditionValue = refCandidate;

					// Event handle management
					HandleEditionValueChanged(refOldValue, m_refEditionValue);

					// Property changed notification
					base.NotifyPropertyChanged("EditionValue");

					// Event raising
					RaiseEditionValueChanged(refOldValue, m_refEditionValue);
				}
			}			
		}

		/// <summary>
		/// Occurs when value of EditionValueChanged changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<object> EditionValueChanged;

		/// <summary>
		/// Raises the EditionValueChanged event.
		/// </summary>
		protected void RaiseEditionValueChanged(object refOldValue, object refNewValue)
		{
			if( EditionValueChanged != null )
			{
				EditionValueChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
			}
		}
		#endregion

		#region IsUndeterminate property
		protected bool m_refIsUndeterminate;

		public bool IsUndeterminate
		{
			get { return m_refIsUndeterminate; }
			set
			{
				bool refOldValue = m_refIsUndeterminate;

				if (m_refIsUndeterminate != value)
				{
					m_refIsUndeterminate = value;

					// Event handle management
					HandleIsUndeterminateChanged(refOldValue, m_refIsUndeterminate);

					// Property changed notification
					base.NotifyPropertyChanged("IsUndeterminate");

					// Event raising
					RaiseIsUndeterminateChanged(refOldValue, m_refIsUndeterminate);
				}
			}			
		}

		///<summary>
		///Occurs when the IsUndeterminate changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> IsUndeterminateChanged;

		/// <summary>
		/// Raises the IsUndeterminateChanged event.
		/// </summary>
		protected void RaiseIsUndeterminateChanged(bool refOldValue, bool refNewValue)
		{
			if( IsUndeterminateChanged != null )
			{
				IsUndeterminateChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}
		#endregion

		#region HasConverter property
		protected bool m_refHasConverter;

		public bool HasConverter
		{
			get { return m_refHasConverter; }
			set
			{
				bool refOldValue = m_refHasConverter;

				if (m_refHasConverter != value)
				{
					m_refHasConverter = value;

					// Event handle management
					HandleHasConverterChanged(refOldValue, m_refHasConverter);

					// Property changed notification
					base.NotifyPropertyChanged("HasConverter");

					// Event raising
					RaiseHasConverterChanged(refOldValue, m_refHasConverter);
				}
			}			
		}

		///<summary>
		///Occurs when the HasConverter changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> HasConverterChanged;

		/// <summary>
		/// Raises the HasConverterChanged event.
		/// </summary>
		protected void RaiseHasConverterChanged(bool refOldValue, bool refNewValue)
		{
			if( HasConverterChanged != null )
			{
				HasConverterChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}
		#endregion
				 
		#region BindingState property
		protected ValueEditorBindingStates m_refBindingState;

		public ValueEditorBindingStates BindingState
		{
			get { return m_refBindingState; }
			set
			{
				ValueEditorBindingStates refOldValue = m_refBindingState;

				if (m_refBindingState != value)
				{
					m_refBindingState = value;

					// Event handle management
					HandleBindingStateChanged(refOldValue, m_refBindingState);

					// Property changed notification
					base.NotifyPropertyChanged("BindingState");

					// Event raising
					RaiseBindingStateChanged(refOldValue, m_refBindingState);
				}
			}			
		}

		///<summary>
		/// Occurs when the BindingState changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<ValueEditorBindingStates> BindingStateChanged;

		/// <summary>
		/// Raises the BindingStateChanged event.
		/// </summary>
		protected void RaiseBindingStateChanged(ValueEditorBindingStates refOldValue, ValueEditorBindingStates refNewValue)
		{
			if( BindingStateChanged != null )
			{
				BindingStateChanged(this, new IFWPropertyChangedEventArgs<ValueEditorBindingStates>(refOldValue, refNewValue));
			}
		}
		#endregion

		#region ShowBindingPicker property
		public bool ShowBindingPicker
		{
			get { return m_refShowBindingPicker; }
			set
			{
				if (m_refShowBindingPicker != value)
				{
					m_refShowBindingPicker = value;

					// Property changed notification
					base.NotifyPropertyChanged("ShowBindingPicker");
				}
			}			
		}
		#endregion

		#region ServicesLocator property
        /// <summary>
		/// Gets or sets the services locator that the editor can use.
		/// </summary>
		public IIFWServicesLocator ServicesLocator
		{
			get;
			set;
		}
		#endregion		                                                                                                                     
		
		/// <summary>
		/// Defaults to true, so the binding picker shows unless a subclass or caller turns it off.
		/// </summary>
		protected bool m_refShowBindingPicker = true;

		#region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NamedValueEditor" /> class.
        /// </summary>
		protected NamedValueEditor()
		{
		}

	    /// <summary>
		/// Initializes a new instance of the <see cref="NamedValueEditor" /> class.
		/// </summary>
		/// <param name="refServicesLocator">The services locator ViewModel to use to swich active profile.</param>
		/// <param name="refDesignNamedValue">The DesignNamedValue to edit.</param>
        public NamedValueEditor(IIFWServicesLocator refServicesLocator, DesignNamedValueVM refDesignNamedValue)
		{
			this.ServicesLocator = refServicesLocator;
			// Sets through the property so that the handler subscribes, takes a reference and
			// fills Definition and the derived states during construction.
			this.DesignNamedValue = refDesignNamedValue;
		}
		#endregion

		#region Private members
        /// <summary>
        /// Called when [design named value value changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="IFWPropertyChangedEventArgs{DesignValueVM}" /> instance containing the event data.</param>
		protected virtual void OnDesignNamedValueValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			UpdateBindingState();
			UpdateIsUndeterminate();
			UpdateHasConverter();
		}
		#endregion

		#region Method to override for behaviors
        /// <summary>
        /// Handles the design named value changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
		protected virtual void HandleDesignNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
		{
			// The old value is unsubscribed and Definition is cleared before its reference is
			// released; without the unsubscribe, a value the editor no longer holds would still
			// drive its states.
			if( refOldValue != null )
			{
				refOldValue.ValueChanged -= OnDesignNamedValueValueChanged;
				Definition = null;
				refOldValue.RemoveReference("NVEd_DNV");
			}

			if( refNewValue != null )
			{
				// The reference is taken before Definition is set and before the subscription, so
				// the new value is held while handlers run.
				refNewValue.AddReference("NVEd_DNV");
				Definition = refNewValue.Definition;
				refNewValue.ValueChanged += OnDesignNamedValueValueChanged;
			}

			// The states are recomputed even when the new value is null; BindingState then drops
			// to eNone, while IsUndeterminate and HasConverter keep their last values because
			// their updaters skip a null DesignNamedValue.
			UpdateBindingState();
			UpdateIsUndeterminate();
			UpdateHasConverter();
		}

        /// <summary>
        /// Coerces the edition value.
        /// </summary>
        /// <param name="refCandidate">The ref candidate.</param>
        /// <returns></returns>
        protected virtual object CoerceEditionValue(object refCandidate)
		{
			return refCandidate;
		}

        /// <summary>
        /// Validates the edition value.
        /// </summary>
        /// <param name="refCandidate">The ref candidate.</param>
        /// <returns></returns>
        protected virtual bool ValidateEditionValue(object refCandidate)
		{
			// The default compares by reference, so a boxed value equal to the current one, such
			// as a new boxed 5 against a stored 5, still counts as a change.
			return m_refEditionValue != refCandidate;
		}

        /// <summary>
        /// Handles the edition value changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
		protected abstract void HandleEditionValueChanged(object refOldValue, object refNewValue);

        /// <summary>
        /// Handles the definition changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
		protected virtual void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
		{
		}

        /// <summary>
        /// Handles the is undeterminate changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
		protected virtual void HandleIsUndeterminateChanged(bool refOldValue, bool refNewValue)
		{
		}

        /// <summary>
        /// Handles the has converter changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
		protected virtual void HandleHasConverterChanged(bool refOldValue, bool refNewValue)
		{
		}

        /// <summary>
        /// Handles the binding state changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
		protected virtual void HandleBindingStateChanged(ValueEditorBindingStates refOldValue, ValueEditorBindingStates refNewValue)
		{
		}
		#endregion

        /// <summary>
        /// Updates the state of the binding.
        /// </summary>
        protected void UpdateBindingState()
		{
			// A null DesignNamedValue or a null Value both map to eNone.
			if (DesignNamedValue != null && DesignNamedValue.Value != null)
			{
				// The plain binding test comes first, so any DesignBindingValueVM, including
				// derived binding kinds, counts as a single binding.
				if (DesignNamedValue.Value is DesignBindingValueVM)
				{
					BindingState = ValueEditorBindingStates.eSingleValueBinding;
				}
				else if (DesignNamedValue.Value is DesignUndeterminateValueVM 
					&& (DesignNamedValue.Value as DesignUndeterminateValueVM).BindingState == UndeterminateValueBindingStates.eFirstItemBound)
				{
					BindingState = ValueEditorBindingStates.eMultiValueFirstBinding;
				}
				else if (DesignNamedValue.Value is DesignUndeterminateValueVM 
					&& (DesignNamedValue.Value as DesignUndeterminateValueVM).BindingState == UndeterminateValueBindingStates.eAnotherItemBound)
				{
					BindingState = ValueEditorBindingStates.eMultiValueOtherBinding;
				}
				else
				{
					BindingState = ValueEditorBindingStates.eNone;
				}
			}
			else
			{
				BindingState = ValueEditorBindingStates.eNone;
			}
		}

        /// <summary>
        /// Updates the is undeterminate.
        /// </summary>
		protected void UpdateIsUndeterminate()
		{
			if( DesignNamedValue != null )
			{
				// Only the type of the current value decides this; a DesignNamedValue with no
				// Value gives false.
				IsUndeterminate = DesignNamedValue.Value is DesignUndeterminateValueVM;
			}
		}

        /// <summary>
        /// Updates the has converter.
        /// </summary>
        protected void UpdateHasConverter()
		{
			if( DesignNamedValue != null )
			{
				HasConverter = DesignNamedValue.Value is DesignConverterBindingValueVM;
			}
		}

        /// <summary>
        /// Resets the value.
        /// </summary>
		public virtual void ResetValue()
		{
			DesignDefaultValueVM refDefaultVM = new DesignDefaultValueVM();
			// Throws if no DesignNamedValue is set. The states are recomputed here as well as in
			// the ValueChanged handler, so they stay right even if SetValue raises no event.
			DesignNamedValue.SetValue(refDefaultVM);
			UpdateBindingState();
			UpdateIsUndeterminate();
			UpdateHasConverter();
		}

        /// <summary>
        /// Fetches to composite property.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <param name="strPropertyPath">The string property path.</param>
        public void FetchToCompositeProperty(Presentation.Model.Common.CompositeModel refComposite, string strPropertyPath)
		{
			// The start and stop calls bracket SetValue so the binding change is recorded as a
			// single undoable step named after the path. If SetValue throws, recording is not
			// stopped.
			Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Fetch to property " + strPropertyPath);

			DesignCompositeBindingValueVM refBindingVM = new DesignCompositeBindingValueVM(refComposite, strPropertyPath);

			// BindingState is forced to eNone before the new binding is set, so recomputing it
			// afterwards raises a change even when the state kind stays the same.
			BindingState = ValueEditorBindingStates.eNone;
			DesignNamedValue.SetValue(refBindingVM);
			UpdateBindingState();
			UpdateIsUndeterminate();
			UpdateHasConverter();

			Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);
		}
		
        /// <summary>
        /// Fetches to context property.
        /// </summary>
        /// <param name="strPropertyPath">The string property path.</param>
        public void FetchToContextProperty(string strPropertyPath)
		{
			// Same order as FetchToCompositeProperty: start recording, reset BindingState, set the
			// value, recompute the states, stop recording.
			Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Fetch to context property " + strPropertyPath);

			DesignContextPropertyFetchingValueVM refProxyVM = new DesignContextPropertyFetchingValueVM(strPropertyPath);

			BindingState = ValueEditorBindingStates.eNone;
			DesignNamedValue.SetValue(refProxyVM);
			UpdateBindingState();
			UpdateIsUndeterminate();
			UpdateHasConverter();

			Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);
		}

        /// <summary>
        /// Fetches to trigger property.
        /// </summary>
        /// <param name="strPropertyPath">The string property path.</param>
        public void FetchToTriggerProperty(string strPropertyPath)
		{
			// Same order as FetchToCompositeProperty, with a trigger property fetch as the new
			// value.
			Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Fetch to trigger property " + strPropertyPath);

			DesignTriggerPropertyFetchingValueVM refProxyVM = new DesignTriggerPropertyFetchingValueVM(strPropertyPath);

			BindingState = ValueEditorBindingStates.eNone;
			DesignNamedValue.SetValue(refProxyVM);
			UpdateBindingState();
			UpdateIsUndeterminate();
			UpdateHasConverter();

			Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);
		}

        /// <summary>
        /// Compares the specified reference first item.
        /// </summary>
        /// <param name="refFirstItem">The reference first item.</param>
        /// <param name="refSecondItem">The reference second item.</param>
        /// <returns></returns>
        public int Compare(object refFirstItem, object refSecondItem)
	    {
            // Both items must be NamedValueEditor instances with a DesignNamedValue, a Definition
            // and a non-null first Name; otherwise a NullReferenceException is thrown. The order
            // is that of string.CompareTo under the current culture.
            NamedValueEditor egfirst = refFirstItem as NamedValueEditor;
            NamedValueEditor egsecond = refSecondItem as NamedValueEditor;

            string strFirstName = egfirst.DesignNamedValue.Definition.Name;
            string strSecondName = egsecond.DesignNamedValue.Definition.Name;

            return strFirstName.CompareTo(strSecondName);
	    }

        /// <summary>
        /// Releases the edited value and the resources held by the editor.
        /// </summary>
		public override void Dispose()
		{
			if( DesignNamedValue != null
			 && DesignNamedValue.Definition != null 
			 && DesignNamedValue.Definition.ValueType != null)
			{				
				// The value type is read before DesignNamedValue is cleared, because clearing it
				// also clears Definition.
				Type refTheType = DesignNamedValue.Definition.ValueType.SystemType;

				DesignNamedValue = null;

				// For a double-typed value the edition value is reset to a boxed 0 rather than
				// null, so a value-typed editor never receives null.
				if (refTheType == typeof(double))
				{
					EditionValue = (double)0;
				}
				else
				{
					EditionValue = null;
				}
			}
			else
			{
				DesignNamedValue = null;
				EditionValue = null;
			}
			
			// The base dispose runs last, after the handler has unsubscribed from the value and
			// released its reference.
			base.Dispose();
		}
	}
}
