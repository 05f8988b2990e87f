using SellaNex.Maps.Model.Position;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Geodesic position view model
    /// </summary>
    public class IFWGeodesicPositionVM : IFWAbstractGeodesicPositionVM
    {
        /// <summary>
        /// Geodesic position latitude
        /// </summary>
        protected double m_refLatitude;
        /// <summary>
        /// Geodesic position longitude
        /// </summary>
        protected double m_refLongitude;
        /// <summary>
        /// Geodesic position altitude
        /// </summary>
        protected double m_refAltitude;
        /// <summary>
        /// Underlying typed model
        /// </summary>
        protected IFWGeodesicPositionModel m_refTypedModel;


        /// <summary>
        /// Geodesic position latitude
        /// </summary>
        public override double Latitude
        {
            get
            {
                return m_refLatitude;
            }

            set
            {
                double refOldLatitude = m_refLatitude;
                // Equals rather than == makes NaN equal to NaN, so assigning NaN twice raises no
                // second notification; 0.0 and -0.0 still compare equal.
                if (!m_refLatitude.Equals(value))
                {
                    m_refLatitude = value;
                    // Order matters: the field is set first, then the subclass hook, then WPF
                    // binding notification, then the typed event, so every listener reads the new
                    // value.
                    HandleLatitudeChanged(refOldLatitude, m_refLatitude);
                    NotifyPropertyChanged("Latitude");
                    RaiseLatitudeChanged(refOldLatitude, m_refLatitude);
                }
            }
        }
        /// <summary>
        /// Handle Latitude changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleLatitudeChanged(double refOldValue, double refNewValue)
        {
            // Nothing to do
        }


        /// <summary>
        /// Geodesic position longitude
        /// </summary>
        public override double Longitude
        {
            get
            {
                return m_refLongitude;
            }

            set
            {
                double refOldLongitude = m_refLongitude;
                // A value equal to the current one is ignored, which stops model-to-view updates
                // from echoing notifications when nothing moved.
                if (!m_refLongitude.Equals(value))
                {
                    m_refLongitude = value;
                    // Subclasses overriding this hook run before any binding or event listener
                    // hears of the change.
                    HandleLongitudeChanged(refOldLongitude, m_refLongitude);
                    NotifyPropertyChanged("Longitude");
                    RaiseLongitudeChanged(refOldLongitude, m_refLongitude);
                }
            }
        }
        /// <summary>
        /// Handle Longitude changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleLongitudeChanged(double refOldValue, double refNewValue)
        {
            // Nothing to do
        }


        /// <summary>
        /// Geodesic position altitude
        /// </summary>
        public override double Altitude
        {
            get
            {
                return m_refAltitude;
            }

            set
            {
                double refOldAltitude = m_refAltitude;
                // Same guard as latitude: unchanged altitude, including a repeated NaN, triggers
                // no hook, notification or event.
                if (!m_refAltitude.Equals(value))
                {
                    m_refAltitude = value;
                    HandleAltitudeChanged(refOldAltitude, m_refAltitude);
                    NotifyPropertyChanged("Altitude");
                    RaiseAltitudeChanged(refOldAltitude, m_refAltitude);
                }
            }
        }
        /// <summary>
        /// Handle Altitude changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleAltitudeChanged(double refOldValue, double refNewValue)
        {
            // Nothing to do
        }


        /// <summary>
        /// Underlying typed model
        /// </summary>
        public IFWGeodesicPositionModel TypedModel
        {
            get
            {
                return m_refTypedModel;
            }
            protected set
            {
                IFWGeodesicPositionModel refOldValue = m_refTypedModel;
                // Only a different model reference passes the default check, so reassigning the
                // same model never re-subscribes its events twice.
                if (ValidateTypedModelChange(refOldValue, value))
                {
                    m_refTypedModel = value;
                    // Subscriptions move before any notification goes out, so listeners of
                    // TypedModelChanged already see the view model tracking the new model.
                    HandleTypedModelChanged(refOldValue, m_refTypedModel);
                    NotifyPropertyChanged("TypedModel");
                    RaiseTypedModelChanged(refOldValue, m_refTypedModel);
                }
            }
        }
        /// <summary>
        /// Event raised when TypedModel has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWGeodesicPositionModel> TypedModelChanged;
        /// <summary>
        /// Raises TypedModelChanged event
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseTypedModelChanged(IFWGeodesicPositionModel refOldValue, IFWGeodesicPositionModel refNewValue)
        {
            if (TypedModelChanged != null)
            {
                TypedModelChanged(this, new IFWPropertyChangedEventArgs<IFWGeodesicPositionModel>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Determine if a requested new value for typed model is valid
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">New requestd value</param>
        /// <returns>True if new requested value is valid, else false</returns>
        protected virtual bool ValidateTypedModelChange(IFWGeodesicPositionModel refOldValue, IFWGeodesicPositionModel refRequestedValue)
        {
            // Reference comparison: two distinct model objects holding equal coordinates still
            // count as a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handle TypedModel changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleTypedModelChanged(IFWGeodesicPositionModel refOldValue, IFWGeodesicPositionModel refNewValue)
        {
            // Unsubscribing the old model stops it from pushing coordinates into this view model
            // after it has been replaced.
            if (refOldValue != null)
            {
                refOldValue.LatitudeChanged -= OnModelLatitudeChanged;
                refOldValue.LongitudeChanged -= OnModelLongitudeChanged;
                refOldValue.AltitudeChanged -= OnModelAltitudeChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.LatitudeChanged += OnModelLatitudeChanged;
                refNewValue.LongitudeChanged += OnModelLongitudeChanged;
                refNewValue.AltitudeChanged += OnModelAltitudeChanged;
            }

            // Copies all three coordinates at once; when the new model is null the update methods
            // do nothing, so the last values stay in place.
            UpdateLatitude();
            UpdateLongitude();
            UpdateAltitude();
        }



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refPositionModel">Underlying typed model</param>
        public IFWGeodesicPositionVM(IFWAbstractGeodesicPositionModel refPositionModel)
            : base(refPositionModel)
        {
        }


        /// <summary>
        /// Handle changed on latitude model property
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Event arguments</param>
        protected void OnModelLatitudeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // The event arguments are ignored and the value is re-read from TypedModel, so the
            // view model always mirrors the model's current state.
            UpdateLatitude();
        }
        /// <summary>
        /// Handle changed on longitude model property
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Event arguments</param>
        protected void OnModelLongitudeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateLongitude();
        }
        /// <summary>
        /// Handle changed on altitude model property
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Event arguments</param>
        protected void OnModelAltitudeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateAltitude();
        }


        /// <summary>
        /// Handle Model changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected override void HandleModelChanged(IFWPositionModel refOldValue, IFWPositionModel refNewValue)
        {
            // A model that is not an IFWGeodesicPositionModel yields null here, which detaches the
            // old model but leaves the coordinates unchanged.
            TypedModel = refNewValue as IFWGeodesicPositionModel;
        }

        /// <summary>
        /// Update Latitude property from model
        /// </summary>
        protected void UpdateLatitude()
        {
            // Without a typed model the view model keeps its previous latitude instead of
            // resetting to zero.
            if (TypedModel != null)
            {
                Latitude = TypedModel.Latitude;
            }
        }
        /// <summary>
        /// Update Longitude property from model
        /// </summary>
        protected void UpdateLongitude()
        {
            if (TypedModel != null)
            {
                Longitude = TypedModel.Longitude;
            }
        }
        /// <summary>
        /// Update Altitude property from model
        /// </summary>
        protected void UpdateAltitude()
        {
            if (TypedModel != null)
            {
                Altitude = TypedModel.Altitude;
            }
        }
    }
}
