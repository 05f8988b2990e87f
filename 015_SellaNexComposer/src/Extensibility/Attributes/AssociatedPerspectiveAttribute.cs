using System;
using System.Linq;

namespace SellaNex.Composer.Extensibility.Attributes
{
    /// <summary>
    /// Several perspectives may be declared on one class, and subclasses do not inherit them, so
    /// each content type declares its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class AssociatedPerspectiveAttribute : Attribute
    {
        /// <summary>
        /// When a asset is selected, the application will switch to the main perspective with the key = this property, from the SolutionItemsVM
        /// </summary>
        public string Perspective { get; set; }
    }
}
