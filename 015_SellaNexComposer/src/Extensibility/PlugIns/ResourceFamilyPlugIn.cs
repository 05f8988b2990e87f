/*
 * Base for resource-family plug-ins: the constructor runs PrepareList, which reflects over the
 * concrete subclass's assembly, creates one DesignResourceFamily per type marked with
 * ResourceFamilyDefinitionAttribute, and keeps them for ListAvailableResourceFamily to return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extensibility.PlugIns
{
    public abstract class ResourceFamilyPlugIn : IResourceFamilyPlugIn
    {
        #region IIFWPlugIn
        public abstract string Author { get; }
        public abstract string Description { get; }
        public abstract string Name { get; }
        #endregion

        #region IIFWServicesClient
        public IIFWServicesLocator ServicesLocator { protected get; set; }
        #endregion

        #region IResourceFamilyPlugIn Members
        /// <summary>
        /// Liste toutes les familles de ressource fournies par le PlugIn
        /// </summary>
        public List<DesignResourceFamily> ListAvailableResourceFamily()
        {
            return m_lstResourceFamily;
        }

        #endregion

        /// <summary>
        /// Liste des familles de ressources
        /// </summary>
        protected List<DesignResourceFamily> m_lstResourceFamily = new List<DesignResourceFamily>();

        public ResourceFamilyPlugIn()
        {
            // GetType() inside PrepareList gives the derived type even during base construction,
            // so the subclass's assembly is scanned.
            PrepareList();
        }

        protected void PrepareList()
        {
            Assembly myAssembly = GetType().Assembly;
            // With inherit false, a type is picked only if it carries the attribute itself, not
            // through a marked base class.
            IEnumerable<Type> myPlugInsList = myAssembly.GetTypes().Where(item => item.GetCustomAttributes(typeof(ResourceFamilyDefinitionAttribute), false).Count() > 0);
            m_lstResourceFamily = new List<DesignResourceFamily>();
            foreach (Type item in myPlugInsList)
            {
                // Each marked type must derive from DesignResourceFamily and have a public
                // parameterless constructor, or this throws.
                DesignResourceFamily instance = (DesignResourceFamily)Activator.CreateInstance(item);
                m_lstResourceFamily.Add(instance);
            }
        }
    }
}
