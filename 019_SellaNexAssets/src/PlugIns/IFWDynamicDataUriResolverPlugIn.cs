/*
 * Maps dynamic data descriptors to domain components: .ifd and .json paths become
 * IFWExternalAssetDCVM, and .xml paths become IFWXmlFileDataSourceDCVM, both shown through
 * IFWAssetFlowCollectionViewVM. Both file tests and the finalization share
 * GetPathWithoutParameters, which splits query text from the path so the extension is read before
 * any '?'. FinalizeUriResolution then fills in the created component. The XML source receives the
 * URI itself. The external asset receives a descriptor location and a name built from the query
 * parameters.
 */
using System;
using SellaNex.Assets.Services.UriResolving;
using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Services;
using SellaNex.Assets.Collections.CollectionViews;
using System.IO;
using SellaNex.Assets.ExternalAsset.DomainComponents;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Helpers;

namespace SellaNex.Assets.PlugIns
{
    [Export(typeof(IIFWUriResolverPlugIn))]
    public class IFWDynamicDataUriResolverPlugIn : IFWUriResolverPlugIn
    {
        #region Properties

        public override string Name { get { return "DynamicData library URI Resolver"; } }

        public override string Description { get { return "DynamicData library URI Resolver"; } }

        public override string Author { get { return "IFW Team"; } }

        /// <summary>
        /// Reports 0, between the Deep Zoom resolver's 1 and the negative values of the media and
        /// web resolvers.
        /// </summary>
        public override int Priority { get { return 0; } }
        #endregion

        #region Methods

        public override IFWUriResolutionInfos GetUriResolutionInfos(Uri refContractUri, Type refExceptedContractType, IFWUriResolutionConfiguration refUriResolutionConfiguration)
        {

            if (IsDynamicDataFile(refContractUri))
            {
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWExternalAssetDCVM), refExceptedContractType))
                {
                    return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWExternalAssetDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWAssetFlowCollectionViewVM)) : null);
                }

            }

            // An .xml path containing dzc_output also satisfies the Deep Zoom resolver's test;
            // this branch does not exclude such paths.
            if (IsXMLDynamicDataFile(refContractUri))
            {
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWXmlFileDataSourceDCVM), refExceptedContractType))
                {
                    return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWXmlFileDataSourceDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWAssetFlowCollectionViewVM)) : null);
                }

            }

            return null;
        }

        public override bool FinalizeUriResolution(IFWUriResolutionInfos refResolutionInfo, IFWUriResolutionResult refResult)
        {
            bool bRet = false;

            // The two checks below are independent ifs, so a component that casts to both types
            // would receive both assignments.
            if (refResolutionInfo.UriResolutionConfiguration.ShallResolveDomainComponent)
            {

                if (refResult.DomainComponent as IFWXmlFileDataSourceDCVM != null)
                {
                    (refResult.DomainComponent as IFWXmlFileDataSourceDCVM).Source = refResolutionInfo.Uri;
                    bRet = true;
                }
                if (refResult.DomainComponent as IFWExternalAssetDCVM != null)
                {
                    string parameters= "";
                    // parameters keeps the leading '?', e.g. ?name=x, and GetExternalAssetName
                    // receives that query text. For absolute URIs, GetLeftPart(UriPartial.Path)
                    // drops the query. For relative URIs, new Uri(path) needs path to parse as an
                    // absolute URI.
                    string path = GetPathWithoutParameters(refResolutionInfo.Uri ,out parameters);
                    

                    (refResult.DomainComponent as IFWExternalAssetDCVM).DescriptorPath = refResolutionInfo.Uri.IsAbsoluteUri ? new Uri(refResolutionInfo.Uri.GetLeftPart(UriPartial.Path)) : new Uri(path);
                    (refResult.DomainComponent as IFWExternalAssetDCVM).ExternalAssetName = IFWExternalAssetDCVM.GetExternalAssetName(parameters);

                    bRet = true;
                }

            }

            return bRet;
        }

        #endregion


        public static bool IsXMLDynamicDataFile(Uri refUri)
        {

            string strParameters;
            // The extension is read from the path without its query, so feed.xml?v=2 still counts
            // as .xml.
            string path = GetPathWithoutParameters(refUri, out strParameters);

            string extension = Path.GetExtension(path);

            if (extension == null)
            {
                return false;
            }
            extension = extension.ToLowerInvariant();
            if (extension == ".xml")
            {
                return true;
            }
            return false;
        }

        public static bool IsDynamicDataFile(Uri refUri)
        {

            string strParameters;
            string path = GetPathWithoutParameters(refUri, out strParameters);

            string extension = Path.GetExtension(path);

            if (extension == null)
            {
                return false;
            }
            extension = extension.ToLowerInvariant();
            // The extension is compared lowercased, so .JSON and .Ifd also match; a path without
            // an extension gives an empty string and returns false.
            if (extension == ".ifd" || extension == ".json")
            {
                return true;
            }

            return false;
        }

        public static string GetPathWithoutParameters(Uri refUri, out string strParameters)
        {

            string path = refUri.IsAbsoluteUri ? refUri.LocalPath + refUri.Query : refUri.OriginalString;
            string pathWoutParameters = path;

            int nIndex = pathWoutParameters.IndexOf('?');
            // The index must be above 0, so a '?' as the very first character is not treated as a
            // separator: the whole string is returned and the parameters stay empty.
            if (nIndex > 0)
            {
                pathWoutParameters = pathWoutParameters.Substring(0, nIndex);
            }
            strParameters = string.Empty;
            if (nIndex > 0)
            {
                // The parameters start at the '?' itself, so the example above yields the path
                // C:\d\feed.ifd and the parameters ?name=x; with no '?' they are empty, never
                // null.
                strParameters = path.Substring(nIndex, path.Length - nIndex);
            }

            return pathWoutParameters;
        }
    }
}
