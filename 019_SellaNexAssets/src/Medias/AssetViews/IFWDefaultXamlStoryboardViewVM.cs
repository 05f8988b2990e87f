/*
 * Holds the settings and playback state of the default view of a XAML storyboard asset, and talks
 * to that view only through change notifications and request events. Most property setters follow
 * one sequence: keep the old value, decide whether to accept the new one (an equality test, a
 * Validate method, or no check at all), store it, call a Handle hook where one exists, call
 * NotifyPropertyChanged with the property name, and then raise a typed Changed event carrying the
 * old and new values. Play, Pause, Stop and Rewind store nothing; each only raises a request event
 * for whoever subscribes. Outside code can change CurrentState only through SetCurrentState,
 * because that setter is protected. StoryboardEnded and SnapshotTaken are tree events that the
 * base class stores and routes, keyed by IFWTreeEvent objects.
 */
using System;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Features;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Common;
using SellaNex.Maths;
using SellaNex.SystemCore.Reflection;

using IFWProperty = System.Windows.DependencyProperty;
using IFWPropertyMetadata = System.Windows.PropertyMetadata;

namespace SellaNex.Assets.Medias.AssetViews
{
    /// <summary>
    /// The IFWAssetViewDefinition attribute registers this view model under the name
    /// DefaultXamlStoryboard with Priority 0 and ties it to IIFWXamlStoryboardContract, the same
    /// contract the generic base IFWAssetViewVM is closed over. The composer attribute marks the
    /// class itself as not browsable. The implemented interfaces group the title, color, export,
    /// tool and controls-bar settings declared below.
    /// </summary>
    [IFWComposerAttribute(DisplayedName = "Default", IsBrowsable = false)]
    [IFWAssetViewDefinition(
        Name = "DefaultXamlStoryboard",
        Priority = 0,
        ContractType = typeof(IIFWXamlStoryboardContract))]
    /// <summary>
	/// View model of IFWXamlStoryboard asset default view
	/// </summary>
    /// 
    public class IFWDefaultXamlStoryboardViewVM : IFWAssetViewVM<IIFWXamlStoryboardContract>, IIFWTitleConfigurableAssetView, IIFWColorConfigurableAssetView, IIFWExportConfigurableAssetView, IIFWToolAssetView, IIFWControlsBarAssetView
    {
        #region Constants

        /// <summary>
        /// Value of speed minimum
        /// </summary>
        private const Double c_dSPEED_MINIMUM = 0.25d;

        /// <summary>
        /// Value of speed maximum
        /// </summary>
        private const Double c_dSPEED_MAXIMUM = 32d;

        #endregion

        #region Public events


        #region CurrentStateChanged (Property)

        /// <summary>
        /// Raised by the CurrentState setter only when the new state differs from the stored one,
        /// and always after NotifyPropertyChanged("CurrentState"). Handlers receive the previous
        /// and current state in that order.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWXamlStoryboardPlayerState> CurrentStateChanged;

        /// <summary>
        /// Every Raise…Changed method in this class follows this shape: it checks for subscribers
        /// first, so a change with no handlers attached costs nothing, and it wraps the old value
        /// and the new value, in that order, in an IFWPropertyChangedEventArgs of the property's
        /// type.
        /// </summary>
        protected void RaiseCurrentStateChanged(IFWXamlStoryboardPlayerState refOldValue, IFWXamlStoryboardPlayerState refNewValue)
        {
            if (CurrentStateChanged != null)
                CurrentStateChanged(this, new IFWPropertyChangedEventArgs<IFWXamlStoryboardPlayerState>(refOldValue, refNewValue));
        }

        #endregion

        #region PositionChanged (Property)

        /// <summary>
        /// Fired from the public Position setter, so any caller that assigns a different TimeSpan
        /// triggers it. Reassigning an equal TimeSpan is filtered out before this point.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.TimeSpan> PositionChanged;

        protected void RaisePositionChanged(System.TimeSpan refOldValue, System.TimeSpan refNewValue)
        {
            if (PositionChanged != null)
                PositionChanged(this, new IFWPropertyChangedEventArgs<System.TimeSpan>(refOldValue, refNewValue));
        }

        #endregion

        #region AutoplayChanged (Property)

        /// <summary>
        /// Fired when Autoplay actually flips, after HandleAutoplayChanged and the generic property
        /// notification have run.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AutoplayChanged;

