/*
 * Provides a plug-in that resolves file URIs of existing directories into a directory domain
 * component and a grid collection view. It is exported through MEF under the URI resolver
 * contract. GetUriResolutionInfos accepts or rejects a URI and looks up the library infos that the
 * configuration asks for. FinalizeUriResolution then gives the original URI to the directory
 * component that was built.
 */
using System;
using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Librairies;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Assets.Services;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Collections.DomainComponents;

namespace SellaNex.Assets.PlugIns
{
    [Export(typeof(IIFWUriResolverPlugIn))]
    public class IFWCollectionsUriResolverPlugIn : IFWUriResolverPlugIn
    {
        public override string Name
        {
            get { return "Common collections"; }
        }

        public override string Description
        {
            get { return "Collections being handled by this plug-in are : directory..."; }
        }

        public override string Author
        {
            get { return "(c)SellaNex-2011"; }
        }

        public override int Priority
        {
            // This is a fixed value that the resolver infrastructure reads from the plug-in.
            get { return -1000; }
        }

        public override IFWUriResolutionInfos GetUriResolutionInfos(System.Uri refContractUri, 
                                                                    System.Type refExceptedContractType,
                                                                    IFWUriResolutionConfiguration refUriResolutionConfiguration)
        {
            // An absolute URI gives its local path, while a relative one gives its text as
            // written. A relative URI that is not empty passes this step but fails the next check.
            string refLocalPath = refContractUri.IsAbsoluteUri ? refContractUri.LocalPath : refContractUri.OriginalString;
            if (string.IsNullOrEmpty(refLocalPath))
                return null ;
            if (refContractUri.IsAbsoluteUri && refContractUri.IsFile && System.IO.Directory.Exists(refLocalPath))
                return new IFWUriResolutionInfos(refContractUri,
                                                  refExceptedContractType,
                                                  refUriResolutionConfiguration,
                                                  refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWDirectoryDCVM)) : null,
                                                  refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWAssetGridCollectionViewVM)) : null);
            return null;
        }

        public override bool FinalizeUriResolution(IFWUriResolutionInfos refResolutionInfo, IFWUriResolutionResult refResult)
        {
            bool success = false;
            // The URI is copied into the component's Source only when domain components are being
            // resolved and the result really is a directory component. In every other case the
            // method returns false.
            if (refResolutionInfo.UriResolutionConfiguration.ShallResolveDomainComponent 
                && refResult.DomainComponent is IFWDirectoryDCVM)
            {
                (refResult.DomainComponent as IFWDirectoryDCVM).Source = refResolutionInfo.Uri;
                success = true;
            }   
            return success;
        }
    }
}
