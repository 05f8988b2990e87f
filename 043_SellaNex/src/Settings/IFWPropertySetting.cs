/*
 * Binds a named setting to one instance property of an object, found by reflection among public
 * and non-public properties. Load reads the stored value through the base class's LoadValue, typed
 * by the property's declared type, and assigns it through the property setter. Save reads the
 * getter and hands the value to SaveValue. A null value is skipped unless the matching Undefined
 * flag allows it, and any failure is swallowed unless the matching ThrowOnError flag is set.
 */
using System;
using System.Reflection;

namespace SellaNex.Settings
{
    /// <summary>
    /// Setting whose value is a property of an object (see IFWPropertySettingAttribute).
    /// </summary>
    public class IFWPropertySetting : IFWAbstractValueSetting
    {
        private readonly object component;
        private readonly PropertyInfo propertyInfo;

        public IFWPropertySetting(string name, object component, string propertyName, object defaultValue)
            : base(name, defaultValue)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            this.component = component;
            // The property needs both a getter and a setter, because Load and Save use each of
            // them.
            propertyInfo = component.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (propertyInfo == null)
                throw new ArgumentException("Missing setting property: " + propertyName);
        }

        public override object OriginalValue
        {
            get { return LoadValue(Name, propertyInfo.PropertyType, SerializeAs, DefaultValue); }
        }

        public override object Value
        {
            // The null index list fits only a non-indexed property.
            get { return propertyInfo.GetValue(component, null); }
            set { propertyInfo.SetValue(component, value, null); }
        }

        public override void Load()
        {
            try
            {
                object val = OriginalValue;
                if ((val == null) && !LoadUndefinedValue)
                    return;

                Value = val;
            }
            catch
            {
                if (ThrowOnErrorLoading)
                    throw;
            }
        }

        public override void Save()
        {
            try
            {
                object val = Value;
                if ((val == null) && !SaveUndefinedValue)
                    return;

                // The property's declared type, not the runtime type of val, drives SaveValue.
                SaveValue(Name, propertyInfo.PropertyType, SerializeAs, val, DefaultValue);
            }
            catch
            {
                if (ThrowOnErrorSaving)
                    throw;
            }
        }
    }
}
