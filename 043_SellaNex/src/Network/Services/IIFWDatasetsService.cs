/*
 * Declares the data-sets service, which holds local and remote data-set lists, a manifest and a
 * settable storage path. It keeps a queue of files to synchronise, with total and remaining file
 * counts and total and synchronised byte sizes. It reports status changes and per-file download
 * progress and completion through events. Checking the remote side, synchronising and resetting
 * are separate calls.
 */
using System;
using System.Collections.Generic;

using CyleRex;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Network.Services
{
    public interface IIFWDatasetsService : IIFWService, IIFWServicesClient
    {
        IFWDataSetsServiceStatus Status { get; }
        bool Quiet { get; set; }
        NetDataSets LocalDataSets { get; }
        NetDataSets RemoteDataSets { get; }
        
        string DataSetsManifest { get; }
        string DataSetsPath { get; set; }
        List<NetDataSetFile> Queue { get; }
        int TotalFilesToSynchronize { get; }
        int RemainingFilesToSynchronize { get; }
        long TotalSizeToSynchronize { get; set; }
        long TotalSizeSynchronized { get; set; }
        event IFWPropertyChangedEventHandler<IFWDataSetsServiceStatus> StatusChanged;
        event EventHandler<IFWDownloadCompletedEventArgs> DataSetFileDownloadCompleted;
        event EventHandler<IFWDownloadProgressChangedEventArgs> DataSetFileDownloadProgress;
        void CheckRemote();
        void Synchronize();
        void Reset();
        string FindFileWithExtension(string ext);
    }
}
