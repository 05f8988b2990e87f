/*
 * Wraps a GMap.NET map provider so that tile requests can go through an optional memory tile
 * cache, and so that each returned tile image carries a shared display configuration. The caching
 * service is resolved whenever a new services locator is assigned. The public constructor also
 * wraps the wrapped provider's overlays when there is more than one of them. Setting
 * ServicesLocator or PureImageConfiguration passes the value down to those overlay wrappers.
 * PureImageConfiguration must be set before GetTileImage is called, because it is read there
 * without a null check.
 */
namespace SellaNex.Maps.Controls.GreatMaps.Providers
{
    using System;
    using GMap.NET;
    using GMap.NET.MapProviders;
    using SellaNex.Maps.Controls.GreatMaps.Cache;
    using SellaNex.Maps.Controls.GreatMaps.TileProxy;
    using SellaNex.Maps.Controls.GreatMaps.Cache.Services;
    using SellaNex.ServicesLocator.Interfaces;

    public class IFWGreatMapsProviderWrapper : GMapProvider, IDisposable, IIFWServicesClient
    {
        protected readonly GMapProvider m_refWrappedProvider;

        protected IIFWServicesLocator m_refServicesLocator;
        protected IFWGreatMapsPureImageConfiguration m_refPureImageConfiguration;

        /// <summary>
        /// Null when the locator is null or does not offer the service; every cache read and write
        /// is then skipped.
        /// </summary>
        protected IIFWTileCachingService m_refTileCachingService;
        /// <summary>
        /// Built only by the constructor, and only when overlay wrapping is on and the wrapped
        /// provider has more than one overlay; otherwise it stays null.
        /// </summary>
        private GMapProvider[] _overlays;

