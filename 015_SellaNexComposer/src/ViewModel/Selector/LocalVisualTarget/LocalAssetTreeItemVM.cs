/*
 * Shows an asset as a tree item and keeps its icons in step with the asset's design composite
 * definition, which it gets from the IDesignCompositeManager service. Assigning Definition drives
 * the whole flow. HandleDefinitionChanged moves the "LATI_Def" reference and the IconsSetChanged
 * subscription from the old definition to the new one, then refreshes Icon and IconOver. Only
 * after that do property-change notification and DefinitionChanged fire. Dispose sets Definition
 * to null, which releases both the reference and the subscription.
 */
namespace SellaNex.Composer.ViewModel.Selector.LocalVisualTarget
{
    #region Using Directives

    using SellaNex.Composer.Common;
    using SellaNex.Composer.Common.Interfaces.Services;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.SystemCore;

    #endregion

    /// <summary>
    /// LocalAssetTreeItemVM
    /// </summary>
    public class LocalAssetTreeItemVM: LocalTreeItemVM
    {

        #region Attributes

        /// <summary>
        /// Only written through the Definition setter, so that adding and removing references and
        /// event wiring always happen in pairs.
        /// </summary>
        protected DesignCompositeDefinitionVM m_refDefinition = null;
        #endregion

        #region Properties

        public DesignCompositeDefinitionVM Definition
        {
            get { return m_refDefinition; }
            protected set
            {
                // The old value is captured before assignment so that both the handler and the
                // event receive the old and new pair.
                DesignCompositeDefinitionVM refOldValue = m_refDefinition;
                if (m_refDefinition != value)
                {
                    m_refDefinition = value;
                    // The handler runs before notifications, so listeners already see updated
                    // icons.
                    HandleDefinitionChanged(refOldValue, m_refDefinition);
                    this.NotifyPropertyChanged("Definition");
                    RaiseDefinitionChanged(refOldValue, m_refDefinition);
                }
            }
        }

        #endregion

        #region Delegates and Events

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected void RaiseDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            if (DefinitionChanged != null)
            {
                DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignCompositeDefinitionVM>(refOldValue, refNewValue));
            }
        }
        public event IFWPropertyChangedEventHandler<DesignCompositeDefinitionVM> DefinitionChanged;

        #endregion

        #region Constructor

        public LocalAssetTreeItemVM(SellaNex.Presentation.Model.Visuals.AssetModel refAssetModel,
                                    CompositeModel refAttachedObject,
                                    IIFWServicesLocator refServiceLocator,
                                    SelectorTreeTypes eTreeType)
            : base(refAssetModel, refAttachedObject , refServiceLocator , eTreeType)
        {
            // Assigning through the setter makes HandleDefinitionChanged add the lasting
            // "LATI_Def" reference and hook icon-set changes.
            Definition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refAssetModel, "LoAsTrIt_Ctor");
            if (Definition != null)
            {
                // Matches the "LoAsTrIt_Ctor" tag passed to the manager above, so the only
                // reference this item keeps is "LATI_Def".
                Definition.RemoveReference("LoAsTrIt_Ctor");
            }
        }
        #endregion

        #region EventHandler
        /// <summary>
        /// Reapplies the icons whenever the definition's icon set is replaced.
        /// </summary>
        protected void OnDefinitionIconsSetChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Composer.Common.Infos.IconsSetDefinition> args)
        {
            UpdateIcons();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Unhooks from the old definition before hooking the new one. Either side may be null: old
        /// is null on first assignment in the constructor, and new is null from Dispose.
        /// </summary>
        protected virtual void HandleDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            if(refOldValue != null)
            {
                refOldValue.IconsSetChanged -= this.OnDefinitionIconsSetChanged;
                refOldValue.RemoveReference("LATI_Def");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("LATI_Def");
                refNewValue.IconsSetChanged += this.OnDefinitionIconsSetChanged;
            }
            this.UpdateIcons();
        }

        /// <summary>
        /// When there is no definition or icon set, Icon and IconOver keep their current values
        /// rather than being cleared.
        /// </summary>
        protected void UpdateIcons()
        {
            if (Definition != null && Definition.IconsSet != null)
            {
                Icon = Definition.IconsSet.SmallIcon;
                IconOver = Definition.IconsSet.SmallIconOver;
            }
        }

        /// <summary>
        /// The base is disposed first. Nulling Definition then unsubscribes and removes the
        /// "LATI_Def" reference.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Definition = null;
        }
        #endregion
    }
}
