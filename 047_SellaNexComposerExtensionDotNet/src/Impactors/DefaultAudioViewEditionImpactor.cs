/*
 * Keeps the audio view's properties panel in step with two Visual properties, "Show sound control"
 * and "Show timeline", on top of the title, tools and controls rules of its base. Initialize looks
 * both up on the composite, subscribes to their ValueChanged events and applies the rules once, so
 * the panel starts out correct. Clear unsubscribes and drops the references. Every change funnels
 * into the same update, which hides the mute and volume icon editors and the tracking bar font
 * colour editor when their feature is off or the experience style is on. This includes the base's
 * Show controls change when its new value is non-null.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultAudioViewEditionImpactor : TitleAndToolsAndControlsPropertiesViewImpactor
    {
        public DesignPropertyVM ShowSoundControlProperty
        {
            get;
            set;
        }

        public DesignPropertyVM ShowTimelineProperty
        {
            get;
            set;
        }


        public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            base.Initialize(refComposite, refPropertiesView);

            // Composite is set by base.Initialize, so the base call above must come first.
            ShowSoundControlProperty = Composite.GetProperty("Visual", "Show sound control");

            if (ShowSoundControlProperty != null)
            {
                ShowSoundControlProperty.ValueChanged += OnShowSoundControlValueChanged;
                // Runs right after subscribing so the panel reflects the current values at once.
                // When both properties exist, the update runs twice with the same result.
                UpdateControlsStyleDependencies();
            }

            ShowTimelineProperty = Composite.GetProperty("Visual", "Show timeline");

            if (ShowTimelineProperty != null)
            {
                ShowTimelineProperty.ValueChanged += OnShowTimelineValueChanged;
                UpdateControlsStyleDependencies();
            }

        }

        public override void Clear()
        {
            base.Clear();

            // Unsubscribing before dropping the reference stops a later value change from reaching
            // this impactor after Clear.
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
        }

        protected void OnShowSoundControlValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateControlsStyleDependencies();
        }

        protected void OnShowTimelineValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateControlsStyleDependencies();
        }

        protected override void OnShowControlsValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // A null new value skips the refresh, but the base handler still runs either way.
            if (args.NewValue != null)
            {
                UpdateControlsStyleDependencies();
            }

            base.OnShowControlsValueChanged(sender, args);
        }

        protected override void UpdateControlsStyleDependencies(bool bShowProperties = true)
        {
            // Base rules run first and the audio and timeline visibility is applied afterwards, so
            // on any editor both touch, the value set here is the one that stays.
            base.UpdateControlsStyleDependencies(bShowProperties);

            // The experience-style property comes from the base. If it or the sound property is
            // null, the audio icon editors keep whatever visibility they already had.
            if (UseExperienceStyleForControlsProperty != null && ShowSoundControlProperty != null)
            {
                // Both values are cast straight to bool, so each property must hold a boxed bool.
                // For example, sound on and experience style off gives true and shows the icons,
                // while experience style on hides them whatever the sound setting.
                bool bShowAudioIcons = (bool)ShowSoundControlProperty.CurrentValue && !((bool)UseExperienceStyleForControlsProperty.CurrentValue);

                NamedValueViewVM refProperty = PropertiesView.GetPropertyEditor("MuteIcon");
                // Editors that are absent, or present without an Editor object, are skipped.
                if (refProperty != null && refProperty.Editor != null)
                    refProperty.IsVisible = bShowAudioIcons;

                refProperty = PropertiesView.GetPropertyEditor("VolumeLevel1Icon");
                if (refProperty != null && refProperty.Editor != null)
                    refProperty.IsVisible = bShowAudioIcons;

                refProperty = PropertiesView.GetPropertyEditor("VolumeLevel2Icon");
                if (refProperty != null && refProperty.Editor != null)
                    refProperty.IsVisible =bShowAudioIcons;

                refProperty = PropertiesView.GetPropertyEditor("VolumeLevel3Icon");
                if (refProperty != null && refProperty.Editor != null)
                    refProperty.IsVisible = bShowAudioIcons;
            }

            if (UseExperienceStyleForControlsProperty != null && ShowTimelineProperty != null)
            {
                // Same rule as the audio icons: the editor shows only when the timeline is on and
                // the experience style is off.
                bool bShowTimelineProperties = (bool)ShowTimelineProperty.CurrentValue && !((bool)UseExperienceStyleForControlsProperty.CurrentValue);

                NamedValueViewVM refProperty = PropertiesView.GetPropertyEditor("TrackingBarFontColor");
                if (refProperty != null)
                    refProperty.IsVisible = bShowTimelineProperties;
            }

        }
    }
}
