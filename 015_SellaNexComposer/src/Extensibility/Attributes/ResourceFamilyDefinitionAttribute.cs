/*
 * A data-free marker for classes, not inherited, where its presence alone carries meaning.
 */
using System;

namespace SellaNex.Composer.Extensibility.Attributes
{

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class ResourceFamilyDefinitionAttribute : Attribute
    {
    }
}
