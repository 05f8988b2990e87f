using System;
using System.Linq;

namespace SellaNex.Attributes
{
    /// <summary>
    /// Defines methods that can be invoked from IFWSerializableDictionaryControl
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class IFWDictionaryActionMethod : Attribute
    {

    }
}
