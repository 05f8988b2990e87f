/*
 * Adds a direction to the light view-model base it derives from, and exposes each of the
 * direction's three double components as an editable property. Every setter follows the same
 * sequence: skip an equal value, store it, call an overridable hook, send the base class's
 * name-based change notice, and then raise a typed event that carries the old and new values. The
 * components start at (0, 0, -1) and are never normalized or clamped, so a caller may set any
 * vector, including all zeros.
 */
using System.ComponentModel;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.SpaceItems
{
    /// <summary>
    /// The two attributes register the class under a displayed name, together with the contract
    /// interface it also implements.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "Directional light", DefaultContractType = typeof(IIFWDirectionalLightContract))]
    [IFWComposer(DisplayedName = "Directional light", IsBrowsable = true)]
    public class IFWDirectionalLightDCVM : IFWLightDCVM, IIFWDirectionalLightContract
    {
        protected double m_refDirectionX;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Light Direction X", Category = "Light", IsBrowsable = true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual double DirectionX
        {
            get { return m_refDirectionX; }
            set
            {
                double refOldValue = m_refDirectionX;
                // The comparison is exact, so assigning the stored value does nothing and raises
                // nothing, and 0 and -0 count as equal; NaN never equals itself, so assigning NaN
                // again runs the whole sequence each time.
                if (refOldValue == value)
                    return;

                m_refDirectionX = value;
                // The field is already updated when the hook runs, so an override can read the new
                // value from either the argument or the property, and its work finishes before any
                // listener hears of the change.
                HandleDirectionXChanged(refOldValue, m_refDirectionX);
                this.NotifyPropertyChanged("DirectionX");

                RaiseDirectionXChanged(refOldValue, m_refDirectionX);
            }
        }

        /// <summary>
        /// Empty here; a subclass overrides it to react to a DirectionX change before the
        /// notifications go out.
        /// </summary>
        protected virtual void HandleDirectionXChanged(double refOldValue, double refNewValue)
        {
        }

        public event IFWPropertyChangedEventHandler<double> DirectionXChanged;

        protected void RaiseDirectionXChanged(double refOldValue, double refNewValue)
        {
            // With no subscribers the event is null, and the change is reported only through the
            // name-based notice.
            if (this.DirectionXChanged != null)
                this.DirectionXChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }


        protected double m_refDirectionY;

        [Browsable(true)]
        [IFWComposer(DisplayedName = "Light Direction Y", Category = "Light", IsBrowsable = true)]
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
        /// Z starts at -1, while X and Y keep the default 0, giving a starting direction of (0, 0,
        /// -1).
        /// </summary>
        protected double m_refDirectionZ = -1;

        [Browsable(true)]
        [IFWComposer(DisplayedName = "Light Direction Z", Category = "Light", IsBrowsable = true)]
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
    }
}
