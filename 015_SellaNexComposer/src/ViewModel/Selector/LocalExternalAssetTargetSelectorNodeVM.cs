/*
 * Builds a selectable tree of the current presentation's local external assets and shared
 * contracts, grouped by category, and turns a leaf selection into a TargetModel. The constructor
 * resolves IPresentationService. If a presentation exists, it copies both sources into
 * ExternalAssets, creates one group per distinct category, then fills each group with tree items
 * whose IsSelectedChanged is wired to OnIsSelectedChanged. Selecting a leaf sets
 * SelectedExternalAsset and then TargetModel. The TargetModel setter calls
 * HandleTargetModelChanged, which resolves the matching design composite into SelectedItem and
 * syncs every leaf's IsSelected flag through UpdateSelection. When the node itself loses
 * selection, SelectedItem and TargetModel are cleared.
 */
#region

using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Utilities;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Composer.ViewModel.TreeStructure;
using System.Collections.Concurrent;
using Google.Apis.Discovery;
using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion

namespace SellaNex.Composer.ViewModel.Selector
{
    /// <summary>
    /// Composite selector node whose children are the category groups in Groups; it satisfies
    /// ILabelledNode through Label.
    /// </summary>
    public class LocalExternalAssetTargetSelectorNodeVM : CompositeSelectorNodeVM, ILabelledNode
    {
        #region Public properties

        /// <summary>
        /// Used for IPresentationService and IDesignCompositeManager and passed to every tree item;
        /// the constructor dereferences it at once, so it must be non-null.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #region string Label

        // backing field
        protected string m_refLabel;

        /// <summary>
        /// Declared with new, so it hides an inherited LabelChanged; code holding a base-typed
        /// reference subscribes to the inherited event, not this one.
        /// </summary>
        public new event IFWPropertyChangedEventHandler<string> LabelChanged;

