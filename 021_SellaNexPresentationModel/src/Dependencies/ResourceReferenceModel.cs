/*
 * Refers to a resource by Key and Type and carries an optional DefaultValue, on top of
 * ReferenceModel. Each of the three properties uses the same setter sequence: an overridable
 * validation that by default only lets a real change through, storing the value, an overridable
 * handler, the property notification, then the property's own typed event. The constructor taking
 * a ResourceModel copies Key and Type and keeps a clone of the resource's default value, refusing
 * visual, external-asset and binding default values with an exception.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;

namespace SellaNex.Presentation.Model.Dependencies
{
    /// <summary>
    /// Reference to a resource identified by key and type, with a fallback value.
    /// </summary>
    public class ResourceReferenceModel : ReferenceModel
    {
        #region Protected structures

        /// <summary>
        /// Key and Type hold interned strings or null; only their setters should write them so
        /// events stay in step.
        /// </summary>
        protected string m_strKey;
        protected string m_strType;

        /// <summary>
        /// When built from a ResourceModel this holds the result of cloning the resource's default
        /// value, not the resource's own instance.
        /// </summary>
        protected PropertyValueModel m_refDefaultValue;

        #endregion Protected structures

        #region Public properties

        /// <summary>
        /// Key of the resource that is referenced
        /// </summary>
        public string Key
        {
            get { return m_strKey; }
            set
            {
                var oldValue = m_strKey;
                // Equal keys compare equal by content, so re-assigning the same key raises
                // nothing.
                if (ValidateKeyChange(oldValue, value))
                {
                    // null is kept apart because String.Intern rejects null.
                    m_strKey = value != null ? String.Intern(value) : null;
                    HandleKeyChanged(oldValue, m_strKey);
                    NotifyPropertyChanged("Key", oldValue, m_strKey);
                    RaiseKeyChanged(oldValue, m_strKey);
                }
            }
        }

        /// <summary>
        /// Type of the resource that is referenced
        /// </summary>
        public string Type
        {
            get { return m_strType; }
            set
            {
                var oldValue = m_strType;
                // Same steps as Key: content comparison, interning, handler, notification, then
                // TypeChanged.
                if (ValidateTypeChange(oldValue, value))
                {
                    m_strType = value != null ? String.Intern(value) : null;
                    HandleTypeChanged(oldValue, m_strType);
                    NotifyPropertyChanged("Type", oldValue, m_strType);
                    RaiseTypeChanged(oldValue, m_strType);
                }
            }
        }

        /// <summary>
        /// Default value returned if the reference is invalid
        /// </summary>
        public PropertyValueModel DefaultValue
        {
            get { return m_refDefaultValue; }
            set
            {
                var oldValue = m_refDefaultValue;
                // Unlike Key and Type, the value is stored as given, without interning.
                if (ValidateDefaultValueChange(oldValue, value))
                {
                    m_refDefaultValue = value;
                    HandleDefaultValueChanged(oldValue, m_refDefaultValue);
                    NotifyPropertyChanged("DefaultValue", oldValue, m_refDefaultValue);
                    RaiseDefaultValueChanged(oldValue, m_refDefaultValue);
                }
            }
        }

        #endregion Public properties

        #region Events

        /// <summary>
        /// Occurs when the Key property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> KeyChanged;

        protected void RaiseKeyChanged(string refOldValue, string refNewValue)
        {
            // Each Raise method skips the call when nobody has subscribed.
            if (KeyChanged != null)
            {
                KeyChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Occurs when the Type property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TypeChanged;

        protected void RaiseTypeChanged(string refOldValue, string refNewValue)
        {
            if (TypeChanged != null)
            {
                TypeChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Occurs when the DefaultValue property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyValueModel> DefaultValueChanged;

        protected void RaiseDefaultValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (DefaultValueChanged != null)
            {
                DefaultValueChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        #endregion Events

        #region Constructor

        public ResourceReferenceModel()
        {
        }

        public ResourceReferenceModel(ResourceModel refResourceModel)
            : base(refResourceModel)
        {
            // Assigned through the setters, so a subclass's overridden Validate or Handle methods
            // run here, before the subclass constructor body.
            Key = refResourceModel.Key;
            Type = refResourceModel.Type;

            if (refResourceModel.DefaultValue != null)
            {
                // These three kinds are rejected with a plain Exception before any cloning; Key
                // and Type are already set, but the object is never handed back.
                if (refResourceModel.DefaultValue is VisualPropertyValueModel ||
                    refResourceModel.DefaultValue is ExternalAssetPropertyValueModel ||
                    refResourceModel.DefaultValue is BindingPropertyValueModel)
                {
                    throw new Exception("Cannot reference a binding resource as a dependency");
                }
                // Clone gets no services locator; if the result is not a PropertyValueModel, "as"
                // yields null and DefaultValue stays null.
                DefaultValue = refResourceModel.DefaultValue.Clone(null) as PropertyValueModel;
            }
            else
            {
                // The field already starts as null, so this assignment fails validation and raises
                // nothing.
                DefaultValue = null;
            }
        }

        #endregion Constructor

        #region Validation methods

        /// <summary>
        /// Validates the kay change
        /// </summary>
        protected virtual bool ValidateKeyChange(string refOldValue, string refRequestedValue)
        {
            // Content comparison; null to null counts as no change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Validates the type change
        /// </summary>
        protected virtual bool ValidateTypeChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Validates the default value change
        /// </summary>
        protected virtual bool ValidateDefaultValueChange(PropertyValueModel refOldValue,
                                                          PropertyValueModel refRequestedValue)
        {
            // Uses the != operator on PropertyValueModel, so a different instance passes even if
            // it holds the same data.
            return refOldValue != refRequestedValue;
        }

        #endregion Validation methods

        #region Handle methods

        /// <summary>
        /// Occurs when the Key property has changed
        /// </summary>
        protected virtual void HandleKeyChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Occurs when the Type property has changed
        /// </summary>
        protected virtual void HandleTypeChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Occurs when the DefaultValue property has changed
        /// </summary>
        protected virtual void HandleDefaultValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
        }

        #endregion Handle methods
    }
}
