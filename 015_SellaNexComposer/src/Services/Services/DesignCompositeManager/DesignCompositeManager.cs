/*
 * Hands out shared, reference-counted design view models for local and remote composite models and
 * their definitions, creating each on first request and dropping its map entry once its
 * ReferencesCount falls to zero. Each Get call adds a reference under the caller's tag, which the
 * caller later releases with RemoveReference; the four maps and the forced-caching list are the
 * state all members share. CacheCompositesTree holds a "DCM_Cache" reference for every visual
 * model of one root tree and follows the root's events to keep it current. Path helpers resolve
 * template binding paths through nested master data sources to external asset properties.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces.Error;
using SellaNex.Helpers;
using SellaNex.Network;

namespace SellaNex.Composer.Services.Services.DesignCompositeManager
{
	/// <summary>
	/// All state lives in the protected fields below and is used without locking;
	/// RefreshRuntimeInstancesFromModels is the only member that hands work to the main thread.
	/// </summary>
	public class DesignCompositeManager : IDesignCompositeManager
	{
        /// <summary>
        /// While true, every definition newly created by GetDesignCompositeDefinition gets an extra
        /// "DCM_FrcC" reference and is kept in m_lstCachedCompositeDefinition; read and written
        /// through ForceDefinitionsCaching.
        /// </summary>
        protected bool m_refForceDefinitionsCaching;

        protected IPresentationService m_refPresentationService;
        protected IPlayerPerspectiveProviderService m_refPlayerPerspectiveService;
        /// <summary>
        /// Consulted by GetDesignExternalAssetType; it stays null until SetAvailableCatalogsPool is
        /// called, and lookups return null meanwhile.
        /// </summary>
        protected DesignCatalogsPoolVM m_refAvailableExternalAssetsPool;

        /// <summary>
        /// Root passed to CacheCompositesTree. Non-null means a tree is cached and its events are
        /// subscribed, so a second CacheCompositesTree call throws.
        /// </summary>
        protected CompositeModel m_refCachedModelsRoot;
        /// <summary>
        /// Set while a rebuild queued by RefreshRuntimeInstancesFromModels is outstanding, so
        /// requests made in the meantime are dropped instead of queuing another rebuild.
        /// </summary>
        protected bool m_bIsRefreshOnErrorPending = false;

        /// <summary>
        /// Visual models of the cached tree, each mapped to the composite VM on which
        /// CacheModelsTree holds a "DCM_Cache" reference.
        /// </summary>
        protected Dictionary<VisualModel, DesignLocalCompositeVM> m_refCachedModels = new Dictionary<VisualModel, DesignLocalCompositeVM>();
        /// <summary>
        /// One shared VM per model: an entry is added on the first Get call and removed by the
        /// PropertyChanged handler when the VM's ReferencesCount reaches zero. The other three maps
        /// follow the same rule.
        /// </summary>
        protected Dictionary<CompositeModel, DesignLocalCompositeVM> m_mapLocalModelToDesignComposite = new Dictionary<CompositeModel, DesignLocalCompositeVM>();
        protected Dictionary<RemoteCompositeModel, DesignRemoteCompositeVM> m_mapRemoteModelToDesignComposite = new Dictionary<RemoteCompositeModel, DesignRemoteCompositeVM>();

        protected Dictionary<CompositeModel, DesignLocalCompositeDefinitionVM> m_mapLocalModelToDesignCompositeDefinition = new Dictionary<CompositeModel, DesignLocalCompositeDefinitionVM>();
        protected Dictionary<RemoteCompositeModel, DesignRemoteCompositeDefinitionVM> m_mapRemoteModelToDesignCompositeDefinition = new Dictionary<RemoteCompositeModel, DesignRemoteCompositeDefinitionVM>();

        /// <summary>
        /// Definitions created while ForceDefinitionsCaching was true, each holding one "DCM_FrcC"
        /// reference that is released when the flag goes back to false.
        /// </summary>
        protected List<DesignCompositeDefinitionVM> m_lstCachedCompositeDefinition = new List<DesignCompositeDefinitionVM>();

        #region Properties

        public IIFWServicesLocator ServicesLocator { get; set; }

        /// <summary>
        /// The setter swaps in another dictionary only when it is a different instance;
        /// CacheModelsTree and UncacheModelsTree always work on whichever dictionary is current.
        /// </summary>
        public Dictionary<VisualModel, DesignLocalCompositeVM> CachedModels
        {
            get
            {
                return m_refCachedModels;
            }
            set
            {
                if (m_refCachedModels != value)
                    m_refCachedModels = value;
            }
        }

        /// <summary>
        /// Only a real change runs HandleForceDefinitionsCachingChanged, so setting false while
        /// already false releases nothing. Callers wrap a caching pass as true, CacheModelsTree,
        /// false.
        /// </summary>
        public bool ForceDefinitionsCaching
        {
            get
            {
                return m_refForceDefinitionsCaching;
            }
            set
            {
                if (m_refForceDefinitionsCaching != value)
                {
                    m_refForceDefinitionsCaching = value;
                    HandleForceDefinitionsCachingChanged();
                }
            }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Resolves the presentation and player-perspective services once;
        /// GetDesignCompositeDefinition relies on the perspective service captured here.
        /// </summary>
        public DesignCompositeManager(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;

            m_refPresentationService = refServicesLocator.Resolve<IPresentationService>();
            m_refPlayerPerspectiveService = refServicesLocator.Resolve<IPlayerPerspectiveProviderService>();

            // handle disposables reference counter sanity
            IFWDisposableObject.ReferenceRemovedFromNonReferencedItem += new EventHandler<IFWDisposableReferencingEventArgs>(OnDisposableObjectReferenceRemovedFromNonReferencedItem);
            // Both handlers subscribe to static events, so they see reference errors on any
            // IFWDisposableObject; the added-on-disposed handler acts only on design composites
            // and definitions, while the removed handler reports any disposable.
            IFWDisposableObject.ReferenceAddedOnDisposedItem += new EventHandler<IFWDisposableReferencingEventArgs>(OnDisposableObjectReferenceAddedOnDisposedItem);
        }
        #endregion

        #region Caching

        /// <summary>
        /// Reacts to property changes under the cached root. For a collection item provider, a
        /// space or a non-binding property value, a CompositeModel old value is uncached and a
        /// CompositeModel new value is cached; for a data-source provider's "Master" property the
        /// values are property values whose Composite is handled instead. Uncaching runs first, so
        /// a replaced subtree releases its "DCM_Cache" references before the new one takes its own.
        /// </summary>
        protected void OnCacheRootPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            if (refArgs.Model is VisualCollectionItemProviderModel || refArgs.Model is SpaceModel ||
            (refArgs.Model is VisualPropertyValueModel && !(refArgs.Model as VisualPropertyValueModel).IsBinding))
            {
                if (refArgs.OldValue != null && refArgs.OldValue is CompositeModel)
                {
                    UncacheModelsTree((CompositeModel)refArgs.OldValue);
                }

                if (refArgs.NewValue != null && refArgs.NewValue is CompositeModel)
                {
                    // Forced caching keeps any definition created while the new subtree is cached
                    // alive until the pass ends, and setting it back to false releases those extra
                    // references.
                    ForceDefinitionsCaching = true;

                    CacheModelsTree((CompositeModel)refArgs.NewValue);

                    ForceDefinitionsCaching = false;
                }
            }
            else if (refArgs.Model is DataSourceCollectionItemProviderModel && refArgs.PropertyName == "Master")
            {
                // Only a non-null Composite is uncached or cached; a Master value without a
                // composite leaves the cache unchanged.
                if (refArgs.OldValue != null && refArgs.OldValue is VisualPropertyValueModel && (refArgs.OldValue as VisualPropertyValueModel).Composite != null)
                {
                    UncacheModelsTree((refArgs.OldValue as VisualPropertyValueModel).Composite);
                }

                if (refArgs.NewValue != null && refArgs.NewValue is VisualPropertyValueModel && (refArgs.NewValue as VisualPropertyValueModel).Composite != null)
                {
                    ForceDefinitionsCaching = true;

                    CacheModelsTree((refArgs.NewValue as VisualPropertyValueModel).Composite);

                    ForceDefinitionsCaching = false;
                }
            }
        }

        /// <summary>
        /// A provider added to a collection model has its whole subtree cached with forced
        /// definition caching for the duration of the pass; other additions are ignored.
        /// </summary>
        protected void OnCacheRootCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            if (refArgs.Model is CollectionModel && refArgs.ItemAdded is CollectionItemProviderModel)
            {
                ForceDefinitionsCaching = true;
                CacheModelsTree((CollectionItemProviderModel)refArgs.ItemAdded);
                ForceDefinitionsCaching = false;
            }
        }

        /// <summary>
        /// Mirror of the added handler: a removed provider's subtree leaves CachedModels and
        /// releases its "DCM_Cache" references.
        /// </summary>
        protected void OnCacheRootCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            if (refArgs.Model is CollectionModel && refArgs.ItemRemoved is CollectionItemProviderModel)
            {
                UncacheModelsTree((CollectionItemProviderModel)refArgs.ItemRemoved);
            }
        }

        #endregion

        #region Maps Cleanup

        /// <summary>
        /// Once the last reference is released the VM stops being tracked: this handler is detached
        /// and the map entry dropped, so the next GetDesignComposite for the same model builds a
        /// fresh VM. Other property names are ignored.
        /// </summary>
        protected void OnDesignLocalCompositePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DesignLocalCompositeVM refComposite = sender as DesignLocalCompositeVM;

            if (e.PropertyName == "ReferencesCount")
            {
                if (refComposite.ReferencesCount == 0)
                {
                    refComposite.PropertyChanged -= new PropertyChangedEventHandler(OnDesignLocalCompositePropertyChanged);
                    m_mapLocalModelToDesignComposite.Remove(refComposite.Model);
                }
            }
        }

        /// <summary>
        /// Same zero-count cleanup as the local handler, applied to the remote composite map.
        /// </summary>
        protected void OnDesignRemoteCompositePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DesignRemoteCompositeVM refComposite = sender as DesignRemoteCompositeVM;

            if (e.PropertyName == "ReferencesCount")
            {
                if (refComposite.ReferencesCount == 0)
                {
                    refComposite.PropertyChanged -= new PropertyChangedEventHandler(OnDesignRemoteCompositePropertyChanged);
                    m_mapRemoteModelToDesignComposite.Remove(refComposite.Model);
                }
            }
        }

        /// <summary>
        /// Same cleanup for local definitions; a later GetDesignCompositeDefinition for this model
        /// creates a new definition.
        /// </summary>
        protected void OnDesignLocalCompositeDefinitionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DesignLocalCompositeDefinitionVM refCompositeDefinition = sender as DesignLocalCompositeDefinitionVM;

            if (e.PropertyName == "ReferencesCount")
            {
                if (refCompositeDefinition.ReferencesCount == 0)
                {
                    refCompositeDefinition.PropertyChanged -= new PropertyChangedEventHandler(OnDesignLocalCompositeDefinitionPropertyChanged);
                    m_mapLocalModelToDesignCompositeDefinition.Remove(refCompositeDefinition.Model);
                }
            }
        }

        /// <summary>
        /// Same cleanup for remote definitions.
        /// </summary>
        protected void OnDesignRemoteCompositeDefinitionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DesignRemoteCompositeDefinitionVM refCompositeDefinition = sender as DesignRemoteCompositeDefinitionVM;

            if (e.PropertyName == "ReferencesCount")
            {
                if (refCompositeDefinition.ReferencesCount == 0)
                {
                    refCompositeDefinition.PropertyChanged -= new PropertyChangedEventHandler(OnDesignRemoteCompositeDefinitionPropertyChanged);
                    m_mapRemoteModelToDesignCompositeDefinition.Remove(refCompositeDefinition.Model);
                }
            }
        }
        #endregion

        #region Debug handlers
        /// <summary>
        /// Adding a reference to an already disposed design composite or definition is reported
        /// with the current ReferencesCount and tag when a client service is registered, then
        /// turned into an exception. Other disposable types pass through untouched.
        /// </summary>
        protected void OnDisposableObjectReferenceAddedOnDisposedItem(object sender, IFWDisposableReferencingEventArgs e)
        {
            if (e.Disposable is AbstractDesignCompositeVM || e.Disposable is DesignCompositeDefinitionVM)
            {
                if (ServicesLocator.HasService<IIFSClientService>())
                {
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("REFERENCE_COUNTER_ADDED", e.Disposable.ReferencesCount, e.Tag);

                }

                // The exception is thrown inside the event handler, so it surfaces in the code
                // that raised the static event.
                throw new IFWReferencableAlreadyDisposedException(e.Disposable);
            }
        }

        /// <summary>
        /// Releasing a reference that was not held is reported for any disposable; for design
        /// composites and definitions it also queues a full rebuild through
        /// RefreshRuntimeInstancesFromModels, which resets all four maps.
        /// </summary>
        protected void OnDisposableObjectReferenceRemovedFromNonReferencedItem(object sender, IFWDisposableReferencingEventArgs e)
        {
            if (e != null && e.Disposable != null)
            {
                if (ServicesLocator.HasService<IIFSClientService>())
                {
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("REFERENCE_COUNTER_REMOVED", e.Disposable.ReferencesCount, e.Tag);

                }

                if (e.Disposable is AbstractDesignCompositeVM || e.Disposable is DesignCompositeDefinitionVM)
                {
                    RefreshRuntimeInstancesFromModels();
                }
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Turning the flag off releases one "DCM_FrcC" reference from each definition collected
        /// while it was on and empties the list; a definition whose count then reaches zero leaves
        /// its map through its PropertyChanged handler. Turning it on does nothing here.
        /// </summary>
        private void HandleForceDefinitionsCachingChanged()
        {
            if (!ForceDefinitionsCaching)
            {
                // Handle unregistration
                foreach (var refCompositeDefinition in m_lstCachedCompositeDefinition)
                {
                    refCompositeDefinition.RemoveReference("DCM_FrcC");
                }

                m_lstCachedCompositeDefinition.Clear();
            }
        }

        #endregion

        #region Caching
        /// <summary>
        /// Depth-first walk through Children. Each VisualModel met gets a composite VM from
        /// GetDesignComposite under "DCM_Cache", stored in CachedModels; other models are only
        /// walked through. A null model ends that branch.
        /// </summary>
        protected void CacheModelsTree(AbstractModel refModel)
        {
            if (refModel != null)
            {
                if (refModel is VisualModel)
                {
                    CachedModels[(VisualModel)refModel] = GetDesignComposite((VisualModel)refModel, "DCM_Cache");
                }

                foreach (AbstractModel refChild in refModel.Children)
                {
                    CacheModelsTree(refChild);
                }
            }
        }

        /// <summary>
        /// Reverse of CacheModelsTree: each cached visual model in the subtree leaves CachedModels
        /// and releases its "DCM_Cache" reference; models not in CachedModels are skipped but their
        /// children are still visited.
        /// </summary>
        private void UncacheModelsTree(AbstractModel refModel)
        {
            if (refModel != null)
            {
                if (refModel is VisualModel && CachedModels.ContainsKey((VisualModel)refModel))
                {
                    // The VM is read before its entry is removed so its reference can still be
                    // released.
                    DesignLocalCompositeVM refModelVM = CachedModels[(VisualModel)refModel];
                    CachedModels.Remove((VisualModel)refModel);

                    if (refModelVM != null)
                    {
                        refModelVM.RemoveReference("DCM_Cache");
                    }
                }

                foreach (AbstractModel refChild in refModel.Children)
                {
                    UncacheModelsTree(refChild);
                }
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Resolves the property definition a binding path points at by walking up data sources. An
        /// ExternalAssetPropertyValueModel URI ends the walk with a lookup on the external asset's
        /// definition; a BindingPropertyValueModel URI adds its own segment and recurses into the
        /// enclosing template's data source. Every other case returns null with
        /// refOwningExternalAsset null.
        /// </summary>
        protected DesignPropertyDefinitionVM GetExternalAssetProperty(string strReferenceTag, DataSourceCollectionItemProviderModel refProvider, out ExternalAssetModel refOwningExternalAsset, string strCurrentBindingPath)
        {
            if (refProvider != null && refProvider.DataSource != null && refProvider.DataSource.Uri != null)
            {
                if (refProvider.DataSource.Uri is ExternalAssetPropertyValueModel)
                {
                    ExternalAssetPropertyValueModel refUri = (ExternalAssetPropertyValueModel)refProvider.DataSource.Uri;

                    if (refUri.Composite != null && refUri.PropertyPath != null)
                    {
                        // Takes a temporary reference under "DCM_GEAP" from the manager resolved
                        // through the locator; it is released on both paths below, whether or not
                        // a definition exists.
                        DesignLocalExternalAssetVM refRefDesignExternalAsset = ServicesLocator.Resolve<IDesignCompositeManager>().
                            GetDesignComposite(refUri.Composite, "DCM_GEAP") as DesignLocalExternalAssetVM;
                        if (refRefDesignExternalAsset != null)
                        {
                            if (refRefDesignExternalAsset.Definition != null)
                            {
                                // Example: PropertyPath "Products" with strCurrentBindingPath
                                // "Items/[CURRENT]/Name" gives the lookup path
                                // "DomainComponent/Products/[CURRENT]/Items/[CURRENT]/Name".
                                // strReferenceTag is handed on to that lookup.
                                string strPropertyPath = @"DomainComponent/" + refUri.PropertyPath + "/[CURRENT]/" + strCurrentBindingPath;
                                DesignPropertyDefinitionVM refRes = ((DesignLocalCompositeDefinitionVM)refRefDesignExternalAsset.Definition).
                                    GetPropertyDefinitionForBindingPath(strPropertyPath, strReferenceTag);

                                // The owning asset is read from the VM before its temporary
                                // reference is released.
                                refOwningExternalAsset = refRefDesignExternalAsset.Model as ExternalAssetModel;
                                refRefDesignExternalAsset.RemoveReference("DCM_GEAP");
                                return refRes;
                            }

                            refRefDesignExternalAsset.RemoveReference("DCM_GEAP");
                        }
                    }
                }
                else if (refProvider.DataSource.Uri is BindingPropertyValueModel)
                {
                    if (refProvider.VisualContext != null && refProvider.VisualContext is TemplateContext)
                    {
                        // A binding path without the "DomainComponent/" prefix yields null here
                        // and ends the walk with a null result; an empty one yields "".
                        string strFullVisualContextPath = GetSimpleBindingPath((refProvider.DataSource.Uri as BindingPropertyValueModel).PropertyPath);

                        // Case of master data source binding
                        if (strFullVisualContextPath != null)
                        {
                            // Compose complex path with bindings
                            string strAccumulatedVisualContextPath = strFullVisualContextPath + "/[CURRENT]/" + strCurrentBindingPath;

                            // Recurses into the enclosing master's data source. Example: binding
                            // path "DomainComponent/Items" with current path "Name" continues with
                            // "Items/[CURRENT]/Name".
                            return GetExternalAssetProperty(strReferenceTag, ((TemplateContext)refProvider.VisualContext).DataSource, out refOwningExternalAsset, strAccumulatedVisualContextPath);
                        }
                        else
                        {
                            refOwningExternalAsset = null;
                            return null;
                        }
                    }

                    // Reached when a binding URI has no template context, so there is no master
                    // data source to follow.
                    throw new System.Exception("A collection provider being bound to context must be nested in a master !");
                }
            }

            refOwningExternalAsset = null;
            return null;
        }

        protected string GetFullVisualContextPath(DataSourceCollectionItemProviderModel refProvider, string strCurrentBindingPath)
        {
            if (refProvider.DataSource.Uri is ExternalAssetPropertyValueModel)
            {
                ExternalAssetPropertyValueModel refUri = (ExternalAssetPropertyValueModel)refProvider.DataSource.Uri;

                if (refUri.Composite != null)
                {
                    // Compose final full path
                    return refUri.Composite.Name + "://DomainComponent/" + refUri.PropertyPath + "/[CURRENT]/" + strCurrentBindingPath;
                }
            }
            else if (refProvider.DataSource.Uri is BindingPropertyValueModel)
            {
                // As in GetExternalAssetProperty, a binding URI outside a template context throws.
                if (refProvider.VisualContext is TemplateContext)
                {
                    string strFullVisualContextPath = GetSimpleBindingPath((refProvider.DataSource.Uri as BindingPropertyValueModel).PropertyPath);

                    // Case of master data source binding
                    if (strFullVisualContextPath != null)
                    {
                        // Compose complex path with bindings
                        string strAccumulatedVisualContextPath = strFullVisualContextPath + "/[CURRENT]/" + strCurrentBindingPath;

                        return GetFullVisualContextPath(((TemplateContext)refProvider.VisualContext).DataSource, strAccumulatedVisualContextPath);
                    }
                    else
                    {
                        return null;
                    }
                }

                throw new System.Exception("A collection provider being bound to context must be nested in a master !");
            }
            return null;
        }

        /// <summary>
        /// Returns the part after "DomainComponent/": "DomainComponent/Price" gives "Price", null
        /// or "" gives "", and any other path, including "DomainComponent" without the slash, gives
        /// null. Callers treat null as unresolvable and "" as a valid empty segment.
        /// </summary>
        protected string GetSimpleBindingPath(string strBindingPath)
        {
            if (!String.IsNullOrEmpty(strBindingPath))
            {
                if (strBindingPath.StartsWith("DomainComponent/"))
                {
                    return strBindingPath.Substring("DomainComponent/".Length);
                }
                else
                {
                    return null;
                }
            }
            else
                return "";
        }

        /// <summary>
        /// Coalesces rebuild requests: while one is pending, further calls return at once. The
        /// clear runs in one main-thread invocation and the rebuild is posted from inside it, so it
        /// follows the clear. The pending flag is cleared only at the very end of the rebuild.
        /// </summary>
        protected void RefreshRuntimeInstancesFromModels()
        {
            if (!m_bIsRefreshOnErrorPending)
            {
                m_bIsRefreshOnErrorPending = true;

                IIFWInvokationService refInvokation = ServicesLocator.Resolve<IIFWInvokationService>();
                refInvokation.InvokeOnMainThread(new Action(() =>
                    {
                        // First clear runtime instance on script
                        m_refPresentationService.ClearPresentationRuntimeInstance();

                        ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(new Action(() =>
                            {
                                // Re-creates instances from model
                                m_mapLocalModelToDesignComposite = new Dictionary<CompositeModel, DesignLocalCompositeVM>();
                                m_mapRemoteModelToDesignComposite = new Dictionary<RemoteCompositeModel, DesignRemoteCompositeVM>();

                                m_mapLocalModelToDesignCompositeDefinition = new Dictionary<CompositeModel, DesignLocalCompositeDefinitionVM>();
                                m_mapRemoteModelToDesignCompositeDefinition = new Dictionary<RemoteCompositeModel, DesignRemoteCompositeDefinitionVM>();

                                m_lstCachedCompositeDefinition = new List<DesignCompositeDefinitionVM>();

                                // Generate runtime instance from model
                                m_refPresentationService.GeneratePresentationRuntimeInstance();

                                m_bIsRefreshOnErrorPending = false;
                            }));
                    }));
            }
        }
        #endregion

        #region IDesignCompositeManager implementation
        /// <summary>
        /// Returns the shared local VM for refComposite and adds one reference under
        /// strDesignCompositeReferenceTag, which the caller releases with the same tag. Null input
        /// returns null without touching any map. The VM class follows the model type, and a model
        /// of none of the listed types throws before anything is registered.
        /// </summary>
        public DesignLocalCompositeVM GetDesignComposite(CompositeModel refComposite, string strDesignCompositeReferenceTag)
        {
            if (refComposite != null)
            {
                // Check existing or add a new one
                if (!m_mapLocalModelToDesignComposite.ContainsKey(refComposite))
                {
                    // First, create a new design composite VM which will be added tp map

                    DesignLocalCompositeVM refResult = null;

                    if (refComposite is AssetModel)
                    {
                        refResult = new DesignLocalAssetVM(ServicesLocator);
                    }
                    else if (refComposite is CollectionModel)
                    {
                        refResult = new DesignLocalCollectionVM(ServicesLocator);
                    }
                    else if (refComposite is LayerModel)
                    {
                        refResult = new DesignLocalLayerVM(ServicesLocator);
                    }
                    else if (refComposite is SpaceModel)
                    {
                        refResult = new DesignLocalSpaceVM(ServicesLocator);
                    }
                    else if (refComposite is ExternalAssetModel)
                    {
                        refResult = new DesignLocalExternalAssetVM(ServicesLocator);
                    }
                    else if (refComposite is PresentationModel)
                    {
                        refResult = new DesignLocalPresentationVM(ServicesLocator);
                    }
                    else if (refComposite is ContractModel)
                    {
                        refResult = new DesignLocalSharedContractVM(ServicesLocator);
                    }
                    else
                    {
                        throw new System.Exception("Invalid composite !");
                    }

                    // Register new instance
                    m_mapLocalModelToDesignComposite[refComposite] = refResult;

                    // Then request reference to initialize recursive registration of composites
                    refResult.AddReference(strDesignCompositeReferenceTag);

                    // The entry is registered and referenced before Initialise, so any request for
                    // the same model made during initialisation finds this instance instead of
                    // creating a second one. An Initialise failure is logged and passed to the
                    // error service if registered, but the VM stays registered and is still
                    // returned.
                    try 
                    {
                        // Finish init
                        refResult.Initialise(refComposite);
                    }
                    catch (Exception e)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error initializing composite " + refComposite.Name, e);

                        if (ServicesLocator.HasService<IIFWErrorService>())
                        {
                            ServicesLocator.Resolve<IIFWErrorService>().NotifyError(e);
                        }
                    }

                    // Subscribing only after Initialise means ReferencesCount changes raised
                    // during initialisation do not reach the cleanup handler.
                    refResult.PropertyChanged += new PropertyChangedEventHandler(OnDesignLocalCompositePropertyChanged);

                    return refResult;
                }
                else
                {
                    // Only the count grows for an existing VM: callers with tags "A" and "B" give
                    // a count of 2, and the entry stays until both release.
                    DesignLocalCompositeVM refResult = m_mapLocalModelToDesignComposite[refComposite];

                    // Increment ref count
                    refResult.AddReference(strDesignCompositeReferenceTag);

                    return refResult;
                }
            }

            return null;
        }

        /// <summary>
        /// Remote counterpart: the VM receives the model in its constructor, so there is no
        /// separate Initialise step or error handling; it is referenced and subscribed before being
        /// put in the map. Null returns null.
        /// </summary>
        public DesignRemoteCompositeVM GetDesignComposite(RemoteCompositeModel refComposite, string strDesignCompositeReferenceTag)
        {
            if (refComposite != null)
            {
                // Check existing or add a new one
                if (!m_mapRemoteModelToDesignComposite.ContainsKey(refComposite))
                {
                    // First, create a new design composite VM which will be added tp map
                    DesignRemoteCompositeVM refResult = new DesignRemoteCompositeVM(ServicesLocator, refComposite);

                    // Run init (in this case directly here)
                    refResult.AddReference(strDesignCompositeReferenceTag);
                    refResult.PropertyChanged += new PropertyChangedEventHandler(OnDesignRemoteCompositePropertyChanged);

                    // Register new instance
                    m_mapRemoteModelToDesignComposite[refComposite] = refResult;

                    return refResult;
                }
                else
                {
                    DesignRemoteCompositeVM refResult = m_mapRemoteModelToDesignComposite[refComposite];

                    // Increment ref count
                    refResult.AddReference(strDesignCompositeReferenceTag);

                    return refResult;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the shared definition for a local composite, adding a reference under the given
        /// tag; there is no null check on refComposite. Creating a new definition needs a player
        /// perspective provider and throws otherwise, while an existing one is returned even
        /// without it. With ForceDefinitionsCaching on, a new definition also gets "DCM_FrcC", so
        /// its count starts at 2.
        /// </summary>
        public DesignLocalCompositeDefinitionVM GetDesignCompositeDefinition(CompositeModel refComposite, string strDesignCompositeDefinitionReferenceTag)
        {
            // Check existing or add a new one
            if (!m_mapLocalModelToDesignCompositeDefinition.ContainsKey(refComposite))
            {
                // First, create a new design composite VM which will be added tp map
                DesignLocalCompositeDefinitionVM refResult = null;
                if (m_refPlayerPerspectiveService != null && m_refPlayerPerspectiveService.PlayerPerspectiveProvider != null)
                {
                    if (refComposite is AssetModel)
                    {
                        refResult = new DesignLocalAssetDefinitionVM(ServicesLocator, refComposite as AssetModel);
                    }
                    else if (refComposite is CollectionModel)
                    {
                        refResult = new DesignLocalCollectionDefinitionVM(ServicesLocator, refComposite as CollectionModel);
                    }
                    else if (refComposite is LayerModel)
                    {
                        refResult = new DesignLocalLayerDefinitionVM(ServicesLocator, refComposite as LayerModel);
                    }
                    else if (refComposite is SpaceModel)
                    {
                        refResult = new DesignLocalSpaceDefinitionVM(ServicesLocator, refComposite as SpaceModel);
                    }
                    else if (refComposite is ExternalAssetModel)
                    {
                        refResult = new DesignLocalExternalAssetDefinitionVM(ServicesLocator, refComposite as ExternalAssetModel);
                    }
                    else if (refComposite is PresentationModel)
                    {
                        // Presentation definitions additionally receive the folder layout from the
                        // presentation service.
                        FoldersDefinition refPresentationFolders = ServicesLocator.Resolve<IPresentationService>().PresentationFolders;
                        refResult = new DesignLocalPresentationDefinitionVM(ServicesLocator, refComposite as PresentationModel, refPresentationFolders);
                    }
                    else if (refComposite is ContractModel)
                    {
                        // The contract's Domain picks the class: "EnterpriseAnalytics" gets the
                        // analytics variant, every other value the generic shared-contract
                        // definition.
                        switch ((refComposite as ContractModel).Domain)
                        {
                            case "EnterpriseAnalytics":
                                          refResult = new DesignLocalAnalyticsSharedContractDefinitionVM(ServicesLocator, refComposite as ContractModel);
                                          break;

                            default:
                                          refResult = new DesignLocalSharedContractDefinitionVM(ServicesLocator, refComposite as ContractModel);
                                          break;
                        }
                    }

                    // Attached before AddReference, so the count change from that first reference
                    // already reaches the cleanup handler.
                    refResult.PropertyChanged += new PropertyChangedEventHandler(OnDesignLocalCompositeDefinitionPropertyChanged);

                    // Register new instance
                    m_mapLocalModelToDesignCompositeDefinition[refComposite] = refResult;

                    // Increment ref count
                    refResult.AddReference(strDesignCompositeDefinitionReferenceTag);

                    // If needed, cache it
                    if (ForceDefinitionsCaching)
                    {
                        m_lstCachedCompositeDefinition.Add(refResult);
                        refResult.AddReference("DCM_FrcC");
                    }

                    return refResult;
                }
                else
                {
                    throw new System.Exception("No player perspective defined !");
                }
            }
            else
            {
                DesignLocalCompositeDefinitionVM refResult = m_mapLocalModelToDesignCompositeDefinition[refComposite];

                // Increment ref count
                refResult.AddReference(strDesignCompositeDefinitionReferenceTag);

                return refResult;
            }
        }

        /// <summary>
        /// Remote counterpart, choosing the definition class by pattern matching on the remote
        /// model type; the same perspective requirement, tag referencing and forced-caching rules
        /// apply.
        /// </summary>
        public DesignCompositeDefinitionVM GetDesignCompositeDefinition(RemoteCompositeModel refComposite, string strDesignCompositeDefinitionReferenceTag)
        {
            // Check existing or add a new one
            if (!m_mapRemoteModelToDesignCompositeDefinition.ContainsKey(refComposite))
            {
                // First, create a new design composite VM which will be added tp map
                DesignRemoteCompositeDefinitionVM refResult = null;
                if (m_refPlayerPerspectiveService != null && m_refPlayerPerspectiveService.PlayerPerspectiveProvider != null)
                {
                    switch (refComposite)
                    {
                        case RemoteAssetModel _:
                            refResult = new DesignRemoteAssetDefinitionVM(ServicesLocator, refComposite as RemoteAssetModel);
                            break;

                        case RemoteCollectionModel _:
                            refResult = new DesignRemoteCollectionDefinitionVM(ServicesLocator, refComposite as RemoteCollectionModel);
                            break;

                        case RemoteLayerModel _:
                            refResult = new DesignRemoteLayerDefinitionVM(ServicesLocator, refComposite as RemoteLayerModel);
                            break;

                        case RemoteSpaceModel _:
                            refResult = new DesignRemoteSpaceDefinitionVM(ServicesLocator, refComposite as RemoteSpaceModel);
                            break;

                        case RemotePresentationModel _:
                            refResult = new DesignRemotePresentationDefinitionVM(ServicesLocator, refComposite as RemotePresentationModel);
                            break;
                    }

                    refResult.PropertyChanged += new PropertyChangedEventHandler(OnDesignRemoteCompositeDefinitionPropertyChanged);

                    // Register new instance
                    m_mapRemoteModelToDesignCompositeDefinition[refComposite] = refResult;

                    // Increment ref count
                    refResult.AddReference(strDesignCompositeDefinitionReferenceTag);

                    // If needed, cache it
                    if (ForceDefinitionsCaching)
                    {
                        m_lstCachedCompositeDefinition.Add(refResult);
                        refResult.AddReference("DCM_FrcC");
                    }

                    return refResult;
                }
                else
                {
                    throw new System.Exception("No player perspective defined !");
                }
            }
            else
            {
                DesignRemoteCompositeDefinitionVM refResult = m_mapRemoteModelToDesignCompositeDefinition[refComposite];

                // Increment ref count
                refResult.AddReference(strDesignCompositeDefinitionReferenceTag);

                return refResult;
            }
        }

        /// <summary>
        /// Caches one root tree; a second call throws until UncacheCompositesTree is called with
        /// that root. The tree is cached under forced definition caching, then the root's property
        /// and collection events are followed so later edits update the cache.
        /// </summary>
        public void CacheCompositesTree(CompositeModel refCompositeTreeRoot)
        {
            if (m_refCachedModelsRoot == null)
            {
                ForceDefinitionsCaching = true;

                m_refCachedModelsRoot = refCompositeTreeRoot;
                CacheModelsTree(refCompositeTreeRoot);
                refCompositeTreeRoot.ModelPropertyModified += new ModelPropertyModifiedEventHandler(OnCacheRootPropertyModified);
                refCompositeTreeRoot.ModelCollectionItemAdded += new ModelCollectionItemAddedEventHandler(OnCacheRootCollectionItemAdded);
                refCompositeTreeRoot.ModelCollectionItemRemoved += new ModelCollectionItemRemovedEventHandler(OnCacheRootCollectionItemRemoved);

                ForceDefinitionsCaching = false;
            }
            else
            {
                throw new System.Exception("A model is already cached !");
            }
        }

        /// <summary>
        /// Accepts only the root currently cached and throws for any other model. Handlers are
        /// detached before the tree is uncached, and the root is cleared last so
        /// CacheCompositesTree can run again.
        /// </summary>
        public void UncacheCompositesTree(CompositeModel refCompositeTreeRoot)
        {
            if (refCompositeTreeRoot == m_refCachedModelsRoot)
            {
                refCompositeTreeRoot.ModelPropertyModified -= new ModelPropertyModifiedEventHandler(OnCacheRootPropertyModified);
                refCompositeTreeRoot.ModelCollectionItemAdded -= new ModelCollectionItemAddedEventHandler(OnCacheRootCollectionItemAdded);
                refCompositeTreeRoot.ModelCollectionItemRemoved -= new ModelCollectionItemRemovedEventHandler(OnCacheRootCollectionItemRemoved);
                UncacheModelsTree(refCompositeTreeRoot);
                m_refCachedModelsRoot = null;
            }
            else
            {
                throw new System.Exception("This model isn't cached ! !");
            }
        }

        /// <summary>
        /// Refreshes every tracked local and remote composite VM. When the selection contains any
        /// ActionModel it is cleared first and restored afterwards; otherwise it is left alone.
        /// </summary>
        public void RefreshComposites()
        {
            // Grab selection set (since it will be cleared by refresh for know)
            List<AbstractModel> selection = ServicesLocator.Resolve<ISelectionService>().GetSelectedModels();
            bool bActionOnly = selection.OfType<ActionModel>().Count() > 0;

            // Clear selection if needed
            if (bActionOnly)
            {
                ServicesLocator.Resolve<Contracts.Services.ISelectionService>().UnselectAll(false);
            }

            // Get copies of lists in order to iterate without modifying map at each iteration instance
            List<DesignLocalCompositeVM> localList = m_mapLocalModelToDesignComposite.Values.ToList();
            List<DesignRemoteCompositeVM> remoteList = m_mapRemoteModelToDesignComposite.Values.ToList();

            foreach (DesignLocalCompositeVM refInstance in localList)
            {
                // A VM disposed during an earlier Refresh in this loop can still be in the copy,
                // so disposed ones are skipped.
                if (!refInstance.HasBeenDisposed)
                {
                    refInstance.Refresh();
                }
            }

            foreach (DesignRemoteCompositeVM refInstance in remoteList)
            {
                if (!refInstance.HasBeenDisposed)
                {
                    refInstance.Refresh();
                }
            }

            // Restore selection after refresh
            if (bActionOnly)
            {
                ServicesLocator.Resolve<ISelectionService>().Select(selection);
            }
        }

        /// <summary>
        /// Replaces the pool; passing null makes later GetDesignExternalAssetType calls return
        /// null.
        /// </summary>
        public void SetAvailableCatalogsPool(DesignCatalogsPoolVM refPool)
        {
            m_refAvailableExternalAssetsPool = refPool;
        }

        /// <summary>
        /// Returns null when no pool has been set; otherwise the pool performs the lookup.
        /// </summary>
        public DesignCatalogExternalAssetVM GetDesignExternalAssetType(ExternalAssetModel refExternalAsset)
        {
            if (m_refAvailableExternalAssetsPool != null)
            {
                return m_refAvailableExternalAssetsPool.GetDesignCatalogExternalAssetForModel(refExternalAsset);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Entry point for a visual model inside a template: only binding paths starting with
        /// "DomainComponent" are resolved, so the default "" returns null. The owning external
        /// asset found on the way is discarded. Example: "DomainComponent/Price" continues with
        /// "Price" against the template's data source.
        /// </summary>
        public DesignPropertyDefinitionVM GetExternalAssetProperty(string strReferenceTag, VisualModel refVisualModel, string strBindingPath = "")
        {
            if (refVisualModel != null && refVisualModel.VisualContext != null && refVisualModel.VisualContext is TemplateContext)
            {
                TemplateContext refContext = refVisualModel.VisualContext as TemplateContext;

                if (strBindingPath.StartsWith("DomainComponent"))
                {
                    ExternalAssetModel refRefOwningExternalAsset = null;
                    return GetExternalAssetProperty(strReferenceTag, refContext, out refRefOwningExternalAsset, strBindingPath);
                }
            }

            return null;
        }

        /// <summary>
        /// Simplifies the binding path and starts the walk at the template's data source. With the
        /// default "" the current path is "", so an external asset bound at "Products" is asked for
        /// "DomainComponent/Products/[CURRENT]/"; a path without the "DomainComponent/" prefix
        /// returns null with a null owning asset.
        /// </summary>
        public DesignPropertyDefinitionVM GetExternalAssetProperty(string strReferenceTag, TemplateContext refTemplateContext, out ExternalAssetModel refOwningExternalAsset, string strBindingPath = "")
        {
            string strFullVisualContextPath = GetSimpleBindingPath(strBindingPath);

            // Case of template is bound to something else
            if (strFullVisualContextPath != null)
            {
                return GetExternalAssetProperty(strReferenceTag, refTemplateContext.DataSource, out refOwningExternalAsset, strFullVisualContextPath);
            }
            else
            {
                refOwningExternalAsset = null;
                return null;
            }
        }

        /// <summary>
        /// Returns the full path of a template context's data source, started with an empty current
        /// path, or null for a null or non-template context.
        /// </summary>
        public string GetFullVisualContextPath(VisualContext refVisualContext)
        {
            if (refVisualContext != null && refVisualContext is TemplateContext)
            {
                return GetFullVisualContextPath(((TemplateContext)refVisualContext).DataSource, "");
            }

            return null;
        }

        public string GetContextFullPropertyPath(string strVisualContextPath, string strBindingPath)
        {
            string strSimplePath = GetSimpleBindingPath(strBindingPath);

            // Full context target
            if (strSimplePath != null)
            {
                return strVisualContextPath + strSimplePath;
            }
            // Else try full path handling of what comes maybe from external libs
            else
            {
                return null;
            }
        }
        #endregion 
    }
}
