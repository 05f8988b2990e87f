/*
 * Builds view metadata for screen view types from their ScreenViewDefinitionAttribute and caches
 * it. GetInfosForType creates at most one instance per type and stores it in a static dictionary.
 * The constructor copies the attribute's name, its priority and its renderer list, which is split
 * on semicolons.
 */
using System.Linq;
using SellaNex.Assets;
using SellaNex.Assets.Infos;
using SellaNex.Presentation.Attributes;
using System;
using System.Collections.Generic;

namespace SellaNex.Presentation.Infos
{
    public class ScreenViewInfos : IFWViewInfos
    {
        #region Fields
        /// <summary>
        /// Keyed by view type; GetInfosForType adds entries, and nothing in this class removes
        /// them.
        /// </summary>
        internal static Dictionary<Type, ScreenViewInfos> s_mapTypeToInfos = new Dictionary<Type, ScreenViewInfos>();
        #endregion

        #region constructor
        public ScreenViewInfos(Type typViewType):
            base(typViewType)
        {
            // Get screen view definition attribute
            if (typViewType.GetCustomAttributes(typeof(ScreenViewDefinitionAttribute), false).Length > 0)
            {
                // Only an attribute declared directly on the type is read, because inherit is
                // false. A Renderer of "A;B" becomes the array ["A", "B"].
                var attribute = typViewType.GetCustomAttributes(typeof(ScreenViewDefinitionAttribute), false)[0] as ScreenViewDefinitionAttribute;
                if (attribute != null)
                {
                    Name = attribute.Name;
                    Renderer = attribute.Renderer.Split(';');
                    Priority = attribute.Priority;
                }
                else
                    throw new Exception("Undefined attribute for Screen view !");
            }
            else
                throw new Exception("No attribute for Screen view !");
        }
        #endregion

        #region properties
        #endregion

        #region methods
        public static ScreenViewInfos GetInfosForType(Type typScreenViewType)
        {
            if (!s_mapTypeToInfos.ContainsKey(typScreenViewType))
            {
                // The attribute is checked here as well, so a type without one throws this
                // message, which names the type, before the constructor runs. Later calls for the
                // same type return the cached instance without reading attributes again.
                ScreenViewDefinitionAttribute attribute = (ScreenViewDefinitionAttribute)typScreenViewType.GetCustomAttributes(typeof(ScreenViewDefinitionAttribute), false).FirstOrDefault();
                if (attribute != null)
                {
                    s_mapTypeToInfos[typScreenViewType] = new ScreenViewInfos(typScreenViewType);
                }
                else
                    throw new Exception("No Screen View attribute defined for type " + typScreenViewType.ToString() + " !");
            }

            return s_mapTypeToInfos[typScreenViewType];
        }
        #endregion
    }
}
