/*
 * View model for a scrolled map container that holds a map position (latitude, longitude) and a
 * heading. Each property setter follows the same pipeline. A virtual Validate check decides
 * whether to accept the value. The value is stored, a virtual Handle hook runs, the
 * property-changed notification goes out, and a typed event carrying the old and new values is
 * raised. The attributes expose these properties and SetCoordinates to the composer and to the
 * view-model interface. The constructor replaces the inherited size limits with an unbounded range
 * and a 125 by 125 starting size.
 */
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Containers
{
    [SellaNex.Assets.Attributes.IFWContainerDefinition(
            Name = "Map container",
            Family = typeof(ContainerFamilies.IIFWMapContainerFamily),
            Variation = typeof(IIFWDefaultContainerVariation))]
    [SellaNex.Attributes.IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWMapContainerVM : IFWAbstractScrolledContainerVM, ContainerFamilies.IIFWMapContainerFamily
    {
        /// <summary>
        /// Start at zero. The setters also turn null into a new zero value, so public assignment
        /// never stores null here.
        /// </summary>
        protected IFWLatitude m_refLatitude = new SellaNex.Common.IFWLatitude(0);
        protected IFWLongitude m_refLongitude = new SellaNex.Common.IFWLongitude(0);
        protected double m_refHeading = 0;

        #region Properties


        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Latitude", DisplayedName = "Latitude", Category = "Map", IsBrowsable = true)]
        public IFWLatitude Latitude
        {
            get { return m_refLatitude; }
            set
            {
                IFWLatitude refOldValue = m_refLatitude;
                // Null becomes a new zero latitude. Since validation compares references, this new
                // object always counts as a change. For example, setting null while the value is
                // still the initial zero still raises LatitudeChanged.
                IFWLatitude refNewValue = value ?? new SellaNex.Common.IFWLatitude(0);

                if (ValidateLatitudeChange(refOldValue, refNewValue))
                {
                    m_refLatitude = refNewValue;
                    HandleLatitudeChanged(refOldValue, m_refLatitude);
                    NotifyPropertyChanged("Latitude");
                    RaiseLatitudeChanged(refOldValue, m_refLatitude);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Common.IFWLatitude> LatitudeChanged;

        protected void RaiseLatitudeChanged(IFWLatitude refOldValue, IFWLatitude refNewValue)
        {
            if (LatitudeChanged != null)
            {
                LatitudeChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Common.IFWLatitude>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Compares references, not values. Two distinct latitude objects holding the same number
        /// count as a change, while assigning the very same instance again is ignored. Subclasses
        /// can override this to reject or filter values.
        /// </summary>
        protected virtual bool ValidateLatitudeChange(IFWLatitude refOldValue, IFWLatitude refRequestedValue)
        {
            return !object.ReferenceEquals(refOldValue, refRequestedValue);
        }

        protected virtual void HandleLatitudeChanged(IFWLatitude refOldValue, IFWLatitude refNewValue)
        {
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Longitude", DisplayedName = "Longitude", Category = "Map", IsBrowsable = true)]
        public IFWLongitude Longitude
        {
            get { return m_refLongitude; }
            set
            {
                IFWLongitude refOldValue = m_refLongitude;
                // Same null handling as Latitude. Null becomes a fresh zero longitude, which
                // always passes the reference check below.
                IFWLongitude refNewValue = value ?? new SellaNex.Common.IFWLongitude(0);

                if (ValidateLongitudeChange(refOldValue, refNewValue))
                {
                    m_refLongitude = refNewValue;
                    HandleLongitudeChanged(refOldValue, m_refLongitude);
                    NotifyPropertyChanged("Longitude");
                    RaiseLongitudeChanged(refOldValue, m_refLongitude);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Common.IFWLongitude> LongitudeChanged;

        protected void RaiseLongitudeChanged(IFWLongitude refOldValue, IFWLongitude refNewValue)
        {
            if (LongitudeChanged != null)
            {
                LongitudeChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Common.IFWLongitude>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Reference comparison, as for latitude. Only re-assigning the identical instance is
        /// rejected.
        /// </summary>
        protected virtual bool ValidateLongitudeChange(IFWLongitude refOldValue, IFWLongitude refRequestedValue)
        {
            return !object.ReferenceEquals(refOldValue, refRequestedValue);
        }

        protected virtual void HandleLongitudeChanged(IFWLongitude refOldValue, IFWLongitude refNewValue)
        {
        }

        [MVVM.ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        [IFWComposer(Description = "Orientation", DisplayedName = "Orientation", Category = "Map", IsBrowsable = true)]
        [SellaNex.Attributes.IFWComposerRangeConstraint(Min = 0, Max = 360, Precision = 0.01)]
        public double Heading
        {
            get { return m_refHeading; }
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

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<double> HeadingChanged;

        protected void RaiseHeadingChanged(double refOldValue, double refNewValue)
        {
            if (HeadingChanged != null)
            {
                HeadingChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// A new heading is accepted only when IFWMathHelper.Equal reports that it differs from the
        /// current one. Values that helper treats as equal raise no notification.
        /// </summary>
        protected virtual bool ValidateHeadingChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        protected virtual void HandleHeadingChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Sets the size limits to zero and double.MaxValue, then gives a 125 by 125 starting size.
        /// </summary>
        public IFWMapContainerVM()
            : base()
        {
            MinWidth = 0;
            MinHeight = 0;
            MaxWidth = double.MaxValue;
            MaxHeight = double.MaxValue;
            Width = 125;
            Height = 125;
        }

        [IFWComposer(Category = "Map item", SubCategory = " ", Family = " ", DisplayedName = "Set coordinates", Description = "Set coordinates", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Set coordinates")]
        public void SetCoordinates(
            [IFWViewModelInterfaceMethodArgument(Description = "Latitude")][IFWComposer(DisplayedName = "Latitude")] IFWLatitude latitude,
            [IFWViewModelInterfaceMethodArgument(Description = "Longitude")][IFWComposer(DisplayedName = "Longitude")] IFWLongitude longitude)
        {
            // Goes through both property setters, so callers get two separate notifications,
            // latitude first. A LatitudeChanged handler still sees the old longitude.
            Latitude = latitude;
            Longitude = longitude;
        }
        #endregion Methods
    }
}
