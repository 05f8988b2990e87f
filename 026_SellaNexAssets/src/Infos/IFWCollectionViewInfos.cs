/*
 * Describes a collection view type from its IFWCollectionViewDefinitionAttribute and keeps one
 * description per type in a cache. The base constructors first collect the type's marked
 * properties, events, methods and gestures. This constructor then overwrites Name,
 * ContainerFamilyType, Priority and Renderer with the attribute's values. GetInfosForType is the
 * caching entry point, and it turns a missing attribute or a failed construction into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Common;
using SellaNex.Assets.Attributes;

using SellaNex.Assets.Infos;

namespace SellaNex.Assets.Infos
{
    /// <summary>
    /// Base object representing informations about a view that is used in the library
    /// </summary>
    public class IFWCollectionViewInfos : IFWViewInfos
	{
        /// <summary>
        /// Cache shared by all callers of GetInfosForType, keyed by view type; only infos that were
        /// built successfully are stored.
        /// </summary>
        internal static Dictionary<Type, IFWCollectionViewInfos> s_mapTypeToInfos = new Dictionary<Type, IFWCollectionViewInfos>();

        #region Members

		protected Type m_typContainerFamilyType;
		#endregion
        
        #region Properties
        /// <summary>
        /// The type of container on which this view applies
        /// </summary>
        public virtual Type ContainerFamilyType
        {
            get { return m_typContainerFamilyType; }
            protected set { m_typContainerFamilyType = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor using a type
        /// </summary>
        /// <param name="typAssetViewType">The type of the view</param>
        public IFWCollectionViewInfos(Type typAssetViewType)
            : base(typAssetViewType)
		{
			// The attribute is looked up without inheritance, so a subclass of a decorated view
			// needs its own attribute or this constructor throws.
			if (typAssetViewType.GetCustomAttributes(typeof(IFWCollectionViewDefinitionAttribute), false).Length != 0)
			{
                IFWCollectionViewDefinitionAttribute viewDefinitionAttribute = typAssetViewType.GetCustomAttributes(typeof(IFWCollectionViewDefinitionAttribute), false)[0] as IFWCollectionViewDefinitionAttribute;
                if (viewDefinitionAttribute != null)
                {
                    Name = viewDefinitionAttribute.Name;
                    ContainerFamilyType = viewDefinitionAttribute.ContainerFamilyType;
                    Priority = viewDefinitionAttribute.Priority;
                    // One entry per semicolon-separated part, e.g. "WPF 2D;Other" gives two
                    // entries; this replaces the default set in IFWViewInfos.
                    Renderer = viewDefinitionAttribute.Renderer.Split(';');
                }
                else
                {
                    Console.WriteLine(GetType() + "::IFWCollectionViewInfos: IFWCollectionViewDefinitionAttribute is null, " +
                        "thus Name, ContainerFamilyType and Priority can not be set");
                }
			}
			else
			{
				// Callers using GetInfosForType never see this exception, because that method
				// checks for the attribute first and turns exceptions into null.
				throw new Exception("No attribute for collection view !");
			}
		}
        #endregion

        #region Static methods
        /// <summary>
        /// Builds an assets view informations object and stores it
        /// </summary>
        /// <param name="typAssetViewType">Type of the remote asset view</param>
        /// <returns>IFWCollectionViewInfos</returns>
        public static IFWCollectionViewInfos GetInfosForType(Type typAssetViewType)
        {
            // Types that fail are not stored, so they are checked again on every call.
            if (!s_mapTypeToInfos.ContainsKey(typAssetViewType))
            {
                try
                {
                    // Checking first avoids calling the constructor, which throws for types
                    // without the attribute.
                    var refCollectionViewDefinitionAttribute = typAssetViewType.GetCustomAttributes(typeof(IFWCollectionViewDefinitionAttribute), false).FirstOrDefault() as IFWCollectionViewDefinitionAttribute;
                    if (refCollectionViewDefinitionAttribute != null)
                    {
                        s_mapTypeToInfos[typAssetViewType] = new IFWCollectionViewInfos(typAssetViewType);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch(System.Exception)
                {
                    return null;
                }
            }
            return s_mapTypeToInfos[typAssetViewType];
        }
        #endregion
	}
}
