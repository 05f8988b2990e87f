/*
 * Names the two directions in which a circular layout can run.
 */
namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    public enum IFWCircularOrientation
    {
        Counterclockwise,
        Clockwise
    }
}
