/*
 * Builds, by reflection, lookup tables that map component names to design-time description objects
 * for a Composer plug-in, then serves those objects by name. A host assigns the services locator
 * and calls InitializePlugInRessources, which scans the concrete plug-in's assembly for types
 * marked with the design-part attributes. Each marked type is either created once and stored under
 * its attribute's name (domains, views, containers, external assets) or remembered as a Type so a
 * fresh converter object can be created on each request. The Get methods only read the tables
 * filled by that scan, so until it has run they all return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System.Reflection;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Helpers;
using System.IO;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Extensibility
{
    /// <summary>
    /// This base class must be inherited by all the add-in that compose the Composer Design Application
    /// </summary>
    public abstract class DesignPartsLibraryPlugIn : IDesignPartsLibraryPlugIn, IIFWPlugIn, IIFWServicesClient
    {
        #region Members
        /// <summary>
        /// Gets the name of the plug-in
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the description of the plug-in
        /// </summary>		
        public abstract string Description { get; }

        /// <summary>
        /// Gets the author of the plug-in
        /// </summary>		
        public abstract string Author { get; }
        #endregion

        #region IIFWServicesClient Implementation
        /// <summary>
        /// Gets the services locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            // The getter is protected, so only this class and derived plug-ins can read the
            // locator, while any caller holding the plug-in can assign it.
            protected get;
            set;
        }
        #endregion

        #region IDesignPartsLibraryPlugIn Implementation
        /// <summary>
        /// Key = Domain component internal class name
        /// </summary>
        protected Dictionary<string, DesignPartDomainDefinitionVM> m_mapDomainComponentNamesToDesignInfos = new Dictionary<string, DesignPartDomainDefinitionVM>();
        /// <summary>
        /// Key = Container component internal class name
        /// </summary>
        protected Dictionary<string, DesignPartContainerDefinitionVM> m_mapCollectionContainerNamesToDesignInfos = new Dictionary<string, DesignPartContainerDefinitionVM>();
        /// <summary>
        /// Key = Asset View component internal class name
        /// </summary>
        protected Dictionary<string, DesignPartAssetViewDefinitionVM> m_mapAssetViewNamesToDesignInfos = new Dictionary<string, DesignPartAssetViewDefinitionVM>();
        /// <summary>
        /// Key = Collection View component internal class name
        /// </summary>
        protected Dictionary<string, DesignPartCollectionViewDefinitionVM> m_mapCollectionViewNamesToDesignInfos = new Dictionary<string, DesignPartCollectionViewDefinitionVM>();
        /// <summary>
        /// Key = Screen View component internal class name
        /// </summary>
        protected Dictionary<string, DesignPartScreenViewDefinitionVM> m_mapScreenViewNamesToDesignInfos = new Dictionary<string, DesignPartScreenViewDefinitionVM>();

        /// <summary>
        /// Key = External Asset internal externalasset name
        /// </summary>
        protected Dictionary<string, DesignPartExternalAssetDefinitionVM> m_mapExternalAssetNamesToDesignInfos = new Dictionary<string, DesignPartExternalAssetDefinitionVM>();

        /// <summary>
        /// Key = Native converter name, Value = Converter type
        /// </summary>
        protected Dictionary<string, Type> m_mapNativeConverterNamesToDefinitionType = new Dictionary<string, Type>();
        /// <summary>
        /// Key = External asset name + converter name, Value = Converter type and converter method name
        /// </summary>
        protected List<Tuple<string, string, Type>> m_lstExternalAssetConverterNamesToDefinitionType = new List<Tuple<string,string, Type>>();

        /// <summary>
        /// Gets the Design infos associated to the requested domain component
        /// </summary>
        /// <param name="strDomainComponentName"></param>
        /// <returns></returns>
        public DesignPartDomainDefinitionVM GetDomainInfos(string strDomainComponentName)
        {
            // Returns the instance created during the scan, so repeated calls with the same name
            // return the same object; an unknown name gives null, and a null name makes the
            // Dictionary throw ArgumentNullException.
            if (m_mapDomainComponentNamesToDesignInfos.ContainsKey(strDomainComponentName))
            {
                return m_mapDomainComponentNamesToDesignInfos[strDomainComponentName];
            }
            return null;
        }

        /// <summary>
        /// Gets the Design infos associated to the requested asset view component
        /// </summary>
        /// <param name="strViewComponentName"></param>
        /// <returns></returns>
        public DesignPartAssetViewDefinitionVM GetAssetViewInfos(string strViewComponentName)
        {
            // Same lookup pattern as GetDomainInfos, keyed by the View value of the asset view
            // attribute.
            if (m_mapAssetViewNamesToDesignInfos.ContainsKey(strViewComponentName))
            {
                return m_mapAssetViewNamesToDesignInfos[strViewComponentName];
            }
            return null;
        }
        /// <summary>
        /// Gets the Design infos associated to the requested Collection View component
        /// </summary>
        /// <param name="strViewComponentName"></param>
        /// <returns></returns>
        public DesignPartCollectionViewDefinitionVM GetCollectionViewInfos(string strViewComponentName)
        {
            // Keyed by the View value of the collection view attribute; unknown names return null.
            if (m_mapCollectionViewNamesToDesignInfos.ContainsKey(strViewComponentName))
            {
                return m_mapCollectionViewNamesToDesignInfos[strViewComponentName];
            }
            return null;
        }
        /// <summary>
        /// Gets the Design infos associated to the requested Screen View component
        /// </summary>
        /// <param name="strViewComponentName"></param>
        /// <returns></returns>
        public DesignPartScreenViewDefinitionVM GetScreenViewInfos(string strViewComponentName)
        {
            // Keyed by the View value of the screen view attribute; unknown names return null.
            if (m_mapScreenViewNamesToDesignInfos.ContainsKey(strViewComponentName))
            {
                return m_mapScreenViewNamesToDesignInfos[strViewComponentName];
            }
            return null;
        }

        /// <summary>
        /// Gets the Design infos associated to the requested Container component
        /// </summary>
        /// <param name="strParentCollectionViewName"></param>
        /// <param name="strContainerComponentName"></param>
        /// <returns></returns>
        public DesignPartContainerDefinitionVM GetContainerInfos(string strParentCollectionViewName, string strContainerComponentName)
        {
            // The key joins both names with a slash, e.g. "Orders" and "Line" give "Orders/Line";
            // since the scan stores the attribute's Container string as is, a lookup only hits
            // when that string was written in this same parent/child form.
            string strContainerComponentNameKey = strParentCollectionViewName + "/" + strContainerComponentName;

            if (m_mapCollectionContainerNamesToDesignInfos.ContainsKey(strContainerComponentNameKey))
            {
                return m_mapCollectionContainerNamesToDesignInfos[strContainerComponentNameKey];
            }
            return null;
        }

        /// <summary>
        /// Gets the Design infos associated to the requested External asset
        /// </summary>
        /// <param name="strExternalAssetComponentName"></param>
        /// <returns></returns>
        public DesignPartExternalAssetDefinitionVM GetExternalAssetInfos(string strExternalAssetComponentName)
        {
            // Keyed by the ExternalAsset value of the external asset attribute; unknown names
            // return null.
            if (m_mapExternalAssetNamesToDesignInfos.ContainsKey(strExternalAssetComponentName))
                return m_mapExternalAssetNamesToDesignInfos[strExternalAssetComponentName];

            return null;
        }

        /// <summary>
        /// Gets the Design info associated to the native method
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public DesignNativeConverterDefinitionVM GetDesignNativeConverterDefinition(string strName, IFWMethodInfo refMethodInfos)
        {
            // Unlike the maps above, this one holds a Type rather than an instance, so every call
            // builds a new converter object bound to the given method infos.
            if (m_mapNativeConverterNamesToDefinitionType.ContainsKey(strName))
            {
                // Activator picks a constructor accepting (locator, name, method infos); the "as"
                // cast yields null instead of throwing if the created object is not a
                // DesignNativeConverterDefinitionVM.
                Type theType = m_mapNativeConverterNamesToDefinitionType[strName];

                // Create instance of just iteam type with only one constructor.
                return Activator.CreateInstance(theType, new object[] { ServicesLocator, strName, refMethodInfos }) as DesignNativeConverterDefinitionVM;
            }
            return null;
        }

        /// <summary>
        /// Gets the Design info associated to the external asset converter method
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public DesignExternalAssetConverterDefinitionVM GetDesignExternalAssetConverterDefinition(ComposerExternalAssetDescriptor refExternalAssetDescriptor, string strName, IFWMethodInfo refMethodInfos)
        {
            // Converters are matched by the descriptor's summary name together with the method
            // name, so a null descriptor or summary throws here before any lookup.
            string strExternalAssetName = refExternalAssetDescriptor.Summary.Name;

            // Linear scan over the list: when several registrations share the same asset and
            // method names, the one added first during the scan is used.
            Tuple<string, string, Type> tupleResult = m_lstExternalAssetConverterNamesToDefinitionType.Where(item => item.Item1 == strExternalAssetName && item.Item2 == strName).FirstOrDefault();
            if (tupleResult != null)
            {
                // The descriptor itself, not just its name, is passed to the converter's
                // constructor, together with the locator, the stored method name and the method
                // infos.
                Type theType = tupleResult.Item3;

                // Create instance of just iteam type with only one constructor.
                return Activator.CreateInstance(theType, new object[] { ServicesLocator, refExternalAssetDescriptor, tupleResult.Item2, refMethodInfos }) as DesignExternalAssetConverterDefinitionVM;
            }
            return null;
        }

        #endregion

        #region IIFWPlugIn Implementation
        /// <summary>
        /// Initializes the resources of the plug-in binaries
        /// </summary>
        /// <param name="refServicesLocator"></param>
        /// <param name="refAssembly"></param>
        public virtual void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            // Set services client locator
            this.ServicesLocator = refServicesLocator;

            //Prepara all plug-in items design infos
            PrepareLibraryItemsInfos();
        }
        /// <summary>
        /// Parse the current assembly and find all DesignInfo and create a map for faster future reading
        /// </summary>
        protected void PrepareLibraryItemsInfos()
        {
            // GetType returns the concrete derived plug-in type, so the scan covers the assembly
            // defining that subclass; the refAssembly passed to InitializePlugInRessources is not
            // used here.
            var refAssembly = this.GetType().Assembly;
            // GetTypes runs before the per-type try block, so a failure while listing the
            // assembly's types reaches the caller instead of being logged.
            Type[] arrTypes = refAssembly.GetTypes();

            // Clearing these six maps lets a second call rebuild them from scratch rather than
            // reporting every entry as a duplicate.
            m_mapDomainComponentNamesToDesignInfos.Clear();
            m_mapCollectionContainerNamesToDesignInfos.Clear();
            m_mapAssetViewNamesToDesignInfos.Clear();
            m_mapCollectionViewNamesToDesignInfos.Clear();
            m_mapScreenViewNamesToDesignInfos.Clear();
            m_mapExternalAssetNamesToDesignInfos.Clear();
            // Every type is tested against all eight attributes independently, so one type
            // carrying several of them is registered in several tables, with a separate instance
            // created for each.
            foreach (Type itemType in arrTypes)
            {
                // The try wraps one type at a time, so a failure on one type is handled without
                // stopping the scan of the types after it.
                try
                {
                    // The false argument ignores inherited attributes, so a type deriving from a
                    // marked base class is not registered unless it carries the attribute itself.
                    if (itemType.GetCustomAttributes(typeof(DesignPartDomainDefinitionAttribute), false).Count() != 0)
                    {
                        DesignPartDomainDefinitionAttribute ddiAttribut = (DesignPartDomainDefinitionAttribute)itemType.GetCustomAttributes(typeof(DesignPartDomainDefinitionAttribute), false).FirstOrDefault();
                        string strDomainComponentName = ddiAttribut.Domain;

                        if (!m_mapDomainComponentNamesToDesignInfos.ContainsKey(strDomainComponentName))
                        {
                            // The type needs a constructor taking the locator alone, which is why
                            // ServicesLocator must already be set; if the object is not a
                            // DesignPartDomainDefinitionVM the cast stores null, the name still
                            // counts as taken, and later lookups return null.
                            m_mapDomainComponentNamesToDesignInfos[strDomainComponentName] = Activator.CreateInstance(itemType, new object[] { ServicesLocator }) as DesignPartDomainDefinitionVM;
                        }
                        else
                        {
                            // The first type registered under a name is kept; each later type
                            // claiming the same name is skipped and only logged, and the message
                            // names the skipped type.
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "A design info is already associated to type " + itemType.ToString(), IFWLogPriority.High);
                        }
                    }

                    // Asset views follow the same create-once, first-wins rule as domains, keyed
                    // by the attribute's View value.
                    if (itemType.GetCustomAttributes(typeof(DesignPartAssetViewDefinitionAttribute), false).Count() != 0)
                    {
                        DesignPartAssetViewDefinitionAttribute ddiAttribut = (DesignPartAssetViewDefinitionAttribute)itemType.GetCustomAttributes(typeof(DesignPartAssetViewDefinitionAttribute), false).FirstOrDefault();
                        string strViewName = ddiAttribut.View;

                        if (!m_mapAssetViewNamesToDesignInfos.ContainsKey(strViewName))
                        {
                            m_mapAssetViewNamesToDesignInfos[strViewName] = Activator.CreateInstance(itemType, new object[] { ServicesLocator }) as DesignPartAssetViewDefinitionVM;
                        }
                        else
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "A design info is already associated to type " + itemType.ToString(), IFWLogPriority.High);
                        }
                    }

                    // Collection views use the same rule, in a table of their own, so one View
                    // name may appear here and in the other view tables at once.
                    if (itemType.GetCustomAttributes(typeof(DesignPartCollectionViewDefinitionAttribute), false).Count() != 0)
                    {
                        DesignPartCollectionViewDefinitionAttribute ddiAttribut = (DesignPartCollectionViewDefinitionAttribute)itemType.GetCustomAttributes(typeof(DesignPartCollectionViewDefinitionAttribute), false).FirstOrDefault();
                        string strViewName = ddiAttribut.View;

                        if (!m_mapCollectionViewNamesToDesignInfos.ContainsKey(strViewName))
                        {
                            m_mapCollectionViewNamesToDesignInfos[strViewName] = Activator.CreateInstance(itemType, new object[] { ServicesLocator }) as DesignPartCollectionViewDefinitionVM;
                        }
                        else
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "A design info is already associated to type " + itemType.ToString(), IFWLogPriority.High);
                        }
                    }

                    // Screen views use the same create-once, first-wins rule, keyed by the View
                    // value.
                    if (itemType.GetCustomAttributes(typeof(DesignPartScreenViewDefinitionAttribute), false).Count() != 0)
                    {
                        DesignPartScreenViewDefinitionAttribute ddiAttribut = (DesignPartScreenViewDefinitionAttribute)itemType.GetCustomAttributes(typeof(DesignPartScreenViewDefinitionAttribute), false).FirstOrDefault();
                        string strViewName = ddiAttribut.View;

                        if (!m_mapScreenViewNamesToDesignInfos.ContainsKey(strViewName))
                        {
                            m_mapScreenViewNamesToDesignInfos[strViewName] = Activator.CreateInstance(itemType, new object[] { ServicesLocator }) as DesignPartScreenViewDefinitionVM;
                        }
                        else
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "A design info is already associated to type " + itemType.ToString(), IFWLogPriority.High);
                        }
                    }

                    // Container
                    if (itemType.GetCustomAttributes(typeof(DesignPartContainerDefinitionAttribute), false).Count() != 0)
                    {
                        DesignPartContainerDefinitionAttribute ddiAttribut = (DesignPartContainerDefinitionAttribute)itemType.GetCustomAttributes(typeof(DesignPartContainerDefinitionAttribute), false).FirstOrDefault();
                        // The Container value is stored without any change, so it must already
                        // contain the "parent/child" form that GetContainerInfos builds.
                        string strContainerComponentName = ddiAttribut.Container;

                        if (!m_mapCollectionContainerNamesToDesignInfos.ContainsKey(strContainerComponentName))
                        {
                            m_mapCollectionContainerNamesToDesignInfos[strContainerComponentName] = Activator.CreateInstance(itemType, new object[] { ServicesLocator }) as DesignPartContainerDefinitionVM;
                        }
                        else
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "A design info is already associated to type " + itemType.ToString(), IFWLogPriority.High);
                        }
                    }

                    // External Assets
                    if (itemType.GetCustomAttributes(typeof(DesignPartExternalAssetDefinitionAttribute), false).Count() != 0)
                    {
                        DesignPartExternalAssetDefinitionAttribute attrExternalAsset = (DesignPartExternalAssetDefinitionAttribute)itemType.GetCustomAttributes(typeof(DesignPartExternalAssetDefinitionAttribute), false).FirstOrDefault();
                        // External asset definitions are keyed by the attribute's ExternalAsset
                        // value, under the same first-wins rule as the other tables.
                        string strExternalAssetName = attrExternalAsset.ExternalAsset;

                        if (!m_mapExternalAssetNamesToDesignInfos.ContainsKey(strExternalAssetName))
                        {
                            m_mapExternalAssetNamesToDesignInfos[strExternalAssetName] = Activator.CreateInstance(itemType, new object[] { ServicesLocator }) as DesignPartExternalAssetDefinitionVM;
                        }
                        else
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "A design info is already associated to type " + itemType.ToString(), IFWLogPriority.High);
                        }
                    }
                    // Converters
                    if (itemType.GetCustomAttributes(typeof(DesignNativeConverterDefinitionAttribute), false).Count() != 0)
                    {
                        DesignNativeConverterDefinitionAttribute attrNativeConverter = (DesignNativeConverterDefinitionAttribute)itemType.GetCustomAttributes(typeof(DesignNativeConverterDefinitionAttribute), false).FirstOrDefault();
                        // Only the Type is stored, and the indexer assignment overwrites any
                        // earlier entry, so for a repeated method name the type scanned last wins
                        // without anything being logged.
                        m_mapNativeConverterNamesToDefinitionType[attrNativeConverter.MethodName] = itemType;
                    }
                    if (itemType.GetCustomAttributes(typeof(DesignExternalAssetConverterDefinitionAttribute), false).Count() != 0)
                    {
                        DesignExternalAssetConverterDefinitionAttribute attrExternalAssetConverter = (DesignExternalAssetConverterDefinitionAttribute)itemType.GetCustomAttributes(typeof(DesignExternalAssetConverterDefinitionAttribute), false).FirstOrDefault();
                        // Entries are appended, so repeated asset and method name pairs all stay
                        // in the list, and lookups resolve to the earliest one added.
                        m_lstExternalAssetConverterNamesToDefinitionType.Add(new Tuple<string, string, Type>(attrExternalAssetConverter.ExternalAssetName, attrExternalAssetConverter.MethodName, itemType));
                    }
                }
                catch (FileNotFoundException)
                {
                    // Only FileNotFoundException is caught here; any other exception stops the
                    // scan and reaches the caller. When one is caught, the scan moves on to the
                    // next type, and anything this type had already registered in earlier tables
                    // stays in place.
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "File not found (dependency ?) when parsing plug-in " + refAssembly.FullName, IFWLogPriority.High);
                }
            }
        }
        #endregion
    }
}