        protected void RaiseAutoplayChanged(bool refOldValue, bool refNewValue)
        {
            if (AutoplayChanged != null)
                AutoplayChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region AutoplayOnRewind (Property)

        /// <summary>
        /// Fired when AutoplayOnRewind flips. Its backing field starts at true, so the first real
        /// change is usually to false.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AutoplayOnRewindChanged;

        protected void RaiseAutoplayOnRewindChanged(bool refOldValue, bool refNewValue)
        {
            if (AutoplayOnRewindChanged != null)
                AutoplayOnRewindChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region PlayLoop (Property)

        /// <summary>
        /// Fired when PlayLoop flips, after the HandlePlayLoopChanged hook and
        /// NotifyPropertyChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> PlayLoopChanged;

        protected void RaisePlayLoopChanged(bool refOldValue, bool refNewValue)
        {
            if (PlayLoopChanged != null)
                PlayLoopChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region LoadSource (Property)

        /// <summary>
        /// Fired when LoadSource flips; the field starts at true.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> LoadSourceChanged;

        protected void RaiseLoadSourceChanged(bool refOldValue, bool refNewValue)
        {
            if (LoadSourceChanged != null)
                LoadSourceChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region InitialView (Property)

        /// <summary>
        /// Carries the old and new InitialView Uri. The setter compares the two with System.Uri's
        /// overloaded != operator, so an equal Uri held in a different instance does not fire this
        /// event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> InitialViewChanged;

        protected void RaiseInitialViewChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (InitialViewChanged != null)
                InitialViewChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
        }

        #endregion

        #region PauseWhenHidden (Property)

        /// <summary>
        /// PauseWhenHidden has no Handle hook, so this event and the generic notification are the
        /// only signals of a change.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> PauseWhenHiddenChanged;

        protected void RaisePauseWhenHiddenChanged(bool refOldValue, bool refNewValue)
        {
            if (PauseWhenHiddenChanged != null)
                PauseWhenHiddenChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region Speed (Property)

        /// <summary>
        /// Unlike the boolean events, this fires on every accepted Speed assignment, including one
        /// that repeats the current value, because the setter has no equality test.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> SpeedChanged;

        protected void RaiseSpeedChanged(double refOldValue, double refNewValue)
        {
            if (SpeedChanged != null)
                SpeedChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Accepts any value in the closed interval from c_dSPEED_MINIMUM to c_dSPEED_MAXIMUM and
        /// ignores the old value. Example: 0.25 and 32 both pass, 0.2 fails and is logged, and 2.5
        /// passes, so the stored speed becomes 2.5 and SpeedChanged fires with (previous, 2.5).
        /// Being virtual, a subclass can replace the interval.
        /// </summary>
        protected virtual Boolean ValidateSpeedChange(double refOldValue, double refRequestedValue)
        {
            if (refRequestedValue < c_dSPEED_MINIMUM || refRequestedValue > c_dSPEED_MAXIMUM)
            {
                // The message text is built from the two constants, so it shows the real bounds;
                // the entry goes to the logger resolved through ServicesLocator at High priority.
                Helpers.IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Volume is not within the interval [" + c_dSPEED_MINIMUM + "," + c_dSPEED_MAXIMUM + "]", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                // Returning false makes the Speed setter skip storing and every notification; the
                // caller gets no exception, only this log entry.
                return false;
            }

            return true;
        }

        #endregion

        #region ShowExportButton (Property)

        /// <summary>
        /// The ShowExportButton setter has no equality test, so this event fires on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowExportButtonChanged;

        protected void RaiseShowExportButtonChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowExportButtonChanged != null)
                ShowExportButtonChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region ExportButtonIcon (Property)

        public event IFWPropertyChangedEventHandler<System.Uri> ExportButtonIconChanged;

        protected void RaiseExportButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (ExportButtonIconChanged != null)
                ExportButtonIconChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// System.Uri overloads != to compare by value, so the setter rejects an equal Uri from a
        /// different instance, and also rejects null when the field already holds null. Overriding
        /// this method lets a subclass force or block updates.
        /// </summary>
        protected virtual bool ValidateExportButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty extension point called after the new icon is stored but before
        /// NotifyPropertyChanged and the typed event, so an override sees the new value before any
        /// listener does.
        /// </summary>
        protected virtual void HandleExportButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
        }

        #endregion

        #region ExportButtonIconSelected (Property)

        public event IFWPropertyChangedEventHandler<System.Uri> ExportButtonIconSelectedChanged;

        protected void RaiseExportButtonIconSelectedChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (ExportButtonIconSelectedChanged != null)
                ExportButtonIconSelectedChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Same value test as the export icon: the change passes only when the Uris differ by
        /// System.Uri equality.
        /// </summary>
        protected virtual bool ValidateExportButtonIconSelectedChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Runs between storing the selected icon and notifying listeners; empty here, for
        /// subclasses to fill.
        /// </summary>
        protected virtual void HandleExportButtonIconSelectedChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
        }

        #endregion

        #region ShowTitle (Property)

        /// <summary>
        /// The ShowTitle setter has no equality check, so this fires on every assignment.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowTitleChanged;

        protected void RaiseShowTitleChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowTitleChanged != null)
                ShowTitleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region TitleFlat (Property)

        /// <summary>
        /// Fired only when TitleFlat really changes value.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> TitleFlatChanged;

        protected void RaiseTitleFlatChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (TitleFlatChanged != null)
                TitleFlatChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
        }

        #endregion

        #region TitleRadius (Property)

        /// <summary>
        /// Fired when TitleRadius differs from the stored value according to IFWMathHelper.Equal
        /// rather than ==.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> TitleRadiusChanged;

        protected void RaiseTitleRadiusChanged(Double refOldValue, Double refNewValue)
        {
            if (TitleRadiusChanged != null)
                TitleRadiusChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
        }

        #endregion

        #region TextColor (Property)

        /// <summary>
        /// Fired for every TextColor value that passes ValidateTextColorChange, even one identical
        /// to the current color, because no equality test is made.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TextColorChanged;

