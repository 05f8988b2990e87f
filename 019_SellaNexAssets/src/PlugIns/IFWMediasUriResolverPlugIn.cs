/*
 * Resolves common media files by extension alone to a pair of domain component and asset view
 * types. It covers images, video, audio, XPS and PDF documents, .xaml 3D objects and .dll
 * storyboards. GetUriResolutionInfos tests the branches in order and returns from the first one
 * whose extension matches and whose component type suits the requested contract. If the type does
 * not suit, later branches are still tried, and null is the fallback. FinalizeUriResolution then
 * writes the URI into the Source of whichever of these component types the result holds.
 */
using System;
using System.IO;
using SellaNex.Assets.Services.UriResolving;
using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Services;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.DomainComponents;

namespace SellaNex.Assets.PlugIns
{
    [Export(typeof(IIFWUriResolverPlugIn))]
    public class IFWMediasUriResolverPlugIn : IFWUriResolverPlugIn
    {
        #region Properties

        public override string Name { get { return "Common medias"; } }

        public override string Description { get { return "Media being handled by this plug-in are :..."; } }

        public override string Author { get { return "(c)SellaNex-2011"; } }

        /// <summary>
        /// Reports -1000, below the Deep Zoom and dynamic data resolvers and just above the web
        /// resolver's -1001.
        /// </summary>
        public override int Priority { get { return -1000; } }
        #endregion

        #region Methods

