using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Bindings;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Requestors;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Assets.States;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Exceptions;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Xaml;
using Microsoft.CSharp;

namespace SellaNex.Assets.Assets
{
    /// <summary>
    /// Composite structure for domain component and/or asset view and/or Uri.
    /// The purpose is to be able to display dynamically in the visualizer a component
    /// by a content or an uri.
    /// When a Uri is specified, the AssetView is deduced from the domain component.
    /// It also locks the domain component state until it's view is opened AND
    /// it's domain component is instanciated.
    /// </summary>
    public class IFWAssetVM
        : IFWContainableVisualVM, IIFWDomainComponentComposite, IIFWUriRequestor
    {
        /*** Fields ***/
        protected bool _bIsUriChangingDomainComponent;
        /// <summary>
        /// True only while this class assigns AssetView itself, from a Uri resolution or a default
        /// view; the next AssetView change then records the view as owned by the asset.
        /// </summary>
        protected bool _bIsResolvingOrGeneratingAssetView;

        /*** Properties ***/
        #region [Uri] Property
        protected Uri m_refUri;
        /// <summary>
        /// Uri. Use this to auto-wire the domain component and/or the asset view.
        /// </summary>
        [Category("Component|Properties")]
        [IFWEditable(true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        public virtual Uri Uri
        {
            get { return m_refUri; }
            set
            {
                Uri refOldValue = m_refUri;
                if (refOldValue != value)
                {
                    m_refUri = value;

                    // The handler runs before the notifications, so listeners to PropertyChanged
                    // and UriChanged already see the resolved DomainComponent, AssetView and
                    // RequestState.
                    HandleUriChanged(refOldValue, m_refUri);
                    NotifyPropertyChanged("Uri");
                    RaiseUriChanged(refOldValue, m_refUri);
                }
            }
        }

        /// <summary>
        /// Called when Uri property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> UriChanged;

        /// <summary>
        /// Raises when Uri property has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseUriChanged(Uri refOldValue, Uri refNewValue)
        {
            if (UriChanged != null)
            {
                UriChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region [RequestState] Property
        protected IFWRequestorStates m_refRequestState;
        /// <summary>
        /// RequestState.
        /// </summary>
        [Category("Component|Properties")]
        [IstarSync(skip = true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual IFWRequestorStates RequestState
        {
            get { return m_refRequestState; }
            protected set
            {
                IFWRequestorStates refOldValue = m_refRequestState;
                if (refOldValue != value)
                {
                    m_refRequestState = value;

                    // Only a switch to or from eError triggers UpdateState here; other request
                    // states leave State as it is until another change recomputes it.
                    HandleRequestStateChanged(refOldValue, m_refRequestState);
                    NotifyPropertyChanged("RequestState");
                    RaiseRequestStateChanged(refOldValue, m_refRequestState);
                }
            }
        }

        /// <summary>
        /// Called when RequestState property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWRequestorStates> RequestStateChanged;

        /// <summary>
        /// Raises when RequestState property has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseRequestStateChanged(IFWRequestorStates refOldValue, IFWRequestorStates refNewValue)
        {
            if (RequestStateChanged != null)
            {
                RequestStateChanged(this, new IFWPropertyChangedEventArgs<IFWRequestorStates>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region [Contract] Property
        protected Type m_refContract;
        /// <summary>
        /// Contract.
        /// </summary>
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(false)]
        public virtual Type Contract
        {
            get { return m_refContract; }
            set
            {
                Type refOldValue = m_refContract;
                if (refOldValue != value)
                {
                    m_refContract = value;

                    HandleContractChanged(refOldValue, m_refContract);
                    NotifyPropertyChanged("Contract");
                    RaiseContractChanged(refOldValue, m_refContract);
                }
            }
        }

        /// <summary>
        /// Called when Contract property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Type> ContractChanged;

        /// <summary>
        /// Raises when Contract property has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseContractChanged(Type refOldValue, Type refNewValue)
        {
            if (ContractChanged != null)
            {
                ContractChanged(this, new IFWPropertyChangedEventArgs<Type>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region [DomainComponent] Property
        protected IFWDomainComponentVM m_refDomainComponent;
        /// <summary>
        /// Domain component held by the asset.
        /// </summary>
        [Category("Domain Component|Domain Component")]
        [IFWShowHeader(false)]
        [Browsable(true)]
        [IFWEditable(true)]
        public virtual IFWDomainComponentVM DomainComponent
        {
            get { return m_refDomainComponent; }
            set
            {
                if (m_refDomainComponent != value)
                {
                    IFWDomainComponentVM refOldValue = m_refDomainComponent;
                    m_refDomainComponent = value;

                    // Order matters: the handler binds the part, takes a reference and recomputes
                    // State before listeners are told of the new value.
                    HandleDomainComponentChanged(refOldValue, m_refDomainComponent);
                    NotifyPropertyChanged("DomainComponent");
                    RaiseDomainComponentChanged(refOldValue, m_refDomainComponent);
                }
            }
        }

        /// <summary>
        /// Called when DomainComponent property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDomainComponentVM> DomainComponentChanged;

        /// <summary>
        /// Raises when DomainComponent property has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseDomainComponentChanged(IFWDomainComponentVM refOldValue, IFWDomainComponentVM refNewValue)
        {
            if (DomainComponentChanged != null)
            {
                DomainComponentChanged(this, new IFWPropertyChangedEventArgs<IFWDomainComponentVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region [AssetView] Property
        protected IFWAssetViewVM m_refAssetView;
        /// <summary>
        /// Asset view held by the component.
        /// </summary>
        [Category("View|View")]
        [IFWShowHeader(false)]
        [Browsable(true)]
        [IFWEditable(true)]
        public virtual IFWAssetViewVM AssetView
        {
            get { return m_refAssetView; }
            set
            {
                IFWAssetViewVM refOldValue = m_refAssetView;
                if (refOldValue != value)
                {
                    m_refAssetView = value;

                    // Unlike the other properties, ViewChanged is raised before the handler runs,
                    // so its listeners see the new view before it holds a reference or gets the
                    // domain component.
                    RaiseViewChanged(refOldValue, m_refAssetView);
                    HandleAssetViewChanged(refOldValue, m_refAssetView);
                    RaiseAssetViewChanged(refOldValue, m_refAssetView);
                    NotifyPropertyChanged("AssetView");
                }
            }
        }

        /// <summary>
        /// Called when AssetView property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAssetViewVM> AssetViewChanged;

        /// <summary>
        /// Raises when AssetView property has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseAssetViewChanged(IFWAssetViewVM refOldValue, IFWAssetViewVM refNewValue)
        {
            if (AssetViewChanged != null)
            {
                AssetViewChanged(this, new IFWPropertyChangedEventArgs<IFWAssetViewVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region [HasDomainComponentBeenResolvedByUri] Property
        protected bool m_refHasDomainComponentBeenResolvedByUri;
        /// <summary>
        /// HasDomainComponentBeenResolvedByUri.
        /// </summary>
        [Category("Domain Component|Domain Component")]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual bool HasDomainComponentBeenResolvedByUri
        {
            get { return m_refHasDomainComponentBeenResolvedByUri; }
            protected set
            {
                bool refOldValue = m_refHasDomainComponentBeenResolvedByUri;
                if (refOldValue != value)
                {
                    m_refHasDomainComponentBeenResolvedByUri = value;

                    NotifyPropertyChanged("HasDomainComponentBeenResolvedByUri");
                    RaiseHasDomainComponentBeenResolvedByUriChanged(refOldValue, m_refHasDomainComponentBeenResolvedByUri);
                }
            }
        }

        /// <summary>
        /// Called when HasDomainComponentBeenResolvedByUri property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> HasDomainComponentBeenResolvedByUriChanged;

        /// <summary>
        /// Raises when HasDomainComponentBeenResolvedByUri property has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseHasDomainComponentBeenResolvedByUriChanged(bool refOldValue, bool refNewValue)
        {
            if (HasDomainComponentBeenResolvedByUriChanged != null)
            {
                HasDomainComponentBeenResolvedByUriChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region [HasAssetViewBeenResolvedOrGenerated] Property
        protected bool m_refHasAssetViewBeenResolvedOrGenerated;
        /// <summary>
        /// HasAssetViewBeenResolvedOrGenerated.
        /// </summary>
        [Category("View|View")]
        [IFWShowHeader(true)]
        [Browsable(true)]
        [IFWEditable(false)]
        public virtual bool HasAssetViewBeenResolvedOrGenerated
        {
            get { return m_refHasAssetViewBeenResolvedOrGenerated; }
            protected set
            {
                bool refOldValue = m_refHasAssetViewBeenResolvedOrGenerated;
                if (refOldValue != value)
                {
                    m_refHasAssetViewBeenResolvedOrGenerated = value;

                    NotifyPropertyChanged("HasAssetViewBeenResolvedOrGenerated");
                    RaiseHasAssetViewBeenResolvedOrGeneratedChanged(refOldValue, m_refHasAssetViewBeenResolvedOrGenerated);
                }
            }
        }

        /// <summary>
        /// Called when HasAssetViewBeenResolvedOrGenerated has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> HasAssetViewBeenResolvedOrGeneratedChanged;

        /// <summary>
        /// Raises when HasAssetViewBeenResolvedOrGenerated has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseHasAssetViewBeenResolvedOrGeneratedChanged(bool refOldValue, bool refNewValue)
        {
            if (HasAssetViewBeenResolvedOrGeneratedChanged != null)
            {
                HasAssetViewBeenResolvedOrGeneratedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region [ChildVisual] Property
        protected IFWVisualVM m_refChildVisual;

        /// <summary>
        /// Child visual.
        /// </summary>
        [IFWRegisterChild]
        [IFWViewModelInterfaceProperty]
        public IFWVisualVM ChildVisual
        {
            get { return m_refChildVisual; }
            set
            {
                IFWVisualVM refOldValue = m_refChildVisual;

                // Equality is the only rule here; an override may refuse a change, and then no
                // field, handler or event is touched.
                if (ValidateChildVisualChange(refOldValue, value))
                {
                    m_refChildVisual = value;

                    HandleChildVisualChanged(refOldValue, m_refChildVisual);
                    NotifyPropertyChanged("ChildVisual");
                    RaiseChildVisualChanged(refOldValue, m_refChildVisual);
                }
            }
        }

        /// <summary>
        /// Called when ChildVisual property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWVisualVM> ChildVisualChanged;

        /// <summary>
        /// Raises when ChildVisual property has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseChildVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            if (ChildVisualChanged != null)
            {
                ChildVisualChanged(this, new IFWPropertyChangedEventArgs<IFWVisualVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the ChildVisual change.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns></returns>
        protected virtual Boolean ValidateChildVisualChange(IFWVisualVM refOldValue, IFWVisualVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the ChildVisual change.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleChildVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue) { }
        #endregion

        #region [View] Property (IIFWComponentVMap)

        /// <summary>
        /// The generic View of the base class is the AssetView, so clearing AssetView also clears
        /// View.
        /// </summary>
        public override IFWAbstractViewVM View
        {
            get { return m_refAssetView; }
        }
        #endregion

        #region Constructor(s) / Destructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWAssetVM()
        {
        }

        public IFWAssetVM(IIFWServicesLocator _refServiceLocator)
            : this()
        {
            ServicesLocator = _refServiceLocator;
        }
        #endregion

        /*** Methods ***/
        #region Handlers

        /// <summary>
        /// Called when contract changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleContractChanged(Type refOldValue, Type refNewValue)
        {
            // Lazy AssetView generation using default asset view for new contract
            if ((AssetView == null) && (Contract != null))
            {
                // Only fills an empty view; a view already set, even one that does not match the
                // new contract, is kept, and UpdateState then reports the mismatch.
                GenerateAssetViewForContract();
            }

            // Update the state
            UpdateState();
        }

        /// <summary>
        /// Called when request state changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleRequestStateChanged(IFWRequestorStates refOldValue, IFWRequestorStates refNewValue)
        {
            if ((refNewValue == IFWRequestorStates.eError) || (refOldValue == IFWRequestorStates.eError))
            {
                UpdateState();
            }
        }

        /// <summary>
        /// Called when Uri property changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleUriChanged(Uri refOldValue, Uri refNewValue)
        {
            // If we don't have any service locator, we can't use services
            if (ServicesLocator == null)
            {
                // Without a service locator the Uri is stored but nothing is resolved, and
                // RequestState is left unchanged.
                return;
            }

            // Update request state to "Requesting..."
            RequestState = IFWRequestorStates.eRequesting;

            // If uri is null, reset all
            if (refNewValue == null)
            {
                // If the domain component was resolved by Uri, reset it
                if (HasDomainComponentBeenResolvedByUri)
                {
                    // Only parts that came from a Uri or were generated are dropped; a domain
                    // component or view assigned from outside survives a Uri reset.
                    DomainComponent = null;
                }
                // If the Asset view was resolved by Uri, reset it
                if (HasAssetViewBeenResolvedOrGenerated)
                {
                    AssetView = null;
                }

                // Update request state to "Idle"
                RequestState = IFWRequestorStates.eIdle;
                return;
            }

            // Try to resolve uri
            IIFWUriResolver i_refUriResolver = ServicesLocator.Resolve<IIFWUriResolver>();

            // If unable to resolve UriResolver update state to error
            if (i_refUriResolver == null)
            {
                // Update request state to "Failed"
                RequestState = IFWRequestorStates.eError;
                // A missing resolver is treated like an unresolvable Uri: the error state message
                // then names the Uri.
                return;
            }

            // Resolve uri using resolver
            List<IFWUriResolutionInfos> i_refResolutionsList = i_refUriResolver.GetCompliantResolutions(Uri, Contract);
            
            // If we found a compliant resolution for the uri, use it
            if (i_refResolutionsList.Count > 0)
            {
                // Only the first compliant resolution is used; any others are ignored.
                IFWUriResolutionInfos i_refResolutionInfos = i_refResolutionsList[0];
                IFWUriResolutionResult i_refResolutionResult = i_refUriResolver.Resolve(i_refResolutionInfos);


                if (i_refResolutionResult != null)
                {
                    // If the domain component was resolved by Uri, reset it
                    if (HasDomainComponentBeenResolvedByUri)
                    {
                        // Previous Uri-owned parts are cleared first, so the checks below on
                        // DomainComponent == null and AssetView == null let the new result replace
                        // them. Parts assigned from outside are still non-null and are kept, not
                        // overwritten.
                        DomainComponent = null;
                    }
                    // If the Asset view was resolved by Uri, reset it
                    if (HasAssetViewBeenResolvedOrGenerated)
                    {
                        AssetView = null;
                    }

                    // If we have a domain component resolved...
                    if ((i_refResolutionResult.DomainComponent != null) && (DomainComponent == null))
                    {
                        // Feed domain component
                        _bIsUriChangingDomainComponent = true;
                        // Setting the flag makes HandleDomainComponentChanged record this
                        // component as resolved by Uri, and also skips default view generation
                        // there, so the view from the resolution can be used instead.
                        DomainComponent = i_refResolutionResult.DomainComponent;
                        _bIsUriChangingDomainComponent = false;
                    }

                    // If we have an asset view resolved...
                    if ((i_refResolutionResult.AssetView != null) && (AssetView == null))
                    {
                        // Feed asset view
                        _bIsResolvingOrGeneratingAssetView = true;
                        AssetView = i_refResolutionResult.AssetView;
                        _bIsResolvingOrGeneratingAssetView = false;
                    }

                    // Update request state to "Resolved"
                    RequestState = IFWRequestorStates.eResolved;

                    // The result is disposed after its parts have been assigned and referenced by
                    // this asset.
                    i_refResolutionResult.Dispose();
                }
                else
                {
                    // Update request state to "Failed"
                    RequestState = IFWRequestorStates.eError;
                }
            }
            else
            {
                // Update request state to "Failed"
                RequestState = IFWRequestorStates.eError;
            }
        }

        /// <summary>
        /// Called when domain component changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleDomainComponentChanged(IFWDomainComponentVM refOldValue, IFWDomainComponentVM refNewValue)
        {
            // Remove the old domain component
            if (refOldValue != null)
            {
                // If the old domain component is a contract...
                if (refOldValue is IIFWActivityContract)
                {
                    // Unregister of events
                    (refOldValue as IIFWActivityContract).ActivityStarted -= OnActivityStarted;
                    (refOldValue as IIFWActivityContract).ActivityStopped -= OnActivityStopped;
                }

                // Unbind old domain component part
                UnbindFromPart(IFWCompositePartTypes.Domain, refOldValue);

                // Each component held by the asset carries one reference taken in this handler; it
                // is released here when the component is replaced or cleared.
                refOldValue.RemoveReference();
            }

            // Add the new domain component
            if (refNewValue != null)
            {
                // If the new domain component is a contract...
                if (refNewValue is IIFWActivityContract)
                {
                    // Register to events
                    (refNewValue as IIFWActivityContract).ActivityStarted += OnActivityStarted;
                    (refNewValue as IIFWActivityContract).ActivityStopped += OnActivityStopped;
                }

                // Bind new domain component part
                BindToPart(IFWCompositePartTypes.Domain, refNewValue);
                refNewValue.AddReference();

                // A new component assigned from outside resets the flag to false. A null
                // assignment leaves the flag as it was.
                HasDomainComponentBeenResolvedByUri = _bIsUriChangingDomainComponent;
            }

            // Lazy AssetView generation using default asset view for new domain component
            if ((HasDomainComponentBeenResolvedByUri == false) && (AssetView == null) && (DomainComponent != null))
            {
                // Default views are only generated for components that did not come from a Uri; a
                // Uri resolution supplies its own view or none.
                GenerateAssetViewForDomainComponent();
            }

            // Assign the new domain component to the asset view
            AssignDomainComponentToAssetView(refNewValue);

            // Update the state
            UpdateState();

            // Update container inherited state
            UpdateContainerInterfaceInheritedOpeningState();
        }

        /// <summary>
        /// Called when asset view changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleAssetViewChanged(IFWAssetViewVM refOldValue, IFWAssetViewVM refNewValue)
        {
            // Remove the old asset view reference
            if (refOldValue != null)
            {
                // The reference taken when this view was assigned is released, then the view is
                // detached from its domain component.
                refOldValue.RemoveReference();

                if (refOldValue != null)
                {
                    refOldValue.SetDomainComponent(null);
                }
            }

            // Add the new asset view reference
            if (refNewValue != null)
            {
                refNewValue.AddReference();

                // As with domain components, a view assigned from outside marks it as not owned,
                // so a later Uri change will not clear it.
                HasAssetViewBeenResolvedOrGenerated = _bIsResolvingOrGeneratingAssetView;
            }

            // Assign the domain component to the new asset view
            AssignDomainComponentToAssetView(DomainComponent);

            // Update the state
            UpdateState();
        }

        /// <summary>
        /// Called when container interface changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected override void HandleContainerInterfaceChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
        {
            // Passing true forces the state onto the new container even if the value looks
            // unchanged, and uses Close or Open rather than the forcing variants.
            base.HandleContainerInterfaceChanged(refOldValue, refNewValue);

            // Update container inherited state
            UpdateContainerInterfaceInheritedOpeningState(true);
        }

        /// <summary>
        /// Called when the state has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected override void HandleStateChanged(IFWAbstractStateVM refOldValue, IFWAbstractStateVM refNewValue)
        {
            base.HandleStateChanged(refOldValue, refNewValue);

            // Update container inherited state
            UpdateContainerInterfaceInheritedOpeningState();
        }

        /// <summary>
        /// Handles the visibility changed
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            // Visibility is forwarded only to media contracts; other domain components ignore it.
            if (DomainComponent is IIFWMediaContract)
            {
                (DomainComponent as IIFWMediaContract).IsDisplayed = refNewValue;
            }
        }

        // Domain component events

        /// <summary>
        /// Called when attached domain component's activity has started.
        /// </summary>
        /// <param name="refSource"></param>
        /// <param name="refArgs"></param>
        protected void OnActivityStarted(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateState();

            // Update container inherited state
            UpdateContainerInterfaceInheritedOpeningState();
        }

        /// <summary>
        /// Called when attached domain component's activity has stopped.
        /// </summary>
        /// <param name="refSource"></param>
        /// <param name="refArgs"></param>
        protected void OnActivityStopped(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateState();

            // Update container inherited state
            UpdateContainerInterfaceInheritedOpeningState();
        }
        #endregion

        #region [Update]
        /// <summary>
        /// Updates the state.
        /// </summary>
        protected override void UpdateState()
        {
            // A request error wins over every other check, so a failed Uri shows as an error even
            // if a domain component and view are set.
            if (RequestState == IFWRequestorStates.eError)
            {
                State = new IFWErrorStateVM("The uri '" + ((Uri != null) ? Uri.OriginalString : "[Empty uri]") + "' does not exist or can't be resolved");
                return;
            }

            // Until both a domain component and a view exist, the asset is uninitialised, which
            // keeps its container closed.
            if ((DomainComponent == null) || (AssetView == null) || (AssetView == null))
            {
                State = new IFWUninitializedStateVM();
                return;
            }

            if (Contract != null)
            {
                // If AssetView.Infos is not an IFWAssetViewInfos, i_refInfos is null and reading
                // ContractType throws.
                IFWAssetViewInfos i_refInfos = AssetView.Infos as IFWAssetViewInfos;
                // With a contract, the chain must hold: domain component type inherits from
                // Contract, and Contract inherits from the view's contract type. For example a
                // view for a base contract fits a derived Contract, but not the other way round.
                if ((IFWTypeHelper.IsInheritingType(DomainComponent.GetType(), Contract) == false) ||
                    (IFWTypeHelper.IsInheritingType(Contract, i_refInfos.ContractType) == false))
                {
                    State = new IFWErrorStateVM("Component '" + (Name ?? "[Not named]") + "' : Inconsistancy detected between its contract, domain component and Asset views !");
                    return;
                }
                else
                {
                    base.UpdateState();
                }
            }
            else
            {
                IFWAssetViewInfos i_refInfos = AssetView.Infos as IFWAssetViewInfos;
                if (IFWTypeHelper.IsInheritingType(DomainComponent.GetType(), i_refInfos.ContractType) == false)
                {
                    State = new IFWErrorStateVM("Component '" + (Name ?? "[Not named]") + "' : Inconsistancy detected between its domain component and Asset views !");
                    return;
                }
                else
                {
                    base.UpdateState();
                }
            }
        }

        /// <summary>
        /// Updates container's inherited state to refer to its domain component state.
        /// </summary>
        protected virtual void UpdateContainerInterfaceInheritedOpeningState(Boolean bIsNewContainer = false)
        {
            if (ContainerInterface != null)
            {
                IFWClosableState i_refNewInheritedState = ComputeContainerInterfaceInheritedOpeningState();

                ApplyContainerInterfaceInheritedOpeningState(bIsNewContainer, i_refNewInheritedState);
            }
        }

        /// <summary>
        /// Computes desired inherited opening state for container state.
        /// </summary>
        /// <returns></returns>
        protected virtual IFWClosableState ComputeContainerInterfaceInheritedOpeningState()
        {
            // An uninitialised asset always asks to close its container.
            if ((State is IFWUninitializedStateVM))
            {
                return IFWClosableState.Closed;
            }

            if (DomainComponent != null)
            {
                if (DomainComponent is IIFWActivityContract)
                {
                    // For activity contracts the container closes while the activity runs and
                    // opens when it has stopped; any other activity state falls through to Open.
                    if ((DomainComponent as IIFWActivityContract).ActivityState == IFWActivityStates.Running)
                    {
                        return IFWClosableState.Closed;
                    }
                    else if ((DomainComponent as IIFWActivityContract).ActivityState == IFWActivityStates.Stopped)
                    {
                        return IFWClosableState.Opened;
                    }
                }
                else
                {
                    // A domain component with no activity contract keeps the container closed.
                    return IFWClosableState.Closed;
                }
            }

            return IFWClosableState.Opened;
        }

        /// <summary>
        /// Applies given inherited opening state to container state.
        /// </summary>
        /// <param name="bIsNewContainer"></param>
        /// <param name="refRequestedOpeningState"></param>
        protected virtual void ApplyContainerInterfaceInheritedOpeningState(Boolean bIsNewContainer, IFWClosableState refRequestedOpeningState)
        {
            // Unchanged states are skipped for an existing container to avoid redundant writes; a
            // new container always receives a value.
            if (false == bIsNewContainer && refRequestedOpeningState == ContainerInterface.InheritedOpeningState)
            {
                return;
            }

            if ((refRequestedOpeningState == IFWClosableState.Closed) || (refRequestedOpeningState == IFWClosableState.ForceClose))
            {
                // Update container state without raising events
                ContainerInterface.InheritedOpeningState = (bIsNewContainer) ? IFWClosableState.Closed : IFWClosableState.ForceClose;
            }

            if ((refRequestedOpeningState == IFWClosableState.Opened) || (refRequestedOpeningState == IFWClosableState.ForceOpen))
            {
                // Update container state without raising events
                ContainerInterface.InheritedOpeningState = (bIsNewContainer) ? IFWClosableState.Opened : IFWClosableState.ForceOpen;
            }
        }

        #endregion

        /// <summary>
        /// Assign the specified domain component to the asset view.
        /// </summary>
        /// <param name="refDomainComponent"></param>
        private void AssignDomainComponentToAssetView(IFWDomainComponentVM refDomainComponent)
        {
            // Set domain component to the input asset view
            if (AssetView != null)
            {
                // Errors while assigning a real component are logged and swallowed so a mismatched
                // view does not stop the change; an error while clearing with null is rethrown.
                try
                {
                    AssetView.SetDomainComponent(refDomainComponent);
                }
                catch (Exception)
                {
                    if (refDomainComponent != null)
                    {
                        string sMessage = "IFWComponentVM.AssignDomainComponentToAssetView : Cannot assign domain component '" + refDomainComponent.Infos.Name + "' to Asset view '" + AssetView.Infos.Name + "' !";
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, sMessage, IFWLogPriority.Medium);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Generates an asset view using default asset view for contract.
        /// </summary>
        protected void GenerateAssetViewForContract()
        {
            if ((ServicesLocator != null) && (Contract != null))
            {
                if (ServicesLocator.HasService<IIFWAssetViewsLibrary>() == true)
                {
                    IFWContractInfos i_refContractInfos = IFWContractInfos.GetInfosForType(Contract);
                    if (i_refContractInfos != null)
                    {
                        IFWAssetViewInfos i_refDefaultInfos = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetDefaultAssetViewsForContract(i_refContractInfos);
                        if (i_refDefaultInfos != null)
                        {
                            // The flag marks the created view as generated, so a later null or
                            // changed Uri clears it.
                            _bIsResolvingOrGeneratingAssetView = true;
                            AssetView = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().Create(i_refDefaultInfos);
                            _bIsResolvingOrGeneratingAssetView = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates an asset view using default asset view for domain component.
        /// </summary>
        protected void GenerateAssetViewForDomainComponent()
        {
            if ((ServicesLocator != null) && (DomainComponent != null))
            {
                if (ServicesLocator.HasService<IIFWAssetViewsLibrary>() == true)
                {
                    IFWAssetViewInfos i_refDefaultInfos = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetDefaultAssetViewsForDomainComponent(DomainComponent);
                    if (i_refDefaultInfos != null)
                    {
                        _bIsResolvingOrGeneratingAssetView = true;
                        AssetView = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().Create(i_refDefaultInfos);
                        _bIsResolvingOrGeneratingAssetView = false;
                    }
                }
            }
        }

        /// <summary>
        /// Finalizes the component.
        /// </summary>
        public virtual void FinalizeAsset()
        {
            // If the uri, the domain component and the assetview are null, the component (asset) is bad formed
            if ((Uri == null) && (DomainComponent == null) && (AssetView == null))
            {
                // Only sets an error state and logs it as a warning; no exception is thrown. An
                // error state set earlier, such as a failed Uri, is logged here too.
                State = new IFWErrorStateVM("Asset '" + Name + "' doesn't define any Uri or domain component !");
                // Do not throw an exception : we want a warning instead of an error !
            }
            // Throw a warning
            if(State is IFWErrorStateVM)
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, (State as IFWErrorStateVM).ErrorMessage, IFWLogPriority.Medium);
        }

        /// <summary>
        /// Disposes the component.
        /// </summary>
        public override void Dispose()
        {
            // Clearing in this order releases the references and event subscriptions taken by the
            // handlers before the base disposes; Contract is cleared first so it does not trigger
            // new view generation.
            Contract = null;
            DomainComponent = null;
            AssetView = null;
            ContainerInterface = null;
            base.Dispose();
        }
    }
}
