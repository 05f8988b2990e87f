using System.Windows;
using System.ComponentModel;

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Represents a general utilities class.
    /// </summary>
    internal class Utils
    {
        /// <summary>
        /// Static constructor.
        /// </summary>
        static Utils()
        {
        }

        /// <summary>
        /// Gets if this instance is a design time.
        /// </summary>
        /// <param name="element">A DependencyObject instance.</param>
        /// <returns>True if is a design time False otherwise.</returns>
        public static bool GetIsInDesignTool(DependencyObject element)
        {
            // Design only if framework can't be initialized or visual studio designer determines that we are in design time.
            bool bIsInDesignTool = (Application.Current == null) || (Application.Current.GetType() == typeof(Application)) || DesignerProperties.GetIsInDesignMode(element);

            // True when there is no application, when the application is the plain Application
            // type rather than a derived one, or when WPF reports design mode.
            return bIsInDesignTool;
        }
    }
}
