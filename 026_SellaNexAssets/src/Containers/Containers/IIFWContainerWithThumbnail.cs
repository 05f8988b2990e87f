using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.Containers
{
    /// <summary>
    /// Interface for containers providing a thumbnail view
    /// </summary>
    public interface IIFWContainerWithThumbnail
    {
        /// <summary>
        /// true  : thumbnail displayed
        /// false : thumbnail is not displayed
        /// </summary>
        bool DisplayThumbnail { get; set; }

        /// <summary>
        /// Event fired when thumbnail display mode changed
        /// </summary>
        event IFWPropertyChangedEventHandler<bool> DisplayThumbnailChanged;
    }
}
