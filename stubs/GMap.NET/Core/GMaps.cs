// Stands in for GMap.NET.GMaps, AccessMode, MouseWheelZoomType and the map event delegates of GMap.NET:
// the process-wide settings of the map library.
namespace GMap.NET
{
    /// <summary>Where tiles come from.</summary>
    public enum AccessMode
    {
        ServerOnly,
        ServerAndCache,
        CacheOnly
    }

    /// <summary>How the mouse wheel zooms.</summary>
    public enum MouseWheelZoomType
    {
        /// <summary>Zooms around the mouse and centres the map on it.</summary>
        MousePositionAndCenter,
        /// <summary>Zooms around the mouse, which keeps its place on the screen.</summary>
        MousePositionWithoutCenter,
        /// <summary>Zooms around the map centre.</summary>
        ViewCenter
    }

    public delegate void PositionChanged(PointLatLng point);

    public delegate void MapZoomChanged();

    public delegate void TileLoadStart();

    /// <summary>
    /// Settings shared by every map of the process.
    /// </summary>
    public class GMaps
    {
        private static readonly GMaps instance = new GMaps();

        public static GMaps Instance
        {
            get { return instance; }
        }

        /// <summary>Tiles are fetched from the providers unless the mode is CacheOnly.</summary>
        public AccessMode Mode = AccessMode.ServerAndCache;

        /// <summary>False: a map keeps only the tiles of its current view.</summary>
        public bool UseMemoryCache = true;
    }
}
