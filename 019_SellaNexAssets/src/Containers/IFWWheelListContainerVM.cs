/*
 * Viewmodel for a wheel-list container built on the focused container base; it adds a selection
 * flag and re-exposes visibility with composer metadata. A selection change follows one sequence:
 * the field write, a virtual Handle hook, NotifyPropertyChanged, then a typed event carrying the
 * old and new values.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using System.ComponentModel;

namespace SellaNex.Assets.Containers
{
    [IFWContainerDefinition(Name = "WheelList container", Family = typeof(IIFWWheelListContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    public class IFWWheelListContainerVM : Containers.IFWAbstractFocusedContainerVM, IIFWWheelListContainerFamily
    {
        protected bool m_refIsSelected;
        /// <summary>
        /// Specifies if the target object has been currently selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_refIsSelected;
            }
            set
            {
                bool refOldValue = m_refIsSelected;
                // Assigning the current value skips the whole block, so repeated sets with the
                // same value raise no hook, notification or event.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    // The hook runs before notification, so a subclass sees the new value and can
                    // update related state before bindings and IsSelectedChanged handlers react.
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            // When nothing has subscribed, the event is null and the call is skipped.
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }





        /// <summary>
        /// Overridden only to hide the property from composer browsing; both accessors forward to
        /// the base.
        /// </summary>
        [IFWComposer(IsBrowsable = false, Category = "Initial view state", DisplayedName = "Visible", Description = "Toggle this asset's visibility")]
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
    }
}
