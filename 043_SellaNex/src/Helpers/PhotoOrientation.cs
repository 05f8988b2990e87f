/*
 * Photo orientation codes with explicit values: 0 marks an undefined orientation, and 1 to 4 cover
 * normal, 90, 180 and 270 degree rotation.
 */
namespace SellaNex.Helpers
{
    public enum PhotoOrientation
    {
        PHOTO_ORIENTATION_NOT_DEFINED = 0,
        PHOTO_ORIENTATION_NORMAL = 1,
        PHOTO_ORIENTATION_ROTATE90 = 2,
        PHOTO_ORIENTATION_ROTATE180 = 3,
        PHOTO_ORIENTATION_ROTATE270 = 4
    }
}
