/*
 * A panel category that hides asset items marked unavailable and passes non-asset items; asset
 * items that are available go on to the base filter. SortName follows Name and is re-announced on
 * rename.
 */
using SellaNex.Composer.Common.Workspace.Panels;

namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
    public class ExternalAssetCategoryVM : PanelItemsCategoryVM
    {
        public virtual string SortName { get { return Name; } }

        #region Fields
        protected bool m_bFilterUnavailableItem = true;
        #endregion

        #region Constructor
        public ExternalAssetCategoryVM(string name) : base(name)
        { }
        #endregion

        #region Methods
        protected override void HandleNameChanged(string refOldValue, string refNewValue)
        {
            base.HandleNameChanged(refOldValue, refNewValue);
            NotifyPropertyChanged("SortName");
        }

        protected override bool InternalFilterItem(object item)
        {
            AbstractRepositoryInterfaceAssetPanelItem panel = item as AbstractRepositoryInterfaceAssetPanelItem;
            if (panel == null)
                return true;
            // While the flag is true, any item with IsAvailable false is hidden before the base
            // filter runs.
            if (m_bFilterUnavailableItem && !panel.IsAvailable) return false;
            return base.InternalFilterItem(item);
        }
        #endregion
    }
}
