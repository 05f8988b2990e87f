/*
 * Describes a method whose call is routed back to the dynamic object that owns it, not to compiled
 * code. The owner is fixed at construction, and Invoke refuses any other target.
 */
#region

using System;
using System.Collections.Generic;
using SellaNex.SystemCore.Reflection;

#endregion

namespace SellaNex.Dynamic
{
    public class IFWDynamicMethodInfo : IFWMethodInfo
    {
        #region Public properties

        public IIFWDynamicType Owner { get; protected set; }

        #endregion

        #region Constructors

        public IFWDynamicMethodInfo(IIFWDynamicType refOwner, string strName, string strDescription,
            IFWTypeDescriptor typResultType, IFWParameterInfo[] arrParameters)
            : base(strName, strDescription, typResultType, arrParameters)
        {
            Owner = refOwner;
        }

        #endregion

        #region Overridden methods

        public override object Invoke(object refTarget, Dictionary<string, object> dicArguments)
        {
            // This is a reference comparison, so only the exact owner instance passes. The name
            // and the unconverted argument dictionary go straight to InvokeDynamicMethod.
            if (refTarget == Owner)
                return (refTarget as IIFWDynamicType).InvokeDynamicMethod(Name, dicArguments);

            throw new Exception
                ("Cannot invoke a dynamic method on something else than the dynamic method owner !");
        }

        #endregion
    }
}
