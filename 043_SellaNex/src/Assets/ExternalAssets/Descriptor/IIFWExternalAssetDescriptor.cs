/*
 * Declares the contract for external asset descriptors and for the service that manages them. A
 * descriptor exposes its source URI, base path, category, property values, URI dependencies,
 * system dependencies and availability details, and lists the asset summaries it offers. The
 * manager reads, writes, invalidates and generates descriptors, compares two of them to decide on
 * an update, and reports context-file changes through an event it can also be asked to raise.
 */
using System;
using System.Collections.Generic;
using SellaNex.Licensing;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    public delegate void DescriptorPathEventHandler(object sender, DescriptorPathEventArgs args);

    /// <summary>
    /// The descriptor interface extends Google.Apis.Discovery.IService, so any implementation must
    /// also satisfy that library interface.
    /// </summary>
    public interface IIFWExternalAssetDescriptor : Google.Apis.Discovery.IService
    {
        System.Uri Source { get; }
        string BasePath { get; }
        string Category { get; }
        Dictionary<string, object> PropertyValuesDictionnary { get; }
        List<System.Uri> Dependencies { get; }
        IFWAvailabilityInfo AvailabilityInfo { get; }
        List<IFWExternalDependency> SystemDependencies { get; }

        event DescriptorPathEventHandler DescriptorObsoleteNotified;
        event EventHandler AvailabilityInfoChanged;

        List<IFWExternalAssetSummary> GetAvailableExternalAssets();
    }

    public interface IIFWExternalAssetDescriptorManager : IIFWService, IIFWServicesClient, IDisposable
    {
        IIFWExternalAssetDescriptor ReadDescriptor(System.Uri descriptorUri, bool forceRead = false);

        void WriteDescriptor(IIFWExternalAssetDescriptor descriptor, string filePath);

        void InvalidateDescriptor(System.Uri descriptorUri);

        bool GenerateDescriptor(string contextPath, string descriptorFilePath);

        event EventHandler<Events.IFWGenericEventArgs<string>> ContextFileChanged;

        void RaiseContextFileChanged(string contextPath);

        bool RequiresUpdate(IIFWExternalAssetDescriptor fromApplication, IIFWExternalAssetDescriptor fromProject);
    }
}
