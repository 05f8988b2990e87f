/*
 * Carousel container view model: its attributes register it as the default variation of the
 * carousel family, and it adds a selection flag to a focused container. Setting IsSelected to a
 * new value stores it, calls the HandleIsSelectedChanged hook, sends a property-change
 * notification, and then raises IsSelectedChanged with the old and new values. Setting the same
 * value does nothing. IsVisible only passes through to the base, and the override lets it carry a
 * composer attribute that hides it from the composer.
 */
using System;
using System.ComponentModel;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers
{
    [IFWContainerDefinition(Name = "Carousel container", Family = typeof(IIFWCarouselContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    [Serializable]
    public class IFWCarouselContainerVM : IFWAbstractFocusedContainerVM, IIFWCarouselContainerFamily, IIFWDefaultContainerVariation
    {
        #region Properties
        /// <summary>
        /// Flag that indicates if the container is visible
        /// </summary>
        [IFWComposer(Description = "Toggle this asset's visibility", IsBrowsable = false, DisplayedName = "Visible", Category = "Initial view state")]
        public override Boolean IsVisible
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

        /// <summary>
        /// Describes whether this item is selected under this container or not.
        /// </summary>
        protected Boolean m_refIsSelected = false;

        /// <summary>
        /// Gets or sets the IsSelected value.
        /// </summary>
        public Boolean IsSelected
        {
            get { return m_refIsSelected; }
            set
            {
                // The old value is captured before the write so the hook and the event can report
                // both values.
                Boolean refOldValue = m_refIsSelected;
                // An equal value skips everything below, so a repeated set fires no hook,
                // notification or event.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    // The hook runs before any outside listener, so subclasses see the change
                    // first.
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }
        #endregion

        #region IIFWCarouselContainerFamily Members (event)


        /// <summary>
        /// Declares a PropertyChangedEventHandler for the "IsSelected" property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> IsSelectedChanged = null;

        protected void RaiseIsSelectedChanged(Boolean refOldValue, Boolean refNewValue)
        {
            // With no subscribers the event is null, so this check keeps the raise from throwing.
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; subclasses override it to react to selection changes.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(Boolean refOldValue, Boolean refNewValue) { }
        #endregion

    }
}
