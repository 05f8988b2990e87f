/*
 * Base for folder-importer plug-ins: the constructor scans the concrete subclass's assembly,
 * creates one instance of each type that IFWTypeHelper.IsInheritingType matches against
 * IFolderImporter, and keeps them in m_lstFolderImporter, which ListAvailableFolderImporters hands
 * out.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SellaNex.Composer.Extensibility.PlugIns
{
    public abstract class FolderImporterPlugIn : IFolderImporterPlugIn
    {
        #region IIFWPlugIn
        /// <summary>
        /// IIFWPlugIn definition
        /// </summary>
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Author { get; }
        #endregion

        #region IIFWServicesClient
        public IIFWServicesLocator ServicesLocator { protected get; set; }
        #endregion

        protected List<IFolderImporter> m_lstFolderImporter = new List<IFolderImporter>();

        public FolderImporterPlugIn()
        {
            // Runs before the subclass constructor body, yet GetType() already gives the derived
            // type, so its assembly is the one scanned.
            PrepareImporterInfos();
        }

        protected void PrepareImporterInfos()
        {
            m_lstFolderImporter = new List<IFolderImporter>();
            Assembly myAssembly = this.GetType().Assembly;
            IEnumerable<Type> myDesignResourceImporterList = myAssembly.GetTypes().Where(item => System.IFWTypeHelper.IsInheritingType(item, typeof(IFolderImporter)));
            foreach (Type item in myDesignResourceImporterList)
            {
                // Each matched type needs a public parameterless constructor, else Activator
                // throws and the plug-in can't be built.
                IFolderImporter instance = (IFolderImporter)Activator.CreateInstance(item);
                m_lstFolderImporter.Add(instance);
            }
        }

        #region IFolderImporter Interface
        public List<IFolderImporter> ListAvailableFolderImporters()
        {
            // Returns the held list itself, so callers share these importer instances.
            return m_lstFolderImporter;
        }

        #endregion
    }
}
