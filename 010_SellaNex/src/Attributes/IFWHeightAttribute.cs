/*
 * Attaches a height value to a property. The constructor requires it, so there is no default
 * height.
 */
using System;

namespace SellaNex.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IFWHeightAttribute : Attribute
    {
        public IFWHeightAttribute(double height)
        {
            this.Height = height;
        }

        public double Height { get; set; }
    }
}
