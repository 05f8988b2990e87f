/*
 * Turns the domain component of a resolvable view model into a paged collection item provider.
 * When Resolvable is set, the provider subscribes to that resolvable's domain-component changes.
 * It uses the component as DataSource when the component implements the data-source contract.
 * Setting DataSource moves event subscriptions and references from the old source to the new one,
 * copies the source's Count into ProvidedItemsCount and raises a data reset. GetItems forwards a
 * request to the source, shifted by the source's StartIndex, and remembers the query id and
 * callback. OnDataRetrieved then wraps each returned component in a new asset view model, shifts
 * the index back and answers through that callback.
 */
using System.Collections.Generic;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.Assets.Assets;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Visuals;

using SellaNex.Attributes;

using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections
{
    public class IFWDataSourceCollectionItemProviderVM : IFWDataCollectionItemProviderVM
    {
        #region Resolvable

        /// <summary>
        /// Setting a different value first rewires through HandleResolvableChanged, which also
        /// updates DataSource. Only then are the property notification and the ResolvableChanged
        /// event raised, so listeners already see the matching DataSource. Assigning the current
        /// value does nothing.
        /// </summary>
        public IFWResolvableVM Resolvable
        {
            get { return m_refResolvable; }
            set
            {
                IFWResolvableVM refOldValue = m_refResolvable;
                if (this.m_refResolvable != value)
                {
                    m_refResolvable = value;
                    HandleResolvableChanged(refOldValue, m_refResolvable);
                    NotifyPropertyChanged("Resolvable");
                    RaiseResolvableChanged(refOldValue, m_refResolvable);
                }
            }
        }
        /// <summary>
        /// Writing this field directly skips the rewiring and notifications done by the setter.
        /// </summary>
        protected IFWResolvableVM m_refResolvable = null;

        public event IFWPropertyChangedEventHandler<IFWResolvableVM> ResolvableChanged;
        /// <summary>
        /// Listeners get both the old and the new resolvable, so they can detach from the old one.
        /// </summary>
        protected void RaiseResolvableChanged(IFWResolvableVM refOldValue, IFWResolvableVM refNewValue)
        {
            if (ResolvableChanged != null)
            {
                ResolvableChanged(this,
                    new IFWPropertyChangedEventArgs<IFWResolvableVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region DataSource

        /// <summary>
        /// Uses the same order as Resolvable: rewiring, then the property notification, then the
        /// DataSourceChanged event. Assigning the current source is a no-op.
        /// </summary>
        public IIFWDataSourceContract DataSource
        {
            get { return m_refDataSource; }
            set
            {
                IIFWDataSourceContract refOldValue = m_refDataSource;
                if (this.m_refDataSource != value)
                {
                    m_refDataSource = value;
                    HandleDataSourceChanged(refOldValue, m_refDataSource);
                    NotifyPropertyChanged("DataSource");
                    RaiseDataSourceChanged(refOldValue, m_refDataSource);
                }
            }
        }
        protected IIFWDataSourceContract m_refDataSource = null;

        public event IFWPropertyChangedEventHandler<IIFWDataSourceContract> DataSourceChanged;
        protected void RaiseDataSourceChanged(IIFWDataSourceContract refOldValue, IIFWDataSourceContract refNewValue)
        {
            if (DataSourceChanged != null)
            {
                DataSourceChanged(this,
                    new IFWPropertyChangedEventArgs<IIFWDataSourceContract>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Resolvable change management

        /// <summary>
        /// Runs when the current resolvable swaps its domain component. A component that does not
        /// implement the data-source contract yields null through the cast, which detaches the
        /// previous source.
        /// </summary>
        protected void OnResolvableDomainComponentChanged(object sender, IFWPropertyChangedEventArgs<IFWDomainComponentVM> args)
        {
            if (Resolvable != null)
            {
                DataSource = Resolvable.DomainComponent as IIFWDataSourceContract;
            }
            else
            {
                DataSource = null;
            }
        }
        #endregion

        #region Data source change management

        /// <summary>
        /// Keeps the advertised item count equal to the source's count each time the source reports
        /// a change.
        /// </summary>
        protected void OnDataSourceCountChanged(IFWTreeViewModel refSource, IFWCountChangedEventArgs refArgs)
        {
            ProvidedItemsCount = refArgs.Count;
        }
        #endregion 

        #region HandleChanged methods

        /// <summary>
        /// The old resolvable is unsubscribed before its reference is released, so its later
        /// component changes no longer reach this provider. Each AddReference here is paired with a
        /// RemoveReference when the resolvable is replaced.
        /// </summary>
        protected virtual void HandleResolvableChanged(IFWResolvableVM refOldValue, IFWResolvableVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.DomainComponentChanged -= OnResolvableDomainComponentChanged;
                refOldValue.RemoveReference();

                //  Bind UI to the model.
                refOldValue.SetInheritedBindingContext(null);
                // The detached resolvable keeps no link to this provider's services locator.
                refOldValue.ServicesLocator = null;
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
                refNewValue.DomainComponentChanged += OnResolvableDomainComponentChanged;

                //  Bind UI to the model.
                refNewValue.SetInheritedBindingContext(this.BindingContext);
                refNewValue.ServicesLocator = this.ServicesLocator;

                // DataSource is derived right away, because the subscription above only reports
                // later component changes.
                DataSource = refNewValue.DomainComponent as IIFWDataSourceContract;
            }
            else
            {
                DataSource = null;
            }
        }

        protected virtual void HandleDataSourceChanged(IIFWDataSourceContract refOldValue, IIFWDataSourceContract refNewValue)
        {
            if (refOldValue != null)
            {
                // Request ids of zero or less mean nothing is pending. The field starts at 0
                // before any GetItems call.
                if (m_nLastCollectionItemsRequestId > 0)
                {
                    refOldValue.CancelRequest(m_nLastCollectionItemsRequestId);
                }

                refOldValue.CountChanged -= OnDataSourceCountChanged;
                refOldValue.DataAdded -= OnDataSourceDataAdded;
                refOldValue.DataRemoved -= OnDataSourceDataRemoved;
                refOldValue.DataReset -= OnDataSourceDataReset;

                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();

                refNewValue.CountChanged += OnDataSourceCountChanged;
                refNewValue.DataAdded += OnDataSourceDataAdded;
                refNewValue.DataRemoved += OnDataSourceDataRemoved;
                refNewValue.DataReset += OnDataSourceDataReset;

                // Consumers receive a data reset in every case, so they re-query from the new
                // count. When no source is set, the count falls to 0.
                ProvidedItemsCount = refNewValue.Count;
            }
            else
            {
                ProvidedItemsCount = 0;
            }

            RaiseDataReset(new IFWDataResetEventArgs(this));
        }

        /// <summary>
        /// The resolvable receives the new locator before the base class handles the change.
        /// </summary>
        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (Resolvable != null)
            {
                Resolvable.ServicesLocator = this.ServicesLocator;
            }

            base.HandleServicesLocatorChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Only the resolvable receives the new binding context here.
        /// </summary>
        protected override void HandleBindingContextChanged(object refOldValue, object refNewValue)
        {
            if (Resolvable != null)
            {
                Resolvable.SetInheritedBindingContext(refNewValue);
            }
        }
        #endregion

        #region Asset house keeping methods

        /// <summary>
        /// Builds a fresh asset for every retrieved component and marks it as generated. It copies
        /// this provider's locator and IsTemporary flag into the asset. The method is virtual so
        /// derived providers can build other assets.
        /// </summary>
        protected virtual IFWAssetVM PrepareAssetForDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            IFWAssetVM refRet = new IFWAssetVM()
            {
                ServicesLocator = this.ServicesLocator,

                DomainComponent = refDomainComponent,
                HasBeenGenerated = true,

                IsTemporary = IsTemporary
            };

            return refRet;
        }
        #endregion

        #region properties

        /// <summary>
        /// Id of the latest GetItems request: 0 until the first request and -1 after Dispose. Only
        /// results carrying this id are delivered.
        /// </summary>
        protected long m_nLastCollectionItemsRequestId;
        /// <summary>
        /// Callback of the latest GetItems request, overwritten by each new request.
        /// </summary>
        protected CollectionItemRetrievedDelegate m_dlgLastRequestDelegate;
        #endregion

        #region Data retrieval management methods

        /// <summary>
        /// Shifts the source's absolute index back to this provider's range. For example, with
        /// DataSource.StartIndex 100, a request for index 5 was sent as 105, and it returns here as
        /// 105 - 100 = 5. If the source was cleared, the caller gets eOutOfRange. A failed result
        /// is passed on with a null list.
        /// </summary>
        public void OnDataRetrieved(long nQueryId, GetDataResults eResult, long nStartIndex, List<IIFWContract> lstDomainComponents)
        {
            // Results of earlier, superseded queries are silently dropped.
            if (nQueryId == m_nLastCollectionItemsRequestId)
            {
                if (DataSource != null)
                {
                    nStartIndex -= DataSource.StartIndex;

                    if (eResult == GetDataResults.eSuccess)
                    {
                        List<IFWContainableVisualVM> lstAssets = new List<IFWContainableVisualVM>();
                        IFWAssetVM refAsset;
                        foreach (IIFWContract refDC in lstDomainComponents)
                        {
                            // A component that is not an IFWDomainComponentVM becomes an asset
                            // whose DomainComponent is null.
                            refAsset = PrepareAssetForDomainComponent(refDC as IFWDomainComponentVM);
                            lstAssets.Add(refAsset);
                        }

                        m_dlgLastRequestDelegate(nQueryId, this, GetDataResults.eSuccess, nStartIndex, lstAssets);
                    }
                    else
                    {
                        m_dlgLastRequestDelegate(nQueryId, this, eResult, nStartIndex, null);
                    }
                }
                else
                {
                    m_dlgLastRequestDelegate(nQueryId, this, GetDataResults.eOutOfRange, nStartIndex, null);
                }
            }
        }


        #endregion

        #region Overrides

        /// <summary>
        /// An index at or past ProvidedItemsCount is answered at once with eOutOfRange. Otherwise
        /// the request goes to the source, and the answer arrives later through OnDataRetrieved.
        /// </summary>
        public override void GetItems(long nQueryId, long nStartIndex, long nItemsCount, CollectionItemRetrievedDelegate dlgCallback)
        {
            if (nStartIndex < ProvidedItemsCount)
            {
                if (DataSource != null)
                {
                    this.m_nLastCollectionItemsRequestId = nQueryId;
                    this.m_dlgLastRequestDelegate = dlgCallback;

                    // The index is offset into the source's range. For example, start 5 on a
                    // source with StartIndex 100 requests 105.
                    DataSource.GetData(nQueryId, nStartIndex + DataSource.StartIndex, nItemsCount, OnDataRetrieved);
                }
            }
            else
            {
                dlgCallback(nQueryId, this, GetDataResults.eOutOfRange, nStartIndex, null);
            }
        }

        /// <summary>
        /// The id is passed to the current source unchanged.
        /// </summary>
        public override void CancelRequest(long nQueryId)
        {
            if (DataSource != null)
            {
                DataSource.CancelRequest(nQueryId);
            }
        }

        /// <summary>
        /// Clearing Resolvable also clears DataSource through HandleResolvableChanged. That
        /// unsubscribes, releases references and cancels any pending request before the request id
        /// is invalidated.
        /// </summary>
        public override void Dispose()
        {
            Resolvable = null;
            DataSource = null;

            m_nLastCollectionItemsRequestId = -1;

            base.Dispose();
        }
        #endregion
    }
}
