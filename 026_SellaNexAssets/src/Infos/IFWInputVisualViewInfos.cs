/*
 * Describes one input view class from its attributes: a name, a priority, family and variation
 * types, and the cultures it declares. CanHandleCulture rates how well those cultures fit a
 * requested one. GetInfosForType keeps one instance per view type in a static map and builds it
 * only when the type carries IFWInputVisualViewDefinitionAttribute.
 */
namespace SellaNex.Assets.Infos
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Inputs.Attributes;

    public class IFWInputVisualViewInfos : IFWViewInfos
    {
        protected Type m_typFamily;
        protected Type m_typVariation;
        protected List<IFWInputVisualCultureInfos> m_lstCultures;

        public Type Family
        {
            get { return m_typFamily; }
        }

        public Type Variation
        {
            get { return m_typVariation; }
        }

        public List<IFWInputVisualCultureInfos> Cultures
        {
            get { return m_lstCultures; }
        }
        
        /// <summary>
        /// A type without IFWInputVisualViewDefinitionAttribute makes the constructor throw.
        /// GetInfosForType checks for the attribute first and turns such failures into null.
        /// </summary>
        public IFWInputVisualViewInfos(Type typInputVisualViewType)
            : base(typInputVisualViewType)
        {
            if (typInputVisualViewType.GetCustomAttributes(typeof(IFWInputVisualViewDefinitionAttribute), false).Length > 0)
            {
                IFWInputVisualViewDefinitionAttribute refAttribute = typInputVisualViewType.GetCustomAttributes(
                    typeof(IFWInputVisualViewDefinitionAttribute), false)[0] as IFWInputVisualViewDefinitionAttribute;
            
                if (refAttribute != null)
                {
                    Name = refAttribute.Name;
                    Priority = refAttribute.Priority;
                    m_typFamily = refAttribute.Family;
                    m_typVariation = refAttribute.Variation;

                    // Only culture attributes declared directly on the view type are read, because
                    // inherit is false. Each one becomes an IFWInputVisualCultureInfos, so its
                    // name is split into country and region here.
                    object[] aCultures = typInputVisualViewType.GetCustomAttributes(typeof(IFWInputVisualCultureAttribute), false);
                    m_lstCultures = new List<IFWInputVisualCultureInfos>();

                    if (aCultures != null)
                    {
                        IFWInputVisualCultureAttribute refCultureAttribute;

                        foreach (object refCulture in aCultures)
                        {
                            refCultureAttribute = refCulture as IFWInputVisualCultureAttribute;
                            if (refCultureAttribute != null)
                            {
                                m_lstCultures.Add(new IFWInputVisualCultureInfos()
                                    {
                                        CultureName = refCultureAttribute.CultureName,
                                        Priority = refCultureAttribute.Priority
                                    });
                            }
                        }
                    }
                }
                else Console.WriteLine(GetType() + "::IFWInputVisualViewInfos: IFWInputVisualViewDefinitionAttribute is null, thus Name and Priority can nit be set");
            }
            else throw new Exception("No attribute for Input control view !");
        }

        /// <summary>
        /// Either list or argument null gives Invalid and false, and an empty culture list accepts
        /// any culture with CanHandle and true. Otherwise an exact, case-insensitive name match
        /// returns PerfectMatch at once, and the first entry with the same country and no region
        /// gives KnownCountry with true. With entries "fr" and "fr-FR", a request for "fr-CA"
        /// yields KnownCountry, "fr-FR" yields PerfectMatch even after "fr" was seen, and "de-DE"
        /// yields false with Invalid.
        /// </summary>
        public bool CanHandleCulture(IFWInputVisualCultureInfos refCultureInfos, out IFWInputCultureMatching refIsPerfectMatch)
        {
            refIsPerfectMatch = IFWInputCultureMatching.Invalid;
            if (m_lstCultures != null && refCultureInfos != null)
            {                
                IFWInputVisualCultureInfos refCultureInfosKnownCountry = null;
                if (m_lstCultures.Count == 0)
                {
                    refIsPerfectMatch = IFWInputCultureMatching.CanHandle;

                }
                else foreach (IFWInputVisualCultureInfos info in m_lstCultures)
                {
                    if (info.CultureName.Equals(refCultureInfos.CultureName, StringComparison.OrdinalIgnoreCase))
                    {
                        refIsPerfectMatch = IFWInputCultureMatching.PerfectMatch;
                        return true;
                    }
                    else if (refCultureInfosKnownCountry == null &&
                        info.CultureCountry.Equals(refCultureInfos.CultureCountry, StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(info.CultureRegion))
                    {
                        refCultureInfosKnownCountry = info;
                        refIsPerfectMatch = IFWInputCultureMatching.KnownCountry;
                    }
                    
                }
                if (m_lstCultures.Count == 0 || refCultureInfosKnownCountry != null) return true;
            }
            return false;
        }

        internal static Dictionary<Type, IFWInputVisualViewInfos> s_mapTypeToInfos = new Dictionary<Type, IFWInputVisualViewInfos>();

        public static IFWInputVisualViewInfos GetInfosForType(Type typInputVisualViewType)
        {            
            // A missing attribute or a constructor exception returns null without caching. A type
            // that succeeded once always returns its cached instance.
            if (!s_mapTypeToInfos.ContainsKey(typInputVisualViewType))
            {
                try
                {
                    IFWInputVisualViewDefinitionAttribute refAttribute =
                        typInputVisualViewType
                            .GetCustomAttributes(typeof (IFWInputVisualViewDefinitionAttribute), false)
                            .FirstOrDefault() as IFWInputVisualViewDefinitionAttribute;

                    if (refAttribute != null)
                    {
                        s_mapTypeToInfos[typInputVisualViewType] = new IFWInputVisualViewInfos(
                            typInputVisualViewType
                        );  
                    }
                    else return null;
                }
                catch (Exception) { return null; }
            }

            return s_mapTypeToInfos[typInputVisualViewType];
        }
    }
}
