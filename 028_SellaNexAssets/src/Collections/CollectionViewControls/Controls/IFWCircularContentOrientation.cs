/*
 * Enumerates the three ways content in a circular layout can be oriented.
 */
namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    public enum IFWCircularContentOrientation
    {
        Radial,
        Tangent,
        Horizontal
    }
}
