using SellaNex.Maths;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Maps.Model.Position
{
    /// <summary>
    /// Cartesian position containing the absolute positions
    /// </summary>
    public class IFWCartesianPositionModel : IFWAbstractCartesianPositionModel
    {
        #region X

        /// <summary>
        /// Backing field to X.
        /// </summary>
        protected double m_dX;

        private IFWPropertyChangedEventHandler<double> m_refXChangedEventHandler;

        /// <summary>
        /// X value.
        /// </summary>
        public double X
        {
            get
            {
                return m_dX;
            }
            set
            {
                var refOldValue = m_dX;

                // Compared through IFWMathHelper.Equal instead of ==, so a change it treats as
                // equal is dropped without any notification and the field keeps its old value.
                if (!IFWMathHelper.Equal(m_dX, value))
                {
                    m_dX = value;
                    // There are no Validate or Handle hooks for X, so derived classes cannot veto
                    // or intercept a change before it is announced.
                    NotifyPropertyChanged("X");
                    // The old value was read before the assignment so the event reports both
                    // values.
                    RaiseXChanged(refOldValue, m_dX);
                }
            }
        }

        /// <summary>
        /// Occurs when X changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> XChanged
        {
            add
            {
                m_refXChangedEventHandler += value;
            }
            remove
            {
                m_refXChangedEventHandler -= value;
            }
        }

        /// <summary>
        /// Implements logic to raise event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseXChanged(double refOldValue, double refNewValue)
        {
            if (m_refXChangedEventHandler != null)
            {
                m_refXChangedEventHandler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Y

        /// <summary>
        /// Backing field to Y.
        /// </summary>
        protected double m_dY;

        private IFWPropertyChangedEventHandler<double> m_refYChangedEventHandler;

        /// <summary>
        /// Y value.
        /// </summary>
        public double Y
        {
            get
            {
                return m_dY;
            }
            set
            {
                var refOldValue = m_dY;

                // Same comparison as X; both coordinates start at 0.
                if (!IFWMathHelper.Equal(m_dY, value))
                {
                    m_dY = value;
                    NotifyPropertyChanged("Y");
                    // X and Y are announced separately, so a listener may see a position where
                    // only one coordinate has moved yet.
                    RaiseYChanged(refOldValue, m_dY);
                }
            }
        }

        /// <summary>
        /// Occurs when Y changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> YChanged
        {
            add
            {
                m_refYChangedEventHandler += value;
            }
            remove
            {
                m_refYChangedEventHandler -= value;
            }
        }

        /// <summary>
        /// Implements logic to raise event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseYChanged(double refOldValue, double refNewValue)
        {
            if (m_refYChangedEventHandler != null)
            {
                m_refYChangedEventHandler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion
    }
}
