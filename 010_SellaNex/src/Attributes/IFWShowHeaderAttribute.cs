/*
 * Marks whether a property shows a header. With no argument ShowHeader is true, so only passing
 * false hides the header.
 */
namespace SellaNex.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class IFWShowHeaderAttribute : Attribute
    {
        public IFWShowHeaderAttribute()
        {
            this.ShowHeader = true;
        }

        public IFWShowHeaderAttribute(Boolean showHeader)
        {
            this.ShowHeader = showHeader;
        }

        public Boolean ShowHeader
        {
            get;
            set;
        }
    }
}
