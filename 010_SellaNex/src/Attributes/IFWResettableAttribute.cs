/*
 * Gives a property a reset-button label, "Reset" by default or the given string. ButtonLabel is
 * typed object, so any value can be assigned after construction.
 */
using System;

namespace SellaNex.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IFWResettableAttribute : Attribute
    {
        public object ButtonLabel { get; set; }

        public IFWResettableAttribute()
        {
            this.ButtonLabel = "Reset";
        }

        public IFWResettableAttribute(string label)
        {
            this.ButtonLabel = label;
        }

    }
}
