/*
 * Service that, on construction, merges the PowerPoint importers of all IPowerPointImporterPlugIn
 * plug-ins into one cached list and hands each importer the library's services locator.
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
    public class PPTImportersLibrary :
        IFWPlugInsLibrary<IPowerPointImporterPlugIn>, IPPTImportersLibrary,
        IIFWService, IIFWServicesClient
    {
        protected List<IPowerPointImporter> m_lstPPTImporters = new List<IPowerPointImporter>();

        public PPTImportersLibrary(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            UpdateAvailablePPTImportersList();
        }

        public List<IPowerPointImporter> ListAvailablePPTImporters()
        {
            return m_lstPPTImporters;
        }


        private void UpdateAvailablePPTImportersList()
        {
            UpdatePlugInsList();
            m_lstPPTImporters = new List<IPowerPointImporter>();
            foreach (IPowerPointImporterPlugIn item in PlugIns)
            {
                // Each pass builds a new list from the running one plus the next plug-in's
                // importers, keeping plug-in order and sharing the instances.
                m_lstPPTImporters = m_lstPPTImporters.Concat(item.ListAvailablePPTImporters()).ToList();
            }

            foreach (IPowerPointImporter i in m_lstPPTImporters)
            {

                // Done once, so importers hold the locator present during construction; setting
                // IIFWServicesClient.ServicesLocator afterwards does not update them.
                i.ServicesLocator = base.ServicesLocator;
            }
        }

        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set { base.ServicesLocator = value; }
        }
    }
}
