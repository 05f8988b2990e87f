using System.Collections.Generic;
using Google.Apis.Discovery;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    /// <summary>
    /// This interface defines additional resource information for external assets
    /// </summary>
    public interface IIFWExternalAssetResource : IResource, IResourceContainer
    {
        /// <summary>
        /// A dictionary defining the description of the resource events
        /// </summary>
        Dictionary<string, IFWExternalAssetEvent> Events { get; }

        /// <summary>
        /// <para>true : means that the current resource is an external asset resource</para>
        /// <para>false : means that the current resource is not an external asset resource</para>
        /// </summary>
        bool IsExternalAsset { get; }

        /// <summary>
        /// The description of the resource
        /// </summary>
        string Description { get; }
        
        /// <summary>
        /// The icon of the resource
        /// </summary>
        string Icon { get; }

        /// <summary>
        /// The title of the resource (used for display purpose by the editor)
        /// If no title is found, the IResource.Id will be used instead
        /// </summary>
        string Title { get; }
    }
}
