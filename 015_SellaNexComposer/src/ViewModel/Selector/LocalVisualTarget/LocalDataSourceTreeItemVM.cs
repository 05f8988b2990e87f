/*
 * Represents a data source provider in the selector tree as a branch with a single child, Root.
 * Root is built from the composite that owns the provider's master visual property value. On each
 * Model change, the old Root is cleared and UpdateRoot rebuilds it after the base handler has run.
 * Root becomes a collection node or an asset node, or stays null when the master is missing or is
 * not a visual property value. Expansion refreshes are forwarded to Root when it is a branch.
 */
using System;
using System.Runtime.CompilerServices;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Properties;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.ViewModel.Selector.LocalVisualTarget
{
    public class LocalDataSourceTreeItemVM : LocalBranchTreeItemVM
    {
        #region Root DP
        [IFWRegisterChild]
        public LocalTreeItemVM Root
        {
            get
            {
                return m_refRoot;
            }
            set
            {
                // HandleRootChanged runs before PropertyChanged and RootChanged, so subclasses can
                // react before any listener is notified.
                var refOldValue = m_refRoot;
                if (m_refRoot != value)
                {
                    m_refRoot = value;
                    HandleRootChanged(refOldValue, m_refRoot);
                    NotifyPropertyChanged("Root");
                    RaiseRootChanged(refOldValue, m_refRoot);
                }
            }
        }
        protected LocalTreeItemVM m_refRoot;
        public event IFWPropertyChangedEventHandler<LocalTreeItemVM> RootChanged;
        protected void RaiseRootChanged(LocalTreeItemVM refOldValue, LocalTreeItemVM refNewValue)
        {
            if (RootChanged != null)
            {
                RootChanged(this, new IFWPropertyChangedEventArgs<LocalTreeItemVM>(refOldValue, refNewValue));
            }
        }
        #endregion // Root DP

        #region Construction & Destruction

        public LocalDataSourceTreeItemVM(DataSourceCollectionItemProviderModel refDataSourceProviderModel, CompositeModel refAttachedObject, IIFWServicesLocator refServiceLocator, SelectorTreeTypes eTreeType)
            : base(refDataSourceProviderModel, refAttachedObject, refServiceLocator, eTreeType)
        {
        }

        #endregion // Construction & Destruction

        #region Model DP helpers
        /// <summary>
        /// The base handler runs first so that Model already holds the new value when UpdateRoot
        /// reads it. The old Root is cleared before the new one is built.
        /// </summary>
        protected override void HandleModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
            if (refOldValue != null)
                Root = null;
            if (refNewValue != null)
                UpdateRoot();
        }
        #endregion // Model DP helpers

        #region Root DP helpers
        /// <summary>
        /// An empty hook that subclasses can override; it receives the previous and new Root on
        /// every actual change.
        /// </summary>
        protected virtual void HandleRootChanged(LocalTreeItemVM refOldValue, LocalTreeItemVM refNewValue)
        {

        }
        #endregion // Root DP helpers

        #region Update of the visual root
        /// <summary>
        /// Does nothing unless Model is a data source provider whose Master is a
        /// VisualPropertyValueModel, so Root keeps its current value in that case. When the
        /// master's Composite is a collection or an asset, the matching node is created with this
        /// node's AttachedObject, locator and tree type. Any other Composite, including null,
        /// throws.
        /// </summary>
        protected void UpdateRoot()
        {
            if (Model != null && Model is DataSourceCollectionItemProviderModel &&
                (Model as DataSourceCollectionItemProviderModel).Master != null &&
                (Model as DataSourceCollectionItemProviderModel).Master is VisualPropertyValueModel)
            {
                VisualModel refTarget = ((Model as DataSourceCollectionItemProviderModel).Master as VisualPropertyValueModel).Composite;
                if (refTarget is CollectionModel)
                {
                    Root = new LocalCollectionTreeItemVM(refTarget as CollectionModel, AttachedObject, ServicesLocator, m_eTreeType);
                    return;
                }
                if (refTarget is AssetModel)
                {
                    Root = new LocalAssetTreeItemVM(refTarget as AssetModel, AttachedObject, ServicesLocator, m_eTreeType);
                    return;
                }
                throw new Exception("Unexcepted master visual type !");
            }
        }
        #endregion

        #region Runtime behaviors implementation
        /// <summary>
        /// Root may be null or a leaf node, so the refresh is forwarded only when it is a branch.
        /// </summary>
        public override void RefreshBranchContentIsExpanded()
        {
            base.RefreshBranchContentIsExpanded();
            if (Root != null && Root is LocalBranchTreeItemVM)
                (Root as LocalBranchTreeItemVM).RefreshBranchContentIsExpanded();
        }
        #endregion

        #region Disposition
        /// <summary>
        /// Delegates entirely to the base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
