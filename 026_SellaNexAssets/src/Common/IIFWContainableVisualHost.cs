/*
 * Contract for an object holding one settable root visual and reporting when it changes.
 */
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Common
{
    public interface IIFWContainableVisualHost
    {
        IFWVisualVM RootVisual { get; set; }

        event IFWPropertyChangedEventHandler<IFWVisualVM> RootVisualChanged;
    }
}
