/*
 * Builds a selector-tree node for a collection visual. Its children come from the collection's
 * Providers list through a synchronized collection, which uses EvaluateItemCreation as a filter,
 * CreateItem as a factory and FinalizeItem to dispose removed children. When Model changes,
 * HandleModelChanged moves the tree-event subscription and rebuilds Items. Modified events for the
 * Visual property of one of this collection's own providers re-synchronize just that provider. The
 * Definition is resolved in the constructor, supplies the icons and holds a reference for as long
 * as it is assigned. HasRelevantChildren is recomputed whenever Model or AttachedObject changes.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.ViewModel.Selector.LocalVisualTarget
{
    public class LocalCollectionTreeItemVM : LocalBranchTreeItemVM
    {
        #region Definition DP
        /// <summary>
        /// Backing field for Definition; assign it only through the property so the "LCTI_Def"
        /// reference and the IconsSetChanged subscription are always added and removed together.
        /// </summary>
        protected DesignCompositeDefinitionVM m_refDefinition;
        public DesignCompositeDefinitionVM Definition
        {
            get
            {
                return m_refDefinition;
            }
            // HandleDefinitionChanged runs before the notifications, so handlers of
            // PropertyChanged and DefinitionChanged already see the new icons and reference state.
            protected set
            {
                var refOldValue = m_refDefinition;
                if (m_refDefinition != value)
                {
                    m_refDefinition = value;
                    HandleDefinitionChanged(refOldValue, m_refDefinition);
                    NotifyPropertyChanged("Definition");
                    RaiseDefinitionChanged(refOldValue, m_refDefinition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignCompositeDefinitionVM> DefinitionChanged;
        /// <summary>
        /// Raised only when there is at least one subscriber; handlers receive both the old and the
        /// new definition.
        /// </summary>
        protected void RaiseDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            if (DefinitionChanged != null)
            {
                DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignCompositeDefinitionVM>(refOldValue, refNewValue));
            }
        }
        #endregion // Definition DP

        #region Items DP
        [IFWRegisterChildrenCollection]
        public IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM> Items
        {
            get
            {
                return m_refItems;
            }
            // Assigning a new value does not dispose the previous collection; HandleModelChanged
            // disposes it before setting null.
            set
            {
                var refOldValue = m_refItems;
                if (m_refItems != value)
                {
                    m_refItems = value;
                    NotifyPropertyChanged("Items");
                    RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }
        protected IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM> m_refItems;
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM>> ItemsChanged;
        protected void RaiseItemsChanged(IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM> refOldValue, IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM> refNewValue)
        {
            if (ItemsChanged != null)
            {
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM>>(refOldValue, refNewValue));
            }
        }
        #endregion // Items DP

        #region HasRelevantChildren DP
        public bool HasRelevantChildren
        {
            get
            {
                return m_refHasRelevantChildren;
            }
            set
            {
                if (m_refHasRelevantChildren != value)
                {
                    m_refHasRelevantChildren = value;
                    NotifyPropertyChanged("HasRelevantChildren");
                }
            }
        }
        /// <summary>
        /// Starts true and is replaced by IdentifyRelevantCollectionTree each time Model or
        /// AttachedObject changes.
        /// </summary>
        protected bool m_refHasRelevantChildren = true;
        #endregion HasRelevantChildren DP

        #region Construction & Destruction
        public LocalCollectionTreeItemVM(CollectionModel refCollectionModel, CompositeModel refAttachedObject, IIFWServicesLocator refServiceLocator, SelectorTreeTypes eTreeType)
            : base(refCollectionModel, refAttachedObject, refServiceLocator, eTreeType)
        {
            // Setting Definition adds the "LCTI_Def" reference in HandleDefinitionChanged. The
            // "LoCoTrIt_Ctor" reference taken by the lookup is released only afterwards, so the
            // definition is never left without a reference from this node in between.
            Definition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refCollectionModel, "LoCoTrIt_Ctor");
            if (Definition != null)
                Definition.RemoveReference("LoCoTrIt_Ctor");
        }
        #endregion // Construction & Destruction

        #region Management of update of the visual direct children
        /// <summary>
        /// The tree event can also come from nested models. Only a
        /// VisualCollectionItemProviderModel that is directly in this collection's Providers and
        /// whose Visual property changed triggers a re-synchronization of that single provider.
        /// That lets EvaluateItemCreation and CreateItem react to the new Visual, for example
        /// dropping the child when Visual becomes null.
        /// </summary>
        protected void OnModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            if (refArgs.OriginalSource is VisualCollectionItemProviderModel &&
                (Model as CollectionModel).Providers.Contains(refArgs.OriginalSource as VisualCollectionItemProviderModel) &&
                refArgs.PropertyName == "Visual")
            {
                Items.UpdateItemSynchronisation(refArgs.OriginalSource as VisualCollectionItemProviderModel);
            }
        }
        #endregion // Management of update of the visual direct children

        #region Definition DP helpers
        /// <summary>
        /// Releases the old definition by unsubscribing and removing "LCTI_Def", then references
        /// and subscribes the new one. UpdateIcons runs even when the new value is null, but in
        /// that case it leaves the current icons unchanged.
        /// </summary>
        protected virtual void HandleDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.IconsSetChanged -= OnDefinitionIconsSetChanged;
                refOldValue.RemoveReference("LCTI_Def");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("LCTI_Def");
                refNewValue.IconsSetChanged += OnDefinitionIconsSetChanged;
            }
            UpdateIcons();
        }
        #endregion // Definition DP helpers

        #region Model DP helpers
        /// <summary>
        /// Teardown of the old model happens before the base handler and setup after it. The new
        /// Items collection is built from Model, which must already be the new value at that point.
        /// </summary>
        protected override void HandleModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveTreeEventHandler(AbstractModel.ModelPropertyModifiedTreeEvent, new ModelPropertyModifiedEventHandler(OnModelPropertyModified));
                if (Items != null)
                {
                    Items.Dispose();
                    Items = null;
                }
            }

            base.HandleModelChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.AddTreeEventHandler(AbstractModel.ModelPropertyModifiedTreeEvent, new ModelPropertyModifiedEventHandler(OnModelPropertyModified));
                // The synchronized collection follows Model's "Providers" property. Each provider
                // passing EvaluateItemCreation becomes a child through CreateItem, and each
                // removed child goes through FinalizeItem.
                Items = new IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM>(Model, "Providers", EvaluateItemCreation, CreateItem, FinalizeItem);
            }
            // Also runs when the new model is null, which makes HasRelevantChildren false.
            HasRelevantChildren = IdentifyRelevantCollectionTree(Model as CollectionModel, AttachedObject);
        }
        #endregion // Model DP helpers

        #region AttachedObject DP helpers
        protected override void HandleAttachedObjectChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            base.HandleAttachedObjectChanged(refOldValue, refNewValue);
            HasRelevantChildren = IdentifyRelevantCollectionTree(Model as CollectionModel, AttachedObject);
        }
        #endregion // AttachedObject DP helpers

        #region Icons DP helpers
        protected void OnDefinitionIconsSetChanged(object sender, IFWPropertyChangedEventArgs<IconsSetDefinition> args)
        {
            UpdateIcons();
        }

        /// <summary>
        /// If there is no definition or no icons set, Icon and IconOver keep whatever values they
        /// had before.
        /// </summary>
        protected void UpdateIcons()
        {
            if (Definition != null && Definition.IconsSet != null)
            {
                Icon = Definition.IconsSet.SmallIcon;
                IconOver = Definition.IconsSet.SmallIconOver;
            }
        }
        #endregion // Icons DP helpers

        #region HasRelevantChildren DP helpers
        /// <summary>
        /// Returns false when either argument is null. Returns true as soon as the collection has
        /// at least one visual provider. Otherwise it returns true only when the attached object is
        /// a visual in a TemplateContext and some data source provider's Master.Data is that
        /// template's RootVisual. Example: with no visual providers, two data source providers and
        /// the root matching the second one's master data, the loop returns true on the second
        /// iteration.
        /// </summary>
        private bool IdentifyRelevantCollectionTree(CollectionModel refCollectionModel, CompositeModel refAttachedObject)
        {
            if (refCollectionModel == null || refAttachedObject == null)
                return false;

            if (refCollectionModel.Providers != null)
            {
                if(refCollectionModel.Providers.OfType<VisualCollectionItemProviderModel>() != null &&
                   refCollectionModel.Providers.OfType<VisualCollectionItemProviderModel>().Count() > 0)
                    return true;

                if (refCollectionModel.Providers.OfType<DataSourceCollectionItemProviderModel>() != null &&
                    refCollectionModel.Providers.OfType<DataSourceCollectionItemProviderModel>().Count() > 0 &&
                        refAttachedObject is VisualModel &&
                        (refAttachedObject as VisualModel).VisualContext is TemplateContext)
                {
                    var refTplContext = (refAttachedObject as VisualModel).VisualContext as TemplateContext;
                    VisualModel refRootVisual = refTplContext.RootVisual;

                    if (refRootVisual != null)
                    {
                        foreach (DataSourceCollectionItemProviderModel refProvider in refCollectionModel.Providers.OfType<DataSourceCollectionItemProviderModel>())
                        {
                            if (refProvider != null && refProvider.Master != null && refProvider.Master.Data == refRootVisual)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion // HasRelevantChildren DP helpers

        #region Items DP helpers
        /// <summary>
        /// Decides which providers get a child node. A visual provider with a null Visual is always
        /// rejected. When the attached object is in a template context that is also Model's
        /// context, only visual providers with a Visual pass. When the contexts differ, providers
        /// in a PresentationContext pass, and any others pass only if they are tree ancestors of
        /// the attached object. Without a template context, only visual providers with a Visual
        /// pass.
        /// </summary>
        protected bool EvaluateItemCreation(CollectionItemProviderModel refProviderModel)
        {
            if (refProviderModel != null)
            {
                //It is usefull to filter out the remove CollectionItemProviderModel (i.e. an already deleted provider).
                if (refProviderModel is VisualCollectionItemProviderModel && (refProviderModel as VisualCollectionItemProviderModel).Visual == null)
                    return false;

                if (AttachedObject != null && AttachedObject is VisualModel && (AttachedObject as VisualModel).VisualContext is TemplateContext)
                {
                    TemplateContext refTplContext = (AttachedObject as VisualModel).VisualContext as TemplateContext;
                    if ((Model as VisualModel).VisualContext == refTplContext)
                    {
                        if (refProviderModel is VisualCollectionItemProviderModel)
                            return !((refProviderModel as VisualCollectionItemProviderModel).Visual == null);
                    }
                    else
                    {
                        if (refProviderModel.VisualContext is PresentationContext)
                            return true;
                        return refProviderModel.IsTreeAncestorOf(AttachedObject);
                    }
                }
                else
                {
                    if (refProviderModel is VisualCollectionItemProviderModel)
                        return !((refProviderModel as VisualCollectionItemProviderModel).Visual == null);
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a provider to its node type. A collection visual recurses into another
        /// LocalCollectionTreeItemVM, an asset visual becomes a LocalAssetTreeItemVM and a data
        /// source provider becomes a LocalDataSourceTreeItemVM, all sharing this node's
        /// AttachedObject, locator and tree type. Any other accepted provider makes it throw.
        /// </summary>
        protected LocalTreeItemVM CreateItem(CollectionItemProviderModel refProviderModel)
        {
            if (refProviderModel is VisualCollectionItemProviderModel && (refProviderModel as VisualCollectionItemProviderModel).Visual != null)
            {
                ContainableVisualModel refTarget = (refProviderModel as VisualCollectionItemProviderModel).Visual;
                if (refTarget is CollectionModel)
                    return new LocalCollectionTreeItemVM(refTarget as CollectionModel, AttachedObject, ServicesLocator, m_eTreeType);
                if (refTarget is AssetModel)
                    return new LocalAssetTreeItemVM(refTarget as AssetModel, AttachedObject, ServicesLocator, m_eTreeType);
            }
            else if (refProviderModel is DataSourceCollectionItemProviderModel)
                return new LocalDataSourceTreeItemVM(refProviderModel as DataSourceCollectionItemProviderModel, AttachedObject, ServicesLocator, m_eTreeType);
            throw new Exception("Unexcepted visual type !");
        }

        /// <summary>
        /// Called by the synchronized collection for each child it removes, so every child node is
        /// disposed when it leaves the tree.
        /// </summary>
        protected void FinalizeItem(LocalTreeItemVM refTreeItemVM)
        {
            refTreeItemVM.Dispose();
        }
        #endregion // Items DP helpers

        #region Runtime behaviors implementation
        /// <summary>
        /// Forwards the refresh to each child that is itself a branch; leaf children are skipped.
        /// </summary>
        public override void RefreshBranchContentIsExpanded()
        {
            base.RefreshBranchContentIsExpanded();
            if (Items != null)
                foreach (LocalBranchTreeItemVM refItem in Items.OfType<LocalBranchTreeItemVM>())
                {
                    refItem.RefreshBranchContentIsExpanded();
                }
        }
        #endregion

        #region Command implementations
        /// <summary>
        /// A collection in a PresentationContext is always selectable. Otherwise it is selectable
        /// only when the attached object is a visual sharing the collection's exact visual context.
        /// A non-collection Model is never selectable.
        /// </summary>
        protected override bool CanExecuteSelect(object objParameter)
        {
            CollectionModel refModel = Model as CollectionModel;
            if (refModel == null)
                return false;

            VisualContext refModelContext = refModel.VisualContext;

            if (refModelContext is PresentationContext)
                return true;

            return AttachedObject != null &&
                    AttachedObject is VisualModel &&
                    (AttachedObject as VisualModel).VisualContext == refModelContext;
        }
        #endregion // Command implementations

        #region Disposition
        /// <summary>
        /// Clearing Definition after the base disposal releases the "LCTI_Def" reference and
        /// unsubscribes from icon changes.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Definition = null;
        }
        #endregion
    }
}
