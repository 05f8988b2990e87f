namespace SellaNex.Assets.Collections.CollectionViews
{
    using SellaNex.Attributes;
    using SellaNex.Maths;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// Viewport used by an SellaNexMap view
    /// </summary>
    [TypeConverter(typeof(IFWMapViewportTypeConverter))]
    public class IFWMapViewport : IFWViewModel, IIFWViewport
    {
        /// <summary>
        /// This is the zoom before any assignment. A fresh viewport starts at 2, within the 0.75–21
        /// composer range, while latitude, longitude and heading start at 0.
        /// </summary>
        protected double m_refZoom = 2d;
        /// <summary>
        /// Map zoom
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0.75, Max = 21, Precision = 0.01)]
        [IFWComposer(DisplayedName = "Zoom", IsBrowsable = true, Category = "Map")]
        [IFWViewModelInterfaceProperty]
        public double Zoom
        {
            get
            {
                return m_refZoom;
            }

            set
            {
                // The old value is captured first so that HandleZoomChanged and ZoomChanged both
                // receive the pair from before and after the assignment.
                double refOldValue = m_refZoom;
                // The default check rejects only an identical value, so assigning the same zoom
                // raises no notifications. A subclass can override it to clamp or reject.
                if (ValidateZoomChange(refOldValue, value))
                {
                    m_refZoom = value;
                    // The order is hook, then PropertyChanged, then ZoomChanged. Subclass state
                    // updated in the hook is already consistent when bindings and listeners run.
                    HandleZoomChanged(refOldValue, m_refZoom);
                    NotifyPropertyChanged("Zoom");
                    RaiseZoomChanged(refOldValue, m_refZoom);
                }
            }
        }

        /// <summary>
        /// Event used when a change in Zoom occurs.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ZoomChanged;
        /// <summary>
        /// Raises the event ZoomChanged
        /// </summary>
        /// <param name="refOldValue">Old Value of the property Zoom before change</param>
        /// <param name="refNewValue">New Value of the property Zoom after change</param>
        protected void RaiseZoomChanged(double refOldValue, double refNewValue)
        {
            if (ZoomChanged != null)
            {
                ZoomChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method used to handle specific action on Zoom changed.
        /// </summary>
        protected virtual void HandleZoomChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Method used to validate the change in the property Zoom
        /// </summary>
        protected virtual bool ValidateZoomChange(double refOldValue, double refRequestedValue)
        {
            // This is exact double equality. Any tiny difference counts as a change and fires
            // every notification.
            return !Equals(refOldValue, refRequestedValue);
        }

        protected double m_refLatitude;
        /// <summary>
        /// Map latitude
        /// </summary>
        [IFWComposerRangeConstraint(Min = -90, Max = 90, Precision = 0.01)]
        [IFWComposer(DisplayedName = "Latitude", IsBrowsable = true, Category = "Map")]
        [IFWViewModelInterfaceProperty]
        public double Latitude
        {
            get
            {
                return m_refLatitude;
            }

            set
            {
                double refOldValue = m_refLatitude;
                if (ValidateLatitudeChange(refOldValue, value))
                {
                    m_refLatitude = value;
                    HandleLatitudeChanged(refOldValue, m_refLatitude);
                    NotifyPropertyChanged("Latitude");
                    RaiseLatitudeChanged(refOldValue, m_refLatitude);
                }
            }
        }

        /// <summary>
        /// Event used when a change in Latitude occurs.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> LatitudeChanged;
        /// <summary>
        /// Raises the event LatitudeChanged
        /// </summary>
        /// <param name="refOldValue">Old Value of the property Latitude before change</param>
        /// <param name="refNewValue">New Value of the property Latitude after change</param>
        protected void RaiseLatitudeChanged(double refOldValue, double refNewValue)
        {
            if (LatitudeChanged != null)
            {
                LatitudeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method used to handle specific action on Latitude changed.
        /// </summary>
        protected virtual void HandleLatitudeChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Method used to validate the change in the property Latitude
        /// </summary>
        protected virtual bool ValidateLatitudeChange(double refOldValue, double refRequestedValue)
        {
            return !Equals(refOldValue, refRequestedValue);
        }

        protected double m_refLongitude;
        /// <summary>
        /// Map longitude
        /// </summary>
        [IFWComposerRangeConstraint(Min = -180, Max = 180, Precision = 0.01)]
        [IFWComposer(DisplayedName = "Longitude", IsBrowsable = true, Category = "Map")]
        [IFWViewModelInterfaceProperty]
        public double Longitude
        {
            get
            {
                return m_refLongitude;
            }

            set
            {
                double refOldValue = m_refLongitude;
                if (ValidateLongitudeChange(refOldValue, value))
                {
                    m_refLongitude = value;
                    HandleLongitudeChanged(refOldValue, m_refLongitude);
                    NotifyPropertyChanged("Longitude");
                    RaiseLongitudeChanged(refOldValue, m_refLongitude);
                }
            }
        }

        /// <summary>
        /// Event used when a change in Longitude occurs.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> LongitudeChanged;
        /// <summary>
        /// Raises the event LongitudeChanged
        /// </summary>
        /// <param name="refOldValue">Old Value of the property Longitude before change</param>
        /// <param name="refNewValue">New Value of the property Longitude after change</param>
        protected void RaiseLongitudeChanged(double refOldValue, double refNewValue)
        {
            if (LongitudeChanged != null)
            {
                LongitudeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method used to handle specific action on Longitude changed.
        /// </summary>
        protected virtual void HandleLongitudeChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Method used to validate the change in the property Longitude
        /// </summary>
        protected virtual bool ValidateLongitudeChange(double refOldValue, double refRequestedValue)
        {
            return !Equals(refOldValue, refRequestedValue);
        }

        protected double m_refHeading;
        /// <summary>
        /// Map orientation
        /// </summary>
        [IFWComposer(DisplayedName = "Orientation", IsBrowsable = true, Category = "Map")]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = -180, Max = 180, Precision = 0.1)]
        public double Heading
        {
            get
            {
                return m_refHeading;
            }

            set
            {
                double refOldValue = m_refHeading;
                if (ValidateHeadingChange(refOldValue, value))
                {
                    m_refHeading = value;
                    HandleHeadingChanged(refOldValue, m_refHeading);
                    NotifyPropertyChanged("Heading");
                    RaiseHeadingChanged(refOldValue, m_refHeading);
                }
            }
        }

        /// <summary>
        /// Event used when a change in Heading occurs.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> HeadingChanged;
        /// <summary>
        /// Raises the event HeadingChanged
        /// </summary>
        /// <param name="refOldValue">Old Value of the property Heading before change</param>
        /// <param name="refNewValue">New Value of the property Heading after change</param>
        protected void RaiseHeadingChanged(double refOldValue, double refNewValue)
        {
            if (HeadingChanged != null)
            {
                HeadingChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method used to handle specific action on Heading changed.
        /// </summary>
        protected virtual void HandleHeadingChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Method used to validate the change in the property Heading
        /// </summary>
        protected virtual bool ValidateHeadingChange(double refOldValue, double refRequestedValue)
        {
            // Unlike the other coordinates, heading uses IFWMathHelper.Equal rather than exact
            // equality. Nearly equal headings may therefore be treated as no change.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Event used when a change in Viewport occurs.
        /// </summary>
        public event EventHandler ViewportChanged;
        /// <summary>
        /// Raises the event ViewportChanged
        /// </summary>
        protected void RaiseViewportChanged()
        {
            if (ViewportChanged != null)
            {
                // Null is passed instead of EventArgs.Empty, so handlers must not dereference the
                // arguments.
                ViewportChanged(this, null);
            }
        }

        /// <summary>
        /// Event used when a request to change the viewport occurs
        /// </summary>
        public event IFWChangeMapViewportRequestedEventHandler ChangeViewportRequested;
        /// <summary>
        /// Raises the event ChangeViewportRequested
        /// </summary>
        /// <param name="latitude">The latitude to go to.</param>
        /// <param name="longitude">The longitude to go to.</param>
        /// <param name="zoom">The zoom to go to. If NaN, no change.</param>
        /// <param name="heading">The heading to go to. If NaN, no change.</param>
        protected void RaiseChangeViewportRequested(double latitude, double longitude, double zoom = double.NaN, double heading = double.NaN)
        {
            if (ChangeViewportRequested != null)
            {
                // Zoom and Heading are passed through as NaN when they are not requested. Handlers
                // must check double.IsNaN before applying them.
                ChangeViewportRequested(this, new IFWChangeMapViewportRequestedEventArgs() { Latitude = latitude, Longitude = longitude, Zoom = zoom, Heading = heading });
            }
        }

        /// <summary>
        /// Request a change of viewport
        /// </summary>
        /// <param name="latitude">The latitude to go to.</param>
        /// <param name="longitude">The longitude to go to.</param>
        /// <param name="zoom">The zoom to go to. If NaN, no change.</param>
        /// <param name="heading">The heading to go to. If NaN, no change.</param>
        public void ChangeViewport(double latitude, double longitude, double zoom = double.NaN, double heading = double.NaN)
        {
            // Only when a map view is listening does it get the request and the properties stay
            // untouched here; the view is expected to write them back once it has moved. With no
            // listener, the properties are set directly so the viewport still reflects the
            // request.
            if (ChangeViewportRequested != null)
            {
                RaiseChangeViewportRequested(latitude, longitude, zoom, heading);
            }
            else
            {
                // Latitude is set before Longitude, so each setter fires its own notifications.
                // Observers see an intermediate state in which only the latitude has moved.
                Latitude = latitude;
                Longitude = longitude;
                // NaN means "keep the current zoom". Assigning it would get past
                // ValidateZoomChange, because NaN never equals the old value, and would store NaN.
                if (!double.IsNaN(zoom))
                {
                    Zoom = zoom;
                }

                if (!double.IsNaN(heading))
                {
                    Heading = heading;
                }
            }
        }

        /// <summary>
        /// Gets a string representation of the viewport
        /// </summary>
        public override string ToString()
        {
            // Heading is left out, so a Parse of this text yields Heading 0. The invariant culture
            // keeps '.' as the decimal mark, so the ';' separators never clash with a comma
            // decimal. Example: 48.85, 2.35, zoom 12 gives "48.85;2.35;12".
            return Latitude.ToString(CultureInfo.InvariantCulture) + ";" + Longitude.ToString(CultureInfo.InvariantCulture) + ";" + Zoom.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses a viewport
        /// </summary>
        public static IFWMapViewport Parse(string value)
        {
            // A null value throws here rather than returning null. Extra or missing separators
            // give a count other than 3 and end in null.
            var values = value.Split(';');
            if (values.Length != 3)
            {
                return null;
            }

            double refLat;
            // NumberStyles.Any also accepts thousands separators and currency symbols. Under the
            // invariant culture, "1,5" would read as 15, not 1.5.
            if (!IFWMathHelper.TryConvertToDouble(values[0], out refLat, CultureInfo.InvariantCulture, NumberStyles.Any))
            {
                return null;
            }

            double refLon;
            if (!IFWMathHelper.TryConvertToDouble(values[1], out refLon, CultureInfo.InvariantCulture, NumberStyles.Any))
            {
                return null;
            }

            double refZoom;
            if (!IFWMathHelper.TryConvertToDouble(values[2], out refZoom, CultureInfo.InvariantCulture, NumberStyles.Any))
            {
                return null;
            }

            // No range check is made here. Values outside the composer constraints, such as
            // latitude 200, are accepted as they are.
            return new IFWMapViewport { Latitude = refLat, Longitude = refLon, Zoom = refZoom };
        }
    }
}
