/*
 * Finds an IFWApplicationControl under the main window and looks up a resource key from there,
 * returning null when no control is found or the resource is not a Style.
 */
using System.Windows;
using SellaNex.Controls.Common;
using SellaNex.Helpers;

namespace SellaNex.Composer.Utilities
{
    public static class StyleHelper
    {
        public static Style TryGetStyle(string key)
        {
            var ifwControl = IFWVisualHelper.FindDescendants<IFWApplicationControl>(Application.Current.MainWindow);
            if (ifwControl != null)
                return ifwControl.TryFindResource(key) as System.Windows.Style;
            return null;
        }
    }
}
