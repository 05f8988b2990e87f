/*
 * Supplies collection items from a data-source contract and keeps three linked values in step: the
 * contract (DataSource), a mirror of its Uri property value (DataSourceUri) and a Master property
 * value. Setting DataSource moves the UriChanged subscription to the new contract and copies its
 * Uri into DataSourceUri. The DataSourceUri setter then moves the inherited reference context from
 * the old Uri to the new one and rebuilds the local reference context. When Master is a
 * VisualPropertyValueModel, its composite gets a TemplateContext bound to this provider, and that
 * context is rebuilt whenever the composite or the data source changes. Each setter runs its
 * Handle hook first, then NotifyPropertyChanged, then its typed event.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Model.Properties;
using System;
using SellaNex.Presentation.Model.CollectionItemProviders;

namespace SellaNex.Presentation.Model.CollectionItemProviders
{
    public class DataSourceCollectionItemProviderModel : CollectionItemProviderModel
    {
        /// <summary>
        /// Assign this through the DataSource setter rather than directly, so the UriChanged
        /// subscription and DataSourceUri follow the contract.
        /// </summary>
        protected SellaNex.Presentation.Model.Contracts.ContractModel m_refDataSource;

        [IFWRegisterChild]
        public SellaNex.Presentation.Model.Contracts.ContractModel DataSource
        {
            get
            {
                return this.m_refDataSource;
            }
            set
            {
                SellaNex.Presentation.Model.Contracts.ContractModel refOldValue = this.m_refDataSource;
                // The check is virtual. By default it refuses the same reference, so reassigning
                // the current contract runs no handler, notification or event.
                if (this.ValidateDataSourceChange(refOldValue, value))
                {
                    this.m_refDataSource = value;
                    // The handler runs before any notification, so PropertyChanged and
                    // DataSourceChanged listeners already see the updated DataSourceUri and the
                    // rebuilt template context.
                    this.HandleDataSourceChanged(refOldValue, this.m_refDataSource);
                    this.NotifyPropertyChanged("DataSource", refOldValue, value);
                    this.RaiseDataSourceChanged(refOldValue, this.m_refDataSource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Contracts.ContractModel> DataSourceChanged;

        protected void RaiseDataSourceChanged(SellaNex.Presentation.Model.Contracts.ContractModel refOldValue, SellaNex.Presentation.Model.Contracts.ContractModel refNewValue)
        {
            // Copying the delegate to a local before the null check keeps a handler removed
            // between the check and the call from causing a null dereference.
            IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Contracts.ContractModel> evt = this.DataSourceChanged;
            if (evt != null)
            {
                evt(this, new IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Contracts.ContractModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Mirrors the current contract's Uri. OnDataSourceUriChanged keeps it updated, and it is
        /// set to null when the old contract is detached.
        /// </summary>
        protected SellaNex.Presentation.Model.Properties.PropertyValueModel m_refDataSourceUri;

        public SellaNex.Presentation.Model.Properties.PropertyValueModel DataSourceUri
        {
            get
            {
                return this.m_refDataSourceUri;
            }
            set
            {
                SellaNex.Presentation.Model.Properties.PropertyValueModel refOldValue = this.m_refDataSourceUri;
                if (refOldValue != value)
                {
                    this.m_refDataSourceUri = value;
                    // Moves the inherited reference context from the old Uri to the new one before
                    // anyone is notified.
                    this.HandleDataSourceUriChanged(refOldValue, this.m_refDataSourceUri);
                    this.NotifyPropertyChanged("DataSourceUri", refOldValue, value);
                    this.RaiseDataSourceUriChanged(refOldValue, this.m_refDataSourceUri);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Properties.PropertyValueModel> DataSourceUriChanged;

        protected void RaiseDataSourceUriChanged(SellaNex.Presentation.Model.Properties.PropertyValueModel refOldValue, SellaNex.Presentation.Model.Properties.PropertyValueModel refNewValue)
        {
            IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Properties.PropertyValueModel> evt = this.DataSourceUriChanged;
            if (evt != null)
            {
                evt(this, new IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Properties.PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// A composite or an resource
        /// </summary>
        protected SellaNex.Presentation.Model.Properties.PropertyValueModel m_refMaster;

        /// <summary>
        /// When the value is a VisualPropertyValueModel, its composite is bound to this provider
        /// through a TemplateContext; other kinds of master are stored without binding.
        /// </summary>
        [IFWRegisterChild]
        public SellaNex.Presentation.Model.Properties.PropertyValueModel Master
        {
            get
            {
                return this.m_refMaster;
            }
            set
            {
                SellaNex.Presentation.Model.Properties.PropertyValueModel refOldValue = this.m_refMaster;
                if (this.m_refMaster != value)
                {
                    this.m_refMaster = value;
                    this.HandleMasterChanged(refOldValue, this.m_refMaster);
                    this.NotifyPropertyChanged("Master", refOldValue, value);
                    this.RaiseMasterChanged(refOldValue, this.m_refMaster);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Properties.PropertyValueModel> MasterChanged;

        protected void RaiseMasterChanged(SellaNex.Presentation.Model.Properties.PropertyValueModel refOldValue, SellaNex.Presentation.Model.Properties.PropertyValueModel refNewValue)
        {
            IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Properties.PropertyValueModel> evt = this.MasterChanged;
            if (evt != null)
            {
                evt(this, new IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Properties.PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// One static event shared by all instances, with direct routing. Its payload is the
        /// current DataSource contract.
        /// </summary>
        public static IFWTreeEvent DataSourceValueChangedTreeEvent = new IFWTreeEvent("DataSourceValueChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Handlers are kept by the base tree-event machinery, not in a delegate field, so they are
        /// raised through RaiseEvent.
        /// </summary>
        public event IFWTreeEventHandler<IFWTreeEventArgs<object>> DataSourceValueChanged
        {
            add
            {
                base.AddTreeEventHandler(DataSourceValueChangedTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(DataSourceValueChangedTreeEvent, value);
            }
        }

        protected void RaiseDataSourceValueChanged()
        {
            base.RaiseEvent(new IFWTreeEventArgs<object>(DataSourceValueChangedTreeEvent, this, this.DataSource));
        }

        /// <summary>
        /// Subscribed to the current contract's UriChanged, so replacing the Uri on the contract
        /// replaces DataSourceUri here too, with the same reference-context handling.
        /// </summary>
        private void OnDataSourceUriChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Properties.PropertyValueModel> args)
        {
            this.DataSourceUri = args.NewValue;
        }

        /// <summary>
        /// Re-raises any incoming data change as this provider's own DataSourceValueChanged tree
        /// event.
        /// </summary>
        protected void OnDataSourceValueDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
        {
            this.RaiseDataSourceValueChanged();
        }

        /// <summary>
        /// When the master swaps its composite, the old composite loses its context and the new one
        /// gets a fresh TemplateContext bound to this provider.
        /// </summary>
        protected void OnMasterCompositeChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Visuals.VisualModel> args)
        {
            if (args.OldValue != null)
            {                
                args.OldValue.VisualContext = null;
            }

            if (args.NewValue != null)
            {
                args.NewValue.VisualContext = new TemplateContext(args.NewValue, this);
            }
        }

        protected virtual bool ValidateDataSourceChange(SellaNex.Presentation.Model.Contracts.ContractModel refOldValue, SellaNex.Presentation.Model.Contracts.ContractModel refRequestedValue)
        {
            // Default rule: accept any change to a different reference, including to or from null.
            // Overrides can refuse a change, which leaves the setter doing nothing.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleDataSourceChanged(SellaNex.Presentation.Model.Contracts.ContractModel refOldValue, SellaNex.Presentation.Model.Contracts.ContractModel refNewValue)
        {
            if (refOldValue != null)
            {
                // DataSourceUri is cleared before unsubscribing, so the old Uri has its inherited
                // reference context unset through HandleDataSourceUriChanged.
                this.DataSourceUri = null;
                refOldValue.UriChanged -= new IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Properties.PropertyValueModel>(this.OnDataSourceUriChanged);
            }

            if (refNewValue != null)
            {
                refNewValue.UriChanged += new IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Properties.PropertyValueModel>(this.OnDataSourceUriChanged);
                // The subscription is made first, then the current Uri is copied. Later Uri
                // changes are caught by the handler.
                this.DataSourceUri = refNewValue.Uri;
            }

            // Consumers are told to refresh on every data source change, including a change to
            // null.
            NotifyProvidedItemsChanged();
            // A new TemplateContext replaces the composite's previous one even though the
            // composite itself is unchanged, so the template sees the new data source.
            if (this.Master != null && this.Master is VisualPropertyValueModel && (this.Master as VisualPropertyValueModel).Composite != null)
            {
                VisualModel composite = (this.Master as VisualPropertyValueModel).Composite;
                composite.VisualContext = new TemplateContext(composite, this);
            }
        }

        protected virtual void HandleDataSourceUriChanged(SellaNex.Presentation.Model.Properties.PropertyValueModel refOldValue, SellaNex.Presentation.Model.Properties.PropertyValueModel refNewValue)
        {
            if (refOldValue != null)
            {
                // The old Uri stops inheriting this provider's context.
                refOldValue.UnsetInheritedReferenceContext();
            }
            // The local context is rebuilt before the new Uri reads ReferenceContext on the next
            // step, so that read happens after LocalReferenceContext reflects the current data
            // source.
            UpdateLocalReferenceContext();
            if (refNewValue != null)
            {
                refNewValue.SetInheritedReferenceContext(this.ReferenceContext);
            }
        }

        protected virtual void HandleMasterChanged(SellaNex.Presentation.Model.Properties.PropertyValueModel refOldValue, SellaNex.Presentation.Model.Properties.PropertyValueModel refNewValue)
        {
            // Only visual masters carry a composite: the old master is unsubscribed and its
            // composite's context cleared, and the new master is subscribed and its composite
            // bound.
            if (refOldValue is SellaNex.Presentation.Model.Properties.VisualPropertyValueModel)
            {                
                (refOldValue as SellaNex.Presentation.Model.Properties.VisualPropertyValueModel).CompositeChanged -= new IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Visuals.VisualModel>(this.OnMasterCompositeChanged);

                if ((refOldValue as SellaNex.Presentation.Model.Properties.VisualPropertyValueModel).Composite != null)
                {
                    (refOldValue as SellaNex.Presentation.Model.Properties.VisualPropertyValueModel).Composite.VisualContext = null;
                }
            }

            if (refNewValue is SellaNex.Presentation.Model.Properties.VisualPropertyValueModel)
            {
                (refNewValue as SellaNex.Presentation.Model.Properties.VisualPropertyValueModel).CompositeChanged += new IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Visuals.VisualModel>(this.OnMasterCompositeChanged);

                if ((refNewValue as SellaNex.Presentation.Model.Properties.VisualPropertyValueModel).Composite != null)
                {
                    VisualModel composite = (refNewValue as SellaNex.Presentation.Model.Properties.VisualPropertyValueModel).Composite;
                    (refNewValue as SellaNex.Presentation.Model.Properties.VisualPropertyValueModel).Composite.VisualContext = new TemplateContext(composite, this);
                }
            }
        }

        protected override void HandleReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);
            // Keeps DataSourceUri inheriting whatever context this provider now has.
            if (this.DataSourceUri != null)
            {
                this.DataSourceUri.SetInheritedReferenceContext(refNewValue);

            }

        }
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            // The base copies its part first. DataSource and Master are then cloned through the
            // services locator, so the copy never shares them with the source object.
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is DataSourceCollectionItemProviderModel)
            {
                SellaNex.Presentation.Model.CollectionItemProviders.DataSourceCollectionItemProviderModel data_source_collection_item_provider_model = refObj as SellaNex.Presentation.Model.CollectionItemProviders.DataSourceCollectionItemProviderModel;
                // Resetting to null first means a source with no contract leaves none here, and
                // the setter detaches any contract held before.
                this.DataSource = null;
                if (data_source_collection_item_provider_model.DataSource != null)
                {
                    // The as-cast yields null if the clone is not a ContractModel.
                    this.DataSource = (data_source_collection_item_provider_model.DataSource.Clone(refServicesLocator) as SellaNex.Presentation.Model.Contracts.ContractModel);
                }
                this.Master = null;
                if (data_source_collection_item_provider_model.Master != null)
                {
                    this.Master = (data_source_collection_item_provider_model.Master.Clone(refServicesLocator) as SellaNex.Presentation.Model.Properties.PropertyValueModel);
                }
            }
        }

        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);
            // Master is replaced with whatever the builder context returns. Going through the
            // setter re-binds the composite if a different value comes back.
            this.Master = refContext.ProcessPropertyValue(this.Master);
        }



        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);
            // Same as the builder step: a different returned value is re-bound through the Master
            // setter.
            this.Master = refContext.ProcessPropertyValue(this.Master);
        }

        /// <summary>
        /// Proovided when Presentation model is defined
        /// To simplify : when defined in visual model (especially in DataTemplateModel) property LocalReferenceContext wont contain any reference 
        /// </summary>
        protected override void UpdateLocalReferenceContext()
        {
            // Set only when a DataSourceReferenceContext is created or retargeted. Otherwise the
            // local context is cleared at the end.
            bool isReferenceContextUpdated = false;

            // Applies only when the tree root is a PresentationModel and a contract with a Uri
            // exists; under any other root the local context ends up null.
            if(this.ModelsTreeRoot is PresentationModel && this.DataSource != null && this.DataSource.Uri != null)
            {
                // The Uri must be one of three kinds and its target must be resolved. For example,
                // an ExternalAssetPropertyValueModel whose Composite is null fails this test, and
                // LocalReferenceContext becomes null.
                if(
                   (this.DataSource.Uri is ExternalAssetPropertyValueModel && ((ExternalAssetPropertyValueModel)this.DataSource.Uri).Composite != null)
                   || (this.DataSource.Uri is ResourcePropertyValueModel && ((ResourcePropertyValueModel)this.DataSource.Uri).Resource != null)
                   || (this.DataSource.Uri is CMSResourcePropertyValueModel && ((CMSResourcePropertyValueModel)this.DataSource.Uri).CMSResource != null)
                  )
                {
                    // An existing DataSourceReferenceContext is reused and pointed back at this
                    // provider. Any other context, or none, is replaced with a new one.
                    if (this.LocalReferenceContext == null || !(this.LocalReferenceContext is DataSourceReferenceContext))
                    {
                        this.LocalReferenceContext = new DataSourceReferenceContext(this);
                        isReferenceContextUpdated = true;
                    }
                    else
                    {
                        ((DataSourceReferenceContext)this.LocalReferenceContext).DataSourceProvider = this;
                        isReferenceContextUpdated = true;
                    }
                }
            }

            if (!isReferenceContextUpdated)
            {
                this.LocalReferenceContext = null;
            }
        }

        protected override void HandleAnyAncestorChanged()
        {
            base.HandleAnyAncestorChanged();
            // An ancestor change can change ModelsTreeRoot, which the local context test depends
            // on.
            this.UpdateLocalReferenceContext();
        }

        public override object Clone(IIFWServicesLocator refServicesLocator = null)
        {
            var clone = base.Clone(refServicesLocator) as DataSourceCollectionItemProviderModel;

            // The original and the clone are registered as a pair only when the clone's locator
            // offers IPresentationModelService. Otherwise the clone is returned unregistered.
            if (clone.ServicesLocator != null && clone.ServicesLocator.HasService<IPresentationModelService>())
            {
                clone.ServicesLocator.Resolve<IPresentationModelService>().RegisterClonedModel(this, clone);
            }

            return clone;
        }
    }
}
