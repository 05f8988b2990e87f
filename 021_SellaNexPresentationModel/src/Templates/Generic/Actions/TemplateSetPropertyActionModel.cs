/*
 * Template action carrying a single nested property model that describes the property change to
 * apply to a visual of type T. Only code inside the assembly, or SetProperty, can set the nested
 * property. Both SetProperty and copying store a clone rather than the given instance. Each change
 * runs validation, a hook, a property notification and NestedPropertyChanged, in that order.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Properties;


using SellaNex.Presentation.Model.Common;
using System.Windows;

namespace SellaNex.Presentation.Model.Templates.Generic.Actions
{
	public class TemplateSetPropertyActionModel<T> : TemplateActionModel<T>
		where T : VisualModel
	{
		#region Properties

		#region NestedProperty
		/// <summary>
		/// Property to be set.
		/// </summary>
		protected PropertyModel m_refNestedProperty = null;

		[IFWRegisterChild]
		public PropertyModel NestedProperty
		{
			get
			{
				return m_refNestedProperty;
			}
			// The setter is internal, so code outside the assembly goes through SetProperty.
			internal set
			{
				PropertyModel refOldValue = m_refNestedProperty;

				if (ValidateNestedPropertyChange(refOldValue, value))
				{
					m_refNestedProperty = value;

					HandleNestedPropertyChanged(refOldValue, m_refNestedProperty);
					NotifyPropertyChanged("NestedProperty", refOldValue, value);
					RaiseNestedPropertyChanged(refOldValue, m_refNestedProperty);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<PropertyModel> NestedPropertyChanged;

		/// <summary>
		/// Raises the NestedPropertyChanged event.
		/// </summary>
		protected void RaiseNestedPropertyChanged(PropertyModel refOldValue, PropertyModel refNewValue)
		{
			if (NestedPropertyChanged != null)
			{
				NestedPropertyChanged(this, new IFWPropertyChangedEventArgs<PropertyModel>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateNestedPropertyChange(PropertyModel refOldValue, PropertyModel refRequestedValue)
		{
			// Only an assignment equal to the current nested property is refused.
			return refOldValue != refRequestedValue;
		}
		protected virtual void HandleNestedPropertyChanged(PropertyModel refOldValue, PropertyModel refNewValue)
		{

		}
		#endregion //NestedProperty
		#endregion

		#region FillPropertiesFrom
		protected override void FillPropertiesFrom(object refObj, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			if (refObj is TemplateSetPropertyActionModel<T>)
			{
				TemplateSetPropertyActionModel<T> refModelToFill = refObj as TemplateSetPropertyActionModel<T>;

                // The copy gets its own clone of the source's nested property, or null when the
                // source has none.
                NestedProperty = refModelToFill.NestedProperty != null ? refModelToFill.NestedProperty.Clone(refServicesLocator) as PropertyModel : null;
			}
		}
		#endregion

		public void SetProperty(PropertyModel refPropertyModel, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
		{
			// If either argument is null, the call does nothing and keeps the current nested
			// property.
			if (refPropertyModel != null && refServicesLocator != null)
			{
                // Stores a clone made with the given locator, not the passed instance.
                NestedProperty = refPropertyModel.Clone(refServicesLocator) as PropertyModel;
			}
		}
	}
}
