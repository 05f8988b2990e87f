using System;
using System.Collections.Generic;

namespace SellaNex.Assets.DomainComponents
{
    /// <summary>
    /// A dictionary whose string keys match whatever their letter case ("Name" and "name" are the
    /// same key).
    /// </summary>
    public class IFWCaseInsensitiveDictionary<T> : Dictionary<string, T>
    {
        public IFWCaseInsensitiveDictionary()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
