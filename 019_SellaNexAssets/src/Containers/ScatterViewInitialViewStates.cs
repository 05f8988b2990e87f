/*
 * Chooses whether a scatter view starts normal, minimized or maximized.
 */
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Containers
{
    public enum ScatterViewInitialViewStates
    {
        Normal,
        Minimized,
        Maximized
    }
}
