/*
 * Builds and caches reflection metadata for asset view types marked with
 * IFWAssetViewDefinitionAttribute. GetInfosForType is the entry point. It looks the type up in the
 * static s_mapTypeToInfos map. On a miss it checks for the attribute and runs the constructor,
 * which copies Name, ContractType, Priority and the renderer list from it. A type without the
 * attribute, or whose construction throws, yields null and is not cached, so each later call
 * repeats the attribute check.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.Infos
{
    public class IFWAssetViewInfos : IFWViewInfos
    {
		protected System.Type m_typContractType;
		public virtual Type ContractType { get { return m_typContractType; } protected set { m_typContractType = value; } }
        /// <summary>
        /// Shared by all callers in the process; holds one entry per asset view type, filled only
        /// by GetInfosForType.
        /// </summary>
        internal static Dictionary<System.Type, IFWAssetViewInfos> s_mapTypeToInfos = new Dictionary<System.Type, IFWAssetViewInfos>();

        public IFWAssetViewInfos(System.Type typAssetViewType) 
			: base(typAssetViewType)
		{
			if(typAssetViewType.GetCustomAttributes(typeof(IFWAssetViewDefinitionAttribute), false).Length > 0)
			{
                var attributes = typAssetViewType.GetCustomAttributes(typeof(IFWAssetViewDefinitionAttribute), false);

                IFWAssetViewDefinitionAttribute assetViewAttribute = attributes[0] as IFWAssetViewDefinitionAttribute;
				if(assetViewAttribute != null)
				{
					Name=assetViewAttribute.Name;
					ContractType=assetViewAttribute.ContractType;
					Priority=assetViewAttribute.Priority;
					// Renderer is a semicolon-separated list, so "WPF 2D;WPF 3D" becomes two
					// entries.
					Renderer=assetViewAttribute.Renderer.Split(new char[]{';'});
				}
				else
				{
					System.Console.WriteLine(GetType()+"::IFWAssetViewInfos: IFWAssetViewDefinitionAttribute is null, thus Name, ContractType and Priority can nit be set");
				}
			}
			else
			{
				throw new Exception ("No attribute for Asset view !");
			}
		}
        static public IFWAssetViewInfos GetInfosForType(System.Type typAssetViewType)
		{
			if (!s_mapTypeToInfos.ContainsKey(typAssetViewType))
			{
				try
				{
					var attributes = typAssetViewType.GetCustomAttributes(typeof(IFWAssetViewDefinitionAttribute), false);
					// Maybe not an IFWClass
					var pAttr = attributes.FirstOrDefault() as IFWAssetViewDefinitionAttribute;
					if (pAttr != null)
					{
						s_mapTypeToInfos[typAssetViewType] = new IFWAssetViewInfos(typAssetViewType);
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
			return s_mapTypeToInfos[typAssetViewType];
		}
    }
}
