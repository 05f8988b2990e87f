/*
 * Gives an enum type or enum member a display name, stored and exposed through the standard
 * DisplayNameAttribute base.
 */
namespace SellaNex.Attributes
{
    using System;
    using System.ComponentModel;

    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
    public class IFWEnumDisplayNameAttribute : DisplayNameAttribute
    {
        public IFWEnumDisplayNameAttribute(string displayName) : base(displayName)
        {

        }
    }
}
