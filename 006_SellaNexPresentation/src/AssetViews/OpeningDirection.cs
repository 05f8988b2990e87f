/*
 * Names the four directions an opening can move: vertically either way, or horizontally either
 * way.
 */
namespace SellaNex.Presentation.AssetViews
{
    public enum OpeningDirection
    {
        UpToDown,
        DownToUp,
        RightToLeft,
        LeftToRight
    };
}
