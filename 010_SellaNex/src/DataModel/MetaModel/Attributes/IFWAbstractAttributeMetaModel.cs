using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Interfaces;

namespace SellaNex.DataModel.MetaModel.Attributes
{
    /// <summary>
    /// This class describes an abstract attribute.
    /// </summary>
    public abstract class IFWAbstractAttributeMetaModel : IFWViewModel
    {
        #region m_strGUID

        /// <summary>
        /// GUID starts as an empty string rather than null. The setter only raises PropertyChanged;
        /// there is no typed event or hook for it.
        /// </summary>
        protected string m_strGUID = "";

        /// <summary>
        /// Get or set GUID of the attribute.
        /// </summary>
        public virtual string GUID
        {
            get
            {
                return m_strGUID;
            }
            set
            {
                // String inequality compares text, so assigning an equal string that is a
                // different instance raises no notification.
                if (m_strGUID != value)
                {
                    m_strGUID = value;

                    NotifyPropertyChanged("GUID");
                }
            }
        }

        #endregion

        #region m_refName

        /// <summary>
        /// Internal field for name.
        /// </summary>
        protected IIFWResourceModel m_refName;

        /// <summary>
        /// Get or set the name of the attribute.
        /// </summary>
        public virtual IIFWResourceModel Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                // The old value is captured before the field is overwritten, so the hook and the
                // typed event can report both values.
                IIFWResourceModel refOldValue = m_refName;

                // For interface-typed values, != compares references. A different resource object
                // with equal content still counts as a change, and reassigning the same instance
                // is silently ignored.
                if (m_refName != value)
                {
                    m_refName = value;

                    // The hook runs before any listener is told. An override sees the field
                    // already updated and can adjust dependent state before bindings re-read it.
                    HandleNameChanged(refOldValue, m_refName);

                    // PropertyChanged fires before the typed NameChanged event, so bound views
                    // update first. Keep this order consistent with the other properties.
                    NotifyPropertyChanged("Name");

                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        /// <summary>
        /// Raises an event to signal that the name of the attribute changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWResourceModel> NameChanged;

        /// <summary>
        /// Raises an event to signal that the name of the attribute changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseNameChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
            // The event is null when nobody has subscribed, so raising it without this check would
            // throw NullReferenceException.
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<IIFWResourceModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called after the name has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleNameChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
        }
        #endregion

        #region m_refVisual

        /// <summary>
        /// Internal field for visual.
        /// </summary>
        protected IIFWResourceModel m_refVisual;

        /// <summary>
        /// Get or set the visual of the attribute.
        /// </summary>
        public virtual IIFWResourceModel Visual
        {
            get
            {
                return m_refVisual;
            }
            set
            {
                IIFWResourceModel refOldValue = m_refVisual;

                // This uses reference comparison, as with Name. Assigning null clears the visual
                // and notifies, as long as the old value was not already null.
                if (m_refVisual != value)
                {
                    m_refVisual = value;

                    HandleVisualChanged(refOldValue, m_refVisual);

                    NotifyPropertyChanged("Visual");

                    RaiseVisualChanged(refOldValue, m_refVisual);
                }
            }
        }

        /// <summary>
        /// Raises an event to signal that the visual of the attribute changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWResourceModel> VisualChanged;

