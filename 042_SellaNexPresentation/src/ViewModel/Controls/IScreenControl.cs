using SellaNex.Assets.Controls;

namespace SellaNex.Presentation.ViewModel.Controls
{
    /// <summary>
    /// Marks the controls that may host a screen.
    /// </summary>
    public interface IScreenControl : IIFWVisualControl
    {
    }
}
