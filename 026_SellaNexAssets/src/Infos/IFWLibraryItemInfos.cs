using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SellaNex.Assets.Common;
using SellaNex.Assets.Attributes;

using SellaNex.Dynamic;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Infos
{
    /// <summary>
    /// Base object representing informations about a class that is used in the library
    /// </summary>
    public abstract class IFWLibraryItemInfos : IFWClassInfos
    {
        /// <summary>
        /// Metadata key under which a property records the container family type taken from
        /// IFWContainerVariationPropertyDefinitionAttribute.
        /// </summary>
        public static string PropertyContainerFamilyType = "PropertyContainerFamilyType";

        public bool IsDynamic { get; protected set; }

        #region Constructors
        /// <summary>
        /// Constructor using a type
        /// </summary>
        /// <param name="typType">The type of the class</param>
        public IFWLibraryItemInfos(System.Type typType)
            : base(typType)
        {
            // Decided from the type alone; the per-item methods below test the instance again
            // before reading its dynamic members.
            IsDynamic = typType.IsInheritingType(typeof(IIFWDynamicType));

            var containerVariations = typType.GetCustomAttributes(typeof(IFWContainerVariationPropertyDefinitionAttribute), true);
            foreach (var containerVariation in containerVariations)
            {
                var refAttribute = containerVariation as IFWContainerVariationPropertyDefinitionAttribute;
                if (refAttribute != null)
                {
                    // Runs after the base constructor, so only properties already kept as exposed
                    // can receive the family type; a name with no match, or one differing only in
                    // case, is ignored.
                    var refPropertyInfo = GetTypePropertyByName(refAttribute.PropertyName);
                    if (refPropertyInfo != null)
                    {
                        refPropertyInfo.RegisterMetadata(PropertyContainerFamilyType, refAttribute.ContainerFamilyType);
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Lists all properties for a given library item
        /// </summary>
        /// <param name="refLibraryItem">a library item</param>
        /// <returns>a list of IFWPropertyInfo</returns>
        public List<IFWPropertyInfo> ListProperties(IFWAbstractLibraryItem refLibraryItem)
        {
            // The item must be described by this very infos object; any other item throws
            // InvalidOperationException, and a null item throws NullReferenceException here.
            if (refLibraryItem.Infos == this)
            {
                if (refLibraryItem is IIFWDynamicType)
                {
                    // Dynamic items get a new list with the static properties first and the item's
                    // own dynamic properties after, so edits to it do not reach the stored list.
                    return m_lstTypePropertyInfos.Concat((refLibraryItem as IIFWDynamicType).DynamicProperties).ToList();
                }
                else
                {
                    // Items that are not dynamic get the stored list itself, so changes to it
                    // affect every item of this type.
                    return m_lstTypePropertyInfos;
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Lists all events for a given library item
        /// </summary>
        /// <param name="refLibraryItem">a library item</param>
        /// <returns>a list of IFWEventInfo</returns>
        public List<IFWEventInfo> ListEvents(IFWAbstractLibraryItem refLibraryItem)
        {
            if (refLibraryItem.Infos == this)
            {
                if (refLibraryItem is IIFWDynamicType)
                {
                    // Same rule as for properties: static events first, then the item's dynamic
                    // events, in a new list.
                    return m_lstTypeEventInfos.Concat((refLibraryItem as IIFWDynamicType).DynamicEvents).ToList(); ;
                }
                else
                {
                    return m_lstTypeEventInfos;
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// ListMethods for a given library item
        /// </summary>
        /// <param name="refLibraryItem">a library item</param>
        /// <returns>a list of IFWMethodInfo</returns>
        public List<IFWMethodInfo> ListMethods(IFWAbstractLibraryItem refLibraryItem)
        {
            if (refLibraryItem.Infos == this)
            {
                if (refLibraryItem is IIFWDynamicType)
                {
                    // Same rule as for properties: static methods first, then the item's dynamic
                    // methods, in a new list.
                    return m_lstTypeMethodInfos.Concat((refLibraryItem as IIFWDynamicType).DynamicMethods).ToList(); ;
                }
                else
                {
                    return m_lstTypeMethodInfos;
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Returns a property info for the library item by its property info name or null if not found
        /// </summary>
        /// <param name="refLibraryItem">a library item</param>
        /// <param name="strName">the property info name</param>
        /// <param name="bCaseInsensitiveMatching">whether name match must be case insensitive</param>
        /// <returns>the IFWPropertyInfo matching the name</returns>
        public IFWPropertyInfo GetPropertyByName(IFWAbstractLibraryItem refLibraryItem, string strName, bool bCaseInsensitiveMatching = false)
        {
            if (refLibraryItem.Infos == this)
            {
                StringComparison eComparisonType = bCaseInsensitiveMatching ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                // Static members are searched first, so a dynamic property with the same name as a
                // static one is never returned.
                var refValue = m_lstTypePropertyInfos.Where(item => IsItemName(item, strName, eComparisonType)).FirstOrDefault();
                // The null test on the item can never fail here, because reading Infos above
                // already needs a non-null item.
                if (refValue == null && refLibraryItem != null && refLibraryItem is IIFWDynamicType)
                {
                    var refList = (refLibraryItem as IIFWDynamicType).DynamicProperties;
                    // The dynamic list is searched in its own order, and the first match wins.
                    refValue = refList.Where(item => IsItemName(item, strName, eComparisonType)).Select((item) => { return item as IFWPropertyInfo; }).FirstOrDefault();
                }

                return refValue;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Returns a event info for the library item by its event info name or null if not found
        /// </summary>
        /// <param name="refLibraryItem">a library item</param>
        /// <param name="strName">the event info name</param>
        /// <param name="bCaseInsensitiveMatching">whether name match must be case insensitive</param>
        /// <returns>the IFWEventInfo matching the name</returns>
        public IFWEventInfo GetEventByName(IFWAbstractLibraryItem refLibraryItem, string strName, bool bCaseInsensitiveMatching = false)
        {
            if (refLibraryItem.Infos == this)
            {
                StringComparison eComparisonType = bCaseInsensitiveMatching ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                // Same precedence as for properties: a static event hides a dynamic one with the
                // same name.
                var refValue = m_lstTypeEventInfos.Where(item => IsItemName(item, strName, eComparisonType)).FirstOrDefault();
                if (refValue == null && refLibraryItem != null && refLibraryItem is IIFWDynamicType)
                {
                    var refList = (refLibraryItem as IIFWDynamicType).DynamicEvents;
                    refValue = refList.Where(item => IsItemName(item, strName, eComparisonType)).Select((item) => { return item as IFWEventInfo; }).FirstOrDefault();
                }

                return refValue;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Returns a method info for the library item by its method info name or null if not found
        /// </summary>
        /// <param name="refLibraryItem">a library item</param>
        /// <param name="strName">the method info name</param>
        /// <param name="bCaseInsensitiveMatching">whether name match must be case insensitive</param>
        /// <returns>the IFWMethodInfo matching the name</returns>
		public IFWMethodInfo GetMethodByName(IFWAbstractLibraryItem refLibraryItem, string strName, bool bCaseInsensitiveMatching = false)
        {
            if (refLibraryItem.Infos == this)
            {
                StringComparison eComparisonType = bCaseInsensitiveMatching ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                // Same precedence as for properties: a static method hides a dynamic one with the
                // same name.
                var refInfo = m_lstTypeMethodInfos.Where(item => IsItemName(item, strName, eComparisonType)).FirstOrDefault();
                if (refInfo == null && refLibraryItem != null && refLibraryItem is IIFWDynamicType)
                {
                    var refList = (refLibraryItem as IIFWDynamicType).DynamicMethods;
                    refInfo = refList.Where(item => IsItemName(item, strName, eComparisonType)).Select((item) => { return item as IFWMethodInfo; }).FirstOrDefault();
                }

                return refInfo;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }
        #endregion
    }
}
