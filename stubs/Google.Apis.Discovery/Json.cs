// Stands in for Google.Apis.Json of the early Google APIs .NET client: a discovery document read
// into plain dictionaries (JsonDictionary), lists, strings, numbers and booleans.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Google.Apis.Json
{
    /// <summary>A JSON object: property names to values.</summary>
    public class JsonDictionary : Dictionary<string, object>
    {
    }

    /// <summary>Reads JSON text into JsonDictionary / List&lt;object&gt; / string / long / double / bool / null.</summary>
    public static class JsonReader
    {
        public static object Parse(string json)
        {
            using (var reader = new StringReader(json))
            {
                return Parse(reader);
            }
        }

        public static object Parse(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                return Parse(reader);
            }
        }

        private static object Parse(TextReader textReader)
        {
            using (var reader = new JsonTextReader(textReader) { DateParseHandling = DateParseHandling.None })
            {
                return Convert(JToken.ReadFrom(reader));
            }
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dictionary = new JsonDictionary();
                    foreach (var property in ((JObject)token).Properties())
                    {
                        dictionary[property.Name] = Convert(property.Value);
                    }
                    return dictionary;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var item in (JArray)token)
                    {
                        list.Add(Convert(item));
                    }
                    return list;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
