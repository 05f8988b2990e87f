using System.Collections.Generic;
using Google.Apis.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    /// <summary>
    /// An event that a resource of an interface asset raises, as its descriptor entry gives it:
    /// title, description, category, and the schemas of its arguments under "properties".
    /// </summary>
    public class IFWExternalAssetEvent
    {
        public IFWExternalAssetEvent(string name, JsonDictionary dictionary)
        {
            Name = name;
            PropertyValuesDictionnary = dictionary ?? new JsonDictionary();
            Properties = new Dictionary<string, JsonSchema>();

            object properties;
            var propertiesDictionary = PropertyValuesDictionnary.TryGetValue("properties", out properties) ? properties as JsonDictionary : null;
            if (propertiesDictionary != null)
            {
                foreach (var property in propertiesDictionary)
                {
                    Properties[property.Key] = JsonSchema.Parse(JsonConvert.SerializeObject(property.Value));
                }
            }
        }

        public string Name { get; private set; }

        /// <summary>
        /// The event's entries as read from the descriptor.
        /// </summary>
        public JsonDictionary PropertyValuesDictionnary { get; private set; }

        /// <summary>
        /// The event's arguments by name.
        /// </summary>
        public Dictionary<string, JsonSchema> Properties { get; private set; }

        public string Title
        {
            get { return GetString("title") ?? Name; }
        }

        public string Description
        {
            get { return GetString("description"); }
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
            return PropertyValuesDictionnary.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }
    }
}
