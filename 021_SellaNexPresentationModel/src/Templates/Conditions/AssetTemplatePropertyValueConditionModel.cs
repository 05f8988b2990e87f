/*
 * Template condition over asset models that stores two strings: a property path and the value that
 * property is expected to hold. Both start as empty strings and change only through setters that
 * validate, call an overridable hook, send a property change notification and raise a typed event,
 * in that order. Copying from another instance assigns the path first, then the value, through
 * those setters.
 */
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
	public class AssetTemplatePropertyValueConditionModel : TemplateConditionModel<AssetModel>
	{
		#region Properties

		/// <summary>
		/// Starts as an empty string rather than null, so PropertyPath on a new instance is never
		/// null unless null is assigned.
		/// </summary>
		protected string m_refPropertyPath = "";
		/// <summary>
		/// path for the property to test
		/// </summary>
		public string PropertyPath
		{
			get
			{
				return m_refPropertyPath;
			}
			set
			{
				string refOldValue = m_refPropertyPath;

				// The validator rejects equal strings, so a no-op assignment runs no hook,
				// notification or event.
				if (ValidatePropertyPathChange(refOldValue, value))
				{
					m_refPropertyPath = value;

					HandlePropertyPathChanged(refOldValue, m_refPropertyPath);
					NotifyPropertyChanged("PropertyPath", refOldValue, value);
					RaisePropertyPathChanged(refOldValue, m_refPropertyPath);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<string> PropertyPathChanged;

		/// <summary>
		/// Raises the PropertyPathChanged event.
		/// </summary>
		protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
		{
			if (PropertyPathChanged != null)
			{
				PropertyPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Empty hook for subclasses, invoked with the new value already stored.
		/// </summary>
		protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
		{

		}

		protected virtual bool ValidatePropertyPathChange(string refOldValue, string refRequestedValue)
		{
			// Strings are compared by value: from the default empty string, assigning "" again is
			// refused, while assigning null counts as a change.
			return refOldValue != refRequestedValue;
		}

		#region AwaitedValue
		/// <summary>
		/// Like the path, this defaults to an empty string.
		/// </summary>
		protected string m_refAwaitedValue = "";
		/// <summary>
		/// value that must have the property to test
		/// </summary>
		public string AwaitedValue
		{
			get
			{
				return m_refAwaitedValue;
			}
			set
			{
				string refOldValue = m_refAwaitedValue;

				if (ValidateAwaitedValueChange(refOldValue, value))
				{
					m_refAwaitedValue = value;

					HandleAwaitedValueChanged(refOldValue, m_refAwaitedValue);
					NotifyPropertyChanged("AwaitedValue", refOldValue, value);
					RaiseAwaitedValueChanged(refOldValue, m_refAwaitedValue);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<string> AwaitedValueChanged;

		/// <summary>
		/// Raises the AwaitedValueChanged event.
		/// </summary>
		protected void RaiseAwaitedValueChanged(string refOldValue, string refNewValue)
		{
			if (AwaitedValueChanged != null)
			{
				AwaitedValueChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleAwaitedValueChanged(string refOldValue, string refNewValue)
		{

		}

		protected virtual bool ValidateAwaitedValueChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		#endregion
		#endregion

		#region FillPropertiesFrom
		protected override void FillPropertiesFrom(object refObj, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			if (refObj is AssetTemplatePropertyValueConditionModel)
			{
				AssetTemplatePropertyValueConditionModel refModelToFill = refObj as AssetTemplatePropertyValueConditionModel;

				// The path is assigned before the awaited value, so listeners see the two change
				// events in that order; each fires only when the copied value differs.
				PropertyPath = refModelToFill.PropertyPath;
				AwaitedValue = refModelToFill.AwaitedValue;
			}
		}
		#endregion
	}
}
