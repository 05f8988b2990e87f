/*
 * Holds the domain component and asset view produced by a resolution, either of which may be null.
 * It keeps one reference on each non-null object for its lifetime: the constructor adds the
 * reference and Dispose releases it.
 */
using System;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.DomainComponents;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Services.UriResolving
{
    public class IFWUriResolutionResult : IDisposable
    {
        #region Properties

        /// <summary>
        /// An instantiated uri from a Resolution Info if requested
        /// </summary>
        public IFWDomainComponentVM DomainComponent { get; protected set; }

        /// <summary>
        /// An instantiated uri from a Resolution Info if requested
        /// </summary>
        public IFWAssetViewVM AssetView { get; protected set; }


        /// <summary>
        /// Adds exactly one reference per non-null object; each must be matched by a single
        /// Dispose.
        /// </summary>
        public IFWUriResolutionResult(IFWDomainComponentVM refDomainComponent, IFWAssetViewVM refAssetView)
        {
            DomainComponent = refDomainComponent;
            AssetView = refAssetView;

            if (DomainComponent != null)
            {
                DomainComponent.AddReference();
            }

            if (AssetView != null)
            {
                AssetView.AddReference();
            }
        }
        #endregion

        #region Methods

        #region API

        /// <summary>
        /// Each property is cleared after its reference is released, so a second Dispose releases
        /// nothing again.
        /// </summary>
        public void Dispose()
        {
            if (DomainComponent != null)
            {
                DomainComponent.RemoveReference();
                DomainComponent = null;
            }

            if (AssetView != null)
            {
                AssetView.RemoveReference();
                AssetView = null;
            }
        }
        #endregion

        #endregion
    }
}
