using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.Containers
{
    /// <summary>
    /// Interface for containers providing an icon
    /// </summary>
    public interface IIFWContainerWithIcon
    {
        /// <summary>
        /// Switch between big/small icon
        /// </summary>
        bool ShowIcon { get; set; }

        /// <summary>
        /// Raised with the new value when ShowIcon switches between big and small icon.
        /// </summary>
        event IFWPropertyChangedEventHandler<bool> ShowIconChanged;
    }
}
