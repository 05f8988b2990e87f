/*
 * Event data for a cancellable setting load or save. It carries the setting, its name and the
 * value, plus a TargetValue that handlers may replace; Cancel comes from CancelEventArgs.
 * IFWUserSettingService passes it through its SettingLoading and SettingSaving relays.
 */
using System.ComponentModel;

namespace SellaNex.Settings
{
    public class IFWSettingValueCancelEventArgs : CancelEventArgs
    {
        #region Fields

        private readonly IIFWSetting setting;
        private readonly string name;
        private readonly object value;
        private object targetValue;

        #endregion

        #region Constructors

        public IFWSettingValueCancelEventArgs(IIFWSetting setting, string name, object value)
            : this(setting, name, value, false)
        {
        }

        /// <summary>
        /// A null setting, a null value or a null or empty name throws ArgumentNullException, so
        /// every instance holds all three. cancel seeds the Cancel flag, which is false through the
        /// three-argument overload.
        /// </summary>
        public IFWSettingValueCancelEventArgs(IIFWSetting setting, string name, object value, bool cancel)
            : base(cancel)
        {
            if (setting == null)
                throw new System.ArgumentNullException("setting");
            if (string.IsNullOrEmpty(name))
                throw new System.ArgumentNullException("name");
            if (value == null)
                throw new System.ArgumentNullException("value");

            this.setting = setting;
            this.name = name;
            this.value = value;
            // TargetValue starts equal to Value. Value is read-only, so handlers can change only
            // TargetValue, and the original value stays available for comparison.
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
