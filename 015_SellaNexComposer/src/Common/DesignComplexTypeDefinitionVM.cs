/*
 * Wraps a type descriptor as a class-definition view model whose Properties collection mirrors the
 * descriptor's own property list. Either constructor assigns TypeDescriptor through its setter.
 * The setter first rebuilds Properties by clearing it and adding one
 * DesignComplexTypePropertyDefinitionVM per property of the new descriptor, then sends the
 * property-changed notification, then raises TypeDescriptorChanged. Dispose sets the descriptor to
 * null, so the properties are cleared before base disposal runs.
 */
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
	public class DesignComplexTypeDefinitionVM : DesignClassDefinitionVM
	{
		#region Fields

		protected IFWTypeDescriptor m_refTypeDescriptor = null;

		#endregion




		#region Events

		public event IFWPropertyChangedEventHandler<IFWTypeDescriptor> TypeDescriptorChanged = null;

		#endregion




		#region Properties

		public IFWTypeDescriptor TypeDescriptor
		{
			get
			{
				return m_refTypeDescriptor;
			}
			set
			{
				// Reference comparison, so assigning the instance already held rebuilds nothing
				// and raises no events.
				if (m_refTypeDescriptor != value)
				{
					IFWTypeDescriptor refOldValue = m_refTypeDescriptor;

					m_refTypeDescriptor = value;

					// Runs before the notifications so that listeners reacting to them already see
					// the rebuilt Properties.
					HandleTypeDescriptorChanged(refOldValue, m_refTypeDescriptor);

					NotifyPropertyChanged("TypeDescriptor");

					RaiseTypeDescriptorChanged(refOldValue, m_refTypeDescriptor);
				}
			}
		}

		public IIFWServicesLocator ServicesLocator
		{
			get;
			protected set;
		}

		#endregion




		#region Constructors

		public DesignComplexTypeDefinitionVM(IIFWServicesLocator refServicesLocator, IFWTypeDescriptor refTypeDescriptor)
		{
			ServicesLocator = refServicesLocator;
			TypeDescriptor = refTypeDescriptor;
		}

		public DesignComplexTypeDefinitionVM(IIFWServicesLocator refServicesLocator, IIFWExternalPropertiesProvider refPropertiesProvider)
		{
			ServicesLocator = refServicesLocator;
			// When the provider is not also an IFWTypeDescriptor, this assigns null and the setter
			// sees no change, so Properties stays empty.
			TypeDescriptor = refPropertiesProvider as IFWTypeDescriptor;
		}

		#endregion




		#region Methods

		#region Protected

		protected void RaiseTypeDescriptorChanged(IFWTypeDescriptor refOldValue, IFWTypeDescriptor refNewValue)
		{
			if (this.TypeDescriptorChanged != null)
			{
				this.TypeDescriptorChanged(this, new IFWPropertyChangedEventArgs<IFWTypeDescriptor>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleTypeDescriptorChanged(IFWTypeDescriptor refOldValue, IFWTypeDescriptor refNewValue)
		{
			// Clearing happens only when an old descriptor existed, so the first assignment from
			// null leaves any existing entries in place.
			if (refOldValue != null)
			{
				Properties.Clear();
			}

			if (refNewValue != null)
			{
				// The dynamic check comes first, so a descriptor that is both dynamic and an
				// external provider is read only through its dynamic Properties list.
				if (refNewValue is IFWDynamicObjectTypeDescriptor)
				{
					IFWDynamicObjectTypeDescriptor fwDynamicTypeDesc = refNewValue as IFWDynamicObjectTypeDescriptor;
					foreach (IFWPropertyInfo fwPropertyInfo in fwDynamicTypeDesc.Properties)
					{
						Properties.Add(new DesignComplexTypePropertyDefinitionVM(ServicesLocator, fwPropertyInfo));
					}
				}
				else if (refNewValue is IIFWExternalPropertiesProvider)
				{
					IIFWExternalPropertiesProvider fwPropertiesProvider = refNewValue as IIFWExternalPropertiesProvider;
					foreach (IFWPropertyInfo fwPropertyInfo in fwPropertiesProvider.Properties)
					{
						Properties.Add(new DesignComplexTypePropertyDefinitionVM(ServicesLocator, fwPropertyInfo));
					}
				}
			}
		}

		#endregion

		#region IFWDisposable Members

		public override void Dispose()
		{
			// Going through the setter clears Properties and raises the change events before base
			// disposal.
			TypeDescriptor = null;

			base.Dispose();
		}

		#endregion

		#endregion
	}
}
