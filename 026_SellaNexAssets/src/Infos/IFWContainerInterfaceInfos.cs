/*
 * Describes container interface types declared with IFWContainerDefinitionAttribute and caches one
 * description per type. GetInfosForType checks the cache, then the attribute, then constructs. The
 * constructor passes the type to the IFWLibraryItemInfos base and copies Name, Family, Variation
 * and the renderer list from the attribute. A missing attribute or any exception gives a null
 * result with nothing cached.
 */
using SellaNex.Assets.Attributes;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.Infos
{
    public class IFWContainerInterfaceInfos : IFWLibraryItemInfos
    {
        public System.Type Family { get { return m_typFamily; } }
        public System.Type Variation { get { return m_typVariation; } }
        public string[] Renderer { get { return m_arrRenderer; } }

        protected System.Type m_typFamily;
        protected System.Type m_typVariation;
        /// <summary>
        /// Field initializers run before the base constructor, so the array is {"WPF 2D"} while the
        /// base constructor runs. It keeps that value unless the attribute branch below replaces
        /// it.
        /// </summary>
        protected string[] m_arrRenderer = new string[] { "WPF 2D" };
        
        internal static Dictionary<System.Type, IFWContainerInterfaceInfos> s_mapTypeToInfos=new Dictionary<System.Type,IFWContainerInterfaceInfos>();

        public IFWContainerInterfaceInfos(System.Type typContainerInterface) 
			: base(typContainerInterface)
		{
			if(typContainerInterface.GetCustomAttributes(typeof(IFWContainerDefinitionAttribute), false).Length>0)
			{
				var attribute= typContainerInterface.GetCustomAttributes(typeof(IFWContainerDefinitionAttribute), false)[0];
				IFWContainerDefinitionAttribute containerInterfaceAttribute =(IFWContainerDefinitionAttribute)attribute;
				if(containerInterfaceAttribute!=null)
				{
					Name=containerInterfaceAttribute.Name;
					m_typFamily=containerInterfaceAttribute.Family;
					m_typVariation=containerInterfaceAttribute.Variation;
					// Split on ';' with no options keeps empty pieces, so "WPF 2D;;X" gives three
					// entries with an empty middle one. A null Renderer string throws here, and
					// GetInfosForType turns that into a null result.
					m_arrRenderer = containerInterfaceAttribute.Renderer.Split(new char[] { ';' });
				}
				else
				{
					System.Console.WriteLine(this.GetType()+"::IFWContainerInterfaceInfos: IFWContainerDefinitionAttribute is null, thus Name, Family and Variation can not be set");
				}
			}
			else
			{
				throw new System.Exception("No attribute for container interface !");
			}
		}

		static public IFWContainerInterfaceInfos GetInfosForType(System.Type typContainerInterfaceType)
		{
			if (!s_mapTypeToInfos.ContainsKey(typContainerInterfaceType))
			{
				try
				{
					var attributes = typContainerInterfaceType.GetCustomAttributes(typeof(IFWContainerDefinitionAttribute), false);
					// Maybe not an IFWClass
					var pAttr = attributes.FirstOrDefault() as IFWContainerDefinitionAttribute;
					if (pAttr != null)
					{
						s_mapTypeToInfos[typContainerInterfaceType] = new IFWContainerInterfaceInfos(typContainerInterfaceType);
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
			return s_mapTypeToInfos[typContainerInterfaceType];
		}
    }
}
