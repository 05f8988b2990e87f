/*
 * Turns a text stream into a dynamic JSON value and back, and picks the wrapper class for a
 * deserialized value. Deserialize reads the whole stream, parses it as an array when the text
 * begins with '[' and as an object otherwise, then applies AsDynamic. CreateObjectWrapper sends
 * DynamicJsonArray values to the collection wrapper and every other value to the object wrapper.
 */
using System.IO;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace SellaNex.Assets.ExternalAssets.Protocols.Format.JSON
{
    public class IFWExternalAssetJSONDataConverter : IIFWExternalAssetDataConverter
    {
        public object Deserialize(StreamReader reader)
        {
            // Dynamic enabled JSON object
            var strJson = reader.ReadToEnd();
            if (strJson.StartsWith("["))
            {
                var jarray = JArray.Parse(strJson);

                return jarray?.AsDynamic();
            }

            var jobject = JObject.Parse(strJson);
            return jobject != null ? jobject.AsDynamic() : null;
        }

        public string Serialize(object obj)
        {
            // StringEnumConverter makes enum values serialize as their names rather than as
            // numbers.
            return JsonConvert.SerializeObject(obj, new StringEnumConverter());
        }

        public IFWAbstractExternalObjectWrapper CreateObjectWrapper(IIFWServicesLocator servicesLocator, IFWAbstractExternalAssetProtocol protocol,
            IFWTypeDescriptor wrappedObjectType, object wrappedObject)
        {
            if (wrappedObject is DynamicJsonArray)
            {
                return new IFWExternalAssetJSONCollectionWrapper(wrappedObjectType, wrappedObject as DynamicJsonArray, protocol, servicesLocator);
            }

            // Any value that is not a DynamicJsonArray ends up here, and the 'as' cast passes it
            // on as null if it is not a DynamicJsonObject either.
            return new IFWExternalAssetJSONObjectWrapper(wrappedObjectType, wrappedObject as DynamicJsonObject, protocol, servicesLocator);
        }
    }
}