        protected void RaiseTextColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TextColorChanged != null)
                TextColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Private and not virtual, unlike ValidateColorChange, so subclasses cannot change how
        /// TextColor is checked. It ignores the old value and accepts a color only if its string
        /// form matches IFWColor.ColorRegex.
        /// </summary>
        private bool ValidateTextColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Validation runs on ToString() output, so whether a color is accepted depends on how
            // IFWColor formats itself as text.
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                // On a failed match the assignment is dropped and only this High-priority debug
                // entry records it.
                Helpers.IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                // Returning false leaves m_refTextColor untouched and suppresses both
                // NotifyPropertyChanged and TextColorChanged.
                return false;
            }

            return true;
        }

        #endregion

        #region TitleFillColor (Property)

        /// <summary>
        /// The TitleFillColor setter filters only the very same object, so a separately built
        /// IFWColor with identical text still fires this event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TitleFillColorChanged;

        protected void RaiseTitleFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TitleFillColorChanged != null)
                TitleFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        #endregion

        #region TitleOutlineColor (Property)

        /// <summary>
        /// Same reference-based filtering as the fill color: only assigning the identical IFWColor
        /// object is ignored.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TitleOutlineColorChanged;

        protected void RaiseTitleOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TitleOutlineColorChanged != null)
                TitleOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        #endregion

        #region ToolButtonsFlat (Property)

        /// <summary>
        /// Fired only when ToolButtonsFlat changes value.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> ToolButtonsFlatChanged;

        /// <summary>
        /// Same subscriber check as the other Raise methods, written with braces.
        /// </summary>
        protected void RaiseToolButtonsFlatChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (ToolButtonsFlatChanged != null)
            {
                ToolButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ToolButtonsShadow (Property)

        /// <summary>
        /// Fired only when ToolButtonsShadow changes value.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> ToolButtonsShadowChanged;

        protected void RaiseToolButtonsShadowChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (ToolButtonsShadowChanged != null)
            {
                ToolButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ToolButtonsRadius (Property)

        /// <summary>
        /// Fired when ToolButtonsRadius differs according to IFWMathHelper.Equal.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ToolButtonsRadiusChanged;

        protected void RaiseToolButtonsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ToolButtonsRadiusChanged != null)
                ToolButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        #endregion

        #region ToolButtonsFillColor (Property)

        /// <summary>
        /// Fired whenever a different IFWColor object is assigned to ToolButtonsFillColor, whether
        /// or not it has the same text.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsFillColorChanged;

        protected void RaiseToolButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsFillColorChanged != null)
                ToolButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        #endregion

        #region ToolButtonsOutlineColor (Property)

        /// <summary>
        /// Fired whenever a different IFWColor object is assigned to ToolButtonsOutlineColor.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsOutlineColorChanged;

        protected void RaiseToolButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsOutlineColorChanged != null)
                ToolButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        #endregion

        #region IsToolActivated (Property)

        /// <summary>
        /// Fired after HandleIsToolActivatedChanged and the generic notification, once
        /// ValidateIsToolActivatedChange has let the change through.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsToolActivatedChanged;

        protected void RaiseIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsToolActivatedChanged != null)
                IsToolActivatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Default rule: accept only a real flip, so assigning the current value does nothing. An
        /// override can veto activation or deactivation.
        /// </summary>
        protected virtual Boolean ValidateIsToolActivatedChange(Boolean refOldValue, Boolean refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty hook that runs with the new value already stored, before listeners hear about the
        /// change.
        /// </summary>
        protected virtual void HandleIsToolActivatedChanged(Boolean refOldValue, Boolean refNewValue)
        {
        }

        #endregion

        #region ToolButtonsActivatedColor (Property)

        /// <summary>
        /// Reference-filtered like the other color events.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsActivatedColorChanged;

        protected void RaiseToolButtonsActivatedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsActivatedColorChanged != null)
                ToolButtonsActivatedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        #endregion

        #region ToolButtonsPressedColor (Property)

        /// <summary>
        /// Reference-filtered like the other color events.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsPressedColorChanged;

        protected void RaiseToolButtonsPressedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsPressedColorChanged != null)
                ToolButtonsPressedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        #endregion

        #region Color (Property)

        /// <summary>
        /// Fired for every Color value that passes ValidateColorChange; repeating the current color
        /// still fires it.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ColorChanged;

        protected void RaiseColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ColorChanged != null)
                ColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Virtual counterpart of the TextColor check: the color passes when its ToString() output
        /// matches IFWColor.ColorRegex, and the old value plays no part. An override can loosen or
        /// tighten this.
        /// </summary>
        protected virtual bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                // The log text is the same one the text color check writes, so a log entry alone
                // does not say which property was rejected.
                Helpers.IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                return false;
            }
            
            return true;
        }

        #endregion

        #region ShowControls (Property)

        /// <summary>
        /// Fired only when ShowControls actually changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowControlsChanged;

        protected void RaiseShowControlsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowControlsChanged != null)
                ShowControlsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region ShowPositionTrackingBar (Property)

        /// <summary>
        /// Fired only when ShowPositionTrackingBar actually changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowPositionTrackingBarChanged;

        protected void RaiseShowPositionTrackingBarChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowPositionTrackingBarChanged != null)
                ShowPositionTrackingBarChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region ControlsFlat (Property)

        /// <summary>
        /// Fired only when ControlsFlat actually changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged;

        protected void RaiseControlsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsFlatChanged != null)
                ControlsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region ControlsShadow (Property)

        /// <summary>
        /// Fired only when ControlsShadow actually changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged;

        protected void RaiseControlsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsShadowChanged != null)
            {
                ControlsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ControlsRadius (Property)

        /// <summary>
        /// Fired when ControlsRadius differs according to IFWMathHelper.Equal.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged;

        protected void RaiseControlsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ControlsRadiusChanged != null)
                ControlsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        #endregion

        #region ControlsFillColor (Property)

        /// <summary>
        /// Reference-filtered: a new IFWColor instance always counts as a change.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;

        protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsFillColorChanged != null)
                ControlsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        #endregion

        #region ControlsOutlineColor (Property)

        /// <summary>
        /// Reference-filtered like ControlsFillColor.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;

        protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsOutlineColorChanged != null)
                ControlsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        #endregion


        /// <summary>
        /// If sets, it means that the player has ended playing the asset.
        /// </summary>
        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading | IFWRoutingMode.Bubbling)]
        public event IFWTreeEventHandler StoryboardEnded
        {
            // This event has no delegate field of its own; handlers are stored by the base class
            // under the static StoryboardEndedTreeEvent key, so adding and removing must use that
            // same key.
            add { this.AddTreeEventHandler(IFWDefaultXamlStoryboardViewVM.StoryboardEndedTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(IFWDefaultXamlStoryboardViewVM.StoryboardEndedTreeEvent, value); }
        }

        #region Raise Methods
        /// <summary>
        /// Public so the view side can report the end of playback. It builds tree event args with
        /// this view model as source, and the routing set on StoryboardEndedTreeEvent (cascading
        /// and bubbling) decides where the event travels.
        /// </summary>
        public void RaiseStoryboardEnded()
        {
            this.RaiseEvent(new IFWTreeEventArgs(IFWDefaultXamlStoryboardViewVM.StoryboardEndedTreeEvent, this));
        }
        #endregion

        /// <summary>
        /// Sent when snapshot is taken.
        /// </summary>
        [IFWComposer(Category = "Snapshot", DisplayedName = "Snapshot is taken", Description = "Raised when a snapshot is taken", IsBrowsable = false)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading | IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "a snapshot is taken")]
        public override event SellaNex.Assets.Common.IFWSnapshotTakenTreeEventHandler SnapshotTaken
        {
            // Overrides the base SnapshotTaken event and keys its handlers by the SNAPSHOT_TAKEN
            // tree event from IFWSnapshotTakenTreeEventArgs, so subscribers share storage with
            // whatever raises that key.
            add { this.AddTreeEventHandler(SellaNex.Assets.Common.IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value); }
            remove { this.RemoveTreeEventHandler(SellaNex.Assets.Common.IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value); }
        }

        #endregion

        #region Dependency properties

        #region CurrentState (IFWXamlStoryboardPlayerState)

        /// <summary>
        /// Read by anyone but written only from this class and its subclasses; outside code reports
        /// a new state through SetCurrentState.
        /// </summary>
        [IFWComposer(DisplayedName = "Current state", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public IFWXamlStoryboardPlayerState CurrentState
        {
            get
            {
                return m_refCurrentState;
            }
            protected set
            {
                // The old state is captured before assignment so the hook and the typed event both
                // receive it.
                IFWXamlStoryboardPlayerState valueOldValue = m_refCurrentState;
                if (m_refCurrentState != value)
                {
                    m_refCurrentState = value;
                    // Order matters: the subclass hook sees the new state first, then bindings are
                    // notified, and only then do CurrentStateChanged subscribers run.
                    HandleCurrentStateChanged(valueOldValue, m_refCurrentState);
                    NotifyPropertyChanged("CurrentState");
                    RaiseCurrentStateChanged(valueOldValue, m_refCurrentState);
                }
            }
        }
        /// <summary>
        /// No initializer, so the state holds its type's default until the first SetCurrentState
        /// call.
        /// </summary>
        protected IFWXamlStoryboardPlayerState m_refCurrentState;

        /// <summary>
        /// Empty hook; an override runs before bindings and CurrentStateChanged handlers see the
        /// new state.
        /// </summary>
        protected virtual void HandleCurrentStateChanged(IFWXamlStoryboardPlayerState refOldValue, IFWXamlStoryboardPlayerState refNewValue)
        {
        }
        #endregion

        #region Position (System.TimeSpan)
        /// <summary>
        /// Public read-write playback position; the setter ignores equal TimeSpan values and
        /// otherwise runs the hook, the notification and PositionChanged.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Position", IsBrowsable = false)]
        public System.TimeSpan Position
        {
            get
            {
                return m_refPosition;
            }
            set
            {
                System.TimeSpan valueOldValue = m_refPosition;
                // TimeSpan compares by ticks, so only a real position change goes on to notify.
                if (m_refPosition != value)
                {
                    m_refPosition = value;
                    HandlePositionChanged(valueOldValue, m_refPosition);
                    NotifyPropertyChanged("Position");
                    RaisePositionChanged(valueOldValue, m_refPosition);
                }
            }
        }
        /// <summary>
        /// Starts at TimeSpan.Zero.
        /// </summary>
        protected System.TimeSpan m_refPosition = System.TimeSpan.Zero;

        protected virtual void HandlePositionChanged(System.TimeSpan refOldValue, System.TimeSpan refNewValue)
        {
        }
        #endregion

        #region Autoplay (Boolean)
        /// <summary>
        /// Defaults to false since the field has no initializer; listed under the XAMLStoryboard
        /// composer category.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Autoplay", Category = "XAMLStoryboard", IsBrowsable = true)]
        public bool Autoplay
        {
            get
            {
                return m_refAutoplay;
            }
            set
            {
                bool valueOldValue = m_refAutoplay;
                if (m_refAutoplay != value)
                {
                    m_refAutoplay = value;
                    // Runs the subclass hook before bindings and typed subscribers learn the new
                    // value.
                    HandleAutoplayChanged(valueOldValue, m_refAutoplay);
                    NotifyPropertyChanged("Autoplay");
                    RaiseAutoplayChanged(valueOldValue, m_refAutoplay);
                }
            }
        }
        protected bool m_refAutoplay;
        protected virtual void HandleAutoplayChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region AutoplayOnRewind (Boolean)

        /// <summary>
        /// Defaults to true through its field initializer.
        /// </summary>
        [IFWComposer(DisplayedName = "Autoplay on rewind", Category = "XAMLStoryboard", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool AutoplayOnRewind
        {
            get
            {
                return m_refAutoplayOnRewind;
            }
            set
            {
                bool valueOldValue = m_refAutoplayOnRewind;
                if (m_refAutoplayOnRewind != value)
                {
                    m_refAutoplayOnRewind = value;
                    HandleAutoplayOnRewindChanged(valueOldValue, m_refAutoplayOnRewind);
                    NotifyPropertyChanged("AutoplayOnRewind");
                    RaiseAutoplayOnRewindChanged(valueOldValue, m_refAutoplayOnRewind);
                }
            }
        }
        protected bool m_refAutoplayOnRewind = true;
        protected virtual void HandleAutoplayOnRewindChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region PlayLoop (Boolean)
        /// <summary>
        /// Defaults to false; follows the same guarded setter sequence as Autoplay.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Play loop", Category = "XAMLStoryboard", IsBrowsable = true)]
        public bool PlayLoop
        {
            get
            {
                return m_refPlayLoop;
            }
            set
            {
                bool valueOldValue = m_refPlayLoop;
                if (m_refPlayLoop != value)
                {
                    m_refPlayLoop = value;
                    HandlePlayLoopChanged(valueOldValue, m_refPlayLoop);
                    NotifyPropertyChanged("PlayLoop");
                    RaisePlayLoopChanged(valueOldValue, m_refPlayLoop);
                }
            }
        }
        protected bool m_refPlayLoop;
        protected virtual void HandlePlayLoopChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region LoadSource (Boolean)
        /// <summary>
        /// Not shown in the composer; defaults to true.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Load source", IsBrowsable = false)]
		public bool LoadSource
		{
			get
			{
				return m_refLoadSource;
			}
			set
			{
				bool valueOldValue = m_refLoadSource;
                if (m_refLoadSource != value)
				{
					m_refLoadSource = value;
                    HandleLoadSourceChanged(valueOldValue, m_refLoadSource);
                    NotifyPropertyChanged("LoadSource");
                    RaiseLoadSourceChanged(valueOldValue, m_refLoadSource);
				}
			}
		}
        protected bool m_refLoadSource = true;
        protected virtual void HandleLoadSourceChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region InitialView (System.Uri)
        /// <summary>
        /// Uri-valued and hidden from the composer; compared with System.Uri's value-based !=, so
        /// null to null is not a change.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Initial view", Category = "Collection behavior", Role = IFWComposerResourceRole.Name, IsBrowsable = false)]
        public System.Uri InitialView
        {
            get
            {
                return m_refInitialView;
            }
            set
            {
                System.Uri valueOldValue = m_refInitialView;
                if (m_refInitialView != value)
                {
                    m_refInitialView = value;
                    HandleInitialViewChanged(valueOldValue, m_refInitialView);
                    NotifyPropertyChanged("InitialView");
                    RaiseInitialViewChanged(valueOldValue, m_refInitialView);
                }
            }
        }
        protected System.Uri m_refInitialView;
        protected virtual void HandleInitialViewChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
        }
        #endregion

        #region PauseWhenHidden (Boolean)
        /// <summary>
        /// Virtual so a subclass can add behavior by overriding the property, since no Handle hook
        /// is offered for it. Defaults to true.
        /// </summary>
        [IFWComposer(DisplayedName = "Pause when hidden", Category = "XAMLStoryboard", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public virtual bool PauseWhenHidden
        {
            get
            {
                return m_refPauseWhenHidden;
            }
            set
            {
                bool valueOldValue = m_refPauseWhenHidden;
                // Compares against the captured old value; the effect is the same as testing the
                // field.
                if (valueOldValue != value)
                {
                    m_refPauseWhenHidden = value;
                    NotifyPropertyChanged("PauseWhenHidden");
                    RaisePauseWhenHiddenChanged(valueOldValue, m_refPauseWhenHidden);
                }
            }
        }
        protected bool m_refPauseWhenHidden = true;
        #endregion

        #region Speed (Double)
        /// <summary>
        /// The composer range attribute offers values from 0.25 to 10 in 0.25 steps, while
        /// ValidateSpeedChange accepts anything from 0.25 to 32, so code that assigns Speed
        /// directly can go above 10.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Speed", Category = "XAMLStoryboard", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Precision = 0.25, Min = 0.25, Max = 10)]
        public virtual Double Speed
        {
            get
            {
                return m_refSpeed;
            }
            set
            {
                Double valueOldValue = m_refSpeed;
                // No equality test: any in-range value, including the current one, is stored and
                // announced again.
                if (ValidateSpeedChange(valueOldValue, value))
                {
                    m_refSpeed = value;
                    NotifyPropertyChanged("Speed");
                    RaiseSpeedChanged(valueOldValue, m_refSpeed);
                }
            }
        }
        /// <summary>
        /// Default speed 1 lies inside the accepted interval.
        /// </summary>
        protected Double m_refSpeed = 1;

        #endregion

        #region ShowExportButton (Boolean)
        /// <summary>
        /// Virtual, and its setter stores and notifies unconditionally, so binding loops that write
        /// the same value back will raise ShowExportButtonChanged each time.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Sharing tool", DisplayedName = "Show sharing button", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public virtual Boolean ShowExportButton
        {
            get
            {
                return this.m_refShowExportButton;
            }
            set
            {
                Boolean oldValue = this.m_refShowExportButton;
                this.m_refShowExportButton = value;
                this.NotifyPropertyChanged("ShowExportButton");
                this.RaiseShowExportButtonChanged(oldValue, this.m_refShowExportButton);
            }
        }
        protected Boolean m_refShowExportButton;
        #endregion

        #region ExportButtonIcon (System.Uri)
        /// <summary>
        /// Image resource for the sharing button; assignment goes through the virtual validate and
        /// handle pair declared with the ExportButtonIconChanged event.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Sharing tool", Description = "Sharing icon", DisplayedName = "Sharing", Role = IFWComposerResourceRole.Image | IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri ExportButtonIcon
        {
            get
            {
                return this.m_refExportButtonIcon;
            }
            set
            {
                System.Uri oldValue = this.m_refExportButtonIcon;
                // When validation fails nothing is stored and nothing is raised.
                if (this.ValidateExportButtonIconChange(oldValue, value))
                {
                    this.m_refExportButtonIcon = value;
                    this.HandleExportButtonIconChanged(oldValue, this.m_refExportButtonIcon);
                    this.NotifyPropertyChanged("ExportButtonIcon");
                    this.RaiseExportButtonIconChanged(oldValue, this.m_refExportButtonIcon);
                }
            }
        }
        protected System.Uri m_refExportButtonIcon;
        #endregion

        #region ExportButtonIconSelected (System.Uri)

        /// <summary>
        /// Image resource for the selected state of the sharing button, governed by the same
        /// validate-then-handle sequence as ExportButtonIcon.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Sharing tool", Description = "Selected for sharing icon", DisplayedName = "Selected sharing", Role = IFWComposerResourceRole.Image | IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri ExportButtonIconSelected
        {
            get
            {
                return this.m_refExportButtonIconSelected;
            }
            set
            {
                System.Uri oldValue = this.m_refExportButtonIconSelected;
                if (this.ValidateExportButtonIconSelectedChange(oldValue, value))
                {
                    this.m_refExportButtonIconSelected = value;
                    this.HandleExportButtonIconSelectedChanged(oldValue, this.m_refExportButtonIconSelected);
                    this.NotifyPropertyChanged("ExportButtonIconSelected");
                    this.RaiseExportButtonIconSelectedChanged(oldValue, this.m_refExportButtonIconSelected);
                }
            }
        }
        protected System.Uri m_refExportButtonIconSelected;
        #endregion

        #region ShowTitle

        /// <summary>
        /// Virtual; like ShowExportButton its setter always stores and notifies, without checking
        /// for a real change.
        /// </summary>
        [IFWComposer(Category = "Title", DisplayedName = "Show title", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public virtual Boolean ShowTitle
        {
            get
            {
                return this.m_refShowTitle;
            }
            set
            {
                Boolean oldValue = this.m_refShowTitle;
                this.m_refShowTitle = value;
                this.NotifyPropertyChanged("ShowTitle");
                this.RaiseShowTitleChanged(oldValue, this.m_refShowTitle);
            }
        }
        protected Boolean m_refShowTitle;
        #endregion

        #region TitleFlat (Boolean)

        /// <summary>
        /// Gets or sets a boolean which indicates whether the parent border is flat.
        /// </summary>
        [IFWComposer(Category = "Title", SubCategory = "Title style", DisplayedName = "Flat", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public Boolean TitleFlat
        {
            // Guarded boolean setter: nothing happens unless the value flips.
            get
            {
                return m_refTitleFlat;
            }
            set
            {
                Boolean valueOldValue = m_refTitleFlat;
                if (m_refTitleFlat != value)
                {
                    m_refTitleFlat = value;
                    NotifyPropertyChanged("TitleFlat");
                    RaiseTitleFlatChanged(valueOldValue, m_refTitleFlat);
                }
            }
        }
        protected bool m_refTitleFlat;

        #endregion

        #region TitleRadius (Double)

        /// <summary>
        /// The composer limits input to 0 through 50 in steps of 1, but the setter itself does not
        /// clamp, so code can store any double.
        /// </summary>
        [IFWComposer(Category = "Title", SubCategory = "Title style", DisplayedName = "Radius", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Precision = 1, Min = 0, Max = 50)]
        public double TitleRadius
        {
            get
            {
                return m_refTitleRadius;
            }
            set
            {
                double valueOldValue = m_refTitleRadius;
                // Uses IFWMathHelper.Equal instead of == for the double comparison, so values it
                // treats as equal produce no notification.
                if (!IFWMathHelper.Equal(m_refTitleRadius, value))
                {
                    m_refTitleRadius = value;
                    NotifyPropertyChanged("TitleRadius");
                    RaiseTitleRadiusChanged(valueOldValue, m_refTitleRadius);
                }
            }
        }
        /// <summary>
        /// Default radius 10, inside the composer range.
        /// </summary>
        protected double m_refTitleRadius = 10;

        #endregion

        #region TextColor (IFWColor)

        /// <summary>
        /// Virtual property whose setter relies on the private ValidateTextColorChange, so an
        /// override of the property is the only way to change that check.
        /// </summary>
        [IFWComposer(Category = "Title", DisplayedName = "Text color", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public virtual IFWColor TextColor
        {
            get
            {
                return m_refTextColor;
            }
            set
            {
                IFWColor valueOldValue = m_refTextColor;
                // A rejected color leaves the previous one in place and raises nothing.
                if (ValidateTextColorChange(valueOldValue, value))
                {
                    m_refTextColor = value;
                    NotifyPropertyChanged("TextColor");
                    RaiseTextColorChanged(valueOldValue, m_refTextColor);
                }
            }
        }
        /// <summary>
        /// Default built from a hex string, which must itself satisfy IFWColor.ColorRegex for later
        /// reassignments of the same text to pass validation.
        /// </summary>
        protected IFWColor m_refTextColor = new IFWColor("#FFFFFFFF");

        #endregion

        #region TitleFillColor (IFWColor)

        /// <summary>
        /// Setter skips only a reassignment of the same object; it does not validate the color
        /// format.
        /// </summary>
        [IFWComposer(Category = "Title", SubCategory = "Title style", DisplayedName = "Fill color", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public IFWColor TitleFillColor
        {
            get
            {
                return m_refTitleFillColor;
            }
            set
            {
                IFWColor valueOldValue = m_refTitleFillColor;
                // Object.ReferenceEquals is a reference test, so two IFWColor objects built from
                // the same text count as different.
                if (!Object.ReferenceEquals(m_refTitleFillColor, value))
                {
                    m_refTitleFillColor = value;
                    NotifyPropertyChanged("TitleFillColor");
                    RaiseTitleFillColorChanged(valueOldValue, m_refTitleFillColor);
                }
            }
        }
        protected IFWColor m_refTitleFillColor = new IFWColor("#CC000000");

        #endregion

        #region TitleOutlineColor (IFWColor)

        /// <summary>
        /// Same reference-only filtering and no format validation, like TitleFillColor.
        /// </summary>
        [IFWComposer(Category = "Title", SubCategory = "Title style", DisplayedName = "Outline color", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public IFWColor TitleOutlineColor
        {
            get
            {
                return m_refTitleOutlineColor;
            }
            set
            {
                IFWColor valueOldValue = m_refTitleOutlineColor;
                if (!Object.ReferenceEquals(m_refTitleOutlineColor, value))
                {
                    m_refTitleOutlineColor = value;
                    NotifyPropertyChanged("TitleOutlineColor");
                    RaiseTitleOutlineColorChanged(valueOldValue, m_refTitleOutlineColor);
                }
            }
        }
        protected IFWColor m_refTitleOutlineColor = new IFWColor("#C0AAAAAA");

        #endregion

        #region ToolButtonsFlat (Boolean)

        /// <summary>
        /// Gets or sets a boolean which indicates whether the parent border is flat.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Tool buttons style", DisplayedName = "Flat", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Boolean ToolButtonsFlat
        {
            // Guarded boolean setter shown in the Tools composer category.
            get
            {
                return m_refToolButtonsFlat;
            }
            set
            {
                Boolean valueOldValue = m_refToolButtonsFlat;
                if (m_refToolButtonsFlat != value)
                {
                    m_refToolButtonsFlat = value;
                    NotifyPropertyChanged("ToolButtonsFlat");
                    RaiseToolButtonsFlatChanged(valueOldValue, m_refToolButtonsFlat);
                }
            }
        }
        protected bool m_refToolButtonsFlat;

        #endregion

        #region ToolButtonsShadow (Boolean)

        /// <summary>
        /// Gets or sets a boolean which indicates whether the tool buttons have a shadow.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Tool buttons style", DisplayedName = "Shadow", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Boolean ToolButtonsShadow
        {
            // Guarded boolean setter; defaults to false.
            get
            {
                return m_refToolButtonsShadow;
            }
            set
            {
                Boolean valueOldValue = m_refToolButtonsShadow;
                if (m_refToolButtonsShadow != value)
                {
                    m_refToolButtonsShadow = value;
                    NotifyPropertyChanged("ToolButtonsShadow");
                    RaiseToolButtonsShadowChanged(valueOldValue, m_refToolButtonsShadow);
                }
            }
        }
        protected bool m_refToolButtonsShadow;

        #endregion

        #region ToolButtonsRadius (Double)

        /// <summary>
        /// The composer limits input to 0 through 20 in steps of 1; the setter does not clamp.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Tool buttons style", DisplayedName = "Radius", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Precision = 1, Min = 0, Max = 20)]
        public double ToolButtonsRadius
        {
            get
            {
                return m_refToolButtonsRadius;
            }
            set
            {
                double valueOldValue = m_refToolButtonsRadius;
                // Double comparison goes through IFWMathHelper.Equal, as for the other radius
                // properties.
                if (!IFWMathHelper.Equal(m_refToolButtonsRadius, value))
                {
                    m_refToolButtonsRadius = value;
                    NotifyPropertyChanged("ToolButtonsRadius");
                    RaiseToolButtonsRadiusChanged(valueOldValue, m_refToolButtonsRadius);
                }
            }
        }
        /// <summary>
        /// Default radius 5.
        /// </summary>
        protected double m_refToolButtonsRadius = 5;

        #endregion

        #region ToolButtonsFillColor (IFWColor)

        /// <summary>
        /// Reference-filtered color setter with no format check.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Tool buttons style", DisplayedName = "Fill color", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsFillColor
        {
            get
            {
                return m_refToolButtonsFillColor;
            }
            set
            {
                IFWColor valueOldValue = m_refToolButtonsFillColor;
                if (!Object.ReferenceEquals(m_refToolButtonsFillColor, value))
                {
                    m_refToolButtonsFillColor = value;
                    NotifyPropertyChanged("ToolButtonsFillColor");
                    RaiseToolButtonsFillColorChanged(valueOldValue, m_refToolButtonsFillColor);
                }
            }
        }
        protected IFWColor m_refToolButtonsFillColor = new IFWColor("#7F000000");

        #endregion

        #region ToolButtonsOutlineColor (IFWColor)

        /// <summary>
        /// Reference-filtered color setter with no format check; it starts from the same text as
        /// the fill color but as a separate object.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Tool buttons style", DisplayedName = "Outline color", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsOutlineColor
        {
            get
            {
                return m_refToolButtonsOutlineColor;
            }
            set
            {
                IFWColor valueOldValue = m_refToolButtonsOutlineColor;
                if (!Object.ReferenceEquals(m_refToolButtonsOutlineColor, value))
                {
                    m_refToolButtonsOutlineColor = value;
                    NotifyPropertyChanged("ToolButtonsOutlineColor");
                    RaiseToolButtonsOutlineColorChanged(valueOldValue, m_refToolButtonsOutlineColor);
                }
            }
        }
        protected IFWColor m_refToolButtonsOutlineColor = new IFWColor("#7F000000");

        #endregion

        #region IsToolActivated (Boolean)

        /// <summary>
        /// Unlike its neighbors it carries no composer or view-model interface attribute. Changes
        /// pass through the virtual ValidateIsToolActivatedChange and then
        /// HandleIsToolActivatedChanged before any notification.
        /// </summary>
        public Boolean IsToolActivated
        {
            get
            {
                return m_refIsToolActivated;
            }
            set
            {
                Boolean valueOldValue = m_refIsToolActivated;
                // With the default validator, assigning the current value is a no-op.
                if (ValidateIsToolActivatedChange(valueOldValue, value))
                {
                    m_refIsToolActivated = value;
                    HandleIsToolActivatedChanged(valueOldValue, m_refIsToolActivated);
                    NotifyPropertyChanged("IsToolActivated");
                    RaiseIsToolActivatedChanged(valueOldValue, m_refIsToolActivated);
                }
            }
        }
        protected bool m_refIsToolActivated;

        #endregion

        #region ToolButtonsActivatedColor (IFWColor)

        /// <summary>
        /// Reference-filtered color setter, shown in the composer as the checked color.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Tools", SubCategory = "Tool buttons style", DisplayedName = "Checked color", IsBrowsable = true)]
        public IFWColor ToolButtonsActivatedColor
        {
            get
            {
                return m_refToolButtonsActivatedColor;
            }
            set
            {
                IFWColor valueOldValue = m_refToolButtonsActivatedColor;
                if (!Object.ReferenceEquals(m_refToolButtonsActivatedColor, value))
                {
                    m_refToolButtonsActivatedColor = value;
                    NotifyPropertyChanged("ToolButtonsActivatedColor");
                    RaiseToolButtonsActivatedColorChanged(valueOldValue, m_refToolButtonsActivatedColor);
                }
            }
        }
        protected IFWColor m_refToolButtonsActivatedColor = new IFWColor("#B2DEDEDE");

        #endregion

        #region ToolButtonsPressedColor (IFWColor)

        /// <summary>
        /// Reference-filtered color setter, shown in the composer as the pressed color.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Tools", SubCategory = "Tool buttons style", DisplayedName = "Pressed color", IsBrowsable = true)]
        public IFWColor ToolButtonsPressedColor
        {
            get
            {
                return m_refToolButtonsPressedColor;
            }
            set
            {
                IFWColor valueOldValue = m_refToolButtonsPressedColor;
                if (!Object.ReferenceEquals(m_refToolButtonsPressedColor, value))
                {
                    m_refToolButtonsPressedColor = value;
                    NotifyPropertyChanged("ToolButtonsPressedColor");
                    RaiseToolButtonsPressedColorChanged(valueOldValue, m_refToolButtonsPressedColor);
                }
            }
        }
        protected IFWColor m_refToolButtonsPressedColor = new IFWColor("#7F000000");

        #endregion

        #region Color (IFWColor)

        /// <summary>
        /// Virtual and validated by the overridable ValidateColorChange; no equality test, so an
        /// accepted value is always announced.
        /// </summary>
        [IFWComposer(Category = "Appearance", DisplayedName = "Color", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public virtual IFWColor Color
        {
            get
            {
                return m_refColor;
            }
            set
            {
                IFWColor valueOldValue = m_refColor;
                if (ValidateColorChange(valueOldValue, value))
                {
                    m_refColor = value;
                    NotifyPropertyChanged("Color");
                    RaiseColorChanged(valueOldValue, m_refColor);
                }
            }
        }
        /// <summary>
        /// No initializer, so Color reads as the type's default until something assigns it.
        /// </summary>
        protected IFWColor m_refColor;

        #endregion

        #region ShowControls (Boolean)

        /// <summary>
        /// Guarded boolean setter; the controls start visible because the field defaults to true.
        /// </summary>
        [IFWComposer(Category = "Controls", DisplayedName = "Show controls", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Boolean ShowControls
        {
            get
            {
                return m_refShowControls;
            }
            set
            {
                Boolean valueOldValue = m_refShowControls;
                if (m_refShowControls != value)
                {
                    m_refShowControls = value;
                    NotifyPropertyChanged("ShowControls");
                    RaiseShowControlsChanged(valueOldValue, m_refShowControls);
                }
            }
        }
        protected bool m_refShowControls = true;
        #endregion

        #region ShowPositionTrackingBar (Boolean)

        /// <summary>
        /// Guarded boolean setter shown as Show timeline; defaults to false.
        /// </summary>
        [IFWComposer(Category = "Controls", DisplayedName = "Show timeline", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Boolean ShowPositionTrackingBar
        {
            get
            {
                return m_refShowPositionTrackingBar;
            }
            set
            {
                Boolean valueOldValue = m_refShowPositionTrackingBar;
                if (m_refShowPositionTrackingBar != value)
                {
                    m_refShowPositionTrackingBar = value;
                    NotifyPropertyChanged("ShowPositionTrackingBar");
                    RaiseShowPositionTrackingBarChanged(valueOldValue, m_refShowPositionTrackingBar);
                }
            }
        }
        protected bool m_refShowPositionTrackingBar;
        #endregion

        #region ControlsFlat (Boolean)

        /// <summary>
        /// Gets or sets a boolean which indicates whether the parent border is flat.
        /// </summary>
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Flat", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Boolean ControlsFlat
        {
            // Guarded boolean setter; defaults to false.
            get
            {
                return m_refControlsFlat;
            }
            set
            {
                Boolean valueOldValue = m_refControlsFlat;
                if (m_refControlsFlat != value)
                {
                    m_refControlsFlat = value;
                    NotifyPropertyChanged("ControlsFlat");
                    RaiseControlsFlatChanged(valueOldValue, m_refControlsFlat);
                }
            }
        }
        protected bool m_refControlsFlat;

        #endregion

        #region ControlsShadow (Boolean)

        /// <summary>
        /// Gets or sets a boolean which indicates whether the controls have a shadow.
        /// </summary>
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Shadow", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Boolean ControlsShadow
        {
            // Guarded boolean setter; defaults to false.
            get
            {
                return m_refControlsShadow;
            }
            set
            {
                Boolean valueOldValue = m_refControlsShadow;
                if (m_refControlsShadow != value)
                {
                    m_refControlsShadow = value;
                    NotifyPropertyChanged("ControlsShadow");
                    RaiseControlsShadowChanged(valueOldValue, m_refControlsShadow);
                }
            }
        }
        protected bool m_refControlsShadow;

        #endregion

        #region ControlsRadius (Double)

        /// <summary>
        /// The composer limits input to 0 through 60 in steps of 1; the setter does not clamp.
        /// </summary>
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Radius", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Precision = 1, Min = 0, Max = 60)]
        public double ControlsRadius
        {
            get
            {
                return m_refControlsRadius;
            }
            set
            {
                double valueOldValue = m_refControlsRadius;
                // A change is detected with IFWMathHelper.Equal, not ==.
                if (!IFWMathHelper.Equal(m_refControlsRadius, value))
                {
                    m_refControlsRadius = value;
                    NotifyPropertyChanged("ControlsRadius");
                    RaiseControlsRadiusChanged(valueOldValue, m_refControlsRadius);
                }
            }
        }
        /// <summary>
        /// Default radius 10.
        /// </summary>
        protected double m_refControlsRadius = 10;

        #endregion

        #region ControlsFillColor (IFWColor)

        /// <summary>
        /// Reference-filtered color setter with no format check.
        /// </summary>
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Fill color", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWColor ControlsFillColor
        {
            get
            {
                return m_refControlsFillColor;
            }
            set
            {
                IFWColor valueOldValue = m_refControlsFillColor;
                if (!Object.ReferenceEquals(m_refControlsFillColor, value))
                {
                    m_refControlsFillColor = value;
                    NotifyPropertyChanged("ControlsFillColor");
                    RaiseControlsFillColorChanged(valueOldValue, m_refControlsFillColor);
                }
            }
        }
        protected IFWColor m_refControlsFillColor = new IFWColor("#99000000");

        #endregion

        #region ControlsOutlineColor (IFWColor)

        /// <summary>
        /// Reference-filtered color setter with no format check.
        /// </summary>
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Outline color", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWColor ControlsOutlineColor
        {
            get
            {
                return m_refControlsOutlineColor;
            }
            set
            {
                IFWColor valueOldValue = m_refControlsOutlineColor;
                if (!Object.ReferenceEquals(m_refControlsOutlineColor, value))
                {
                    m_refControlsOutlineColor = value;
                    NotifyPropertyChanged("ControlsOutlineColor");
                    RaiseControlsOutlineColorChanged(valueOldValue, m_refControlsOutlineColor);
                }
            }
        }
        protected IFWColor m_refControlsOutlineColor = new IFWColor("#FF000000");

        #endregion

        #endregion

        #region Play/pause/stop/rewind

        #region Play
        /// <summary>
        /// Changes no state here; it only raises PlayRequested, so if nothing has subscribed the
        /// call has no effect. Any state change is expected to come back through SetCurrentState or
        /// Position.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Play the XAML storyboard")]
        public void Play()
        {
            RaisePlayRequested();
        }

        /// <summary>
        /// Plain EventHandler, separate from the tree events; handlers receive this view model as
        /// sender.
        /// </summary>
        public event EventHandler PlayRequested;

        protected void RaisePlayRequested()
        {
            // The EventArgs argument is passed as null, so handlers must not read it.
            if (PlayRequested != null)
                PlayRequested(this, null);
        }
        #endregion
        #region Pause

        /// <summary>
        /// Like Play, only raises PauseRequested and changes nothing itself.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Pause the XAML stroyboard")]
        public void Pause()
        {
            RaisePauseRequested();
        }

        public event EventHandler PauseRequested;

        /// <summary>
        /// Same subscriber check, with null EventArgs.
        /// </summary>
        protected void RaisePauseRequested()
        {
            if (PauseRequested != null)
                PauseRequested(this, null);
        }
        #endregion
        #region Stop

        /// <summary>
        /// Only raises StopRequested; whether Position or CurrentState change afterwards is up to
        /// the subscriber.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Stop the XAML storyboard")]
        public void Stop()
        {
            RaiseStopRequested();
        }

        public event EventHandler StopRequested;

        /// <summary>
        /// Same subscriber check, with null EventArgs.
        /// </summary>
        protected void RaiseStopRequested()
        {
            if (StopRequested != null)
                StopRequested(this, null);
        }
        #endregion
        #region Rewind

        /// <summary>
        /// Only raises RewindRequested. AutoplayOnRewind is not read here, so any play-after-rewind
        /// behavior belongs to the subscriber.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Rewind the XAML storyboard")]
        public void Rewind()
        {
            RaiseRewindRequested();
        }

        public event EventHandler RewindRequested;

        /// <summary>
        /// Same subscriber check, with null EventArgs.
        /// </summary>
        protected void RaiseRewindRequested()
        {
            if (RewindRequested != null)
                RewindRequested(this, null);
        }
        #endregion


        /// <summary>
        /// Public entry point to the protected CurrentState setter, so the full hook, notify and
        /// event sequence runs; passing the current state does nothing.
        /// </summary>
        public void SetCurrentState(IFWXamlStoryboardPlayerState refState)
        {
            CurrentState = refState;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The base constructor runs first, then snapshots are switched off by default for this
        /// view; composer or interface settings can turn them back on later through the
        /// IsSnapshotEnabled property.
        /// </summary>
        public IFWDefaultXamlStoryboardViewVM()
            : base()
        {
            IsSnapshotEnabled = false;
        }
        #endregion

        /// <summary>
        /// The body only defers to the base implementation; the override exists in this class to
        /// carry the composer and view-model interface attributes, with IsBrowsable = false hiding
        /// it in the composer.
        /// </summary>
        [IFWComposer(Category = "Snapshot", SubCategory = " ", Family = " ", DisplayedName = "Take Snapshot", Description = "Save a snapshot of the asset for export.", IsBrowsable = false)]
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        public override void TakeSnapshot()
        {
            base.TakeSnapshot();
        }

        #region Static methods

        /// <summary>
        /// One shared key per type, created before any instance uses it; the add, remove and raise
        /// code for StoryboardEnded all refer to this field, and its routing flags match those
        /// declared on the event.
        /// </summary>
        public static IFWTreeEvent StoryboardEndedTreeEvent = new IFWTreeEvent("StoryboardEnded", IFWRoutingMode.Cascading | IFWRoutingMode.Bubbling);

        #endregion

        #region Terminate

        /// <summary>
        /// No resources of its own are released here; the call passes straight to the base Dispose.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
