using System.Collections.Generic;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Contracts
{
    /// <summary>
    /// DataSource contract
    /// </summary>
    public interface IIFWDataSourceContract : IIFWContract, IIFWItemsCollection
    {
        /// <summary>
        /// Raised when the total item count changes, which can happen without any page being
        /// requested.
        /// </summary>
        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler<IFWCountChangedEventArgs> CountChanged;

        [IFWViewModelInterfaceEvent] 
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler<IFWDataAddedEventArgs> DataAdded;

        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent]
        event IFWTreeEventHandler<IFWDataRemovedEventArgs> DataRemoved;

        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent] 
        event IFWTreeEventHandler<IFWDataResetEventArgs> DataReset;


        /// <summary>
        /// Synchronized method for retrieving a mmediate list of data
        /// </summary>
        /// <param name="nStartIndex"></param>
        /// <param name="nItemsCount"></param>
        List<IIFWContract> GetData(long nStartIndex, long nItemsCount);


        /// <summary>
        /// Asynchronized method for retrieving a stream of data
        /// </summary>
        /// <param name="nQueryId"></param>
        /// <param name="nStartIndex"></param>
        /// <param name="nItemsCount"></param>
        /// <param name="dlgCallback"></param>
        void GetData(long nQueryId, long nStartIndex, long nItemsCount, DataRetrievedDelegate dlgCallback);

        /// <summary>
        /// Cancels the asynchronous request with this query id. Callers must use the same id they
        /// passed to GetData.
        /// </summary>
        void CancelRequest(long nQueryId);
    }
}
