/*
 * Viewmodel for a timeline container that adds a start date, a duration, a Y coordinate and a
 * selection flag to the scrolled container base, and re-exposes the inherited visibility and size
 * limits with composer metadata. Each added property uses the same setter sequence: a check
 * against the old value, the field write, a virtual Handle hook, NotifyPropertyChanged with the
 * property name, then a typed event carrying the old and new values. Subclasses can react through
 * the Handle hooks. For every property except IsSelected, they can also block or allow changes by
 * overriding the virtual Validate methods. The IsVisible and size-limit overrides only forward to
 * the base, so their behavior stays in the base class.
 */
using System;
using System.ComponentModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Assets.Containers.Containers.Timeline
{
    /// <summary>
    /// Viewmodel (MVVM) representing a container that supports Timeline.
    /// </summary>
    [IFWComposer(IsBrowsable = true, DisplayedName = "Default")]
    [IFWContainerDefinition(Name = "Timeline container", Family = typeof(IIFWTimeLineContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    public class IFWTimeLineContainerVM : IFWAbstractScrolledContainerVM, IIFWTimeLineContainerFamily
    {
        /// <summary>
        /// Until a start date is assigned, this field holds default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        protected DateTime m_refItemStartDate;
        [IFWViewModelInterfaceProperty]
        [System.ComponentModel.Browsable(true)]
        [IFWComposer(IsBrowsable = true, DisplayedName = "Start date")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public DateTime ItemStartDate
        {
            get
            {
                return m_refItemStartDate;
            }
            set
            {
                DateTime refOldValue = m_refItemStartDate;
                // The Validate hook decides whether anything happens; under the default rule,
                // assigning the current date again returns false, so no hook, notification or
                // event fires.
                if (ValidateItemStartDateChange(refOldValue, value))
                {
                    m_refItemStartDate = value;
                    // The hook runs after the field is written but before listeners are told, so a
                    // subclass sees the new value and can adjust related state before bindings
                    // refresh.
                    HandleItemStartDateChanged(refOldValue, m_refItemStartDate);
                    NotifyPropertyChanged("ItemStartDate");
                    RaiseItemStartDateChanged(refOldValue, m_refItemStartDate);
                }
            }
        }
        /// <summary>
        /// Typed counterpart of PropertyChanged: handlers receive both the old and the new date,
        /// which the plain name-only notification does not carry.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DateTime> ItemStartDateChanged;
        protected void RaiseItemStartDateChanged(DateTime refOldValue, DateTime refNewValue)
        {
            // When nothing has subscribed, the event is null and the call is skipped.
            if (ItemStartDateChanged != null)
            {
                ItemStartDateChanged(this, new IFWPropertyChangedEventArgs<DateTime>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleItemStartDateChanged(DateTime refOldValue, DateTime refNewValue)
        {
        }
        /// <summary>
        /// Default rule: accept any value that differs from the current one. An override that
        /// returns false, for example for a date before some limit, makes the setter leave both the
        /// field and all listeners untouched.
        /// </summary>
        protected virtual bool ValidateItemStartDateChange(DateTime refOldValue, DateTime refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }



        /// <summary>
        /// Defaults to five days, so a new container has a nonzero span before any duration is
        /// assigned.
        /// </summary>
        protected TimeSpan m_refDuration = TimeSpan.FromDays(5);
        [IFWViewModelInterfaceProperty]
        [IFWComposer(IsBrowsable = false, Category = "Container", DisplayedName = "Duration")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [System.ComponentModel.Browsable(true)]
        public TimeSpan Duration
        {
            get
            {
                return m_refDuration;
            }
            set
            {
                TimeSpan refOldValue = m_refDuration;
                // TimeSpan comparison is exact, so 5 days against 5 days plus one tick counts as a
                // change and runs the full notification sequence.
                if (ValidateDurationChange(refOldValue, value))
                {
                    m_refDuration = value;
                    HandleDurationChanged(refOldValue, m_refDuration);
                    NotifyPropertyChanged("Duration");
                    RaiseDurationChanged(refOldValue, m_refDuration);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<TimeSpan> DurationChanged;
        protected void RaiseDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (DurationChanged != null)
            {
                DurationChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
        }
        protected virtual bool ValidateDurationChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected double m_refY;
        [IFWComposer(IsBrowsable = true, DisplayedName = "Y")]
        [IFWShowHeader(true)]
        [IFWViewModelInterfaceProperty]
        [System.ComponentModel.Browsable(true)]
        [IFWEditable(true)]
        public double Y
        {
            get
            {
                return m_refY;
            }
            set
            {
                double refOldValue = m_refY;
                // For Y, change detection goes through IFWMathHelper.Equal instead of !=, so
                // whether a nearby double counts as unchanged depends on that helper.
                if (ValidateYChange(refOldValue, value))
                {
                    m_refY = value;
                    HandleYChanged(refOldValue, m_refY);
                    NotifyPropertyChanged("Y");
                    RaiseYChanged(refOldValue, m_refY);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Double> YChanged;
        protected void RaiseYChanged(double refOldValue, double refNewValue)
        {
            if (YChanged != null)
            {
                YChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleYChanged(double refOldValue, double refNewValue)
        {
        }
        protected virtual bool ValidateYChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }


        /// <summary>
        /// Unlike the other properties, IsSelected has no Validate hook: the setter compares with
        /// != directly, so subclasses can react to selection through the hook but cannot block it.
        /// </summary>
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
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }





        /// <summary>
        /// Overridden only to attach composer metadata that hides it from browsing; both accessors
        /// pass straight through to the base.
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


        #region Resizing methods

        #region Min Max
        /// <summary>
        /// The four size-limit overrides forward unchanged to the base, so any clamping or checking
        /// of limits happens there; they exist to add composer and interface-property attributes.
        /// </summary>
        [IFWComposer(IsBrowsable = false, Category = "Move, resize & rotate", DisplayedName = "Min width", Description = "Minimal width of the container")]
        [IFWViewModelInterfaceProperty()]
        public override double MinWidth
        {
            get
            {
                return base.MinWidth;
            }
            set
            {
                base.MinWidth = value;
            }
        }

        [IFWComposer(IsBrowsable = false, Category = "Move, resize & rotate", DisplayedName = "Min height", Description = "Minimal height of the container")]
        [IFWViewModelInterfaceProperty()]
        public override double MinHeight
        {
            get
            {
                return base.MinHeight;
            }
            set
            {
                base.MinHeight = value;
            }
        }

        [IFWViewModelInterfaceProperty()]
        [IFWComposer(IsBrowsable = false, Category = "Move, resize & rotate", DisplayedName = "Max width", Description = "Maximal height of the container")]
        public override double MaxWidth
        {
            get
            {
                return base.MaxWidth;
            }
            set
            {
                base.MaxWidth = value;
            }
        }

        [IFWViewModelInterfaceProperty()]
        [IFWComposer(IsBrowsable = false, Category = "Move, resize & rotate", DisplayedName = "Max height", Description = "Maximal width of the container")]
        public override double MaxHeight
        {
            get
            {
                return base.MaxHeight;
            }
            set
            {
                base.MaxHeight = value;
            }
        }

        #endregion ///Min Max
        #endregion ///Resizing methods
    }
}