        public override IFWUriResolutionInfos GetUriResolutionInfos(Uri refContractUri, Type refExceptedContractType, IFWUriResolutionConfiguration refUriResolutionConfiguration)
        {
            // The query of an absolute URI is not part of the tested path, so a .png address with
            // a query still matches .png. A relative URI keeps any query text, which then ends up
            // in the extension and matches none of the lists.
            string strPath = refContractUri.IsAbsoluteUri ? refContractUri.LocalPath : refContractUri.OriginalString;

            string strExtension = Path.GetExtension(strPath);
            // Only a null path gives a null extension; a path without an extension gives an empty
            // string, which falls through every branch to the final null.
            if (strExtension == null)
            {
                return null;
            }
            // Lowercasing makes the extension lists case-insensitive, e.g. PHOTO.JPG matches .jpg.
            string strFileType = strExtension.ToLower();

            if (strFileType == ".jpg" || strFileType == ".jpeg" || strFileType == ".png" || strFileType == ".bmp" || strFileType == ".gif")
            {
                // Each branch answers only when no contract type is requested or
                // IFWTypeHelper.IsInheritingType accepts the branch's component type against the
                // requested one; otherwise the next branch is tried.
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWImageDCVM), refExceptedContractType))
                {
                    // The domain component and view infos are fetched from their libraries through
                    // ServicesLocator only when the configuration flags ask for them, so either
                    // can be null.
                    return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWImageDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWDefaultImageViewVM)) : null);
                }
            }
            // .wmv is tested here, before the general video list, so a matching .wmv file is given
            // IFWDefaultVideoViewVM. The other video extensions below are given IFWVlcVideoViewVM.
            if (strFileType == ".wmv")
            {
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWVideoDCVM), refExceptedContractType))
                {
                    return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWVideoDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWDefaultVideoViewVM)) : null);
                }
            }
            // Covers .avi, .mp4, .mpg, .mpeg, .mov and .webm with the same IFWVideoDCVM component
            // as above, but with IFWVlcVideoViewVM as the view.
            if (strFileType == ".wmv" || strFileType == ".avi" || strFileType == ".mp4" || strFileType == ".mpg" || strFileType == ".mpeg" || strFileType == ".mov" || strFileType == ".webm")
            {
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWVideoDCVM), refExceptedContractType))
                {
                    return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWVideoDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWVlcVideoViewVM)) : null);
                }
            }
            // All of these audio extensions, including .cda, .aif, .aifc, .aiff, .wma and .mid,
            // resolve to IFWAudioDCVM with the default audio view.
            if (strFileType == ".mp3" || strFileType == ".wav" || strFileType == ".cda" || strFileType == ".aif" || strFileType == ".aifc" || strFileType == ".aiff" || strFileType == ".wma" || strFileType == ".mid")
            {
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWAudioDCVM), refExceptedContractType))
                {
                    return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWAudioDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWDefaultAudioViewVM)) : null);
                }
            }
            // XPS and PDF use different component types but share IFWVerticalDocumentViewVM as
            // their view.
            if (strFileType == ".xps")
            {
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWXpsDocumentDCVM), refExceptedContractType))
                {
                     var uriResult = new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWXpsDocumentDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWVerticalDocumentViewVM)) : null);

                     return uriResult;
                }
            }
            if (strFileType == ".pdf")
            {
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWPdfDocumentDCVM), refExceptedContractType))
                {
                    var uriResult = new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                       refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWPdfDocumentDCVM)) : null,
                       refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWVerticalDocumentViewVM)) : null);

                    return uriResult;
                }
            }
            //cf case 11995
            if (strFileType.ToLower() == ".xaml")
            {
                // A .xaml file is treated here only as a 3D object, IFWObject3DDCVM, with the
                // default 3D object view.
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWObject3DDCVM), refExceptedContractType))
                {
                    return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWObject3DDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWDefaultObject3DViewVM)) : null);
                }
            }
            // A .dll file is treated as a XAML storyboard, IFWXamlStoryboardDCVM, with
            // IFWDefaultXamlStoryboardViewVM as its view.
            if (strFileType == ".dll")
            {
                if (refExceptedContractType == null || IFWTypeHelper.IsInheritingType(typeof(IFWXamlStoryboardDCVM), refExceptedContractType))
                {
                    return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                        refUriResolutionConfiguration.ShallResolveDomainComponent ? ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(IFWXamlStoryboardDCVM)) : null,
                        refUriResolutionConfiguration.ShallResolveAssetView ? ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(typeof(IFWDefaultXamlStoryboardViewVM)) : null);
                }
            }
            
            // Reached when the extension is unknown, or when every branch whose extension matched
            // rejected the requested contract type.
            return null;
        }

        public override bool FinalizeUriResolution(IFWUriResolutionInfos refResolutionInfo, IFWUriResolutionResult refResult)
        {
            bool bRet = false;

            // Nothing is assigned unless domain components were resolved. The else-if chain then
            // sets Source only for the first of these types that the component casts to, and
            // returns true in that case.
            if (refResolutionInfo.UriResolutionConfiguration.ShallResolveDomainComponent)
            {
                // For example, an IFWImageDCVM created for photo.jpg has its Source set to that
                // same URI.
                if (refResult.DomainComponent as IFWImageDCVM != null)
                {
                    (refResult.DomainComponent as IFWImageDCVM).Source = refResolutionInfo.Uri;
                    bRet = true;
                }
                else if (refResult.DomainComponent as IFWVideoDCVM != null)
                {
                    (refResult.DomainComponent as IFWVideoDCVM).Source = refResolutionInfo.Uri;
                    bRet = true;
                }
                else if (refResult.DomainComponent as IFWAudioDCVM != null)
                {
                    (refResult.DomainComponent as IFWAudioDCVM).Source = refResolutionInfo.Uri;
                    bRet = true;
                }
                else if (refResult.DomainComponent as IFWXpsDocumentDCVM != null)
                {
                    (refResult.DomainComponent as IFWXpsDocumentDCVM).Source = refResolutionInfo.Uri;
                    bRet = true;
                }
                else if (refResult.DomainComponent as IFWPdfDocumentDCVM != null)
                {
                    (refResult.DomainComponent as IFWPdfDocumentDCVM).Source = refResolutionInfo.Uri;
                    bRet = true;
                }
                else if (refResult.DomainComponent as IFWObject3DDCVM != null)//cf case 11995
                {
                    (refResult.DomainComponent as IFWObject3DDCVM).Source = refResolutionInfo.Uri;
                    bRet = true;
                }
                else if (refResult.DomainComponent as IFWXamlStoryboardDCVM != null)//animation 2D
                {
                    (refResult.DomainComponent as IFWXamlStoryboardDCVM).Source = refResolutionInfo.Uri;
                    bRet = true;
                }
            }

            // false means either domain components were not resolved or the result held none of
            // this resolver's component types.
            return bRet;
        }
        #endregion
    }
}
