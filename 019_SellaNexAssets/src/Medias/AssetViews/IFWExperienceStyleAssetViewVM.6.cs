using System;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Common;
using SellaNex.Attributes;
using SellaNex.SystemCore.Reflection;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.AssetViews;

namespace SellaNex.Assets.Medias.AssetViews
{
    [IFWAssetViewDefinitionAttribute(Name = "ExperienceStyleAsset", ContractType = typeof(IIFWExperienceStyleAssetContract))]
    [IFWComposer(DisplayedName = "Default", IsBrowsable = false)]
    public partial class IFWExperienceStyleAssetViewVM: IFWAssetViewVM<IIFWExperienceStyleAssetContract>, IIFWControlsBarAssetView, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView
     {
        /// <summary>
        /// The handlers are stored in dk through these accessors. Subscribers get the old and new
        /// colour together, which PropertyChanged alone does not give them.
        /// </summary>
        public event IFWPropertyChangedEventHandler<SellaNex.Common.IFWColor> TrackingBarFontColorChanged
        {
            add { dk += value; }
            remove { dk -= value; }
        }
        protected void RaiseTrackingBarFontColorChanged(SellaNex.Common.IFWColor refOldValue, SellaNex.Common.IFWColor refNewValue)
        {
            // With no subscriber the delegate is null, so the call is skipped and a change with no
            // listeners raises nothing.
            if (dk != null)
            {
                dk(this, new IFWPropertyChangedEventArgs<SellaNex.Common.IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This compares references, not colour values. A new IFWColor instance holding the same
        /// colour still counts as a change and goes through the whole sequence. Assigning the same
        /// instance again does nothing. An override that returns false blocks the change: the field
        /// keeps its old value and nothing is raised.
        /// </summary>
        protected virtual bool ValidateTrackingBarFontColorChange(SellaNex.Common.IFWColor refOldValue, SellaNex.Common.IFWColor refRequestedValue)
        { return !ReferenceEquals(refOldValue, refRequestedValue); }
        /// <summary>
        /// This hook does nothing here. It runs after the field is updated and before any
        /// notification, so an override sees the new value in the property and can adjust state
        /// before bindings react.
        /// </summary>
        protected virtual void HandleTrackingBarFontColorChanged(SellaNex.Common.IFWColor refOldValue, SellaNex.Common.IFWColor refNewValue)
        { }

		/// <summary>
        /// Indicates tracking bar font color
        /// </summary>
        [IFWComposer(Description = "Indicates tracking bar font color", DisplayedName = "Timeline font color",
            Category = "Appearance", SubCategory = "Controls style", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public SellaNex.Common.IFWColor TrackingBarFontColor
        {
            get { return m_refTrackingBarFontColor; }
            set
            {
                // The old value is captured before the field is overwritten, so the hook and the
                // event both get the real previous value.
                SellaNex.Common.IFWColor refOldValue = m_refTrackingBarFontColor;
                if (ValidateTrackingBarFontColorChange(refOldValue, value))
                {
                    // The field is assigned before the hook and the notifications run. Anything
                    // that reads the property from inside them therefore sees the new value.
                    m_refTrackingBarFontColor = value;
                    HandleTrackingBarFontColorChanged(refOldValue, m_refTrackingBarFontColor);
                    // The name string must match the property name exactly, or WPF bindings will
                    // not refresh.
                    this.NotifyPropertyChanged("TrackingBarFontColor");
                    // The typed event is raised last, after bindings have been told, so its
                    // listeners can rely on the property already holding the new value.
                    this.RaiseTrackingBarFontColorChanged(refOldValue, m_refTrackingBarFontColor);
                }
            }
        }

        /// <summary>
        /// The handlers are kept in dl. Like the other icon events below, the handler type carries
        /// the previous and new Uri.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> PlayButtonIconChanged
        {
            add { dl += value; }
            remove { dl -= value; }
        }
        protected void RaisePlayButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            // The delegate is null when nobody has subscribed, and then no event is raised.
            if (dl != null)
            {
                dl(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// System.Uri overloads the inequality operator to compare by value. Setting a different
        /// Uri object with the same address is not a change. Going from null to null is ignored,
        /// while null to a Uri, or a Uri to null, is accepted.
        /// </summary>
        protected virtual bool ValidatePlayButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        /// <summary>
        /// This hook is empty here. An override runs after the field holds the new icon and before
        /// bindings are notified.
        /// </summary>
        protected virtual void HandlePlayButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates play button icon
        /// </summary>
        [IFWComposer(Description = "Indicates play button icon", DisplayedName = "Play", Category = "Controls", Role = IFWComposerResourceRole.Picture, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri PlayButtonIcon
        {
            get { return m_refPlayButtonIcon; }
            set
            {
                // The previous icon is kept so that the hook and the event can both report the
                // transition.
                System.Uri refOldValue = m_refPlayButtonIcon;
                if (ValidatePlayButtonIconChange(refOldValue, value))
                {
                    // The new value is stored before any callback runs, so each of them reads the
                    // updated icon.
                    m_refPlayButtonIcon = value;
                    HandlePlayButtonIconChanged(refOldValue, m_refPlayButtonIcon);
                    // This must stay before the typed event, which by then describes a state
                    // bindings have already seen.
                    this.NotifyPropertyChanged("PlayButtonIcon");
                    this.RaisePlayButtonIconChanged(refOldValue, m_refPlayButtonIcon);
                }
            }
        }

		
        public event IFWPropertyChangedEventHandler<System.Uri> PauseButtonIconChanged
        {
            add { dm += value; }
            remove { dm -= value; }
        }
        protected void RaisePauseButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dm != null)
            {
                dm(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This is value equality as for the play icon, so reassigning an equal Uri raises nothing.
        /// </summary>
        protected virtual bool ValidatePauseButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandlePauseButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates pause button icon
        /// </summary>
        [IFWComposer(Description = "Indicates pause button icon", DisplayedName = "Pause", Category = "Controls", Role = IFWComposerResourceRole.Picture, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri PauseButtonIcon
        {
            get { return m_refPauseButtonIcon; }
            set
            {
                System.Uri refOldValue = m_refPauseButtonIcon;
                if (ValidatePauseButtonIconChange(refOldValue, value))
                {
                    m_refPauseButtonIcon = value;
                    // Same order as the play icon: store, hook, binding notification, typed event.
                    HandlePauseButtonIconChanged(refOldValue, m_refPauseButtonIcon);
                    this.NotifyPropertyChanged("PauseButtonIcon");
                    this.RaisePauseButtonIconChanged(refOldValue, m_refPauseButtonIcon);
                }
            }
        }
		
        public event IFWPropertyChangedEventHandler<System.Uri> RewindButtonIconChanged
        {
            add { dn += value; }
            remove { dn -= value; }
        }
        protected void RaiseRewindButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dn != null)
            {
                dn(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Returning false in an override blocks the change completely: the field stays as it was
        /// and no event fires.
        /// </summary>
        protected virtual bool ValidateRewindButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleRewindButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates rewind button icon
        /// </summary>
        [IFWComposer(Description = "Indicates rewind button icon", DisplayedName = "Rewind", Category = "Controls", Role = IFWComposerResourceRole.Picture, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri RewindButtonIcon
        {
            get { return m_refRewindButtonIcon; }
            set
            {
                System.Uri refOldValue = m_refRewindButtonIcon;
                if (ValidateRewindButtonIconChange(refOldValue, value))
                {
                    m_refRewindButtonIcon = value;
                    // The hook runs before NotifyPropertyChanged, so changes it makes land before
                    // the UI refreshes.
                    HandleRewindButtonIconChanged(refOldValue, m_refRewindButtonIcon);
                    this.NotifyPropertyChanged("RewindButtonIcon");
                    this.RaiseRewindButtonIconChanged(refOldValue, m_refRewindButtonIcon);
                }
            }
        }
		
        public event IFWPropertyChangedEventHandler<System.Uri> MuteIconChanged
        {
            add { dp += value; }
            remove { dp -= value; }
        }
        protected void RaiseMuteIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dp != null)
            {
                dp(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Null is accepted as a new value whenever the current icon is not null, so clearing the
        /// icon is a change.
        /// </summary>
        protected virtual bool ValidateMuteIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleMuteIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates mute icon
        /// </summary>
        [IFWComposer(Description = "Indicates mute icon", DisplayedName = "Mute", Category = "Controls", Role = IFWComposerResourceRole.Picture, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri MuteIcon
        {
            get { return m_refMuteIcon; }
            set
            {
                System.Uri refOldValue = m_refMuteIcon;
                if (ValidateMuteIconChange(refOldValue, value))
                {
                    m_refMuteIcon = value;
                    // Same store, hook, notify, raise sequence. Reordering it would let listeners
                    // see the old value.
                    HandleMuteIconChanged(refOldValue, m_refMuteIcon);
                    this.NotifyPropertyChanged("MuteIcon");
                    this.RaiseMuteIconChanged(refOldValue, m_refMuteIcon);
                }
            }
        }
		
        public event IFWPropertyChangedEventHandler<System.Uri> VolumeLevel1IconChanged
        {
            add { dq += value; }
            remove { dq -= value; }
        }
        protected void RaiseVolumeLevel1IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dq != null)
            {
                dq(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The ranges for levels 1 to 3 exist only in the displayed names (0%-33%, 33%-66%,
        /// 66%-100%). This class does not pick a level by volume.
        /// </summary>
        protected virtual bool ValidateVolumeLevel1IconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleVolumeLevel1IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates volume icone level 1
        /// </summary>
        [IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 0%-33%", Category = "Controls", Role = IFWComposerResourceRole.Picture, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri VolumeLevel1Icon
        {
            get { return m_refVolumeLevel1Icon; }
            set
            {
                System.Uri refOldValue = m_refVolumeLevel1Icon;
                if (ValidateVolumeLevel1IconChange(refOldValue, value))
                {
                    m_refVolumeLevel1Icon = value;
                    // The hook receives the field, which already holds the requested value.
                    HandleVolumeLevel1IconChanged(refOldValue, m_refVolumeLevel1Icon);
                    this.NotifyPropertyChanged("VolumeLevel1Icon");
                    this.RaiseVolumeLevel1IconChanged(refOldValue, m_refVolumeLevel1Icon);
                }
            }
        }
		
        public event IFWPropertyChangedEventHandler<System.Uri> VolumeLevel2IconChanged
        {
            add { dr += value; }
            remove { dr -= value; }
        }
        protected void RaiseVolumeLevel2IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dr != null)
            {
                dr(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This is the same value comparison as the other icon properties.
        /// </summary>
        protected virtual bool ValidateVolumeLevel2IconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleVolumeLevel2IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates volume icone level 2
        /// </summary>
        [IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 33%-66%", Category = "Controls", Role = IFWComposerResourceRole.Picture, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri VolumeLevel2Icon
        {
            get { return m_refVolumeLevel2Icon; }
            set
            {
                System.Uri refOldValue = m_refVolumeLevel2Icon;
                if (ValidateVolumeLevel2IconChange(refOldValue, value))
                {
                    m_refVolumeLevel2Icon = value;
                    // The hook runs first so that an override can react before the binding refresh
                    // and the typed event.
                    HandleVolumeLevel2IconChanged(refOldValue, m_refVolumeLevel2Icon);
                    this.NotifyPropertyChanged("VolumeLevel2Icon");
                    this.RaiseVolumeLevel2IconChanged(refOldValue, m_refVolumeLevel2Icon);
                }
            }
        }
		
        public event IFWPropertyChangedEventHandler<System.Uri> VolumeLevel3IconChanged
        {
            add { ds += value; }
            remove { ds -= value; }
        }
        protected void RaiseVolumeLevel3IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (ds != null)
            {
                ds(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This is the same value comparison. An equal Uri leaves state and listeners untouched.
        /// </summary>
        protected virtual bool ValidateVolumeLevel3IconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleVolumeLevel3IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates volume icone level 3
        /// </summary>
        [IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 66%-100%", Category = "Controls", Role = IFWComposerResourceRole.Picture, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri VolumeLevel3Icon
        {
            get { return m_refVolumeLevel3Icon; }
            set
            {
                System.Uri refOldValue = m_refVolumeLevel3Icon;
                if (ValidateVolumeLevel3IconChange(refOldValue, value))
                {
                    m_refVolumeLevel3Icon = value;
                    // The field is assigned before any callback, in the same order as the other
                    // icons.
                    HandleVolumeLevel3IconChanged(refOldValue, m_refVolumeLevel3Icon);
                    this.NotifyPropertyChanged("VolumeLevel3Icon");
                    this.RaiseVolumeLevel3IconChanged(refOldValue, m_refVolumeLevel3Icon);
                }
            }
        }
		
        /// <summary>
        /// The handlers are stored in dt, and this event is raised by
        /// RaiseKeyboardButtonIconChanged after the binding notification.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> KeyboardButtonIconChanged
        {
            add { dt += value; }
            remove { dt -= value; }
        }
        protected void RaiseKeyboardButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dt != null)
            {
                dt(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Overriding this is the way to reject an icon. A false result keeps the previous Uri and
        /// raises nothing.
        /// </summary>
        protected virtual bool ValidateKeyboardButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleKeyboardButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates keyboard button icon
        /// </summary>
        [IFWComposer(Description = "Indicates keyboard button icon", DisplayedName = "Keyboard", Category = "Controls", Role = IFWComposerResourceRole.Picture, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri KeyboardButtonIcon
        {
            get { return m_refKeyboardButtonIcon; }
            set {
                System.Uri refOldValue = m_refKeyboardButtonIcon;
                if (ValidateKeyboardButtonIconChange(refOldValue, value))
                {
                    m_refKeyboardButtonIcon = value;
                    HandleKeyboardButtonIconChanged(refOldValue, m_refKeyboardButtonIcon);
                    // The binding notification comes before the typed event, the same as for the
                    // other properties.
                    this.NotifyPropertyChanged("KeyboardButtonIcon");
                    this.RaiseKeyboardButtonIconChanged(refOldValue, m_refKeyboardButtonIcon);
                }
            }
        }
		
        /// <summary>
        /// Indicates refresh button icon
        /// </summary>
        [IFWComposer(Description = "Indicates refresh button icon", DisplayedName = "Refresh", Category = "Controls", Role = IFWComposerResourceRole.Picture, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri RefreshButtonIcon
        {
            get { return m_refRefreshButtonIcon; }
            set {
                System.Uri refOldValue = m_refRefreshButtonIcon;
                // The validation result gates everything below. A rejected value causes no
                // assignment, no hook call and no notifications.
                if (ValidateRefreshButtonIconChange(refOldValue, value))
                {
                    m_refRefreshButtonIcon = value;
                    // As with the other icons, the field already holds the new Uri when the hook
                    // runs.
                    HandleRefreshButtonIconChanged(refOldValue, m_refRefreshButtonIcon);
                    this.NotifyPropertyChanged("RefreshButtonIcon");
                    // Listeners to this event receive the captured old value and the stored new
                    // one.
                    this.RaiseRefreshButtonIconChanged(refOldValue, m_refRefreshButtonIcon);
                }
            }
        }
    }
}
