/*
 * Keeps one named value per setting in a shared user setting service. A subclass supplies Value,
 * OriginalValue, Load and Save, and calls LoadValue and SaveValue. These first register a
 * SettingsProperty for the name on the service if none exists, then read or write the service's
 * indexer. A non-null value passes through the ValueLoading or ValueSaving handlers before it is
 * returned or written, and those handlers may replace it or cancel. UserSettingService must be
 * assigned first; until then loading and saving do nothing.
 */
using System;
using System.Configuration;

namespace SellaNex.Settings
{
    /// <summary>
    /// Base of the settings that keep one value under their name in the user setting service's
    /// store (an ApplicationSettingsBase property created on first use).
    /// </summary>
    public abstract class IFWAbstractValueSetting : IIFWSetting
    {
        #region Constructors

        /// <summary>
        /// Scope is read only when a property is first registered, so changing it later has no
        /// effect on a name already registered.
        /// </summary>
        protected IFWAbstractValueSetting(string name, object defaultValue)
        {
            // An empty name is rejected too, also with ArgumentNullException.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            this.name = name;
            DefaultValue = defaultValue;
            SerializeAs = SettingsSerializeAs.String;
            Scope = SettingScope.User;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return name; }
        }

        public object DefaultValue { get; set; }

        public SettingsSerializeAs SerializeAs { get; set; }

        public SettingScope Scope { get; set; }

        public bool LoadUndefinedValue { get; set; }

        public bool SaveUndefinedValue { get; set; }

        public bool ThrowOnErrorLoading { get; set; }

        public bool ThrowOnErrorSaving { get; set; }

        public IFWUserSettingService UserSettingService { get; set; }

        public abstract object OriginalValue { get; }

        public abstract object Value { get; set; }

        #endregion

        #region Events

        public event IFWSettingValueCancelEventHandler ValueLoading;

        public event IFWSettingValueCancelEventHandler ValueSaving;

        #endregion

        #region Methods

        public abstract void Load();

        public abstract void Save();

        /// <summary>
        /// Reads the stored value, or the default value when nothing is stored. Returns null
        /// without a service or when a ValueLoading handler cancels.
        /// </summary>
        protected object LoadValue(string settingName, Type type, SettingsSerializeAs serializeAs, object defaultValue)
        {
            if (UserSettingService == null)
                return null;

            CreateSettingProperty(settingName, type, serializeAs, defaultValue);
            object storedValue = UserSettingService[settingName];

            // Handlers run only for a non-null stored value and may swap it through TargetValue. A
            // cancel returns null, the same result as having no service.
            if (storedValue != null && ValueLoading != null)
            {
                var e = new IFWSettingValueCancelEventArgs(this, settingName, storedValue);
                ValueLoading(this, e);
                if (e.Cancel)
                    return null;
                storedValue = e.TargetValue;
            }

            return storedValue;
        }

        /// <summary>
        /// Writes the value into the store; the service persists it on Save. Nothing is written
        /// without a service or when a ValueSaving handler cancels.
        /// </summary>
        protected void SaveValue(string settingName, Type type, SettingsSerializeAs serializeAs, object value, object defaultValue)
        {
            if (UserSettingService == null)
                return;

            // A null value skips the handlers but is still written.
            if (value != null && ValueSaving != null)
            {
                var e = new IFWSettingValueCancelEventArgs(this, settingName, value);
                ValueSaving(this, e);
                if (e.Cancel)
                    return;
                value = e.TargetValue;
            }

            // Registered after the handlers, so a cancelled save registers nothing.
            CreateSettingProperty(settingName, type, serializeAs, defaultValue);
            UserSettingService[settingName] = value;
        }

        private void CreateSettingProperty(string settingName, Type type, SettingsSerializeAs serializeAs, object defaultValue)
        {
            // An existing property is kept as it is, so a later call with another type, default or
            // scope does not change it.
            if (UserSettingService.Properties[settingName] != null)
                return;

            SettingAttribute scopeAttribute;
            if (Scope == SettingScope.Application)
                scopeAttribute = new ApplicationScopedSettingAttribute();
            else
                scopeAttribute = new UserScopedSettingAttribute();

            var attributes = new SettingsAttributeDictionary();
            // The attribute dictionary is keyed by the attribute's TypeId.
            attributes.Add(scopeAttribute.TypeId, scopeAttribute);

            // The property is not read-only, errors in serializing or deserializing are not
            // thrown, and the service's default provider is used for it.
            var property = new SettingsProperty(settingName, type, UserSettingService.DefaultProvider, false, defaultValue, serializeAs, attributes, false, false);
            UserSettingService.Properties.Add(property);
        }

        #endregion

        #region Fields

        private readonly string name;

        #endregion
    }
}