        // protected method
        protected void RaiseLabelChanged(string refOldValue, string refNewValue)
        {
            if (LabelChanged != null)
            {
                LabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        // public property
        public string Label
        {
            get { return this.m_refLabel; }
            set
            {
                var refOldValue = this.m_refLabel;

                // Assigning the current value does nothing, so no notification or event fires;
                // otherwise NotifyPropertyChanged runs before LabelChanged, and handlers receive
                // the previous value.
                if (this.m_refLabel != value)
                {
                    this.m_refLabel = value;
                    NotifyPropertyChanged("Label");
                    RaiseLabelChanged(refOldValue, this.m_refLabel);
                }
            }
        }

        #endregion string Label

        #region IFWObservableCollection<DesignLocalCompositeVM> ExternalAssets
        /// <summary>
        /// Initialized eagerly so the constructor can Add without a null check; the constructor
        /// swaps in a fresh instance through the setter when a presentation exists.
        /// </summary>
        protected IFWObservableCollection<DesignLocalCompositeVM> m_refExternalAssets = new IFWObservableCollection<DesignLocalCompositeVM>();

        public IFWObservableCollection<DesignLocalCompositeVM> ExternalAssets
        {
            get
            {
                return m_refExternalAssets;
            }

            set
            {
                if (m_refExternalAssets != value)
                {
                    m_refExternalAssets = value;
                    NotifyPropertyChanged("ExternalAssets");
                }
            }
        }

        #endregion ExternalAssets

        #region IFWObservableCollection<ExternalAssetsGroupDefinition> Groups
        /// <summary>
        /// Holds one entry per distinct category string; the constructor finds groups by exact,
        /// case-sensitive == comparison on Category.
        /// </summary>
        protected IFWObservableCollection<ExternalAssetsGroupDefinition> m_refGroups = new IFWObservableCollection<ExternalAssetsGroupDefinition>();

        // public property
        public IFWObservableCollection<ExternalAssetsGroupDefinition> Groups
        {
            get
            {
                return m_refGroups;
            }

            set
            {
                if (m_refGroups != value)
                {
                    m_refGroups = value;
                    NotifyPropertyChanged("Groups");
                }
            }
        }
        #endregion Groups



        #region TreeItemVM SelectedExternalAsset

        // backing field
        protected TreeItemVM m_refSelectedExternalAsset;

        /// <summary>
        /// Raised after the PropertyChanged notification for SelectedExternalAsset, with the old
        /// and new leaf.
        /// </summary>
        public event IFWPropertyChangedEventHandler<TreeItemVM> SelectedExternalAssetChanged;

        // protected method
        protected void RaiseSelectedExternalAssetChanged(TreeItemVM refOldValue, TreeItemVM refNewValue)
        {
            if (SelectedExternalAssetChanged != null)
            {
                SelectedExternalAssetChanged(this, new IFWPropertyChangedEventArgs<TreeItemVM>(refOldValue, refNewValue));
            }
        }

        // public property
        public TreeItemVM SelectedExternalAsset
        {
            get { return this.m_refSelectedExternalAsset; }
            set
            {
                var refOldValue = this.m_refSelectedExternalAsset;

                if (this.m_refSelectedExternalAsset != value)
                {
                    this.m_refSelectedExternalAsset = value;
                    NotifyPropertyChanged("SelectedExternalAsset");
                    RaiseSelectedExternalAssetChanged(refOldValue, this.m_refSelectedExternalAsset);
                }
            }
        }
        #endregion TreeItemVM SelectedExternalAsset

        #region CompositeModel TargetModel

        // backing field
        protected SellaNex.Presentation.Model.Common.CompositeModel m_refTargetModel;

        public event IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Common.CompositeModel> TargetModelChanged;

        // protected method
        protected void RaiseTargetModelChanged(SellaNex.Presentation.Model.Common.CompositeModel refOldValue, SellaNex.Presentation.Model.Common.CompositeModel refNewValue)
        {
            if (TargetModelChanged != null)
            {
                TargetModelChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Common.CompositeModel>(refOldValue, refNewValue));
            }
        }

        // public property
        public SellaNex.Presentation.Model.Common.CompositeModel TargetModel
        {
            get { return this.m_refTargetModel; }
            set
            {
                var refOldValue = this.m_refTargetModel;

                // Only a different value does any work. HandleTargetModelChanged runs before the
                // notification and the TargetModelChanged event, so listeners already see an
                // updated SelectedItem and leaf flags. If UpdateSelection sets a leaf's IsSelected
                // and that raises IsSelectedChanged, OnIsSelectedChanged assigns the same model
                // back; this check turns that back-assignment into a no-op.
                if (this.m_refTargetModel != value)
                {
                    this.m_refTargetModel = value;
                    this.HandleTargetModelChanged(refOldValue, this.m_refTargetModel);
                    this.NotifyPropertyChanged("TargetModel");
                    this.RaiseTargetModelChanged(refOldValue, this.m_refTargetModel);
                }
            }
        }
        #endregion CompositeModel TargetModel
        #endregion Public properties
        #region Constructor

        /// <summary>
        /// Constructor of LocalExternalAssetTargetSelectorNodeVM
        /// </summary>
        /// <param name="refServicesLocator"></param>
        public LocalExternalAssetTargetSelectorNodeVM(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
            // Without a presentation, ExternalAssets and Groups stay empty and Label stays null.
            if (this.ServicesLocator.Resolve<IPresentationService>().Presentation != null)
            {
                ExternalAssets = new IFWObservableCollection<DesignLocalCompositeVM>();
                // ExternalAssets receives items from both collections, so it mixes external assets
                // and shared contracts.
                IFWObservableCollection<DesignLocalExternalAssetVM> refPresentationExternalAssets = this.ServicesLocator.Resolve<IPresentationService>().Presentation.ExternalAssets;
                IFWObservableCollection<DesignLocalSharedContractVM> refPresentationSharedContracts = this.ServicesLocator.Resolve<IPresentationService>().Presentation.SharedContracts;

                if (refPresentationExternalAssets != null)
                {
                    foreach (var designExternalAsset in refPresentationExternalAssets)
                    {
                        ExternalAssets.Add(designExternalAsset);
                        if (designExternalAsset.ExternalAssetType != null)
                        {
                            // Category rule: start from the type Name. If the type has a catalog
                            // with a descriptor, use the descriptor's Category when it is not
                            // blank, otherwise the descriptor's Name. Example: type Name "A",
                            // descriptor Category "  ", descriptor Name "B" gives "B".
                            var strCategory = designExternalAsset.ExternalAssetType.Name;
                            if (designExternalAsset.ExternalAssetType.Catalog != null
                                && designExternalAsset.ExternalAssetType.Catalog.Descriptor != null)
                            {
                                if (!string.IsNullOrWhiteSpace(designExternalAsset.ExternalAssetType.Catalog.Descriptor.Category))
                                {
                                    strCategory = designExternalAsset.ExternalAssetType.Catalog.Descriptor.Category;
                                }
                                else
                                {
                                    strCategory = designExternalAsset.ExternalAssetType.Catalog.Descriptor.Name;
                                }
                            }
                            // The first pass only creates groups; assets that share a category
                            // collapse into one group.
                            var theGroup = Groups.Where(groupItem => groupItem.Category == strCategory).FirstOrDefault();
                            if (theGroup == null)
                            {
                                var newGroup = new ExternalAssetsGroupDefinition(strCategory, new IFWObservableCollection<TreeItemVM>());
                                Groups.Add(newGroup);
                            }

                        }
                    }
                    // The second pass places each asset into the group whose Category matches.
                    // Groups are distinct, so an asset lands in at most one of them, at a cost of
                    // groups times assets. At this point Groups holds only the external-asset
                    // categories.
                    foreach (var itemGroup in Groups)
                    {
                        foreach (var designExternalAsset in refPresentationExternalAssets)
                        {
                            if (designExternalAsset.ExternalAssetType != null)
                            {
                                var strCategory = designExternalAsset.ExternalAssetType.Name;

                                if (designExternalAsset.ExternalAssetType.Catalog != null
                                    && designExternalAsset.ExternalAssetType.Catalog.Descriptor != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(designExternalAsset.ExternalAssetType.Catalog.Descriptor.Category))
                                    {
                                        strCategory = designExternalAsset.ExternalAssetType.Catalog.Descriptor.Category;
                                    }
                                    else
                                    {
                                        strCategory = designExternalAsset.ExternalAssetType.Catalog.Descriptor.Name;
                                    }
                                }

                                // Requires a Catalog. An asset whose type has no Catalog still
                                // created a group from its type Name above, but it is not added
                                // here, so that group can stay empty.
                                if (designExternalAsset.ExternalAssetType.Catalog != null && strCategory == itemGroup.Category)
                                {
                                    var localExternalAsset = new LocalExternalAssetTreeItemVM(designExternalAsset.Model as Presentation.Model.Contracts.ExternalAssetModel, this.ServicesLocator, designExternalAsset.ExternalAssetType);
                                    itemGroup.ExternalAssets.Add(localExternalAsset);

                                    // This subscription is how clicking a leaf reaches
                                    // OnIsSelectedChanged and becomes the TargetModel.
                                    localExternalAsset.IsSelectedChanged += OnIsSelectedChanged;
                                }
                            }
                        }
                    }

                    // Both populated sources assign the same label; the setter's equality check
                    // makes the second assignment raise nothing.
                    Label = "ZZZY";
                }

                if (refPresentationSharedContracts != null)
                {
                    foreach (var designSharedContracts in refPresentationSharedContracts)
                    {
                        ExternalAssets.Add(designSharedContracts);

                        // Shared contract category: the model Name, unless the definition is an
                        // analytics shared contract definition, whose Category then wins even when
                        // blank. Unlike the external-asset rule, there is no fallback here.
                        string strCategory = designSharedContracts.Model.Name;

                        if (designSharedContracts.Definition is DesignLocalAnalyticsSharedContractDefinitionVM)
                        {
                            strCategory = (designSharedContracts.Definition as DesignLocalAnalyticsSharedContractDefinitionVM).Category;
                        }

                        var theGroup = Groups.Where(groupItem => groupItem.Category == strCategory).FirstOrDefault();
                        if (theGroup == null)
                        {
                            var newGroup = new ExternalAssetsGroupDefinition(strCategory, new IFWObservableCollection<TreeItemVM>());
                            Groups.Add(newGroup);
                        }
                    }

                    // This loop walks all Groups, including the external-asset groups, so a shared
                    // contract whose category equals an external-asset category joins that
                    // existing group.
                    foreach (var itemGroup in Groups)
                    {
                        foreach (var designSharedContracts in refPresentationSharedContracts)
                        {
                            string strCategory = designSharedContracts.Model.Name;

                            if (designSharedContracts.Definition is DesignLocalAnalyticsSharedContractDefinitionVM)
                            {
                                strCategory = (designSharedContracts.Definition as DesignLocalAnalyticsSharedContractDefinitionVM).Category;
                            }

                            // Shared contracts have no catalog condition, so each one lands in its
                            // matching group.
                            if (strCategory == itemGroup.Category)
                            {
                                var localSharedContract = new LocalSharedContractTreeItemVM(designSharedContracts.Model as Presentation.Model.Contracts.ContractModel, this.ServicesLocator);
                                itemGroup.ExternalAssets.Add(localSharedContract);
                                localSharedContract.IsSelectedChanged += OnIsSelectedChanged;
                            }
                        }
                    }

                    Label = "ZZZY";
                }



            }
        }

