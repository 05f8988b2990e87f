#region "Using Directives"


using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Helpers;

using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Assets.Infos;
using SellaNex.Assets.Inputs.Variations;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Services;
using SellaNex.Assets.Librairies.PlugIns;


#endregion

namespace SellaNex.Assets.Librairies
{
    /// <summary>
    /// Provides all new input visual view available for the current uService.
    /// </summary>
    public class IFWInputVisualViewsLibrary : Extensibility.Libraries.IFWPlugInsLibrary<IIFWInputVisualViewsLibraryPlugIn>, IIFWInputVisualViewsLibrary
    {
        /// <summary>
        /// List of all available input visual views
        /// </summary>
        protected List<IFWInputVisualViewInfos> m_lstInputVisualViewInfos = new List<IFWInputVisualViewInfos>();

        /// <summary>
        /// List of all available visual input families
        /// </summary>
        protected List<IFWInputVisualFamilyInfos> m_lstInputVisualFamilyInfos = new List<IFWInputVisualFamilyInfos>();

        /// <summary>
        /// List of all available visual input variations
        /// </summary>
        protected List<IFWInputVisualVariationInfos> m_lstInputVisualVariationInfos = new List<IFWInputVisualVariationInfos>();


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">Reference to all underlying services</param>
        public IFWInputVisualViewsLibrary(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
            // Families, variations and views are gathered once here; later plug-in changes need
            // UpdateAvailableInputVisualViewsList to run again.
            UpdateAvailableInputVisualViewsList();
        }

        #region "IIFWInputVisualViewsLibrary"

        /// <summary>
        /// Provides all available input visual families
        /// </summary>
        /// <returns>List of all available input visual families</returns>
        public List<IFWInputVisualFamilyInfos> ListAvailableInputVisualFamilies()
        {
            // Returns the live list, not a copy; changes made by callers affect later lookups.
            return m_lstInputVisualFamilyInfos;
        }

        /// <summary>
        /// Provides all available input visual variations
        /// </summary>
        /// <returns>List of all available input visual variations</returns>
        public List<IFWInputVisualVariationInfos> ListAvailableInputVisualVariations()
        {
            return m_lstInputVisualVariationInfos;
        }

        /// <summary>
        /// Provides all available input visual variations for given input visual family
        /// </summary>
        /// <param name="strFamily">Input visual family</param>
        /// <returns>List of all available input visual variation for given family</returns>
        public List<IFWInputVisualVariationInfos> ListAvailableInputVisualVariationsForFamily(string strFamily)
        {
            IFWInputVisualFamilyInfos refFamilyInfos;


            refFamilyInfos = GetInputVisualFamilyInfos(strFamily);
            if (refFamilyInfos != null)
            {
                // An unknown family name gives null rather than an empty list, so callers must
                // check for null.
                return ListAvailableInputVisualVariationsForFamily(refFamilyInfos);
            }

            return null;
        }

        /// <summary>
        /// Provides all available input visual variations for given input visual family
        /// </summary>
        /// <param name="refFamilyInfos">Input visual family</param>
        /// <returns>List of all available input visual variation for given family</returns>
        public List<IFWInputVisualVariationInfos> ListAvailableInputVisualVariationsForFamily(IFWInputVisualFamilyInfos refFamilyInfos)
        {
            List<Type> lstTypes;
            List<IFWInputVisualVariationInfos> lstVariations;
            Type typInputVisualFamily;


            //Init
            lstTypes = new List<Type>();
            lstVariations = new List<IFWInputVisualVariationInfos>();
            // A null refFamilyInfos throws here.
            typInputVisualFamily = refFamilyInfos.Type;

            //Search
            foreach (var refInputVisualViewInfos in m_lstInputVisualViewInfos)
            {
                // Variations are taken from the views actually present for the family, not from
                // the variation list, and each variation type is kept once in first-seen order.
                // Example: views with variations A, B, A give [A, B].
                if (refInputVisualViewInfos.Family == typInputVisualFamily &&
                    !lstTypes.Contains(refInputVisualViewInfos.Variation))
                {
                    lstTypes.Add(refInputVisualViewInfos.Variation);
                    // The result depends on GetInfosForType; the Contains checks in the relaxed
                    // search rely on it returning comparable objects for the same type.
                    lstVariations.Add(IFWInputVisualVariationInfos.GetInfosForType(refInputVisualViewInfos.Variation));
                }
            }

            return lstVariations;
        }

