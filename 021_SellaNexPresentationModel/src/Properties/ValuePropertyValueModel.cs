/*
 * Holds a property value given as an explicit string plus a format selector, and exposes that
 * string as its Data. Both settable properties follow one order: a virtual Validate method decides
 * whether to accept the new value, then the field is stored, a virtual Handle hook runs, the
 * generic change is notified, a typed event fires and a data change is raised last. Cloning copies
 * both values through these same setters, so a clone announces each value that differs from its
 * own.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Properties
{
    public class ValuePropertyValueModel : PropertyValueModel
    {
        #region Attributes

        protected ValuePropertyValueFormats m_eValueFormat;

        #endregion

        #region Properties

        /// <summary>
        /// Data reflects only the explicit string; the format is not part of it, yet changing the
        /// format still raises a data change.
        /// </summary>
        public override object Data
        {
            get { return m_strExplicitValue; }
        }

        public ValuePropertyValueFormats ValueFormat
        {
            get
            {
                return m_eValueFormat;
            }
            set
            {
                ValuePropertyValueFormats refOldValue = m_eValueFormat;

                // The default check passes only when the enum values differ, so assigning the
                // current format raises nothing.
                if (ValidateValueFormatChange(refOldValue, value))
                {
                    m_eValueFormat = value;

                    HandleValueFormatChanged(refOldValue, m_eValueFormat);
                    NotifyPropertyChanged("ValueFormat", refOldValue, value);
                    RaiseValueFormatChanged(refOldValue, m_eValueFormat);
                    RaiseDataChanged();
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ValuePropertyValueFormats> ValueFormatChanged;
        protected void RaiseValueFormatChanged(ValuePropertyValueFormats refOldValue, ValuePropertyValueFormats refNewValue)
        {
            if (ValueFormatChanged != null) ValueFormatChanged(this, new IFWPropertyChangedEventArgs<ValuePropertyValueFormats>(refOldValue, refNewValue));
        }
        #endregion
        #region ExplicitValue
        protected string m_strExplicitValue;

        #region Properties
        public string ExplicitValue
        {
            get
            {
                return m_strExplicitValue;
            }
            set
            {
                string refOldValue = m_strExplicitValue;

                if (ValidateExplicitValueChange(refOldValue, value))
                {
                    // Interning makes equal strings share one instance; null is kept as null
                    // because String.Intern throws on null. Validation compares string contents,
                    // so interning does not alter which assignments are accepted.
                    m_strExplicitValue = value != null ? String.Intern(value): null;

                    HandleExplicitValueChanged(refOldValue, m_strExplicitValue);
                    // The notification carries the value as passed in, while the typed event below
                    // carries the interned field; both hold the same text.
                    NotifyPropertyChanged("ExplicitValue", refOldValue, value);
                    RaiseExplicitValueChanged(refOldValue, m_strExplicitValue);
                    RaiseDataChanged();
                }
            }
        }
        #endregion

        #region Events
        public event IFWPropertyChangedEventHandler<string> ExplicitValueChanged;
        protected void RaiseExplicitValueChanged(string refOldValue, string refNewValue)
        {
            if (ExplicitValueChanged != null) ExplicitValueChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }
        #endregion
        #endregion
        #region Validations
        protected virtual bool ValidateExplicitValueChange(string refOldValue, string refRequestedValue)
        {
            // String inequality compares contents, so an equal string from another source, or null
            // over null, is ignored.
            return refOldValue != refRequestedValue;
        }

        #endregion
        #region Handlings
        protected virtual void HandleExplicitValueChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleValueFormatChanged(ValuePropertyValueFormats refOldValue, ValuePropertyValueFormats refNewValue)
        {
        }
        #endregion
        #region Validations
        protected virtual bool ValidateValueFormatChange(ValuePropertyValueFormats refOldValue, ValuePropertyValueFormats refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion
        
        #region Cloner
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is ValuePropertyValueModel)
            {
                ValuePropertyValueModel refItemToClone = refObj as ValuePropertyValueModel;

                // The format is copied before the explicit value, so ExplicitValueChanged
                // listeners on the target already see the new format; each differing value raises
                // its own data change.
                ValueFormat = refItemToClone.ValueFormat;
                ExplicitValue = refItemToClone.ExplicitValue;
            }
        }
        #endregion
    }
}
