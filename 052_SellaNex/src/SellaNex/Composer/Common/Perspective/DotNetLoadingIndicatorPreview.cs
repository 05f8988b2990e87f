using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
namespace SellaNex.Composer.Common.Perspective
{
    /// <summary>
    /// Class used to store Loading Indicators used to preview in - Loading visual -
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DotNetLoadingIndicatorPreview
    {
        /// <summary>
        /// Loading indicator
        /// </summary>
        public ControlTemplate Template
        {
            get;
            protected set;
        }

        /// <summary>
        /// Wraps a control template so it can be listed as a loading indicator preview.
        /// </summary>
        public DotNetLoadingIndicatorPreview(ControlTemplate refTemplate)
        {
            Template = refTemplate;
        }
    }
}
