/*
 * Holds display settings shared by tile images (visibility, opacity and cache type) and raises a
 * typed event for each accepted change. For visibility and opacity it also calls UpdateImage on
 * every associated image. Images join through AddAssociatedImage when their Configuration is set
 * and leave through RemoveAssociatedImage. The list is guarded by lock(this), and notification
 * walks a copy taken under the lock, so the updates themselves run outside it.
 */
namespace SellaNex.Maps.Controls.GreatMaps.TileProxy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SellaNex.Maps.Common;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Maths;

    public class IFWGreatMapsPureImageConfiguration : IDisposable
    {
        public event IFWPropertyChangedEventHandler<bool> IsVisisbleChanged;
        public event IFWPropertyChangedEventHandler<float> OpacityChanged;
        public event IFWPropertyChangedEventHandler<IFWTileCacheType> CacheTypeChanged;

        /// <summary>
        /// Smallest opacity step that is accepted here; images also use it to decide whether to
        /// recompute their faded bitmap.
        /// </summary>
        public const float OpacityMinChange = 0.03f;

        protected bool m_refIsVisisble = true;
        protected float m_refOpacity = 1.0f;
        protected IFWTileCacheType m_refCacheType;

        private List<SellaNex.Maps.Controls.GreatMaps.TileProxy.IFWGreatMapsPureImage> _associatedImages = new List<SellaNex.Maps.Controls.GreatMaps.TileProxy.IFWGreatMapsPureImage>();

        
        public bool IsVisisble {
            get {
                return m_refIsVisisble;
            }
            set {
                var refOldValue = m_refIsVisisble;

                // Only a real change is stored; the event is raised first and the images are
                // refreshed after.
                if (ValidateIsVisisbleChange(refOldValue, value)) {
                    m_refIsVisisble = value;
                    RaiseIsVisisbleChanged(refOldValue, m_refIsVisisble);
                    NotifyAssociatedImages();
                }
            }
        }

        protected void RaiseIsVisisbleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVisisbleChanged != null) {
                IsVisisbleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsVisisbleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        public float Opacity {
            get {
                return m_refOpacity;
            }
            set {
                var refOldValue = m_refOpacity;

                // Same order as for visibility: store, raise OpacityChanged, then refresh the
                // associated images.
                if (ValidateOpacityChange(refOldValue, value)) {
                    m_refOpacity = value;
                    RaiseOpacityChanged(refOldValue, m_refOpacity);
                    NotifyAssociatedImages();
                }
            }
        }

        protected void RaiseOpacityChanged(float refOldValue, float refNewValue)
        {
            if (OpacityChanged != null) {
                OpacityChanged(this, new IFWPropertyChangedEventArgs<float>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateOpacityChange(float refOldValue, float refRequestedValue)
        {
            // Exactly 0 or 1, as judged by IFWMathHelper.Equal, is accepted even if unchanged; any
            // other value needs a step over 0.03. So 0.50 to 0.52 is ignored and the value stays
            // 0.50, 0.50 to 0.54 is accepted, and 0.98 to 1.0 is accepted.
            return IFWMathHelper.Equal(refRequestedValue, 0.0f) || IFWMathHelper.Equal(refRequestedValue, 1.0f) || Math.Abs(refOldValue - refRequestedValue) > OpacityMinChange;
        }

        public IFWTileCacheType CacheType {
            get {
                return m_refCacheType;
            }
            set {
                var refOldValue = m_refCacheType;

                // Cache type changes raise the event but do not refresh images; the provider
                // wrapper reads CacheType on each tile request.
                if (ValidateCacheTypeChange(refOldValue, value)) {
                    m_refCacheType = value;
                    RaiseCacheTypeChanged(refOldValue, m_refCacheType);
                }
            }
        }

        protected void RaiseCacheTypeChanged(IFWTileCacheType refOldValue, IFWTileCacheType refNewValue)
        {
            if (CacheTypeChanged != null) {
                CacheTypeChanged(this, new IFWPropertyChangedEventArgs<IFWTileCacheType>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCacheTypeChange(IFWTileCacheType refOldValue, IFWTileCacheType refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        internal void AddAssociatedImage(IFWGreatMapsPureImage image)
        {
            lock (this) {
                if (_associatedImages != null) {
                    _associatedImages.Add(image);

                    // On reaching 101 entries the oldest 50 are dropped, leaving the newest 51.
                    // Dropped images still point at this configuration but receive no further
                    // updates.
                    if (_associatedImages.Count > 100) {
                        _associatedImages = _associatedImages.Skip(50).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// After Dispose the list is null, so removal does nothing.
        /// </summary>
        internal void RemoveAssociatedImage(IFWGreatMapsPureImage image)
        {
            lock (this) {
                if (_associatedImages != null) {
                    _associatedImages.Remove(image);
                }
            }
        }

        /// <summary>
        /// Copies the list under the lock and calls UpdateImage outside it, so images can join or
        /// leave this list while the updates run.
        /// </summary>
        protected void NotifyAssociatedImages()
        {
            List<IFWGreatMapsPureImage> refAssociatedImages = null;

            lock (this) {
                if (_associatedImages != null) {
                    refAssociatedImages = _associatedImages.ToList();
                }
            }

            if (refAssociatedImages != null) {
                foreach (var item in refAssociatedImages) {
                    item.UpdateImage();
                }
            }
        }

        protected void CleanEventHandlers()
        {
            IsVisisbleChanged = null;
            OpacityChanged = null;
        }

        /// <summary>
        /// Afterwards adding, removing and notifying become no-ops, and visibility and opacity
        /// subscribers are dropped.
        /// </summary>
        public void Dispose()
        {
            lock (this) {
                if (_associatedImages != null) {
                    _associatedImages.Clear();
                    _associatedImages = null;
                }

                CleanEventHandlers();
            }
        }
    }
}
