/*
 * Abstract metadata for one method parameter: its type, description, default value and whether it
 * is required, which defaults to true. IFWMethodInfo.ConvertParameters falls back to DefaultValue
 * when a supplied value fails to convert.
 */
#region

using System;

#endregion

namespace SellaNex.SystemCore.Reflection
{
    public abstract class IFWParameterInfo : IFWItemInfo
    {
        #region Public properties

        public IFWTypeDescriptor Type { get; protected set; }
        public string Description { get; set; }

        public object DefaultValue { get; set; }
        public bool Required { get; set; }

        #endregion

        #region Constructors

        protected IFWParameterInfo(string strName, string strDescription,
            object refDefaultValue, IFWTypeDescriptor typType, bool refRequired = true)
            : base(strName)
        {
            Description = strDescription;
            DefaultValue = refDefaultValue;
            Type = typType;
            Required = refRequired;
        }

        #endregion
    }
}
