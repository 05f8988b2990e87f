/*
 * Declares a source of reflection-described properties, exposed as a list of IFWPropertyInfo.
 */
using System.Collections.Generic;

using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    public interface IIFWExternalPropertiesProvider
    {
        List<IFWPropertyInfo> Properties { get; }
    }
}
