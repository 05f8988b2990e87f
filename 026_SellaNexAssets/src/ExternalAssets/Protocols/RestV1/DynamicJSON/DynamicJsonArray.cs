/*
 * Wraps a Newtonsoft JArray so dynamic code can index, count and enumerate it. Reads go through
 * DynamicJson.ToDynamic, so nested objects and arrays come back wrapped and scalars come back as
 * plain values. Writes go through DynamicJson.ToToken and land directly in the wrapped JArray.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON
{
    /// <summary>
    /// A JSON array read as a dynamic list: its items come back as DynamicJsonObject,
    /// DynamicJsonArray or .NET values.
    /// </summary>
    public class DynamicJsonArray : DynamicObject, IEnumerable<object>
    {
        public DynamicJsonArray(JArray target)
        {
            Target = target;
        }

        public JArray Target { get; private set; }

        public int Count
        {
            get { return Target.Count; }
        }

        public object this[int index]
        {
            get { return DynamicJson.ToDynamic(Target[index]); }
            set { Target[index] = DynamicJson.ToToken(value); }
        }

        public IEnumerator<object> GetEnumerator()
        {
            // Every item is converted into a list before enumeration starts, so the enumerator
            // works on a snapshot: later changes to Target do not reach it, and each pass builds
            // new wrappers.
            return Target.Select(DynamicJson.ToDynamic).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            // Only the first index is read, and it must be a boxed int; any other boxed numeric
            // type throws InvalidCastException on the unboxing cast.
            result = this[(int)indexes[0]];
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Length and Count both return the item count. Any other name falls to DynamicObject,
            // which returns false, and the binder then raises its own error.
            if (binder.Name == "Length" || binder.Name == "Count")
            {
                result = Count;
                return true;
            }
            return base.TryGetMember(binder, out result);
        }

        public override string ToString()
        {
            return Target.ToString();
        }
    }
}
