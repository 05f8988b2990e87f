/*
 * Collects the screen views offered by all loaded plug-ins when it is built. It reloads the
 * plug-ins, initializes each with the services locator and no assembly, and merges their screen
 * infos into one list without duplicates. The merged list serves listing, lookup by name and the
 * default choice by highest Priority. Screens are created by reflection and receive the locator.
 * Lookup by view instance asks the plug-ins in order.
 */
using SellaNex.Assets.ExternalAssets;
using SellaNex.Extensibility.Libraries;
using SellaNex.Presentation.Attributes;
using SellaNex.Presentation.Infos;
using SellaNex.Presentation.Librairies.PlugIns;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.Views;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Presentation.Librairies
{
    public class PlayerViewsLibrary : IFWPlugInsLibrary<IPlayerViewsLibraryPlugIn>, IPlayerViewsLibrary
    {
        protected List<ScreenViewInfos> m_lstScreenViewInfos = new List<ScreenViewInfos>();

        //#region Constructor

        public PlayerViewsLibrary(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            UpdateAvailableAssetViewsList();
        }

        //#endregion

        //#region Method

        public List<ScreenViewInfos> ListAvailableScreenViews()
        {
            // Returns the live list, not a copy.
            return m_lstScreenViewInfos;
        }

        public ScreenViewInfos GetDefaultScreenView()
        {
            // OrderByDescending is stable, so among screens with equal Priority the one merged
            // first wins; an empty list yields null.
            ScreenViewInfos refScreenView = m_lstScreenViewInfos.OrderByDescending(item => item.Priority)
                .FirstOrDefault();

            return refScreenView;
        }

        public ScreenViewVM CreateScreenView(ScreenViewInfos refScreenViewInfos)
        {
            // The type needs a parameterless constructor and must be a ScreenViewVM, otherwise the
            // cast throws.
            ScreenViewVM refScreenView = (ScreenViewVM)System.Activator.CreateInstance(refScreenViewInfos.Type);
            refScreenView.ServicesLocator = ServicesLocator;

            return refScreenView;
        }

        public ScreenViewInfos GetScreenInfos(ScreenViewVM refScreenView)
        {
            // The first plug-in that recognises the view's type answers; null means no plug-in
            // knows it.
            foreach (var refPlugIn in PlugIns)
            {
                var currentPlugInInfo = refPlugIn.GetInfos(refScreenView);

                if (currentPlugInInfo != null)
                {
                    return currentPlugInInfo;
                }
            }

            return null;
        }

        public ScreenViewInfos GetScreenInfos(string strName)
        {
            // Exact, case-sensitive name comparison; the first match wins, and null is returned if
            // none matches.
            return m_lstScreenViewInfos.Where(item => item.Name == strName).FirstOrDefault();
        }

        private void UpdateAvailableAssetViewsList()
        {
            UpdatePlugInsList();

            m_lstScreenViewInfos = new List<ScreenViewInfos>();
            foreach (var refPlugIn in PlugIns)
            {
                foreach (var refInfo in refPlugIn.ListAvailableScreenViews())
                {
                    // Duplicates are judged by ScreenViewInfos equality, so two plug-ins offering
                    // the same info add it once.
                    if (!m_lstScreenViewInfos.Contains(refInfo))
                    {
                        m_lstScreenViewInfos.Add(refInfo);
                    }
                }
            }
        }

        //#endregion

        //#region Utils Methods

        protected override void UpdatePlugInsList()
        {
            base.UpdatePlugInsList();

            foreach (var refPlugIn in PlugIns)
            {
                // Passing a null assembly makes each plug-in scan its own assembly.
                refPlugIn.InitializePlugInRessources(ServicesLocator, null);
            }
        }

        //#endregion

        //#region IIFWServicesClient members

        ServicesLocator.Interfaces.IIFWServicesLocator ServicesLocator.Interfaces.IIFWServicesClient.ServicesLocator
        {
            // This explicit interface setter stores the value in the inherited ServicesLocator
            // property.
            set { this.ServicesLocator = value; }
        }

        //#endregion
    }
}
