/*
 * Keeps a collection definition's model in step with the visuals its item providers supply, and
 * with the master visual named by its data-source providers. Setting Definition passes down a
 * chain: HandleDefinitionChanged sets Model, HandleModelChanged walks the providers, and each
 * provider's visual is either registered at once or parked in PendingVisuals until the composite
 * mapping service reports a viewmodel for it. While anything is pending, the manager listens to
 * the mapping service's MappingAdded event and keeps IsInitializing true. Initialize must run
 * first, because every later step reads ServicesLocator and PendingVisuals. The register and
 * unregister hooks are empty virtual methods for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Common;
using SellaNex.Composer.Controls;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Events;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using SellaNex.Presentation.Model.Properties;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.Presentation.ViewModel.Mapping;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Exposes its state through change-notifying properties; every setter with a Handle method
    /// calls it before notifying, so listeners see the dependent state already updated.
    /// </summary>
    public class DesignPartDotNetCollectionViewInstanceManager :   IFWTreeViewModel,
                                                            IDesignPartCollectionViewInstanceManager
    {

        #region Members

        #region Viewmodels
        /// <summary>
        /// Definition whose model this manager follows; replacing it tears down the old model's
        /// providers and sets up the new one's.
        /// </summary>
        protected DesignLocalCompositeDefinitionVM m_refDefinition;

        #endregion

        #region Models
        /// <summary>
        /// Collection model whose Providers collection is watched for added and removed item
        /// providers.
        /// </summary>
        protected CollectionModel m_refModel;
        /// <summary>
        /// Master visual taken from a data-source provider's Master value; with several such
        /// providers, whichever reported last wins.
        /// </summary>
        protected ContainableVisualModel m_refMaster;
        #endregion

        #region IsInitializing
        /// <summary>
        /// True from the moment a model is attached until every visual it produced has been
        /// registered.
        /// </summary>
        protected bool m_refIsInitializing;
        #endregion

        #region IsUninitializing
        /// <summary>
        /// True only while the old model's providers are being torn down in HandleModelChanged.
        /// </summary>
        protected bool m_refIsUninitializing;
        #endregion

        #region PendingVisuals
        /// <summary>
        /// Visuals seen on providers whose composite viewmodel did not exist yet; they are
        /// registered once the mapping service reports one.
        /// </summary>
        protected IFWObservableCollection<ContainableVisualModel> m_refPendingVisuals;
        #endregion


        #endregion

        #region Properties

        #region Definition

        /// <summary>
        /// Gets or sets the reference to the collection definition viewmodel.
        /// </summary>
        /// <value>
        /// The reference CollectionDefinition.
        /// </value>
        public DesignLocalCompositeDefinitionVM Definition
        {
            get
            {
                return this.m_refDefinition;
            }
            set
            {
                DesignLocalCompositeDefinitionVM refOldValue = this.m_refDefinition;
                // Assigning the same reference again does nothing, so no handler runs and no event
                // is raised.
                if (this.m_refDefinition != value)
                {
                    this.m_refDefinition = value;

                    // Runs before the notifications, so by the time Definition listeners hear of
                    // the change, Model already reflects the new definition.
                    HandleDefinitionChanged(refOldValue, this.m_refDefinition);

                    NotifyPropertyChanged("Definition");
                    RaiseDefinitionChanged(refOldValue, this.m_refDefinition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeDefinitionVM> DefinitionChanged;

        /// <summary>
        /// Passes both old and new values so subscribers can detach from the old definition.
        /// </summary>
        protected void RaiseDefinitionChanged(DesignLocalCompositeDefinitionVM refOldValue, DesignLocalCompositeDefinitionVM refNewValue)
        {
            if (DefinitionChanged != null)
            {
                DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeDefinitionVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Model

        public CollectionModel Model
        {
            get
            {
                return this.m_refModel;
            }
            set
            {
                CollectionModel refOldValue = this.m_refModel;
                if (this.m_refModel != value)
                {
                    this.m_refModel = value;

                    // The model switch unregisters the old providers' visuals and registers or
                    // queues the new ones before ModelChanged fires.
                    HandleModelChanged(refOldValue, this.m_refModel);

                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, this.m_refModel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<CollectionModel> ModelChanged;

        protected void RaiseModelChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<CollectionModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Master

        public ContainableVisualModel Master
        {
            get
            {
                return this.m_refMaster;
            }
            set
            {
                ContainableVisualModel refOldValue = this.m_refMaster;
                if (this.m_refMaster != value)
                {
                    this.m_refMaster = value;

                    HandleMasterChanged(refOldValue, this.m_refMaster);

                    NotifyPropertyChanged("Master");
                    RaiseMasterChanged(refOldValue, this.m_refMaster);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<ContainableVisualModel> MasterChanged;

        protected void RaiseMasterChanged(ContainableVisualModel refOldValue, ContainableVisualModel refNewValue)
        {
            if (MasterChanged != null)
            {
                MasterChanged(this, new IFWPropertyChangedEventArgs<ContainableVisualModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IsInitializing

        /// <summary>
        /// Plain flag property with change notification; HandleModelChanged and
        /// OnPendingVisualsItemRemoved are what set it.
        /// </summary>
        public bool IsInitializing
        {
            get
            {
                return this.m_refIsInitializing;
            }
            set
            {
                if (this.m_refIsInitializing != value)
                {
                    this.m_refIsInitializing = value;
                    NotifyPropertyChanged("IsInitializing");
                }
            }
        }

        #endregion

        #region IsUninitializing

        public bool IsUninitializing
        {
            get
            {
                return this.m_refIsUninitializing;
            }
            set
            {
                if (this.m_refIsUninitializing != value)
                {
                    this.m_refIsUninitializing = value;
                    NotifyPropertyChanged("IsUninitializing");
                }
            }
        }

        #endregion

        #region PendingVisuals

        /// <summary>
        /// Replacing the collection moves the ItemAdded and ItemRemoved handlers over to the new
        /// instance.
        /// </summary>
        public IFWObservableCollection<ContainableVisualModel> PendingVisuals
        {
            get
            {
                return this.m_refPendingVisuals;
            }
            set
            {
                IFWObservableCollection<ContainableVisualModel> refOldValue = this.m_refPendingVisuals;
                if (this.m_refPendingVisuals != value)
                {
                    this.m_refPendingVisuals = value;

                    // Without this rewiring, the MappingAdded subscription that depends on the
                    // pending count would not follow the new collection.
                    HandlePendingVisualsChanged(refOldValue, this.m_refPendingVisuals);

                    NotifyPropertyChanged("PendingVisuals");
                    RaisePendingVisualsChanged(refOldValue, this.m_refPendingVisuals);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ContainableVisualModel>> PendingVisualsChanged;

        protected void RaisePendingVisualsChanged(IFWObservableCollection<ContainableVisualModel> refOldValue, IFWObservableCollection<ContainableVisualModel> refNewValue)
        {
            if (PendingVisualsChanged != null)
            {
                PendingVisualsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ContainableVisualModel>>(refOldValue, refNewValue));
            }
        }

        #endregion


        /// <summary>
        /// Used to resolve the mapping service and to look up composite viewmodels; Initialize sets
        /// it before anything reads it.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }
        #endregion

        #region Constructor

        #endregion

        #region Methods

        #region Event handler
        /// <summary>
        /// If the definition swaps its model for something that is not a CollectionModel, the cast
        /// yields null and Model is cleared.
        /// </summary>
        protected void OnDefinitionModelChanged(object sender, IFWPropertyChangedEventArgs<CompositeModel> args)
        {
            Model = args.NewValue as CollectionModel;
        }

        /// <summary>
        /// The count after an add is 1 only when the collection was empty, so MappingAdded is
        /// subscribed once per transition from empty to non-empty.
        /// </summary>
        protected void OnPendingVisualsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            if (PendingVisuals.Count() == 1)
            {
                ServicesLocator.Resolve<IModelVMCompositeMappingService>().MappingAdded += OnModelViewModelMappingAdded;
            }
        }

        /// <summary>
        /// Mirrors the add handler: once the last pending visual is gone, it stops listening for
        /// mappings and marks initialization finished.
        /// </summary>
        protected void OnPendingVisualsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            if (PendingVisuals.Count() == 0)
            {
                ServicesLocator.Resolve<IModelVMCompositeMappingService>().MappingAdded -= OnModelViewModelMappingAdded;
                IsInitializing = false;
            }
        }

        /// <summary>
        /// Forwards to HandleProviderItemAdded; a parameter that is not an item provider arrives as
        /// null and matches neither branch there.
        /// </summary>
        protected void OnProviderItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            CollectionItemProviderModel pProvider = e.Param as CollectionItemProviderModel;
            HandleProviderItemAdded(pProvider);
        }

        protected void OnProviderItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            CollectionItemProviderModel pProvider = e.Param as CollectionItemProviderModel;
            HandleProviderItemRemoved(pProvider);
        }

        /// <summary>
        /// Handles a visual provider swapping its visual: the old one is dropped from pending if it
        /// was never registered, otherwise unregistered.
        /// </summary>
        protected void OnVisualProviderVisualChanged(object refSender, IFWPropertyChangedEventArgs<ContainableVisualModel> refArgs)
        {
            if (refArgs.OldValue != null)
            {
                if (PendingVisuals.Contains(refArgs.OldValue))
                {
                    PendingVisuals.Remove(refArgs.OldValue);
                }
                else
                {
                    UnregisterVisual(refArgs.OldValue);
                }
            }

            // The new visual is registered only if the mapping service already has its composite
            // viewmodel; otherwise it waits in PendingVisuals.
            if (refArgs.NewValue != null)
            {
                if (ModelVMCompositeMappingServiceHelper.GetCompositeVM(ServicesLocator, refArgs.NewValue) != null)
                {
                    RegisterVisual(refArgs.NewValue);
                }
                else
                {
                    PendingVisuals.Add(refArgs.NewValue);
                }
            }
        }

        /// <summary>
        /// Moves the DataChanged subscription from the old master property value to the new one, so
        /// only the current value's data updates reach Master.
        /// </summary>
        protected void OnDataSourceProviderMasterChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> refArgs)
        {
            if (refArgs.OldValue != null)
            {
                refArgs.OldValue.DataChanged -= OnDataSourceProviderMasterDataChanged;

                Master = null;
            }

            // The new value's Data becomes Master only if it is a ContainableVisualModel; any
            // other data sets Master to null.
            if (refArgs.NewValue != null)
            {
                refArgs.NewValue.DataChanged += OnDataSourceProviderMasterDataChanged;

                Master = refArgs.NewValue.Data as ContainableVisualModel;
            }
        }

        /// <summary>
        /// Updates Master whenever the master property's data changes, using the same cast rule as
        /// above.
        /// </summary>
        protected void OnDataSourceProviderMasterDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
        {
            Master = refArgs.Param as ContainableVisualModel;

            // Marks the tree event as no longer propagating once it has been handled here.
            refArgs.IsPropagating = false;
        }

        /// <summary>
        /// Invoked only while PendingVisuals is non-empty; it ignores mappings for models that are
        /// not visuals or not pending.
        /// </summary>
        protected void OnModelViewModelMappingAdded(object sender, IFWGenericEventArgs<CompositeModel, SellaNex.Assets.Composites.IFWCompositeVM> e)
        {
            if (e.FirstParam is ContainableVisualModel)
            {
                ContainableVisualModel pVisual = e.FirstParam as ContainableVisualModel;

                // Registering before removing means that when the last removal clears
                // IsInitializing, every visual is already registered.
                if (PendingVisuals.Contains(pVisual))
                {
                    RegisterVisual(pVisual);
                    PendingVisuals.Remove(pVisual);
                }
            }
        }
        #endregion

        #region Handle changed

        #region Definition

        /// <summary>
        /// Handles the change of the collection definition.
        /// </summary>
        /// <param name="refOldValue">
        /// Old CollectionDefinition.
        /// </param>
        /// <param name="refNewValue">
        /// New CollectionDefinition.
        /// </param>
        protected virtual void HandleDefinitionChanged(DesignLocalCompositeDefinitionVM refOldValue, DesignLocalCompositeDefinitionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ModelChanged -= OnDefinitionModelChanged;

                Model = null;
            }

            if (refNewValue != null)
            {
                Model = refNewValue.Model as CollectionModel;

                refNewValue.ModelChanged += OnDefinitionModelChanged;
            }
        }
        #endregion

        #region Model

        /// <summary>
        /// Tears down the old model's providers, then attaches the new model's, running each
        /// existing provider through the same path as one added later.
        /// </summary>
        protected virtual void HandleModelChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
            if (refOldValue != null)
            {
                // Brackets the teardown loop so that overrides of UnregisterVisual or
                // UnregisterMaster can tell it apart from a single provider removal.
                IsUninitializing = true;

                refOldValue.Providers.ItemAdded -= OnProviderItemAdded;
                refOldValue.Providers.ItemRemoved -= OnProviderItemRemoved;

                foreach (CollectionItemProviderModel pItemProvider in refOldValue.Providers)
                {
                    HandleProviderItemRemoved(pItemProvider);
                }

                IsUninitializing = false;

                // Drops any visuals still waiting from the old model, since their providers no
                // longer belong to this manager.
                PendingVisuals.Clear();
            }

            // The handlers are attached before the loop over existing providers, which then sets
            // up each provider that is already present.
            if (refNewValue != null)
            {
                this.IsInitializing = true;

                refNewValue.Providers.ItemAdded += OnProviderItemAdded;
                refNewValue.Providers.ItemRemoved += OnProviderItemRemoved;

                foreach (CollectionItemProviderModel pItemProvider in refNewValue.Providers)
                {
                    HandleProviderItemAdded(pItemProvider);
                }

                // Example: three providers whose visuals are all found except one leave a count of
                // 1, so IsInitializing stays true until that visual's mapping arrives.
                this.IsInitializing = PendingVisuals.Count() != 0;
            }
        }

        /// <summary>
        /// Visual providers feed RegisterVisual or PendingVisuals, while data-source providers feed
        /// Master; any other provider type is ignored.
        /// </summary>
        protected void HandleProviderItemAdded(CollectionItemProviderModel refProvider)
        {
            if (refProvider is VisualCollectionItemProviderModel)
            {
                VisualCollectionItemProviderModel pVisualProvider = refProvider as VisualCollectionItemProviderModel;

                pVisualProvider.VisualChanged += OnVisualProviderVisualChanged;

                // The VisualChanged subscription is in place even when the visual is null, so a
                // visual set later still arrives through OnVisualProviderVisualChanged.
                if (pVisualProvider.Visual != null)
                {
                    if (ModelVMCompositeMappingServiceHelper.GetCompositeVM(ServicesLocator, pVisualProvider.Visual) != null)
                    {
                        RegisterVisual(pVisualProvider.Visual);
                    }
                    else
                    {
                        PendingVisuals.Add(pVisualProvider.Visual);
                    }
                }
            }

            else if (refProvider is DataSourceCollectionItemProviderModel)
            {
                // Only the provider's Master value is watched; its data becomes Master and follows
                // later DataChanged events.
                DataSourceCollectionItemProviderModel pDataSourceProvider = refProvider as DataSourceCollectionItemProviderModel;

                pDataSourceProvider.MasterChanged += OnDataSourceProviderMasterChanged;

                // With no master value yet, nothing is set now; OnDataSourceProviderMasterChanged
                // picks it up when one is assigned.
                if (pDataSourceProvider.Master != null)
                {
                    pDataSourceProvider.Master.DataChanged += OnDataSourceProviderMasterDataChanged;

                    Master = pDataSourceProvider.Master.Data as ContainableVisualModel;
                }
            }
        }

        /// <summary>
        /// Reverses HandleProviderItemAdded for one provider, deciding per visual whether it was
        /// pending or registered.
        /// </summary>
        protected void HandleProviderItemRemoved(CollectionItemProviderModel refProvider)
        {
            if (refProvider is VisualCollectionItemProviderModel)
            {
                VisualCollectionItemProviderModel pVisualProvider = refProvider as VisualCollectionItemProviderModel;

                pVisualProvider.VisualChanged -= OnVisualProviderVisualChanged;

                // A visual that was still pending was never registered, so it is only removed and
                // never passed to UnregisterVisual.
                if (pVisualProvider.Visual != null)
                {
                    if (PendingVisuals.Contains(pVisualProvider.Visual))
                    {
                        PendingVisuals.Remove(pVisualProvider.Visual);
                    }
                    else
                    {
                        UnregisterVisual(pVisualProvider.Visual);
                    }
                }
            }

            else if (refProvider is DataSourceCollectionItemProviderModel)
            {
                DataSourceCollectionItemProviderModel pDataSourceProvider = refProvider as DataSourceCollectionItemProviderModel;

                pDataSourceProvider.MasterChanged -= OnDataSourceProviderMasterChanged;

                // Master is cleared only when this provider had a master value, even if Master
                // came from another provider.
                if (pDataSourceProvider.Master != null)
                {
                    pDataSourceProvider.Master.DataChanged -= OnDataSourceProviderMasterDataChanged;
                    Master = null;
                }
            }
        }
        #endregion

        #region Master

        /// <summary>
        /// Translates each Master change into UnregisterMaster on the old visual followed by
        /// RegisterMaster on the new one.
        /// </summary>
        protected virtual void HandleMasterChanged(ContainableVisualModel refOldValue, ContainableVisualModel refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterMaster(refOldValue);
            }

            if (refNewValue != null)
            {
                RegisterMaster(refNewValue);
            }
        }
        #endregion

        #region Pending visuals

        /// <summary>
        /// Keeps the count-driven pending handlers attached to whichever collection instance
        /// PendingVisuals currently holds.
        /// </summary>
        protected virtual void HandlePendingVisualsChanged(IFWObservableCollection<ContainableVisualModel> refOldValue, IFWObservableCollection<ContainableVisualModel> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnPendingVisualsItemAdded;
                refOldValue.ItemRemoved -= OnPendingVisualsItemRemoved;

            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnPendingVisualsItemAdded;
                refNewValue.ItemRemoved += OnPendingVisualsItemRemoved;
            }
        }
        #endregion
        #endregion

        #region Visual collection manager

        #region Visual
        /// <summary>
        /// Called once a visual's composite viewmodel exists; empty here.
        /// </summary>
        protected virtual void RegisterVisual(ContainableVisualModel refVisual)
        {
        }
        /// <summary>
        /// Called for a visual that had been registered and is leaving; empty here.
        /// </summary>
        protected virtual void UnregisterVisual(ContainableVisualModel refVisual)
        {
        }
        #endregion

        #region Master

        /// <summary>
        /// Called with each new non-null Master; empty here.
        /// </summary>
        protected virtual void RegisterMaster(ContainableVisualModel refMaster)
        {
        }

        /// <summary>
        /// Called with the previous Master before the new one is registered; empty here.
        /// </summary>
        protected virtual void UnregisterMaster(ContainableVisualModel refMaster)
        {
        }
        #endregion

        #endregion

        #endregion

        #region IDesignPartView Members

        #region IDesignPartCollectionViewInstanceManager Members
        /// <summary>
        /// Initializes the manager for the specified collection definition.
        /// </summary>
        /// <param name="refServicesLocator">Services locator implementation. </param>
        /// <param name="refCollectionDefinition">Collection definition to handle.</param>
        public virtual void Initialize(
            IIFWServicesLocator refServicesLocator,
            DesignLocalCollectionDefinitionVM refCollectionDefinition)
        {
            // Must precede the Definition assignment, because the provider setup it triggers
            // resolves services through this locator.
            ServicesLocator = refServicesLocator;

            // A fresh collection per call; the PendingVisuals setter hooks its add and remove
            // handlers before any provider can queue a visual.
            PendingVisuals = new IFWObservableCollection<ContainableVisualModel>();

            IsInitializing = false;
            IsUninitializing = false;

            // Starts the chain that attaches the model and its providers; a definition already
            // assigned to this manager triggers nothing.
            Definition = refCollectionDefinition;
        }

        /// <summary>
        /// Releases the manager from the specified collection definition.
        /// </summary>
        /// <param name="refCollectionDefinition">Collection definition to handle.</param>
        public void Release(
            DesignLocalCollectionDefinitionVM refCollectionDefinition)
        {
            // Clearing Definition nulls Model, which unsubscribes every provider and unregisters
            // its visuals and master.
            Definition = null;
        }
        #endregion

        #endregion
    }
}
