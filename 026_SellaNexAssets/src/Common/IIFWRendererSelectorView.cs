/*
 * Exposes the renderer that was requested and the one selected as two separate read-only values,
 * each with its own change event.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Common
{
    public interface IIFWRendererSelectorView
    {
        string RequestedRenderer { get; }
        string SelectedRenderer { get; }

        event IFWPropertyChangedEventHandler<string> RequestedRendererChanged;
        event IFWPropertyChangedEventHandler<string> SelectedRendererChanged;
    }
}
