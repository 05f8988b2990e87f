/*
 * Drives a tree-based picker over one presentation. The picker shows the current space's tree, the
 * presentation's external assets and CMS data stores, and an optional context trigger. Setting
 * Presentation supplies the available spaces, chooses a current space and builds the asset and
 * data-store item collections. Each CurrentSpace change rebuilds RootSpaceItem. A tree selection
 * sets TargetModel, whose hook picks the space to show, asks the tree to select that model and
 * sets IsOpened to true only while no target is set. Every property setter ignores equal values;
 * otherwise it stores the value, runs its virtual Handle hook, notifies, and where present raises
 * its typed changed event.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.ViewModel.Selector;
using SellaNex.Composer.ViewModel.Selector.LocalVisualTarget;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.CMS;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Collections.Specialized;

namespace SellaNex.Composer.ViewModel
{
    /// <summary>
    /// A tree view model root. Properties marked with the register attributes are its child tree
    /// items or child item collections. Most of the wiring between properties lives in the Handle
    /// hooks, so an assignment to one property can cascade into others.
    /// </summary>
    public class PropertiesProviderSelectorVM : IFWTreeViewModel
    {
        #region Properties
        /// <summary>
        /// The object handed to every space tree item and to the trigger item at creation. Unlike
        /// most properties here, it raises no typed changed event; its hook only forwards a new
        /// value to the existing RootSpaceItem.
        /// </summary>
        protected CompositeModel m_refAttachedObject;
        public CompositeModel AttachedObject
        {
            get { return m_refAttachedObject; }
            set
            {
                var oldValue = m_refAttachedObject;
                if (m_refAttachedObject != value)
                {
                    m_refAttachedObject = value;
                    HandleAttachedObjectChanged(oldValue, m_refAttachedObject);
                    NotifyPropertyChanged("AttachedObject");
                }
            }
        }

        /// <summary>
        /// Starts true. A tree click sets it false, and each TargetModel change sets it to true
        /// when the target is null and false otherwise.
        /// </summary>
        protected bool m_refIsOpened = true;
        public bool IsOpened
        {
            get { return m_refIsOpened; }
            set
            {
                var oldValue = m_refIsOpened;
                if (m_refIsOpened != value)
                {
                    m_refIsOpened = value;
                    HandleIsOpenedChanged(oldValue, m_refIsOpened);
                    NotifyPropertyChanged("IsOpened");
                    RaiseIsOpenedChanged(oldValue, m_refIsOpened);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsOpenedChanged;
        protected void RaiseIsOpenedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsOpenedChanged != null)
            {
                IsOpenedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The hook runs before NotifyPropertyChanged, so listeners notified of a new presentation
        /// already see the spaces, current space and item collections built from it.
        /// </summary>
        protected DesignLocalPresentationVM m_refPresentation;
        public DesignLocalPresentationVM Presentation
        {
            get { return m_refPresentation; }
            set
            {
                var oldValue = m_refPresentation;
                if (m_refPresentation != value)
                {
                    m_refPresentation = value;
                    HandlePresentationChanged(oldValue, m_refPresentation);
                    NotifyPropertyChanged("Presentation");
                    RaisePresentationChanged(oldValue, m_refPresentation);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignLocalPresentationVM> PresentationChanged;
        protected void RaisePresentationChanged(DesignLocalPresentationVM refOldValue, DesignLocalPresentationVM refNewValue)
        {
            if (PresentationChanged != null)
            {
                PresentationChanged(this, new IFWPropertyChangedEventArgs<DesignLocalPresentationVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Notification is raised before the hook, so PropertyChanged listeners see the new item
        /// while the replaced item has not yet been disposed.
        /// </summary>
        protected LocalTriggerTreeItemVM m_refContextTriggerItem;
        [IFWRegisterChild]
        public LocalTriggerTreeItemVM ContextTriggerItem
        {
            get { return m_refContextTriggerItem; }
            set
            {
                var oldValue = m_refContextTriggerItem;
                if (m_refContextTriggerItem != value)
                {
                    m_refContextTriggerItem = value;
                    NotifyPropertyChanged("ContextTriggerItem");
                    HandleContextTriggerItemChanged(oldValue, m_refContextTriggerItem);
                    RaiseContextTriggerItemChanged(oldValue, m_refContextTriggerItem);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<LocalTriggerTreeItemVM> ContextTriggerItemChanged;
        protected void RaiseContextTriggerItemChanged(LocalTriggerTreeItemVM refOldValue, LocalTriggerTreeItemVM refNewValue)
        {
            if (ContextTriggerItemChanged != null)
            {
                ContextTriggerItemChanged(this, new IFWPropertyChangedEventArgs<LocalTriggerTreeItemVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Rebuilt by UpdateSpaceTreeItems on each CurrentSpace change. The hook moves the
        /// RequestedSpaceChanged subscription and the AvailableSpaces list from the old item to the
        /// new one, then disposes the old item.
        /// </summary>
        protected LocalSpaceTreeItemVM m_refRootSpaceItem;
        [IFWRegisterChild]
        public LocalSpaceTreeItemVM RootSpaceItem
        {
            get { return m_refRootSpaceItem; }
            set
            {
                var oldValue = m_refRootSpaceItem;
                if (m_refRootSpaceItem != value)
                {
                    m_refRootSpaceItem = value;
                    NotifyPropertyChanged("RootSpaceItem");
                    HandleRootSpaceItemChanged(oldValue, m_refRootSpaceItem);
                    RaiseRootSpaceItemChanged(oldValue, m_refRootSpaceItem);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<LocalSpaceTreeItemVM> RootSpaceItemChanged;
        protected void RaiseRootSpaceItemChanged(LocalSpaceTreeItemVM refOldValue, LocalSpaceTreeItemVM refNewValue)
        {
            if (RootSpaceItemChanged != null)
            {
                RootSpaceItemChanged(this, new IFWPropertyChangedEventArgs<LocalSpaceTreeItemVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Created by the Presentation hook from the presentation's ExternalAssets member. It is
        /// disposed and cleared when the presentation is replaced or removed.
        /// </summary>
        protected IFWSynchronizedCollection<DesignLocalExternalAssetVM, LocalExternalAssetTreeItemVM> m_refExternalAssetItems;
        [IFWRegisterChildrenCollection]
        public IFWSynchronizedCollection<DesignLocalExternalAssetVM, LocalExternalAssetTreeItemVM> ExternalAssetItems
        {
            get { return m_refExternalAssetItems; }
            set
            {
                var oldValue = m_refExternalAssetItems;
                if (m_refExternalAssetItems != value)
                {
                    m_refExternalAssetItems = value;
                    NotifyPropertyChanged("ExternalAssetItems");
                    HandleExternalAssetItemsChanged(oldValue, m_refExternalAssetItems);
                    RaiseExternalAssetItemsChanged(oldValue, m_refExternalAssetItems);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignLocalExternalAssetVM, LocalExternalAssetTreeItemVM>> ExternalAssetItemsChanged;
        protected void RaiseExternalAssetItemsChanged(IFWSynchronizedCollection<DesignLocalExternalAssetVM, LocalExternalAssetTreeItemVM> refOldValue, IFWSynchronizedCollection<DesignLocalExternalAssetVM, LocalExternalAssetTreeItemVM> refNewValue)
        {
            if (ExternalAssetItemsChanged != null)
            {
                ExternalAssetItemsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignLocalExternalAssetVM, LocalExternalAssetTreeItemVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Built and torn down together with ExternalAssetItems, from the presentation's
        /// CmsDataStores member.
        /// </summary>
        protected IFWSynchronizedCollection<DesignCmsDataStoreVM, LocalCmsDataStoreTreeItemVM> m_refCmsDataStoreItems;
        [IFWRegisterChildrenCollection]
        public IFWSynchronizedCollection<DesignCmsDataStoreVM, LocalCmsDataStoreTreeItemVM> CmsDataStoreItems
        {
            get { return m_refCmsDataStoreItems; }
            set
            {
                var oldValue = m_refCmsDataStoreItems;
                if (m_refCmsDataStoreItems != value)
                {
                    m_refCmsDataStoreItems = value;
                    NotifyPropertyChanged("CmsDataStoreItems");
                    HandleCmsDataStoreItemsChanged(oldValue, m_refCmsDataStoreItems);
                    RaiseCmsDataStoreItemsChanged(oldValue, m_refCmsDataStoreItems);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignCmsDataStoreVM, LocalCmsDataStoreTreeItemVM>> CmsDataStoreItemsChanged;
        protected void RaiseCmsDataStoreItemsChanged(IFWSynchronizedCollection<DesignCmsDataStoreVM, LocalCmsDataStoreTreeItemVM> refOldValue, IFWSynchronizedCollection<DesignCmsDataStoreVM, LocalCmsDataStoreTreeItemVM> refNewValue)
        {
            if (CmsDataStoreItemsChanged != null)
            {
                CmsDataStoreItemsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignCmsDataStoreVM, LocalCmsDataStoreTreeItemVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The model picked in the tree. Its hook also follows the model's ModelsTreeRootChanged,
        /// so the selection is dropped if the model leaves the presentation.
        /// </summary>
        protected AbstractModel m_refTargetModel;
        public AbstractModel TargetModel
        {
            get { return m_refTargetModel; }
            set
            {
                var oldValue = m_refTargetModel;
                if (m_refTargetModel != value)
                {
                    m_refTargetModel = value;
                    HandleTargetModelChanged(oldValue, m_refTargetModel);
                    NotifyPropertyChanged("TargetModel");
                    RaiseTargetModelChanged(oldValue, m_refTargetModel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<AbstractModel> TargetModelChanged;
        protected void RaiseTargetModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            if (TargetModelChanged != null)
            {
                TargetModelChanged(this, new IFWPropertyChangedEventArgs<AbstractModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Every real change, including a change to null, runs UpdateSpaceTreeItems, which throws
        /// away and recreates the root space tree.
        /// </summary>
        protected SpaceModel m_refCurrentSpace;
        public SpaceModel CurrentSpace
        {
            get { return m_refCurrentSpace; }
            set
            {
                var oldValue = m_refCurrentSpace;
                if (m_refCurrentSpace != value)
                {
                    m_refCurrentSpace = value;
                    HandleCurrentSpaceChanged(oldValue, m_refCurrentSpace);
                    NotifyPropertyChanged("CurrentSpace");
                    RaiseCurrentSpaceChanged(oldValue, m_refCurrentSpace);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<SpaceModel> CurrentSpaceChanged;
        protected void RaiseCurrentSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
        {
            if (CurrentSpaceChanged != null)
            {
                CurrentSpaceChanged(this, new IFWPropertyChangedEventArgs<SpaceModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Taken from the PresentationModel's Spaces. While it is set, any collection change on it
        /// resets CurrentSpace to its first space.
        /// </summary>
        protected IFWObservableCollection<SpaceModel> m_refAvailableSpaces;
        public IFWObservableCollection<SpaceModel> AvailableSpaces
        {
            get { return m_refAvailableSpaces; }
            set
            {
                var oldValue = m_refAvailableSpaces;
                if (m_refAvailableSpaces != value)
                {
                    m_refAvailableSpaces = value;
                    HandleAvailableSpacesChanged(oldValue, m_refAvailableSpaces);
                    NotifyPropertyChanged("AvailableSpaces");
                    RaiseAvailableSpacesChanged(oldValue, m_refAvailableSpaces);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<SpaceModel>> AvailableSpacesChanged;
        protected void RaiseAvailableSpacesChanged(IFWObservableCollection<SpaceModel> refOldValue, IFWObservableCollection<SpaceModel> refNewValue)
        {
            if (AvailableSpacesChanged != null)
            {
                AvailableSpacesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<SpaceModel>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Used to resolve ISelectionService and passed to every tree item created here. It must be
        /// set before Presentation, whose hook resolves through it.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// Tree type given to each space tree item. The trigger item receives the same value
        /// written out directly.
        /// </summary>
        protected SelectorTreeTypes m_eTreeType = SelectorTreeTypes.eBindingSelectorTree;
        #endregion

        /// <summary>
        /// Assignment order matters. The Presentation setter builds a space tree item from
        /// this.AttachedObject and resolves services through ServicesLocator, so both must already
        /// be set or the first root space item would get a null attached object.
        /// </summary>
        public PropertiesProviderSelectorVM(IIFWServicesLocator refServicesLocator, DesignLocalPresentationVM refPresentation, CompositeModel refAttachedObject,
            DesignTriggerVM refContextTrigger = null)
        {
            this.ServicesLocator = refServicesLocator;
            this.AttachedObject = refAttachedObject;
            this.Presentation = refPresentation;

            // A trigger item is made only for a trigger whose definition exists and has at least
            // one property. Otherwise ContextTriggerItem stays null and IsModelInSelector skips
            // the trigger check.
            if (refContextTrigger != null && refContextTrigger.Definition != null && refContextTrigger.Definition.Properties != null && refContextTrigger.Definition.Properties.Count() != 0)
                this.ContextTriggerItem = new LocalTriggerTreeItemVM(refContextTrigger, this.AttachedObject, this.ServicesLocator, SelectorTreeTypes.eBindingSelectorTree);

            // Tree selection sets TargetModel, and any tree click sets IsOpened false. Dispose
            // removes both handlers using delegates built from the same methods.
            AddTreeEventHandler(ItemSelectedEventArgs.Event, new IFWTreeEventHandler<ItemSelectedEventArgs>(this.OnTreeItemSelected));
            AddTreeEventHandler(ItemClickedEventArgs.Event, new IFWTreeEventHandler<ItemClickedEventArgs>(OnTreeItemClicked));
        }

        #region Event Handlers
        /// <summary>
        /// Runs when the target's tree root changes. If the target is no longer rooted in a
        /// PresentationModel, the selection is cleared, and that clear sets IsOpened back to true
        /// through HandleTargetModelChanged.
        /// </summary>
        protected void OnTargetModelModelsTreeRootChanged(object sender, IFWPropertyChangedEventArgs<AbstractModel> e)
        {
            if (TargetModel != null)
            {
                if (TargetModel.ModelsTreeRoot == null || !(TargetModel.ModelsTreeRoot is PresentationModel))
                {
                    this.TargetModel = null;
                }
            }
        }

        /// <summary>
        /// The setter's hook takes over from here: it picks the space to show, refreshes tree
        /// selection and sets IsOpened.
        /// </summary>
        protected void OnTreeItemSelected(IFWTreeViewModel refSource, ItemSelectedEventArgs refArgs)
        {
            this.TargetModel = refArgs.Item.Model;
        }

        protected void OnTreeItemClicked(IFWTreeViewModel refSource, ItemClickedEventArgs refArgs)
        {
            this.IsOpened = false;
        }

        /// <summary>
        /// Raised by the root space item. Assigning the requested space rebuilds the tree for it,
        /// which replaces the item that raised the request.
        /// </summary>
        protected void OnChangeSpaceRequested(object sender, IFWPropertyChangedEventArgs<SpaceModel> e)
        {
            this.CurrentSpace = e.NewValue;
        }

        /// <summary>
        /// Any add, remove or reset moves to the first space, or to null when the list becomes
        /// empty, regardless of which space was shown before.
        /// </summary>
        protected void OnAvailableSpacesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.CurrentSpace = this.AvailableSpaces.FirstOrDefault();
        }
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Only the root space item is updated. An existing ContextTriggerItem keeps the attached
        /// object it was built with.
        /// </summary>
        protected virtual void HandleAttachedObjectChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (this.RootSpaceItem != null)
            {
                this.RootSpaceItem.AttachedObject = refNewValue;
            }
        }

        protected virtual void HandleIsOpenedChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Teardown runs whenever an old presentation existed, and it expects both item collections
        /// to exist then, since they are always created with a presentation. Setting CurrentSpace
        /// to null drops the root space item before AvailableSpaces is cleared, so the spaces hook
        /// finds no item to update.
        /// </summary>
        protected virtual void HandlePresentationChanged(DesignLocalPresentationVM refOldValue, DesignLocalPresentationVM refNewValue)
        {
            if (refOldValue != null)
            {
                this.ExternalAssetItems.Dispose();
                this.ExternalAssetItems = null;

                this.CmsDataStoreItems.Dispose();
                this.CmsDataStoreItems = null;

                this.CurrentSpace = null;
                this.AvailableSpaces = null;
            }

            if (refNewValue != null)
            {
                // AvailableSpaces is set before CurrentSpace because the root space item built by
                // the CurrentSpace change takes its spaces list from AvailableSpaces in
                // HandleRootSpaceItemChanged.
                this.AvailableSpaces = (this.Presentation.Model as PresentationModel).Spaces;
                var selectedSpace = this.ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                // The selection service's space wins; without one, the first space is used. For
                // example, no selected space with spaces [A, B] gives A.
                this.CurrentSpace = (selectedSpace != null) ? selectedSpace : this.AvailableSpaces.FirstOrDefault();

                // Each collection is built over the new presentation view model and a named
                // member, with evaluate, create and finalize delegates. Both evaluate delegates
                // return true, so every entry gets a tree item.
                this.ExternalAssetItems = new IFWSynchronizedCollection<DesignLocalExternalAssetVM, LocalExternalAssetTreeItemVM>
                    (refNewValue, "ExternalAssets", EvaluateExternalAssetTreeItemCreation, CreateExternalAssetTreeItem, FinalizeExternalAssetTreeItem);

                this.CmsDataStoreItems = new IFWSynchronizedCollection<DesignCmsDataStoreVM, LocalCmsDataStoreTreeItemVM>
                    (refNewValue, "CmsDataStores", EvaluateCmsDataStoreTreeItemCreation, CreateCmsDataStoreTreeItem, FinalizeCmsDataStoreTreeItem);
            }
        }

        /// <summary>
        /// Disposes the replaced trigger item, including when Dispose sets the property to null.
        /// </summary>
        protected virtual void HandleContextTriggerItemChanged(LocalTriggerTreeItemVM refOldValue, LocalTriggerTreeItemVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Dispose();
            }
        }

        /// <summary>
        /// The old item is unsubscribed and detached from the spaces list before disposal, so it
        /// raises no further space requests here. The new item gets the current AvailableSpaces,
        /// which may be null.
        /// </summary>
        protected virtual void HandleRootSpaceItemChanged(LocalSpaceTreeItemVM refOldValue, LocalSpaceTreeItemVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RequestedSpaceChanged -= this.OnChangeSpaceRequested;

                refOldValue.AvailableSpaces = null;
                refOldValue.Dispose();
            }
            if (refNewValue != null)
            {
                refNewValue.RequestedSpaceChanged += this.OnChangeSpaceRequested;

                refNewValue.AvailableSpaces = this.AvailableSpaces;
            }
        }

        protected virtual void HandleExternalAssetItemsChanged(IFWSynchronizedCollection<DesignLocalExternalAssetVM, LocalExternalAssetTreeItemVM> refOldValue, IFWSynchronizedCollection<DesignLocalExternalAssetVM, LocalExternalAssetTreeItemVM> refNewValue)
        {

        }

        protected virtual void HandleCmsDataStoreItemsChanged(IFWSynchronizedCollection<DesignCmsDataStoreVM, LocalCmsDataStoreTreeItemVM> refOldValue, IFWSynchronizedCollection<DesignCmsDataStoreVM, LocalCmsDataStoreTreeItemVM> refNewValue)
        {

        }
        
        /// <summary>
        /// Each change rebuilds the space tree. Assigning null leaves the selector with no root
        /// space item.
        /// </summary>
        protected virtual void HandleCurrentSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
        {
            this.UpdateSpaceTreeItems();
        }

        /// <summary>
        /// Pushes the new list to the current root item first, then moves the CollectionChanged
        /// subscription from the old list to the new one.
        /// </summary>
        protected virtual void HandleAvailableSpacesChanged(IFWObservableCollection<SpaceModel> refOldValue, IFWObservableCollection<SpaceModel> refNewValue)
        {
            if (this.RootSpaceItem != null)
            {
                this.RootSpaceItem.AvailableSpaces = refNewValue;
            }

            if (refOldValue != null)
            {
                refOldValue.CollectionChanged -= this.OnAvailableSpacesCollectionChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.CollectionChanged += this.OnAvailableSpacesCollectionChanged;
            }
        }

        /// <summary>
        /// Moves the ModelsTreeRootChanged subscription to the new target. For a VisualModel, the
        /// SpaceModel found by FindAncestor is preferred, then the selection service's space, then
        /// the first available space. For any other model, the visual step is skipped. A null
        /// target leaves CurrentSpace as it is. For example, a VisualModel with no space ancestor,
        /// no selected space and spaces [A, B] ends on A.
        /// </summary>
        protected virtual void HandleTargetModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ModelsTreeRootChanged -= this.OnTargetModelModelsTreeRootChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.ModelsTreeRootChanged += this.OnTargetModelModelsTreeRootChanged;

                if (refNewValue is VisualModel)
                {
                    // When FindAncestor returns null, CurrentSpace briefly becomes null, which
                    // empties the space tree before a fallback space is assigned and rebuilds it
                    // again.
                    this.CurrentSpace = refNewValue.FindAncestor<SpaceModel>(true);

                    if (this.CurrentSpace == null)
                    {
                        this.CurrentSpace = this.ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                        if (this.CurrentSpace == null)
                        {
                            this.CurrentSpace = this.AvailableSpaces.FirstOrDefault();
                        }
                    }
                }
                else
                {
                    this.CurrentSpace = this.ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                    if (this.CurrentSpace == null)
                    {
                        this.CurrentSpace = this.AvailableSpaces.FirstOrDefault();
                    }
                }
            }

            // Runs after CurrentSpace is settled, so the request reaches the tree as rebuilt for
            // that space. When the space changed, UpdateSpaceTreeItems has already raised one
            // request, so this can be the second.
            this.UpdateTreeSelection();

            this.IsOpened = (this.TargetModel == null);
        }
        #endregion

        #region Creation Delegates
        /// <summary>
        /// Always true, so every external asset gets a tree item.
        /// </summary>
        protected bool EvaluateExternalAssetTreeItemCreation(DesignLocalExternalAssetVM refExternalAsset)
        {
            return true;
        }

        /// <summary>
        /// The item is built from the asset's model cast to ExternalAssetModel and from the asset's
        /// type.
        /// </summary>
        protected LocalExternalAssetTreeItemVM CreateExternalAssetTreeItem(DesignLocalExternalAssetVM refExternalAsset)
        {
            return new LocalExternalAssetTreeItemVM(refExternalAsset.Model as ExternalAssetModel, this.ServicesLocator, refExternalAsset.ExternalAssetType);
        }

        /// <summary>
        /// Finalize delegate given to the asset collection. It disposes the tree item passed to it.
        /// </summary>
        protected void FinalizeExternalAssetTreeItem(LocalExternalAssetTreeItemVM refTreeItem)
        {
            refTreeItem.Dispose();
        }

        /// <summary>
        /// Always true, so every data store gets a tree item.
        /// </summary>
        protected bool EvaluateCmsDataStoreTreeItemCreation(DesignCmsDataStoreVM refCmsDataStore)
        {
            return true;
        }

        protected LocalCmsDataStoreTreeItemVM CreateCmsDataStoreTreeItem(DesignCmsDataStoreVM refCmsDataStore)
        {
            return new LocalCmsDataStoreTreeItemVM(refCmsDataStore, this.ServicesLocator);
        }

        /// <summary>
        /// Finalize delegate given to the data-store collection. It disposes the tree item passed
        /// to it.
        /// </summary>
        protected void FinalizeCmsDataStoreTreeItem(LocalCmsDataStoreTreeItemVM refTreeItem)
        {
            refTreeItem.Dispose();
        }
        #endregion
               

        #region Methods
        /// <summary>
        /// Clearing first runs HandleRootSpaceItemChanged, which disposes and unsubscribes the old
        /// root before a new one is built. With no current space, the tree stays empty and no
        /// selection request is raised.
        /// </summary>
        protected void UpdateSpaceTreeItems()
        {
            this.RootSpaceItem = null;

            if (this.CurrentSpace != null)
            {
                this.RootSpaceItem = new LocalSpaceTreeItemVM(this.CurrentSpace, this.AttachedObject, this.ServicesLocator, this.m_eTreeType);
                this.UpdateTreeSelection();
            }
        }

        /// <summary>
        /// Raises a SelectItemForModelEventArgs carrying this selector as source and the current
        /// TargetModel, which may be null.
        /// </summary>
        protected void UpdateTreeSelection()
        {
            this.RaiseEvent(new SelectItemForModelEventArgs(this, this.TargetModel));
        }

        /// <summary>
        /// Asks the root space item to refresh its branch expansion state. Does nothing when no
        /// space is shown.
        /// </summary>
        public void RefreshSpaceTreeExpansion()
        {
            if (this.RootSpaceItem != null)
            {
                this.RootSpaceItem.RefreshBranchContentIsExpanded();
            }
        }

        /// <summary>
        /// True only for a CompositeModel, a CMSModel or the context trigger item's model, and only
        /// when that model has a PresentationModel ancestor. For example, a CompositeModel not yet
        /// placed under a presentation returns false.
        /// </summary>
        public bool IsModelInSelector(AbstractModel refModel)
        {
            if (refModel is CompositeModel || refModel is CMSModel || (this.ContextTriggerItem != null && refModel == this.ContextTriggerItem.Model))
            {
                if (refModel.FindAncestor<PresentationModel>(true) != null)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region IFWDisposableObject Members
        /// <summary>
        /// Nulling TargetModel drops its ModelsTreeRootChanged subscription. Nulling
        /// ContextTriggerItem disposes the trigger item. Nulling Presentation disposes both item
        /// collections, empties the space tree and unsubscribes from the spaces list. Only then are
        /// the tree handlers removed and the base disposed.
        /// </summary>
        public override void Dispose()
        {
            this.TargetModel = null;
            this.ContextTriggerItem = null;
            this.Presentation = null;
            
            RemoveTreeEventHandler(ItemSelectedEventArgs.Event, new IFWTreeEventHandler<ItemSelectedEventArgs>(this.OnTreeItemSelected));
            RemoveTreeEventHandler(ItemClickedEventArgs.Event, new IFWTreeEventHandler<ItemClickedEventArgs>(OnTreeItemClicked));

            base.Dispose();
        }
        #endregion
    }
}
