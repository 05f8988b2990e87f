/*
 * Wraps a JObject so that its properties read and write as dynamic members. It also holds
 * DynamicJson, the converter shared with DynamicJsonArray. Reads turn tokens into wrappers or .NET
 * values. Writes turn values back into tokens, and a DynamicJsonObject or DynamicJsonArray is
 * handed back as its own Target token rather than serialized.
 */
using System.Collections.Generic;
using System.Dynamic;
using Newtonsoft.Json.Linq;

namespace SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON
{
    /// <summary>
    /// A JSON object read as a dynamic object: its members are the JSON properties, objects
    /// coming back as DynamicJsonObject, arrays as DynamicJsonArray and values as .NET values.
    /// </summary>
    public class DynamicJsonObject : DynamicObject
    {
        public DynamicJsonObject(JObject target)
        {
            Target = target;
        }

        public JObject Target { get; private set; }

        /// <summary>
        /// A missing property returns false with a null result, while a property holding JSON null
        /// returns true with a null result, so only the return value tells the two apart.
        /// </summary>
        public bool TryGetMember(string name, out object result)
        {
            JToken token;
            if (Target.TryGetValue(name, out token))
            {
                result = DynamicJson.ToDynamic(token);
                return true;
            }
            result = null;
            return false;
        }

        public bool TrySetMember(string name, object value)
        {
            // Adds the property or replaces an existing one. Setting null stores a JSON null
            // token, so the property stays listed instead of being removed.
            Target[name] = DynamicJson.ToToken(value);
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return TryGetMember(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            return TrySetMember(binder.Name, value);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            // Names come in the JObject's own property order.
            foreach (JProperty property in Target.Properties())
            {
                yield return property.Name;
            }
        }

        public override string ToString()
        {
            return Target.ToString();
        }
    }

    /// <summary>
    /// Conversions between JSON tokens and the dynamic JSON objects.
    /// </summary>
    internal static class DynamicJson
    {
        public static object ToDynamic(JToken token)
        {
            // A C# null token and a JSON null or undefined token all map to the same null result.
            if (token == null)
            {
                return null;
            }
            switch (token.Type)
            {
                case JTokenType.Object:
                    return new DynamicJsonObject((JObject)token);
                case JTokenType.Array:
                    return new DynamicJsonArray((JArray)token);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                // Strings, numbers, booleans and other scalars are JValue and yield their
                // underlying .NET value. Any other non-container token falls back to its text
                // form.
                default:
                    var value = token as JValue;
                    return value != null ? value.Value : token.ToString();
            }
        }

        public static JToken ToToken(object value)
        {
            var dynamicObject = value as DynamicJsonObject;
            if (dynamicObject != null)
            {
                return dynamicObject.Target;
            }
            var dynamicArray = value as DynamicJsonArray;
            if (dynamicArray != null)
            {
                return dynamicArray.Target;
            }
            // Any other value is serialized through JToken.FromObject, while null becomes an
            // explicit JSON null token.
            return value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }
    }
}
