/*
 * Binds a named setting to one instance field of an object, found by reflection among public and
 * non-public fields. Load reads the stored value through the base class's LoadValue, typed by the
 * field's declared type, and writes it into the field. Save reads the field and hands it to
 * SaveValue. Both skip a null value unless the matching Undefined flag allows it, and they swallow
 * any failure unless the matching ThrowOnError flag is set.
 */
using System;
using System.Reflection;

namespace SellaNex.Settings
{
    /// <summary>
    /// Setting whose value is a field of an object (see IFWFieldSettingAttribute).
    /// </summary>
    public class IFWFieldSetting : IFWAbstractValueSetting
    {
        private readonly object component;
        private readonly FieldInfo fieldInfo;

        public IFWFieldSetting(string name, object component, string fieldName, object defaultValue)
            : base(name, defaultValue)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            this.component = component;
            // Only instance fields are searched, so a static field of that name is not found and
            // the constructor throws.
            fieldInfo = component.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (fieldInfo == null)
                throw new ArgumentException("Missing setting field: " + fieldName);
        }

        public override object OriginalValue
        {
            // Reads the store afresh on each get, whatever the field currently holds.
            get { return LoadValue(Name, fieldInfo.FieldType, SerializeAs, DefaultValue); }
        }

        public override object Value
        {
            get { return fieldInfo.GetValue(component); }
            set { fieldInfo.SetValue(component, value); }
        }

        public override void Load()
        {
            try
            {
                object val = OriginalValue;
                // A null from the store leaves the field's current value untouched unless
                // LoadUndefinedValue is set.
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

                SaveValue(Name, fieldInfo.FieldType, SerializeAs, val, DefaultValue);
            }
            catch
            {
                if (ThrowOnErrorSaving)
                    throw;
            }
        }
    }
}
