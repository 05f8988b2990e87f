/*
 * Maps container family types to IFWContainerFamilyInfos objects through a static cache.
 * GetInfosForType reads IFWContainerFamilyDefinitionAttribute from the type, builds the infos with
 * the attribute's Name and caches it. The constructor also passes the new object to
 * IFWReflection.TryRegisterComposerInfo. A type lacking the attribute, or any exception during
 * lookup or construction, returns null without caching, so the check runs again next time.
 */
using SellaNex.Assets.Attributes;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.Infos
{
    public class IFWContainerFamilyInfos : IFWItemInfo
    {
		public System.Type Type { get; protected set; }
        internal static Dictionary<System.Type, IFWContainerFamilyInfos> s_mapTypeToInfos=new Dictionary<System.Type,IFWContainerFamilyInfos>();

        #region Constructors
        public IFWContainerFamilyInfos(string strName, System.Type typType)
		{
			Name = strName;
			Type = typType;
			IFWReflection.TryRegisterComposerInfo(this, Name, typType);
		}
		#endregion // Constructors

		#region static public methods
		static public IFWContainerFamilyInfos GetInfosForType(System.Type typContainerFamilyType)
		{
			if (!s_mapTypeToInfos.ContainsKey(typContainerFamilyType))
			{
				try
				{
                    var attributes = typContainerFamilyType.GetCustomAttributes(typeof(IFWContainerFamilyDefinitionAttribute), false);
					// Maybe not an IFWClass
					var pAttr = attributes.FirstOrDefault() as IFWContainerFamilyDefinitionAttribute;
					if (pAttr != null)
					{
						// Only a directly declared attribute counts, because GetCustomAttributes
						// is called with inherit set to false.
						s_mapTypeToInfos[typContainerFamilyType] = new IFWContainerFamilyInfos(pAttr.Name, typContainerFamilyType);
					}
					else
					{
						// Not an IFWClass here, it seems
						return null;
					}
				}
				catch (System.Exception) 
				{
					return null;
				}
			}
			return s_mapTypeToInfos[typContainerFamilyType];
		}
		#endregion // static public methods
    }
}
