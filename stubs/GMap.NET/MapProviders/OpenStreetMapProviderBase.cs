// Stands in for GMap.NET.MapProviders.OpenStreetMapProviderBase of GMap.NET: the base of the providers
// of OpenStreetMap-style tiles, addressed by zoom, x and y, in spherical Mercator.
namespace GMap.NET.MapProviders
{
    public abstract class OpenStreetMapProviderBase : GMapProvider
    {
        protected OpenStreetMapProviderBase()
        {
            MaxZoom = null;
        }

        public override PureProjection Projection
        {
            get { return MercatorProjection.Instance; }
        }

        public override GMapProvider[] Overlays
        {
            get { return new GMapProvider[] { this }; }
        }
    }
}
