using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Inputs.Families;
using SellaNex.Assets.Inputs.Variations;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.PlugIns;


namespace SellaNex.Assets.PlugIns
{
    /// <summary>
    /// Library plug-in package for the input visual views.
    /// The input visuals are all a family defined by an interface (e.g. ISvcTextInputVisual) and each family is declined in variations.
    /// Each variation corresponds to a specific type of implementation done in software under the shape of asset views
    /// (e.g. SvcBasicTextInputVisual and SvcLabelParentedTextInputVisual for the ISvcTextInputVisual family). 
    /// An asset view is selected regarding the contract type, at creation. Thereafter, the variation interface or
    /// the asset view can change.
    /// </summary>
    public abstract class IFWInputVisualViewsLibraryPlugIn : IIFWInputVisualViewsLibraryPlugIn
    {
        /// <summary>
        /// Nothing is scanned here; the lists stay empty until InitializePlugInRessources runs.
        /// </summary>
        public IFWInputVisualViewsLibraryPlugIn()
        { }

        #region Initialization

        #region Plug-in independant

        /// <summary>
        /// Each kind of input visual (family, variation, view) keeps a list for enumeration and a
        /// map by type for lookup. The Prepare methods fill each pair together.
        /// </summary>
        protected List<IFWInputVisualFamilyInfos> m_lstInputVisualFamilyInfos = new List<IFWInputVisualFamilyInfos>();
        protected Dictionary<Type, IFWInputVisualFamilyInfos> m_mapInputVisualFamilyTypeToInputVisualFamilyInfos = new Dictionary<Type, IFWInputVisualFamilyInfos>();

        protected List<IFWInputVisualVariationInfos> m_lstInputVisualVariationInfos = new List<IFWInputVisualVariationInfos>();
        protected Dictionary<Type, IFWInputVisualVariationInfos> m_mapInputVisualVariationTypeToInputVisualVariationInfos = new Dictionary<Type, IFWInputVisualVariationInfos>();

        protected List<IFWInputVisualViewInfos> m_lstInputVisualViewInfos = new List<IFWInputVisualViewInfos>();
        protected Dictionary<Type, IFWInputVisualViewInfos> m_mapInputVisualViewTypeToInputVisualViewInfos = new Dictionary<Type, IFWInputVisualViewInfos>();


        #region Input visual families

        /// <summary>
        /// Family candidates are interfaces only, never classes. Each call replaces the list, while
        /// the map keeps entries from earlier calls.
        /// </summary>
        protected void PrepareInputVisualFamiliesInfos(Assembly refCurrentAssembly = null)
        {
            if (refCurrentAssembly == null)
            {
                refCurrentAssembly = this.GetType().Assembly;
            }

            IEnumerable<Type> lstTypes = (from item in refCurrentAssembly.GetTypes()
                                          where item.IsInheritingType(typeof(IIFWInputVisualFamily)) &&
                                                item.IsInterface
                                          select item);

            // Look at all family interfaces to fill m_lstInputVisualFamilyInfos
            m_lstInputVisualFamilyInfos = new List<IFWInputVisualFamilyInfos>();
            foreach (Type typ in lstTypes)
            {
                // Null info means the interface gave no definition. It is logged and left out of
                // both the list and the map.
                var infos = IFWInputVisualFamilyInfos.GetInfosForType(typ);
                if (infos != null)
                {
                    m_lstInputVisualFamilyInfos.Add(infos);
                    m_mapInputVisualFamilyTypeToInputVisualFamilyInfos[typ] = infos;
                }
                else
                {
                    // Writing into log
                    string message = "IFWInputVisualInterfacesLibraryPlugIn.PrepareInputVisualFamiliesInfos : In plug-in '"
                                     + Name + "' :The input control family type '" + typ.ToString() + "' doesn't define any information and, thus, is not available for presentation.";
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, message, IFWLogPriority.High);
                }
            }
        }


        #endregion

        #region Input visual variations


