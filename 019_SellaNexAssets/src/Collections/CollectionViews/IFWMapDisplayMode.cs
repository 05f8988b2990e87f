using SellaNex.Attributes;
using System.ComponentModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Map display mode.
    /// </summary>
    public enum IFWMapDisplayMode
    {
        /// <summary>
        /// Displays the map.
        /// </summary>
        [IFWComposer(DisplayedName = "Map", IsBrowsable = true)]
        [Description("Map")]
        Map,

        /// <summary>
        /// Displays the aerial imagery.
        /// </summary>
        [IFWComposer(DisplayedName = "Satellite", IsBrowsable = true)]
        [Description("Satellite")]
        Satellite,

        /// <summary>
        /// Displays the aerial imagery with border and road names.
        /// </summary>
        [Description("Satellite with labels")]
        [IFWComposer(DisplayedName = "Satellite with labels", IsBrowsable = true)]
        Hybrid
    }
}
