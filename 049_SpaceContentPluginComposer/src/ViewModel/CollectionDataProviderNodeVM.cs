/*
 * Presents a data source collection item provider model as a tree node whose label, icon and
 * single child follow the model's data source and master property. Assigning Model starts a
 * cascade: HandleModelChanged resolves the design-time data source view model and sets
 * DataSourceModel and MasterProperty. Their handlers recompute the label and MasterRootModel, and
 * MasterRootModel rebuilds MasterRootNode and places it in Items. Design view models are held
 * through AddReference/RemoveReference tags and event subscriptions move on every change, so
 * Dispose walks the chain back to null to release both.
 */
using System;
using System.Linq;
using System.Web;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.Events;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common.Interfaces.Services;

namespace SpaceContent.Plugin.Composer.ViewModel
{
    public class CollectionDataProviderNodeVM : BaseNodeVM, IContainableNode, IItemsNode
    {
        #region IItemsNode members

        /// <summary>
        /// In this class only HandleMasterRootNodeChanged adds to or removes from this collection,
        /// so it holds the current master root node when there is one.
        /// </summary>
        protected IFWObservableCollection<IContainableNode> m_refItems = null;
        public IFWObservableCollection<IContainableNode> Items
        {
            get { return m_refItems; }
            set
            {
                // Reference comparison, so assigning the same collection instance again raises no
                // notification.
                if (m_refItems == value)
                    return;

                m_refItems = value;
                NotifyPropertyChanged("Items");
            }
        }

        #endregion IItemsNode members

        protected string m_refDataSourceName = null;
        public string DataSourceName
        {
            get { return m_refDataSourceName; }
            set
            {
                if (m_refDataSourceName != value)
                {
                    m_refDataSourceName = value;
                    NotifyPropertyChanged("DataSourceName");
                }
            }
        }

        protected string m_refInterfaceAssetIcon = null;
        public string InterfaceAssetIcon
        {
            get { return m_refInterfaceAssetIcon; }
            set
            {
                if (m_refInterfaceAssetIcon != value)
                {
                    m_refInterfaceAssetIcon = value;
                    NotifyPropertyChanged("InterfaceAssetIcon");
                }
            }
        }

        protected string m_refInterfaceAssetName = null;
        public string InterfaceAssetName
        {
            get { return m_refInterfaceAssetName; }
            set
            {
                if (m_refInterfaceAssetName != value)
                {
                    m_refInterfaceAssetName = value;
                    NotifyPropertyChanged("InterfaceAssetName");
                }
            }
        }