        #endregion Constructor

        #region Event

        /// <summary>
        /// Only transitions to selected are handled; deselection events are ignored, so TargetModel
        /// keeps the last pick until it is reassigned or cleared. SelectedExternalAsset is set
        /// before TargetModel, so TargetModel listeners already see the leaf. Senders of any other
        /// type are ignored.
        /// </summary>
        protected void OnIsSelectedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue)
            {
                if (sender is LocalExternalAssetTreeItemVM)
                {
                    this.SelectedExternalAsset = sender as LocalExternalAssetTreeItemVM;
                    this.TargetModel = (sender as LocalExternalAssetTreeItemVM).Model as Presentation.Model.Contracts.ExternalAssetModel;
                }
                else if (sender is LocalSharedContractTreeItemVM)
                {
                    this.SelectedExternalAsset = sender as LocalSharedContractTreeItemVM;
                    this.TargetModel = (sender as LocalSharedContractTreeItemVM).Model as Presentation.Model.Contracts.ContractModel;
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can change how a new target is resolved. The inherited Select
        /// command runs first. The key passed to GetDesignComposite is released right away with
        /// RemoveReference under the same key, and only when a composite came back. A null target
        /// clears SelectedItem. UpdateSelection reads the TargetModel field, which the setter has
        /// already assigned, so it equals refNewValue.
        /// </summary>
        protected virtual void HandleTargetModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (refNewValue != null)
            {
                Select.Execute(null);
                SelectedItem = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue, "LExAsSNd_HTMLC");

                if (SelectedItem != null)
                {
                    // No need to keep reference anymore
                    SelectedItem.RemoveReference("LExAsSNd_HTMLC");
                }
            }
            else
            {
                SelectedItem = null;
            }

            UpdateSelection(TargetModel);
        }

