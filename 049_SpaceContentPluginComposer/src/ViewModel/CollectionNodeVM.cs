using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Attributes;
using System.ComponentModel;
using System.Web;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SpaceContent.Plugin.Composer.ViewModel
{
    /// <summary>
    /// Provides VM of a node composed by child nodes.<br/>
    /// This node type supports child selection.
    /// </summary>
    public class CollectionNodeVM : CompositeNodeVM, IContainableNode, IItemsNode
    {
        #region Private members

        /// <summary>
        /// This member hosts the child nodes of the collection.
        /// </summary>
        protected IFWObservableCollection<IContainableNode> m_reItems;

        /// <summary>
        /// The vertical space between node's children nodes.
        /// </summary>
        protected double m_refVerticalSpacesHeight = 4;

        /// <summary>
        /// True if items are not empty
        /// </summary>
        protected bool m_refHasChildren = false;

        #endregion


        #region Public accessors

        /// <summary>
        /// The child nodes of the collection.
        /// </summary>
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        public virtual IFWObservableCollection<IContainableNode> Items
        {
            // Returns the current collection without copying it, and may be null after Dispose.
            get { return m_reItems; }
            set
            {
                IFWObservableCollection<IContainableNode> refOldValue = m_reItems;
                // Assigning the same instance does nothing, so handlers are never attached twice
                // to one collection.
                if (ValidateAssetsChange(refOldValue, value))
                {
                    m_reItems = value;
                    // Handlers are moved and parent links updated before notifying, so listeners
                    // of the property change see children already parented to this node.
                    HandleItemsChanged(refOldValue, m_reItems);
                    NotifyPropertyChanged("Items");
                    // ItemsChanged is raised after the property notification and carries both the
                    // old and new collections, either of which may be null.
                    RaiseItemsChanged(refOldValue, m_reItems);
                }
            }
        }

        public double VerticalSpacesHeight
        {
            get { return m_refVerticalSpacesHeight; }
            set
            {
                // An equal value raises no notification.
                if (m_refVerticalSpacesHeight != value)
                {
                    m_refVerticalSpacesHeight = value;
                    NotifyPropertyChanged("VerticalSpacesHeight");
                }
            }
        }

        public bool HasChildren
        {
            get { return m_refHasChildren; }
            set
            {
                if (m_refHasChildren != value)
                {
                    // The field is set before the check below, so HasChildren already returns the
                    // new value when read there.
                    m_refHasChildren = value;
                    // If there's no more children, we need to collapse to avoid empty space
                    // and bad expander opening (the tree view doesn't know the visibility change)
                    if (!HasChildren)
                    {
                        // Collapsing here runs HandleIsExpandedChanged, which writes "False" into
                        // the model's IsExpanded extension when it exists.
                        IsExpanded = false;
                    }
                    NotifyPropertyChanged("HasChildren");
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Signals that the <see cref="Items"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IContainableNode>> ItemsChanged;

        /// <summary>
        /// Raises the <see cref="ItemsChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The old value of the <see cref="Items"/> property.</param>
        /// <param name="refNewValue">The new value of the <see cref="Items"/> property.</param>
        protected void RaiseItemsChanged(IFWObservableCollection<IContainableNode> refOldValue, IFWObservableCollection<IContainableNode> refNewValue)
        {
            // The handler is checked for null so raising with no subscribers is a no-op.
            if (ItemsChanged != null)
            {
                ItemsChanged.Invoke(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IContainableNode>>(refOldValue, refNewValue));
            }
        }
        #endregion

        public CollectionNodeVM(CollectionModel refModel, IIFWServicesLocator refServicesLocator, int level)
            : base(refServicesLocator, refModel)
        {
            // Level is set before Items is built, because CreateNode derives each child level as
            // Level + 2 while the collection fills.
            Level = level;
            // The synchronized collection mirrors the model's "Providers" list:
            // EvaluateNodeCreation filters, CreateNode builds and FinalizeNode disposes each child
            // node.
            Items = new IFWSynchronizedCollection<CollectionItemProviderModel, IContainableNode>(refModel,
                "Providers", EvaluateNodeCreation, CreateNode, FinalizeNode);

            // Subscribed after the initial fill, so the first population does not force IsExpanded
            // through OnItemsCollectionChanged.
            Items.CollectionChanged += OnItemsCollectionChanged;
            refModel.ModelPropertyModified += OnModelPropertyModified;

            // Set once here because the collection-changed handler was not attached during the
            // initial fill.
            HasChildren = Items.Count > 0;

            // Runs last so the stored expanded state overrides anything set while building
            // children.
            ConfigureInitialState();
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the items, including removal, re-evaluates HasChildren.
            HasChildren = Items.Count > 0;
            // Any change to the items expands a non-empty node and collapses an empty one,
            // overriding the stored or user choice.
            IsExpanded = HasChildren;
        }

        protected void OnModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            // Only a "Visual" change on a provider owned by this collection is handled; the cast
            // to CollectionModel is safe only when this node was built from a CollectionModel.
            if (refArgs.PropertyName == "Visual" && (CompositeModel as CollectionModel).Providers.Contains(refArgs.OriginalSource as CollectionItemProviderModel))
            {
                // Re-synchronizing lets a provider whose Visual was null and filtered out become a
                // node, or have its node rebuilt, once its Visual changes.
                var provider = refArgs.OriginalSource as CollectionItemProviderModel;
                (Items as IFWSynchronizedCollection<CollectionItemProviderModel, IContainableNode>).UpdateItemSynchronisation(provider);
            }
        }


        #region Event Handlers

        /// <summary>
        /// Triggered when an item has just been added to an items collection.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments</param>
        protected void OnItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as BaseNodeVM).ParentNode = this;
        }

        /// <summary>
        /// Triggered when an item has just been removed from an items collection.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments</param>
        protected void OnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as BaseNodeVM).ParentNode = null;
        }

        /// <summary>
        /// Triggered when an item is selected on the <see cref="IIFWSelectionService"/>.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Triggered event arguments.</param>
        protected override void OnSelectionServiceItemSelected(object sender, IFWGenericEventArgs<ISelectableObject> e)
        {
            // Only delegates to the base behaviour.
            base.OnSelectionServiceItemSelected(sender, e);
        }

        /// <summary>
        /// Triggered when an item is unselected on the <see cref="IIFWSelectionService"/>.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Triggered event arguments.</param>
        protected override void OnSelectionServiceItemUnselected(object sender, IFWGenericEventArgs<ISelectableObject> e)
        {
            // Only delegates to the base behaviour.
            base.OnSelectionServiceItemUnselected(sender, e);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps the model's IsExpanded extension in step with the view; when no such extension
        /// exists the change is not persisted.
        /// </summary>
        protected override void HandleIsExpandedChanged(bool refOldValue, bool refNewValue)
        {
            if (CompositeModel != null)
            {
                // Only the first extension named "IsExpanded" is used if duplicates exist.
                var isExpandedExtension = CompositeModel.ComposerExtensions.Where((item) => item.Name == "IsExpanded").FirstOrDefault();
                if (isExpandedExtension != null)
                {
                    // Stored as "True" or "False", the form bool.TryParse reads back in
                    // ConfigureInitialState.
                    isExpandedExtension.Value = refNewValue.ToString();
                }
            }
            base.HandleIsExpandedChanged(refOldValue, refNewValue);
        }


        /// <summary>
        /// Allows subscription and unsubscription to the collection events.
        /// </summary>
        /// <param name="refOldValue">Old collection.</param>
        /// <param name="refNewValue">New collection.</param>
        protected virtual void HandleItemsChanged(IFWObservableCollection<IContainableNode> refOldValue, IFWObservableCollection<IContainableNode> refNewValue)
        {

            // Detaching from the old collection clears its children's parent links so they no
            // longer point to this node.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnItemAdded;
                refOldValue.ItemRemoved -= OnItemRemoved;
                foreach (IContainableNode kdItem in refOldValue)
                {
                    (kdItem as BaseNodeVM).ParentNode = null;
                }
            }

            // Every child of the new collection, including those present before assignment, gets
            // this node as parent.
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnItemAdded;
                refNewValue.ItemRemoved += OnItemRemoved;
                foreach (IContainableNode kdItem in refNewValue)
                {
                    (kdItem as BaseNodeVM).ParentNode = this;
                }
            }
        }

        /// <summary>
        /// Tells whether the requested items collection differs from the current one.
        /// </summary>
        /// <param name="refOldValue">Current items collection.</param>
        /// <param name="refRequestedValue">Requested items collection.</param>
        protected virtual bool ValidateAssetsChange(IFWObservableCollection<IContainableNode> refOldValue, IFWObservableCollection<IContainableNode> refRequestedValue)
        {
            // Compares identity only: a different collection with the same items still counts as a
            // change.
            return ReferenceEquals(refOldValue, refRequestedValue) == false;
        }

        /// <summary>
        /// Node creation filter.
        /// </summary>
        /// <param name="refCandidate">Item considered for the creation of a presentation node.</param>
        protected bool EvaluateNodeCreation(CollectionItemProviderModel refCandidate)
        {
            // Visual providers without a Visual get no node; all other provider types pass here,
            // and CreateNode may still return null for them.
            if (refCandidate is VisualCollectionItemProviderModel)
            {
                return ((refCandidate as VisualCollectionItemProviderModel).Visual != null);
            }
            return true;
        }


        /// <summary>
        /// Child nodes are placed two levels deeper than this node.
        /// </summary>
        protected IContainableNode CreateNode(CollectionItemProviderModel refSource)
        {
            if (refSource is VisualCollectionItemProviderModel)
            {
                // AssetModel is tested first, so a visual that were both kinds becomes an asset
                // node.
                if ((refSource as VisualCollectionItemProviderModel).Visual is AssetModel)
                {
                    return new AssetNodeVM((refSource as VisualCollectionItemProviderModel).Visual as AssetModel, ServicesLocator, Level + 2);
                }
                else if ((refSource as VisualCollectionItemProviderModel).Visual is CollectionModel)
                {
                    return new CollectionNodeVM((refSource as VisualCollectionItemProviderModel).Visual as CollectionModel, ServicesLocator, Level + 2);
                }
            }
            else if (refSource is DataSourceCollectionItemProviderModel)
            {
                // Data source providers with a null DataSource produce no node.
                if ((refSource as DataSourceCollectionItemProviderModel).DataSource != null)
                {
                    return new CollectionDataProviderNodeVM(refSource as DataSourceCollectionItemProviderModel,ServicesLocator, Level + 2);
                }
            }
          
            // Visuals of other types and unknown provider types yield null.
            return null;
        }

        /// <summary>
        /// Called for nodes removed from the synchronized collection so each releases its own
        /// subscriptions.
        /// </summary>
        protected void FinalizeNode(IContainableNode refItem)
        {
            (refItem as BaseNodeVM).Dispose();
        }

        /// <summary>
        /// Configures Composition Tree View Node state at Initialization.
        /// </summary>
        protected virtual void ConfigureInitialState()
        {
            // Defaults to expanded when no stored value is present.
            bool refIsExpanded=true;
            if (CompositeModel != null)
            {
                // Only the first extension named "IsExpanded" is read if duplicates exist.
                var isExpandedExtension = CompositeModel.ComposerExtensions.Where((item) => item.Name == "IsExpanded").FirstOrDefault();
                if (isExpandedExtension != null)
                {
                    // An empty value keeps the default; an unparsable value makes TryParse set
                    // false, so the node starts collapsed.
                    if (!string.IsNullOrEmpty(isExpandedExtension.Value))
                    {
                        bool.TryParse(isExpandedExtension.Value, out refIsExpanded);
                    }
                }
                else
                {
                    // Creates the extension on first use so later expand changes can be persisted
                    // by HandleIsExpandedChanged.
                    CompositeModel.ComposerExtensions.Add(new ComposerExtensionModel() { Name = "IsExpanded", Value = refIsExpanded.ToString() });
                }
            }
            // Assigned even when CompositeModel is null, so such nodes start expanded.
            IsExpanded = refIsExpanded;
        }

        #endregion

        #region Dispose

        /// <inheritdoc />
        /// <summary>
        /// Releases all unmanaged and managed ressources.
        /// </summary>
        public override void Dispose()
        {
            ((VisualModel)CompositeModel).ModelPropertyModified -= OnModelPropertyModified;
            // Unsubscribed before disposing so the disposal's own changes do not reach this node.
            Items.CollectionChanged -= OnItemsCollectionChanged;
            Items.Dispose();
            // Setting null runs HandleItemsChanged, which clears every remaining child's parent
            // link.
            Items = null;

            // The base is disposed last, after this node's own subscriptions are released.
            base.Dispose();
        }

        #endregion

        #region ISettingsInformation Members

        public string PanelSettingsName
        {
            get
            {
                // Same settings name as SpaceNodeVM, so both panels share one settings group.
                return ("SpaceContent");
            }
        }

        #endregion
    }
}
