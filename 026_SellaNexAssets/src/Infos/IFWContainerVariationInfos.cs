/*
 * Keeps one IFWContainerVariationInfos per container variation type, keyed by the type in a static
 * map. GetInfosForType creates it from IFWContainerVariationDefinitionAttribute, taking the
 * attribute's Name. The constructor passes the new object to IFWReflection.TryRegisterComposerInfo
 * before it is cached. A type without the attribute, or a failure while building, gives null and
 * leaves the map unchanged.
 */
using SellaNex.Assets.Attributes;
using SellaNex.SystemCore.Reflection;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.Infos
{
    public class IFWContainerVariationInfos : IFWItemInfo
    {
		public System.Type Type { get; protected set; }
        internal static Dictionary<System.Type, IFWContainerVariationInfos> s_mapTypeToInfos = new Dictionary<System.Type, IFWContainerVariationInfos>();

        #region Constructors
        /// <summary>
        /// Can also be called directly with any name and type; such instances still go to
        /// TryRegisterComposerInfo but never enter s_mapTypeToInfos.
        /// </summary>
        public IFWContainerVariationInfos(string strName, System.Type typType)
		{
			// Composer part
			Name = strName;
			Type = typType;
			IFWReflection.TryRegisterComposerInfo(this, Name, typType);
		}
		#endregion // Constructors

		#region static public methods
		static public IFWContainerVariationInfos GetInfosForType(System.Type typContainerVariationType)
		{
			if (!s_mapTypeToInfos.ContainsKey(typContainerVariationType))
			{
				try
				{
					var attributes = typContainerVariationType.GetCustomAttributes(typeof(IFWContainerVariationDefinitionAttribute), false);
					// Maybe not an IFWClass
					var pAttr = attributes.FirstOrDefault() as IFWContainerVariationDefinitionAttribute;
					if (pAttr != null)
					{
						s_mapTypeToInfos[typContainerVariationType] = new IFWContainerVariationInfos(pAttr.Name, typContainerVariationType);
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
			return s_mapTypeToInfos[typContainerVariationType];
		}
		#endregion // static public methods
    }
}
