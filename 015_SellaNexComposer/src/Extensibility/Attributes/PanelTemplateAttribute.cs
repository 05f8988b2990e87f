using System;

namespace SellaNex.Composer.Extensibility.Attributes
{
    /// <summary>
    /// Multiple templates per class are allowed, typically one per template type, each identified
    /// by its own key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class PanelTemplateAttribute : Attribute
    {
        /// <summary>
        /// Type of the template (main tree, details panel or designer)
        /// </summary>
        public PanelTemplateType TemplateType { get; set; }
        /// <summary>
        /// String key used to load and reference the template in the right template dictionnaries
        /// </summary>
        public string TemplateKey { get; set; }
    }
}
