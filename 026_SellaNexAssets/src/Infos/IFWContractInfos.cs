/*
 * Wraps contract types marked with IFWContractDefinitionAttribute, on top of the IFWClassInfos
 * description the base constructor builds from the type. GetInfosForType serves cached instances
 * from s_mapTypeToInfos and creates a missing one only when the attribute is present.
 * IFWDomainComponentInfos calls it for each contract interface it finds. Null comes back for types
 * without the attribute or when construction throws, and such results are not cached.
 */
using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Attributes;
using System.Reflection;
using SellaNex.SystemCore.Reflection;
using System.Linq;

namespace SellaNex.Assets.Infos
{
    [IFWViewModelInterface(Description = "IFWContractInfos", Version = 1.0)]
    public class IFWContractInfos : IFWClassInfos
    {
        internal static Dictionary<System.Type, IFWContractInfos> s_mapTypeToInfos = new Dictionary<System.Type, IFWContractInfos>();

        #region Constructors

        public IFWContractInfos(System.Type typContract) 
			: base(typContract)
		{
			if (typContract.GetCustomAttributes(typeof(IFWContractDefinitionAttribute), false).Length > 0)
			{
                var attribute = typContract.GetCustomAttributes(typeof(IFWContractDefinitionAttribute), false)[0];
				IFWContractDefinitionAttribute contractAttribute = attribute as IFWContractDefinitionAttribute;
				if(contractAttribute != null)
				{
					// Name is the only value read from the attribute. The constructor throws when
					// the attribute is missing, and GetInfosForType catches that.
					Name = contractAttribute.Name;
				}
			}
			else
			{
				throw new Exception ("No attribute for contract !");
			}
		}
		#endregion // Constructors

		#region static public methods
		static public IFWContractInfos GetInfosForType(System.Type typContractType)
		{
			if (!s_mapTypeToInfos.ContainsKey(typContractType))
			{
				try
				{
					var attributes = typContractType.GetCustomAttributes(typeof(IFWContractDefinitionAttribute), false);
					// Maybe not an IFWClass
					var pAttr = attributes.FirstOrDefault() as IFWContractDefinitionAttribute;
					if (pAttr != null)
					{
						s_mapTypeToInfos[typContractType] = new IFWContractInfos(typContractType);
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
			return s_mapTypeToInfos[typContractType];
		}
		#endregion // static public methods

    }
}
