/*
 * Wraps a reflected property, with an optional component-model PropertyDescriptor, and describes
 * its type through IFWExplicitTypeDescriptor.GetTypeDescriptor. Reads and writes go through
 * IFWReflection by property Name, not through the stored PropertyInfo.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace SellaNex.SystemCore.Reflection
{
    public class IFWTypePropertyInfo : IFWPropertyInfo
    {
        #region Properties
        public PropertyInfo SystemInfo { get; protected set; }
        public PropertyDescriptor Descriptor { get; protected set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves Descriptor null; use the other constructor when a PropertyDescriptor is
        /// available.
        /// </summary>
        public IFWTypePropertyInfo(string strName, Type typType, bool bHasGetMethod, bool bHasSetMethod, PropertyInfo refSystemInfo)
            : base(strName, IFWExplicitTypeDescriptor.GetTypeDescriptor(typType), bHasGetMethod, bHasSetMethod, null)
        {
            SystemInfo = refSystemInfo;
        }

        public IFWTypePropertyInfo(string strName, Type typType, bool bHasGetMethod, bool bHasSetMethod, PropertyInfo refSystemInfo, PropertyDescriptor refPropertyDescriptor)
            : base(strName, IFWExplicitTypeDescriptor.GetTypeDescriptor(typType), bHasGetMethod, bHasSetMethod, null)
        {
            SystemInfo = refSystemInfo;
            Descriptor = refPropertyDescriptor;
        }

        #endregion

        #region Public Methods
        public override object GetPropertyValue(object refTarget)
        {
            return IFWReflection.GetValueOfProperty(refTarget, Name);
        }

        public override void SetPropertyValue(object refTarget, object refValue)
        {
            // A false result from SetValueOfProperty becomes an InvalidOperationException, so a
            // failed write is never silent.
            if (!IFWReflection.SetValueOfProperty(refTarget, Name, refValue))
                throw new InvalidOperationException();
        }
        #endregion
    }
}
