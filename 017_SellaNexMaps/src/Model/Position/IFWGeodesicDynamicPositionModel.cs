using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
namespace SellaNex.Maps.Model.Position
{
    /// <summary>
    /// A Geodesic point with a dynamic reference and the navigational attributes
    /// </summary>
    public class IFWGeodesicDynamicPositionModel : IFWAbstractGeodesicPositionModel
    {
        #region LatitudeAttribute

        /// <summary>
        /// Backing field to LatitudeAttribute 
        /// </summary>
        protected string m_refLatitudeAttribute = string.Empty;

        private IFWPropertyChangedEventHandler<string> m_refLatitudeAttributeChangedEventHandler;

        /// <summary>
        /// Latitude attribute name
        /// </summary>
        public string LatitudeAttribute
        {
            get
            {
                return m_refLatitudeAttribute;
            }
            set
            {
                var refOldValue = m_refLatitudeAttribute;

                // Starts as the empty string, so an initial empty assignment is ignored, while
                // null is accepted as a change.
                if (ValidateLatitudeAttributeChange(refOldValue, value))
                {
                    m_refLatitudeAttribute = value;
                    // Handle runs first, then the generic notification, then the typed event;
                    // overrides and listeners can rely on this order.
                    HandleLatitudeAttributeChanged(refOldValue, m_refLatitudeAttribute);
                    NotifyPropertyChanged("LatitudeAttribute");
                    RaiseLatitudeAttributeChanged(refOldValue, m_refLatitudeAttribute);
                }
            }
        }

        /// <summary>
        /// Occurs when LatitudeAttribute changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> LatitudeAttributeChanged
        {
            add
            {
                m_refLatitudeAttributeChangedEventHandler += value;
            }
            remove
            {
                m_refLatitudeAttributeChangedEventHandler -= value;
            }
        }

        /// <summary>
        /// Implements logic to raise event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseLatitudeAttributeChanged(string refOldValue, string refNewValue)
        {
            if (m_refLatitudeAttributeChangedEventHandler != null)
            {
                m_refLatitudeAttributeChangedEventHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the future value w.r.t. given property rules.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidateLatitudeAttributeChange(string refOldValue, string refRequestedValue)
        {
            // Override to restrict accepted names; returning false keeps the current name and
            // raises nothing.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the actions to perform when value changes
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleLatitudeAttributeChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region LongitudeAttribute

        /// <summary>
        /// Backing field to LongitudeAttribute 
        /// </summary>
        protected string m_refLongitudeAttribute = string.Empty;

        private IFWPropertyChangedEventHandler<string> m_refLongitudeAttributeChangedEventHandler;

        /// <summary>
        /// Longitude attribute name
        /// </summary>
        public string LongitudeAttribute
        {
            get
            {
                return m_refLongitudeAttribute;
            }
            set
            {
                var refOldValue = m_refLongitudeAttribute;

                // Same rule as the latitude name: only a different string, or null, is applied.
                if (ValidateLongitudeAttributeChange(refOldValue, value))
                {
                    m_refLongitudeAttribute = value;
                    // Each attribute name is announced on its own, so changing latitude and
                    // longitude together gives listeners an intermediate state with one updated.
                    HandleLongitudeAttributeChanged(refOldValue, m_refLongitudeAttribute);
                    NotifyPropertyChanged("LongitudeAttribute");
                    RaiseLongitudeAttributeChanged(refOldValue, m_refLongitudeAttribute);
                }
            }
        }

        /// <summary>
        /// Occurs when LongitudeAttribute changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> LongitudeAttributeChanged
        {
            add
            {
                m_refLongitudeAttributeChangedEventHandler += value;
            }
            remove
            {
                m_refLongitudeAttributeChangedEventHandler -= value;
            }
        }

        /// <summary>
        /// Implements logic to raise event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseLongitudeAttributeChanged(string refOldValue, string refNewValue)
        {
            if (m_refLongitudeAttributeChangedEventHandler != null)
            {
                m_refLongitudeAttributeChangedEventHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the future value w.r.t. given property rules.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidateLongitudeAttributeChange(string refOldValue, string refRequestedValue)
        {
            // Value equality on strings, so an equal string from another source does not count as
            // a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the actions to perform when value changes
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleLongitudeAttributeChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region AltitudeAttribute

        /// <summary>
        /// Backing field to AltitudeAttribute 
        /// </summary>
        protected string m_refAltitudeAttribute = string.Empty;

        private IFWPropertyChangedEventHandler<string> m_refAltitudeAttributeChangedEventHandler;

        /// <summary>
        /// Altitude attribute name
        /// </summary>
        public string AltitudeAttribute
        {
            get
            {
                return m_refAltitudeAttribute;
            }
            set
            {
                var refOldValue = m_refAltitudeAttribute;

                // Same rule as the other names; the empty starting value means an unset altitude
                // reads as the empty string, not null.
                if (ValidateAltitudeAttributeChange(refOldValue, value))
                {
                    m_refAltitudeAttribute = value;
                    // Overrides see the new name before PropertyChanged and
                    // AltitudeAttributeChanged are raised.
                    HandleAltitudeAttributeChanged(refOldValue, m_refAltitudeAttribute);
                    NotifyPropertyChanged("AltitudeAttribute");
                    RaiseAltitudeAttributeChanged(refOldValue, m_refAltitudeAttribute);
                }
            }
        }

        /// <summary>
        /// Occurs when AltitudeAttribute changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> AltitudeAttributeChanged
        {
            add
            {
                m_refAltitudeAttributeChangedEventHandler += value;
            }
            remove
            {
                m_refAltitudeAttributeChangedEventHandler -= value;
            }
        }

        /// <summary>
        /// Implements logic to raise event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseAltitudeAttributeChanged(string refOldValue, string refNewValue)
        {
            if (m_refAltitudeAttributeChangedEventHandler != null)
            {
                m_refAltitudeAttributeChangedEventHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the future value w.r.t. given property rules.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidateAltitudeAttributeChange(string refOldValue, string refRequestedValue)
        {
            // Override to restrict accepted names; returning false leaves the field as it was,
            // with no notification.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the actions to perform when value changes
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleAltitudeAttributeChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion
    }
}
