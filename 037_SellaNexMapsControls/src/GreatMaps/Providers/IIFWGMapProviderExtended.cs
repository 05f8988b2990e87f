/*
 * Lets a map provider build a tile image URL that also takes a language.
 */
using GMap.NET;

namespace SellaNex.Maps.Controls.GreatMaps.Providers
{
    public interface IIFWGMapProviderExtended
    {
        string MakeTileImageUrl(GPoint pos, int zoom, string language);
    }
}
