/*
 * Wraps a BindingSourcePropertiesPanelContentVM as a dockable workspace panel and keeps the
 * panel's visibility, dock zone and docking-enabled flag in step with the content's picker state.
 * Sync runs both ways. A picker state change runs UpdateVisibilityFromState, which sets
 * IsDockingEnabled, Settings.Zone and IsVisible. A change to IsVisible runs
 * UpdateStateFromVisibility, which makes the content enter or leave binding mode. The dock, undock
 * and toggle commands store the user's choice as two boolean specific settings that later override
 * the state's preferred zone. Load creates the content, and Dispose releases it by assigning null
 * through the property setter.
 */
#region Using Directives

using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Workspace.Help;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.Workspace.States;
using SellaNex.Composer.Controls;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.States;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using System.Windows.Threading;
using SellaNex.Extensibility;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.PropertiesManagement;
using SellaNex.Composer.Common.Services.Events;
using SellaNex.Composer.Common.Workspace.Toolbar;
using PropertyInspector.Plugin.Composer.Controls.TypeEditors;

#endregion Using Directives

namespace PropertyInspector.Plugin.Composer.ViewModel
{
    /// <summary>
    /// BindingSourcePropertiesPanelVM is a panel that allows user to interact with the properties of a selection.
    /// </summary>
    [AssociatedPerspectiveAttribute(Perspective = ".NET")]
    [AssociatedPerspectiveAttribute(Perspective = "HTML")]
    [Export(typeof(IPanel))]
    public class BindingSourcePropertiesPanelVM : AbstractPanel
    {
        /// <summary>
        /// Specific-setting keys; when true, they override the state's column zone with Floating
        /// (FORCE_FLOATING) or its Floating zone with FirstColumn (FORCE_DOCKED).
        /// </summary>
        private const string FORCE_FLOATING = "ForceFloating";
        private const string FORCE_DOCKED = "ForceDocked";
        //Properties
        public override string Name
        {
            get
            {
                return "Property binding";
            }
        }

