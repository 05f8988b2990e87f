using SellaNex.MVVM.ViewModel;
using System.Windows.Media.Effects;

namespace SellaNex.Effects
{
    /// <summary>
    /// Define a grayscale effect description
    /// </summary>
    public class IFWGrayscaleEffectDefinitionVM : IFWAbstractEffectDefinitionVM
    {
        #region properties

        /// <summary>
        /// A new instance starts at 0, which is also the neutral value used when the effect fades
        /// in or out during animation.
        /// </summary>
        protected double m_refFactor = 0.0d;
        /// <summary>
        /// Gets or sets the factor value of grayscale
        /// </summary>
        public double Factor
        {
            get { return m_refFactor; }
            set
            {
                double refOld = m_refFactor;
                // Setting the same value does nothing, so no notification or event is raised.
                if (ValidateFactorChange(refOld, value))
                {
                    m_refFactor = value;
                    // The order is fixed: the subclass hook runs first, then the property-change
                    // notification, then the FactorChanged event.
                    HandleFactorChanged(refOld, m_refFactor);
                    NotifyPropertyChanged("Factor");
                    RaiseFactorChanged(refOld, m_refFactor);
                }
            }
        }
        #endregion properties

        #region events
        /// <summary>
        /// Occurs when the Factor is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> FactorChanged;
        protected void RaiseFactorChanged(double refOldValue, double refNewValue)
        {
            // The handler is called straight from the field after the null check.
            if (FactorChanged != null)
                FactorChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
        #endregion events

        #region callbacks
        /// <summary>
        /// Validates the new Factor of grayscale before setting.
        /// </summary>
        /// <param name="refOldValue">The old Factor.</param>
        /// <param name="refRequestedValue">The new Factor.</param>
        /// <returns>True if acepted, false otherwise.</returns>
        protected virtual bool ValidateFactorChange(double refOldValue, double refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the Factor changed.
        /// </summary>
        /// <param name="refOldValue">The old Factor.</param>
        /// <param name="refNewValue">The new Factor.</param>
        protected virtual void HandleFactorChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion callbacks
    }
}
