/*
 * Five rendering quality levels, ordered from Highest (0) down to VeryLow (4).
 */
namespace SellaNex.Assets.Shapes.AssetViews
{
    public enum IFWRenderingQualities
    {
        Highest,
        High,
        Medium,
        Low,
        VeryLow
    }
}
