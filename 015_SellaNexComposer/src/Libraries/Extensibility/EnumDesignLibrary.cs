/*
 * Service that gathers enum design descriptions from every IEnumDesignInfoPlugIn once, at
 * construction, and answers lookups by enum type from that cached list.
 */
using SellaNex.Composer.Common;
using SellaNex.Extensibility.Libraries;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.Libraries.Extensibility
{
    public class EnumDesignLibrary :
        IFWPlugInsLibrary<IEnumDesignInfoPlugIn>, IEnumDesignLibrary,
        IIFWService, IIFWServicesClient
    {
        protected List<EnumDesignInfos> m_lstEnumInfos = new List<EnumDesignInfos>();

        public EnumDesignLibrary(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // The list is built only here; nothing else in this class rebuilds it.
            UpdateAvailableEnumsList();
        }

        public List<EnumDesignInfos> ListAvailableEnums()
        {
            return m_lstEnumInfos;
        }

        public EnumDesignInfos GetInfos(Type typEnum)
        {
            foreach (EnumDesignInfos item in m_lstEnumInfos)
            {
                // Compares Type objects by reference; the first matching entry wins, and null
                // means no plug-in described this enum.
                if (item.EnumType == typEnum)
                    return item;
            }
            return null;
        }


        private void UpdateAvailableEnumsList()
        {
            UpdatePlugInsList();
            m_lstEnumInfos = new List<EnumDesignInfos>();
            foreach (IEnumDesignInfoPlugIn item in PlugIns)
            {
                // Concat appends each plug-in's entries in plug-in order; duplicates across
                // plug-ins are kept, so GetInfos returns the earliest.
                m_lstEnumInfos = m_lstEnumInfos.Concat(item.ListAvailableEnums()).ToList();
            }
        }

        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set { base.ServicesLocator = value; }
        }
    }
}
