/*
 * Wraps a discovery Resource and reads the editor's extra entries from its Information dictionary.
 * Its events are parsed once, in the constructor, into IFWExternalAssetEvent objects. Strings fall
 * back to null, or to the resource name for Title. Flags are true only for a boolean true under an
 * accepted key.
 */
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Json;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    /// <summary>
    /// A resource of an interface asset descriptor, with the entries the editor adds to a
    /// discovery resource: title, icon, events and the interface asset flags. Each flag is read
    /// under its "if." key first, then under its older key.
    /// </summary>
    public class IFWExternalAssetResource : Resource, IIFWExternalAssetResource
    {
        public IFWExternalAssetResource(IServiceFactory factory, string name, JsonDictionary dictionary)
            : base(factory, name, dictionary)
        {
            // So Events is empty, never null, when the descriptor lists none.
            Events = new Dictionary<string, IFWExternalAssetEvent>();

            object events;
            // The older key is tried only when the new one is absent; a new key holding something
            // other than a dictionary yields no events at all.
            if (Information.TryGetValue(IFWExternalAssetConstants.EVENTS, out events) ||
                Information.TryGetValue(IFWExternalAssetConstants.OLD_EVENTS, out events))
            {
                var eventsDictionary = events as JsonDictionary;
                if (eventsDictionary != null)
                {
                    foreach (var resourceEvent in eventsDictionary)
                    {
                        // An entry that is not a dictionary becomes null here, and the event then
                        // works on an empty dictionary, so its Title is the key.
                        Events[resourceEvent.Key] = new IFWExternalAssetEvent(resourceEvent.Key, resourceEvent.Value as JsonDictionary);
                    }
                }
            }
        }

        public Dictionary<string, IFWExternalAssetEvent> Events { get; private set; }

        public bool IsExternalAsset
        {
            get
            {
                return GetBool(IFWExternalAssetConstants.IS_INTERFACE_ASSET)
                    || GetBool(IFWExternalAssetConstants.OLD_IS_INTERFACE_ASSET)
                    || GetBool(IFWExternalAssetConstants.OLD_IS_EXTERNAL_ASSET);
            }
        }

        public bool IsExportInterface
        {
            // Unlike IFWExternalAssetMethod, resources have no export-method or converter flag.
            get { return GetBool(IFWExternalAssetConstants.IS_EXPORT_INTERFACE) || GetBool(IFWExternalAssetConstants.OLD_IS_EXPORT_INTERFACE); }
        }

        public string TemplateDesignAcceleratorFileName
        {
            get { return GetString(IFWExternalAssetConstants.TEMPLATE_DESIGN_ACCELERATOR) ?? GetString(IFWExternalAssetConstants.OLD_TEMPLATE_DESIGN_ACCELERATOR); }
        }

        public string Description
        {
            get { return GetString("description"); }
        }

        public string Icon
        {
            get { return GetString("icon"); }
        }

        public string Title
        {
            get { return GetString("title") ?? Name; }
        }

        private string GetString(string key)
        {
            object value;
            // Any non-null value is turned to text, so a numeric entry comes back as a string.
            return Information.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }

        private bool GetBool(string key)
        {
            object value;
            return Information.TryGetValue(key, out value) && value is bool && (bool)value;
        }
    }
}
