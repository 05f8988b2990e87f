using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Dependencies;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Properties
{
	/// <summary>
	/// Model of a Binding depending on a CompositeReferenceModel.<br/>
	/// This determines what Composite this binding will look for its value into.
	/// </summary>
	public class CompositeReferenceBindingPropertyValueModel : PropertyValueModel
	{
		#region Attributes

		/// <summary>
		/// The referenced composite.
		/// </summary>
		protected CompositeReferenceModel m_refComposite;

		/// <summary>
		/// The path in the referenced Composite where the value of the property is stored.
		/// </summary>
		protected string m_strPropertyPath;

		/// <summary>
		/// The Value to be used if the binding can't find the required value.
		/// </summary>
		protected ValuePropertyValueModel m_strFallbackValue;

		#endregion // Attributes

		#region Properties

		#region IFWDataAware

		#region Data

		/// <summary>
		/// <see cref="IIFWDataBase.Data"/>
		/// </summary>
		public override object Data
		{
			// Should be managed by the Binding Factory
			get { return null; }
		}

		#endregion // Data

		#endregion // IFWDataAware

		#region Composite

		/// <summary>
		/// Gets or sets the Composite that contains the path to the referenced value
		/// </summary>
		[IFWRegisterChild]
		public CompositeReferenceModel Composite
		{
			// Reads the field directly, so the getter fires no events and can be called from
			// inside the change handlers.
			get { return m_refComposite; }
			set
			{
				// The old value is captured before assignment so validator, handler, notification
				// and event all receive the same before/after pair.
				CompositeReferenceModel refOldValue = m_refComposite;

				// The default validator only rejects assignments equal to the current value under
				// !=, so setting the same composite again raises nothing.
				if (ValidateCompositeChange(refOldValue, value))
				{
					// Assigned before any callbacks run, so handlers and subscribers reading
					// Composite through the getter already see the new value.
					m_refComposite = value;

					// The subclass hook runs before outside listeners are told, letting an
					// override adjust state that those listeners may then read.
					HandleCompositeChanged(refOldValue, m_refComposite);
					// Generic property notification carrying both values; it comes before the
					// typed CompositeChanged event.
					NotifyPropertyChanged(GetPropertyName(() => Composite), refOldValue, value);
					RaiseCompositeChanged(refOldValue, m_refComposite);
					// Data always returns null here, yet a data change is still signalled, because
					// any change to composite, path or fallback alters what the binding resolves
					// to.
					RaiseDataChanged();
				}
			}
		}

		/// <summary>
		/// Event raised when the Composite value is changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<CompositeReferenceModel> CompositeChanged;

		/// <summary>
		/// Raises event <see cref="CompositeChanged"/>
		/// </summary>
		/// <param name="refOldValue">Old value of the property.</param>
		/// <param name="refNewValue">New value of the property.</param>
		protected void RaiseCompositeChanged(CompositeReferenceModel refOldValue, CompositeReferenceModel refNewValue)
		{
			// With no subscribers the check skips building the event arguments.
			if (CompositeChanged != null)
			{
				CompositeChanged(this, new IFWPropertyChangedEventArgs<CompositeReferenceModel>(refOldValue, refNewValue));
			}
		}

		#endregion // Composite

		#region PropertyPath

		/// <summary>
		/// Gets or sets the Path in the Composite.
		/// </summary>
		public string PropertyPath
		{
			// Holds the path exactly as assigned; null is allowed and is what a cloned copy starts
			// with.
			get { return m_strPropertyPath; }
			set
			{
				// Captured before assignment so every later step receives the same old value.
				string refOldValue = m_strPropertyPath;

				// String != compares contents, so assigning an equal string held in a different
				// instance is not treated as a change.
				if (ValidatePropertyPathChange(refOldValue, value))
				{
					// Assigned before the hook and events, matching the order used by Composite.
					m_strPropertyPath = value;

					HandlePropertyPathChanged(refOldValue, m_strPropertyPath);
					NotifyPropertyChanged(GetPropertyName(() => PropertyPath), refOldValue, value);
					RaisePropertyPathChanged(refOldValue, m_strPropertyPath);
					// Raised last, after the typed event, as in the other two setters of this
					// class.
					RaiseDataChanged();
				}
			}
		}

		/// <summary>
		/// Event raised when the PropertyPath value is changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<string> PropertyPathChanged;

		/// <summary>
		/// Raises event <see cref="PropertyPathChanged"/>
		/// </summary>
		/// <param name="refOldValue">Old value of the property.</param>
		/// <param name="refNewValue">New value of the property.</param>
		protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
		{
			if (PropertyPathChanged != null)
			{
				PropertyPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		#endregion // PropertyPath

		#region FallbackValue

		/// <summary>
		/// The Value to be used if the binding can't find the required value.
		/// </summary>
		public ValuePropertyValueModel FallbackValue
		{
			// This is the value used when the path cannot be resolved in the composite.
			get { return m_strFallbackValue; }
			set
			{
				ValuePropertyValueModel refOldValue = m_strFallbackValue;

				// No change is reported when the requested fallback equals the current one under
				// !=.
				if (ValidateFallbackValueChange(refOldValue, value))
				{
					m_strFallbackValue = value;

					// Same sequence as the other setters: hook, generic notification, typed event,
					// then data change.
					HandleFallbackValueChanged(refOldValue, m_strFallbackValue);
					NotifyPropertyChanged(GetPropertyName(() => FallbackValue), refOldValue, value);
					RaiseFallbackValueChanged(refOldValue, m_strFallbackValue);
					RaiseDataChanged();
				}
			}
		}

		/// <summary>
		/// Event raised when the FallbackValue value is changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<ValuePropertyValueModel> FallbackValueChanged;

		/// <summary>
		/// Raises event <see cref="FallbackValueChanged"/>
		/// </summary>
		/// <param name="refOldValue">Old value of the property.</param>
		/// <param name="refNewValue">New value of the property.</param>
		protected void RaiseFallbackValueChanged(ValuePropertyValueModel refOldValue, ValuePropertyValueModel refNewValue)
		{
			if (FallbackValueChanged != null)
			{
				FallbackValueChanged(this, new IFWPropertyChangedEventArgs<ValuePropertyValueModel>(refOldValue, refNewValue));
			}
		}

		#endregion // FallbackValue

		#endregion // Properties

		#region Methods

		#region Validators

		/// <summary>
		/// Validator for the <see cref="Composite"/> Property
		/// </summary>
		/// <param name="refOldValue">Old value of the property.</param>
		/// <param name="refRequestedValue">Requested new value of the property.</param>
		/// <returns><c>true</c> if the new value is valid.</returns>
		protected virtual bool ValidateCompositeChange(CompositeReferenceModel refOldValue, CompositeReferenceModel refRequestedValue)
		{
			// Overrides may add rules, but must still reject unchanged values or every assignment
			// will raise events.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Validator for the <see cref="PropertyPath"/> Property
		/// </summary>
		/// <param name="refOldValue">Old value of the property.</param>
		/// <param name="refRequestedValue">Requested new value of the property.</param>
		/// <returns><c>true</c> if the new value is valid.</returns>
		protected virtual bool ValidatePropertyPathChange(string refOldValue, string refRequestedValue)
		{
			// String equality here is by value, so null to null is no change, while null to an
			// empty string is a change.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Validator for the <see cref="FallbackValue"/> Property
		/// </summary>
		/// <param name="refOldValue">Old value of the property.</param>
		/// <param name="refRequestedValue">Requested new value of the property.</param>
		/// <returns><c>true</c> if the new value is valid.</returns>
		protected virtual bool ValidateFallbackValueChange(ValuePropertyValueModel refOldValue, ValuePropertyValueModel refRequestedValue)
		{
			// Compares with the != operator on the model type; only a value that differs under it
			// triggers the update sequence.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Handler for the <see cref="Composite"/> Property
		/// </summary>
		/// <param name="refOldValue">Old value of the property.</param>
		/// <param name="refNewValue">New value of the property.</param>
		protected virtual void HandleCompositeChanged(CompositeReferenceModel refOldValue, CompositeReferenceModel refNewValue)
		{
		}

		/// <summary>
		/// Handler for the <see cref="PropertyPath"/> Property
		/// </summary>
		/// <param name="refOldValue">Old value of the property.</param>
		/// <param name="refNewValue">New value of the property.</param>
		protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
		{
		}

		/// <summary>
		/// Handler for the <see cref="FallbackValue"/> Property
		/// </summary>
		/// <param name="refOldValue">Old value of the property.</param>
		/// <param name="refNewValue">New value of the property.</param>
		protected virtual void HandleFallbackValueChanged(ValuePropertyValueModel refOldValue, ValuePropertyValueModel refNewValue)
		{
		}

		#endregion // Validators

		#region Behaviors

		/// <summary>
		/// Fills the properties of the current object from another one
		/// </summary>
		/// <param name="refObj">Object to be copied from</param>
		/// <param name="refServicesLocator">Services locator to process the clone</param>
		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			// Base fields are filled first, so this class's setters run on an object whose
			// inherited state is already copied.
			base.FillPropertiesFrom(refObj, refServicesLocator);

			// A source of any other type leaves this class's own fields untouched.
			if (refObj is CompositeReferenceBindingPropertyValueModel)
			{
				CompositeReferenceBindingPropertyValueModel refResource = refObj as CompositeReferenceBindingPropertyValueModel;

				// The composite is cloned with the same services locator and assigned through the
				// setter, so the copy raises the usual change events; the as-cast yields null if
				// the clone is not a CompositeReferenceModel.
				Composite = refResource.Composite.Clone(refServicesLocator) as CompositeReferenceModel;
				// The path and the fallback value are copied from the source binding.
				PropertyPath = refResource.PropertyPath;
				FallbackValue = refResource.FallbackValue == null ? null : refResource.FallbackValue.Clone(refServicesLocator) as ValuePropertyValueModel;
			}
		}

		#endregion // Behaviors

		#endregion // Methods
	}
}
