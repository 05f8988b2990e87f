/*
 * Turns a list of resource models into a collection of contracts. Assigning ResourcesList drops
 * the old Items and builds an IFWSynchronizedCollection from the new list, passing
 * EvaluateResource, CreateContractForResource and FinalizeRemoveContract as its callbacks. A
 * resource whose RuntimeData is already a contract is used as it is. One holding a Uri is resolved
 * through the IIFWUriResolver taken from ServicesLocator. When a resolution fails, RequestState is
 * set to eError. Both properties run their setters in the same order: validate, store, handle,
 * notify by name, then raise the typed event.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Common;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Collections.Contracts;
using SellaNex.Assets.Common;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Requestors;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.Collections.Generic;
using SellaNex.Attributes;
using SellaNex.Helpers;

namespace SellaNex.Assets.Collections.DomainComponents
{
    [IFWDomainComponentDefinition(Name = "IFWResourcesCollectionDCVM", DefaultContractType = typeof(IIFWResourcesCollectionContract))]
    public class IFWResourcesCollectionDCVM : IFWContractsCollectionVM, IIFWResourcesCollectionContract, IIFWRequestor
    {
        /// <summary>
        /// Backing field for ResourcesList; may be null, in which case Items is also left null.
        /// </summary>
        protected IFWObservableCollection<IIFWResourceModel> m_refResourcesList;
        public IFWObservableCollection<IIFWResourceModel> ResourcesList
        {
            get { return m_refResourcesList; }
            set
            {
                IFWObservableCollection<IIFWResourceModel> refOldValue = m_refResourcesList;

                // When validation refuses the value, nothing is stored, Items is not rebuilt and
                // no notification is sent.
                if (ValidateResourcesListChange(refOldValue, value) == true)
                {
                    m_refResourcesList = value;

                    // Items is rebuilt before the notifications, so listeners already see the new
                    // contracts when they are called.
                    HandleResourcesListChanged(refOldValue, m_refResourcesList);

                    NotifyPropertyChanged("ResourcesList");
                    RaiseResourcesListChanged(refOldValue, m_refResourcesList);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWResourceModel>> ResourcesListChanged;
        protected void RaiseResourcesListChanged(IFWObservableCollection<IIFWResourceModel> refOldValue,
            IFWObservableCollection<IIFWResourceModel> refNewValue)
        {
            if (ResourcesListChanged != null)
            {
                ResourcesListChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IIFWResourceModel>>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateResourcesListChange(IFWObservableCollection<IIFWResourceModel> refOldValue, IFWObservableCollection<IIFWResourceModel> refRequestedValue)
        {
            // Values equal under == are refused, so assigning the current list again causes no
            // rebuild and no events.
            return ((refOldValue == refRequestedValue) == false);
        }
        protected virtual void HandleResourcesListChanged(IFWObservableCollection<IIFWResourceModel> refOldValue, IFWObservableCollection<IIFWResourceModel> refNewValue)
        {
            // Items is only cleared when there was an old list, because this method is the one
            // that created Items from that list. When the new value is null, Items stays null.
            if (refOldValue != null)
            {
                Items.Clear();

                Items = null;
            }
            if (refNewValue != null)
            {
                Items = new IFWSynchronizedCollection<IIFWResourceModel, IIFWContract>(refNewValue,
                                        EvaluateResource,
                                        CreateContractForResource,
                                        FinalizeRemoveContract);
            }
        }

        [IFWViewModelInterfaceProperty]
        [IstarSync(skip = true)]
        public IFWRequestorStates RequestState
        {
            get { return m_refRequestState; }
            set
            {
                IFWRequestorStates refOldValue = m_refRequestState;

                if (ValidateRequestStateChange(refOldValue, value) == true)
                {
                    m_refRequestState = value;

                    HandleRequestStateChanged(refOldValue, m_refRequestState);

                    NotifyPropertyChanged("RequestState");
                    RaiseRequestStateChanged(refOldValue, m_refRequestState);
                }
            }
        }
        protected IFWRequestorStates m_refRequestState;

        public event IFWPropertyChangedEventHandler<IFWRequestorStates> RequestStateChanged;

        protected void RaiseRequestStateChanged(IFWRequestorStates refOldValue, IFWRequestorStates refNewValue)
        {
            if (RequestStateChanged != null)
            {
                RequestStateChanged(this, new IFWPropertyChangedEventArgs<IFWRequestorStates>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleRequestStateChanged(IFWRequestorStates refOldValue, IFWRequestorStates refNewValue)
        {
        }
        /// <summary>
        /// Setting the current state again is refused. For example, two failed resolutions in a row
        /// raise RequestStateChanged only once.
        /// </summary>
        protected virtual bool ValidateRequestStateChange(IFWRequestorStates refOldValue, IFWRequestorStates refRequestedValue)
        {
            return ((refOldValue == refRequestedValue) == false);
        }

        /// <summary>
        /// Returns true for a contract, or for a Uri that has at least one compliant resolution. A
        /// null resource or a null RuntimeData returns false without logging.
        /// </summary>
        protected bool EvaluateResource(IIFWResourceModel resource)
        {
            if (resource == null || resource.RuntimeData == null)
            {
                return false;
            }

            if (resource.RuntimeData is IIFWContract)
            {
                return true;
            }
            if (resource.RuntimeData is Uri)
            {
                Uri resourceUri = resource.RuntimeData as Uri;

                IIFWUriResolver service = this.ServicesLocator.Resolve<IIFWUriResolver>();

                IFWUriResolutionConfiguration configuration = 
                            new IFWUriResolutionConfiguration(true, false);
                // Uses the same configuration and the same null second argument as
                // CreateContractForResource, so a Uri accepted here is looked up the same way when
                // its contract is created.
                List<IFWUriResolutionInfos> resolutions = 
                            service.GetCompliantResolutions(resourceUri, null, configuration);

                if (resolutions != null && resolutions.Count > 0)
                {
                    return true;
                }
            }
            
            // Reached for a Uri without compliant resolutions and for RuntimeData of any other
            // type.
            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "EvaluateResource: can't create domain component for " + resource.RuntimeData);

            return false;
        }

        /// <summary>
        /// Reads refSource.RuntimeData without a null check, so refSource must not be null.
        /// RuntimeData that is neither a contract nor a Uri yields null and leaves RequestState
        /// unchanged.
        /// </summary>
        protected virtual IIFWContract CreateContractForResource(IIFWResourceModel refSource)
        {
            object refResourceRawData = refSource.RuntimeData;

            if (refResourceRawData is IIFWContract)
            {
                IIFWContract resourceContract = refResourceRawData as IIFWContract;

                // A contract supplied directly also takes a reference, which the
                // RemoveReference in FinalizeRemoveContract balances.
                resourceContract.AddReference(null);
                return resourceContract;
            }
            else if (refResourceRawData is Uri)
            {
                Uri resourceUri = refResourceRawData as Uri;

                IIFWUriResolver service = this.ServicesLocator.Resolve<IIFWUriResolver>();

                IFWUriResolutionConfiguration configuration =
                            new IFWUriResolutionConfiguration(true, false);
                List<IFWUriResolutionInfos> resolutions = service.GetCompliantResolutions(resourceUri, null, configuration);
                IIFWContract refContract = null;

                if (resolutions != null && resolutions.Count > 0)
                {
                    // Only the first compliant resolution is used; any others are ignored.
                    IFWUriResolutionInfos resolutionInfos = resolutions[0];

                    IFWUriResolutionResult result = service.Resolve(resolutionInfos);

                    if (result != null)
                    {
                        if (result.DomainComponent != null)
                        {
                            refContract = result.DomainComponent;
                            // Takes the reference that FinalizeRemoveContract releases, just as
                            // for a directly supplied contract.
                            refContract.AddReference(null);
                        }
                        else
						{
							// The resolution produced no domain component, so the method returns
							// null and flags the error.
							RequestState = IFWRequestorStates.eError;
						}

                        // The result is disposed in both branches, after its DomainComponent has
                        // been taken and referenced.
                        result.Dispose();
                    }
                    else
                    {
                        // The resolver returned no result; refContract stays null.
                        RequestState = IFWRequestorStates.eError;
                    }
                }
                else
                {
                    // A Uri with no compliant resolutions, for example one that EvaluateResource
                    // would also have rejected, ends here with a null contract.
                    RequestState = IFWRequestorStates.eError;
                }

                return refContract;
            }

            return null;
        }

        protected virtual void FinalizeRemoveContract(IIFWContract refContract)
        {
            // Balances the AddReference taken in CreateContractForResource.
            refContract.RemoveReference(null);
        }
    }
}