        /// <summary>
        /// Raises an event to signal that the visual of the attribute changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseVisualChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
            if (VisualChanged != null)
            {
                VisualChanged(this, new IFWPropertyChangedEventArgs<IIFWResourceModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called after the visual has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleVisualChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
        }
        #endregion

        #region m_refCanBeFiltered

        /// <summary>
        /// Internal field for access to the describing entity filtering control.
        /// </summary>
        protected bool m_refCanBeFiltered;

        //false by default

        /// <summary>
        /// Get or set access to the describing entity filtering control.
        /// </summary>
        public virtual bool CanBeFiltered
        {
            get
            {
                return m_refCanBeFiltered;
            }
            set
            {
                // The same sequence applies as for Name: capture the old value, skip when
                // unchanged, run the hook, notify bindings, then raise the typed event.
                bool refOldValue = m_refCanBeFiltered;

                // A bool field defaults to false, so the first assignment of false raises nothing.
                if (m_refCanBeFiltered != value)
                {
                    m_refCanBeFiltered = value;

                    HandleCanBeFilteredChanged(refOldValue, m_refCanBeFiltered);

                    NotifyPropertyChanged("CanBeFiltered");

                    RaiseCanBeFilteredChanged(refOldValue, m_refCanBeFiltered);
                }
            }
        }

        /// <summary>
        /// Raises an event to signal that the access to the describing entity filtering control has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> CanBeFilteredChanged;

        /// <summary>
        /// Raises an event to signal that the access to the describing entity filtering control has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseCanBeFilteredChanged(bool refOldValue, bool refNewValue)
        {
            if (CanBeFilteredChanged != null)
            {
                CanBeFilteredChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called after the access to the describing entity filtering control has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleCanBeFilteredChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region m_refCanBeCompared
        /// <summary>
        /// Internal field for access to the describing entity comparison control.
        /// </summary>
        protected bool m_refCanBeCompared;

        /// <summary>
        /// Get or set access to the describing entity comparison control.
        /// </summary>
        public virtual bool CanBeCompared
        {
            get
            {
                return m_refCanBeCompared;
            }
            set
            {
                bool refOldValue = m_refCanBeCompared;

                // This follows the same rule as CanBeFiltered: only a real flip from true to false
                // or back notifies.
                if (m_refCanBeCompared != value)
                {
                    m_refCanBeCompared = value;

                    HandleCanBeComparedChanged(refOldValue, m_refCanBeCompared);

                    NotifyPropertyChanged("CanBeCompared");

                    RaiseCanBeComparedChanged(refOldValue, m_refCanBeCompared);
                }
            }
        }

        /// <summary>
        /// Raises an event to signal that the access to the describing entity comparison control has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> CanBeComparedChanged;

        /// <summary>
        /// Raises an event to signal that the access to the describing entity comparison control has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseCanBeComparedChanged(bool refOldValue, bool refNewValue)
        {
            if (CanBeComparedChanged != null)
            {
                CanBeComparedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called after the access to the describing entity comparison control has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleCanBeComparedChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region m_refCanBeDisplayed
        /// <summary>
        /// Internal field for access to the describing entity display control.
        /// </summary>
        protected bool m_refCanBeDisplayed;

        /// <summary>
        /// Get or Set access to the describing entity display control.
        /// </summary>
        public virtual bool CanBeDisplayed
        {
            get
            {
                return m_refCanBeDisplayed;
            }
            set
            {
                bool refOldValue = m_refCanBeDisplayed;

                // This follows the same rule as CanBeFiltered: only a real flip notifies, and the
                // initial value is false.
                if (m_refCanBeDisplayed != value)
                {
                    m_refCanBeDisplayed = value;

                    HandleCanBeDisplayedChanged(refOldValue, m_refCanBeDisplayed);

                    NotifyPropertyChanged("CanBeDisplayed");

                    RaiseCanBeDisplayedChanged(refOldValue, m_refCanBeDisplayed);
                }
            }
        }

        /// <summary>
        /// Raises an event to signal that the access to the describing entity display control has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> CanBeDisplayedChanged;

        /// <summary>
        /// Raises an event to signal that the access to the describing entity display control has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseCanBeDisplayedChanged(bool refOldValue, bool refNewValue)
        {
            if (CanBeDisplayedChanged != null)
            {
                CanBeDisplayedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to handle that the access to the describing entity display control has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleCanBeDisplayedChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region m_refConnector

        /// <summary>
        /// Internal field for data connector.
        /// </summary>
        protected IFWAttributeDataConnectorMetaModel m_refConnector;

        /// <summary>
        /// Get or set the data connector of the attribute.
        /// </summary>
        public virtual IFWAttributeDataConnectorMetaModel Connector
        {
            get
            {
                return m_refConnector;
            }
            set
            {
                IFWAttributeDataConnectorMetaModel refOldValue = m_refConnector;

                // Unlike the flags above, the change goes through an overridable validator. An
                // override that returns true for an unchanged value would raise notifications with
                // old equal to new, and one that returns false vetoes the assignment without any
                // error.
                if (ValidateConnectorChange(refOldValue, value))
                {
                    //Change the value
                    m_refConnector = value;

                    //Call event handler
                    HandleConnectorChanged(refOldValue, m_refConnector);

                    //Signalize to all OneWay Bindings that value is updated
                    NotifyPropertyChanged("Connector");

                    //Send strong typed event for all StrongBindings
                    RaiseConnectorChanged(refOldValue, m_refConnector);
                }
            }
        }

        /// <summary>
        /// Raises an event to signal that the data connector of the attribute changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAttributeDataConnectorMetaModel> ConnectorChanged;

        /// <summary>
        /// Raises an event to to signal that the data connector of the attribute changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseConnectorChanged(IFWAttributeDataConnectorMetaModel refOldValue, IFWAttributeDataConnectorMetaModel refNewValue)
        {
            if (ConnectorChanged != null)
            {
                ConnectorChanged(this, new IFWPropertyChangedEventArgs<IFWAttributeDataConnectorMetaModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to verify the requested data connector change.
        /// </summary>
        /// <param name="refOldValue">Current data connector.</param>
        /// <param name="refRequestedValue">Requested data connector.</param>
        /// <returns>True if requested value can replace current value.</returns>
        protected virtual bool ValidateConnectorChange(IFWAttributeDataConnectorMetaModel refOldValue, IFWAttributeDataConnectorMetaModel refRequestedValue)
        {
            // Connectors are compared by reference. Null is a valid value on either side, and
            // going from null to null is rejected.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called after the data connector of the attribute has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleConnectorChanged(IFWAttributeDataConnectorMetaModel refOldValue, IFWAttributeDataConnectorMetaModel refNewValue)
        {
        }

        #endregion

        #region m_refFormat

        /// <summary>
        /// Internal field for Format.
        /// </summary>
        protected string m_refFormat = System.String.Empty;

        /// <summary>
        /// Get or set the format of the attribute.
        /// </summary>
        public virtual string Format
        {
            get
            {
                return m_refFormat;
            }
            set
            {
                string refOldValue = m_refFormat;

                // The validator decides whether the assignment happens at all. A rejected value
                // leaves the field and all listeners untouched.
                if (ValidateFormatChange(refOldValue, value))
                {
                    //Change the value
                    m_refFormat = value;

                    //Call event handler
                    HandleFormatChanged(refOldValue, m_refFormat);

                    //Signalize to all OneWay Bindings that value is updated
                    NotifyPropertyChanged("Format");

                    //Send strong typed event for all StrongBindings
                    RaiseFormatChanged(refOldValue, m_refFormat);
                }
            }
        }

        /// <summary>
        /// Raises an event to signal that the format of the attribute has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> FormatChanged;

        /// <summary>
        /// Raises an event to to signal that the format of the attribute has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseFormatChanged(string refOldValue, string refNewValue)
        {
            if (FormatChanged != null)
            {
                FormatChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to verify the requested format change.
        /// </summary>
        /// <param name="refOldValue">Current format.</param>
        /// <param name="refRequestedValue">Requested format.</param>
        /// <returns>True if requested value can replace current value.</returns>
        protected virtual bool ValidateFormatChange(string refOldValue, string refRequestedValue)
        {
            // This is a string comparison by value. Null differs from the initial empty string, so
            // assigning null counts as a change and is stored.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Called after the format has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleFormatChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region m_refIsVariantAttribute
        /// <summary>
        /// Internal field for IsVariantAttribute.
        /// </summary>
        protected bool m_refIsVariantAttribute = false;

        /// <summary>
        /// Get or set whether the attribute is a variant attribute.
        /// </summary>
        public bool IsVariantAttribute
        {
            // This property is not virtual, unlike the others. Subclasses can only influence it
            // through the Validate and Handle hooks.
            get
            {
                return m_refIsVariantAttribute;
            }
            set
            {
                bool refOldValue = m_refIsVariantAttribute;

                // The default validator accepts only a real flip of the flag. Because the field
                // starts false, assigning false first is a no-op.
                if (ValidateIsVariantAttributeChange(refOldValue, value))
                {
                    //Change the value
                    m_refIsVariantAttribute = value;

                    //Call event handler
                    HandleIsVariantAttributeChanged(refOldValue, m_refIsVariantAttribute);

                    //Signalize to all OneWay Bindings that value is updated
                    NotifyPropertyChanged("IsVariantAttribute");

                    //Send strong typed event for all StrongBindings
                    RaiseIsVariantAttributeChanged(refOldValue, m_refIsVariantAttribute);
                }
            }
        }

        /// <summary>
        /// Raises an event to signal that the variant state of the attribute has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsVariantAttributeChanged;

        /// <summary>
        /// Raises an event to to signal that the variant state of the attribute has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseIsVariantAttributeChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVariantAttributeChanged != null)
            {
                IsVariantAttributeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to verify the requested variant state change.
        /// </summary>
        /// <param name="refOldValue">Current variant state.</param>
        /// <param name="refRequestedValue">Requested variant state.</param>
        /// <returns>True if requested value can replace current value.</returns>
        protected virtual bool ValidateIsVariantAttributeChange(bool refOldValue, bool refRequestedValue)
        {
            // An override may add conditions, but it should keep this inequality test so unchanged
            // assignments do not notify.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Called after the variant state has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleIsVariantAttributeChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion
    }
}
