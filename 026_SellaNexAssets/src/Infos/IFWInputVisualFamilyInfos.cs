/*
 * Builds and caches one IFWInputVisualFamilyInfos per type. The name comes from the
 * IFWInputVisualFamilyDefinitionAttribute declared directly on that type. Each new instance
 * registers itself through IFWReflection with its name and type as soon as it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.Attributes;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Infos
{
    public class IFWInputVisualFamilyInfos : IFWItemInfo
    {
        public Type Type { get; protected set; }

        public IFWInputVisualFamilyInfos(string strName, Type typType)
        {
            Name = strName;
            Type = typType;

            IFWReflection.TryRegisterComposerInfo(this, Name, typType);
        }

        internal static Dictionary<Type, IFWInputVisualFamilyInfos> s_mapTypeToInfos = new Dictionary<Type, IFWInputVisualFamilyInfos>();

        public static IFWInputVisualFamilyInfos GetInfosForType(Type typInputVisualFamilyType)
        {
            // Types without the attribute, or whose lookup throws, return null and are not cached,
            // so the attribute is read again on the next call for them. A cached type returns the
            // same instance every time.
            if (!s_mapTypeToInfos.ContainsKey(typInputVisualFamilyType))
            {
                try
                {
                    IFWInputVisualFamilyDefinitionAttribute refAttribute =
                        typInputVisualFamilyType
                            .GetCustomAttributes(typeof(IFWInputVisualFamilyDefinitionAttribute), false)
                            .FirstOrDefault() as IFWInputVisualFamilyDefinitionAttribute;

                    if (refAttribute != null)
                    {
                        s_mapTypeToInfos[typInputVisualFamilyType] = new IFWInputVisualFamilyInfos(
                            refAttribute.Name, typInputVisualFamilyType
                        );
                    }
                    else return null;
                }
                catch (Exception) { return null; }
            }

            return s_mapTypeToInfos[typInputVisualFamilyType];
        }
    }
}
