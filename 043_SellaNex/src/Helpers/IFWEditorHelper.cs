/*
 * Attaches TC as a TypeConverterAttribute to type T at run time, so TypeDescriptor lookups for T
 * return that converter.
 */
using System;
using System.ComponentModel;

namespace SellaNex.Helpers
{
    public static class IFWEditorHelper
    {
        public static void Register<T, TC>()
        {
            Attribute[] customAttributes = new Attribute[1];
            TypeConverterAttribute attrConvAttr = new TypeConverterAttribute(typeof(TC));
            customAttributes[0] = attrConvAttr;
            TypeDescriptor.AddAttributes(typeof(T), customAttributes);
        }
    }
}
