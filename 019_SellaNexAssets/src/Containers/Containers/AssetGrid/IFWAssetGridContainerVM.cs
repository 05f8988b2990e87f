/*
 * Grid-family container view model that adds a selection flag to an indexed container with no
 * focus handling. Changing IsSelected follows a fixed order: store the field, call the overridable
 * hook, send the named property notification, then raise the typed IsSelectedChanged event
 * carrying the old and new values.
 */
namespace SellaNex.Assets.Containers.Containers.AssetGrid
{
    using SellaNex.Assets.Attributes;    
    using SellaNex.Assets.Containers.ContainerFamilies;
    using SellaNex.Assets.Containers.Variations;
    using SellaNex.Attributes;    
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;    

    /// <summary>
    /// Class defining IFWAssetGridItems as containers
    /// </summary>    
    [IFWContainerDefinition(Name = "Asset grid container", Family = typeof(IIFWAssetGridContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    [IFWComposer(IsBrowsable = true, DisplayedName = "Default")]
    public class IFWAssetGridContainerVM : IFWAbstractWithoutFocusContainerVM, IIFWAssetGridContainerFamily
    {
        /// <summary>
        /// Backing field for IsSelected; a subclass that writes it directly bypasses the hook, the
        /// notification and the event.
        /// </summary>
        protected bool m_refIsSelected;

        /// <summary>
        /// Both accessors forward to the base property, so behavior is unchanged; only the
        /// attribute metadata attached here differs.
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
                // Assigning the current value does nothing, so setting true twice raises nothing
                // the second time.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    // The hook runs after the field is stored but before listeners are told, so an
                    // override already sees the new value.
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        /// <summary>
        /// Occurs when the value of <see cref="IFWAssetGridContainerVM.IsSelected"/> is changed
        /// </summary>           
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        /// <summary>
        /// Raises the <see cref="IFWAssetGridContainerVM.IsSelectedChanged"/> event
        /// </summary>        
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            // Reading the delegate into a local once means the null check and the call use the
            // same handler list.
            var event_ = IsSelectedChanged;
            if (event_ != null)
            {
                event_(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to respond when the property <see cref="IFWAssetGridContainerVM.IsSelected"/> changes.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }

 
    }
    
}
