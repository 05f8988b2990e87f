using System;
using SellaNex.Assets.Infos;

namespace SellaNex.Assets.Services.UriResolving
{
    /// <summary>
    /// Represents container of informations expected to be resolved
    /// Used to prevent from having to load domaincomponents or assetviews
    /// before knowing if they actually were the desired one
    /// The Existing Uri stays but could be used to extract informations of the compliant assets
    /// (thanks http://tools.ietf.org/html/rfc3986 http://tools.ietf.org/html/rfc6570)
    /// </summary>
    public class IFWUriResolutionInfos
    {
        #region Properties

        /// <summary>
        /// Uri which was used to resolve this resolution info
        /// </summary>
        public Uri Uri { get; protected set; }


        /// <summary>
        /// Type to be excepted on resolution
        /// </summary>
        public Type ExceptedType { get; protected set; }


        /// <summary>
        /// Configuration with informations about wanted resolutions
        /// </summary>
        public IFWUriResolutionConfiguration UriResolutionConfiguration { get; protected set; }

        /// <summary>
        /// When null, IFWUriResolver.Resolve creates no domain component, even if the configuration
        /// asks for one.
        /// </summary>
        public IFWDomainComponentInfos DomainComponentInfos { get; protected set; }

        /// <summary>
        /// When null, Resolve uses the default asset view for ExceptedType, or for the created
        /// domain component when ExceptedType is null.
        /// </summary>
        public IFWAssetViewInfos AssetViewInfos { get; protected set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="refUri">The Uri resolved to get these resolution infos</param>
        /// <param name="typExceptedType">Type excepted on resolution</param>
        /// <param name="refUriResolutionConfiguration">The informations about wanted explicit resolutions</param>
        /// <param name="refDomainComponentInfos">If not null, informs about the expected compliant domain component</param>
        /// <param name="refAssetViewInfos">If not null, informs about the expected compliant asset view</param>
        public IFWUriResolutionInfos(Uri refUri, Type typExceptedType, IFWUriResolutionConfiguration refUriResolutionConfiguration, IFWDomainComponentInfos refDomainComponentInfos, IFWAssetViewInfos refAssetViewInfos)
        {
            // Values are stored as given, with no checks. Resolve reads UriResolutionConfiguration
            // without a null check, so it must be set for resolution to succeed.
            Uri = refUri;
            ExceptedType = typExceptedType;
            UriResolutionConfiguration = refUriResolutionConfiguration;
            DomainComponentInfos = refDomainComponentInfos;
            AssetViewInfos = refAssetViewInfos;
        }
        #endregion
    }
}
