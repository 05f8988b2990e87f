/*
 * Base for enum-description plug-ins: ListAvailableEnums reflects over the assembly of the
 * concrete subclass, creates one object per type marked with EnumsDefinitionAttribute and returns
 * them as EnumDesignInfos.
 */
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SellaNex.Composer.Common
{
    public abstract class EnumDesignPlugIn : IEnumDesignInfoPlugIn
    {
        #region IIFWPlugIn
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Author { get; }
        #endregion

        #region IIFWServicesClient
        public IIFWServicesLocator ServicesLocator { protected get; set; }
        #endregion

        protected List<EnumDesignInfos> m_lstEnumInfos = new List<EnumDesignInfos>();

        public EnumDesignPlugIn()
        {
        }

        public virtual List<EnumDesignInfos> ListAvailableEnums()
        {
            // GetType() yields the derived plug-in type, so the scan covers the subclass's
            // assembly, not the one holding this base class.
            Assembly myAssembly = this.GetType().Assembly;
            IEnumerable<Type> myPlugInsList = myAssembly.GetTypes().Where(item => item.GetCustomAttributes(typeof(EnumsDefinitionAttribute), false).Count() > 0);
            foreach (Type item in myPlugInsList)
            {
                // Each marked type needs a public parameterless constructor and must derive from
                // EnumDesignInfos, or this line throws.
                EnumDesignInfos instance = (EnumDesignInfos)Activator.CreateInstance(item);
                m_lstEnumInfos.Add(instance);
            }
            return m_lstEnumInfos;
        }
    }
}
