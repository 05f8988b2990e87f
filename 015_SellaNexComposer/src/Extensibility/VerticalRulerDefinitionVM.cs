/*
 * Extends the base ruler view model with a vertical position, mirroring
 * HorizontalRulerDefinitionVM for the other axis.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extensibility
{
    public class VerticalRulerDefinitionVM : RulerDefinitionVM
    {
        #region Fields

        protected double m_refVerticalPosition;

        #endregion

        #region Properties

        public double VerticalPosition
        {
            get { return m_refVerticalPosition; }
            set
            {
                double refOldValue = m_refVerticalPosition;

                // Exact double comparison: only a different value proceeds. The hook,
                // NotifyPropertyChanged and VerticalPositionChanged then run in that order with
                // the old and new positions.
                if (m_refVerticalPosition != value)
                {
                    m_refVerticalPosition = value;

                    HandleVerticalPositionChanged(refOldValue, m_refVerticalPosition);
                    NotifyPropertyChanged("VerticalPosition");
                    RaiseVerticalPositionChanged(refOldValue, m_refVerticalPosition);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> VerticalPositionChanged;

        protected void RaiseVerticalPositionChanged(double refOldValue, double refNewValue)
        {
            if (VerticalPositionChanged != null)
                VerticalPositionChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Empty in this class; an override runs after the new position is stored but before any
        /// notification.
        /// </summary>
        protected virtual void HandleVerticalPositionChanged(double refOldValue, double refNewValue)
        {
        }


        #endregion
    }
}
