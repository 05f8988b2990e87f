/*
 * Names the two item sizing modes for a circular layout.
 */
namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    public enum IFWCircularItemSizing
    {
        Uniform,
        Proportional
    }
}
