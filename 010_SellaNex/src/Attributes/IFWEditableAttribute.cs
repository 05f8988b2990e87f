/*
 * Marks a property as editable or not. With no argument Editable is true, so only
 * IFWEditable(false) turns editing off.
 */
namespace SellaNex.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class IFWEditableAttribute : Attribute
    {
        public IFWEditableAttribute()
        {
            this.Editable = true;
        }

        public IFWEditableAttribute(Boolean bEditable)
        {
            this.Editable = bEditable;
        }

        public Boolean Editable
        {
            get;
            set;
        }
    }
}
