using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.Containers
{
    ///<summary>
    /// Interface for containers providing a synchronization mechanisme
    ///</summary>
    public interface IIFWSynchronizedContainer
    {
        /// <summary>
        /// false : the content of the container is not synchronized with respect to the application logic
        /// true  : the content of the container is synchronized with respect to the application logic
        /// </summary>
        bool IsContainerControlSynchronized { get; set; }

        /// <summary>
        /// Event fired when synchronization mode changed
        /// </summary>
        event IFWPropertyChangedEventHandler<bool> IsContainerControlSynchronizedChanged;
    }
}
