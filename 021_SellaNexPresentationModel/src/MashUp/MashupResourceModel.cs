/*
 * Holds a ResourceModel inside a mashup item and exposes it as the item's Model. The Resource
 * setter follows a fixed order: a virtual check that skips unchanged values, the assignment, a
 * virtual hook, the generic property notification, then the typed ResourceChanged event. When
 * copying from another item, the base properties are filled first, and the resource is then cloned
 * through the services locator rather than shared.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.MashUp
{
	public class MashupResourceModel : MashupItemModel
	{
		[IFWRegisterChild]
		public ResourceModel Resource
		{
			get
			{
				return m_refResource;
			}

			set
			{
				ResourceModel refOldValue = m_refResource;
				// Assigning the value already held fails the default check, so no hook,
				// notification or event fires.
				if (ValidateResourceChange(refOldValue, value))
				{
					m_refResource = value;

					HandleResourceChanged(refOldValue, m_refResource);

					NotifyPropertyChanged("Resource");
					// Listeners get both the old and the new value, while the generic notification
					// above carries only the property name.
					RaiseResourceChanged(refOldValue, m_refResource);
				}
			}
		}

		protected ResourceModel m_refResource = null;

		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<ResourceModel> ResourceChanged;

		protected void RaiseResourceChanged(ResourceModel refOldValue, ResourceModel refNewValue)
		{
			if (ResourceChanged != null)
			{
				ResourceChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<ResourceModel>(refOldValue, refNewValue));
			}
		}

		public override AbstractModel Model
		{
			get
			{
				// Returns null until a resource has been set.
				return Resource;
			}
		}

		public MashupResourceModel()
		{
		}

		public MashupResourceModel(ResourceModel refResourceModel)
			: base()
		{
			// This goes through the setter so that the hook and events run; passing null leaves
			// the initial null in place and raises nothing.
			Resource = refResourceModel;
		}

		/// <summary>
		/// Call on set property, return true to validate the property change
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refRequestedValue">Requested value</param>
		/// <returns>Return true to validate the change</returns>

		protected virtual bool ValidateResourceChange(ResourceModel refOldValue, ResourceModel refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Call after change (when ValidateResourceChange return true)
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refNewValue">New value</param>

		protected virtual void HandleResourceChanged(ResourceModel refOldValue, ResourceModel refNewValue)
		{
		}

		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);
			if (refObj is MashupResourceModel)
			{
				var lRefMashupResourceModel = refObj as MashupResourceModel;
				// A source with no resource leaves this item's current Resource untouched instead
				// of clearing it.
				if (lRefMashupResourceModel.Resource != null)
				{
					Resource = lRefMashupResourceModel.Resource.Clone(refServicesLocator) as ResourceModel;
				}
			}
		}
	}
}
