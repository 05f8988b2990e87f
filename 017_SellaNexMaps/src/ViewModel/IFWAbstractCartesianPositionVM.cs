using SellaNex.MVVM.ViewModel;
using SellaNex.Maps.Model.Position;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Base class for view models that display cartesian coordinates.
    /// </summary>
    public abstract class IFWAbstractCartesianPositionVM : IFWAbstractPositionVM
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the X coordonate
        /// </summary>
        public abstract double X { get; set; }

        /// <summary>
        /// Gets or sets the Y coordonate
        /// </summary>
        public abstract double Y { get; set; }

        #endregion

        #region Public events

        /// <summary>
        /// Notifier that <see cref="X"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> XChanged;
        protected void RaiseXChanged(double refOldValue, double refNewValue)
        {
            // The handler is copied to a local so that a subscriber removed on another thread
            // between the null check and the call cannot cause a null reference.
            IFWPropertyChangedEventHandler<double> handler = XChanged;
            if (handler != null)
                handler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Notifier that <see cref="Y"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> YChanged;
        /// <summary>
        /// Raised with the old and new Y values; the derived class only calls this after the stored
        /// value has actually changed.
        /// </summary>
        protected void RaiseYChanged(double refOldValue, double refNewValue)
        {
            IFWPropertyChangedEventHandler<double> handler = YChanged;
            if (handler != null)
                handler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The position model is passed on to the base, which owns it; derived classes pick out the
        /// cartesian part when the model changes.
        /// </summary>
        protected IFWAbstractCartesianPositionVM(IFWAbstractCartesianPositionModel refPositionModel)
            : base(refPositionModel)
        {
        }

        #endregion
    }
}
