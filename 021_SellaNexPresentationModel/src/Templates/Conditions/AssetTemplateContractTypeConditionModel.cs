/*
 * Template condition over asset models holding a single string, the awaited contract type. Its
 * setter runs validation, the change hook, the property notification and the event, in that order,
 * and copying from another instance goes through the same setter.
 */
using System;

using SellaNex.MVVM.ViewModel;

using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;

using SellaNex.Presentation.Model.Templates.Generic.Conditions;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Templates.Conditions
{
	public class AssetTemplateContractTypeConditionModel : TemplateConditionModel<AssetModel>
	{
		#region Properties

		#region AwaitedContractType

		protected string m_refAwaitedContractType;

		/// <summary>
		/// The visual item's give contract type must correspond to this parameter to trigger its actions
		/// </summary>
		public string AwaitedContractType
		{
			get { return m_refAwaitedContractType; }
			set
			{
				String refOldValue = m_refAwaitedContractType;
				// The validator rejects a value equal to the current one, so reassigning the same
				// text raises nothing.
				if (ValidateAwaitedContractTypeChange(refOldValue, value))
				{
					m_refAwaitedContractType = value;
					HandleAwaitedContractTypeChanged(refOldValue, m_refAwaitedContractType);
					NotifyPropertyChanged("AwaitedContractType", refOldValue, value);
					RaiseAwaitedContractTypeChanged(refOldValue, m_refAwaitedContractType);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<String> AwaitedContractTypeChanged;
		/// <summary>
		/// Raise the AwaitedContractTypeChanged event
		/// </summary>
		protected void RaiseAwaitedContractTypeChanged(String refOldValue, String refNewValue)
		{
			if (AwaitedContractTypeChanged != null)
			{
				AwaitedContractTypeChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateAwaitedContractTypeChange(String refOldValue, String refRequestedValue)
		{
			// C# string != compares contents, so "A" to "A" is rejected while null to "A" or "A"
			// to null is accepted.
			return (refOldValue != refRequestedValue);
		}
		/// <summary>
		/// Empty hook for subclasses; it runs with the new value already stored and before any
		/// notification.
		/// </summary>
		protected virtual void HandleAwaitedContractTypeChanged(String refOldValue, String refNewValue)
		{
		}
		#endregion
		#endregion

		#region FillPropertiesFrom
		protected override void FillPropertiesFrom(object refObj, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			if (refObj is AssetTemplateContractTypeConditionModel)
			{
				AssetTemplateContractTypeConditionModel refModelToFill = refObj as AssetTemplateContractTypeConditionModel;

				// Goes through the setter, so the copy raises change notifications only when the
				// source value differs from its own.
				AwaitedContractType = refModelToFill.AwaitedContractType;
			}
		}
		#endregion
	}
}