        /// <summary>
        /// Provides all available input visual views
        /// </summary>
        /// <returns>List of all available input visual views</returns>
        public List<IFWInputVisualViewInfos> ListAvailableInputVisualViews()
        {
            return m_lstInputVisualViewInfos;
        }

        /// <summary>
        /// Provides input visual view infos for all available input visual view matching given input visual family
        /// </summary>
        /// <param name="strFamily">Input visual family</param>
        /// <returns>List of all available input visual views for given family</returns>
        public List<IFWInputVisualViewInfos> ListAvailableInputVisualViewsForFamily(string strFamily)
        {
            IFWInputVisualFamilyInfos refFamilyInfos;


            refFamilyInfos = GetInputVisualFamilyInfos(strFamily);
            if (refFamilyInfos != null)
            {
                // An unknown family name gives null rather than an empty list.
                return ListAvailableInputVisualViewsForFamily(refFamilyInfos);
            }

            return null;
        }

        /// <summary>
        /// Provides input visual view infos for  all available input visual view matching given input visual family
        /// </summary>
        /// <param name="refFamilyInfos">Input visual family</param>
        /// <returns>List of all available input visual views for given family</returns>
        public List<IFWInputVisualViewInfos> ListAvailableInputVisualViewsForFamily(IFWInputVisualFamilyInfos refFamilyInfos)
        {
            Type typInputVisualFamily;


            //Init
            typInputVisualFamily = refFamilyInfos.Type;

            // Families are compared by Type; a view whose Family is a subtype of the asked type
            // does not match.
            return m_lstInputVisualViewInfos.Where(item => item.Family == typInputVisualFamily).ToList();
        }

        /// <summary>
        /// Gets a new instance of an input visual view
        /// </summary>
        /// <param name="refInputVisualViewInfos">Informations about the input visual view</param>
        /// <returns>New input visual view instance</returns>
        public IFWInputVisualViewVM Create(IFWInputVisualViewInfos refInputVisualViewInfos)
        {
            IFWInputVisualViewVM refResult;


            // The view type needs a public parameterless constructor and must implement
            // IFWInputVisualViewVM, otherwise this throws.
            refResult = (IFWInputVisualViewVM)Activator.CreateInstance(refInputVisualViewInfos.Type);
            // The services locator is set after construction, so the view's constructor cannot use
            // it.
            refResult.ServicesLocator = ServicesLocator;

            return refResult;
        }

        /// <summary>
        /// Retrieves informations about given type of input visual family
        /// </summary>
        /// <param name="typInputVisualFamily">Input visual family</param>
        /// <returns>Informations about this input visual family.</returns>
        public IFWInputVisualFamilyInfos GetInputVisualFamilyInfos(Type typInputVisualFamily)
        {
            IFWInputVisualFamilyInfos refResult;


            //Do the job
            refResult = IFWInputVisualFamilyInfos.GetInfosForType(typInputVisualFamily);

            return refResult;
        }

