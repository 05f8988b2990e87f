using System.Collections.Generic;
using System.Linq;
using Google.Apis.Discovery;
using Google.Apis.Json;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    /// <summary>
    /// A parameter of an interface asset descriptor, with the entries the editor adds to a
    /// discovery parameter: title, hidden and read-only flags, titles of the enum values, format
    /// and item type of arrays.
    /// </summary>
    public class IFWExternalAssetParameter : Parameter
    {
        public IFWExternalAssetParameter(string name, JsonDictionary dictionary)
            : base(name, dictionary)
        {
        }

        /// <summary>
        /// The title shown by the editor; the name when the descriptor gives none.
        /// </summary>
        public string Title
        {
            get { return GetString("title") ?? Name; }
        }

        public bool Hidden
        {
            get { return GetBool("hidden"); }
        }

        public bool ReadOnly
        {
            get { return GetBool("readonly") || GetBool("readOnly"); }
        }

        public string ValueFormat
        {
            get { return GetString("format"); }
        }

        /// <summary>
        /// Display titles of the enum values, in the order of the values.
        /// </summary>
        public IEnumerable<string> EnumTitle
        {
            get
            {
                object value;
                if (!Information.TryGetValue("enumTitle", out value) && !Information.TryGetValue("enumTitles", out value))
                {
                    return null;
                }
                var list = value as IEnumerable<object>;
                return list == null ? null : list.Select(v => v == null ? null : v.ToString()).ToList();
            }
        }

        public bool IsArray()
        {
            return ValueType == "array";
        }

        /// <summary>
        /// The type name of the items of an array parameter: the "$ref" or the "type" of "items".
        /// </summary>
        public string GetArrayItemType()
        {
            object value;
            var items = Information.TryGetValue("items", out value) ? value as JsonDictionary : null;
            if (items == null)
            {
                return null;
            }
            object type;
            if (items.TryGetValue("$ref", out type) || items.TryGetValue("type", out type))
            {
                return type as string;
            }
            return null;
        }

        private string GetString(string key)
        {
            object value;
            return Information.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }

        private bool GetBool(string key)
        {
            object value;
            return Information.TryGetValue(key, out value) && value is bool && (bool)value;
        }
    }
}
