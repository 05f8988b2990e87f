/*
 * Builds and caches one IFWInputVisualVariationInfos per type, named after the
 * IFWInputVisualVariationDefinitionAttribute found directly on that type (inherit is false).
 * Constructing an instance also registers it through IFWReflection under that name and type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.Attributes;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Infos
{
    public class IFWInputVisualVariationInfos : IFWItemInfo
    {
        public Type Type { get; protected set; }

        public IFWInputVisualVariationInfos(string strName, Type typType)
        {
            Name = strName;
            Type = typType;

            IFWReflection.TryRegisterComposerInfo(this, Name, typType);
        }

        internal static Dictionary<Type, IFWInputVisualVariationInfos> s_mapTypeToInfos = new Dictionary<Type, IFWInputVisualVariationInfos>();

        public static IFWInputVisualVariationInfos GetInfosForType(Type typInputVisualVariationType)
        {
            // A miss with no attribute, or any exception during lookup or construction, yields
            // null and leaves the map unchanged. Only successful lookups are stored, so repeated
            // calls for the same type return one shared instance.
            if (!s_mapTypeToInfos.ContainsKey(typInputVisualVariationType))
            {
                try
                {
                    IFWInputVisualVariationDefinitionAttribute refAttribute =
                        typInputVisualVariationType
                            .GetCustomAttributes(typeof (IFWInputVisualVariationDefinitionAttribute), false)
                            .FirstOrDefault() as IFWInputVisualVariationDefinitionAttribute;

                    if (refAttribute != null)
                    {
                        s_mapTypeToInfos[typInputVisualVariationType] = new IFWInputVisualVariationInfos(
                            refAttribute.Name, typInputVisualVariationType
                        );
                    }
                    else return null;
                }
                catch (Exception) { return null; }
            }

            return s_mapTypeToInfos[typInputVisualVariationType];
        }
    }
}
