/*
 * Recognises Deep Zoom content from its file path and names the domain component and asset view
 * types that should represent it. GetUriResolutionInfos runs the static IsDeepZoomFile test on the
 * URI's path. It returns resolution infos only when the requested contract type allows
 * IFWDeepZoomDCVM. FinalizeUriResolution later receives the produced result and copies the URI
 * into its Source.
 */
using System;
using System.Linq;
using SellaNex.Assets.Services.UriResolving;
using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Services;
using SellaNex.Assets.Collections.CollectionViews;
using System.IO;
using SellaNex.Helpers;
using SellaNex.Assets.DeepZoom.DomainComponents;
using SellaNex.Assets.DeepZoom.AssetViews;
using SellaNex.Assets.ExternalAsset.DomainComponents;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.DomainComponents;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.PlugIns
{
    [Export(typeof(IIFWUriResolverPlugIn))]
    public class IFWDeepZoomUriResolverPlugIn : IFWUriResolverPlugIn
    {
        #region Properties

        public override string Name { get { return "DeepZoom library URI Resolver"; } }

        public override string Description { get { return "DeepZoom library URI Resolver"; } }

        public override string Author { get { return "IFW Team"; } }

        /// <summary>
        /// Reports 1, the highest value among the resolvers in this document; the others report 0,
        /// -1000 and -1001.
        /// </summary>
        public override int Priority { get { return 1; } }
        #endregion

        #region Methods

        public override IFWUriResolutionInfos GetUriResolutionInfos(Uri refContractUri, Type refExceptedContractType, IFWUriResolutionConfiguration refUriResolutionConfiguration)
        {
            // Absolute URIs are tested by LocalPath, so their scheme, host and query are not part
            // of the tested path; relative URIs are tested as written.
            string path = refContractUri.IsAbsoluteUri ? refContractUri.LocalPath : refContractUri.OriginalString;

            if (IsDeepZoomFile(path, ServicesLocator))
            {
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWDeepZoomDCVM), refExceptedContractType))
                {
                    // Each part of the infos is looked up only when the configuration asks for it;
                    // otherwise null is passed for that part.
                    return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWDeepZoomDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWDeepZoomViewVM)) : null);
                }

            }

            return null;
        }

        public override bool FinalizeUriResolution(IFWUriResolutionInfos refResolutionInfo, IFWUriResolutionResult refResult)
        {
            bool bRet = false;

            // Returns false and leaves the result untouched when domain components are not being
            // resolved or the result holds something other than an IFWDeepZoomDCVM.
            if (refResolutionInfo.UriResolutionConfiguration.ShallResolveDomainComponent && refResult.DomainComponent as IFWDeepZoomDCVM != null)
            {
                (refResult.DomainComponent as IFWDeepZoomDCVM).Source = refResolutionInfo.Uri;
                bRet = true;
            }

            return bRet;
        }
        #endregion

        public static bool IsDeepZoomFile(string strFilePath, IIFWServicesLocator refServicesLocator)
        {
            string extension = null;

            try
            {
                extension = Path.GetExtension(strFilePath);
            }
            catch (ArgumentException e)
            {
                // A path that Path.GetExtension rejects is logged when a locator is given and
                // treated as not Deep Zoom; with a null locator the log is simply skipped.
                if (refServicesLocator != null)
                {
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "IsDeepZoomFile error: " + e.Message + " (" + strFilePath + ")");
                }
                return false;
            }

            if (extension == null)
            {
                return false;
            }
            else
            {
                // Matches any .dzi file, or an .xml file whose full path contains dzc_output in
                // any letter case, e.g. C:\Out\DZC_Output\items.xml; a plain .xml file elsewhere
                // returns false.
                return extension.ToLowerInvariant() == ".dzi" || (extension.ToLowerInvariant() == ".xml" && strFilePath.ToLowerInvariant().Contains("dzc_output"));
            }
        }
    }
}
