/*
 * Combines several descriptor providers into one and mirrors all their descriptors in its own
 * Descriptors collection. Assigning Providers subscribes to that collection's add and remove
 * events, so providers added later are registered and removed ones unregistered. Each registration
 * copies the provider's current descriptors, subscribes to its descriptor changes, and takes a
 * reference tagged "MDP_DP" that unregistration releases. Deploy and GetDescriptorPath are passed
 * to the first provider whose Descriptors contains the descriptor.
 */
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.ExternalAssets.Repository
{
    public class MultiDescriptorsProvider : AbstractDescriptorsProvider
    {
        #region Properties

        protected SystemCore.IFWObservableCollection<AbstractDescriptorsProvider> m_refProviders;
        /// <summary>
        /// Swapping the collection runs HandleProvidersChanged, which unregisters every provider of
        /// the old one and registers every provider of the new one before listeners are notified.
        /// </summary>
        public SystemCore.IFWObservableCollection<AbstractDescriptorsProvider> Providers
        {
            get
            {
                return m_refProviders;
            }
            set
            {
                SystemCore.IFWObservableCollection<AbstractDescriptorsProvider> refOldValue = m_refProviders;
                if (m_refProviders != value)
                {
                    m_refProviders = value;

                    HandleProvidersChanged(refOldValue, m_refProviders);
                    NotifyPropertyChanged("Providers");

                    RaiseProvidersChanged(refOldValue, m_refProviders);
                }
            }
        }


        #endregion

        #region Events

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<SystemCore.IFWObservableCollection<AbstractDescriptorsProvider>> ProvidersChanged;

        #endregion

        #region Change handlers

        protected void RaiseProvidersChanged(SystemCore.IFWObservableCollection<AbstractDescriptorsProvider> refOldValue, SystemCore.IFWObservableCollection<AbstractDescriptorsProvider> refNewValue)
        {
            if (ProvidersChanged != null)
            {
                ProvidersChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<SystemCore.IFWObservableCollection<AbstractDescriptorsProvider>>(refOldValue, refNewValue));
            }
        }

        #endregion


        #region Constructor

        public MultiDescriptorsProvider(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Descriptors is created before Providers because the Providers setter registers
            // providers, and registration adds to Descriptors.
            Descriptors = new SystemCore.IFWObservableCollection<IIFWExternalAssetDescriptor>();
            Providers = new SystemCore.IFWObservableCollection<AbstractDescriptorsProvider>();
        }

        #endregion

        #region Protected

        protected void OnProvidersItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            RegisterProvider(e.Param as AbstractDescriptorsProvider);
        }

        protected void OnProvidersItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            UnregisterProvider(e.Param as AbstractDescriptorsProvider);
        }

        /// <summary>
        /// Mirrors a descriptor added to any registered provider; no duplicate check is made, so a
        /// descriptor held by two providers appears twice here.
        /// </summary>
        protected void OnProviderDescriptorsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            Descriptors.Add(e.Param as IIFWExternalAssetDescriptor);
        }

        protected void OnProviderDescriptorsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            Descriptors.Remove(e.Param as IIFWExternalAssetDescriptor);
        }


        protected virtual void HandleProvidersChanged(SystemCore.IFWObservableCollection<AbstractDescriptorsProvider> refOldValue, SystemCore.IFWObservableCollection<AbstractDescriptorsProvider> refNewValue)
        {
            if (refOldValue != null)
            {
                foreach (AbstractDescriptorsProvider refProvider in refOldValue)
                {
                    UnregisterProvider(refProvider);
                }
                refOldValue.ItemAdded -= OnProvidersItemAdded;
                refOldValue.ItemRemoved -= OnProvidersItemRemoved;
            }
            if (refNewValue != null)
            {
                // Handlers are attached before the existing providers are registered; providers
                // already in the collection are registered only by the loop below.
                refNewValue.ItemAdded += OnProvidersItemAdded;
                refNewValue.ItemRemoved += OnProvidersItemRemoved;

                foreach (AbstractDescriptorsProvider refProvider in refNewValue)
                {
                    RegisterProvider(refProvider);
                }
            }
        }

        protected void RegisterProvider(AbstractDescriptorsProvider refDescriptorsProvider)
        {
            // Each RegisterProvider call is balanced by UnregisterProvider, which releases the
            // same "MDP_DP" reference.
            refDescriptorsProvider.AddReference("MDP_DP");

            // The provider's current descriptors are copied before subscribing; later additions
            // arrive through OnProviderDescriptorsItemAdded.
            foreach (IIFWExternalAssetDescriptor refDescriptor in refDescriptorsProvider.Descriptors)
            {
                Descriptors.Add(refDescriptor);
            }

            refDescriptorsProvider.Descriptors.ItemAdded += OnProviderDescriptorsItemAdded;
            refDescriptorsProvider.Descriptors.ItemRemoved += OnProviderDescriptorsItemRemoved;
        }

        protected void UnregisterProvider(AbstractDescriptorsProvider refDescriptorsProvider)
        {
            // Removes the descriptors the provider holds at this moment, one occurrence each, then
            // stops listening to it.
            foreach (IIFWExternalAssetDescriptor refDescriptor in refDescriptorsProvider.Descriptors)
            {
                Descriptors.Remove(refDescriptor);
            }

            refDescriptorsProvider.Descriptors.ItemAdded -= OnProviderDescriptorsItemAdded;
            refDescriptorsProvider.Descriptors.ItemRemoved -= OnProviderDescriptorsItemRemoved;

            refDescriptorsProvider.RemoveReference("MDP_DP");
        }


        public override string Deploy(IIFWExternalAssetDescriptor refDescriptor, string strTargetPath)
        {
            // When several providers hold the descriptor, the first in collection order handles
            // it; with none, the result is null.
            AbstractDescriptorsProvider refProvider = Providers.Where(item => item.Descriptors.Contains(refDescriptor)).FirstOrDefault();
            if (refProvider != null)
            {
                return refProvider.Deploy(refDescriptor, strTargetPath);
            }
            else
            {
                return null;
            }
        }

        public override string GetDescriptorPath(IIFWExternalAssetDescriptor refDescriptor)
        {
            AbstractDescriptorsProvider refProvider = Providers.Where(item => item.Descriptors.Contains(refDescriptor)).FirstOrDefault();
            if (refProvider != null)
            {
                return refProvider.GetDescriptorPath(refDescriptor);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Clearing and then nulling Providers runs HandleProvidersChanged, which unregisters any
        /// providers still in the old collection and detaches its events; Descriptors is then
        /// emptied and released.
        /// </summary>
        public override void Dispose()
        {
            if (Providers != null)
            {
                Providers.Clear();
                Providers = null;
            }
            if (Descriptors != null)
            {
                Descriptors.Clear();
                Descriptors = null;
            }

            base.Dispose();
        }

        #endregion
    }
}
