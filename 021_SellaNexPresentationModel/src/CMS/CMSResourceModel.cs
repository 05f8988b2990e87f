/*
 * Adds a Value and a ValueType to ResourceModel, and each setter runs a validate, handle, notify
 * and raise sequence only when the new value passes its check. When Value is a resource-backed
 * value with a non-null Resource, its Data drives RuntimeData. Otherwise RuntimeData comes from
 * the runtime language value or from DefaultValue. FillPropertiesFrom copies another
 * CMSResourceModel by cloning its Value through the services locator and copying its ValueType.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Presentation.Model.CMS
{
	public class CMSResourceModel : ResourceModel
	{												

		#region PROPERTIES

		#region Value property

		protected PropertyValueModel m_refValue;

		/// <summary>
		/// Returning false skips the whole update, including handlers and events, so assigning a
		/// value equal by != to the current one does nothing.
		/// </summary>
		protected virtual bool ValidateValueChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
		{					
			return( refOldValue != refRequestedValue );
		}
		
		[SellaNex.MVVM.ViewModel.TreeViewModel.Attributes.IFWRegisterChildAttribute]
		public PropertyValueModel Value
		{
			get
			{
				return m_refValue;
			}
			set
			{
				PropertyValueModel refOldValue = m_refValue;

				if( ValidateValueChange(refOldValue, value) == true )				
				{
					m_refValue = value;					

					// The handler runs before NotifyPropertyChanged and ValueChanged, so listeners
					// already see the updated RuntimeData.
					HandleValueChanged(refOldValue, m_refValue );
					NotifyPropertyChanged("Value", refOldValue, value);
					RaiseValueChanged(refOldValue, m_refValue );

				} // if
			}
		} // Value	

		public event IFWPropertyChangedEventHandler<PropertyValueModel> ValueChanged;

		protected void RaiseValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
		{
			if (this.ValueChanged != null)
			{
				// The event args carry the old and new value, letting subscribers compare them
				// without keeping their own copy.
				this.ValueChanged(this,new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue,refNewValue));
			}
		}
		#endregion // Value property

		#region ValueType property

		protected string m_strValueType;

		protected virtual bool ValidateValueTypeChange(string refOldValue, string refRequestedValue)
		{					
			return( refOldValue != refRequestedValue );
		}
		
		public string ValueType
		{
			get
			{
				return m_strValueType;
			}
			set
			{
				string refOldValue = m_strValueType;

				if( ValidateValueTypeChange(refOldValue, value) == true )				
				{
					// Interning makes equal type names share one string instance, and null stays
					// null. Strings compare by value in the check above, so assigning an equal
					// string is ignored.
					m_strValueType = value!=null?string.Intern(value):null;					

					HandleValueTypeChanged(refOldValue, m_strValueType );
					NotifyPropertyChanged("ValueType", refOldValue, m_strValueType);
					RaiseValueTypeChanged(refOldValue, m_strValueType );

				} // if
			}
		} // ValueType

		public event IFWPropertyChangedEventHandler<string> ValueTypeChanged;

		protected void RaiseValueTypeChanged(string refOldValue, string refNewValue)
		{
			if (this.ValueTypeChanged != null)
			{
				this.ValueTypeChanged(this,new IFWPropertyChangedEventArgs<string>(refOldValue,refNewValue));
			}
		}
		#endregion // ValueType property		
		#endregion // PROPERTIES
		
		#region CONSTRUCTION / DESTRUCTION
		public CMSResourceModel()
		{
		}		
		#endregion // CONSTRUCTION / DESTRUCTION

		#region API
		protected override void HandleDefaultValueChanged( PropertyValueModel refOldValue, PropertyValueModel refNewValue )
		{
			// While a resource-backed Value is set, a DefaultValue change does not reach the base
			// handling, and RuntimeData is refreshed from Value.Data instead.
			if( Value is ResourcePropertyValueModel && ( Value as ResourcePropertyValueModel ).Resource != null )
			{
				RuntimeData = Value.Data;
			}
			else
			{
				base.HandleDefaultValueChanged( refOldValue, refNewValue );
			}			
		}

		protected virtual void HandleValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
		{
			// A resource-backed value supplies RuntimeData; switching to null or a plain value
			// falls back to the active language value or to DefaultValue, as in the base resource.
			if (refNewValue != null && refNewValue is ResourcePropertyValueModel && (refNewValue as ResourcePropertyValueModel).Resource != null)
			{
				RuntimeData = refNewValue.Data;
			}
			else
			{
				// For example, a language entry whose Value is null gives a null RuntimeData even
				// when DefaultValue exists, because DefaultValue is used only when
				// RuntimeLanguageValue itself is null.
				RuntimeData = RuntimeLanguageValue != null ? (RuntimeLanguageValue.Value != null ? RuntimeLanguageValue.Value.Data : null) : (DefaultValue != null ? DefaultValue.Data : null);
			}
		}

		/// <summary>
		/// Empty hook for derived classes; it runs before the change notification.
		/// </summary>
		protected virtual void HandleValueTypeChanged(string refOldValue, string refNewValue)
		{			
		}

		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			if (refObj is CMSResourceModel)
			{
				CMSResourceModel refModel = refObj as CMSResourceModel;

				// Clearing Value first means a source without a Value leaves this copy with none.
				// A clone that is not a PropertyValueModel also leaves Value null.
				this.Value = null;
				if (refModel.Value != null)
				{
					this.Value = refModel.Value.Clone(refServicesLocator) as PropertyValueModel;
				}
				this.ValueType = refModel.ValueType;
			}
		}
		#endregion
	} // class CMSResourceModel
} // namespace SellaNex.Presentation.Model.CMS
