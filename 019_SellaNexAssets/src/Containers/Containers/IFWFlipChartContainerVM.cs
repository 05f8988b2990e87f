/*
 * Defines the slide-show container view model, registered under the flip-chart family with the
 * default variation, on top of the focused-container base. It adds two boolean states, IsSelected
 * and IsTapToFlipEnabled. Each setter stores the value, calls a protected virtual Handle hook,
 * sends the property-change notification and then raises a typed old/new event, in that order.
 * Only IsTapToFlipEnabled goes through an overridable Validate hook; IsSelected compares values
 * directly. Nested-view tap detections are overridden to do nothing.
 */
using System.ComponentModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Attributes;
using SellaNex.Assets.Containers.Variations;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Containers.Containers
{
    /// <summary>
    /// IFWFlipChartContainerVM allows developers to have an SlideShow container. 
    /// </summary>
    #region Container definition
    [IFWContainerDefinition(
        Name = "SlideShow container",
        Family = typeof(IIFWFlipChartContainerFamily),
        Variation = typeof(IIFWDefaultContainerVariation))]
    #endregion
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWFlipChartContainerVM : IFWAbstractFocusedContainerVM, IIFWFlipChartContainerFamily
    {
        public IFWFlipChartContainerVM()
        { }

        #region Proprietes

        #region IsVisible

        /// <summary>
        /// Gets or sets a value indicating if this asset is visible
        /// </summary>
        [IFWComposer(DisplayedName = "Visible", IsBrowsable = false, Description = "Toggle this asset's visibility", Category = "Initial view state")]
        public override bool IsVisible
        {
            // Re-declared only to carry a composer attribute that hides Visible from browsing;
            // both accessors pass straight through to the base property.
            get
            {
                return base.IsVisible;
            }
            set
            {
                base.IsVisible = value;
            }
        }
        #endregion

        #region IsSelected

        /// <summary>
        /// Starts false, so a new container is unselected.
        /// </summary>
        protected bool m_refIsSelected;

        public bool IsSelected
        {
            get { return m_refIsSelected; }

            // Setting the current value again does nothing, so no hook, notification or event
            // fires. Unlike the other properties, there is no overridable Validate step, and
            // subclasses cannot veto a change.
            set
            {
                bool refOldValue = m_refIsSelected;

                if (m_refIsSelected != value)
                {
                    this.m_refIsSelected = value;
                    // The hook runs before listeners are told, so a subclass can react while
                    // bindings and subscribers still see only the old state.
                    HandleIsSelectedChanged(refOldValue, this.m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, this.m_refIsSelected);
                }
            }
        }

        #region IsSelected change event

        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            // Subscribers are optional; with none attached, the change still completes and only
            // this event is skipped.
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion IsSelected change event

        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue) { }
        #endregion

        #region IsTapToFlipEnabled

        /// <summary>
        /// Gets or sets a value indicating if the Tap To Flip mode is enabled
        /// </summary>
        protected bool m_refIsTapToFlipEnabled = true;

        /// <summary>
        /// Defaults to true. Every accepted change is passed to the Handle hook, the property
        /// notification and IsTapToFlipEnabledChanged, in that order.
        /// </summary>
        public bool IsTapToFlipEnabled
        {
            get { return m_refIsTapToFlipEnabled; }

            set
            {
                bool refOldValue = m_refIsTapToFlipEnabled;
                // The default check accepts only a real change, e.g. true to false. An override
                // may refuse a change, and then the field keeps its old value and nothing is
                // raised.
                if (ValidateIsTapToFlipEnabledChange(refOldValue, value))
                {
                    this.m_refIsTapToFlipEnabled = value;
                    HandleIsTapToFlipEnabledChanged(refOldValue, this.m_refIsTapToFlipEnabled);
                    NotifyPropertyChanged("IsTapToFlipEnabled");
                    RaiseIsTapToFlipEnabledChanged(refOldValue, this.m_refIsTapToFlipEnabled);
                }
            }
        }

        #region IsTapToFlipEnabled change event

        public event IFWPropertyChangedEventHandler<bool> IsTapToFlipEnabledChanged;

        protected void RaiseIsTapToFlipEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsTapToFlipEnabledChanged != null)
            {
                IsTapToFlipEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion IsTapToFlipEnabled change event

        protected virtual bool ValidateIsTapToFlipEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleIsTapToFlipEnabledChanged(bool refOldValue, bool refNewValue) { }
        #endregion
        #endregion Proprietes

        #region Handlers

        /// <summary>
        /// Does not call the base implementation, so taps reported from nested views cause no
        /// action in this container.
        /// </summary>
        protected override void OnNestedViewTapDetected(object sender, IFWTapDetectionEventArgs args)
        {
        }

        #endregion
    }
}
