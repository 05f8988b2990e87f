/*
 * Lists the kinds of automatic animation a circular items control can run.
 */
namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    public enum CircularItemsControlAutoAnimationType
    {
        InitialScrollEffect,
        Forward,
        Backward,
        ScrollTo,
        RotateTo
    }
}