        public IIFWServicesLocator ServicesLocator {
            get {
                return m_refServicesLocator;
            }
            set {
                var refOldValue = m_refServicesLocator;

                // The handler runs only on a reference change, so assigning the same locator again
                // does not re-resolve the service or touch the overlays.
                if (m_refServicesLocator != value) {
                    m_refServicesLocator = value;
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        /// <summary>
        /// Resolves the caching service from the new locator and then hands the locator to each
        /// overlay wrapper, whose own setter repeats the resolution for that layer.
        /// </summary>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (refNewValue != null && refNewValue.HasService<IIFWTileCachingService>()) {
                m_refTileCachingService = refNewValue.Resolve<IIFWTileCachingService>();
            }
            else {
                m_refTileCachingService = null;
            }

            if (_overlays != null) {
                foreach (var item in _overlays) {
                    var refGMapProvider = item as IFWGreatMapsProviderWrapper;

                    if (refGMapProvider != null) {
                        refGMapProvider.ServicesLocator = refNewValue;
                    }
                }
            }
        }

        public IFWGreatMapsPureImageConfiguration PureImageConfiguration {
            get {
                return m_refPureImageConfiguration;
            }
            set {
                // There is no change check: the value is stored and forwarded every time, so all
                // layers end up sharing one configuration instance.
                m_refPureImageConfiguration = value;

                if (_overlays != null) {
                    foreach (var item in _overlays) {
                        var refGMapProvider = item as IFWGreatMapsProviderWrapper;

                        if (refGMapProvider != null) {
                            refGMapProvider.PureImageConfiguration = m_refPureImageConfiguration;
                        }
                    }
                }
            }
        }

        public IFWGreatMapsProviderWrapper(GMapProvider wrappedProvider) : this(wrappedProvider, true)
        {
        }

        /// <summary>
        /// Each wrapper has its own identity, separate from the wrapped provider's id.
        /// </summary>
        private readonly Guid id = Guid.NewGuid();

        /// <summary>
        /// Overlay wrappers are created with wrapOverlays false, so they do not wrap their own
        /// overlays in turn. A null provider throws ArgumentNullException.
        /// </summary>
        protected IFWGreatMapsProviderWrapper(GMapProvider wrappedProvider, bool wrapOverlays)
        {
            if (wrappedProvider == null) {
                throw new ArgumentNullException("wrappedProvider");
            }

            // With zero or one overlay nothing is wrapped. A hybrid provider listing a satellite
            // layer and a label layer gets two wrappers.
            if (wrapOverlays && wrappedProvider.Overlays != null && wrappedProvider.Overlays.Length > 1) {
                var lstOverlays = new System.Collections.Generic.List<GMapProvider>();

                foreach (var item in wrappedProvider.Overlays) {
                    lstOverlays.Add(new IFWGreatMapsProviderWrapper(item, false));
                }

                _overlays = lstOverlays.ToArray();
            }

            m_refWrappedProvider = wrappedProvider;
            Copyright = wrappedProvider.Copyright;
            MaxZoom = m_refWrappedProvider.MaxZoom;
            MinZoom = m_refWrappedProvider.MinZoom;
        }

        /// <summary>
        /// Returns null while the configuration is hidden. Otherwise it tries the cache first,
        /// falls back to the wrapped provider on a miss, stores the fetched bytes, and attaches the
        /// configuration to whatever image it returns.
        /// </summary>
        public override PureImage GetTileImage(GPoint pos, int zoom)
        {
            if (!PureImageConfiguration.IsVisisble) {
                return null;
            }

            IFWGreatMapsPureImage refPureImage = null;

            //Check if the provider exposes the url
            Uri uri = null;

            // Only providers implementing IIFWGMapProviderExtended expose a tile URL. Any failure
            // while building it is swallowed, and the cache is then called with a null uri.
            if (m_refWrappedProvider is IIFWGMapProviderExtended) {
                try {
                    var strUrl = ((IIFWGMapProviderExtended)m_refWrappedProvider).MakeTileImageUrl(pos, zoom, string.Empty);
                    uri = new Uri(strUrl, UriKind.RelativeOrAbsolute);
                }
                catch {

                }
            }

            var refData = default(byte[]);

            if (m_refTileCachingService != null) {
                refData = m_refTileCachingService.GetTileFromMemoryCache(PureImageConfiguration.CacheType, m_refWrappedProvider.DbId, uri, pos.X, pos.Y, zoom);
            }

            // A cache hit needs TileImageProxy to rebuild the image. A result that is not an
            // IFWGreatMapsPureImage counts as a miss.
            if (refData != null && TileImageProxy != null) {
                refPureImage = TileImageProxy.FromArray(refData) as IFWGreatMapsPureImage;
            }

            if (refPureImage == null) {
                try {
                    // An exception, or an image of another type, leaves the result null; null is
                    // then returned and nothing is cached.
                    refPureImage = m_refWrappedProvider.GetTileImage(pos, zoom) as IFWGreatMapsPureImage;
                }
                catch (Exception) {
                    refPureImage = null;
                }

                if (refPureImage != null && m_refTileCachingService != null) {
                    // The cache receives the image's Data bytes, keyed the same way as the lookup
                    // above, so a later request for this tile can be served from memory.
                    m_refTileCachingService.AddTileToMemoryCache(PureImageConfiguration.CacheType, m_refWrappedProvider.DbId, uri, pos.X, pos.Y, zoom, refPureImage.Data.GetBuffer());
                }
            }

            if (refPureImage != null) {
                // Setting the configuration registers the image with it and immediately applies
                // the current visibility and opacity.
                refPureImage.Configuration = PureImageConfiguration;
            }

            return refPureImage;
        }

        public override Guid Id {
            get { return id; }
        }

        public override string Name {
            get { return m_refWrappedProvider.Name; }
        }

        public override PureProjection Projection {
            get { return m_refWrappedProvider.Projection; }
        }

        /// <summary>
        /// When no overlays were wrapped, a new single-element array holding this wrapper is
        /// returned on each call.
        /// </summary>
        public override GMapProvider[] Overlays {
            get {
                if (_overlays != null) {
                    return _overlays;
                }
                return new GMapProvider[] { this };
            }
        }

        /// <summary>
        /// Unregisters this provider through the helper and drops the cache service. The wrapped
        /// provider and the overlay wrappers are left as they are.
        /// </summary>
        public virtual void Dispose()
        {
            IFWGreatMapsHelper.UnreferenceMapProvider(this);
            m_refTileCachingService = null;
        }
    }
}