        /// <summary>
        /// Retrieves informations about given input visual family
        /// </summary>
        /// <param name="strName">Name of the input visual family</param>
        /// <returns>Informations about this input visual family.</returns>
        public IFWInputVisualFamilyInfos GetInputVisualFamilyInfos(string strName)
        {
            // The name match ignores case through ToUpper; a null name throws, and an unknown name
            // gives null.
            return m_lstInputVisualFamilyInfos.Where(item => item.Name.ToUpper() == strName.ToUpper()).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves informations about given type of input visual variation
        /// </summary>
        /// <param name="typInputVisualVariation">Input visual variation</param>
        /// <returns>Informations about this input visual variation.</returns>
        public IFWInputVisualVariationInfos GetInputVisualVariationInfos(Type typInputVisualVariation)
        {
            IFWInputVisualVariationInfos refResult;


            //Do the job
            refResult = IFWInputVisualVariationInfos.GetInfosForType(typInputVisualVariation);

            return refResult;
        }

        /// <summary>
        /// Retrieves informations about given input visual variation
        /// </summary>
        /// <param name="strName">Name of the input visual variation</param>
        /// <returns>Informations about this input visual variation.</returns>
        public IFWInputVisualVariationInfos GetInputVisualVariationInfos(string strName)
        {
            // The default variation is always in this list, so its name can always be found.
            return m_lstInputVisualVariationInfos.Where(item => item.Name.ToUpper() == strName.ToUpper()).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves informations about given type of input visual view
        /// </summary>
        /// <param name="typInputVisualView">Input visual view</param>
        /// <returns>Informations about this input visual view.</returns>
        public IFWInputVisualViewInfos GetInputVisualViewInfos(Type typInputVisualView)
        {
            IFWInputVisualViewInfos refResult;


            //Do the job
            refResult = IFWInputVisualViewInfos.GetInfosForType(typInputVisualView);

            return refResult;
        }

        /// <summary>
        /// Retrieves informations about given input visual view
        /// </summary>
        /// <param name="strName">Name of the input visual view</param>
        /// <returns>Informations about this input visual view.</returns>
        public IFWInputVisualViewInfos GetInputVisualViewInfos(string strName)
        {
            return m_lstInputVisualViewInfos.Where(item => item.Name.ToUpper() == strName.ToUpper()).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves informations about given type of input visual view
        /// </summary>
        /// <param name="refFamilyInfos">Input visual family needed</param>
        /// <param name="refVariationInfos">Input visual variation needed</param>
        /// <param name="refCultureInfos">Culture needed</param>
        /// <param name="bStrictSearch">Strict search (don't handle default input visual variations)</param>
        /// <returns>Informations about corresponding input visual view.</returns>
        public IFWInputVisualViewInfos GetInputVisualViewInfos(IFWInputVisualFamilyInfos refFamilyInfos, IFWInputVisualVariationInfos refVariationInfos, IFWInputVisualCultureInfos refCultureInfos, bool bStrictSearch)
        {
            IEnumerable<IFWInputVisualViewInfos> refExtendedVisualView;
            IFWInputVisualViewInfos refBestMatch;
            IFWInputCultureMatching refBestMatchingLevel;
            IFWInputVisualVariationInfos refVariationToUse;
            List<IFWInputVisualVariationInfos> lstVariations;



            // In strict mode a null variation skips the search and falls through to the final
            // null.
            if (bStrictSearch)
            {
                if (refVariationInfos != null)
                {
                    //Stric match
                    refExtendedVisualView = m_lstInputVisualViewInfos.Where(item => item.Family == refFamilyInfos.Type && item.Variation == refVariationInfos.Type);

                    refBestMatch = null;
                    refBestMatchingLevel = IFWInputCultureMatching.Invalid;
                    foreach (var view in refExtendedVisualView)
                    {
                        IFWInputCultureMatching level;
                        // Only views that can handle the culture are considered; level tells how
                        // closely they match.
                        if (view.CanHandleCulture(refCultureInfos, out level))
                        {
                            // An exact culture match ends the search at once, whatever the
                            // priority of the other views.
                            if (level == IFWInputCultureMatching.PerfectMatch)
                                return view;

                            // A candidate replaces the current best when none is held yet, when it
                            // has a higher Priority, or when it matches a known country while the
                            // best only had CanHandle. Example: best at Priority 5 with CanHandle,
                            // candidate at Priority 2 with KnownCountry: the candidate wins.
                            if (refBestMatch == null || refBestMatch.Priority < view.Priority ||
                                (level == IFWInputCultureMatching.KnownCountry &&
                                    (refBestMatchingLevel == IFWInputCultureMatching.Invalid || refBestMatchingLevel == IFWInputCultureMatching.CanHandle)))
                            {
                                refBestMatchingLevel = level;
                                refBestMatch = view;
                            }
                        }
                    }

                    // Null when no view of this family and variation can handle the culture.
                    return refBestMatch;
                }
            }
            else
            {
                //Relax search
                refVariationToUse = null;

                //Look for asked variation
                lstVariations = ListAvailableInputVisualVariationsForFamily(refFamilyInfos);
                // The asked variation is used only if some view of the family has it; Contains
                // relies on equality of the infos objects.
                if (refVariationInfos != null &&
                    lstVariations.Contains(refVariationInfos))
                {
                    refVariationToUse = refVariationInfos;
                }

                //Look for default variation
                if (refVariationToUse == null)
                {
                    // refVariationInfos is reused to hold the default variation, so the caller's
                    // value is no longer needed past this point.
                    refVariationInfos = IFWInputVisualVariationInfos.GetInfosForType(typeof(IIFWDefaultInputVisualVariation));
                    if (lstVariations.Contains(refVariationInfos))
                    {
                        refVariationToUse = refVariationInfos;
                    }
                }

                //Look for any variation
                if (refVariationToUse == null)
                {
                    if (lstVariations.Count > 0)
                    {
                        // The first variation found, which follows the order of the views list,
                        // that is, plug-in order.
                        refVariationToUse = lstVariations[0];
                    }
                    else
                    {
                        // A family without any views cannot produce a match; this is logged as a
                        // warning and null is returned.
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "IFWInputVisualsLibrary.IFWInputVisualViewInfos : No variation for input control family '" + refFamilyInfos.Name + "' !");

                        return null;
                    }
                }

                // The chosen variation is resolved with a strict search, so the culture rules
                // above apply and null is still possible.
                return GetInputVisualViewInfos(refFamilyInfos, refVariationToUse, refCultureInfos, true);
            }

            return null;
        }

        #endregion


        #region "Functions"

        /// <summary>
        /// Load the list of all available input visual views
        /// </summary>
        private void UpdateAvailableInputVisualViewsList()
        {
            // Plug-ins must be loaded and initialized before their lists are read.
            UpdatePlugInsList();

            m_lstInputVisualFamilyInfos = new List<IFWInputVisualFamilyInfos>();
            m_lstInputVisualVariationInfos = new List<IFWInputVisualVariationInfos>();
            m_lstInputVisualViewInfos = new List<IFWInputVisualViewInfos>();

            // Default input visual variation
            m_lstInputVisualVariationInfos.Add(IFWInputVisualVariationInfos.GetInfosForType(typeof(IIFWDefaultInputVisualVariation)));

            foreach (var refPlugIn in PlugIns)
            {
                m_lstInputVisualFamilyInfos = m_lstInputVisualFamilyInfos.Concat(refPlugIn.ListAvailableInputVisualFamilies()).ToList();
                m_lstInputVisualVariationInfos = m_lstInputVisualVariationInfos.Concat(refPlugIn.ListAvailableInputVisualVariations()).ToList();
                // The three lists are appended per plug-in in plug-in order with no duplicate
                // removal; that order decides which entry name lookups return first.
                m_lstInputVisualViewInfos = m_lstInputVisualViewInfos.Concat(refPlugIn.ListAvailableInputVisualViews()).ToList();
            }
        }

        protected override void UpdatePlugInsList()
        {
            base.UpdatePlugInsList();

            //Initialize all plugIns
            foreach (var refPlugIn in PlugIns)
            {
                // Each plug-in gets the services locator before any list method is called on it.
                refPlugIn.InitializePlugInRessources(ServicesLocator, null);
            }
        }
        #endregion
    }
}
