using System.Windows;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Maps.Controls.GreatMaps.Markers
{
    /// <summary>
    /// This GMap.NET marker exposes an AnnotationConfiguration property with change validation, a
    /// virtual change handler, property notification and a typed change event, all for subclasses
    /// to build on.
    /// </summary>
    public class IFWGreatMapsMarker : GMapMarker
    {
        #region AnnotationConfiguration Property
        /// <summary>
        /// Gets/sets the annotation configuration.
        /// </summary>
        protected IFWAnnotationConfiguration m_refAnnotationConfiguration = null;

        /// <summary>
        /// Gets/sets the annotation configuration
        /// </summary>
        public IFWAnnotationConfiguration AnnotationConfiguration
        {
            get
            {
                //Gets the content
                return m_refAnnotationConfiguration;
            }

            // The steps run in a fixed order: validate, store, let subclasses react, notify
            // bindings, then raise the event. By the time the handler and listeners run, the field
            // already holds the new value.
            set
            {
                //Gets the old value
                IFWAnnotationConfiguration refOldValue = m_refAnnotationConfiguration;

                //Checks if the new value should be applied
                if (ValidateAnnotationConfigurationChange(refOldValue, value) == true)
                {
                    //Applies the new value
                    m_refAnnotationConfiguration = value;

                    //Handles the change
                    HandleAnnotationConfigurationChanged(refOldValue, m_refAnnotationConfiguration);

                    //Notifies listeners
                    OnPropertyChanged("AnnotationConfiguration");

                    //Raises the event
                    RaiseAnnotationConfigurationChanged(refOldValue, m_refAnnotationConfiguration);
                }
            }
        }

        /// <summary>
        /// Occurs when the property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAnnotationConfiguration> AnnotationConfigurationChanged;

        /// <summary>
        /// Raises the annotation configuration changed event.
        /// </summary>
        protected void RaiseAnnotationConfigurationChanged(IFWAnnotationConfiguration refOldValue,
                                                            IFWAnnotationConfiguration refNewValue)
        {
            //Checks listeners
            if (AnnotationConfigurationChanged != null)
            {
                //Raises the event
                AnnotationConfigurationChanged(this,
                                                new IFWPropertyChangedEventArgs<IFWAnnotationConfiguration>(
                                                    refOldValue, refNewValue));
            }
        }
        #endregion

        #region Methods
        #region Virtual
        /// <summary>
        /// Checks if the value of AnnotationConfiguration is valid.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidateAnnotationConfigurationChange(IFWAnnotationConfiguration refOldValue,
                                                                      IFWAnnotationConfiguration refRequestedValue)
        {
            //Checks the new value
            return (refOldValue != refRequestedValue);
        }
        #region Event handlers
        /// <summary>
        /// Performs operations when the AnnotationConfiguration property has changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleAnnotationConfigurationChanged(IFWAnnotationConfiguration refOldValue,
                                                                     IFWAnnotationConfiguration refNewValue)
        {
            //Nothing to do
        }
        #endregion
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// This constructor leaves the position at the GMap.NET default. The second constructor
        /// places the marker at a given coordinate.
        /// </summary>
        public IFWGreatMapsMarker()
        {
        }

        public IFWGreatMapsMarker(PointLatLng position) : base(position)
        {
        }
        #endregion
    }
}
