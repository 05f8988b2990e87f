/*
 * Edits a time span trigger argument whose upper bound follows the duration of a video. The
 * constructor looks up a design composite definition for the argument's owning model and takes its
 * runtime instance as the owner asset. Setting the owner asset takes the video from the asset's
 * domain component and watches for later component changes. Setting the video watches its source
 * and asks the media helper for video infos, whose callback sets MaxValue. Each of the three
 * properties follows the same order in its setter: validate, store, handle, notify, raise.
 */
using System;
using SellaNex.Assets.Assets;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Helpers;
using SellaNex.Helpers.MediaInfos;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Time span trigger argument editor
    /// </summary>
    public class RangeTimeSpanTriggerArgumentEditor : DefaultTriggerArgumentEditor
    {
        #region MaxValue

        /// <summary>
        /// Starts at TimeSpan.MaxValue, which UpdateMaxValue also assigns whenever no duration can
        /// be obtained, so the range is open-ended until a duration arrives.
        /// </summary>
        protected TimeSpan m_refMaxValue = TimeSpan.MaxValue;

        /// <summary>
        /// Maximum value of the time span
        /// </summary>
        public TimeSpan MaxValue
        {
            get
            {
                return this.m_refMaxValue;
            }
            set
            {
                TimeSpan refoldValue = this.m_refMaxValue;
                // ValidateMaxValueChange rejects an identical value, so setting the same duration
                // twice raises neither PropertyChanged nor MaxValueChanged.
                if (this.ValidateMaxValueChange(refoldValue, value))
                {
                    this.m_refMaxValue = value;
                    // The handler runs after the field is stored but before the notifications, so
                    // an override already sees the new value and listeners hear about it only
                    // afterwards.
                    this.HandleMaxValueChanged(refoldValue, this.m_refMaxValue);

                    this.NotifyPropertyChanged("MaxValue");
                    this.RaiseMaxValueChanged(refoldValue, this.m_refMaxValue);
                }
            }
        }
        /// <summary>
        /// Occurs after the maximum value change
        /// </summary>
        public event IFWPropertyChangedEventHandler<TimeSpan> MaxValueChanged;

        /// <summary>
        /// Raise a MaxValue Changed event
        /// </summary>
        protected void RaiseMaxValueChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (this.MaxValueChanged != null)
                this.MaxValueChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Validates the max value
        /// </summary>
        protected virtual bool ValidateMaxValueChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
        {
            // TimeSpan equality compares ticks, so only a real change in duration passes.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Method executed when the max value has changed
        /// </summary>
        protected virtual void HandleMaxValueChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
        }
        #endregion

        #region Video

        protected IFWVideoDCVM m_refVideo;
        /// <summary>
        /// Gets the video
        /// </summary>
        public IFWVideoDCVM Video
        {
            get
            {
                return this.m_refVideo;
            }
            set
            {
                IFWVideoDCVM refoldValue = this.m_refVideo;
                // Reference comparison means reassigning the same video instance does nothing,
                // which keeps HandleVideoChanged from adding a second reference and a second
                // SourceChanged subscription.
                if (this.ValidateVideoChange(refoldValue, value))
                {
                    this.m_refVideo = value;
                    this.HandleVideoChanged(refoldValue, this.m_refVideo);

                    this.NotifyPropertyChanged("Video");
                    this.RaiseVideoChanged(refoldValue, this.m_refVideo);
                }
            }
        }
        /// <summary>
        /// Occurs after the video change
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWVideoDCVM> VideoChanged;

        /// <summary>
        /// Raise a video Changed event
        /// </summary>
        protected void RaiseVideoChanged(IFWVideoDCVM refOldValue, IFWVideoDCVM refNewValue)
        {
            if (this.VideoChanged != null)
                this.VideoChanged(this, new IFWPropertyChangedEventArgs<IFWVideoDCVM>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Validates the video change
        /// </summary>
        protected virtual bool ValidateVideoChange(IFWVideoDCVM refOldValue, IFWVideoDCVM refRequestedValue)
        {
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Method executed when the video has changed
        /// </summary>
        protected virtual void HandleVideoChanged(IFWVideoDCVM refOldValue, IFWVideoDCVM refNewValue)
        {
            // The old video is detached before the new one is attached; the reference key must be
            // identical in AddReference and RemoveReference so the counts pair up.
            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= this.OnVideoSourceChanged;
                refOldValue.RemoveReference("RTSpTrArEd_V");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("RTSpTrArEd_V");
                refNewValue.SourceChanged += this.OnVideoSourceChanged;
            }

            // Also runs when the new video is null, which resets MaxValue to TimeSpan.MaxValue.
            this.UpdateMaxValue(refNewValue);
        }
        #endregion

        #region OwnerAsset

        protected IFWAssetVM m_refOwnerAsset;
        /// <summary>
        /// Gets the owner asset
        /// </summary>
        public IFWAssetVM OwnerAsset
        {
            get
            {
                return this.m_refOwnerAsset;
            }
            set
            {
                IFWAssetVM refoldValue = this.m_refOwnerAsset;
                if (this.ValidateOwnerAssetChange(refoldValue, value))
                {
                    this.m_refOwnerAsset = value;
                    this.HandleOwnerAssetChanged(refoldValue, this.m_refOwnerAsset);

                    this.NotifyPropertyChanged("OwnerAsset");
                    this.RaiseOwnerAssetChanged(refoldValue, this.m_refOwnerAsset);
                }
            }
        }
        /// <summary>
        /// Occurs after the owner asset change
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAssetVM> OwnerAssetChanged;

        /// <summary>
        /// Raise a owner asset Changed event
        /// </summary>
        protected void RaiseOwnerAssetChanged(IFWAssetVM refOldValue, IFWAssetVM refNewValue)
        {
            if (this.OwnerAssetChanged != null)
                this.OwnerAssetChanged(this, new IFWPropertyChangedEventArgs<IFWAssetVM>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Validates the owner asset change
        /// </summary>
        protected virtual bool ValidateOwnerAssetChange(IFWAssetVM refOldValue, IFWAssetVM refRequestedValue)
        {
            // Reference comparison, so assigning the same asset again neither re-adds its
            // reference nor duplicates the DomainComponentChanged subscription.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Method executed when the owner asset has changed
        /// </summary>
        protected virtual void HandleOwnerAssetChanged(IFWAssetVM refOldValue, IFWAssetVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.DomainComponentChanged -= this.OnDomainComponentChanged;
                // Pairs with AddReference(null) below; both sides must use the same key.
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference(null);
                // A domain component that is not a video yields null, so Video is cleared and
                // MaxValue returns to TimeSpan.MaxValue. When the new asset is null this block is
                // skipped and Video keeps its current value.
                var video = refNewValue.DomainComponent as IFWVideoDCVM;
                this.Video = video;
                // Subscribed only after Video is assigned, so the initial video comes from the
                // direct read above and later replacements come through OnDomainComponentChanged.
                refNewValue.DomainComponentChanged += this.OnDomainComponentChanged;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeTimeSpanTriggerArgumentEditor"/> class.
        /// </summary>
        public RangeTimeSpanTriggerArgumentEditor(IIFWServicesLocator refServicesLocator, DesignTriggerArgumentVM refDesignTriggerArgument)
            : base(refServicesLocator, refDesignTriggerArgument)
        {
            // Without an owner and owner model no asset is looked up, and MaxValue stays at
            // TimeSpan.MaxValue.
            if (refDesignTriggerArgument.Owner != null && refDesignTriggerArgument.Owner.OwnerModel != null)
            {
                var owningModel = refDesignTriggerArgument.Owner.OwnerModel;
                var dclDes = this.ServicesLocator.Resolve<Interfaces.Services.IDesignCompositeManager>()
                                .GetDesignCompositeDefinition(owningModel, "RTSTAE_Ctor");
                if (dclDes != null)
                {
                    // If the runtime instance is not an IFWAssetVM this assigns null, which equals
                    // the current null field and so changes nothing.
                    this.OwnerAsset = dclDes.RuntimeInstanceId as IFWAssetVM;
                    // The definition's reference is released under the same key that was passed to
                    // the lookup; the asset itself keeps the reference added by
                    // HandleOwnerAssetChanged.
                    dclDes.RemoveReference("RTSTAE_Ctor");
                }
            }
        }

        /// <summary>
        /// Called when [domain component changed].
        /// </summary>
        private void OnDomainComponentChanged(object sender, IFWPropertyChangedEventArgs<IFWDomainComponentVM> args)
        {
            // A replacement component that is not a video sets Video to null, which unsubscribes
            // the old video and resets MaxValue.
            this.Video = args.NewValue as IFWVideoDCVM;
        }

        /// <summary>
        /// Called when [source changed].
        /// </summary>
        private void OnVideoSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // Reads the current Video rather than the sender, so the stale-result check in
            // UpdateMaxValue compares against the video the editor holds now.
            this.UpdateMaxValue(Video);
        }
        
        /// <summary>
        /// Updates the MaxValue property on initialize or if the video source change
        /// </summary>
        private void UpdateMaxValue(IFWVideoDCVM video)
        {
            if (video != null && video.Source != null)
            {
                    try
                    {
                        // The source is captured in a local so the callback can tell whether it
                        // still describes the video's current source.
                        var videoUri = video.Source;
                        IFWMediaHelper.GetVideoInfos(videoUri, delegate(IFWVideoInfos infos)
                        {
                            // Discards stale results: if video A is requested and Video is then
                            // set to B, or A's source changes before the callback runs, A's
                            // duration is ignored and only the newer request can set MaxValue.
                            if (infos != null && ReferenceEquals(this.m_refVideo, video) && object.Equals(video.Source, videoUri))
                            {
                                // Goes through the setter, so a duration equal to the current
                                // MaxValue raises no events.
                                this.MaxValue = infos.Duration;
                            }
                        }, true);
                    }
                    catch (Exception)
                    {
                        // If getting the video infos throws, the failure is logged and the bound
                        // falls back to TimeSpan.MaxValue.
                        IFWLoggerHelper.WriteDebugEntry(null, "Unable to get duration of the video '" + video.Source + "'.", IFWLogPriority.Medium);
                        this.MaxValue = TimeSpan.MaxValue;
                    }
                
            }
            else
                this.MaxValue = TimeSpan.MaxValue;
        }

        /// <summary>
        /// Release unmanaged resources and perform other cleanup operations before the
        /// <see cref="IFWDisposable" /> is reclaimed by garbage collection.
        /// </summary>
        public override void Dispose()
        {
            // Video is cleared separately because clearing OwnerAsset skips the video block for a
            // null asset; setting Video to null removes the SourceChanged handler and the video
            // reference, and setting OwnerAsset to null then removes the asset's handler and
            // reference before the base cleanup.
            this.Video = null;
            this.OwnerAsset = null;

            base.Dispose();
        }
    }
}
