/*
 * A dockable properties panel that MEF exports as an IPanel for the .NET and HTML perspectives.
 * The constructor sets up its controller with icons, ordering and the Alt+P shortcut. Load then
 * creates the content view model and registers the F4 toggle. It also subscribes to
 * ShowBindingTargetMessage, which makes the panel visible. Content always changes through the
 * PropertiesPanelContent setter, which keeps AddReference and RemoveReference calls paired.
 * Dispose unsubscribes and clears the content through that same setter. Hiding the panel asks the
 * binding picker service to leave binding mode.
 */
#region Using Directives

using System;
using System.Windows.Input;
using SellaNex.Composer.Common.PropertiesManagement;
using SellaNex.Composer.Common.Services.Events;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.ComponentModel.Composition;

#endregion

namespace PropertyInspector.Plugin.Composer.ViewModel
{
    [Export(typeof(IPanel))]
    [PanelTemplate(TemplateType = PanelTemplateType.Minimized, TemplateKey = "EditionPropertiesPanelVM_MinimizedDataTemplate")]
    [AssociatedPerspective(Perspective = ".NET")]
    [AssociatedPerspective(Perspective = "HTML")]
    public class EditionPropertiesPanelVM : AbstractPanel
    {
        #region Attributes

        /// <summary>
        /// Only the PropertiesPanelContent setter should assign this, so each content gets one
        /// AddReference and one RemoveReference.
        /// </summary>
        protected EditionPropertiesPanelContentVM m_refPropertiesPanelContent;

        /// <summary>
        /// Stays null until Load runs, and Dispose only unsubscribes when it is set.
        /// </summary>
        protected ISubscription<ShowBindingTargetMessage> m_refShowBindingTargetMessageSubscription;

        #endregion

        #region Public Properties

        public override string Name
        {
            get { return "Properties"; }
        }

        public EditionPropertiesPanelContentVM PropertiesPanelContent
        {
            get { return m_refPropertiesPanelContent; }
            // The setter runs validate, store, adjust references, notify bindings, then raise the
            // typed event. Assigning the current instance again stops at validation, so nothing is
            // added twice.
            set
            {
                var refOldValue = m_refPropertiesPanelContent;

                if (ValidatePropertiesPanelContentChange(refOldValue, value))
                {
                    m_refPropertiesPanelContent = value;

                    HandlePropertiesPanelContentChanged(refOldValue, m_refPropertiesPanelContent);
                    NotifyPropertyChanged("PropertiesPanelContent");
                    RaisePropertiesPanelContentChanged(refOldValue, m_refPropertiesPanelContent);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised last in the setter, with the previous and new content. At that point the field
        /// and reference counts are already updated.
        /// </summary>
        public event IFWPropertyChangedEventHandler<EditionPropertiesPanelContentVM> PropertiesPanelContentChanged;

        protected void RaisePropertiesPanelContentChanged(EditionPropertiesPanelContentVM refOldValue, EditionPropertiesPanelContentVM refNewValue)
        {
            if (PropertiesPanelContentChanged != null)
            {
                PropertiesPanelContentChanged(this, new IFWPropertyChangedEventArgs<EditionPropertiesPanelContentVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Validation/Handling of the Public Properties

        protected virtual bool ValidatePropertiesPanelContentChange(EditionPropertiesPanelContentVM refOldValue, EditionPropertiesPanelContentVM refRequestedValue)
        {
            // Returns false when the same content is assigned again. For example, assigning
            // instance A twice calls AddReference on A only once.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandlePropertiesPanelContentChanged(EditionPropertiesPanelContentVM refOldValue, EditionPropertiesPanelContentVM refNewValue)
        {
            // Either side may be null. The first assignment in Load only adds a reference, and
            // assigning null in Dispose only removes one.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference(null);
            }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Index 30 and the Alt+P shortcut go to the controller. Docking and temporary mode are
        /// turned on for the panel.
        /// </summary>
        public EditionPropertiesPanelVM()
        {
            var refPanelControllerVM = new PanelControllerVM(this)
            {
                Index = 30,
                Symbol = "PR",
                Icon = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/properties_54_OFF.png", UriKind.RelativeOrAbsolute),
                IconSelected = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/properties_54_ON.png", UriKind.RelativeOrAbsolute),
                IconOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/properties_58_OFF.png", UriKind.RelativeOrAbsolute),
                IconSelectedOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/properties_58_ON.png", UriKind.RelativeOrAbsolute),
                ShortcutKey = Key.P,
                ShortcutModifierKeys = ModifierKeys.Alt
            };

            Controller = refPanelControllerVM;
            IsDockingEnabled = true;
            IsTemporaryModeEnabled = true;
        }

        /// <summary>
        /// Any ShowBindingTargetMessage shows the panel, and the message contents are never read.
        /// </summary>
        public void OnShowPropertyMessage(ShowBindingTargetMessage refMessage)
        {
            IsVisible = true;
        }

        #endregion

        #region  Load/Unload Methods

        /// <summary>
        /// The steps below resolve services through the ServicesLocator property, not the
        /// parameter, and they run only after base.Load.
        /// </summary>
        public override void Load(IIFWServicesLocator services)
        {
            base.Load(services);

            PropertiesPanelContent = new EditionPropertiesPanelContentVM(services);

            // F4 toggles visibility, in addition to the controller's Alt+P shortcut.
            ServicesLocator.Resolve<IKeyShortCutService>().RegisterKey(Key.F4, ToggleVisibilityCommand, null);

            m_refShowBindingTargetMessageSubscription =
                ServicesLocator.Resolve<IEventAggregator>().Subscribe<ShowBindingTargetMessage>(OnShowPropertyMessage);

            // The extension command service is optional and checked first. The other services are
            // resolved without a check.
            if (ServicesLocator.HasService<IExtensionCommandService>())
            {
                ServicesLocator.Resolve<IExtensionCommandService>().AddCommand("ShowPropertiesPanel", ShowCommand);
            }
        }

        /// <summary>
        /// By default the panel is 400 by 800 in the fourth column, with its width kept between 300
        /// and 800.
        /// </summary>
        public override void SetDefaultSettingsValues()
        {
            Settings.PanelIndex = 0;
            Settings.MinHeight = 400;
            Settings.MinWidth = 300;
            Settings.MaxWidth = 800;
            Settings.Width = 400;
            Settings.Height = 800;
            Settings.Zone = PanelZone.FourthColumn;
        }

        /// <summary>
        /// Only settings saved at version 0 get the width bounds added. toVersion is not read.
        /// </summary>
        public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
        {
            if (fromVersion == 0)
            {
                panelSettings.MinWidth = 300;
                panelSettings.MaxWidth = 800;
            }
        }

        protected override int GetVisibilityMenuIndex()
        {
            return 9;
        }

        /// <summary>
        /// Unsubscribing comes first. Assigning null then goes through the setter, so
        /// RemoveReference runs and PropertiesPanelContentChanged fires before base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (m_refShowBindingTargetMessageSubscription != null)
            {
                ServicesLocator.Resolve<IEventAggregator>().UnSubscribe<ShowBindingTargetMessage>(m_refShowBindingTargetMessageSubscription);
            }

            PropertiesPanelContent = null;

            base.Dispose();
        }

        #endregion

        protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsVisibleChanged(refOldValue, refNewValue);

            // This only acts when the panel becomes hidden. It checks for a locator and for the
            // binding picker service before leaving binding mode.
            if (!refNewValue && ServicesLocator != null && ServicesLocator.HasService<IBindingPickerService>())
            {
                ServicesLocator.Resolve<IBindingPickerService>().LeaveBindingMode();
            }
        }
    }
}
