/*
 * Attaches an integer sort order to a property. The constructor requires one, so there is no
 * default order.
 */
namespace SellaNex.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class IFWSortOrderAttribute : Attribute
    {
        public IFWSortOrderAttribute(Int32 sortOrder)
        {
            this.SortOrder = sortOrder;
        }

        public Int32 SortOrder
        {
            get;
            set;
        }
    }
}
