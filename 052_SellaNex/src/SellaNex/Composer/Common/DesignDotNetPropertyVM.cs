/*
 * Adds an owner reference to the composite design property view model. Assigning a different owner
 * runs the HandleOwnerChanged hook, then the "Owner" property notification, then the OwnerChanged
 * event with old and new values. The constructor and Dispose both go through the setter, so they
 * trigger the same sequence.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Composites;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Common
{
	public abstract class DesignDotNetPropertyVM : DesignCompositePropertyVM
	{
		protected SellaNex.Assets.Composites.IFWCompositeVM m_refOwner;

		public event IFWPropertyChangedEventHandler<IFWCompositeVM> OwnerChanged;

		public SellaNex.Assets.Composites.IFWCompositeVM Owner
		{
			get
			{
				return m_refOwner;
			}
			set
			{
				// Holds the previous owner so the hook and event receive both values.
				SellaNex.Assets.Composites.IFWCompositeVM refOwner = m_refOwner;
				// Interface references compare by identity, so assigning the same instance raises
				// nothing.
				if (m_refOwner != value)
				{
					m_refOwner = value;
					this.HandleOwnerChanged(refOwner, m_refOwner);
					this.NotifyPropertyChanged("Owner");
					this.RaiseOwnerChanged(refOwner, m_refOwner);
				}
			}
		}

		public DesignDotNetPropertyVM()
		{
		}

		public DesignDotNetPropertyVM(IIFWServicesLocator refServicesLocator, IFWCompositeVM refOwner, CompositeModel refOwnerModel, DesignPropertyDefinitionVM refDefinition) : base(refServicesLocator, refOwnerModel, refDefinition)
		{
			Owner = refOwner;
		}

		protected virtual void HandleOwnerChanged(IFWCompositeVM refOldValue, IFWCompositeVM refNewValue)
		{
		}

		public override void Dispose()
		{
			// When an owner is set, this raises OwnerChanged with a null new value before base
			// disposal.
			Owner = null;
			base.Dispose();
		}

		protected void RaiseOwnerChanged(SellaNex.Assets.Composites.IFWCompositeVM refOldValue, SellaNex.Assets.Composites.IFWCompositeVM refNewValue)
		{
			// Copying to a local keeps an unsubscribe after the null check from causing a null
			// call.
			SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Assets.Composites.IFWCompositeVM> ifwPropertyChangedEventHandler = this.OwnerChanged;
			if (ifwPropertyChangedEventHandler != null)
			{
				ifwPropertyChangedEventHandler(this, new IFWPropertyChangedEventArgs<IFWCompositeVM>(refOldValue, refNewValue));
			}
		}
	}
}
