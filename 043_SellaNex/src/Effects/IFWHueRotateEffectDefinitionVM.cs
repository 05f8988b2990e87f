using SellaNex.MVVM.ViewModel;
using System.Windows.Media.Effects;

namespace SellaNex.Effects
{
    /// <summary>
    /// Define a hue rotate effect description
    /// </summary>
    public class IFWHueRotateEffectDefinitionVM : IFWAbstractEffectDefinitionVM
    {
        #region properties

        /// <summary>
        /// A new instance starts at 0, which is the neutral angle used when the effect fades in or
        /// out during animation.
        /// </summary>
        protected double m_refAngle = 0.0d;
        /// <summary>
        /// Gets or sets the rotation angle value to hue
        /// </summary>
        public double Angle
        {
            get { return m_refAngle; }
            set
            {
                double refOld = m_refAngle;
                // Setting an equal angle does nothing, so no notification or event is raised.
                if (ValidateAngleChange(refOld, value))
                {
                    m_refAngle = value;
                    // The order is fixed: the subclass hook runs first, then the property-change
                    // notification, then the AngleChanged event.
                    HandleAngleChanged(refOld, m_refAngle);
                    NotifyPropertyChanged("Angle");
                    RaiseAngleChanged(refOld, m_refAngle);
                }
            }
        }
        #endregion properties

        #region events
        /// <summary>
        /// Occurs when the angle is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> AngleChanged;
        protected void RaiseAngleChanged(double refOldValue, double refNewValue)
        {
            // The handler is called straight from the field after the null check.
            if (AngleChanged != null)
                AngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
        #endregion events

        #region callbacks
        /// <summary>
        /// Validates the new Angle before setting.
        /// </summary>
        /// <param name="refOldValue">The old Angle.</param>
        /// <param name="refRequestedValue">The new Angle.</param>
        /// <returns>True if acepted, false otherwise.</returns>
        protected virtual bool ValidateAngleChange(double refOldValue, double refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the Angle changed.
        /// </summary>
        /// <param name="refOldValue">The old Angle.</param>
        /// <param name="refNewValue">The new Angle.</param>
        protected virtual void HandleAngleChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion callbacks
    }
}
