using SellaNex.Maths;
using ILMaps = SellaNex.Maps.Properties;

namespace SellaNex.Maps.Model.Position
{
	/// <summary>
	/// Represents an item_t called "GeodesicPosition" which has geographical coordinates
	/// </summary>
	public class IFWGeodesicPositionModel : IFWAbstractGeodesicPositionModel
	{
		#region Attributes

		/// <summary>
		/// Latitude
		/// </summary>
		protected double m_dLatitude;

		/// <summary>
		/// Longitude
		/// </summary>
		protected double m_dLongitude;

		/// <summary>
		/// Altitude
		/// </summary>
		protected double m_dAltitude;

		#endregion

		#region Properties

		/// <summary>
		/// (double, readwrite) Latitude
		/// </summary>
		public double Latitude
		{
			get { return m_dLatitude; }
			set
			{
				// The old value is captured before the comparison so the typed event can report it
				// after the field is overwritten.
				double dOldValue = this.m_dLatitude;
				// Equality goes through IFWMathHelper.Equal rather than ==, so a value that
				// compares equal under that helper leaves the field, and both notifications,
				// untouched.
				if ( IFWMathHelper.Equal( this.m_dLatitude, value ) == false )
				{
					this.m_dLatitude = value;
					// The untyped property notification fires before the typed LatitudeChanged
					// event; handlers of either already see the new value in the field.
					this.NotifyPropertyChanged( "Latitude" );
					this.RaiseLatitudeChanged( dOldValue, this.m_dLatitude );
				}
			}
		}

		/// <summary>
		/// (double, readwrite) Longitude
		/// </summary>
		public double Longitude
		{
			get { return m_dLongitude; }
			set
			{
				double dOldValue = this.m_dLongitude;
				// Same rule as Latitude: no field write and no event unless IFWMathHelper.Equal
				// reports a difference.
				if ( IFWMathHelper.Equal( this.m_dLongitude, value ) == false )
				{
					this.m_dLongitude = value;
					this.NotifyPropertyChanged( "Longitude" );
					this.RaiseLongitudeChanged( dOldValue, this.m_dLongitude );
				}
			}
		}

		/// <summary>
		/// (double, readwrite) Altitude
		/// </summary>
		public double Altitude
		{
			get { return m_dAltitude; }
			set
			{
				double dOldValue = this.m_dAltitude;
				// Same rule as Latitude; altitude is compared with the same helper as the angular
				// values.
				if ( IFWMathHelper.Equal( this.m_dAltitude, value ) == false )
				{					
					this.m_dAltitude = value;
					this.NotifyPropertyChanged( "Altitude" );
					this.RaiseAltitudeChanged( dOldValue, this.m_dAltitude );
				}
			}
		}

		#endregion Properties

		#region Events

        /// <summary>
        /// Event that raises when the 'Latitude' property has changed.
        /// </summary>
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<double> LatitudeChanged; 
		
		/// <summary>
		/// Raises when the 'Latitude' property has changed.
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refNewValue">New value</param>
		protected void RaiseLatitudeChanged( double refOldValue, double refNewValue )
		{
			// Raising with no subscribers is a no-op; the null check guards the invocation of an
			// empty event.
			if ( this.LatitudeChanged != null )
                this.LatitudeChanged( this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue) );
		}

        /// <summary>
        /// Event that raises when the 'Longitude' property has changed.
        /// </summary>
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<double> LongitudeChanged;
		
		/// <summary>
		/// Raises when the 'Longitude' property has changed.
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refNewValue">New value</param>
		protected void RaiseLongitudeChanged( double refOldValue, double refNewValue )
		{
			if ( this.LongitudeChanged != null )
                this.LongitudeChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue)); 
		}

        /// <summary>
        /// Event that raises when the 'Altitude' property has changed.
        /// </summary>
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<double> AltitudeChanged;
		
		/// <summary>
		/// Raises when the 'Altitude' property has changed.
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refNewValue">New value</param>
		protected void RaiseAltitudeChanged( double refOldValue, double refNewValue )
		{
			if ( this.AltitudeChanged != null )
                this.AltitudeChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue)); 
		}

		#endregion Events
	}
}
