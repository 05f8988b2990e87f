/*
 * Tags a method parameter with a role. When no role is set, it stays eNone.
 */
using System;

namespace SellaNex.Attributes
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class IFWComposerParameterAttribute : Attribute
    {
        public IFWComposerParameterRoles Role { get; set; }

        public IFWComposerParameterAttribute()
        {
            Role = IFWComposerParameterRoles.eNone;
        }
    }
}
