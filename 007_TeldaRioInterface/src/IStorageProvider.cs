/*
 * Contract for a disposable storage backend. It reads, writes, deletes and checks files addressed
 * by an experience id and a file name, and reports used, free and total space. It also builds URLs
 * and exposes its configuration. Read and Write each have a byte-array form and a form taking a
 * second file name that returns a long. Implementations raise events when the configuration
 * changes and as reads or writes progress, and they log through a replaceable logger.
 */
using System;
using TeldaRio.Interface.Log;

namespace TeldaRio.Interface
{
    public interface IStorageProvider : IDisposable
    {
        event EventHandler<StorageEventArgs> OnConfigurationChange;
        event EventHandler<ReadNotificationEventArgs> OnReadProgress;
        event EventHandler<WriteNotificationEventArgs> OnWriteProgress;

        IStorageProviderLogger Logger { get; set; }
        
        bool IsUrlEnabled { get; set; }

        string Name { get; }
        void Initialize();


        byte[] Read(string experienceId, string filename);
        
        long Read(string experienceId, string filename, string fileToDownload);

        long Write(string experienceId, string filename, byte[] data);
        
        long Write( string experienceId, string filename, string fileToUpload );

        bool Delete(string experienceId, string filename);
        bool DeleteFolder(string experienceId, string folder);

        long UsedSpace { get; }
        long FreeSpace { get; }
        long TotalSpace { get; }

        string GetUrl(string experienceId, string filename);
        string AuthorizationUrl { get; }

        string GetConfiguration();
        bool CheckProviderConfiguration();


        bool Exists(string experienceId, string filename);


    }
}
