using System;
using System.IO;
using SellaNex.Assets.Services.UriResolving;
using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Services;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Web.DomainComponents;
using SellaNex.Assets.Web.AssetViews;
using SellaNex.Assets.DomainComponents;

namespace SellaNex.Assets.PlugIns
{
    [Export(typeof(IIFWUriResolverPlugIn))]
    public class IFWWebUriResolverPlugIn : IFWUriResolverPlugIn
    {
        #region Properties

        public override string Name { get { return "Web components"; } }

        public override string Description { get { return "Components being handled by this plug-in are :..."; } }

        public override string Author { get { return "(c)SellaNex-2011"; } }

        /// <summary>
        /// Reports -1001, the lowest value among the resolvers in this document.
        /// </summary>
        public override int Priority { get { return -1001; } }
        #endregion

        #region Methods

        public override IFWUriResolutionInfos GetUriResolutionInfos(Uri refContractUri, Type refExceptedContractType, IFWUriResolutionConfiguration refUriResolutionConfiguration)
        {
            // The whole original string is lowercased, including scheme and query, so both tests
            // ignore case. Because the query is not removed, page.html?id=3 yields the extension
            // .html?id=3, and only the prefix test can match it.
            string strContractUri = refContractUri.OriginalString.ToLower();

            // Any exception from Path.GetExtension is swallowed by the empty catch, so the prefix
            // test below still runs.
            try
            {
                string strExtension = Path.GetExtension(strContractUri);

                if (strExtension == ".swf")
                {
                    if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWFlashDocumentDCVM), refExceptedContractType))
                    {
                        return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                            refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWFlashDocumentDCVM)) : null,
                            refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWDefaultFlashDocumentViewVM)) : null);
                    }
                }

                if (strExtension == ".html" || strExtension == ".htm" || strExtension == ".php")
                {
                    if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWWebPageDCVM), refExceptedContractType))
                    {
                        return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                            refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWWebPageDCVM)) : null,
                            refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWDefaultWebPageViewVM)) : null);
                    }

                }
            }
            catch { }

            if (strContractUri.StartsWith("www.") || strContractUri.StartsWith("http://") || strContractUri.StartsWith("https://") || strContractUri.StartsWith("ftp://"))
            {
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWWebPageDCVM), refExceptedContractType))
                {
                    return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWWebPageDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWDefaultWebPageViewVM)) : null);
                }
            }

            return null;
        }

        public override bool FinalizeUriResolution(IFWUriResolutionInfos refResolutionInfo, IFWUriResolutionResult refResult)
        {
            bool bRet = false;

            if (refResolutionInfo.UriResolutionConfiguration.ShallResolveDomainComponent)
            {
                // Web pages are checked before Flash documents, and only one Source is set; false
                // is returned when domain components are not resolved or neither type matches.
                if (refResult.DomainComponent as IFWWebPageDCVM != null)
                {
                    (refResult.DomainComponent as IFWWebPageDCVM).Source = refResolutionInfo.Uri;
                    bRet = true;
                }
                else if (refResult.DomainComponent as IFWFlashDocumentDCVM != null)
                {
                    (refResult.DomainComponent as IFWFlashDocumentDCVM).Source = refResolutionInfo.Uri;
                    bRet = true;
                }
            }

            return bRet;
        }
        #endregion
    }
}
