using SellaNex.Assets.Controls;

namespace SellaNex.Presentation.ViewModel.Controls
{
    /// <summary>
    /// Marks the controls that host a layer.
    /// </summary>
    public interface ILayerControl : IIFWVisualControl
    {
    }
}