        /// <summary>
        /// Variation candidates are interfaces only. Same rebuild rules as for families: the list
        /// is replaced and the map accumulates.
        /// </summary>
        protected void PrepareInputVisualVariationsInfos(Assembly refCurrentAssembly = null)
        {
            if (refCurrentAssembly == null)
            {
                refCurrentAssembly = this.GetType().Assembly;
            }

            IEnumerable<Type> lstTypes = (from item in refCurrentAssembly.GetTypes()
                                          where item.IsInheritingType(typeof(IIFWInputVisualVariation)) &&
                                                item.IsInterface
                                          select item);

            // Look at all variation interfaces to fill m_lstInputVisualVariationInfos
            m_lstInputVisualVariationInfos = new List<IFWInputVisualVariationInfos>();
            foreach (Type typ in lstTypes)
            {
                var infos = IFWInputVisualVariationInfos.GetInfosForType(typ);
                if (infos != null)
                {
                    m_lstInputVisualVariationInfos.Add(infos);
                    m_mapInputVisualVariationTypeToInputVisualVariationInfos[typ] = infos;
                }
                else
                {
                    // Writing into log
                    string message = "IFWInputVisualInterfacesLibraryPlugIn.PrepareInputVisualVariationsInfos : In plug-in '"
                                     + Name + "' :The input control interface type '" + typ.ToString() + "' doesn't define any information and, thus, is not available for presentation.";
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, message, IFWLogPriority.High);
                }
            }
        }

        #endregion

        #region Input visual views

        /// <summary>
        /// View candidates are concrete classes derived from IFWInputVisualViewVM. Same rebuild
        /// rules apply.
        /// </summary>
        protected void PrepareInputVisualViewsInfos(Assembly refCurrentAssembly = null)
        {
            if (refCurrentAssembly == null)
            {
                refCurrentAssembly = this.GetType().Assembly;
            }

            IEnumerable<Type> lstTypes = (from item in refCurrentAssembly.GetTypes()
                                          where item.IsInheritingType(typeof(IFWInputVisualViewVM))
                                             && item.IsAbstract == false
                                          select item);

            // Look at all VM having an IFWAssetViewDefinitionAttribute to fill m_lstInputVisualViewInfos
            m_lstInputVisualViewInfos = new List<IFWInputVisualViewInfos>();
            foreach (Type typ in lstTypes)
            {
                var infos = IFWInputVisualViewInfos.GetInfosForType(typ);
                if (infos != null)
                {
                    m_lstInputVisualViewInfos.Add(infos);
                    m_mapInputVisualViewTypeToInputVisualViewInfos[typ] = infos;
                }
                else if (typ.IsAbstract == false && typ.IsGenericType == false)
                {
                    // Writing into log
                    string message = "IFWInputVisualViewsLibraryPlugIn.PrepareInputVisualViewsInfos : In plug-in '" + this.Name + "' :The Asset view type '" + typ.ToString() + "' doesn't define any information and, thus, is not available for presentation.";
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, message, IFWLogPriority.High);
                }
            }
        }

        #endregion
        #endregion

        #region Plug-in specialized

        /// <summary>
        /// Gets/sets the services locator of the plug-in package.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { protected get; set; }

        /// <summary>
        /// Initializes ressources of the plug-in package for the current application.
        /// </summary>
        public virtual void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            // Set first, because the three Prepare steps log through this locator.
            ServicesLocator = refServicesLocator;

            // Families, then variations, then views. Each step only reads the given assembly and
            // writes its own collections.
            this.PrepareInputVisualFamiliesInfos(refAssembly);
            this.PrepareInputVisualVariationsInfos(refAssembly);
            this.PrepareInputVisualViewsInfos(refAssembly);
        }

        #endregion

        #endregion

        #region Management of the available input visual families

        /// <summary>
        /// Returns the list of the available input visual families.
        /// </summary>
        public List<IFWInputVisualFamilyInfos> ListAvailableInputVisualFamilies()
        {
            // The internal lists are returned directly, so changes made by callers alter what the
            // plug-in reports.
            return m_lstInputVisualFamilyInfos;
        }

        /// <summary>
        /// Returns the list of the available input visual variations.
        /// </summary>
        public List<IFWInputVisualVariationInfos> ListAvailableInputVisualVariations()
        {
            return m_lstInputVisualVariationInfos;
        }

        /// <summary>
        /// Returns the list of available input visual views.
        /// </summary>
        public List<IFWInputVisualViewInfos> ListAvailableInputVisualViews()
        {
            return m_lstInputVisualViewInfos;
        }

        /// <summary>
        /// Returns the information for the given input visual view type.
        /// </summary>
        public IFWInputVisualViewInfos GetInfos(Type typInputVisualView)
        {
            // Only views are looked up by type here; families and variations have no equivalent
            // accessor.
            if (m_mapInputVisualViewTypeToInputVisualViewInfos.ContainsKey(typInputVisualView))
            {
                return m_mapInputVisualViewTypeToInputVisualViewInfos[typInputVisualView];
            }

            return null;
        }

        #endregion

        #region Abstracts

        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract string Author { get; }

        #endregion   
    }
}