        /// <summary>
        /// Assign only through PropertiesPanelContent so that the reference count and event
        /// subscription stay paired with the stored value.
        /// </summary>
        protected BindingSourcePropertiesPanelContentVM m_refPropertiesPanelContent;
        public BindingSourcePropertiesPanelContentVM PropertiesPanelContent
        {
            get { return m_refPropertiesPanelContent; }
            // The order is validate, store, rewire subscriptions and reference counts, notify
            // bindings, then raise the typed event. Assigning the same instance again does
            // nothing.
            set
            {
                BindingSourcePropertiesPanelContentVM refOldValue = m_refPropertiesPanelContent;
                if (ValidatePropertiesPanelContentChange(refOldValue, value))
                {
                    m_refPropertiesPanelContent = value;
                    HandlePropertiesPanelContentChanged(refOldValue, m_refPropertiesPanelContent);
                    NotifyPropertyChanged("PropertiesPanelContent");
                    RaisePropertiesPanelContentChanged(refOldValue, m_refPropertiesPanelContent);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BindingSourcePropertiesPanelContentVM> PropertiesPanelContentChanged;

        protected void RaisePropertiesPanelContentChanged(BindingSourcePropertiesPanelContentVM refOldValue, BindingSourcePropertiesPanelContentVM refNewValue)
        {
            if (PropertiesPanelContentChanged != null)
            {
                PropertiesPanelContentChanged(this, new IFWPropertyChangedEventArgs<BindingSourcePropertiesPanelContentVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The default accepts a change only when the reference differs; an override can veto a
        /// change by returning false.
        /// </summary>
        protected virtual bool ValidatePropertiesPanelContentChange(BindingSourcePropertiesPanelContentVM refOldValue, BindingSourcePropertiesPanelContentVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Releases the old content before taking the new one, so that while a content is assigned
        /// it holds exactly one reference and one handler from this panel.
        /// </summary>
        protected virtual void HandlePropertiesPanelContentChanged(BindingSourcePropertiesPanelContentVM refOldValue, BindingSourcePropertiesPanelContentVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Unsubscribing from event.
                refOldValue.CurrentPickerStateChanged -= OnContentCurrentPickerStateChanged;
                // Removing self from reference counter of old content (back to normal).

                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                // Adding self to reference counter of new content (native ownership).
                refNewValue.AddReference();

                // Subscribing to event.
                refNewValue.CurrentPickerStateChanged += OnContentCurrentPickerStateChanged;
            }
        }

        //Constructors
        public BindingSourcePropertiesPanelVM()
        {
            // Docking starts disabled and is only enabled later by UpdateVisibilityFromState, when
            // the state is OpenedBindingPanelState.
            Help = new PanelHelpVM(this);
            Help.IsVisible = true;
            IsDockingEnabled = false;
            HideTemporaryPanelsWhenClicked = false;
        }

        //Methods
        protected void OnContentCurrentPickerStateChanged(object sender, IFWPropertyChangedEventArgs<BindingPanelState> args)
        {
            // Any picker state change re-derives docking, zone and visibility.
            UpdateVisibilityFromState();
        }

        protected override void HandleSettingsChanged(PanelSettings refOldValue, PanelSettings refNewValue)
        {
            // Always call base method first.
            base.HandleSettingsChanged(refOldValue, refNewValue);

            // Incoming settings start hidden, so a persisted IsVisible is never used; the line
            // below derives visibility from the content state instead.
            if (refNewValue != null)
                refNewValue.IsVisible = false;

            // Always update IsVisible from panel state.
            UpdateVisibilityFromState();
        }

        protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            // A user-driven show or hide is pushed into the content as entering or leaving binding
            // mode.
            base.HandleIsVisibleChanged(refOldValue, refNewValue);

            // Always update panel state from IsVisible.
            UpdateStateFromVisibility();
        }

        protected override void HandleWorkspaceStateChanged(ComposerState refOldValue, ComposerState refNewValue)
        {
            // Every workspace change hides the panel. Only WorkspaceNormalState enables it, and
            // any other non-null state disables it. A null state leaves IsEnabled unchanged.
            this.IsVisible = false;

            if (refNewValue != null)
            {
                if (refNewValue is WorkspaceNormalState)
                {
                    IsEnabled = true;
                }
                else
                {
                    //If we switch into play mode, always hide and disable panel.
                    IsEnabled = false;
                }
            }
        }

        protected override void ExecuteToggleDockCommand(object o)
        {
            // After the base command moves the panel, the resulting dock position is recorded as a
            // forced choice.
            base.ExecuteToggleDockCommand(o);
            UpdateDockingChoice();
        }

        protected override void ExecuteDockCommand(object o)
        {
            base.ExecuteDockCommand(o);
            UpdateDockingChoice();
        }

        protected override void ExecuteUndockCommand(object o)
        {
            base.ExecuteUndockCommand(o);
            UpdateDockingChoice();
        }

        /// <summary>
        /// Example: the state is Opened with PanelZone.FirstColumn and ForceFloating is stored as
        /// true. Docking becomes enabled, Settings.Zone becomes Floating and IsVisible becomes
        /// true. With ForceFloating false, the zone would be FirstColumn.
        /// </summary>
        protected void UpdateVisibilityFromState()
        {
            // If some of our references are null, abort.
            if (PropertiesPanelContent != null && Settings != null)
            {
                // The force settings below are read only when docking is enabled, so in every
                // other state the state's own zone is used.
                if (PropertiesPanelContent.CurrentPickerState is OpenedBindingPanelState)
                    IsDockingEnabled = true;
                else
                    IsDockingEnabled = false;

                if (PropertiesPanelContent.CurrentPickerState != null)
                {
                    switch (PropertiesPanelContent.CurrentPickerState.PanelZone)
                    {
                        // Undefined means the state has no preference, so the zone already in the
                        // settings is left as it is.
                        case PanelZone.Undefined:
                            // no zone, keep current one.
                            break;

                        case PanelZone.FirstColumn:
                        case PanelZone.FourthColumn:
                            {
                                // Always force panel to be floating if IsDockingEnabled setting says so
                                bool bForceFloating;
                                // The override needs the lookup to succeed and the stored value to
                                // be true; otherwise the column from the state is used.
                                if (IsDockingEnabled && Settings.GetSpecificSetting<bool>(FORCE_FLOATING, out bForceFloating) && bForceFloating)
                                {
                                    Settings.Zone = PanelZone.Floating;
                                }
                                else
                                {
                                    // Otherwise use state docking preference.
                                    Settings.Zone = PropertiesPanelContent.CurrentPickerState.PanelZone;
                                }
                                break;
                            }

                        case PanelZone.Floating:
                            {
                                // Or always force panel to be docked on the left if IsDockingEnabled setting says so
                                bool bForceDocked;
                                // This mirrors the column case: a stored ForceDocked of true pulls
                                // a floating preference into the first column.
                                if (IsDockingEnabled && Settings.GetSpecificSetting<bool>(FORCE_DOCKED, out bForceDocked) && bForceDocked)
                                {
                                    Settings.Zone = PanelZone.FirstColumn;
                                }
                                else
                                {
                                    // Otherwise use state docking preference.
                                    Settings.Zone = PropertiesPanelContent.CurrentPickerState.PanelZone;
                                }
                                break;
                            }

                        // A temporary zone disables docking and falls back to floating so the panel
                        // still has a zone it can be shown in.
                        case PanelZone.Temporary:
                            IsDockingEnabled = false;
                            Settings.Zone = PanelZone.Floating;
                            break;
                    }
                }

                // Update visibility from state:
                IsVisible = !(PropertiesPanelContent.CurrentPickerState is ClosedBindingPanelState);
            }
        }

        /// <summary>
        /// Undefined doubles as "no preference" when the content or its state is missing;
        /// UpdateDockingChoice treats it like Floating.
        /// </summary>
        protected PanelZone GetZoneFromState()
        {
            if (PropertiesPanelContent != null && PropertiesPanelContent.CurrentPickerState != null)
                return PropertiesPanelContent.CurrentPickerState.PanelZone;

            return PanelZone.Undefined;
        }

        /// <summary>
        /// Acts only on a mismatch: shown while Closed enters binding mode, and hidden while not
        /// Closed leaves it. A matching pair is left alone.
        /// </summary>
        protected void UpdateStateFromVisibility()
        {
            if (PropertiesPanelContent != null && Settings != null)
            {
                if (this.IsVisible &&
                    PropertiesPanelContent.CurrentPickerState is ClosedBindingPanelState)
                {
                    // Undefined leaves the choice of zone to the binding mode.
                    PropertiesPanelContent.SwitchToBindingMode(PanelZone.Undefined);
                }
                else if (!this.IsVisible &&
                         !(PropertiesPanelContent.CurrentPickerState is ClosedBindingPanelState))
                {
                    PropertiesPanelContent.LeaveBindingMode();
                }
            }
        }

        /// <summary>
        /// Compares where the user put the panel with where the state prefers it. Example: floating
        /// while the state prefers FirstColumn stores ForceFloating=true. Docked while the state
        /// prefers Floating or Undefined stores ForceDocked=true. A position that matches the
        /// preference clears both. Settings is used without a null check here.
        /// </summary>
        protected void UpdateDockingChoice()
        {
            if (IsFloating)
            {
                var zone = GetZoneFromState();
                if (zone == PanelZone.Floating)
                {
                    Settings.SetSpecificSetting(FORCE_DOCKED, false);
                    Settings.SetSpecificSetting(FORCE_FLOATING, false);
                }
                else
                {
                    Settings.SetSpecificSetting(FORCE_DOCKED, false);
                    Settings.SetSpecificSetting(FORCE_FLOATING, true);
                }
            }
            else
            {
                switch (GetZoneFromState())
                {
                    case PanelZone.Floating:
                    case PanelZone.Undefined:
                        Settings.SetSpecificSetting(FORCE_DOCKED, true);
                        Settings.SetSpecificSetting(FORCE_FLOATING, false);
                        break;

                    default:
                        Settings.SetSpecificSetting(FORCE_DOCKED, false);
                        Settings.SetSpecificSetting(FORCE_FLOATING, false);
                        break;
                }
            }
        }

        //Overrides of Disposable
        public override void Load(IIFWServicesLocator refServicesLocator)
        {
            base.Load(refServicesLocator);

            // The content is built with the ServicesLocator once base.Load has run, and is then
            // synced immediately so that the initial zone and visibility reflect its state.
            PropertiesPanelContent = new BindingSourcePropertiesPanelContentVM(ServicesLocator);
            UpdateVisibilityFromState();
        }

        public override void SetDefaultSettingsValues()
        {
            Settings.MinWidth = 290;
            Settings.MinHeight = 400;
            Settings.Width = 400;
            Settings.Height = 800;

            if (Settings.HelpSettings != null)
            {
                Settings.HelpSettings.IsVisible = true;
            }

            // Defaults start with no forced choice and dock in the first column.
            Settings.SetSpecificSetting(FORCE_DOCKED, false);
            Settings.SetSpecificSetting(FORCE_FLOATING, false);
            Settings.Zone = PanelZone.FirstColumn;
        }

        /// <summary>
        /// Intentionally empty: stored settings are kept unchanged between versions.
        /// </summary>
        public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
        {
        }

        public override void Dispose()
        {
            // Assigning null goes through the setter, which unsubscribes and removes this panel's
            // reference before base disposal.
            PropertiesPanelContent = null;
            base.Dispose();
        }
    }

    public enum BindingSourcePropertiesPanelHelpCaptionTypes
    {
        // no item selected or selected item doesn't offer any binding source or binding target
        eNoSourceOrTargetSelectedProperty,
        // binding source property selected
        eBindingSourcePropertySelected,
        // binding target property selected, but selected binding target does not have a binding property and 
        //     main selected item does not allow to create new binding properties
        eBindingTargetWithoutBindingPropertySelected,
        // binding target property selected, but selected binding target has a binding property that has been selected
        eBindingTargetWithBindingPropertySelected
    }

    public enum BindingSourcePropertiesPanelOpeningStates
    {
        eClosed,
        eOpened,
        eFetching
    }
}
