/*
 * Kinds of show and hide animation; Fade comes first, so an unset value means Fade, not None.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Attributes;

namespace SellaNex.Assets.Containers
{
    public enum IFWVisibilityAnimationType
    {
        Fade,
        Zoom,
        FadeAndZoom,
        None,
        ChangeOpacity,
        ChangeScale,
        ShowItem,
        Both,
        Resize,
        Collapse,
        BottomLeft,
        Manual
    }
}
