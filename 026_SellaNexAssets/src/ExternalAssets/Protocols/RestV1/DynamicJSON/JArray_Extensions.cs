/*
 * Lets a Newtonsoft JArray be used through dynamic member access by wrapping it in
 * DynamicJsonArray.
 */
using Newtonsoft.Json.Linq;

namespace SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON
{
    public static class JArray_Extensions
    {
        public static dynamic AsDynamic(this JArray target)
        {
            return new DynamicJsonArray(target);
        }
    }
}
