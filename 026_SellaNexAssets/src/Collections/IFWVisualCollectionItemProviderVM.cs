/*
 * Presents one nested visual as a collection of at most one item. Setting Visual moves references,
 * view and container-interface subscriptions, services locator, IsTemporary flag and binding
 * context from the old visual to the new one. ProvidedItemsCount is 1 only while the visual has
 * both a container interface and a view, and 0 otherwise. It is recomputed whenever the visual,
 * its view or its container interface changes. GetItems answers synchronously, so no request is
 * ever left pending to cancel.
 */
using System;
using System.Collections.Generic;

using SellaNex.SystemCore;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.Assets.Assets;
using SellaNex.Assets.Visuals;

using SellaNex.Assets.Containers;
using SellaNex.Assets.Common;
using SellaNex.Attributes;

using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;

namespace SellaNex.Assets.Collections
{
    public class IFWVisualCollectionItemProviderVM : IFWCollectionItemProviderVM
    {
        #region PresentedVisual

        /// <summary>
        /// Rewires through HandleVisualChanged before the property notification and VisualChanged
        /// are raised. Assigning the current visual does nothing.
        /// </summary>
        public IFWContainableVisualVM Visual
        {
            get { return m_refVisual; }
            set
            {
                IFWContainableVisualVM refOldValue = m_refVisual;
                if (this.m_refVisual != value)
                {
                    m_refVisual = value;
                    HandleVisualChanged(refOldValue, m_refVisual);
                    NotifyPropertyChanged("Visual");
                    RaiseVisualChanged(refOldValue, m_refVisual);
                }
            }
        }
        protected IFWContainableVisualVM m_refVisual = null;

        public event IFWPropertyChangedEventHandler<IFWContainableVisualVM> VisualChanged;
        protected void RaiseVisualChanged(IFWContainableVisualVM refOldValue, IFWContainableVisualVM refNewValue)
        {
            if (VisualChanged != null)
            {
                VisualChanged(this,
                    new IFWPropertyChangedEventArgs<IFWContainableVisualVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Nested visual change management

        /// <summary>
        /// A changed container interface can make the visual usable or unusable, so the count is
        /// recomputed.
        /// </summary>
        protected void OnVisualContainerInterfaceChanged(object sender, IFWPropertyChangedEventArgs<IFWContainerVM> args)
        {
            UpdateProvidedItemsCount();
        }

        protected void OnVisualViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractViewVM> args)
        {
            UpdateProvidedItemsCount();
        }

        #endregion

        #region HandleChanged methods

        /// <summary>
        /// After the base update, the visual keeps the same temporary flag as this provider.
        /// </summary>
        protected override void HandleIsTemporaryChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsTemporaryChanged(refOldValue, refNewValue);

            if (Visual != null)
            {
                Visual.IsTemporary = refNewValue;
            }
        }

        /// <summary>
        /// The old visual is unsubscribed and released before the new one is set up. The count is
        /// recomputed even when the new value is null, which drops it to 0.
        /// </summary>
        protected virtual void HandleVisualChanged(IFWContainableVisualVM refOldValue, IFWContainableVisualVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ViewChanged -= OnVisualViewChanged;
                refOldValue.ContainerInterfaceChanged -= OnVisualContainerInterfaceChanged;

                refOldValue.RemoveReference();
                refOldValue.SetInheritedBindingContext(null);
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
                // The new visual receives the locator and IsTemporary before it is bound and
                // subscribed.
                refNewValue.ServicesLocator = this.ServicesLocator;
                refNewValue.IsTemporary = IsTemporary;

                refNewValue.SetInheritedBindingContext(this.BindingContext);

                refNewValue.ViewChanged += OnVisualViewChanged;
                refNewValue.ContainerInterfaceChanged += OnVisualContainerInterfaceChanged;
            }

            UpdateProvidedItemsCount();
        }

        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (Visual != null)
            {
                Visual.ServicesLocator = ServicesLocator;
            }

            base.HandleServicesLocatorChanged(refOldValue, refNewValue);
        }

        protected override void HandleBindingContextChanged(object refOldValue, object refNewValue)
        {
            if (Visual != null)
            {
                Visual.SetInheritedBindingContext(refNewValue);
            }
        }
        #endregion

        #region update management methods

        /// <summary>
        /// For example, a visual with a view but no container interface gives 0, and one with both
        /// gives 1.
        /// </summary>
        protected void UpdateProvidedItemsCount()
        {
            ProvidedItemsCount = IsNestedVisualValidForProvider() ? 1 : 0;
        }
        #endregion

        #region Check methods

        protected bool IsNestedVisualValidForProvider()
        {
            return (Visual != null && Visual.ContainerInterface != null && Visual.View != null);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Only index 0 exists. It returns a list holding the visual whatever nItemsCount asks for,
        /// and the callback runs before GetItems returns. For example, start 0 gives eSuccess with
        /// one item, while start 3 gives eOutOfRange with null.
        /// </summary>
        public override void GetItems(long nQueryId, long nStartIndex, long nItemsCount, CollectionItemRetrievedDelegate dlgCallback)
        {
            if (nStartIndex == 0)
            {
                List<IFWContainableVisualVM> lstAssets = new List<IFWContainableVisualVM>();
                lstAssets.Add(Visual);

                dlgCallback(nQueryId, this, GetDataResults.eSuccess, nStartIndex, lstAssets);
            }
            else
            {
                dlgCallback(nQueryId, this, GetDataResults.eOutOfRange, nStartIndex, null);
            }
        }

        /// <summary>
        /// Every call throws, because GetItems never leaves a request pending.
        /// </summary>
        public override void CancelRequest(long nQueryId)
        {
            throw new Exception("IFWVisualCollectionItemProviderVM's GetItems call must be synchroneous !");
        }

        public override void Dispose()
        {
            // Clearing Visual releases it through HandleVisualChanged and resets the count to 0.
            Visual = null;
            base.Dispose();
        }
        #endregion
    }
}
