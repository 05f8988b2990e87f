/*
 * Extends the base ruler view model with a horizontal position, following the same change pattern
 * as the base flags.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extensibility
{
    public class HorizontalRulerDefinitionVM : RulerDefinitionVM
    {
        #region Fields

        protected double m_refHorizontalPosition;

        #endregion

        #region Properties

        public double HorizontalPosition
        {
            get { return m_refHorizontalPosition; }
            // Equal values are ignored. On a change, the override hook runs first, then
            // NotifyPropertyChanged, then HorizontalPositionChanged with the old and new values,
            // so handlers already see the stored value. The comparison is exact, so any tiny
            // difference counts as a change.
            set
            {
                double refOldValue = m_refHorizontalPosition;

                if (m_refHorizontalPosition != value)
                {
                    m_refHorizontalPosition = value;

                    HandleHorizontalPositionChanged(refOldValue, m_refHorizontalPosition);
                    NotifyPropertyChanged("HorizontalPosition");
                    RaiseHorizontalPositionChanged(refOldValue, m_refHorizontalPosition);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> HorizontalPositionChanged;

        protected void RaiseHorizontalPositionChanged(double refOldValue, double refNewValue)
        {
            if (HorizontalPositionChanged != null)
                HorizontalPositionChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Empty here; subclasses override it to react before any listener is notified.
        /// </summary>
        protected virtual void HandleHorizontalPositionChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion
    }
}
