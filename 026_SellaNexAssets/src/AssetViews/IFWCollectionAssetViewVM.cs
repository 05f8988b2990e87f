namespace SellaNex.Assets.AssetViews
{
    using SellaNex.Assets.Assets;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Containers;
    using SellaNex.Assets.Containers.Families;
    using SellaNex.Assets.Contracts;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.Assets.Infos;
    using SellaNex.Assets.Services;
    using SellaNex.Assets.Templates;
    using SellaNex.Assets.Templates.Asset;
    using SellaNex.Assets.Templates.Asset.Actions;
    using SellaNex.Assets.Visuals;
    using SellaNex.Attributes;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.SystemCore;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Base class to implement for any type of item control for AssetCollectionVM.
    /// This interface provide an entry point for the DomainComponent associated to this item
    /// </summary>
    /// <typeparam name="T">The type of the IIFWInteractionContract wrapped</typeparam>
    [Obsolete()]
    public abstract class IFWCollectionAssetViewVM<T, U> : IFWAssetViewVM<T>, IIFWCollectionAssetViewVM
        where T : class, IIFWContractsCollection
        where U : IIFWContainerFamily
    {
        #region FIELDS

        /// <summary>
        /// Null until both relevant templates and a domain component exist. This view model
        /// disposes it before replacing it with null, in UpdateContainerInterfaces,
        /// HandleDomainComponentChanged and Dispose.
        /// </summary>
        protected IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM> m_refContainerInterfaces;

        protected string m_refChildrenVisual = string.Empty;
        protected string m_refChildrenStyle = string.Empty;
        /// <summary>
        /// Unlike the other three strings it starts as null, but String.IsNullOrEmpty treats null
        /// and empty alike, so no container variation action is added either way.
        /// </summary>
        protected string m_refContainerVariation;
        protected string m_refContainerStyle = string.Empty;

        /// <summary>
        /// Templates assigned from outside; HandleAssetTemplatesChanged adds a reference to each
        /// new value and removes one from the value it replaces.
        /// </summary>
        protected IFWTemplatesCollection m_refTemplates;

        /// <summary>
        /// Passed to every ApplyTemplatesOnVisual call; while it is null,
        /// PrepareContainerForChildDomainComponent returns null, so no child gets a container.
        /// </summary>
        protected IFWTemplateContext m_refAssetTemplateContext;
        /// <summary>
        /// The asset templates actually applied to children: either Templates itself or a default
        /// collection built from the four strings. It is null while there is no services locator,
        /// and UpdateContainerInterfaces then drops the collection.
        /// </summary>
        protected IFWTemplatesCollection m_refRelevantAssetTemplates;
        /// <summary>
        /// Templates inherited through AddChildTemplates, created on first use. They are applied to
        /// each new asset before m_refRelevantAssetTemplates.
        /// </summary>
        protected IFWTemplatesCollection m_refVisualTemplates;
        /// <summary>
        /// Starts true; HandleServicesLocatorChanged overwrites it with the runtime service's
        /// ShowLoadingIndicator when the new locator offers that service.
        /// </summary>
        protected bool m_bLoadItemsBeforeShow = true;
        #endregion

        #region INTERFACE PROPERTIES

        /// <summary>
        /// Get or set the synchronized collection containing the child IFWAssetVM. This collection is filtered and mapped 
        /// based on the DomainComponent/IFWContractsCollection relation and the associated templates. This one can be null
        /// while DomainComponent/IFWContractsCollection set if there no template applicable
        /// </summary>
        [Browsable(false)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM> ContainerInterfaces
        {
            get
            {
                return m_refContainerInterfaces;
            }
            set
            {
                // The old value is captured so that the event and the hook receive both values.
                // Assigning the same reference does nothing. The setter does not dispose the old
                // collection, so callers dispose it before assigning null.
                IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM> refOldValue = m_refContainerInterfaces;
                if (m_refContainerInterfaces != value)
                {
                    m_refContainerInterfaces = value;
                    NotifyPropertyChanged("ContainerInterfaces");
                    RaiseContainerInterfacesChanged(refOldValue, m_refContainerInterfaces);
                    HandleContainerInterfacesChanged(refOldValue, m_refContainerInterfaces);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM>> ContainerInterfacesChanged;
        /// <summary>
        /// Raises the typed change event only when it has subscribers. The other Raise methods
        /// below follow the same pattern.
        /// </summary>
        protected void RaiseContainerInterfacesChanged(IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM> refOldValue, IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM> refNewValue)
        {
            if (ContainerInterfacesChanged != null)
            {
                ContainerInterfacesChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Derived-class hook. It runs after ContainerInterfacesChanged has fired, whereas the
        /// string and template setters call their hooks before notifying.
        /// </summary>
        protected virtual void HandleContainerInterfacesChanged(IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM> refOldValue, IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM> refNewValue)
        {
            // Nothing to do by default
        }

        [IFWComposer(Description = "Visual of children", DisplayedName = "ChildrenVisual", Category = "Collection", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty()]
        public string ChildrenVisual
        {
            get
            {
                return m_refChildrenVisual;
            }
            set
            {
                string refOldValue = m_refChildrenVisual;
                // Strings compare by value, so assigning "Card" twice rebuilds only once. The hook
                // runs first, so templates and container interfaces are already rebuilt when
                // NotifyPropertyChanged and the event reach listeners.
                if (m_refChildrenVisual != value)
                {
                    m_refChildrenVisual = value;
                	HandleChildrenVisualChanged (refOldValue, m_refChildrenVisual);
                    NotifyPropertyChanged("ChildrenVisual");
                    RaiseChildrenVisualChanged(refOldValue, m_refChildrenVisual);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ChildrenVisualChanged;
        protected void RaiseChildrenVisualChanged(string refOldValue, string refNewValue)
        {
            if (ChildrenVisualChanged != null)
            {
                ChildrenVisualChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        [IFWViewModelInterfaceProperty()]
        [IFWComposer(Description = "Style of children", DisplayedName = "ChildrenStyle", Category = "Collection", IsBrowsable = false)]
        public string ChildrenStyle
        {
            get
            {
                return m_refChildrenStyle;
            }
            set
            {
                string refOldValue = m_refChildrenStyle;
                // Same order as ChildrenVisual: rebuild through the hook, then notify, then raise
                // the typed event.
                if (m_refChildrenStyle != value)
                {
                    m_refChildrenStyle = value;
                	HandleChildrenStyleChanged (refOldValue, m_refChildrenStyle);
                    NotifyPropertyChanged("ChildrenStyle");
                    RaiseChildrenStyleChanged(refOldValue, m_refChildrenStyle);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ChildrenStyleChanged;
        protected void RaiseChildrenStyleChanged(string refOldValue, string refNewValue)
        {
            if (ChildrenStyleChanged != null)
            {
                ChildrenStyleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        [IFWViewModelInterfaceProperty()]
        [IFWComposer(Description = "Variation of children container", DisplayedName = "ContainerVariation", Category = "Collection", IsBrowsable = false)]
        public string ContainerVariation
        {
            get
            {
                return m_refContainerVariation;
            }
            set
            {
                string refOldValue = m_refContainerVariation;
                // A change from null to empty counts as a change and triggers a rebuild, although
                // both values add no action.
                if (m_refContainerVariation != value)
                {
                    m_refContainerVariation = value;
                    HandleContainerVariationChanged(refOldValue, m_refContainerVariation);
                    NotifyPropertyChanged("ContainerVariation");
                    RaiseContainerVariationChanged(refOldValue, m_refContainerVariation);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ContainerVariationChanged;
        protected void RaiseContainerVariationChanged(string refOldValue, string refNewValue)
        {
            if (ContainerVariationChanged != null)
            {
                ContainerVariationChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        [IFWViewModelInterfaceProperty()]
        [IFWComposer(Description = "Style of children container", DisplayedName = "ContainerStyle", Category = "Collection", IsBrowsable = false)]
        public string ContainerStyle
        {
            get
            {
                return m_refContainerStyle;
            }
            set
            {
                string refOldValue = m_refContainerStyle;
                // Same order as the other appearance strings: hook, then notification, then the
                // typed event.
                if (m_refContainerStyle != value)
                {
                    m_refContainerStyle = value;
                	HandleContainerStyleChanged (refOldValue, m_refContainerStyle);
                    NotifyPropertyChanged("ContainerStyle");
                    RaiseContainerStyleChanged(refOldValue, m_refContainerStyle);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ContainerStyleChanged;
        protected void RaiseContainerStyleChanged(string refOldValue, string refNewValue)
        {
            if (ContainerStyleChanged != null)
            {
                ContainerStyleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        [IFWViewModelInterfaceProperty()]
        [IFWComposer(Description = "Templates for children", DisplayedName = "Templates", Category = "Collection", IsBrowsable = false)]
        public IFWTemplatesCollection Templates
        {
            get
            {
                return m_refTemplates;
            }
            set
            {
                IFWTemplatesCollection refOldValue= m_refTemplates;
                // The hook moves the reference count and the services locator from the old
                // collection to the new one before any listener hears of the change.
                if (m_refTemplates != value)
                {
                    m_refTemplates = value;
                	HandleAssetTemplatesChanged (refOldValue,m_refTemplates);
                    NotifyPropertyChanged("Templates");
                    RaiseAssetTemplatesChanged(refOldValue, m_refTemplates);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWTemplatesCollection> AssetTemplatesChanged;
        protected void RaiseAssetTemplatesChanged(IFWTemplatesCollection refOldValue, IFWTemplatesCollection refNewValue)
        {
            if (AssetTemplatesChanged != null)
            {
                AssetTemplatesChanged(this, new IFWPropertyChangedEventArgs<IFWTemplatesCollection>(refOldValue, refNewValue));
            }
        }

        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Load items before show", IsBrowsable = true, Category = "Collection behavior")]
        public bool LoadItemsBeforeShow
        {
            get
            {
                return m_bLoadItemsBeforeShow;
            }
            set
            {
                bool refOldValue = m_bLoadItemsBeforeShow;
                // There is no Handle hook here, so changing this flag triggers no rebuild in this
                // class.
                if (m_bLoadItemsBeforeShow != value)
                {
                    m_bLoadItemsBeforeShow = value;
                    NotifyPropertyChanged("LoadItemsBeforeShow");
                    RaiseLoadItemsBeforeShowChanged(refOldValue, m_bLoadItemsBeforeShow);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> LoadItemsBeforeShowChanged;
        protected void RaiseLoadItemsBeforeShowChanged(bool refOldValue, bool refNewValue)
        {
            if (LoadItemsBeforeShowChanged != null)
            {
                LoadItemsBeforeShowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        [IFWComposer(Category = "Snapshot", DisplayedName = "Snapshot is taken", Description = "Raised when a snapshot is taken",IsBrowsable = false)]    
        [IFWViewModelInterfaceEvent(Description = "a snapshot is taken")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = SellaNex.MVVM.ViewModel.TreeViewModel.IFWRoutingMode.Bubbling)]
        public override event IFWSnapshotTakenTreeEventHandler SnapshotTaken
        {
            // Handlers are stored through tree-event registration keyed on SNAPSHOT_TAKEN rather
            // than in a delegate field, and the attribute declares bubbling routing.
            add
            {
                AddTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value);
            }

            remove
            {
                RemoveTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value);
            }
        }
        #endregion

        #region CONSTRUCTOR

        public IFWCollectionAssetViewVM()
        {
            // Snapshots are disabled by default for collection views.
            IsSnapshotEnabled = false;
        }
        #endregion

        #region METHODS

        protected override void HandleDomainComponentChanged(T refOldValue, T refNewValue)
        {
            base.HandleDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                if (refNewValue is IIFWContractsCollection == false)
                {
                    throw new Exception("An IFWCollectionRenderer can only be associated with an IIFWDomainsComponentCollection !");
                }
            }

            // Clean up former interfaces collection
            if (refOldValue != null)
            {                    
                // The collection is bound to the old domain component, so it is disposed and
                // cleared; UpdateContainerInterfaces below then builds a new one instead of
                // resynchronizing the old one.
                if (ContainerInterfaces != null)
                {
                    ContainerInterfaces.Dispose();
                    ContainerInterfaces = null;
                }
            }

            if (refNewValue != null)
            {
                // Creation succeeds only when m_refRelevantAssetTemplates already exists, which
                // needs a services locator. Otherwise the collection appears later, when
                // UpdateRelevantAssetTemplates runs.
                UpdateContainerInterfaces();
            }
        }

        protected virtual void HandleChildrenVisualChanged(string refOldValue, string refNewValue)
        {
            // The four string hooks rebuild the default templates. When Templates is assigned the
            // strings are not read, but the rebuild and resynchronization still happen.
            UpdateRelevantAssetTemplates();
        }

        protected virtual void HandleChildrenStyleChanged(string refOldValue, string refNewValue)
        {
            UpdateRelevantAssetTemplates();
        }

        protected virtual void HandleContainerVariationChanged(string refOldValue, string refNewValue)
        {
            UpdateRelevantAssetTemplates();
        }

        protected virtual void HandleContainerStyleChanged(string refOldValue, string refNewValue)
        {
            UpdateRelevantAssetTemplates();
        }

        protected virtual void HandleAssetTemplatesChanged(IFWTemplatesCollection refOldValue, IFWTemplatesCollection refNewValue)
        {
            // Either side may be null. The outgoing collection loses its locator and one
            // reference, the incoming one gains both, and then the relevant templates are rebuilt.
            if (refOldValue != null)
            {
                refOldValue.ServicesLocator = null;
                refOldValue.RemoveReference();
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference();
                refNewValue.ServicesLocator = this.ServicesLocator;
            }
            UpdateRelevantAssetTemplates();
        }

        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            base.HandleServicesLocatorChanged(refOldValue, refNewValue);
            // A null locator leaves LoadItemsBeforeShow unchanged, as does a locator without
            // IIFWRuntimeService. The rebuild below runs in every case; with a null locator it
            // clears the templates and context and disposes the collection.
            if (refNewValue != null)
            {
                 if (refNewValue.HasServiceForInterface<IIFWRuntimeService>())
                 {
                     var runtimeService = refNewValue.Resolve<IIFWRuntimeService>();
                     if (runtimeService.ShowLoadingIndicator)
                     {
                         LoadItemsBeforeShow = true;
                     }
                     else
                     {
                         LoadItemsBeforeShow = false;
                     }
                 }
            }

            // Update relevant templates
            UpdateRelevantAssetTemplates();
        }

        protected void UpdateContainerInterfaces()
        {
            // There are three outcomes: resynchronize the existing collection, create one over the
            // domain component's "Items" member with this class's three callbacks, or dispose and
            // clear it when templates or the domain component are missing.
            if (m_refRelevantAssetTemplates != null && DomainComponent != null)
            {
                if (ContainerInterfaces != null)
                {
                    ContainerInterfaces.UpdateItemsSynchronisation();
                }
                else
                {
                    ContainerInterfaces = new IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM>(DomainComponent, "Items",
                                                                                                        EvaluateContainerForNestedDomainComponent,
                                                                                                        CreateContainerForNestedDomainComponent,
                                                                                                        FinalizeRemoveContainerInterface
                                                                                                    );
                }
            }
            else
            {
                if (ContainerInterfaces != null)
                {
                    ContainerInterfaces.Dispose();
                    ContainerInterfaces = null;
                }
            }
        }

        protected void UpdateRelevantAssetTemplates()
        {
            // Example: Templates is null, ChildrenVisual is "Card", ChildrenStyle is "",
            // ContainerVariation is null and ContainerStyle is "Dark". The result is one
            // IFWAssetTemplate with a set-view action for "Card" followed by a set-container-style
            // action for "Dark".
            if (ServicesLocator != null)
            {
                // Update relevant templates ==> NEW TEMPLATES SYSTEM
                if (Templates != null)
                {
                    // An assigned Templates collection takes precedence, and the four strings are
                    // ignored.
                    Templates.ServicesLocator = ServicesLocator;
                    m_refRelevantAssetTemplates = Templates;
                }
                else // Update m_refRelevantTemplates with default templates for assets (IFWAssetTemplate + specifications applied on it)
                {
                    // A fresh default collection is built on every call, and the previous one is
                    // simply replaced.
                    m_refRelevantAssetTemplates = new IFWTemplatesCollection();
                    m_refRelevantAssetTemplates.ServicesLocator = ServicesLocator;

                    var assetTemplate = new IFWAssetTemplate();
                    m_refRelevantAssetTemplates.AddTemplate(assetTemplate);

                    if (!String.IsNullOrEmpty(ChildrenVisual))
                    {
                        var templateSetViewAction = new IFWAssetTemplateSetViewAction();
                        templateSetViewAction.AwaitedViewName = ChildrenVisual;
                        assetTemplate.Actions.Add(templateSetViewAction);
                    }

                    if (!String.IsNullOrEmpty(ChildrenStyle))
                    {
                        var templateSetStyleAction = new IFWAssetTemplateSetStyleAction();
                        templateSetStyleAction.AwaitedStyleName = ChildrenStyle;
                        assetTemplate.Actions.Add(templateSetStyleAction);
                    }

                    if (!String.IsNullOrEmpty(ContainerVariation))
                    {
                        var templateSetContainerVariation = new IFWAssetTemplateSetContainerVariationAction();
                        templateSetContainerVariation.AwaitedContainerVariationName = ContainerVariation;
                        assetTemplate.Actions.Add(templateSetContainerVariation);
                    }

                    if (!String.IsNullOrEmpty(ContainerStyle))
                    {
                        var templateSetContainerStyle = new IFWAssetTemplateSetContainerStyleAction();
                        templateSetContainerStyle.AwaitedContainerStyleName = ContainerStyle;
                        assetTemplate.Actions.Add(templateSetContainerStyle);
                    }
                }

                // If the library resolves to null, the template context keeps whatever value it
                // held before this call.
                var containersLibrary = ServicesLocator.Resolve<IIFWContainersLibrary>();

                if (containersLibrary != null)
                {
                    // Get a new template context
                    m_refAssetTemplateContext = new IFWTemplateContext() { NeedToRecreateContainer = true };

                    // Retrieve general information for current container family
                    m_refAssetTemplateContext.ContainerFamilyInfos = containersLibrary.GetContainerFamilyInfos(typeof(U));
                }
            }
            else
            {
                // Clean m_refRelevantTemplates
                m_refRelevantAssetTemplates = null;
                // Without a locator nothing can be resolved, so templates and context are cleared,
                // and UpdateContainerInterfaces below then disposes the collection.
                m_refAssetTemplateContext = null;
                m_refAssetTemplateContext = null;
            }
            // Update container interfaces
            UpdateContainerInterfaces();
        }

        #region FILTERING HANDLING

        protected virtual bool EvaluateContainerForNestedDomainComponent(IIFWContract refDomainComponent)
        {
            // Accepts every contract; derived classes override this to filter which ones get a
            // container.
            return true;
        }

        protected virtual IFWContainerVM CreateContainerForNestedDomainComponent(IIFWContract refDomainComponent)
        {
            // Only IFWDomainComponentVM contracts get a container; any other contract maps to
            // null.
            if (refDomainComponent is IFWDomainComponentVM)
            {
                var domainComponent = (refDomainComponent as IFWDomainComponentVM);

                IFWContainerVM newContainerForChild = PrepareContainerForChildDomainComponent(domainComponent);

                if (newContainerForChild != null)
                {
                    // These references pair with the two RemoveReference calls in
                    // FinalizeRemoveContainerInterface; changing one side without the other
                    // unbalances the counts.
                    newContainerForChild.AddReference();
                    newContainerForChild.Visual.AddReference();
                }

                // The hook is called even when preparation returned null, so overrides must accept
                // null.
                HandleContainerCreated(newContainerForChild); // Handle created container (could be null)

                return newContainerForChild;
            }
            return null;
        }

        protected virtual void FinalizeRemoveContainerInterface(IFWContainerVM refContainerInterface)
        {
            // Undoes CreateContainerForNestedDomainComponent in reverse: the hook runs first, then
            // the visual's reference and finally the container's reference are released.
            HandleContainerRemoved(refContainerInterface);

            // Release the related visual ref
            if (refContainerInterface.Visual != null)
            {
                refContainerInterface.Visual.RemoveReference();
            }
            refContainerInterface.RemoveReference();
        }

        protected virtual void HandleContainerCreated(IFWContainerVM refContainerInterface)
        {
        }

        protected virtual void HandleContainerRemoved(IFWContainerVM refContainerInterface)
        {
        }

        #endregion

        #region CONTAINER HANDLING

        protected virtual IFWContainerVM PrepareContainerForChildDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            // Returns null unless at least one template set and a template context exist.
            if (m_refRelevantAssetTemplates != null || m_refVisualTemplates != null)
            {
                if (m_refRelevantAssetTemplates != null || m_refVisualTemplates != null)
                {
                    if (m_refAssetTemplateContext != null)
                    {
                        // Create new Asset and set datacontext on it
                        IFWAssetVM lRefNewAsset = new IFWAssetVM(ServicesLocator);
                        // The asset serves only as the target the templates act on; only its
                        // ContainerInterface is returned, and the asset itself is not kept here.
                        lRefNewAsset.DomainComponent = refDomainComponent;

                        if (m_refAssetTemplateContext.ContainerFamilyInfos != null)
                        {
                            var containersLibrary = ServicesLocator.Resolve<IIFWContainersLibrary>();

                            // Retrieve a default container interface infos for it
                            var lRefContainerInterfaceInfos = containersLibrary.GetContainerInterfaceInfos(m_refAssetTemplateContext.ContainerFamilyInfos, null, false);

                            if (lRefContainerInterfaceInfos != null)
                            {
                                // Create new container interface from retrived definition
                                IFWContainerVM lRefContainerInterface = containersLibrary.CreateContainerInterface(lRefContainerInterfaceInfos);

                                // And set it on the asset
                                lRefNewAsset.ContainerInterface = lRefContainerInterface;
                            }
                        }

                        // Apply Asset and Visual templates on it

                        if (m_refVisualTemplates != null)
                        {
                            // Inherited visual templates go first, so the collection's own asset
                            // templates act on the asset after them.
                            m_refVisualTemplates.ApplyTemplatesOnVisual(lRefNewAsset, m_refAssetTemplateContext);
                        }

                        if (m_refRelevantAssetTemplates != null)
                        {
                            m_refRelevantAssetTemplates.ApplyTemplatesOnVisual(lRefNewAsset, m_refAssetTemplateContext);
                        }

                        // Result of all IIFWsAssetTemplate operation is set on lRefNewContainer
                        return lRefNewAsset.ContainerInterface;
                    }
                }
            }
            return null;
        }
        #endregion         

        public override void Dispose()
        {
            // Release ContainerInterface collection
            if (ContainerInterfaces != null)
            {
                // The collection is disposed before base.Dispose; assigning null through the
                // setter also raises ContainerInterfacesChanged with a null new value.
                ContainerInterfaces.Dispose();
                ContainerInterfaces = null;
            }
            // Then calling base.Dispose()
            base.Dispose();
        }

        #region IIFWCollectionAssetViewVM METHODS

        public void AddChildTemplates(IFWTemplatesCollection templates)
        {
            if (m_refVisualTemplates == null)
            {
                // Created lazily with the locator current at this moment;
                // HandleServicesLocatorChanged does not touch this collection.
                m_refVisualTemplates = new IFWTemplatesCollection();
                m_refVisualTemplates.ServicesLocator = this.ServicesLocator;
            }

            m_refVisualTemplates.InheritTemplates(templates);
            // This resynchronizes an existing collection, but creating one still needs
            // m_refRelevantAssetTemplates, so inherited templates alone produce no containers.
            UpdateContainerInterfaces();
        }
        public void RemoveChildTemplates(IFWTemplatesCollection templates)
        {
            // Unlike AddChildTemplates, this does not resynchronize, so existing containers keep
            // what was applied; only containers created later are affected.
            if (m_refVisualTemplates != null)
            {
                m_refVisualTemplates.RemoveTemplates(templates);
            }
        }
        public void RemoveChildTemplate(Templates.Generic.IFWTemplate template)
        {
            // Same as RemoveChildTemplates but for one template; nothing is resynchronized.
            if (m_refVisualTemplates != null)
            {
                m_refVisualTemplates.RemoveTemplate(template);
            }
        }

        #endregion

        #region SNAPSHOT METHODS
        /// <summary>
        /// Take a snapshot
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        [IFWComposer(Category = "Snapshot", SubCategory = " ", Family = " ", DisplayedName = "TakeSnapshot", Description = "Take a snapshot", IsBrowsable = false)]
        public override void TakeSnapshot()
        {
            // Forwards to the base; the attributes on this override expose it under the Snapshot
            // category.
            base.TakeSnapshot();
        }       

        #endregion

        #endregion
    }
}
