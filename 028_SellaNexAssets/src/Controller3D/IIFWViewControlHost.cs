using SellaNex.Assets.Controls;

namespace SellaNex.Assets.Controller3D
{
    /// <summary>
    /// Interface for the components with a viewControl containing another viewControl
    /// </summary>
    public interface IIFWViewControlHost
    {
        /// <summary>
        /// The viewControl embedded by the viewControl
        /// </summary>
        IIFWViewControl NestedViewControl { get; }

    }
}
