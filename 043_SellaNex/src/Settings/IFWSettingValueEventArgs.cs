/*
 * Non-cancellable event data for a setting value, based on EventArgs. It carries the setting, its
 * name, the value and a replaceable TargetValue, with the same construction rules as the
 * cancellable variant.
 */
using System;

namespace SellaNex.Settings
{
    public class IFWSettingValueEventArgs : EventArgs
    {
        #region Fields

        private readonly IIFWSetting setting;
        private readonly string name;
        private readonly object value;
        private object targetValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException, naming the parameter, for a null setting, a null value, or
        /// a null or empty name.
        /// </summary>
        public IFWSettingValueEventArgs(IIFWSetting setting, string name, object value)
        {
            if (setting == null)
                throw new ArgumentNullException("setting");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (value == null)
                throw new ArgumentNullException("value");

            this.setting = setting;
            this.name = name;
            this.value = value;
            // TargetValue starts as the given value and is the only part a handler can change.
            this.targetValue = value;
        }

        #endregion Constructors

        #region Properties

        public IIFWSetting Setting
        {
            get { return setting; }
        }

        public string Name
        {
            get { return name; }
        }

        public bool HasValue
        {
            get { return value != null; }
        }

        public object Value
        {
            get { return value; }
        }

        public object TargetValue
        {
            get { return targetValue; }
            set { targetValue = value; }
        }

        #endregion
    }
}
