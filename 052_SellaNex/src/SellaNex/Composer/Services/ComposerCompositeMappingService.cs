/*
 * Keeps a two-way bookkeeping between composite models and their view models for the composer,
 * plus a reference-counted set of master root visuals. AddMapping and RemoveMapping record every
 * visual model in one dictionary and copy into a second, filtered dictionary only the pairs whose
 * visual context qualifies; GetCompositeVM reads only that filtered one. Visual context changes on
 * a registered model re-run the filter, moving the pair in or out. AddMasterRootVisual builds a
 * virtual asset hosting a MasterViewVM and gives it a container interface, which is recomputed
 * when the root's container or its parent collection's visual changes. Each add or remove raises a
 * public event and then any listener registered for that model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Infos;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Assets;
using SellaNex.Assets.Visuals;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.ViewModel.Master;
using SellaNex.MVVM.ViewModel;
using SellaNex.Events;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Assets.Services;
using SellaNex.Assets.Composites;


namespace SellaNex.Composer.Services
{

    public class ComposerCompositeMappingService : IFWTreeViewModel, IModelVMCompositeMappingService
    {

        #region Attributes

        /// <summary>
        /// Backing field for Presentation; change it only through the property so its event
        /// subscriptions follow.
        /// </summary>
        protected PresentationVM m_refPresentation;
        /// <summary>
        /// Backing field for PresentationModel, normally kept equal to the Presentation's Model.
        /// </summary>
        protected PresentationModel m_refPresentationModel;

        /// <summary>
        /// Every visual model passed to AddMapping, with the view model currently kept for it,
        /// whether or not its context qualifies; a key here also means this service is subscribed
        /// to that model's VisualContextChanged.
        /// </summary>
        protected Dictionary< VisualModel, IFWCompositeVM > m_dicVisualModelVMCompositeMapping = new Dictionary< VisualModel, IFWCompositeVM >() ;
        /// <summary>
        /// The filtered mapping answered by GetCompositeVM: non-visual models always, visual models
        /// only while TryAddPresentationMapping's context test passes.
        /// </summary>
        protected Dictionary< CompositeModel, IFWCompositeVM > m_dicPresentationVMVMCompositeMapping = new Dictionary< CompositeModel, IFWCompositeVM >() ;
       
        /// <summary>
        /// Master root visuals mapped to their virtual asset and client count; the entry must exist
        /// before UpdateRootViewModelContainerInterface does anything for that root.
        /// </summary>
        protected Dictionary< VisualModel, MasterVirtualVisualReference > m_mapTemplateRootModelsToRootAssetWithMasterView = new Dictionary< VisualModel, MasterVirtualVisualReference >();

        /// <summary>
        /// Per-model multicast listeners for the filtered mapping, called with attach or detach
        /// actions.
        /// </summary>
        protected Dictionary< CompositeModel, MappingListenerDelegate > m_mapModelToMappingListeners = new Dictionary< CompositeModel, MappingListenerDelegate >();
        /// <summary>
        /// Per-model multicast listeners for master root visuals, kept apart from the ordinary
        /// mapping listeners.
        /// </summary>
        protected Dictionary< CompositeModel, MappingListenerDelegate > m_mapModelToMasterRootMappingListeners = new Dictionary< CompositeModel, MappingListenerDelegate >();

        #endregion

        #region Properties


        /// <summary>
        /// Setting a different value first rewires the model subscriptions through
        /// HandlePresentationChanged, so PresentationModel is already updated when the change
        /// notifications go out.
        /// </summary>
        public PresentationVM Presentation { 
            get
            {
                return m_refPresentation;
            }
            set
            {
                PresentationVM refOldValue = m_refPresentation;
                if (m_refPresentation != value)
                {
                    m_refPresentation = value;
                    HandlePresentationChanged(refOldValue, m_refPresentation);

                    NotifyPropertyChanged("Presentation");
                    RaisePresentationChanged(refOldValue, m_refPresentation);
                }
            }
        }

        public event IFWPropertyChangedEventHandler< PresentationVM > PresentationChanged;

        protected void RaisePresentationChanged(PresentationVM refOldValue, PresentationVM refNewValue)
        {
            if (PresentationChanged != null)
                PresentationChanged(this, new IFWPropertyChangedEventArgs<PresentationVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Setting a different value moves the ModelPropertyModified subscription to the new model
        /// before the notifications are raised.
        /// </summary>
        public PresentationModel PresentationModel
        {
            get { return m_refPresentationModel;  }
            set
            {
                PresentationModel refOldValue = m_refPresentationModel;
                if (m_refPresentationModel != value)
                {
                    m_refPresentationModel = value;
                    HandlePresentationModelChanged(refOldValue, m_refPresentationModel);

                    NotifyPropertyChanged("PresentationModel");
                    RaisePresentationModelChanged(refOldValue, m_refPresentationModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PresentationModel> PresentationModelChanged;

        protected void RaisePresentationModelChanged(PresentationModel refOldValue,
                                                     PresentationModel refNewValue)
        {
            if (PresentationModelChanged != null)
                PresentationModelChanged(this, new IFWPropertyChangedEventArgs<PresentationModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Resolves the collection-views and containers libraries and is handed to every virtual
        /// asset and master view this service creates.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }
        #endregion

        #region Events
        public event EventHandler<IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> MappingAdded;
        /// <summary>
        /// The public event fires first, then the listener registered for this exact model, if any,
        /// with eViewModelAttached.
        /// </summary>
        protected void RaiseMappingAdded(CompositeModel refFirstArgument, IFWCompositeVM refSecondArgument)
        {
            if(MappingAdded!=null)
                MappingAdded(this, new IFWGenericEventArgs<CompositeModel, IFWCompositeVM>(refFirstArgument, refSecondArgument));

            if (m_mapModelToMappingListeners.ContainsKey(refFirstArgument))
                m_mapModelToMappingListeners[refFirstArgument](refFirstArgument, refSecondArgument, MappingAction.eViewModelAttached);
        }


        public event EventHandler<IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> MappingRemoved;
        /// <summary>
        /// Called by TryRemovePresentationMapping before the entry is removed, so handlers can
        /// still read the pair through GetCompositeVM.
        /// </summary>
        protected void RaiseMappingRemoved(CompositeModel refFirstArgument, IFWCompositeVM refSecondArgument)
        {
            if(MappingRemoved!=null)
                MappingRemoved(this, new IFWGenericEventArgs<CompositeModel, IFWCompositeVM>(refFirstArgument, refSecondArgument));

            if (m_mapModelToMappingListeners.ContainsKey(refFirstArgument))
                m_mapModelToMappingListeners[refFirstArgument](refFirstArgument, refSecondArgument, MappingAction.eViewModelDetached);
        }

        public event EventHandler<IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> MasterRootMappingAdded;
        /// <summary>
        /// Fires only when a master root is created, not when its client count is merely raised.
        /// </summary>
        protected void RaiseMasterRootMappingAdded(CompositeModel refFirstArgument, IFWCompositeVM refSecondArgument)
        {
            if (MasterRootMappingAdded != null)
                MasterRootMappingAdded(this, new IFWGenericEventArgs<CompositeModel, IFWCompositeVM>(refFirstArgument, refSecondArgument));

            if (m_mapModelToMasterRootMappingListeners.ContainsKey(refFirstArgument))
                m_mapModelToMasterRootMappingListeners[refFirstArgument](refFirstArgument, refSecondArgument, MappingAction.eViewModelAttached);
        }

        public event EventHandler<IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> MasterRootMappingRemoved;
        /// <summary>
        /// Fires only when the last client releases a master root, before its asset is torn down.
        /// </summary>
        protected void RaiseMasterRootMappingRemoved(CompositeModel refFirstArgument, IFWCompositeVM refSecondArgument)
        {
            if (MasterRootMappingRemoved != null)
                MasterRootMappingRemoved(this, new IFWGenericEventArgs<CompositeModel, IFWCompositeVM>(refFirstArgument, refSecondArgument));

            if (m_mapModelToMasterRootMappingListeners.ContainsKey(refFirstArgument))
                m_mapModelToMasterRootMappingListeners[refFirstArgument](refFirstArgument, refSecondArgument, MappingAction.eViewModelDetached);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the locator; until Presentation is set, no collection Visual changes are
        /// observed.
        /// </summary>
        public ComposerCompositeMappingService(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }
        #endregion
        

        #region Event handling

        /// <summary>
        /// Keeps PresentationModel in step when the current PresentationVM swaps its model.
        /// </summary>
        protected void OnPresentationModelChanged(object sender, IFWPropertyChangedEventArgs<PresentationModel> args)
        {
            PresentationModel = args.NewValue;
        }

        /// <summary>
        /// Re-runs the presentation filter for a registered visual model: the old pair is withdrawn
        /// if a context existed, then offered again under the new context. For example, a move from
        /// a PresentationContext to a TemplateContext with a view model lacking a master context
        /// removes the pair and does not add it back.
        /// </summary>
        protected void OnModelVisualContextChanged(object sender, IFWPropertyChangedEventArgs<VisualContext> args)
        {
            VisualModel refVisualModel = sender as VisualModel;

            if (args.OldValue != null && m_dicVisualModelVMCompositeMapping.ContainsKey(refVisualModel))
                TryRemovePresentationMapping(refVisualModel, m_dicVisualModelVMCompositeMapping[refVisualModel]);

            if (args.NewValue != null && m_dicVisualModelVMCompositeMapping.ContainsKey(refVisualModel))
                TryAddPresentationMapping(refVisualModel, m_dicVisualModelVMCompositeMapping[refVisualModel]);
        }

        /// <summary>
        /// Reacts only to a change of a CollectionModel's Visual property, because that selects the
        /// collection view whose container family shapes the master roots listed under it.
        /// </summary>
        protected void OnModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            if (refArgs.OriginalSource is CollectionModel && refArgs.PropertyName == "Visual")
            {
                CollectionModel refCollectionModel = refArgs.OriginalSource as CollectionModel;

                // Picks the master roots whose template data source has this collection as parent;
                // each key is expected to carry a TemplateContext, since the cast result is
                // dereferenced unchecked.
                IEnumerable<VisualModel> filteredKeys = m_mapTemplateRootModelsToRootAssetWithMasterView.Keys.Where<VisualModel>(
                    (VisualModel item) =>
                    {
                        return (item.VisualContext as TemplateContext).DataSource.Parent as
                               CollectionModel == refCollectionModel;
                    });

                foreach (VisualModel refVisualModel in filteredKeys )
                {
                    UpdateRootViewModelContainerInterface(refVisualModel);
                }
                
            } 
        }

        protected void OnMasterRootContainerChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateRootViewModelContainerInterface(sender as VisualModel);
        }

        #endregion

        #region Service implementation

        
        /// <summary>
        /// Setting PresentationModel here goes through its setter, so the old model's
        /// ModelPropertyModified subscription is dropped and the new one's is added as a side
        /// effect.
        /// </summary>
        protected virtual void HandlePresentationChanged(PresentationVM refOldValue, PresentationVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ModelChanged -= OnPresentationModelChanged;
                PresentationModel = null;
            }

            if (refNewValue != null)
            {
                refNewValue.ModelChanged += OnPresentationModelChanged;
                PresentationModel = refNewValue.Model;
            }
        }


        /// <summary>
        /// Only the ModelPropertyModified subscription is moved here; the mapping dictionaries are
        /// left untouched.
        /// </summary>
        protected virtual void HandlePresentationModelChanged(PresentationModel refOldValue, PresentationModel refNewValue)
        {
            if (refOldValue != null)
                refOldValue.ModelPropertyModified -= OnModelPropertyModified;

            if (refNewValue != null)
                refNewValue.ModelPropertyModified += OnModelPropertyModified;
        }

        /// <summary>
        /// The pair enters the filtered mapping when the model is not a visual model, or its visual
        /// context is a PresentationContext, or it is a TemplateContext and the view model provides
        /// a ComposerMasterCompositeContext. An existing entry for the model is overwritten and
        /// MappingAdded is raised again.
        /// </summary>
        protected void TryAddPresentationMapping(CompositeModel refCompositeModel, IFWCompositeVM refCompositeVM)
        {
            if (!(refCompositeModel is VisualModel) || ((refCompositeModel as VisualModel).VisualContext != null
                && ((refCompositeModel as VisualModel).VisualContext is PresentationContext
                ||((refCompositeModel as VisualModel).VisualContext is TemplateContext
                     && refCompositeVM is IContextProvider
                     && (refCompositeVM as IContextProvider).Context != null
                     && (refCompositeVM as IContextProvider).Context is ComposerMasterCompositeContext))))
            {
                m_dicPresentationVMVMCompositeMapping[refCompositeModel] = refCompositeVM;
                RaiseMappingAdded(refCompositeModel, refCompositeVM);
            }
        }

        /// <summary>
        /// Removes only when the stored view model is the same instance as the one given; a
        /// mismatch or missing key returns false and raises nothing.
        /// </summary>
        protected bool TryRemovePresentationMapping(CompositeModel refCompositeModel, IFWCompositeVM refCompositeVM)
        {
            if (!m_dicPresentationVMVMCompositeMapping.ContainsKey(refCompositeModel))
                return false;

            IFWCompositeVM compositeAPIVM = m_dicPresentationVMVMCompositeMapping[refCompositeModel];
            if (compositeAPIVM == refCompositeVM)
            {
                RaiseMappingRemoved(refCompositeModel, compositeAPIVM);
                m_dicPresentationVMVMCompositeMapping.Remove(refCompositeModel);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Derives the root asset's container interface from two inputs: the container family of
        /// the parent collection's view, and the root's own container variation. The parent
        /// collection is read before the key check, so the root must have a TemplateContext even
        /// when it is not registered.
        /// </summary>
        protected void UpdateRootViewModelContainerInterface(VisualModel refMasterRootVisual)
        {
            CollectionModel refParentCollectionModel = (refMasterRootVisual.VisualContext as TemplateContext).DataSource.Parent as  CollectionModel;

            if (m_mapTemplateRootModelsToRootAssetWithMasterView.ContainsKey(refMasterRootVisual))
            {
                IFWAssetVM refRootAsset = m_mapTemplateRootModelsToRootAssetWithMasterView[refMasterRootVisual].VirtualAsset;

                IFWCollectionViewInfos refCollectionViewInfos = null;
                // A blank Visual name or an unknown one both fall back to the library's default
                // collection view.
                if (!string.IsNullOrWhiteSpace(refParentCollectionModel.Visual))
                    refCollectionViewInfos = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos(refParentCollectionModel.Visual);
                if (refCollectionViewInfos == null)
                    refCollectionViewInfos = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetDefaultCollectionView();

                Type refContainerFamilyType = refCollectionViewInfos.ContainerFamilyType;
                IFWContainerFamilyInfos refContainerFamilyInfos = IFWContainerFamilyInfos.GetInfosForType(refContainerFamilyType);

                IFWContainerVariationInfos refContainerVariationInfos = null;
                // A blank Container leaves the variation null, and null is what reaches
                // GetContainerInterfaceInfos.
                if (!string.IsNullOrWhiteSpace((refMasterRootVisual as ContainableVisualModel).Container))
                    refContainerVariationInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerVariationInfos((refMasterRootVisual as ContainableVisualModel).Container);

                IFWContainerInterfaceInfos refContainerInterfaceInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerInterfaceInfos(refContainerFamilyInfos, refContainerVariationInfos, false);
                refRootAsset.ContainerInterface = ServicesLocator.Resolve<IIFWContainersLibrary>().CreateContainerInterface(refContainerInterfaceInfos);
            }
        }
        #endregion

        #region Service

        /// <summary>
        /// A model already registered keeps its stored view model unless the new one provides a
        /// ComposerMasterCompositeContext. The filtered mapping is still offered the new view model
        /// either way. The VisualContextChanged subscription is added once, on first registration.
        /// </summary>
        public void AddMapping(CompositeModel refCompositeModel, IFWCompositeVM refCompositeVM)
        {
            if (refCompositeModel is VisualModel)
            {
                if (m_dicVisualModelVMCompositeMapping.ContainsKey(refCompositeModel as VisualModel))
                {
                    if (refCompositeVM is IContextProvider
                     && (refCompositeVM as IContextProvider).Context != null
                     && (refCompositeVM as IContextProvider).Context is ComposerMasterCompositeContext)
                    {
                        m_dicVisualModelVMCompositeMapping[refCompositeModel as VisualModel] = refCompositeVM;
                    }
                }
                else
                {
                    m_dicVisualModelVMCompositeMapping[refCompositeModel as VisualModel] = refCompositeVM;
                    (refCompositeModel as VisualModel).VisualContextChanged += OnModelVisualContextChanged;
                }
            }

            TryAddPresentationMapping(refCompositeModel, refCompositeVM);
        }   

        /// <summary>
        /// The visual-model entry and its context subscription go only if the given view model is
        /// the stored one. The result reports only whether the filtered mapping lost an entry.
        /// </summary>
        public bool RemoveMapping(CompositeModel refCompositeModel, IFWCompositeVM refCompositeVM)
        {
            if ((refCompositeModel is VisualModel) && m_dicVisualModelVMCompositeMapping.ContainsKey(refCompositeModel as VisualModel)
                && m_dicVisualModelVMCompositeMapping[refCompositeModel as VisualModel] == refCompositeVM)
            {
                m_dicVisualModelVMCompositeMapping.Remove(refCompositeModel as VisualModel);
                (refCompositeModel as VisualModel).VisualContextChanged -= OnModelVisualContextChanged;
            }

            return TryRemovePresentationMapping(refCompositeModel, refCompositeVM);
        }

        /// <summary>
        /// The first call for a root creates its virtual asset and master view with ClientCount 1;
        /// each later call only adds 1 to the count.
        /// </summary>
        public void AddMasterRootVisual(VisualModel refMasterRootVisual)
        {
            if (!m_mapTemplateRootModelsToRootAssetWithMasterView.ContainsKey(refMasterRootVisual))
            {
                ComposerMasterCompositeContext refContext = new ComposerMasterCompositeContext();

                IFWAssetVM refVirtualAsset = new IFWAssetVM(ServicesLocator);
                // Marks the asset as held by this service; RemoveMasterRootVisual releases it with
                // the same string.
                refVirtualAsset.AddReference("CCMapS_MRPA");

                refVirtualAsset.SetLocalBindingContext(refVirtualAsset);
                refVirtualAsset.DomainComponent = null; //Allowed because it doesn't need to be hosted

                IFWAssetVM refBackup = refVirtualAsset;

                MasterViewVM refMasterViewVM = new MasterViewVM();
                        
                refMasterViewVM.ServicesLocator = ServicesLocator;
                // The root visual is built under a fresh ComposerMasterCompositeContext, the same
                // context type that lets template-context pairs into the filtered mapping.
                refMasterViewVM.RootVisual = PresentationHelper.CreateVisualFromVisualModel(ServicesLocator, refContext, refMasterRootVisual);

                refBackup.AssetView = refMasterViewVM;
                (refMasterRootVisual as ContainableVisualModel).ContainerChanged += OnMasterRootContainerChanged;

                MasterVirtualVisualReference refVirtualVisualReference = new MasterVirtualVisualReference();
                refVirtualVisualReference.VirtualAsset = refVirtualAsset;
                refVirtualVisualReference.ClientCount = 1;

                // Stored before UpdateRootViewModelContainerInterface, which does nothing for
                // roots missing from this dictionary.
                m_mapTemplateRootModelsToRootAssetWithMasterView[refMasterRootVisual] = refVirtualVisualReference;

                UpdateRootViewModelContainerInterface(refMasterRootVisual);

                // The event carries the master view's created root visual, not the virtual asset.
                RaiseMasterRootMappingAdded(refMasterRootVisual, (refVirtualAsset.AssetView as MasterViewVM).RootVisual);
            }
            else
            {
                m_mapTemplateRootModelsToRootAssetWithMasterView[refMasterRootVisual].ClientCount += 1;
            }
        }

        /// <summary>
        /// Returns true even for a root that was never added. With ClientCount 3 the count drops to
        /// 2 and nothing is released; at 1 the asset is torn down.
        /// </summary>
        public bool RemoveMasterRootVisual(VisualModel refMasterRootVisual)
        {
            if (m_mapTemplateRootModelsToRootAssetWithMasterView.ContainsKey(refMasterRootVisual))
            {
                if (m_mapTemplateRootModelsToRootAssetWithMasterView[refMasterRootVisual].ClientCount <= 1)
                {
                    IFWAssetVM refRootAsset = m_mapTemplateRootModelsToRootAssetWithMasterView[refMasterRootVisual].VirtualAsset;
                    // Raised before unsubscribing and releasing, so listeners still get a live
                    // root visual.
                    RaiseMasterRootMappingRemoved(refMasterRootVisual, (refRootAsset.AssetView as MasterViewVM).RootVisual);
                    (refMasterRootVisual as ContainableVisualModel).ContainerChanged -= OnMasterRootContainerChanged;
                    refRootAsset.SetLocalBindingContext(null);
                    refRootAsset.RemoveReference("CCMapS_MRPA");
                    m_mapTemplateRootModelsToRootAssetWithMasterView.Remove(refMasterRootVisual);
                }
                else
                {
                    m_mapTemplateRootModelsToRootAssetWithMasterView[refMasterRootVisual].ClientCount -= 1;
                }
            }

            return true;
        }


        public IFWCompositeVM GetCompositeVM(CompositeModel refCompositeModel)
        {
            // Answers from the filtered mapping only, giving null for a null model or one whose
            // context never passed the filter.
            return refCompositeModel != null ? m_dicPresentationVMVMCompositeMapping.ContainsKey(refCompositeModel) ? m_dicPresentationVMVMCompositeMapping[refCompositeModel] : null : null;
        }

        /// <summary>
        /// Listeners for one model are combined into one multicast delegate and called in
        /// registration order.
        /// </summary>
        public void RegisterMappingListener(CompositeModel refCompositeModel, MappingListenerDelegate dlgMappingListener)
        {
            if (!m_mapModelToMappingListeners.ContainsKey(refCompositeModel))
                m_mapModelToMappingListeners[refCompositeModel] = dlgMappingListener;
            else
                m_mapModelToMappingListeners[refCompositeModel] += dlgMappingListener;
        }

        /// <summary>
        /// Removing a delegate that was never added leaves the chain as it was; the key is dropped
        /// once the chain becomes empty.
        /// </summary>
        public void UnregisterMappingListener(CompositeModel refCompositeModel, MappingListenerDelegate dlgMappingListener)
        {
            if (m_mapModelToMappingListeners.ContainsKey(refCompositeModel))
            {
                MappingListenerDelegate dlgActualMappingListener = m_mapModelToMappingListeners[refCompositeModel];
                dlgActualMappingListener -= dlgMappingListener;

                if (dlgActualMappingListener == null)
                    m_mapModelToMappingListeners.Remove(refCompositeModel);
                else
                    m_mapModelToMappingListeners[refCompositeModel] = dlgActualMappingListener;
            }
        }

        /// <summary>
        /// Same combining rules as RegisterMappingListener, but for the master root attach and
        /// detach notifications.
        /// </summary>
        public void RegisterMasterRootMappingListener(CompositeModel refCompositeModel, MappingListenerDelegate dlgMasterRootMappingListener)
        {
            if (!m_mapModelToMasterRootMappingListeners.ContainsKey(refCompositeModel))
                m_mapModelToMasterRootMappingListeners[refCompositeModel] = dlgMasterRootMappingListener;
            else
                m_mapModelToMasterRootMappingListeners[refCompositeModel] += dlgMasterRootMappingListener;
        }

        /// <summary>
        /// Same removal rules as UnregisterMappingListener, applied to the master root listeners.
        /// </summary>
        public void UnregisterMasterRootMappingListener(CompositeModel refCompositeModel, MappingListenerDelegate dlgMasterRootMappingListener)
        {
            if (m_mapModelToMasterRootMappingListeners.ContainsKey(refCompositeModel))
            {
                MappingListenerDelegate dlgActualMappingListener = m_mapModelToMasterRootMappingListeners[refCompositeModel];
                dlgActualMappingListener -= dlgMasterRootMappingListener;

                if (dlgActualMappingListener == null)
                    m_mapModelToMasterRootMappingListeners.Remove(refCompositeModel);
                else
                    m_mapModelToMasterRootMappingListeners[refCompositeModel] = dlgActualMappingListener;
            }
        }


        /// <summary>
        /// Releases master roots first, then visual-model mappings, then detaches Presentation,
        /// which also clears PresentationModel and its subscription.
        /// </summary>
        public override void Dispose()
        {
            if (m_mapTemplateRootModelsToRootAssetWithMasterView != null)
            {
                // Keys are copied to a list because RemoveMasterRootVisual can remove entries
                // while the loop runs.
                List<VisualModel> lstTemplateRootModels = m_mapTemplateRootModelsToRootAssetWithMasterView.Keys.ToList();
                foreach (VisualModel refVisualModel in lstTemplateRootModels)
                {
                    RemoveMasterRootVisual(refVisualModel);
                }
            }
            
            if (m_dicVisualModelVMCompositeMapping != null)
            {
                // Pairs are copied first because RemoveMapping removes entries from the dictionary
                // being enumerated.
                foreach (var kvp in m_dicVisualModelVMCompositeMapping.Keys.Select(item => new KeyValuePair<VisualModel,IFWCompositeVM>(item, m_dicVisualModelVMCompositeMapping[item])).ToList())
                {
                    RemoveMapping(kvp.Key, kvp.Value);
                }
            }

            // Goes through the setter so ModelChanged and ModelPropertyModified are unsubscribed
            // before the dictionaries are dropped.
            Presentation = null;

            if (m_dicPresentationVMVMCompositeMapping != null)
            {
                m_dicPresentationVMVMCompositeMapping.Clear();
                m_dicPresentationVMVMCompositeMapping = null;
            }
            if (m_dicVisualModelVMCompositeMapping != null)
            {
                m_dicVisualModelVMCompositeMapping.Clear();
                m_dicVisualModelVMCompositeMapping = null;
            }



            base.Dispose();
        }
        #endregion
    }
}
