using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using System.ComponentModel;

namespace SellaNex.Assets.Containers
{

    /// <summary>
    /// Inherits from parent vm
    /// Provide implementation for circular panel container family
    /// </summary>
    [Serializable]
    public class IFWGenericCircularPanelContainerVM : IFWAbstractWithoutFocusContainerVM, IIFWCircularPanelContainerFamily
    {
        #region Properties
        /// <summary>
        /// Flag that indicates if the container is visible
        /// </summary>
        [IFWComposer(Description = "Toggle this asset's visibility", IsBrowsable = false, DisplayedName = "Visible", Category = "Initial view state")]
        public override Boolean IsVisible
        {
            // This override only forwards to the base, so its purpose is the attribute above,
            // which hides Visible from the editor.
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
                Boolean refOldValue = m_refIsSelected;
                // Assigning the current value raises nothing, so repeated sets from bindings stay
                // silent.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    // The order is hook, then property notification, then the typed event. An
                    // override therefore runs before bindings or subscribers react.
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        /// <summary>
        /// Represents the start angle from where the child is placed
        /// </summary>
        protected double m_refStartAnglePosition;

        /// <summary>
        /// The property that describe the start angle
        /// </summary>
        [IFWComposer(DisplayedName = "StartAnglePosition", IsBrowsable = false, Category = "Circular Panel")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWComposerRangeConstraint(Max = 360, Min = 0)]
        public double StartAnglePosition
        {
            get
            {
                return m_refStartAnglePosition;
            }
            // The editor constrains this value to 0 through 360, but the setter itself stores any
            // double unchanged. For example, 400 or -10 is kept as given.
            set
            {
                double refOldValue = m_refStartAnglePosition;
                // This is exact double comparison. NaN never equals itself, so assigning NaN twice
                // raises the change both times. A value that differs only by rounding, such as
                // 90.0000001 against 90, counts as a change.
                if (m_refStartAnglePosition != value)
                {
                    m_refStartAnglePosition = value;
                    // The hook sees the field already holding the new value, and it runs before
                    // subscribers.
                    HandleStartAnglePositionChanged(refOldValue, m_refStartAnglePosition);
                    NotifyPropertyChanged("StartAnglePosition");
                    RaiseStartAnglePositionChanged(refOldValue, m_refStartAnglePosition);
                }
            }
        }

        /// <summary>
        /// Represents the Angle where the child is placed while selecting the item
        /// </summary>
        protected double m_refCenterAnglePosition;

        /// <summary>
        /// Represents the property that gets/sets the center angle position
        /// </summary>
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "CenterAnglePosition", IsBrowsable = false, Category = "Circular Panel")]
        [IFWComposerRangeConstraint(Max = 360, Min = 0)]
        public double CenterAnglePosition
        {
            get
            {
                return m_refCenterAnglePosition;
            }
            // This is the angle a child moves to when it is selected. The editor bounds it to 0
            // through 360, but the setter does not clamp, so callers must keep it in range.
            set
            {
                double refOldValue = m_refCenterAnglePosition;
                // This is exact double comparison, as for the start angle. Only an actual
                // difference, or NaN, passes the check.
                if (m_refCenterAnglePosition != value)
                {
                    m_refCenterAnglePosition = value;
                    // This keeps the same hook, notify, then event order as the other properties,
                    // so overrides see the new value first.
                    HandleCenterAnglePositionChanged(refOldValue, m_refCenterAnglePosition);
                    NotifyPropertyChanged("CenterAnglePosition");
                    RaiseCenterAnglePositionChanged(refOldValue, m_refCenterAnglePosition);
                }
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Declares a PropertyChangedEventHandler for the "IsSelected" property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> IsSelectedChanged = null;

        /// <summary>
        /// The typed event carries both the old and the new value, which NotifyPropertyChanged
        /// alone does not.
        /// </summary>
        protected void RaiseIsSelectedChanged(Boolean refOldValue, Boolean refNewValue)
        {
            // With no subscribers, the event is skipped. The property notification has already
            // gone out.
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This is empty by default. Subclasses override it to react before external listeners.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(Boolean refOldValue, Boolean refNewValue) { }

        /// <summary>
        /// Declares a PropertyChangedEventHandler for the "StartAnglePosition" property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> StartAnglePositionChanged = null;
        /// <summary>
        /// Method that raises the event by specifying old and new value.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseStartAnglePositionChanged(double refOldValue, double refNewValue)
        {
            // Check if at least one subscriber to the "StartAnglePositionChanged" event exists.
            if (StartAnglePositionChanged != null)
            {
                // Raise the "StartAnglePositionChanged" event.
                StartAnglePositionChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Defines a handler for the "StartAnglePositionChanged" event.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleStartAnglePositionChanged(double refOldValue, double refNewValue) { }

        /// <summary>
        /// Declares a PropertyChangedEventHandler for the "CenterAnglePosition" property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> CenterAnglePositionChanged = null;

        /// <summary>
        /// Method that raises the event by specifying old and new value.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseCenterAnglePositionChanged(double refOldValue, double refNewValue)
        {
            // Check if at least one subscriber to the "CenterAnglePositionChanged" event exists.
            if (CenterAnglePositionChanged != null)
            {
                // Raise the "CenterAnglePositionChanged" event.
                CenterAnglePositionChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Defines a handler for the "CenterAnglePositionChanged" event.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleCenterAnglePositionChanged(double refOldValue, double refNewValue) { }
        #endregion

    }
}