        /// <summary>
        /// Walks every leaf in every group. Leaves whose Model equals refTargetModel under ==
        /// become selected and all others become deselected; a null argument deselects every leaf
        /// with a non-null model.
        /// </summary>
        protected void UpdateSelection(CompositeModel refTargetModel)
        {
            foreach (var itemGroup in Groups)
            {
                foreach (var designExternalAsset in itemGroup.ExternalAssets)
                {
                    if (designExternalAsset.Model == refTargetModel)
                    {
                        designExternalAsset.IsSelected = true;
                    }
                    else
                    {
                        designExternalAsset.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Raises SelectItemForModelEventArgs from the selected leaf. The model is cast with as, so
        /// it is null unless TargetModel is an ExternalAssetModel.
        /// </summary>
        protected void UpdateSpaceTreeSelection()
        {
            if (SelectedExternalAsset != null)
            {
                SelectedExternalAsset.RaiseEvent(new SelectItemForModelEventArgs(SelectedExternalAsset, TargetModel as Presentation.Model.Contracts.ExternalAssetModel));
            }
        }

        /// <summary>
        /// Runs the base handling first, then resyncs the leaf flags.
        /// </summary>
        protected override void HandleSelectedItemChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            // call inherited method
            base.HandleSelectedItemChanged(refOldValue, refNewValue);

            // A null new value also takes this branch, because is is false for null. It clears
            // SelectedExternalAsset and restores leaf flags from TargetModel. Otherwise, leaves
            // whose model matches the new item's Model are highlighted.
            if (!(refNewValue is DesignLocalExternalAssetVM))
            {
                SelectedExternalAsset = null;
                UpdateSelection(TargetModel);
            }
            else
            {
                UpdateSelection((refNewValue as DesignLocalExternalAssetVM).Model);
            }
        }

        /// <summary>
        /// Checks the IsSelected property after the base call. Clearing TargetModel reruns
        /// HandleTargetModelChanged, which sets SelectedItem to null again and deselects every leaf
        /// that has a model.
        /// </summary>
        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            // call inherited method
            base.HandleIsSelectedChanged(refOldValue, refNewValue);

            if (!IsSelected)
            {
                SelectedItem = null;
                TargetModel = null;
            }
        }

        #endregion Event
    }
}
