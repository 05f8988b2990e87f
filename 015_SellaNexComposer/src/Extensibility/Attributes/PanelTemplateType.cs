using System.ComponentModel.Composition;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using System.Windows.Controls;

namespace SellaNex.Composer.Extensibility.Attributes
{
    /// <summary>
    /// The type of the template
    /// </summary>
    public enum PanelTemplateType
    {
        /// <summary>
        /// Normal template
        /// </summary>
        Normal,

        /// <summary>
        /// Minimized (this panel takes the role of the toggle button)
        /// </summary>
        Minimized,
    }
}
