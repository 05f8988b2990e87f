using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.PlugIns;

namespace SellaNex.Extensibility.Libraries
{
    /// <summary>
    /// Loads assemblies from this assembly's folder and its Plugins subfolder, then keeps instances
    /// of T wired to the services locator.
    /// </summary>
    public class IFWPlugInsLibrary<T> where T : class, IIFWPlugIn
    {
        #region Private and protected members

        protected IIFWServicesLocator m_refServicesLocator;
        protected static readonly string[] DefaultPluginsFilters = { "IFW*.dll", "*SellaNex*.dll", "*Plugin*.dll" };
        #endregion Private and protected members

        #region Private and protected methods

        /// <summary>
        /// Updates the current list of plugin instances.
        /// </summary>
        /// <remarks>
        /// In order to perform any updates you must refresh the IIFWPlugInsService assemblies list.
        /// In order to perform this you must (re)create an instance of IIFWPlugInsService service with the new assemblies.
        /// </remarks>
        protected virtual void UpdatePlugInsList()
        {
            // Uses the location of this library's assembly, not the entry executable's.
            string strExecutionPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string strPathPlugIns = string.Empty;

            if (!string.IsNullOrEmpty(strExecutionPath))
            {
                strPathPlugIns = strExecutionPath + "\\Plugins";
            }

            // Any failure is logged as a warning and the list cleared, so callers see an empty
            // list instead of an exception.
            try
            {
                IIFWPlugInsService refPlugIns = ServicesLocator.Resolve<IIFWPlugInsService>();

                if (refPlugIns != null)
                {
                    //Load by default all IFW dlls
                    IFWPlugInsHelper.LoadAssemblies(ServicesLocator, strExecutionPath, DefaultPluginsFilters);

                    IFWPlugInsHelper.LoadAssemblies(ServicesLocator, strPathPlugIns, DefaultPluginsFilters);

                    // Replaces the previous list. The filter below decides which plug-in types get
                    // instantiated.
                    PlugIns = new List<T>(refPlugIns.GetInstances<T>(EvaluateCreateInstanceForPlugInType));

                    if (PlugIns != null)
                    {
                        foreach (T refPlugin in PlugIns)
                        {
                            refPlugin.ServicesLocator = ServicesLocator;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Error loading plugins: " + ex.Message, IFWLogPriority.High);
                if (PlugIns != null)
                {
                    PlugIns.Clear();
                }
            }
        }

        /// <summary>
        /// Override to skip plug-in types. The default accepts every type.
        /// </summary>
        protected virtual bool EvaluateCreateInstanceForPlugInType(System.Type typPlugInType)
        {
            return true;
        }
        #endregion Private and protected methods
        #region Constructors

        public IFWPlugInsLibrary(IIFWServicesLocator refServicesLocator)
        {
            // PlugIns must exist before ServicesLocator is set, because the setter iterates it.
            PlugIns = new List<T>();
            ServicesLocator = refServicesLocator;
        }
        #endregion Constructors
        #region Public properties
        /// <summary>
        /// The list of plug plugins injected.
        /// </summary>
        public List<T> PlugIns{ get; protected set; }

        /// <summary>
        /// The Service Locator used to return services used by all plugins injected.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            protected get { return m_refServicesLocator; }
            set {
                m_refServicesLocator = value;

                // Pushes the new locator to plug-ins already loaded. Each must also implement
                // IIFWServicesClient, or the cast throws.
                foreach (T plugIn in PlugIns)
                {
                    var client = (IIFWServicesClient)plugIn;
                    client.ServicesLocator = ServicesLocator;
                }
            }
        }
        #endregion Public properties
    }
}
