/*
 * Flow-family container view model that gets focus tracking, previous/next navigation and the
 * focus-driven content relation from its focused base class, and adds a selection flag alongside
 * them. Selection is independent of focus: changing IsSelected never alters IsFocused or the
 * computed container/content relation. A change to IsSelected stores the field, calls the
 * overridable hook, sends the named property notification, then raises IsSelectedChanged.
 */
namespace SellaNex.Assets.Containers
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Containers.Containers;
    using SellaNex.Assets.Containers.ContainerFamilies;
    using SellaNex.Assets.Containers.Variations;
    using SellaNex.Attributes;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;

    #region IFWAssetFlowContainerVM

    /// <summary>
    /// Class defining IFWAssetFlowItems as containers
    /// </summary>
    [IFWComposer(IsBrowsable = true, DisplayedName = "Default")]
    [IFWContainerDefinition(Name = "Asset flow container", Family = typeof(IIFWAssetFlowContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    public class IFWAssetFlowContainerVM : IFWAbstractFocusedContainerVM, IIFWAssetFlowContainerFamily, IIFWListViewContainerFamily
    {
        /// <summary>
        /// Protected backing field; a direct write from a subclass skips every notification step in
        /// the IsSelected setter.
        /// </summary>
        protected bool m_refIsSelected;

        /// <summary>
        /// The override forwards both accessors to the base, adding only its own composer
        /// attribute.
        /// </summary>
        [IFWComposer(Description = "Toggle this asset's visibility", DisplayedName = "Visible", Category = "Initial view state", IsBrowsable = false)]
        public override bool IsVisible
        {
            get
            {
                return base.IsVisible;
            }

            set
            {
                base.IsVisible = value;
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_refIsSelected;
            }

            set
            {
                var refOldValue = m_refIsSelected;
                // Unlike IsFocused, there is no validation hook; the only gate is inequality, so
                // assigning false while already false does nothing.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        /// <summary>
        /// Occurs when the value of <see cref="IFWAssetFlowContainerVM.IsSelected"/> is changed
        /// </summary>           
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        /// <summary>
        /// Raises the <see cref="IFWAssetFlowContainerVM.IsSelectedChanged"/> event
        /// </summary>        
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            var event_ = IsSelectedChanged;
            if (event_ != null)
            {
                // The arguments carry the old value and then the new one, for example false then
                // true when an item becomes selected.
                event_(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to respond when the property <see cref="IFWAssetFlowContainerVM.IsSelected"/> changes.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }

 
    }
    #endregion // IFWAssetFlowContainerVM
}
