using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Infos
{
    /// <summary>
    /// Base object representing informations about a class that is used in the library
    /// </summary>
    public abstract class IFWClassInfos : IFWItemInfo
    {
        #region Members
        #region Protected
        protected List<IFWPropertyInfo> m_lstTypePropertyInfos;
        protected List<IFWEventInfo> m_lstTypeEventInfos;
        protected List<IFWMethodInfo> m_lstTypeMethodInfos;                
        #endregion        
        #endregion
     
        #region Properties
        /// <summary>
        /// Gets the wrapped type of the class
        /// </summary>
        public System.Type Type { get; protected set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor using a type
        /// </summary>
        /// <param name="typType">The type of the class</param>
        public IFWClassInfos(System.Type typType)
        {
            this.Type = typType;

            // properties
            m_lstTypePropertyInfos = new List<IFWPropertyInfo>();
            m_lstTypeEventInfos = new List<IFWEventInfo>();
            m_lstTypeMethodInfos = new List<IFWMethodInfo>();

            // Only members marked with the interface attribute are kept; the attribute is searched
            // on inherited declarations too, so an override of a marked base member stays exposed.
            var lstTypeProperties = IFWReflection.ListAllProperties(typType);
            m_lstTypePropertyInfos = lstTypeProperties.Where(item =>
            {
                return item.SystemInfo.GetCustomAttributes(typeof(IFWViewModelInterfacePropertyAttribute), true).Length != 0;
            }).Select(item => 
            {
                // The cast relies on the reflection helper yielding entries that convert to
                // IFWPropertyInfo; a failing conversion aborts the whole constructor.
                return (IFWPropertyInfo)item;
            }).ToList();


            // events
            var lstTypeEvents = IFWReflection.ListAllEvents(typType);
            m_lstTypeEventInfos = lstTypeEvents.Where(item =>
            {
                // An event needs both the attribute and a handler shape of exactly two parameters
                // whose second inherits IFWTreeEventArgs; an attributed event with any other
                // signature is silently left out.
                return item.SystemInfo.GetCustomAttributes(typeof(IFWViewModelInterfaceEventAttribute), true).Length != 0 && IsEventValidForLibraryItem(item);
            }).Select(item =>
            {
                return (IFWEventInfo)item;
            }).ToList();

            // Method
            var lstTypeMethods = IFWReflection.ListAllMethods(typType);
            m_lstTypeMethodInfos = lstTypeMethods.Where(item =>
            {
                return item.SystemInfo.GetCustomAttributes(typeof(IFWViewModelInterfaceMethodAttribute), true).Length != 0;
            }).Select(item =>
            {
                return (IFWMethodInfo)item;
            }).ToList();

            // check if the infos is a composer
            IFWReflection.TryRegisterComposerInfo(this, this.Name, typType);

            // metadata
            var lstObjAttributes = typType.GetCustomAttributes(typeof(IFWViewModelInterfaceMetaDataAttribute), true);
            // Every metadata attribute on the type, inherited ones included, is registered in
            // turn; with two entries of the same name the later call decides what is kept.
            foreach (var objAttribute in lstObjAttributes)
            {
                IFWViewModelInterfaceMetaDataAttribute metaDataAttribute = objAttribute as IFWViewModelInterfaceMetaDataAttribute;
                if (metaDataAttribute != null)
                {
                    RegisterMetadata(metaDataAttribute.Name, metaDataAttribute.Value);
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Lists type properties
        /// </summary>
        /// <returns></returns>
        public List<IFWPropertyInfo> ListTypeProperties()
        {
            // The internal list itself is returned, not a copy, so callers that modify it change
            // what every later lookup sees.
            return m_lstTypePropertyInfos;
        }

        /// <summary>
        /// Lists type events
        /// </summary>
        /// <returns></returns>
        public List<IFWEventInfo> ListTypeEvents()
        {
            return m_lstTypeEventInfos;
        }

        /// <summary>
        /// Lists Type Methods
        /// </summary>
        /// <returns>list of MethodsInfo</returns>
        public List<IFWMethodInfo> ListTypeMethods()
        {
            return m_lstTypeMethodInfos;
        }

        /// <summary>
        /// Returns a property info for the library item by its property info name or null if not found
        /// </summary>
        /// <param name="strName">the property info name</param>
        /// <param name="bCaseInsensitiveMatching">whether name match must be case insensitive</param>
        /// <returns>the IFWPropertyInfo matching the name</returns>
        public IFWPropertyInfo GetTypePropertyByName(string strName, bool bCaseInsensitiveMatching = false)
        {
            StringComparison eComparisonType = bCaseInsensitiveMatching ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            // The first match in list order wins, so if two exposed members share a name only the
            // earlier one can be reached by name.
            return m_lstTypePropertyInfos.Where(item => IsItemName(item, strName, eComparisonType)).FirstOrDefault();
        }

        /// <summary>
        /// Returns a event info for the library item by its event info name or null if not found
        /// </summary>
        /// <param name="strName">the event info name</param>
        /// <param name="bCaseInsensitiveMatching">whether name match must be case insensitive</param>
        /// <returns>the IFWEventInfo matching the name</returns>
        public IFWEventInfo GetTypeEventByName(string strName, bool bCaseInsensitiveMatching = false)
        {
            StringComparison eComparisonType = bCaseInsensitiveMatching ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return m_lstTypeEventInfos.Where(item => IsItemName(item, strName, eComparisonType)).FirstOrDefault();
        }

        /// <summary>
        /// Returns a method info for the library item by its method info name or null if not found
        /// </summary>
        /// <param name="strName">the method info name</param>
        /// <param name="bCaseInsensitiveMatching">whether name match must be case insensitive</param>
        /// <returns>the IFWMethodInfo matching the name</returns>
        public IFWMethodInfo GetTypeMethodByName(string strName, bool bCaseInsensitiveMatching = false)
        {
            StringComparison eComparisonType = bCaseInsensitiveMatching ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return m_lstTypeMethodInfos.Where(item => IsItemName(item, strName, eComparisonType)).FirstOrDefault();
        }
        #endregion
      
        #region Protected Methods
        /// <summary>
        /// Check if an IFWEventInfo is valid for a library item
        /// </summary>
        /// <param name="refEventInfo"></param>
        /// <returns></returns>
        protected bool IsEventValidForLibraryItem(IFWEventInfo refEventInfo)
        {
            // Every delegate type has an Invoke method, so its parameters describe the handler
            // signature.
            var refMethod = refEventInfo.EventHandlerType.GetMethod("Invoke");

            var refParameters = refMethod.GetParameters();
           
            // 2 arguments only
            Type[] arrParamTypes = new Type[refParameters.Length];
            for (int i = 0; i < refParameters.Length; i++)
            {
                arrParamTypes[i] = refParameters[i].ParameterType;
            }

            // The second parameter must be the event arguments, for example (object sender,
            // SomeTreeEventArgs e); a one- or three-parameter handler returns false.
            if (arrParamTypes.Count() == 2 && arrParamTypes[1].IsInheritingType(typeof(IFWTreeEventArgs)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null entry never matches, so lists holding nulls are searched without throwing.
        /// </summary>
        protected static bool IsItemName(IFWItemInfo refItem, string strName, StringComparison eComparisonType)
        {
            bool bResult = false;

            if (refItem != null)
            {
                bResult = string.Equals(refItem.Name, strName, eComparisonType);
            }

            return bResult;
        }
        #endregion
    }
}