        protected DataSourceCollectionItemProviderModel m_refModel = null;
        public DataSourceCollectionItemProviderModel Model
        {
            get { return m_refModel; }
            set
            {
                // The old value is captured before the field is overwritten so the handler can
                // unsubscribe from it and clear what it fed.
                DataSourceCollectionItemProviderModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    // The handler runs before notification, so when Model's PropertyChanged and
                    // ModelChanged fire, DataSource, DataSourceModel and MasterProperty already
                    // reflect the new model.
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }
        /// <summary>
        /// Subscribers receive both the previous and the new model, so they can detach from the old
        /// one.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DataSourceCollectionItemProviderModel> ModelChanged;
        protected void RaiseModelChanged(DataSourceCollectionItemProviderModel refOldValue, DataSourceCollectionItemProviderModel refNewValue)
        {
            if (ModelChanged != null) ModelChanged(this, new IFWPropertyChangedEventArgs<DataSourceCollectionItemProviderModel>(refOldValue, refNewValue));
        }

        protected DesignCollectionDataSourceVM m_refDataSource = null;
        public DesignCollectionDataSourceVM DataSource
        {
            get { return m_refDataSource; }
            set
            {
                DesignCollectionDataSourceVM refOldValue = m_refDataSource;
                if (m_refDataSource != value)
                {
                    m_refDataSource = value;
                    // The handler runs before notification, so the new data source view model is
                    // already referenced and IsSelected already mirrors it when listeners are
                    // told.
                    HandleDataSourceChanged(refOldValue, m_refDataSource);
                    NotifyPropertyChanged("DataSource");
                    RaiseDataSourceChanged(refOldValue, m_refDataSource);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignCollectionDataSourceVM> DataSourceChanged;
        protected void RaiseDataSourceChanged(DesignCollectionDataSourceVM refOldValue, DesignCollectionDataSourceVM refNewValue)
        {
            if (DataSourceChanged != null) DataSourceChanged(this, new IFWPropertyChangedEventArgs<DesignCollectionDataSourceVM>(refOldValue, refNewValue));
        }

        protected ContractModel m_refDataSourceModel = null;
        public ContractModel DataSourceModel
        {
            get { return m_refDataSourceModel; }
            set
            {
                ContractModel refOldValue = m_refDataSourceModel;
                if (m_refDataSourceModel != value)
                {
                    m_refDataSourceModel = value;
                    // The handler moves the ModelPropertyModified subscription and recomputes
                    // DataSourceName and IsMasterAvailable before this change is announced.
                    HandleDataSourceModelChanged(refOldValue, m_refDataSourceModel);
                    NotifyPropertyChanged("DataSourceModel");
                    RaiseDataSourceModelChanged(refOldValue, m_refDataSourceModel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<ContractModel> DataSourceModelChanged;
        protected void RaiseDataSourceModelChanged(ContractModel refOldValue, ContractModel refNewValue)
        {
            if (DataSourceModelChanged != null) DataSourceModelChanged(this, new IFWPropertyChangedEventArgs<ContractModel>(refOldValue, refNewValue));
        }

        protected VisualPropertyValueModel m_refMasterProperty = null;
        public VisualPropertyValueModel MasterProperty
        {
            get { return m_refMasterProperty; }
            set
            {
                VisualPropertyValueModel refOldValue = m_refMasterProperty;
                if (m_refMasterProperty != value)
                {
                    m_refMasterProperty = value;
                    // Setting MasterProperty drives MasterRootModel through the handler, which in
                    // turn rebuilds MasterRootNode, all before MasterPropertyChanged fires.
                    HandleMasterPropertyChanged(refOldValue, m_refMasterProperty);
                    NotifyPropertyChanged("MasterProperty");
                    RaiseMasterPropertyChanged(refOldValue, m_refMasterProperty);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<VisualPropertyValueModel> MasterPropertyChanged;
        protected void RaiseMasterPropertyChanged(VisualPropertyValueModel refOldValue, VisualPropertyValueModel refNewValue)
        {
            if (MasterPropertyChanged != null) MasterPropertyChanged(this, new IFWPropertyChangedEventArgs<VisualPropertyValueModel>(refOldValue, refNewValue));
        }

        protected CompositeModel m_refMasterRootModel = null;
        public CompositeModel MasterRootModel
        {
            get { return m_refMasterRootModel; }
            set
            {
                CompositeModel refOldValue = m_refMasterRootModel;
                if (m_refMasterRootModel != value)
                {
                    m_refMasterRootModel = value;
                    HandleMasterRootModelChanged(refOldValue, m_refMasterRootModel);
                    NotifyPropertyChanged("MasterRootModel");
                    RaiseMasterRootModelChanged(refOldValue, m_refMasterRootModel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<CompositeModel> MasterRootModelChanged;
        protected void RaiseMasterRootModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (MasterRootModelChanged != null) MasterRootModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Has no change handler of its own; its value is set only by UpdateIsMasterAvailable from
        /// the current DataSourceModel.
        /// </summary>
        protected bool m_refIsMasterAvailable = false;
        public bool IsMasterAvailable
        {
            get { return m_refIsMasterAvailable; }
            set
            {
                bool refOldValue = m_refIsMasterAvailable;
                if (m_refIsMasterAvailable != value)
                {
                    m_refIsMasterAvailable = value;
                    NotifyPropertyChanged("IsMasterAvailable");
                    RaiseIsMasterAvailableChanged(refOldValue, m_refIsMasterAvailable);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsMasterAvailableChanged;
        protected void RaiseIsMasterAvailableChanged(bool refOldValue, bool refNewValue)
        {
            if (IsMasterAvailableChanged != null) IsMasterAvailableChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        protected BaseNodeVM m_refMasterRootNode = null;
        public BaseNodeVM MasterRootNode
        {
            get { return m_refMasterRootNode; }
            set
            {
                BaseNodeVM refOldValue = m_refMasterRootNode;
                if (m_refMasterRootNode != value)
                {
                    m_refMasterRootNode = value;
                    NotifyPropertyChanged("MasterRootNode");
                    // Unlike the other properties, events fire before the handler here, so
                    // MasterRootNodeChanged listeners run while the old node is still in Items and
                    // the new one is not yet added.
                    RaiseMasterRootNodeChanged(refOldValue, m_refMasterRootNode);
                    HandleMasterRootNodeChanged(refOldValue, m_refMasterRootNode);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<BaseNodeVM> MasterRootNodeChanged;
        protected void RaiseMasterRootNodeChanged(BaseNodeVM refOldValue, BaseNodeVM refNewValue)
        {
            if (MasterRootNodeChanged != null) MasterRootNodeChanged(this, new IFWPropertyChangedEventArgs<BaseNodeVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Items must exist before Model is assigned, because assigning Model can cascade down to
        /// HandleMasterRootNodeChanged, which adds the new child node to Items.
        /// </summary>
        public CollectionDataProviderNodeVM(DataSourceCollectionItemProviderModel refModel, IIFWServicesLocator refServicesLocator, int level)
            : base(refServicesLocator)
        {
            Level = level;
            Items = new IFWObservableCollection<IContainableNode>();
            Model = refModel;
        }

        protected void OnDataSourceChanged(object sender, IFWPropertyChangedEventArgs<ContractModel> args)
        {
            // Keeps DataSourceModel in step when the provider model swaps its data source, which
            // moves the subscription and refreshes the label.
            DataSourceModel = args.NewValue;
        }

        protected void OnUriModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            // Any property change on the contract model, such as a new Uri, re-derives both the
            // label and master availability from scratch.
            UpdateDataSourceName();
            UpdateIsMasterAvailable();
        }

        protected void OnMasterChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            // A master that is not a VisualPropertyValueModel becomes null through the cast, which
            // clears MasterRootModel and removes the child node.
            MasterProperty = args.NewValue as VisualPropertyValueModel;
        }

        protected void OnMasterPropertyCompositeChanged(object sender, IFWPropertyChangedEventArgs<VisualModel> args)
        {
            MasterRootModel = args.NewValue;
        }

        protected override void OnSelectionServiceItemSelected(object sender, IFWGenericEventArgs<ISelectableObject> e)
        {
            base.OnSelectionServiceItemSelected(sender, e);
            // The node is selected only when the selected object is this node's data source view
            // model; selecting anything else deselects it.
            IsSelected = e.Param == DataSource;
        }

        protected virtual void HandleModelChanged(DataSourceCollectionItemProviderModel refOldValue, DataSourceCollectionItemProviderModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.MasterChanged -= OnMasterChanged;
                refOldValue.DataSourceChanged -= OnDataSourceChanged;

                // Clearing these cascades: DataSourceModel set to null resets the label to "[Data
                // Feed]" and IsMasterAvailable to false, and MasterProperty set to null removes
                // and disposes the child node.
                DataSourceModel = null;
                MasterProperty = null;
            }

            if (refNewValue != null)
            {
                // The parent collection's design composite is acquired under a temporary tag only
                // for this lookup and released right after; the DataSource setter takes its own
                // reference. Model already returns refNewValue here because the field is assigned
                // before this handler runs.
                var collectionModel = refNewValue.Parent as CollectionModel;
                DesignLocalCollectionVM designComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(collectionModel, "CDPNd_HMC") as DesignLocalCollectionVM;
                DataSource = designComposite.GetDataSourceFromModel(Model);
                designComposite.RemoveReference("CDPNd_HMC");

                // Subscriptions are made before the initial values are read, so later changes
                // arrive through OnMasterChanged and OnDataSourceChanged.
                refNewValue.MasterChanged += OnMasterChanged;
                refNewValue.DataSourceChanged += OnDataSourceChanged;
                DataSourceModel = refNewValue.DataSource;
                MasterProperty = refNewValue.Master as VisualPropertyValueModel;
            }
        }

        protected virtual void HandleDataSourceChanged(DesignCollectionDataSourceVM refOldValue, DesignCollectionDataSourceVM refNewValue)
        {
            // The old data source view model loses its selection link and the reference this node
            // held on it under the "CDPNd_C" tag.
            if (refOldValue != null)
            {
                IsSelected = false;

                refOldValue.RemoveReference("CDPNd_C");
            }

            if (refNewValue != null)
            {
                // The reference is held for as long as this view model stays assigned, and the
                // node adopts its current selection state.
                refNewValue.AddReference("CDPNd_C");

                IsSelected = refNewValue.IsSelected;
            }
        }

        /// <summary>
        /// Both recomputations run even when the new value is null, which yields the "[Data Feed]"
        /// placeholder and IsMasterAvailable false.
        /// </summary>
        protected virtual void HandleDataSourceModelChanged(ContractModel refOldValue, ContractModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ModelPropertyModified -= OnUriModelPropertyModified;
            }

            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnUriModelPropertyModified;
            }

            UpdateDataSourceName();
            UpdateIsMasterAvailable();
        }

        /// <summary>
        /// Chooses the label from the runtime type of DataSourceModel.Uri. Detaching first stops a
        /// previously found external asset from still writing InterfaceAssetName. When the Uri is
        /// one of the three known types but lacks a PropertyPath or Uri data, no branch assigns,
        /// and DataSourceName keeps its previous value.
        /// </summary>
        private void UpdateDataSourceName()
        {
            DetachExternalAssetNameSource();
            if (DataSourceModel != null)
            {
                if (DataSourceModel.Uri is ExternalAssetPropertyValueModel)
                {
                    ExternalAssetPropertyValueModel externalUri = DataSourceModel.Uri as ExternalAssetPropertyValueModel;
                    if (externalUri.PropertyPath != null)
                    {
                        // Only the last path segment names the property, e.g.
                        // "Root/Items/Products" gives "Products".
                        string strPropertyName = externalUri.PropertyPath.Split('/').Last();
                        UpdateExternalAssetDataSourceName(externalUri.Composite, strPropertyName);
                        return;
                    }
                }
                else if (DataSourceModel.Uri is BindingPropertyValueModel)
                {
                    BindingPropertyValueModel internalUri = DataSourceModel.Uri as BindingPropertyValueModel;
                    if (internalUri.PropertyPath != null)
                    {
                        string strPropertyName = internalUri.PropertyPath.Split('/').Last();
                        // For a binding path ending in "Products" the label becomes "Products Data
                        // Feed".
                        DataSourceName = strPropertyName + " Data Feed";
                        return;
                    }
                }
                else if (DataSourceModel.Uri is ResourcePropertyValueModel)
                {
                    ResourcePropertyValueModel resourceUri = DataSourceModel.Uri as ResourcePropertyValueModel;
                    if (resourceUri.Data is Uri)
                    {
                        // The last Uri segment is URL-decoded and its slash removed, e.g. a last
                        // segment "My%20Images/" becomes "My Images/", then "My Images", and the
                        // label becomes "My Images Folder".
                        string strDataName = HttpUtility.UrlDecode((resourceUri.Data as Uri).Segments.Last());
                        strDataName = strDataName.Replace("/", "");
                        DataSourceName = strDataName + " Folder";
                        return;
                    }
                }
                else
                {
                    // A Uri of any other type, including null, gets the placeholder label.
                    DataSourceName = "[Data Feed]";
                    return;
                }
            }
            else
            {
                DataSourceName = "[Data Feed]";
            }
        }

        /// <summary>
        /// Builds the label for a property exposed by an external asset, starting from
        /// "&lt;property&gt; Data Feed" and refining it when the asset's design composite can be
        /// resolved; without the asset model, the locator or the service the raw property name is
        /// used.
        /// </summary>
        protected void UpdateExternalAssetDataSourceName(ExternalAssetModel refExternalAssetModel, string strPropertyName)
        {
            string strFinalDataSourceName = strPropertyName + " Data Feed";

            if ((refExternalAssetModel != null) && (ServicesLocator != null) && ServicesLocator.HasService<IDesignCompositeManager>())
            {
                DesignLocalCompositeVM designComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refExternalAssetModel, "CollDPN_SEDSN");
                if (designComposite != null)
                {
                    if (designComposite is DesignLocalExternalAssetVM)
                    {
                        DesignLocalExternalAssetVM designExternalAsset = designComposite as DesignLocalExternalAssetVM;
                        // The property's definition name replaces the raw path segment when it is
                        // present, e.g. "prodList" with definition name "Products" gives "Products
                        // Data Feed".
                        DesignPropertyVM designProperty = designComposite.GetModelProperty(strPropertyName);
                        if (designProperty != null && designProperty.Definition != null && !String.IsNullOrEmpty(designProperty.Definition.Name))
                        {
                            strPropertyName = designProperty.Definition.Name;
                            strFinalDataSourceName = strPropertyName + " Data Feed";
                        }
                        if (!String.IsNullOrEmpty(designExternalAsset.Name))
                        {
                            // When the asset has a name, the label becomes "<prop> of" and the
                            // asset name is shown through InterfaceAssetName and kept current by
                            // this handler. Only the most recent asset stays subscribed.
                            DetachExternalAssetNameSource();
                            m_refExternalAssetNameSource = designExternalAsset;
                            designExternalAsset.NameChanged += OnExternalAssetNameChanged;
                            // For example, an asset named "Catalog" with property "Products"
                            // yields DataSourceName "Products of" and InterfaceAssetName
                            // "Catalog".
                            strFinalDataSourceName = strPropertyName + " of";
                            InterfaceAssetName = designExternalAsset.Name;
                        }
                        if (designExternalAsset.IconsSet != null && !String.IsNullOrEmpty(designExternalAsset.IconsSet.Icon))
                        {
                            // The icon is copied only when the asset provides a non-empty one;
                            // otherwise InterfaceAssetIcon keeps its earlier value.
                            InterfaceAssetIcon = designExternalAsset.IconsSet.Icon;
                        }
                    }

                    // Releases the reference taken by GetDesignComposite with the same tag,
                    // whether or not the composite was an external asset.
                    designComposite.RemoveReference("CollDPN_SEDSN");
                }
            }
            // Assigned last so listeners see one final label rather than intermediate values.
            DataSourceName = strFinalDataSourceName;
        }

        /// <summary>
        /// The external asset whose NameChanged currently drives InterfaceAssetName; null when no
        /// asset is subscribed.
        /// </summary>
        private DesignLocalExternalAssetVM m_refExternalAssetNameSource = null;

        /// <summary>
        /// Called before each label recomputation and on Dispose, so at most one asset holds a
        /// handler pointing at this node.
        /// </summary>
        private void DetachExternalAssetNameSource()
        {
            if (m_refExternalAssetNameSource != null)
            {
                m_refExternalAssetNameSource.NameChanged -= OnExternalAssetNameChanged;
                m_refExternalAssetNameSource = null;
            }
        }

        private void OnExternalAssetNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // Null or empty names are ignored, so InterfaceAssetName keeps the last non-empty
            // asset name.
            if (!String.IsNullOrEmpty(args.NewValue))
            {
                InterfaceAssetName = args.NewValue;
            }
        }

        /// <summary>
        /// A master can be chosen only for a data source that exists and is not a resource folder:
        /// a binding Uri gives true, a resource Uri gives false, and a null DataSourceModel gives
        /// false.
        /// </summary>
        protected void UpdateIsMasterAvailable()
        {
            IsMasterAvailable = DataSourceModel != null &&
                               !(DataSourceModel.Uri is ResourcePropertyValueModel);
        }

        protected virtual void HandleMasterPropertyChanged(VisualPropertyValueModel refOldValue, VisualPropertyValueModel refNewValue)
        {
            if (refOldValue != null)
            {
                // Unsubscribes before clearing so the old property can no longer overwrite
                // MasterRootModel.
                refOldValue.CompositeChanged -= OnMasterPropertyCompositeChanged;

                MasterRootModel = null;
            }

            if (refNewValue != null)
            {
                // MasterRootModel is set from the new property's composite before subscribing, so
                // the child node exists immediately and later composite swaps arrive through
                // OnMasterPropertyCompositeChanged.
                MasterRootModel = refNewValue.Composite;
                refNewValue.CompositeChanged += OnMasterPropertyCompositeChanged;
            }
        }

        protected virtual void HandleMasterRootModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            UpdateMasterRootNodeFromModel();
        }

        /// <summary>
        /// This node owns its master root child: the old node is detached, removed from Items and
        /// disposed, and the new one is added and parented to this node.
        /// </summary>
        protected virtual void HandleMasterRootNodeChanged(BaseNodeVM refOldValue, BaseNodeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ParentNode = null;
                Items.Remove(refOldValue as IContainableNode);

                refOldValue.Dispose();
            }

            if (refNewValue != null)
            {
                Items.Add(refNewValue as IContainableNode);
                refNewValue.ParentNode = this;
            }
        }

        /// <summary>
        /// A fresh child view model is built on every MasterRootModel change, one level deeper than
        /// this node, e.g. a node at Level 2 creates its child at Level 3. Composite types other
        /// than asset and collection leave no child.
        /// </summary>
        protected void UpdateMasterRootNodeFromModel()
        {
            if (MasterRootModel is AssetModel)
            {
                MasterRootNode = new AssetNodeVM(MasterRootModel as AssetModel, ServicesLocator, Level + 1);
            }
            else if (MasterRootModel is CollectionModel)
            {
                MasterRootNode = new CollectionNodeVM(MasterRootModel as CollectionModel, ServicesLocator, Level + 1);
            }
            else
            {
                MasterRootNode = null;
            }
        }

        /// <summary>
        /// Setting Model to null already cascades through DataSourceModel, MasterProperty,
        /// MasterRootModel and MasterRootNode; the later assignments are no-ops when those are
        /// already null. DataSource is cleared explicitly because HandleModelChanged only clears
        /// DataSourceModel and MasterProperty for an old model, and clearing it releases the
        /// "CDPNd_C" reference.
        /// </summary>
        public override void Dispose()
        {
            Model = null;
            DataSource = null;
            DataSourceModel = null;
            MasterProperty = null;
            DetachExternalAssetNameSource();
            MasterRootModel = null;
            MasterRootNode = null;

            Items.ClearDisposingItems();

            // Runs after this node's own subscriptions and references are released.
            base.Dispose();
        }
    }
}
