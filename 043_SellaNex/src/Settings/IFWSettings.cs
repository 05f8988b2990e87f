using System;
using SellaNex.Maths;

namespace SellaNex.Settings
{
    /// <summary>
    /// Field setting attribute for serialization.
    /// The trigger will be OnChange if your field is a IFW class. Otherwise, you will have to add the OnSettingSave on your event handler.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class IFWFieldSettingAttribute : Attribute
    {
        /// <summary>
        /// Name of the field / property
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Default value when calling SetToDefaultValue on the owner class
        /// </summary>
        public Object DefaultValue { get; set; }
    }

    /// <summary>
    /// Property setting attribute for serialization
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class IFWPropertySettingAttribute : Attribute
    {
        /// <summary>
        /// Name of the field / property
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Default value when calling SetToDefaultValue on the owner class
        /// </summary>
        public Object DefaultValue { get; set; }
    }
}
