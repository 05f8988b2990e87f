/*
 * Abstract description of a property: its type, whether it can be read and written, and a default
 * value fixed at construction. Subclasses decide where the value lives by implementing
 * GetPropertyValue and SetPropertyValue for a given target object. The dynamic property
 * descriptor, for example, forwards both calls to its owner.
 */
#region

using System;

#endregion

namespace SellaNex.SystemCore.Reflection
{
    public abstract class IFWPropertyInfo : IFWItemInfo
    {
        #region Public properties

        public IFWTypeDescriptor Type { get; protected set; }

        public bool HasGetMethod { get; protected set; }
        public bool HasSetMethod { get; protected set; }

        public object DefaultValue { get; protected set; }
        #endregion

        #region Constructors

        protected IFWPropertyInfo(string strName, IFWTypeDescriptor typType,
            bool bHasGetMethod, bool bHasSetMethod, object defaultValue = null)
            : base(strName)
        {
            Type = typType;

            HasGetMethod = bHasGetMethod;
            HasSetMethod = bHasSetMethod;

            DefaultValue = defaultValue;
        }

        #endregion

        #region Overridden methods

        public abstract object GetPropertyValue(object refTarget);
        public abstract void SetPropertyValue(object refTarget, object refValue);

        #endregion
    }
}
