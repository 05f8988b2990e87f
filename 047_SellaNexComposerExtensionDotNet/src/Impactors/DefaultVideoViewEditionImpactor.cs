/*
 * Drives the visibility of video property editors in the properties panel from other property
 * values. Initialize looks up the sound-control, timeline and idle-image-type properties on the
 * composite, subscribes to their ValueChanged events and runs an initial refresh. Later changes
 * re-run the refresh through the handlers. Clear lets the base clear first, then detaches these
 * handlers and drops the references. Editors are found by name through PropertiesView and are only
 * toggled when found.
 */
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;
using SellaNex.MVVM.ViewModel;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultVideoViewEditionImpactor : TitleAndToolsAndControlsPropertiesViewImpactor
    {
        #region Properties

        /// <summary>
        /// Null when the composite has no property for the "View/IdleImageType" binding path.
        /// Initialize sets it and Clear resets it.
        /// </summary>
        public DesignPropertyVM IdleImageTypeProperty { get; set; }

        public DesignPropertyVM ShowSoundControlProperty { get; set; }

        public DesignPropertyVM ShowTimelineProperty { get; set; }

        #endregion Properties

        #region Methods

        public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            // Base runs first. The lookups below use the inherited Composite, and the refreshes
            // use PropertiesView.
            base.Initialize(refComposite, refPropertiesView);

            // Looked up by category and label. When the property is absent, no handler is attached
            // and no refresh runs for it. When both properties exist the refresh runs twice, which
            // only repeats the same visibility calculation.
            ShowSoundControlProperty = Composite.GetProperty("Visual", "Show sound control");
            if (ShowSoundControlProperty != null)
            {
                ShowSoundControlProperty.ValueChanged += OnShowSoundControlValueChanged;

                UpdateControlsStyleDependencies(true);
            }
            ShowTimelineProperty = Composite.GetProperty("Visual", "Show timeline");
            if (ShowTimelineProperty != null)
            {
                ShowTimelineProperty.ValueChanged += OnShowTimelineValueChanged;

                UpdateControlsStyleDependencies(true);
            }

            // The key passed here is released by RemoveReference right after the handler is
            // attached.
            IdleImageTypeProperty = Composite.GetPropertyForBindingPath("View/IdleImageType", "DVVEI_I");
            if (IdleImageTypeProperty != null)
            {
                IdleImageTypeProperty.ValueChanged += OnIdleImageTypePropertyValueChanged;

                IdleImageTypeProperty.RemoveReference("DVVEI_I");

                // Applies the idle-image rule once, so the panel matches the current value before
                // any change.
                UpdateIdleImageTypeDependencies();
            }
        }

        /// <summary>
        /// Each handler is removed before its property is nulled, so later value changes no longer
        /// reach this impactor through these events.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            if (ShowSoundControlProperty != null)
            {
                ShowSoundControlProperty.ValueChanged -= OnShowSoundControlValueChanged;
                ShowSoundControlProperty = null;
            }
            if (ShowTimelineProperty != null)
            {
                ShowTimelineProperty.ValueChanged -= OnShowTimelineValueChanged;
                ShowTimelineProperty = null;
            }

            if (IdleImageTypeProperty != null)
            {
                IdleImageTypeProperty.ValueChanged -= OnIdleImageTypePropertyValueChanged;
                IdleImageTypeProperty = null;
            }
        }

        protected virtual void OnIdleImageTypePropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateIdleImageTypeDependencies();
        }

        protected void OnShowSoundControlValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateControlsStyleDependencies(true);
        }

        protected void OnShowTimelineValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateControlsStyleDependencies(true);
        }

        /// <summary>
        /// The refresh is skipped when the new value is null; the base handler always runs
        /// afterwards.
        /// </summary>
        protected override void OnShowControlsValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (args.NewValue != null)
            {
                UpdateControlsStyleDependencies(true);
            }
            base.OnShowControlsValueChanged(sender, args);
        }

        /// <summary>
        /// bShowProperties is only passed on to the base. Without ShowControlsProperty nothing else
        /// changes. The flags are read as boxed bools through CurrentValue. Example: with show
        /// controls on, show sound control on and experience style off, bEnable is true and the
        /// four volume icons appear; turning the experience style on hides them.
        /// </summary>
        protected override void UpdateControlsStyleDependencies(bool bShowProperties = true)
        {
            base.UpdateControlsStyleDependencies(bShowProperties);

            if (ShowControlsProperty != null)
            {
                bool bShowControl = (bool)ShowControlsProperty.CurrentValue;
                NamedValueViewVM itemView = null;

                // The tracking bar and volume controller editors follow the show-controls flag
                // alone.
                itemView = PropertiesView.GetPropertyEditor("ShowPositionTrackingBar", null);
                if (itemView != null)
                    itemView.IsVisible = bShowControl;

                itemView = PropertiesView.GetPropertyEditor("ShowVolumeController", null);
                if (itemView != null)
                    itemView.IsVisible = bShowControl;

                if (UseExperienceStyleForControlsProperty != null && ShowSoundControlProperty != null)
                {
                    bool bEnable = bShowControl
                                   && (bool)ShowSoundControlProperty.CurrentValue
                                   && !(bool)UseExperienceStyleForControlsProperty.CurrentValue;

                    // Icon editors are toggled only when they also have a non-null Editor; the
                    // tracking bar font color below needs only the view.
                    itemView = PropertiesView.GetPropertyEditor("MuteIcon", null);
                    if (itemView != null && itemView.Editor != null)
                        itemView.IsVisible = bEnable;

                    itemView = PropertiesView.GetPropertyEditor("VolumeLevel1Icon", null);
                    if (itemView != null && itemView.Editor != null)
                        itemView.IsVisible = bEnable;

                    itemView = PropertiesView.GetPropertyEditor("VolumeLevel2Icon", null);
                    if (itemView != null && itemView.Editor != null)
                        itemView.IsVisible = bEnable;

                    itemView = PropertiesView.GetPropertyEditor("VolumeLevel3Icon", null);
                    if (itemView != null && itemView.Editor != null)
                        itemView.IsVisible = bEnable;
                }

                // Uses the timeline flag with the same rule as the icons. The font color is
                // visible only when controls and timeline are shown and the experience style is
                // off.
                if (UseExperienceStyleForControlsProperty != null && ShowTimelineProperty != null)
                {
                    bool bEnable = bShowControl
                                   && (bool)ShowTimelineProperty.CurrentValue
                                   && !(bool)UseExperienceStyleForControlsProperty.CurrentValue;

                    itemView = PropertiesView.GetPropertyEditor("TrackingBarFontColor", null);
                    if (itemView != null)
                        itemView.IsVisible = bEnable;
                }
            }
        }

        /// <summary>
        /// Does nothing without an idle-image property. InitialView and StartupVideoPosition are
        /// shown only for IFWVideoIdleImageType.VideoFrame, and any other value hides both.
        /// </summary>
        protected virtual void UpdateIdleImageTypeDependencies()
        {
            if (IdleImageTypeProperty == null)
                return;

            IFWVideoIdleImageType idleImageType = (IFWVideoIdleImageType)IdleImageTypeProperty.CurrentValue;

            NamedValueViewVM initialView = PropertiesView.GetPropertyEditor("InitialView", null);
            NamedValueViewVM startupPosition = PropertiesView.GetPropertyEditor("StartupVideoPosition", null);

            if (initialView != null)
                initialView.IsVisible = idleImageType == IFWVideoIdleImageType.VideoFrame;

            if (startupPosition != null)
                startupPosition.IsVisible = idleImageType == IFWVideoIdleImageType.VideoFrame;
        }

        #endregion Methods
    }
}
