/*
 * Describes a domain component type and merges in the members of the contracts it implements. The
 * constructor reads Name and DefaultContractType from IFWDomainComponentDefinitionAttribute. It
 * then collects an IFWContractInfos for each implemented interface that
 * IFWTypeHelper.IsInheritingType relates to IIFWContract. Next it copies each contract's
 * properties, events and methods into this object's own lists, unless a member with the same name
 * is already there. GetInfosForType caches the result per type and returns null when the attribute
 * is missing or construction fails.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SellaNex.Assets.Infos
{
    public class IFWDomainComponentInfos : IFWLibraryItemInfos
    {
		public virtual System.Type DefaultContractType { get { return m_typDefaultContractType; } }
		protected System.Type m_typDefaultContractType;

		public virtual List<IFWContractInfos> Contracts { get { return m_lstContracts; } }
		protected List<IFWContractInfos> m_lstContracts;
		
		internal static Dictionary<System.Type, IFWDomainComponentInfos> s_mapTypeToInfos = new Dictionary<System.Type, IFWDomainComponentInfos>();

        public IFWDomainComponentInfos(System.Type typDomainComponentType)
			: base(typDomainComponentType)
		{
			if(typDomainComponentType.GetCustomAttributes(typeof(IFWDomainComponentDefinitionAttribute), false).Length>0)
			{
				var attributes= typDomainComponentType.GetCustomAttributes(typeof(IFWDomainComponentDefinitionAttribute), false);
				IFWDomainComponentDefinitionAttribute composerAttribute= attributes[0] as IFWDomainComponentDefinitionAttribute;
				if(composerAttribute!=null)
				{
					Name=composerAttribute.Name;
					m_typDefaultContractType=composerAttribute.DefaultContractType;
				}
				else
				{
					System.Console.WriteLine(GetType()+"::IFWDomainComponentInfos: first attribute is not an IFWDomainComponentDefinitionAttribute");
				}
				// Interface contract
				m_lstContracts=new List<IFWContractInfos>();
				
				// GetInterfaces returns every implemented interface, including inherited ones, in
				// no order .NET guarantees. A contract interface without its own definition
				// attribute gets null from GetInfosForType and is left out.
				foreach(System.Type it in typDomainComponentType.GetInterfaces())
				{
					if(IFWTypeHelper.IsInheritingType(it, typeof(IIFWContract)))
					{
						var refContractInfos=IFWContractInfos.GetInfosForType(it);
						if(refContractInfos!=null)
						{
							m_lstContracts.Add(refContractInfos);
						}
					}
				}

				// The first name wins. If two contracts both declare a property "Size", only the
				// one met first is added, and names already in the lists are never replaced.
				// Events and methods follow the same rule, so overloaded methods sharing a name
				// end up as one entry.
				foreach(var it in Contracts)
				{
					foreach(var prop in it.ListTypeProperties())
					{
						if(GetTypePropertyByName(prop.Name, false)==null)
						{
							m_lstTypePropertyInfos.Add(prop);
						}
					}
					foreach(var it2 in it.ListTypeEvents())
					{
						if(GetTypeEventByName(it2.Name, false)==null)
						{
							m_lstTypeEventInfos.Add(it2);
						}
					}
					foreach(var it3 in it.ListTypeMethods())
					{
						if(GetTypeMethodByName(it3.Name, false)==null)
						{
							m_lstTypeMethodInfos.Add(it3);
						}
					}
				}
			}
			else
			{
				throw new Exception ("No attribute for domain component !");
			}
		}
        static public IFWDomainComponentInfos GetInfosForType(System.Type typDomainComponentType)
		{
			if (!s_mapTypeToInfos.ContainsKey(typDomainComponentType))
			{
				try
				{
					var attributes = typDomainComponentType.GetCustomAttributes(typeof(IFWDomainComponentDefinitionAttribute), false);
					// Maybe not an IFWClass
					var pAttr = attributes.FirstOrDefault() as IFWDomainComponentDefinitionAttribute;
					if (pAttr != null)
					{
						s_mapTypeToInfos[typDomainComponentType] = new IFWDomainComponentInfos(typDomainComponentType);
					}
					else
					{
						// Not an IFWClass here, it seems
						return null;
					}
				}
				catch (Exception) 
				{
					return null;
				}
			}
			return s_mapTypeToInfos[typDomainComponentType];
		}
    }
}
