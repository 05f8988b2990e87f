/*
 * Finds and creates plug-in objects in two separate ways. The MEF way keeps an aggregate catalog,
 * seeded with the constructing caller's assembly, and adds or removes directory catalogs in it by
 * path; the container built over that catalog then answers GetInstances and GetMetadataOfType. The
 * dynamic way loads single assembly files by path, hands out integer IDs kept in two maps, and
 * creates instances of types whose export contract matches. The two ways share no state except the
 * services locator used for logging.
 */
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SellaNex.Extensibility.PlugIns
{
    public class IFWPlugInsService : IIFWPlugInsService, IIFWService, IIFWServicesClient
    {
        #region properties

        /// <summary>
        /// Root catalog: LoadAssemblies and UnloadAssemblies add and remove DirectoryCatalog
        /// children here, and LoadedPlugInsPaths and the path lookups scan its Catalogs.
        /// </summary>
        protected AggregateCatalog m_refCatalog;
        /// <summary>
        /// Built over m_refCatalog, so catalogs added or removed later change the exports it
        /// returns without rebuilding the container.
        /// </summary>
        protected CompositionContainer m_refMEFContainer;
        /// <summary>
        /// Read only for logging through IFWLoggerHelper; IFWServicesLocator.Add assigns it when
        /// this service is registered, and Remove sets it back to null.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { protected get; set; }
        public IEnumerable<string> LoadedPlugInsPaths
        {
            // Goes through the catalogs in order, taking every file of each directory catalog and
            // the location of each assembly catalog, including the one added by the constructor;
            // List.Contains makes the de-duplication case-sensitive.
            get
            {
                var arrPlugInsPathsList = new List<string>();
                foreach (var item in m_refCatalog.Catalogs)
                {
                    var directoryCatalog = item as DirectoryCatalog;
                    if (directoryCatalog != null)
                    {
                        foreach (var file in directoryCatalog.LoadedFiles)
                        {
                            if (!arrPlugInsPathsList.Contains(file))
                            {
                                arrPlugInsPathsList.Add(file);
                            }
                        }
                    }

                    var assemblyCatalog = item as AssemblyCatalog;
                    if (assemblyCatalog != null
                        && !arrPlugInsPathsList.Contains(assemblyCatalog.Assembly.Location))
                    {
                        arrPlugInsPathsList.Add(assemblyCatalog.Assembly.Location);
                    }
                }

                return arrPlugInsPathsList;
            }
        }
        #endregion

        #region attributes

        /// <summary>
        /// Next ID handed out by LoadDynamicAssembly; it starts at 0 and only grows, so the ID of
        /// an unloaded assembly is never reused.
        /// </summary>
        protected int m_nNextAssemblyId;
        /// <summary>
        /// Maps the normalized lower-case path key built in LoadDynamicAssembly to its ID, so a
        /// repeated load returns the existing ID.
        /// </summary>
        protected Dictionary<string, int> m_mapAssemblyNamesToID = new Dictionary<string, int>();
        /// <summary>
        /// Maps an ID to its loaded assembly; an ID works for GetDynamicAssemblyInstances only
        /// while it has an entry here.
        /// </summary>
        protected Dictionary<int, Assembly> m_mapAssemblyIDsToAssembly = new Dictionary<int, Assembly>();
        #endregion

        #region constructors

        public IFWPlugInsService(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;

            m_refCatalog = new AggregateCatalog();
            // Assembly.GetCallingAssembly gives the assembly whose code called this constructor,
            // so its exported parts are available before any directory is loaded.
            m_refCatalog.Catalogs.Add(new AssemblyCatalog(Assembly.GetCallingAssembly()));
            m_refMEFContainer = new CompositionContainer(m_refCatalog);

            m_mapAssemblyNamesToID = new Dictionary<string, int>();
            m_mapAssemblyIDsToAssembly = new Dictionary<int, Assembly>();
        }
        #endregion

        #region methods

        /// <summary>
        /// Compares the URI's local path with each directory catalog's FullPath, ignoring case; the
        /// filter is not checked, so any catalog for the directory counts.
        /// </summary>
        protected bool ExitsDirectoryCatalog(Uri refDirectoryUri)
        {
            foreach (var catalog in m_refCatalog.Catalogs)
            {
                var directoryCatalog = catalog as DirectoryCatalog;
                if (directoryCatalog != null && refDirectoryUri.LocalPath.ToLowerInvariant() == directoryCatalog.FullPath.ToLowerInvariant() )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns every directory catalog for the path, which is several when LoadAssemblies ran
        /// with several filters, so that UnloadAssemblies can remove them all.
        /// </summary>
        protected List<DirectoryCatalog> GetDirectoryCatalog(Uri refDirectoryUri)
        {
            return m_refCatalog.Catalogs.OfType<DirectoryCatalog>().Where(catalog => catalog.FullPath.ToLowerInvariant() == refDirectoryUri.LocalPath.ToLowerInvariant()).ToList();
        }

        public void LoadAssemblies(string strDirectoryPath, string[] filters)
        {
            // A relative path is made absolute by prefixing the current directory and a backslash;
            // for example, "plugins" with current directory C:\app becomes C:\app\plugins.
            Uri pluginUri = new Uri(strDirectoryPath, UriKind.RelativeOrAbsolute);
            if (!pluginUri.IsAbsoluteUri)
            {
                pluginUri = new Uri(Environment.CurrentDirectory + @"\" + pluginUri.OriginalString);
            }

            // Nothing happens and nothing is logged when the directory is missing or already has a
            // catalog, even one added with other filters.
            if (Directory.Exists(pluginUri.OriginalString)
                && !ExitsDirectoryCatalog(pluginUri))
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, string.Format("Start loading assemblies from '{0}", pluginUri.OriginalString), IFWLogPriority.Medium);

                DirectoryCatalog directoryCatalog;
                // Null or empty filters give one catalog with DirectoryCatalog's default *.dll
                // pattern; otherwise there is one catalog per filter pattern.
                if (filters == null || filters.Length == 0)
                {
                    directoryCatalog = new DirectoryCatalog(pluginUri.LocalPath);
                    try
                    {
                        // Adding to the aggregate notifies the container, so composition errors
                        // can surface here; they are logged and rethrown.
                        m_refCatalog.Catalogs.Add(directoryCatalog);
                    }
                    catch (ReflectionTypeLoadException refException)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, string.Format("Exception while loading assemblies from directory '{0}", pluginUri.OriginalString), refException, IFWLogPriority.Medium);
                        // Each loader exception is logged on its own, because the outer exception
                        // alone does not say which types failed to load.
                        foreach (var loaderException in refException.LoaderExceptions)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, string.Format("LoaderException while loading assemblies from directory '{0}", pluginUri.OriginalString), loaderException, IFWLogPriority.Medium);
                        }
                        throw;
                    }
                    catch (Exception refException)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, string.Format("Exception while loading assemblies from directory '{0}", pluginUri.OriginalString), refException, IFWLogPriority.Medium);
                        throw;
                    }
                }
                else
                {
                    foreach (var strFilter in filters)
                    {
                        // If adding the catalog for a later filter throws, the catalogs from
                        // earlier filters stay in the aggregate.
                        directoryCatalog = new DirectoryCatalog(pluginUri.LocalPath, strFilter);
                        try
                        {
                            m_refCatalog.Catalogs.Add(directoryCatalog);
                        }
                        catch (ReflectionTypeLoadException refException)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, string.Format("Exception while loading assemblies from directory '{0}", pluginUri.OriginalString), refException, IFWLogPriority.Medium);
                            foreach (var loaderException in refException.LoaderExceptions)
                            {
                                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, string.Format("LoaderException while loading assemblies from directory '{0}", pluginUri.OriginalString), loaderException, IFWLogPriority.Medium);
                            }
                            throw;
                        }
                        catch (Exception refException)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, string.Format("Exception while loading assemblies from directory '{0}", pluginUri.OriginalString), refException, IFWLogPriority.Medium);
                            throw;
                        }
                    }
                }
                // Logs the path as it was passed in, not the resolved absolute one.
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Assemblies loaded from the directory '" + strDirectoryPath + "'", IFWLogPriority.Low);
            }
        }

        public void UnloadAssemblies(string strDirectoryPath)
        {
            Uri pluginUri = new Uri(strDirectoryPath, UriKind.RelativeOrAbsolute);
            if (!pluginUri.IsAbsoluteUri)
            {
                pluginUri = new Uri(Environment.CurrentDirectory + @"\" + pluginUri.OriginalString);
            }
            var arrDirectoryCatalog = GetDirectoryCatalog(pluginUri);

            foreach (var item in arrDirectoryCatalog)
            {
                if (item != null)
                {
                    try
                    {
                        // Removal only detaches the catalog, so the container stops offering its
                        // parts; nothing here unloads the assemblies from the process.
                        m_refCatalog.Catalogs.Remove(item);
                    }
                    catch (Exception refException)
                    {
                        // A failed removal is logged as a warning and the loop goes on to the next
                        // catalog.
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, string.Format("Exception while unloading assemblies from directory '{0}: {1}", pluginUri.OriginalString, refException.Message), IFWLogPriority.Medium);
                    }
                    IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Assemblies unloaded from the directory '" + strDirectoryPath + "'", IFWLogPriority.Low);
                }
            }
        }

        /// <summary>
        /// MEF's exported values serve only to find concrete types. Each distinct type that passes
        /// refEvaluator is created again through Activator, so the returned objects are not
        /// composed by the container. Example: exports of types A, A and B with no evaluator give
        /// one new A and one new B.
        /// </summary>
        public IEnumerable<T> GetInstances<T>(Predicate<Type> refEvaluator = null)
        {
            List<T> arrObjectInstances = new List<T>(m_refMEFContainer.GetExportedValues<T>());
            var listExportedTypes = new List<Type>();
            var ret = new List<T>();
            foreach (var item in new List<T>(arrObjectInstances))
            {
                Type type = item.GetType();
                if (refEvaluator == null || refEvaluator(type)) // Evaluator allowing to filter
                {
                    if (!listExportedTypes.Contains(type))
                    {
                        // Needs a public parameterless constructor; any exception from creating
                        // the object is not caught here.
                        var newInstance = (T)Activator.CreateInstance(type);
                        ret.Add(newInstance);
                    }
                    // To remove duplicate instances retourned by m_refMEFContainer.GetExportedValues<T>, we check on which exported type from this instance has been retourned
                    // If this type has already been retourned, we don't instantiate it once again.
                    listExportedTypes.Add(type);
                }
            }

            return ret;
        }


        /// <summary>
        /// T is the metadata view and U the contract type; an empty contract name makes MEF use U's
        /// default contract name. Reading Metadata does not create the parts.
        /// </summary>
        public IEnumerable<T> GetMetadataOfType<T, U>()
        {
            List<T> arrList = new List<T>();
            var exports = m_refMEFContainer.GetExports(typeof(U), typeof(T), "");

            foreach (var item in exports)
            {
                var metadataItem = (T)item.Metadata;
                arrList.Add(metadataItem);
            }
            return arrList;
        }

        public int LoadDynamicAssembly(string strAssemblyName)
        {
            // The key is lower-cased and rebuilt from its directory and file name joined by a
            // backslash; for example, Plugins/Foo.DLL becomes plugins\foo.dll, and a bare file
            // name gets a leading backslash.
            string strAssemblyNameLowCap = strAssemblyName.ToLower();
            strAssemblyNameLowCap = Path.GetDirectoryName(strAssemblyNameLowCap) + "\\" + Path.GetFileName(strAssemblyNameLowCap);
            int nAssemblyID;
            // A known key returns its ID at once, without checking the file again.
            if (!m_mapAssemblyNamesToID.ContainsKey(strAssemblyNameLowCap))
            {
                // The file check and LoadFrom use the name as given, not the normalized key.
                if (File.Exists(strAssemblyName))
                {
                    Assembly refAssembly = null;
                    try
                    {
                        refAssembly = Assembly.LoadFrom(strAssemblyName);
                    }
                    catch (Exception refException)
                    {
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Cannot load assembly " + strAssemblyName + " : " + refException.Message, IFWLogPriority.High);
                        refAssembly = null;
                    }
                    if (refAssembly != null)
                    {
                        nAssemblyID = m_nNextAssemblyId++;
                        m_mapAssemblyNamesToID[strAssemblyNameLowCap] = nAssemblyID;
                        m_mapAssemblyIDsToAssembly[nAssemblyID] = refAssembly;
                        return nAssemblyID;
                    }
                    // -1 means failure, both for a load error here and for a missing file below,
                    // so callers must test for it before using the ID.
                    return -1;
                }
                return -1;
            }
            return m_mapAssemblyNamesToID[strAssemblyNameLowCap];
        }

        public bool UnloadDynamicAssembly(int nAssemblyID)
        {
            // Drops only the two map entries; the assembly stays loaded, and loading the same name
            // again yields a new ID.
            if (m_mapAssemblyIDsToAssembly.ContainsKey(nAssemblyID))
            {
                // The reverse lookup by value is a linear scan of the name map.
                string assemblyName = (from item in m_mapAssemblyNamesToID where item.Value == nAssemblyID select item.Key).FirstOrDefault();
                if (assemblyName != null)
                {
                    m_mapAssemblyNamesToID.Remove(assemblyName);
                }
                m_mapAssemblyIDsToAssembly.Remove(nAssemblyID);
                return true;
            }
            return false;
        }

        public IEnumerable<T> GetDynamicAssemblyInstances<T>(int nAssemblyID) where T : class
        {
            // Returns null for an unknown ID, but an empty list when no type matches.
            if (m_mapAssemblyIDsToAssembly.ContainsKey(nAssemblyID))
            {
                List<T> arrList = new List<T>();
                Assembly refAssembly = m_mapAssemblyIDsToAssembly[nAssemblyID];
                // GetTypes can throw ReflectionTypeLoadException, and that is not caught here.
                var arrTypeList = refAssembly.GetTypes();
                foreach (var refType in arrTypeList)
                {
                    var attribList = refType.GetCustomAttributes(typeof(ExportAttribute), false);
                    if (attribList != null && attribList.Length > 0)
                    {
                        // Only the first ExportAttribute on a type is checked, and its
                        // ContractType must equal T exactly; an Export without a contract type has
                        // a null ContractType and never matches.
                        ExportAttribute refAttrib = attribList.First() as ExportAttribute;
                        if (refAttrib.ContractType == typeof(T))
                        {
                            try
                            {
                                // Uses the parameterless constructor; a type that fails is logged
                                // and skipped, and the remaining types are still created.
                                arrList.Add(Activator.CreateInstance(refType) as T);
                            }
                            catch (Exception refException)
                            {
                                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Cannot create an instance of type " + typeof(T) + " : " + refException.Message, IFWLogPriority.High);
                            }

                        }
                    }
                }
                return arrList;
            }
            return null;
        }
        #endregion
    }
}
