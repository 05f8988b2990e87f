/*
 * View model for a blur effect's Radius. Subclasses can veto or react to changes through two
 * virtual hooks, and listeners get both PropertyChanged and a typed old/new event.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Effects
{
    public class IFWBlurEffectDefinitionVM : IFWAbstractEffectDefinitionVM
    {
        public IFWBlurEffectDefinitionVM()
        {
        }

        protected double m_refRadius;

        public double Radius
        {
            get { return m_refRadius; }
            // Order: validate, store, HandleRadiusChanged, PropertyChanged, then RadiusChanged
            // with old and new values. Example: changing 0 to 5 runs all four steps, and setting 5
            // again does nothing. There is no range check, so negative values are stored.
            set
            {
                double refOldValue = m_refRadius;

                if ( ValidateRadiusChange( refOldValue, value ) )
                {
                    m_refRadius = value;
                    HandleRadiusChanged( refOldValue, m_refRadius );
                    NotifyPropertyChanged( "Radius" );
                    RaiseRadiusChanged( refOldValue, m_refRadius );
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> RadiusChanged;
        protected void RaiseRadiusChanged( double refOldValue, double refNewValue )
        {
            if ( RadiusChanged != null )
                RadiusChanged.Invoke( this, new IFWPropertyChangedEventArgs<double>( refOldValue, refNewValue ) );
        }

        /// <summary>
        /// By default only rejects a value equal to the current one.
        /// </summary>
        protected virtual bool ValidateRadiusChange( double refOldValue, double refRequestedValue )
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleRadiusChanged( double refOldValue, double refNewValue ) { }


    }
}
