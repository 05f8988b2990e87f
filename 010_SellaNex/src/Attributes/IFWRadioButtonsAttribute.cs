/*
 * Property-only marker with no data; only its presence on a property carries meaning.
 */
using System;

namespace SellaNex.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IFWRadioButtonsAttribute : Attribute
    {      
    }
}
