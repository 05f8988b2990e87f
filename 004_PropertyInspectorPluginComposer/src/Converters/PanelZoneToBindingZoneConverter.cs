using System;
using System.Globalization;
using System.Windows.Data;

using SellaNex.Composer.Common.Workspace.Settings;

namespace PropertyInspector.Plugin.Composer.Converters
{
    /// <summary>
    /// Converter to discriminate Content Zone ("Main image", "Predefined Element", "Element Customization") and the other Zone.
    /// </summary>
    public class PanelZoneToBindingZoneConverter : IValueConverter
    {
        public PanelZone DockingZone { get; set; }

        /// <summary>
        /// Check the value of PanelZone for exact.
        /// </summary>
        /// <param name="value">Current PanelZone.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Returns the "real" value of PanelZone.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Assumes a PanelZone value; anything else throws when cast.
            PanelZone zone = (PanelZone)value;
            switch (zone)
            {
                case PanelZone.FirstColumn:
                case PanelZone.FourthColumn:
                    // The outer columns map to the configured DockingZone.
                    return DockingZone;
                case PanelZone.SecondColumn:
                    return PanelZone.SecondColumn;
                case PanelZone.ThirdColumn:
                    return PanelZone.ThirdColumn;
                default:
                    // Any other zone, including Undefined, is treated as SecondColumn.
                    return PanelZone.SecondColumn;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always gives Undefined, whatever the input.
            return PanelZone.Undefined;
        }
    }
}
