using Newtonsoft.Json.Linq;

namespace SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON
{
    public static class JObject_Extensions
    {
        /// <summary>
        /// Wraps the object for dynamic member access.
        /// </summary>
        public static dynamic AsDynamic(this JObject target)
        {
            return new DynamicJsonObject(target);
        }
    }
}
