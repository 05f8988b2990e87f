using SellaNex.Assets.Controls;
using System;

namespace SellaNex.Assets.Attributes
{
    /// <summary>
    /// Decorator for element libraries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class IFWViewControlDefinitionAttribute : System.Attribute
    {
        /// <summary>
        /// Visualization contract type
        /// </summary>
        public Type InterfaceType { get; set; }

        /// <summary>
        /// Renderer 
        /// </summary>
        public String Renderer { get; set; }

        /// <summary>
        /// Defaults to the same renderer name that CreateViewControl uses when none is given, so a
        /// control declared without Renderer matches the default call.
        /// </summary>
        public IFWViewControlDefinitionAttribute()
        {
            InterfaceType = null;
            Renderer = "WPF 2D";
        }
    }
}
