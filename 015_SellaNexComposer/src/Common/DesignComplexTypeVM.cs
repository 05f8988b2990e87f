/*
 * Describes a complex design type whose SystemType is always object and whose shape comes from a
 * DesignComplexTypeDefinitionVM built by either constructor. The source of that definition is a
 * dynamic descriptor or an external properties provider. Each setter stores the value, runs its
 * virtual handler, sends the property-changed notification and then raises its typed event. The
 * ComplexType handler keeps the reference count balanced under one tag: it adds a reference on the
 * new definition and removes it from the replaced one. Dispose setting ComplexType to null
 * therefore releases the reference this object took.
 */
using System;

using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
	public class DesignComplexTypeVM : DesignTypeVM
	{
		#region Fields

		// "SystemType"
		protected Type m_refSystemType = null;
		

		// "ComplexType"
		protected DesignClassDefinitionVM m_refComplexType = null;

		#endregion




		#region Events

		// "SystemType"
		public event IFWPropertyChangedEventHandler<Type> SystemTypeChanged = null;

		// "ComplexType"
		public event IFWPropertyChangedEventHandler<DesignClassDefinitionVM> ComplexTypeChanged = null;

		#endregion




		#region Properties

		#region override DesignTypeVM

		// "SystemType"
		public override Type SystemType
		{
			get { return m_refSystemType; }
			protected set
			{
				// Type equality here means assigning the same type again does nothing, and the
				// handler and events do not fire.
				if (m_refSystemType != value)
				{
					Type refOldValue = m_refSystemType;

					m_refSystemType = value;

					HandleSystemTypeChanged(refOldValue, m_refSystemType);

					NotifyPropertyChanged("SystemType");
					RaiseSystemTypeChanged(refOldValue, m_refSystemType);
				}
			}
		}

		// "ComplexType"
		public DesignClassDefinitionVM ComplexType
		{
			get { return m_refComplexType; }
			set
			{
				if (m_refComplexType != value)
				{
					DesignClassDefinitionVM refOldValue = m_refComplexType;

					m_refComplexType = value;

					HandleComplexTypeChanged(refOldValue, m_refComplexType);

					NotifyPropertyChanged("ComplexType");
					RaiseComplexTypeChanged(refOldValue, m_refComplexType);
				}
			}
		}

		#endregion

		#endregion




		#region Constructors

		public DesignComplexTypeVM(IIFWServicesLocator refServicesLocator, IFWDynamicObjectTypeDescriptor refTypeDescriptor)
		{
			// SystemType is fixed to object whatever the descriptor describes; the real member
			// layout lives in ComplexType.
			SystemType = typeof(object);
			// This picks the descriptor constructor, so dynamic descriptors build their
			// properties from IFWDynamicObjectTypeDescriptor.Properties.
			ComplexType = new DesignComplexTypeDefinitionVM(refServicesLocator, refTypeDescriptor);
		}

		public DesignComplexTypeVM(IIFWServicesLocator refServicesLocator, IIFWExternalPropertiesProvider refPropertiesProvider)
		{
			SystemType = typeof(object);
			// If the provider is not also an IFWTypeDescriptor, the definition gets no descriptor
			// and ends up with no properties.
			ComplexType = new DesignComplexTypeDefinitionVM(refServicesLocator, refPropertiesProvider);
		}

		#endregion




		#region Methods

		#region Protected

		// "SystemType"
		protected void RaiseSystemTypeChanged(Type refOldValue, Type refNewValue)
		{
			if (this.SystemTypeChanged != null)
			{
				this.SystemTypeChanged(this, new IFWPropertyChangedEventArgs<Type>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Empty hook for subclasses; it runs before the notification and event for the same
		/// change.
		/// </summary>
		protected virtual void HandleSystemTypeChanged(Type refOldValue, Type refNewValue)
		{
		}

		// "ComplexType"
		protected void RaiseComplexTypeChanged(DesignClassDefinitionVM refOldValue, DesignClassDefinitionVM refNewValue)
		{
			if (this.ComplexTypeChanged != null)
			{
				this.ComplexTypeChanged(this, new IFWPropertyChangedEventArgs<DesignClassDefinitionVM>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleComplexTypeChanged(DesignClassDefinitionVM refOldValue, DesignClassDefinitionVM refNewValue)
		{
			if (refOldValue != null)
			{
				// The tag must match the one passed to AddReference below, or the add and remove
				// calls on a definition will not pair up.
				refOldValue.RemoveReference("DCpxT_CT");
			}

			if (refNewValue != null)
			{
				// The new definition takes its reference after the old one has released, so
				// swapping A for B leaves A one reference lower and B one higher.
				refNewValue.AddReference("DCpxT_CT");
			}
		}

		#endregion

		#region IFWDisposable Members

		public override void Dispose()
		{
			// "ComplexType"
			ComplexType = null;

			// The ComplexType reference is released before base disposal runs.
			base.Dispose();
		}

		#endregion

		#endregion
	}
}
