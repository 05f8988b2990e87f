/*
 * Wraps a reflected MethodInfo, describes its result type through
 * IFWExplicitTypeDescriptor.GetTypeDescriptor, and invokes the method with arguments supplied by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SellaNex.SystemCore.Reflection
{
    public class IFWTypeMethodInfo : IFWMethodInfo
    {
        #region Properties
        public MethodInfo SystemInfo { get; protected set; }
        #endregion

        #region Constructors
        public IFWTypeMethodInfo(string strName, string strDescription, Type typResultType, IFWParameterInfo[] arrParameters, MethodInfo refSystemInfo)
            : base(strName, strDescription, IFWExplicitTypeDescriptor.GetTypeDescriptor(typResultType), arrParameters)
        {
            SystemInfo = refSystemInfo;
        }
        #endregion

        #region Public Methods
        public override object Invoke(object refTarget, Dictionary<string, object> dicArguments)
        {
            // ConvertParameters yields the positional array that MethodInfo.Invoke expects; pass a
            // null refTarget for static methods.
            return SystemInfo.Invoke(refTarget, ConvertParameters(dicArguments));
        }
        #endregion
    }
}
