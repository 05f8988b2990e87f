/*
 * A pair of flags telling the resolver which objects to build. The setters are protected, so only
 * the constructor or a subclass can change them. The resolver's default overload passes true for
 * both.
 */
namespace SellaNex.Assets.Services.UriResolving
{
    /// <summary>
    /// Represents a configuration informing about desired targets to be resolved
    /// </summary>
    public class IFWUriResolutionConfiguration
    {
        #region Properties

        public bool ShallResolveDomainComponent { get; protected set; }

        public bool ShallResolveAssetView { get; protected set; }
        #endregion

        #region Constructors

        public IFWUriResolutionConfiguration(bool bShallResolveDomainComponent, bool bShallResolveAssetView)
        {
            ShallResolveDomainComponent = bShallResolveDomainComponent;
            ShallResolveAssetView = bShallResolveAssetView;
        }
        #endregion
    }
}
