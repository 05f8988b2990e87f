/*
 * Gathers URI resolution candidates from plug-ins and turns a chosen candidate into a domain
 * component and an asset view. The constructor loads the plug-in list through the base library and
 * sorts it by Priority, highest first, so both candidate gathering and finalization visit plug-ins
 * in that order. A caller first gets the candidates for a URI and expected type from
 * GetCompliantResolutions, picks one, and passes it to Resolve. Resolve builds the objects through
 * libraries taken from the services locator and then lets every plug-in finalize the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Extensibility.Libraries;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Resolvers
{
    public class IFWUriResolver : IFWPlugInsLibrary<IIFWUriResolverPlugIn>, IIFWUriResolver, IIFWServicesClient
    {
        #region Properties

        /// <summary>
        /// Explicit implementation, so the locator can be injected through IIFWServicesClient; it
        /// only forwards to the inherited ServicesLocator property.
        /// </summary>
        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set { ServicesLocator = value; }
        }
        #endregion

        #region Constructors

        public IFWUriResolver(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            UpdatePlugInsList();

            // OrderByDescending is stable, so plug-ins with equal Priority keep their loaded
            // order; for example priorities 1, 5a, 5b become 5a, 5b, 1.
            if (PlugIns.Count > 0)
            {
                PlugIns = PlugIns.OrderByDescending(x => x.Priority).ToList();
            }
        }
        #endregion

        #region Methods

        #region API

        /// <summary>
        /// Default overload: asks for both the domain component and the asset view.
        /// </summary>
        public List<IFWUriResolutionInfos> GetCompliantResolutions(Uri uriRequestedUri, Type refExceptedType)
        {
            IFWUriResolutionConfiguration refDefaultConfiguration = new IFWUriResolutionConfiguration(true, true);

            return GetCompliantResolutions(uriRequestedUri, refExceptedType, refDefaultConfiguration);
        }

        /// <summary>
        /// A plug-in declines by returning null. The list holds one entry per accepting plug-in in
        /// priority order, and is empty rather than null when none accept.
        /// </summary>
        public List<IFWUriResolutionInfos> GetCompliantResolutions(Uri uriRequestedUri, Type refExceptedType, IFWUriResolutionConfiguration refUriResolutionConfiguration)
        {
            List<IFWUriResolutionInfos> lstResolutions = new List<IFWUriResolutionInfos>();

            foreach (IIFWUriResolverPlugIn refPlugin in PlugIns)
            {
                IFWUriResolutionInfos refResolution = refPlugin.GetUriResolutionInfos(uriRequestedUri, refExceptedType, refUriResolutionConfiguration);
                if (refResolution != null)
                {
                    lstResolutions.Add(refResolution);
                }
            }

            return lstResolutions;
        }

        /// <summary>
        /// Any exception thrown while creating objects or finalizing is swallowed and returned as
        /// null, so callers must check the result for null.
        /// </summary>
        public IFWUriResolutionResult Resolve(IFWUriResolutionInfos refResolutionInfos)
        {
            try
            {
                // Create DomainComponent
                IFWDomainComponentVM refDomainComponent = null;
                // Built only when it is both requested and described by the candidate; otherwise
                // it stays null and is passed on as null.
                if (refResolutionInfos.UriResolutionConfiguration.ShallResolveDomainComponent && refResolutionInfos.DomainComponentInfos != null)
                {
                    refDomainComponent = ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().Create(refResolutionInfos.DomainComponentInfos);
                }

                // Create AssetView
                IFWAssetViewVM refAssetView = null;
                if (refResolutionInfos.UriResolutionConfiguration.ShallResolveAssetView)
                {
                    if (refResolutionInfos.AssetViewInfos != null)
                    {
                        refAssetView = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().Create(refResolutionInfos.AssetViewInfos);
                    }
                    else
                    {
                        // With no explicit asset view, a default is looked up from the expected
                        // type's contract when a type was given. Otherwise it comes from the
                        // domain component built above, which may be null.
                        IFWAssetViewInfos refAssetViewInfos = null;
                        if (refResolutionInfos.ExceptedType != null)
                        {
                            IFWContractInfos refContractInfos = ServicesLocator.Resolve<IIFWContractsLibrary>().GetInfos(refResolutionInfos.ExceptedType);
                            refAssetViewInfos = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetDefaultAssetViewsForContract(refContractInfos);
                        }
                        else
                        {
                            refAssetViewInfos = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetDefaultAssetViewsForDomainComponent(refDomainComponent);
                        }

                        if (refAssetViewInfos != null)
                        {
                            refAssetView = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().Create(refAssetViewInfos);
                        }
                    }

                    // Binds the view to the domain component, which may be null.
                    if (refAssetView != null)
                    {
                        if (refAssetView != null)
                        {
                            refAssetView.SetDomainComponent(refDomainComponent);
                        }
                    }
                }

                // Resolution
                IFWUriResolutionResult refResult = new IFWUriResolutionResult(refDomainComponent, refAssetView);
                // The result constructor has already added a reference to each non-null object.
                // Each plug-in then finalizes in priority order, and their boolean returns are
                // ignored.
                foreach (IIFWUriResolverPlugIn refPlugin in PlugIns)
                {
                    refPlugin.FinalizeUriResolution(refResolutionInfos, refResult);
                }

                return refResult;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #endregion
    }
}
