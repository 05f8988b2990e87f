/*
 * Hands out one data converter per format, creating it on first request and caching it in a static
 * dictionary shared by all callers. Get builds the JSON or XML converter the first time that
 * format is requested and returns the same instance afterwards. An enum value outside the two
 * known ones is logged and yields null, with nothing cached.
 */
#region Namespaces

using System.Collections.Generic;
using SellaNex.Assets.ExternalAssets.Protocols.Format.JSON;
using SellaNex.Assets.ExternalAssets.Protocols.Format.XML;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

#endregion

namespace SellaNex.Assets.ExternalAssets.Protocols.Format
{
    public class IFWExternalAssetDataConverter
    {
        public enum Format
        {
            XML = 0,
            JSON = 1
        }

        private static Dictionary<Format, IIFWExternalAssetDataConverter> s_readers =
            new Dictionary<Format, IIFWExternalAssetDataConverter>();

        public static IIFWExternalAssetDataConverter Get(Format format)
        {
            if (!s_readers.ContainsKey(format))
            {
                switch (format)
                {
                    case Format.JSON:
                        s_readers[format] = new IFWExternalAssetJSONDataConverter();
                        break;

                    case Format.XML:
                        s_readers[format] = new IFWExternalAssetXMLDataConverter();
                        break;

                    default:
                        // Logs without a services locator, because this static context has none.
                        IFWLoggerHelper.WriteErrorEntry(null, "Unknown data format " + format, IFWLogPriority.Medium);
                        return null;
                }
            }

            return s_readers[format];
        }
    }
}
