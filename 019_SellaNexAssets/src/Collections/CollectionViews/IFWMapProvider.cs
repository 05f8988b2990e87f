/*
 * Lists the map tile providers, each with a composer display name and a Description attribute.
 */
using System.ComponentModel;
using SellaNex.Attributes;

namespace SellaNex.Assets.Collections.CollectionViews
{
	public enum IFWMapProvider
    {
		[IFWComposer(DisplayedName = "OpenStreetMap", IsBrowsable = true)]
        [Description("MapQuest")]
        MapQuest,
		[IFWComposer(DisplayedName = "Bing Maps", IsBrowsable = true)]
        [Description("Bing")]
        Bing,
		/// <summary>
		/// Google is marked not browsable, so the composer hides it while the value stays usable in
		/// code.
		/// </summary>
		[IFWComposer(DisplayedName = "Google Maps", IsBrowsable = false)]
        [Description("Google")]
        Google
    };
}
