/*
 * Extends the network service contract with a read-only status, a typed change event, a checking
 * interval and an UpdateStatus method for refreshing the status on demand.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Network.Services
{
    public interface IIFWNetworkStatusService : IIFWNetworkService
    {
        IFWNetworkStatusServiceStatus Status { get; }
        event IFWPropertyChangedEventHandler<IFWNetworkStatusServiceStatus> StatusChanged;

        int CheckingInterval { get; set; }

        void UpdateStatus();
    }
}
