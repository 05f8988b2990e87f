/*
 * Wraps a discovery Method and reads the editor's extra entries from its Information dictionary.
 * String entries fall back to null, or to the method name for Title. Flags are true only when an
 * accepted key holds a boolean true. IFWExternalAssetDescriptorFactory.CreateMethod builds it.
 */
using Google.Apis.Discovery;
using Google.Apis.Json;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    /// <summary>
    /// A method of an interface asset descriptor, with the entries the editor adds to a discovery
    /// method. Each flag is read under its "if." key first, then under its older key.
    /// </summary>
    public class IFWExternalAssetMethod : Method, IIFWExternalAssetMethod
    {
        public IFWExternalAssetMethod(IServiceFactory factory, string name, JsonDictionary dictionary)
            : base(factory, name, dictionary)
        {
        }

        public bool IsExternalAsset
        {
            get
            {
                // True when any of the three keys holds true; a false under the new key does not
                // stop an older key from answering true.
                return GetBool(IFWExternalAssetConstants.IS_INTERFACE_ASSET)
                    || GetBool(IFWExternalAssetConstants.OLD_IS_INTERFACE_ASSET)
                    || GetBool(IFWExternalAssetConstants.OLD_IS_EXTERNAL_ASSET);
            }
        }

        public string Title
        {
            get { return GetString("title") ?? Name; }
        }

        public string TemplateDesignAcceleratorFileName
        {
            // The older key is consulted only when the new one is absent or null.
            get { return GetString(IFWExternalAssetConstants.TEMPLATE_DESIGN_ACCELERATOR) ?? GetString(IFWExternalAssetConstants.OLD_TEMPLATE_DESIGN_ACCELERATOR); }
        }

        public bool IsExportInterface
        {
            get { return GetBool(IFWExternalAssetConstants.IS_EXPORT_INTERFACE) || GetBool(IFWExternalAssetConstants.OLD_IS_EXPORT_INTERFACE); }
        }

        public bool IsExportMethod
        {
            get { return GetBool(IFWExternalAssetConstants.IS_EXPORT_METHOD) || GetBool(IFWExternalAssetConstants.OLD_IS_EXPORT_METHOD); }
        }

        public bool IsConverter
        {
            // Read under a single key, with no older fallback.
            get { return GetBool(IFWExternalAssetConstants.IS_CONVERTER_METHOD); }
        }

        public string Category
        {
            get { return GetString("category"); }
        }

        public string SubCategory
        {
            get { return GetString("subCategory"); }
        }

        private string GetString(string key)
        {
            object value;
            return Information.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }

        private bool GetBool(string key)
        {
            object value;
            // Only a real JSON boolean counts: the string "true" or the number 1 reads as false.
            return Information.TryGetValue(key, out value) && value is bool && (bool)value;
        }
    }
}
