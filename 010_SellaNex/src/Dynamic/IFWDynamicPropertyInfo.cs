/*
 * Describes a property whose value lives inside its owning dynamic object. Reads and writes
 * through this descriptor are forwarded by Name to that owner's GetDynamicPropertyValue and
 * SetDynamicPropertyValue. Any other target is rejected with an exception.
 */
#region

using System;
using SellaNex.SystemCore.Reflection;

#endregion

namespace SellaNex.Dynamic
{
    public class IFWDynamicPropertyInfo : IFWPropertyInfo
    {
        #region Public properties

        public IIFWDynamicType Owner { get; protected set; }

        #endregion

        #region Constructors and destructors

        public IFWDynamicPropertyInfo(IIFWDynamicType refOwner, string strName, IFWTypeDescriptor typType, 
            bool bHasGetMethod, bool bHasSetMethod, object defaultValue = null)
            : base(strName, typType, bHasGetMethod, bHasSetMethod, defaultValue)
        {
            Owner = refOwner;
        }

        #endregion

        #region Overridden methods

        public override object GetPropertyValue(object refTarget)
        {
            if (refTarget == Owner)
            {
                object refValue;

                // Try-pattern lookup: a false result means the owner holds no value under this
                // Name. That case becomes an exception rather than returning null or DefaultValue.
                if ((refTarget as IIFWDynamicType).GetDynamicPropertyValue(Name,
                    out refValue))
                    return refValue;

                throw new Exception
                    ("The target doesn't define a dynamic property named '" + Name + "'");
            }

            throw new Exception
                ("Cannot get a dynamic property from something else than the dynamic property owner !");
        }

        public override void SetPropertyValue(object refTarget, object refValue)
        {
            // Same reference check as the getter. The write goes to the owner by Name without
            // first checking that the property exists.
            if (refTarget == Owner)
                (refTarget as IIFWDynamicType).SetDynamicPropertyValue(Name, refValue);
            else
                throw new Exception
                    ("Cannot set a dynamic property on something else than the dynamic property owner !");
        }

        #endregion
    }
}
