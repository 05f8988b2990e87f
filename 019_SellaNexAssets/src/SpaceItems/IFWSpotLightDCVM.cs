/*
 * Describes a spot light view-model as a direction, a cone and a range, each held in its own
 * double field and exposed as an editable, change-notifying property on top of the shared light
 * base. All six properties repeat one setter sequence: return early on an equal value, store it,
 * call an overridable hook, send the base class's name-based notice, then raise a typed event with
 * the old and new values. The defaults are a direction of (0, 0, -1), inner and outer cone angles
 * of 45 and 60, and a range of 50. The properties are independent: setting one never touches
 * another, and nothing validates the values.
 */
using System.ComponentModel;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.SpaceItems
{
    /// <summary>
    /// Registered under its own displayed name and tied to the spot light contract that the class
    /// also implements.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "Spot light", DefaultContractType = typeof(IIFWSpotLightContract))]
    [IFWComposer(DisplayedName = "Spot light", IsBrowsable = true)]
    public class IFWSpotLightDCVM : IFWLightDCVM, IIFWSpotLightContract
    {
        /// <summary>
        /// X and Y are left at 0; only Z has an explicit start value.
        /// </summary>
        protected double m_refDirectionX;

        [IFWComposer(DisplayedName = "Spot Direction X", Category = "Light", IsBrowsable = true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double DirectionX
        {
            get { return m_refDirectionX; }
            set
            {
                double refOldValue = m_refDirectionX;
                // The comparison is exact: reassigning the current value is a no-op and -0 equals
                // 0, but NaN never matches, so reassigning NaN always raises both notifications.
                if (refOldValue == value)
                    return;

                m_refDirectionX = value;
                // Called after the field changes and before either notification, so an override
                // sees the new value, and any other property it sets is reported before this one.
                HandleDirectionXChanged(refOldValue, m_refDirectionX);
                this.NotifyPropertyChanged("DirectionX");

                RaiseDirectionXChanged(refOldValue, m_refDirectionX);
            }
        }

        /// <summary>
        /// A no-op by default; overriding it lets a subclass react to the X change ahead of outside
        /// listeners.
        /// </summary>
        protected virtual void HandleDirectionXChanged(double refOldValue, double refNewValue)
        {
        }

        public event IFWPropertyChangedEventHandler<double> DirectionXChanged;

        protected void RaiseDirectionXChanged(double refOldValue, double refNewValue)
        {
            // Raised only when at least one handler is attached; otherwise the change is visible
            // solely through the name-based notice sent just before.
            if (this.DirectionXChanged != null)
                this.DirectionXChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }


        protected double m_refDirectionY;

        [Browsable(true)]
        [IFWComposer(DisplayedName = "Spot Direction Y", Category = "Light", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double DirectionY
        {
            get { return m_refDirectionY; }
            set
            {
                double refOldValue = m_refDirectionY;
                if (refOldValue == value)
                    return;

                m_refDirectionY = value;
                HandleDirectionYChanged(refOldValue, m_refDirectionY);
                this.NotifyPropertyChanged("DirectionY");

                RaiseDirectionYChanged(refOldValue, m_refDirectionY);
            }
        }

        protected virtual void HandleDirectionYChanged(double refOldValue, double refNewValue)
        {
        }

        public event IFWPropertyChangedEventHandler<double> DirectionYChanged;

        protected void RaiseDirectionYChanged(double refOldValue, double refNewValue)
        {
            if (this.DirectionYChanged != null)
                this.DirectionYChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }


        /// <summary>
        /// With X and Y at 0, this makes the starting spot direction (0, 0, -1); the vector is
        /// stored as given and never normalized.
        /// </summary>
        protected double m_refDirectionZ = -1;

        [Browsable(true)]
        [IFWComposer(DisplayedName = "Spot Direction Z", Category = "Light", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double DirectionZ
        {
            get { return m_refDirectionZ; }
            set
            {
                double refOldValue = m_refDirectionZ;
                if (refOldValue == value)
                    return;

                m_refDirectionZ = value;
                HandleDirectionZChanged(refOldValue, m_refDirectionZ);
                this.NotifyPropertyChanged("DirectionZ");

                RaiseDirectionZChanged(refOldValue, m_refDirectionZ);
            }
        }

        protected virtual void HandleDirectionZChanged(double refOldValue, double refNewValue)
        {
        }

        public event IFWPropertyChangedEventHandler<double> DirectionZChanged;

        protected void RaiseDirectionZChanged(double refOldValue, double refNewValue)
        {
            if (this.DirectionZChanged != null)
                this.DirectionZChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Starts at 45, below the outer angle's default of 60, but the two setters never compare
        /// their values, so a caller can set an inner angle larger than the outer one.
        /// </summary>
        protected double m_refInnerConeAngle = 45;

        [IFWComposer(DisplayedName = "Inner cone angle", Category = "Light", IsBrowsable = true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double InnerConeAngle
        {
            get { return m_refInnerConeAngle; }
            set
            {
                double refOldValue = m_refInnerConeAngle;
                if (refOldValue == value)
                    return;

                m_refInnerConeAngle = value;
                HandleInnerConeAngleChanged(refOldValue, m_refInnerConeAngle);
                // The notice uses the literal property name, so renaming the property means
                // changing this string to match.
                this.NotifyPropertyChanged("InnerConeAngle");

                RaiseInnerConeAngleChanged(refOldValue, m_refInnerConeAngle);
            }
        }

        protected virtual void HandleInnerConeAngleChanged(double refOldValue, double refNewValue)
        {
        }

        public event IFWPropertyChangedEventHandler<double> InnerConeAngleChanged;

        protected void RaiseInnerConeAngleChanged(double refOldValue, double refNewValue)
        {
            if (this.InnerConeAngleChanged != null)
                this.InnerConeAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Defaults to 60; its setter does no unit conversion or bounds check.
        /// </summary>
        protected double m_refOuterConeAngle = 60;

        [Browsable(true)]
        [IFWComposer(DisplayedName = "Outer cone angle", Category = "Light", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double OuterConeAngle
        {
            get { return m_refOuterConeAngle; }
            set
            {
                double refOldValue = m_refOuterConeAngle;
                if (refOldValue == value)
                    return;

                m_refOuterConeAngle = value;
                HandleOuterConeAngleChanged(refOldValue, m_refOuterConeAngle);
                this.NotifyPropertyChanged("OuterConeAngle");

                RaiseOuterConeAngleChanged(refOldValue, m_refOuterConeAngle);
            }
        }

        protected virtual void HandleOuterConeAngleChanged(double refOldValue, double refNewValue)
        {
        }

        public event IFWPropertyChangedEventHandler<double> OuterConeAngleChanged;

        protected void RaiseOuterConeAngleChanged(double refOldValue, double refNewValue)
        {
            if (this.OuterConeAngleChanged != null)
                this.OuterConeAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Has the same default of 50 and the same setter sequence as the point light's range, but
        /// keeps its own field and event on this class.
        /// </summary>
        protected double m_refRange = 50;

        [IFWEditable(true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWComposer(DisplayedName = "Range", Category = "Light", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public virtual double Range
        {
            get { return m_refRange; }
            set
            {
                double refOldValue = m_refRange;
                // An equal value returns before the hook, so setting Range to 50 on a fresh
                // instance raises nothing.
                if (refOldValue == value)
                    return;

                m_refRange = value;
                HandleRangeChanged(refOldValue, m_refRange);
                this.NotifyPropertyChanged("Range");

                RaiseRangeChanged(refOldValue, m_refRange);
            }
        }

        protected virtual void HandleRangeChanged(double refOldValue, double refNewValue)
        {
        }

        public event IFWPropertyChangedEventHandler<double> RangeChanged;

        protected void RaiseRangeChanged(double refOldValue, double refNewValue)
        {
            // Handlers receive the old and new range in the event arguments; for example, changing
            // 50 to 80 delivers 50 and 80.
            if (this.RangeChanged != null)
                this.RangeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
    }
}
