/*
 * Holds a Uri and, whenever it changes, resolves it through the IIFWUriResolver service into a
 * domain component, which is then bound as the Domain part of the composite. Each property setter
 * ignores unchanged values, runs its Handle hook if it has one, then calls NotifyPropertyChanged,
 * then raises its typed changed event, so listeners see the state the hook left. HandleUriChanged
 * reads Contract when it runs, and a later Contract change does not resolve again, so Contract
 * should be set before Uri. m_bIsUriChangingDomainComponent tells HandleDomainComponentChanged
 * whether an assignment came from resolution. Dispose clears the domain component so it is unbound
 * and released.
 */
using System;
using SellaNex.Assets.Bindings;
using SellaNex.Assets.Composites;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Requestors;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Attributes;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System.Collections.Generic;
using System.ComponentModel;

namespace SellaNex.Assets.Assets
{
    public class
        IFWResolvableVM : IFWCompositeVM, IIFWDomainComponentComposite, IIFWUriRequestor
    {
        #region Attributes

        #region Contract

        /// <summary>
        /// The expected type of the resolved domain component, passed to the resolver as a filter;
        /// when null, the type check in HandleUriChanged is skipped.
        /// </summary>
        protected Type m_refContract;

        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(false)]
        public virtual Type Contract
        {
            get
            {
                return m_refContract;
            }

            set
            {
                var refOldValue = m_refContract;

                // Types are compared by reference, so assigning the current value runs no hook and
                // raises no event.
                if (refOldValue != value)
                {
                    this.m_refContract = value;
                    HandleContractChanged(refOldValue, this.m_refContract);
                    this.NotifyPropertyChanged("Contract");

                    RaiseContractChanged(refOldValue, this.m_refContract);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Type> ContractChanged;

        protected void RaiseContractChanged(Type refOldValue, Type refNewValue)
        {
            if (ContractChanged != null)
            {
                ContractChanged(this, new IFWPropertyChangedEventArgs<Type>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region DomainComponent
        
        /// <summary>
        /// The component bound as the Domain part; HandleDomainComponentChanged calls AddReference
        /// on each new value and RemoveReference on each old one.
        /// </summary>
        protected IFWDomainComponentVM m_refDomainComponent;

        [IFWEditable(true)]
        [Category("Domain Component|Domain Component")]
        [Browsable(true)]
        [IFWShowHeader(false)]
        public virtual IFWDomainComponentVM DomainComponent
        {
            get
            {
                return m_refDomainComponent;
            }

            set
            {
                var refOldValue = m_refDomainComponent;

                if (refOldValue != value)
                {
                    this.m_refDomainComponent = value;
                    HandleDomainComponentChanged(refOldValue, this.m_refDomainComponent);
                    this.NotifyPropertyChanged("DomainComponent");

                    RaiseDomainComponentChanged(refOldValue, this.m_refDomainComponent);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDomainComponentVM> DomainComponentChanged;

        protected void RaiseDomainComponentChanged(IFWDomainComponentVM refOldValue, IFWDomainComponentVM refNewValue)
        {
            if (DomainComponentChanged != null)
            {
                DomainComponentChanged(this, new IFWPropertyChangedEventArgs<IFWDomainComponentVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region HasDomainComponentBeenResolvedByUri

        /// <summary>
        /// Written only when a non-null component is assigned, so clearing DomainComponent leaves
        /// the flag as it was; a later resolution then clears the component again before replacing
        /// it.
        /// </summary>
        protected bool m_refHasDomainComponentBeenResolvedByUri;

        [Category("Component|Properties")]
        public virtual bool HasDomainComponentBeenResolvedByUri
        {
            get
            {
                return m_refHasDomainComponentBeenResolvedByUri;
            }

            protected set
            {
                var refOldValue = m_refHasDomainComponentBeenResolvedByUri;

                if (refOldValue != value)
                {
                    this.m_refHasDomainComponentBeenResolvedByUri = value;
                    this.NotifyPropertyChanged("HasDomainComponentBeenResolvedByUri");

                    RaiseHasDomainComponentBeenResolvedByUriChanged(refOldValue, this.m_refHasDomainComponentBeenResolvedByUri);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> HasDomainComponentBeenResolvedByUriChanged;

        protected void RaiseHasDomainComponentBeenResolvedByUriChanged(bool refOldValue, bool refNewValue)
        {
            if (HasDomainComponentBeenResolvedByUriChanged != null)
            {
                HasDomainComponentBeenResolvedByUriChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Uri

        protected Uri m_refUri;

        [Category("Component|Properties")]
        public virtual Uri Uri
        {
            get
            {
                return m_refUri;
            }

            set
            {
                var refOldValue = m_refUri;

                // System.Uri overloads != to compare values, so assigning an equal Uri does not
                // trigger a new resolution.
                if (refOldValue != value)
                {
                    this.m_refUri = value;
                    this.HandleUriChanged(refOldValue, this.m_refUri);
                    this.NotifyPropertyChanged("Uri");

                    this.RaiseUriChanged(refOldValue, this.m_refUri);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> UriChanged;

        protected void RaiseUriChanged(Uri refOldValue, Uri refNewValue)
        {
            if (UriChanged != null)
            {
                UriChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region RequestState

        /// <summary>
        /// eIdle for a null Uri, eRequesting while resolving, then eResolved or eError.
        /// </summary>
        protected IFWRequestorStates m_refRequestState;

        [IstarSync(skip = true)]
        [Category("Component|Properties")]
        public virtual IFWRequestorStates RequestState
        {
            get
            {
                return m_refRequestState;
            }

            protected set
            {
                var refOldValue = m_refRequestState;

                if (refOldValue != value)
                {
                    this.m_refRequestState = value;
                    this.NotifyPropertyChanged("RequestState");
                    this.RaiseRequestStateChanged(refOldValue, this.m_refRequestState);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWRequestorStates> RequestStateChanged;

        protected void RaiseRequestStateChanged(IFWRequestorStates refOldValue, IFWRequestorStates refNewValue)
        {
            if (RequestStateChanged != null)
            {
                RequestStateChanged(this, new IFWPropertyChangedEventArgs<IFWRequestorStates>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region LoadModeChanging
        
        /// <summary>
        /// True only around the assignment in HandleUriChanged.
        /// </summary>
        protected bool m_bIsUriChangingDomainComponent;

        #endregion

        #endregion

        #region Constructors / Destructors

        public IFWResolvableVM()
        {
        }

        /// <summary>
        /// HandleUriChanged resolves the resolver service through ServicesLocator, so a locator is
        /// needed before a non-null Uri is assigned.
        /// </summary>
        public IFWResolvableVM(IIFWServicesLocator _refServiceLocator)
        {
            ServicesLocator = _refServiceLocator;
        }

        #endregion

        #region Attributes handling methods

        protected virtual void HandleContractChanged(Type refOldValue, Type refNewValue)
        {
        }

        protected virtual void HandleUriChanged(Uri refOldValue, Uri refNewValue)
        {
            // A null Uri leaves the current domain component in place.
            if (refNewValue == null)
            {
                RequestState = IFWRequestorStates.eIdle;
                return;
            }

            RequestState = IFWRequestorStates.eRequesting;

            var refUriResolvingService = ServicesLocator.Resolve<IIFWUriResolver>();

            // Uri already returns refNewValue because the setter stores the field before calling
            // this hook.
            List<IFWUriResolutionInfos> lstCompliantResolutions = refUriResolvingService.GetCompliantResolutions(Uri, Contract, new IFWUriResolutionConfiguration(true, false));

            if (lstCompliantResolutions.Count > 0)
            {
                // Only the first compliant resolution is tried; the rest are ignored.
                var refResolution = lstCompliantResolutions[0];

                var refResolutionResult = refUriResolvingService.Resolve(refResolution);

                if (refResolutionResult != null)
                {
                    // A component that an earlier Uri installed is dropped; one assigned directly
                    // is kept, and the check below then leaves it in place.
                    if (HasDomainComponentBeenResolvedByUri)
                    {
                        //Clear
                        DomainComponent = null;
                    }

                    // On a type mismatch nothing is assigned; a component from an earlier Uri has
                    // already been cleared, so DomainComponent ends null with state eError.
                    if (Contract != null && refResolutionResult.DomainComponent != null && !refResolutionResult.DomainComponent.GetType().IsInheritingType(Contract))
                    {
                        RequestState = IFWRequestorStates.eError;
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "ResolvableComponent : Inconsistancy detected between its contract and its domain component !", IFWLogPriority.High);
                    }
                    else
                    {
                        // Example: a caller sets DomainComponent directly, making the flag false;
                        // a new Uri then resolves, nothing is cleared, DomainComponent is not
                        // null, so the result's component is discarded yet the state still becomes
                        // eResolved.
                        if (refResolutionResult.DomainComponent != null && DomainComponent == null)
                        {
                            m_bIsUriChangingDomainComponent = true;

                            DomainComponent = refResolutionResult.DomainComponent;

                            m_bIsUriChangingDomainComponent = false;
                        }

                        RequestState = IFWRequestorStates.eResolved;
                    }

                    // Runs on both the error and success paths; any component taken from the
                    // result was already given to the setter, which called AddReference on it.
                    refResolutionResult.Dispose();
                }
                else
                {
                    // A null result changes nothing but the state, since clearing happens only
                    // inside the branch above.
                    RequestState = IFWRequestorStates.eError;
                }
            }
            else
            {
                RequestState = IFWRequestorStates.eError;
            }
        }

        /// <summary>
        /// The old component is unbound and released before the new one is bound, handed the
        /// locator and referenced.
        /// </summary>
        protected virtual void HandleDomainComponentChanged(IFWDomainComponentVM refOldValue, IFWDomainComponentVM refNewValue)
        {
            if (refOldValue != null)
            {
                UnbindFromPart(IFWCompositePartTypes.Domain, refOldValue);
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                BindToPart(IFWCompositePartTypes.Domain, refNewValue);
                refNewValue.ServicesLocator = ServicesLocator;
                refNewValue.AddReference(null);

                // Records whether this component came from Uri resolution, which decides whether
                // the next Uri change clears it.
                HasDomainComponentBeenResolvedByUri = m_bIsUriChangingDomainComponent;
            }
        }
        #endregion


        #region Overriden methods

        /// <summary>
        /// Assigning null runs HandleDomainComponentChanged, which unbinds and releases the
        /// component before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            DomainComponent = null;

            base.Dispose();
        }

        #endregion
    }
}
