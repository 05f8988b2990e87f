/*
 * View model for a brightness effect's Factor. It uses the same validate, handle, notify, raise
 * sequence as the blur definition, with overridable hooks.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Effects
{
    public class IFWBrightnessEffectDefinitionVM : IFWAbstractEffectDefinitionVM
    {
        public IFWBrightnessEffectDefinitionVM()
        {
        }

        /// <summary>
        /// Starts at 100, so assigning 100 first produces no notification or event.
        /// </summary>
        protected double m_refFactor = 100;

        public double Factor
        {
            get { return m_refFactor; }
            // Order: ValidateFactorChange, store, HandleFactorChanged, PropertyChanged, then
            // FactorChanged. Example: 100 to 80 raises both events with old 100 and new 80. There
            // is no range check on the value.
            set
            {
                double refOldValue = m_refFactor;

                if ( ValidateFactorChange( refOldValue, value ) )
                {
                    m_refFactor = value;
                    HandleFactorChanged( refOldValue, m_refFactor );
                    NotifyPropertyChanged( "Factor" );
                    RaiseFactorChanged( refOldValue, m_refFactor );
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> FactorChanged;
        protected void RaiseFactorChanged( double refOldValue, double refNewValue )
        {
            if ( FactorChanged != null )
                FactorChanged.Invoke( this, new IFWPropertyChangedEventArgs<double>( refOldValue, refNewValue ) );
        }

        /// <summary>
        /// The default only blocks assignments equal to the current value.
        /// </summary>
        protected virtual bool ValidateFactorChange( double refOldValue, double refRequestedValue )
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleFactorChanged( double refOldValue, double refNewValue ) { }
    }
}
