/*
 * Three render sizing modes: fixed size, asset size or asset ratio.
 */
namespace SellaNex.Assets.Web.AssetViews
{
    public enum RenderMode
    {
        FixedSize,
        AssetSize,
        AssetRatio
    }
}
