/*
 * Distinguishes cached ordinary images from cached map tiles; Image is 0, the default.
 */
namespace SellaNex.Helpers
{
    public enum ImageCacheType
    {
        Image,
        MapTile
    }
}
