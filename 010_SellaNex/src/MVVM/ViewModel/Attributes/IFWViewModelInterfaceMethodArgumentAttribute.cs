using System;
using System.Reflection;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// View Model Interface Method Argument Attribute, this allows to declare
    /// a method argument (with a name and description).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class IFWViewModelInterfaceMethodArgumentAttribute : Attribute
    {
        #region Public properties

        /// <summary>
        /// Subject description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The default value used for a optional method parameter.
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Default value static properties name.
        /// </summary>
        public string DefaultValueResourceName { get; set; }

        /// <summary>
        /// Default value static properties resource type (class).
        /// </summary>
        public System.Type DefaultValueResourceType { get; set; }

        #endregion Public properties

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWViewModelInterfaceMethodArgumentAttribute()
        {
            Description = "";
        }
        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Returns the default value attached to the argument or null if nothing is attached.
        /// Returns null if DefaultValue and the default value static properties define from the resource type and name fields are null.
        /// </summary>
        /// <param name="typParameterType">Method parameter type.</param>
        /// <returns>Argument default value or null.</returns>
        public object GetDefaultValue(Type typParameterType)
        {
            // DefaultValue takes priority over the resource field and is returned without any type
            // check.
            if (DefaultValue != null)
            {
                //NOTE: value other than null (ex "123") is never parsed, it may not match the parameter type.
                return DefaultValue;
            }

            if (DefaultValueResourceType != null &&
                !string.IsNullOrEmpty(DefaultValueResourceName))
            {
                // Only a public field is looked up, not a property. GetValue(null) requires it to
                // be static.
                FieldInfo refInfo = DefaultValueResourceType.GetField(DefaultValueResourceName);

                if (refInfo != null)
                {
                    object objResourceValue = refInfo.GetValue(null);
                    if (objResourceValue == null)
                    {
                        return null;
                    }
                    System.Type typDefaultValueResourceType = objResourceValue.GetType();

                    // Accepted when the value's type equals the parameter type or, as
                    // IFWTypeHelper decides, inherits from it.
                    if (typDefaultValueResourceType == typParameterType ||
                        System.IFWTypeHelper.IsInheritingType(typDefaultValueResourceType, typParameterType))
                    {
                        return objResourceValue;
                    }
                    // A mismatch throws rather than falling back to null.
                    throw new InvalidOperationException("IFWViewModelInterfaceMethodArgumentAttribute (GetDefaultValue): the value '" + objResourceValue + "' is not type of '" + typParameterType + "'");
                }
            }
            // Null when neither source is set or the named field does not exist.
            return null;
        }
        #endregion Public methods
    }
}
