using Google.Apis.Discovery;
using Google.Apis.Json;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    /// <summary>
    /// Builds interface asset descriptors from descriptor documents: the service becomes an
    /// IFWExternalAssetDescriptor and its resources, methods and parameters the interface asset
    /// kinds that carry the editor's entries.
    /// </summary>
    public class IFWExternalAssetDescriptorFactory : ServiceFactory
    {
        private static readonly IFWExternalAssetDescriptorFactory s_refInstance = new IFWExternalAssetDescriptorFactory();

        public static IFWExternalAssetDescriptorFactory GetInstance()
        {
            return s_refInstance;
        }

        public override IService CreateService(JsonDictionary discovery, FactoryParameters parameters)
        {
            return new IFWExternalAssetDescriptor(this, discovery, parameters);
        }

        public override IResource CreateResource(string name, JsonDictionary dictionary)
        {
            return new IFWExternalAssetResource(this, name, dictionary);
        }

        public override IMethod CreateMethod(string name, JsonDictionary dictionary)
        {
            return new IFWExternalAssetMethod(this, name, dictionary);
        }

        public override IParameter CreateParameter(string name, JsonDictionary dictionary)
        {
            return new IFWExternalAssetParameter(name, dictionary);
        }
    }

    /// <summary>
    /// Factory parameters whose server address is a template with {placeholders}, filled from the
    /// call parameters before each request (see IFWExternalAssetDescriptor.UpdateServerUri).
    /// </summary>
    public class IFWFactoryParameters : FactoryParameters
    {
        public IFWFactoryParameters(string serverUrl, string basePath = null)
            : base(serverUrl, basePath)
        {
            OriginalServerUri = serverUrl;
        }

        /// <summary>
        /// The server address as written in the descriptor, placeholders included.
        /// </summary>
        public string OriginalServerUri { get; private set; }
    }
}
