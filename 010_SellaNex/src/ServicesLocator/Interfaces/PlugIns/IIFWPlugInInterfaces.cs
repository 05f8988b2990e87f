using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel.Attributes;
namespace SellaNex.ServicesLocator.Interfaces.PlugIns
{
    /// <summary>
    /// Define if a PlugIn has a UI.
    /// Is implemented by View or Controller.
    /// </summary>
    public interface IIFWPlugIn : IIFWServicesClient
    {
        #region Properties
        /// <summary>
        /// The Name of the PlugIn.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// The Description of the PlugIn.
        /// </summary>
        string Description { get; }
        /// <summary>
        /// The Author of the PlugIn.
        /// </summary>
        string Author { get; }
        #endregion
    }

    #region Interfaces

    /// <summary>
    /// This is the interface which must be implemented by IFW plugins service implementation.
    /// Any IFW application should implement/provide an IFW plugins service to be able to find dynamically new plugins
    /// and to find already loaded plugins and instanciate them.
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWPlugInsService", Version = 1)]
    public interface IIFWPlugInsService : IIFWService, IIFWServicesClient
    {
        #region properties
        /// <summary>
        /// Gets the enumeration of the loaded assemblies.
        /// </summary>
        IEnumerable<string> LoadedPlugInsPaths
        { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Load the plugins contained in the specified directory.
        /// </summary>
        /// <param name="strDirectoryPath">The absolute path of the directory</param>
        /// <param name="filters">The filters to use to search for plugins</param>
        void LoadAssemblies(string strDirectoryPath, string[] filters);

        /// <summary>
        /// Unload the plugins contained in the specified directory.
        /// </summary>
        /// <param name="strDirectoryPath">The absolute path of the directory</param>
        void UnloadAssemblies(string strDirectoryPath);

        /// <summary>
        /// Retrieves instances of loaded plugins implementing a specified type
        /// </summary>
        /// <typeparam name="T">The type which must be implemented by the plugins</typeparam>
        /// <param name="refEvaluator">A type evaluator</param>
        /// <returns>The instances of the found plugins</returns>
        IEnumerable<T> GetInstances<T>(Predicate<System.Type> refEvaluator = null);
        /// <summary>
        /// Retrieves instances of plugins metadata.
        /// A metaData class must expose metadata constructor to be able to get an instance
        /// </summary>
        /// <typeparam name="T"> Type of the export metaData</typeparam>
        /// <typeparam name="U"> Type of the export data</typeparam>
        IEnumerable<T> GetMetadataOfType<T, U>();

        /// <summary>
        /// Load an assembly at runtime.
        /// </summary>
        /// <param name="strAssemblyName">The display name of the assembly</param>
        /// <returns>The ID of the dynamic assembly</returns>
        int LoadDynamicAssembly(string strAssemblyName);
        /// <summary>
        /// Unload an assembly already loaded at runtime.
        /// </summary>
        /// <param name="nAssemblyID">The ID of the dynamic assembly</param>
        bool UnloadDynamicAssembly(int nAssemblyID);

        /// <summary>
        /// Retrieves instances of loaded plugins implementing a specified type
        /// </summary>
        /// <typeparam name="T">The type which must be implemented by the plugins</typeparam>
        /// <param name="nAssemblyID">The ID of the dynamic assembly</param>
        /// <returns>The instances of the found plugins</returns>
        IEnumerable<T> GetDynamicAssemblyInstances<T>(int nAssemblyID) where T : class;


        #endregion
    }

    #endregion

}
