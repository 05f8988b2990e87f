using SellaNex.Maps.Model.Position;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Abstract geodesic position view model
    /// </summary>
    public abstract class IFWAbstractGeodesicPositionVM : IFWAbstractPositionVM
    {
        /// <summary>
        /// Geodesic position latitude
        /// </summary>
        public abstract double Latitude { get; set; }

        /// <summary>
        /// Geodesic position longitude
        /// </summary>
        public abstract double Longitude { get; set; }

        /// <summary>
        /// Geodesic position altitude
        /// </summary>
        public abstract double Altitude { get; set; }


        /// <summary>
        /// Event raised when latitude has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> LatitudeChanged;
        /// <summary>
        /// Raises LatitudeChanged event
        /// </summary>
        /// <param name="refOldValue">Latitude old value</param>
        /// <param name="refNewValue">Latitude new value</param>
        protected void RaiseLatitudeChanged(double refOldValue, double refNewValue)
        {
            // The null check keeps an event with no subscribers from throwing; handlers receive
            // this view model as sender, with the previous and current latitude.
            if (LatitudeChanged != null)
                LatitudeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Event raised when longitude has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> LongitudeChanged;
        /// <summary>
        /// Raises LongitudeChanged event
        /// </summary>
        /// <param name="refOldValue">Longitude old value</param>
        /// <param name="refNewValue">Longitude new value</param>
        protected void RaiseLongitudeChanged(double refOldValue, double refNewValue)
        {
            // Skipped when nobody has subscribed, so a change with no listeners costs nothing and
            // cannot throw.
            if (LongitudeChanged != null)
            {
                LongitudeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Event raised when altitude has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> AltitudeChanged;
        /// <summary>
        /// Raises AltitudeChanged event
        /// </summary>
        /// <param name="refOldValue">Altitude old value</param>
        /// <param name="refNewValue">Altitude new value</param>
        protected void RaiseAltitudeChanged(double refOldValue, double refNewValue)
        {
            if (AltitudeChanged != null)
            {
                // Fires after the new value is stored, so a handler reading Longitude or Altitude
                // here sees the view model's current state.
                AltitudeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refPositionModel">Underlying model</param>
        protected IFWAbstractGeodesicPositionVM(IFWAbstractGeodesicPositionModel refPositionModel)
            : base(refPositionModel)
        {
        }
    }
}
