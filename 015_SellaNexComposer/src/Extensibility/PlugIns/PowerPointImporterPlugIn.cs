/*
 * Base for PowerPoint-importer plug-ins: construction scans the concrete subclass's assembly,
 * instantiates every type that IFWTypeHelper.IsInheritingType matches against IPowerPointImporter,
 * and stores them in m_lstPPTImporter for ListAvailablePPTImporters to return.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SellaNex.Composer.Extensibility.PlugIns
{
    public abstract class PowerPointImporterPlugIn : IPowerPointImporterPlugIn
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

        protected List<IPowerPointImporter> m_lstPPTImporter = new List<IPowerPointImporter>();

        public PowerPointImporterPlugIn()
        {
            // Called from the base constructor; GetType() already reports the derived plug-in, so
            // its assembly, not this one, is searched.
            PrepareImporterInfos();
        }

        protected void PrepareImporterInfos()
        {
            // Starts a fresh list, so a second call replaces rather than extends the importers.
            m_lstPPTImporter = new List<IPowerPointImporter>();
            Assembly myAssembly = this.GetType().Assembly;
            IEnumerable<Type> myDesignResourceImporterList = myAssembly.GetTypes().Where(item => System.IFWTypeHelper.IsInheritingType(item, typeof(IPowerPointImporter)));
            foreach (Type item in myDesignResourceImporterList)
            {
                // Needs a public parameterless constructor on each matched type; otherwise
                // construction of the plug-in fails.
                IPowerPointImporter instance = (IPowerPointImporter)Activator.CreateInstance(item);
                m_lstPPTImporter.Add(instance);
            }
        }

        #region IPowerPointImporter Interface
        public List<IPowerPointImporter> ListAvailablePPTImporters()
        {
            return m_lstPPTImporter;
        }

        #endregion
    }
}
