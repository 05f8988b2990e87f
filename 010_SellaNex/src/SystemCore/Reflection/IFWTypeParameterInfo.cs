/*
 * Wraps a reflected ParameterInfo and keeps it in SystemInfo, while the base receives the name,
 * description, default value and the descriptor for the parameter type.
 */
using System;
using System.Reflection;

namespace SellaNex.SystemCore.Reflection
{
    public class IFWTypeParameterInfo : IFWParameterInfo
    {
        #region Properties
        public ParameterInfo SystemInfo { get; protected set; }
        #endregion

        #region Constructors
        public IFWTypeParameterInfo(string strName, string strDescription, Object refDefaultValue, Type typType, ParameterInfo refSystemInfo)
            : base(strName, strDescription, refDefaultValue, IFWExplicitTypeDescriptor.GetTypeDescriptor(typType), true)
        {
            SystemInfo = refSystemInfo;
        }
        #endregion
    }
}
