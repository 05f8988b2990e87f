/*
 * Service that collects the folder importers offered by every IFolderImporterPlugIn when
 * constructed, gives each importer the library's services locator, and returns that cached list.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.PlugIns;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Extensibility.Libraries;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Presentation.Librairies
{
    public class FolderImportersLibrary :
        IFWPlugInsLibrary<IFolderImporterPlugIn>, IFolderImportersLibrary,
        IIFWService, IIFWServicesClient
    {
        protected List<IFolderImporter> m_lstFolderImporters = new List<IFolderImporter>();

        public FolderImportersLibrary(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            UpdateAvailableFolderImportersList();
        }

        public List<IFolderImporter> ListAvailableFolderImporters()
        {
            // Returns the live list; changes made by one caller are seen by every later caller.
            return m_lstFolderImporters;
        }


        private void UpdateAvailableFolderImportersList()
        {
            UpdatePlugInsList();
            m_lstFolderImporters = new List<IFolderImporter>();
            foreach (IFolderImporterPlugIn item in PlugIns)
            {
                // Concat copies references, so the importers here are the same objects held by
                // their plug-ins.
                m_lstFolderImporters = m_lstFolderImporters.Concat(item.ListAvailableFolderImporters()).ToList();
            }

            foreach (IFolderImporter i in m_lstFolderImporters)
            {
                // Injection happens only here, at construction; a locator set later through
                // IIFWServicesClient reaches the base library but not these importers.
                i.ServicesLocator = base.ServicesLocator;
            }
        }

        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set { base.ServicesLocator = value; }
        }
    }
}
