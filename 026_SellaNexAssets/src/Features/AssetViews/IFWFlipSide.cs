/*
 * The two faces of an asset view; Front is the default (zero).
 */
namespace SellaNex.Assets.Features.AssetViews
{
    public enum IFWFlipSide 
    {
        Front,
        Back,
    }
}
