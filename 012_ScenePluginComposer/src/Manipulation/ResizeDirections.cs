/*
 * Lists eight resize handles in clockwise order, starting at the top-left corner.
 */
namespace Scene.Plugin.Composer.Manipulation
{

    public enum ResizeDirections
    {
        eTopLeft,
        eTop,
        eTopRight,
        eRight,
        eBottomRight,
        eBottom,
        eBottomLeft,
        eLeft
    }
}
