/*
 * Defines the static scatter-view container view model. It derives from the plain scatter-view
 * base rather than the manipulable one and sets an Incompatible content relation and a static
 * relative Z index. Height and width coercion only clamp negatives to zero. The min and max change
 * handlers are overridden to do nothing. It adds an IsHitTestVisible flag with enable, disable and
 * toggle actions, and each change runs validate, handle, notify, then raise.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using System.ComponentModel;
using System.Linq;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.ContainerVariations;
using SellaNex.Assets.Containers.Variations;
using SellaNex.SystemCore.Reflection;
using SellaNex.MVVM.ViewModel;
namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// IFWStaticScatterViewContainerVM allows developers to have a pinned container. 
    /// The assets cannot be moved, resized or rotated.
    /// </summary>
    #region Container definition
    [IFWContainerDefinition(
        Name = "Static scatter view container",
        Family = typeof(IIFWScatterViewContainerFamily),
        Variation = typeof(IIFWStaticContainerVariation))]
    #endregion
    [IFWComposer(DisplayedName = "Static", IsBrowsable = true, Description = "Cannot be moved, resized or rotated")]
    public class IFWStaticScatterViewContainerVM : IFWAbstractScatterViewContainerVM,IIFWStaticContainerVariation
    {
        public IFWStaticScatterViewContainerVM()
        {
            // Incompatible here, where the free and pinnable scatter containers use Compatible.
            // RelativeZIndex.Static is set only by this container among those shown.
            ContainerContentRelation = ContainerContentRelations.Incompatible;
            RelativeZIndex = IFWRelativeZIndex.Static;
        }

        protected override double CoerceHeightValue(double refCandidateValue)
        {
            // Only the lower bound is enforced, and the base coercion is not called. For example,
            // -20 becomes 0 and 150 stays 150, whatever the min and max height are.
            refCandidateValue = Math.Max(refCandidateValue, 0);

            return refCandidateValue;
        }

        protected override double CoerceWidthValue(double refCandidateValue)
        {
            // Same clamp as the height: -5 becomes 0, 0 stays 0, and any positive width passes
            // unchanged.
            refCandidateValue = Math.Max(refCandidateValue, 0);

            return refCandidateValue;
        }

        #region Proprietes

        #region IsHitTestVisible

        /// <summary>
        /// Gets or sets a value indicating if the asset is visible to interactivity
        /// </summary>
        [IFWComposer(IsBrowsable = true, Description = "Indicates if the asset is visible to interactivity", DisplayedName = "Visible to interactivity", Category = " ")]
        [IFWViewModelInterfaceProperty]
        public bool IsHitTestVisible
        {
            get { return m_refIsHitTestVisible; }

            set
            {
                bool refOldValue = m_refIsHitTestVisible;
                // The default validation blocks assignments that repeat the current value, so
                // EnableHitTestVisible on an already hit-test-visible container raises nothing.
                if (ValidateIsHitTestVisibleChange(refOldValue, value))
                {
                    this.m_refIsHitTestVisible = value;
                    // The hook runs first, then the property notification, then the typed event,
                    // matching the other properties in these containers.
                    HandleIsHitTestVisibleChanged(refOldValue, this.m_refIsHitTestVisible);
                    NotifyPropertyChanged("IsHitTestVisible");
                    RaiseIsHitTestVisibleChanged(refOldValue, this.m_refIsHitTestVisible);
                }
            }
        }

        #region IsHitTestVisible change event

        public event IFWPropertyChangedEventHandler<bool> IsHitTestVisibleChanged;

        protected void RaiseIsHitTestVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsHitTestVisibleChanged != null)
            {
                IsHitTestVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion IsHitTestVisible change event

        /// <summary>
        /// Overridable veto point. Returning false leaves the flag unchanged and suppresses the
        /// notification and the event.
        /// </summary>
        protected virtual bool ValidateIsHitTestVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleIsHitTestVisibleChanged(bool refOldValue, bool refNewValue) { }
        #endregion

        #endregion Proprietes

        #region Cached Properties

        /// <summary>
        /// Defaults to true, so the container responds to interaction until it is disabled.
        /// </summary>
        protected bool m_refIsHitTestVisible = true;

        #endregion

        #region Actions

        [IFWComposer(IsBrowsable = true, Description = "The selected asset will respond to touch, gesture or other interactivity events.", DisplayedName = "Set as visible to interactivity", Category = "Container", SubCategory = "Interactivity", Family = " ")]
        [IFWViewModelInterfaceMethod(Description = "The selected asset will respond to touch, gesture or other interactivity events.")]
        public void EnableHitTestVisible()
        {
            IsHitTestVisible = true;
        }


        [IFWComposer(IsBrowsable = true, Description = "The selected asset will not be visible to touch, gesture or other interactivity events. Interactivity events will pass through to the asset below it.", DisplayedName = "Set as not visible to interactivity", Category = "Container", SubCategory = "Interactivity", Family = " ")]
        [IFWViewModelInterfaceMethod(Description = "The selected asset will not be visible to touch, gesture or other interactivity events. Interactivity events will pass through to the asset below it.")]
        public void DisableHitTestVisible()
        {
            IsHitTestVisible = false;
        }


        [IFWComposer(IsBrowsable = true, Description = "Toggle whether the selected asset will be visible to touch, gesture or other interactivity events.", DisplayedName = "Toggle visibility to interactivity", Category = "Container", SubCategory = "Interactivity", Family = " ")]
        [IFWViewModelInterfaceMethod(Description = "Toggle whether the selected asset will be visible to touch, gesture or other interactivity events.")]
        public void ToggleIsHitTestVisible()
        {
            // Reads the current value and assigns its inverse. This is always a real change, so
            // with the default validation each call fires the hook, the notification and the
            // event.
            IsHitTestVisible = !IsHitTestVisible;
        }

        #endregion Actions

        #region Handlers

        /// <summary>
        /// Overridden with empty bodies and no base call, so changes to the max and min height and
        /// width limits produce no reaction in this container.
        /// </summary>
        protected override void HandleMaxHeightChanged(double refOldValue, double refNewValue)
        {
        }

        protected override void HandleMaxWidthChanged(double refOldValue, double refNewValue)
        {
        }

        protected override void HandleMinHeightChanged(double refOldValue, double refNewValue)
        {
        }

        protected override void HandleMinWidthChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion Handlers
    }
}
