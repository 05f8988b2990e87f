/*
 * A setting that holds one value of a fixed type, checked on every assignment. Load reads stored
 * data through the base LoadValue into Value, and Save writes Value through SaveValue. Errors in
 * either are swallowed unless the base throw flags are set.
 */
namespace SellaNex.Settings
{
    public class IFWValueSetting : IFWAbstractValueSetting
    {
        #region Fields

        private readonly System.Type valueType;
        private object value;

        #endregion

        #region Constructors

        public IFWValueSetting(string name, System.Type valueType)
            : this(name, valueType, null, null)
        {
        }

        public IFWValueSetting(string name, System.Type valueType, object value)
            : this(name, valueType, value, null)
        {
        }

        public IFWValueSetting(string name, System.Type valueType, object value, object defaultValue)
            : base(name, defaultValue)
        {
            if (valueType == null)
                throw new System.ArgumentNullException("valueType");

            // The type match is exact, using GetType().Equals. A boxed int default for
            // typeof(long) throws ArgumentException, and so does an instance of a subclass.
            if (defaultValue != null && !defaultValue.GetType().Equals(valueType))
                throw new System.ArgumentException("defaultValue");

            this.valueType = valueType;
            ChangeValue(value);
        }

        #endregion

        #region Properties

        public override object OriginalValue
        {
            get { return LoadValue(Name, valueType, SerializeAs, DefaultValue); }
        }
        
        public override object Value
        {
            get { return value; }
            set { ChangeValue(value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null read keeps the current value unless LoadUndefinedValue is set. A type mismatch
        /// raised by the Value setter is caught like any other load error.
        /// </summary>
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
                // A null Value is skipped unless SaveUndefinedValue is set.
                if ((val == null) && !SaveUndefinedValue)
                    return;

                SaveValue(Name, valueType, SerializeAs, val, DefaultValue);
            }
            catch
            {
                if (ThrowOnErrorSaving)
                    throw;
            }
        }

        /// <summary>
        /// null is always accepted. For a bool setting, assigning the string "true" throws
        /// ArgumentException rather than converting it.
        /// </summary>
        private void ChangeValue(object newValue)
        {
            if ((newValue != null) && !newValue.GetType().Equals(valueType))
                throw new System.ArgumentException("newValue");

            value = newValue;
        }
        #endregion
    }
}
