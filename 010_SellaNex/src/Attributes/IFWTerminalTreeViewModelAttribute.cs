/*
 * Class-level marker with one flag, IsInheritanceOverriden, which is false unless it is set where
 * the attribute is applied.
 */
using System;

namespace SellaNex.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class IFWTerminalTreeViewModelAttribute : Attribute
    {
        public IFWTerminalTreeViewModelAttribute()
        {

        }

        public bool IsInheritanceOverriden
        {
            get;
            set;
        }
    }
}
