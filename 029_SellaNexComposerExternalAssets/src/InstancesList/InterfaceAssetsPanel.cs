/*
 * Builds a docked panel that lists a presentation's external assets, CMS data stores and shared
 * contracts as items, and wires copy, paste, rename, selection and popup-menu behaviour to them.
 * Load resolves the presentation service, whose setter follows that service's current
 * presentation. Each presentation change tears down and rebuilds three synchronized collections,
 * whose create and remove callbacks add items to and take items out of the shared Items list.
 * Every backed property setter runs validate, store, handle and notify, and most also raise a
 * typed changed event, so assigning an unchanged value does nothing. A per-license flag kept in a
 * "Notifications" composer extension on each external asset decides whether adding that asset's
 * item pushes a notification.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Notification;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.ExternalAssets.InstancesList
{
    /// <summary>
    /// Interface Assets panel
    /// </summary>
    [PanelTemplate(TemplateType = PanelTemplateType.Minimized, TemplateKey = "InterfaceAssetsPanel_MinimizedDataTemplate")]
    [AssociatedPerspective(Perspective = "HTML")]
    [AssociatedPerspective(Perspective = ".NET")]
    [Export(typeof(IPanel))]
    public class InterfaceAssetsPanel : PanelItemsCollectionVM
    {
        #region Members

        /// <summary>
        /// Designer external asset list
        /// </summary>
        protected IFWSynchronizedCollection<DesignLocalExternalAssetVM, IPanelItemVM> m_refExternalAssetItems;

        /// <summary>
        /// Designer CMS data store list
        /// </summary>
        protected IFWSynchronizedCollection<DesignCmsDataStoreVM, IPanelItemVM> m_refCmsDataStoreItems;

        /// <summary>
        /// Designer Shared Contract list
        /// </summary>
        protected IFWSynchronizedCollection<DesignLocalSharedContractVM, IPanelItemVM> m_refSharedContractItems;

        /// <summary>
        /// Presentation service utilized by the panel
        /// </summary>
        protected IPresentationService m_refPresentationService;

        /// <summary>
        /// Presentation service changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IPresentationService> PresentationServiceChanged;

        /// <summary>
        /// Designer presentation of the panel
        /// </summary>
        protected DesignLocalPresentationVM m_refPresentation;

        /// <summary>
        /// Presentation changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalPresentationVM> PresentationChanged;

        /// <summary>
        /// Command which allow to show the item's popup
        /// </summary>
        protected IFWDelegateCommand m_refShowItemPopupCommand;

        /// <summary>
        /// Show item popup call changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowItemPopupCommandChanged;

        /// <summary>
        /// Command associated to the system repositry extension service Standard implementation of the panel
        /// </summary>
        protected IFWDelegateCommand m_refOpenRepositoryCommand;

        /// <summary>
        /// Command associated to the system repositry extension service changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> OpenRepositoryCommandChanged;

        /// <summary>
        /// Command which allows to rename the selected item
        /// </summary>
        protected IFWDelegateCommand m_refRenameItemCommand;

        /// <summary>
        /// Rename item command changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> RenameItemCommandChanged;

        #endregion

        #region Properties

        /// <summary>
        /// The panel name
        /// </summary>
        public override string Name
        {
            // A fixed string, the same for every instance and state.
            get { return "Interface Assets"; }
        }

        /// <summary>
        /// The external asset items list
        /// </summary>
        public IFWSynchronizedCollection<DesignLocalExternalAssetVM, IPanelItemVM> ExternalAssetItems
        {
            get { return m_refExternalAssetItems; }
            set
            {
                // The default validation rejects a value equal to the current one, so re-assigning
                // the same collection neither disposes it nor raises a notification.
                if (true != this.ValidateExternalAssetItemsChange(m_refExternalAssetItems, value))
                    return;

                // The old reference is kept before the field is overwritten so that the handler
                // can still release it.
                IFWSynchronizedCollection<DesignLocalExternalAssetVM, IPanelItemVM> refOldValue = m_refExternalAssetItems;
                m_refExternalAssetItems = value;
                // Because the handler disposes the previous collection, the panel owns any
                // collection assigned here: replacing it or setting null disposes the old one.
                // Assigning null from HandlePresentationChanged relies on this.
                this.HandleExternalAssetItemsChanged(refOldValue, m_refExternalAssetItems);
                // Listeners are notified only after the old collection has already been disposed,
                // so they read the new value, which may be null.
                this.NotifyPropertyChanged("ExternalAssetItems");
            }
        }
        /// <summary>
        /// Check the ExternalAssetItems change
        /// </summary>
        protected virtual bool ValidateExternalAssetItemsChange(IFWSynchronizedCollection<DesignLocalExternalAssetVM, IPanelItemVM> refOldValue, IFWSynchronizedCollection<DesignLocalExternalAssetVM, IPanelItemVM> refRequestedValue)
        {
            // DevNote: Validate the ExternalAssetItems new value
            // DevNote: The default behavior returns false if the new value is the same as the previous one
            return (refOldValue != (refRequestedValue));
        }
        /// <summary>
        /// Handle the ExternalAssetItems change
        /// </summary>
        protected virtual void HandleExternalAssetItemsChanged(IFWSynchronizedCollection<DesignLocalExternalAssetVM, IPanelItemVM> refOldValue, IFWSynchronizedCollection<DesignLocalExternalAssetVM, IPanelItemVM> refNewValue)
        {
            // DevNote: Handle the ExternalAssetItems old value release
            // DevNote: The default behavior disposes the old value
            // DevNote: Graphical list
            if (refOldValue != null)
                refOldValue.Dispose();
        }

        /// <summary>
        /// The CMS data store items list
        /// </summary>
        public IFWSynchronizedCollection<DesignCmsDataStoreVM, IPanelItemVM> CmsDataStoreItems
        {
            get { return m_refCmsDataStoreItems; }
            set
            {
                // An equal value returns early, which keeps a live collection from being disposed
                // by a redundant assignment.
                if (true != this.ValidateCmsDataStoreItemsChange(m_refCmsDataStoreItems, value))
                    return;

                // Same ownership rule as ExternalAssetItems: the old data-store collection is
                // handed to the handler, which disposes it, after the field already points at the
                // new one.
                IFWSynchronizedCollection<DesignCmsDataStoreVM, IPanelItemVM> refOldValue = m_refCmsDataStoreItems;
                m_refCmsDataStoreItems = value;
                this.HandleCmsDataStoreItemsChanged(refOldValue, m_refCmsDataStoreItems);
                this.NotifyPropertyChanged("CmsDataStoreItems");
            }
        }
        /// <summary>
        /// Check the CmsDataStoreItems change
        /// </summary>
        protected virtual bool ValidateCmsDataStoreItemsChange(
            IFWSynchronizedCollection<DesignCmsDataStoreVM, IPanelItemVM> refOldValue,
            IFWSynchronizedCollection<DesignCmsDataStoreVM, IPanelItemVM> refRequestedValue
            )
        {
            // DevNote: Validate the CmsDataStoreItems new value
            // DevNote: The default behavior returns false if the new value is the same as the previous one
            return (refOldValue != (refRequestedValue));
        }
        /// <summary>
        /// Handle the CmsDataStoreItems change
        /// </summary>
        protected virtual void HandleCmsDataStoreItemsChanged(
            IFWSynchronizedCollection<DesignCmsDataStoreVM, IPanelItemVM> refOldValue,
            IFWSynchronizedCollection<DesignCmsDataStoreVM, IPanelItemVM> refNewValue
            )
        {
            // DevNote: Handle the CmsDataStoreItems old value release
            // DevNote: The default behavior disposes the old value
            // DevNote: Graphical list
            if (refOldValue != null)
                refOldValue.Dispose();
        }

        /// <summary>
        /// The shared contract item's list
        /// </summary>
        public IFWSynchronizedCollection<DesignLocalSharedContractVM, IPanelItemVM> SharedContractItems
        {
            get { return m_refSharedContractItems; }
            set
            {
                // An equal value returns early, as for the other two collections.
                if (true != this.ValidateSharedContractItemsChange(m_refSharedContractItems, value))
                    return;

                // Storing first and disposing the old value afterwards means the field never
                // points at a disposed collection once the setter returns.
                IFWSynchronizedCollection<DesignLocalSharedContractVM, IPanelItemVM> refOldValue = m_refSharedContractItems;
                m_refSharedContractItems = value;
                this.HandleSharedContractItemsChanged(refOldValue, m_refSharedContractItems);
                this.NotifyPropertyChanged("SharedContractItems");
            }
        }
        /// <summary>
        /// Check the SharedContractItems change
        /// </summary>
        protected virtual bool ValidateSharedContractItemsChange(IFWSynchronizedCollection<DesignLocalSharedContractVM, IPanelItemVM> refOldValue, IFWSynchronizedCollection<DesignLocalSharedContractVM, IPanelItemVM> refRequestedValue)
        {
            // DevNote: Validate the SharedContractItems new value
            // DevNote: The default behavior returns false if the new value is the same as the previous one
            return (refOldValue != (refRequestedValue));
        }
        /// <summary>
        /// Handle the SharedContractItems change
        /// </summary>
        protected virtual void HandleSharedContractItemsChanged(IFWSynchronizedCollection<DesignLocalSharedContractVM, IPanelItemVM> refOldValue, IFWSynchronizedCollection<DesignLocalSharedContractVM, IPanelItemVM> refNewValue)
        {
            // DevNote: Handle the SharedContractItems old value release
            // DevNote: The default behavior disposes the old value
            // DevNote: Graphical list
            if (refOldValue != null)
                refOldValue.Dispose();
        }

        /// <summary>
        /// The presentation service utilized by the panel
        /// </summary>
        public IPresentationService PresentationService
        {
            get { return m_refPresentationService; }
            set
            {
                // The order is validate, store, handle, notify and then raise the typed event. The
                // handler cascades into the Presentation setter, so Presentation changes and its
                // notifications happen before PresentationService's own notification.
                IPresentationService refOldValue = m_refPresentationService;
                if (false == this.ValidatePresentationServiceChange(refOldValue, value))
                    return;
                // The field is updated before the handler runs, so code reached through the
                // cascade already sees the new service.
                m_refPresentationService = (value);
                this.HandlePresentationServiceChanged(refOldValue, value);
                this.NotifyPropertyChanged("PresentationService");
                // The typed event carries both the old and new service, unlike
                // NotifyPropertyChanged, which only names the property.
                this.RaisePresentationServiceChanged(refOldValue, value);
            }
        }
        /// <summary>
        /// Raise the PresentationServiceChanged event
        /// </summary>
        protected void RaisePresentationServiceChanged(IPresentationService refOldValue, IPresentationService refNewValue)
        {
            // With no subscribers the event field is null, so the check avoids a
            // NullReferenceException.
            if (null != this.PresentationServiceChanged)
            {
                this.PresentationServiceChanged(this, new IFWPropertyChangedEventArgs<IPresentationService>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validate the presentation service change
        /// </summary>
        protected virtual bool ValidatePresentationServiceChange(
            IPresentationService refOldValue,
            IPresentationService refRequestedValue
            )
        {
            // DevNote: Validate the PresentationService new value
            // DevNote: The default behavior returns false if the new value is the same as the previous one
            return (refOldValue != (refRequestedValue));
        }
        /// <summary>
        /// Handle the PresentationService changed event
        /// </summary>
        protected virtual void HandlePresentationServiceChanged(
            IPresentationService refOldValue,
            IPresentationService refNewValue
            )
        {
            // DevNote: Handle the PresentationService old value release
            if (refOldValue != null)
            {
                // Unsubscribing first stops the previous service's presentation changes from
                // reaching this panel after it has moved on.
                refOldValue.PresentationChanged -= OnPresentationChanged;
                // Clearing Presentation runs HandlePresentationChanged with a null new value,
                // which releases all three collections, empties Items and drops the "IA_Panel"
                // reference.
                this.Presentation = null;
            }
            if (refNewValue != null)
            {
                // The panel takes the new service's current presentation immediately, and the
                // subscription below keeps it in step afterwards. A null presentation here leaves
                // the lists unbuilt.
                this.Presentation = refNewValue.Presentation;
                // Subscribed after the initial assignment, so OnPresentationChanged sees only
                // later switches.
                refNewValue.PresentationChanged += OnPresentationChanged;
            }
        }

        /// <summary>
        /// The presentation of the panel
        /// </summary>
        public DesignLocalPresentationVM Presentation
        {
            get { return m_refPresentation; }
            set
            {
                // This is the same validate, store, handle, notify and raise order as
                // PresentationService. Assigning the same presentation again skips the costly
                // rebuild of every list.
                DesignLocalPresentationVM refOldValue = m_refPresentation;
                if (false == this.ValidatePresentationChange(refOldValue, value))
                    return;
                // The field is set before the handler so that the collections built there are
                // created while Presentation already returns the new value.
                m_refPresentation = (value);
                this.HandlePresentationChanged(refOldValue, value);
                this.NotifyPropertyChanged("Presentation");
                this.RaisePresentationChanged(refOldValue, value);
            }
        }
        /// <summary>
        /// Raise the PresentationChanged event
        /// </summary>
        protected void RaisePresentationChanged(DesignLocalPresentationVM refOldValue, DesignLocalPresentationVM refNewValue)
        {
            if (null != this.PresentationChanged)
            {
                this.PresentationChanged(this, new IFWPropertyChangedEventArgs<DesignLocalPresentationVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validate the presentation change
        /// </summary>
        protected virtual bool ValidatePresentationChange(
            DesignLocalPresentationVM refOldValue,
            DesignLocalPresentationVM refRequestedValue
            )
        {
            // DevNote: Validate the Presentation new value
            // DevNote: The default behavior returns false if the new value is the same as the previous one
            return (refOldValue != (refRequestedValue));
        }
        /// <summary>
        /// Handle the Presentation changed event
        /// </summary>
        protected virtual void HandlePresentationChanged(
            DesignLocalPresentationVM refOldValue,
            DesignLocalPresentationVM refNewValue
            )
        {
            // DevNote: Handle the Presentation old value release
            if (refOldValue != null)
            {
                // Each null assignment passes through its property setter, which disposes the old
                // synchronized collection. The three collections are released before Items is
                // cleared and before the reference is removed.
                ExternalAssetItems = null;
                CmsDataStoreItems = null;
                SharedContractItems = null;
                // Items is dropped after the collections so that any remove callbacks those
                // disposals trigger still find a list to remove from.
                Items = null;
                // This balances the AddReference made with the same key when this presentation was
                // attached. The key string must match exactly on both sides.
                refOldValue.RemoveReference("IA_Panel");
            }

            if (refNewValue != null)
            {
                // The reference is taken before any list is built on the presentation, and it is
                // released in the same handler when the presentation is replaced.
                refNewValue.AddReference("IA_Panel");
                // Items must exist before the collections are built, because
                // CreateInterfaceAssetItem adds each new panel item to this.Items whenever a
                // collection calls it.
                Items = new IFWObservableCollection<IPanelItemVM>();
                // Each collection is given the presentation, the name of one of its members and
                // three callbacks. CreateInterfaceAssetItem builds and registers an item,
                // FinalizeRemoveInterfaceAssetItem unregisters and disposes it, and
                // EvaluateInterfaceAssetItemCreation admits every candidate.
                ExternalAssetItems = new IFWSynchronizedCollection<DesignLocalExternalAssetVM, IPanelItemVM>(
                     refNewValue,
                     "ExternalAssets",
                     EvaluateInterfaceAssetItemCreation,
                     CreateInterfaceAssetItem,
                     FinalizeRemoveInterfaceAssetItem
                     );
                // Same callbacks for the "CmsDataStores" member. CreateInterfaceAssetItem picks
                // the item type from the source's runtime type, so one set of callbacks serves all
                // three collections.
                CmsDataStoreItems = new IFWSynchronizedCollection<DesignCmsDataStoreVM, IPanelItemVM>(
                     refNewValue,
                     "CmsDataStores",
                     EvaluateInterfaceAssetItemCreation,
                     CreateInterfaceAssetItem,
                     FinalizeRemoveInterfaceAssetItem
                     );
                // For "SharedContracts" the create callback further chooses an analytics item or a
                // plain shared-contract item from the contract's definition type.
                SharedContractItems = new IFWSynchronizedCollection<DesignLocalSharedContractVM, IPanelItemVM>(
                     refNewValue,
                     "SharedContracts",
                     EvaluateInterfaceAssetItemCreation,
                     CreateInterfaceAssetItem,
                     FinalizeRemoveInterfaceAssetItem
                     );
            }
        }

        /// <summary>
        /// Command which allow copy
        /// </summary>
        public IFWDelegateCommand CopyCommand { get; protected set; }

        /// <summary>
        /// Command which allow cut
        /// </summary>
        public IFWDelegateCommand CutCommand { get; protected set; }

        /// <summary>
        /// Command which allow paste
        /// </summary>
        public IFWDelegateCommand PasteCommand { get; protected set; }

        /// <summary>
        /// Command which allow duplicate
        /// </summary>
        public IFWDelegateCommand DuplicateCommand { get; protected set; }

        /// <summary>
        /// Command which allow delete
        /// </summary>
        public IFWDelegateCommand DeleteCommand { get; protected set; }

        /// <summary>
        /// Command which allow select all
        /// </summary>
        public IFWDelegateCommand SelectAllCommand { get; protected set; }

        /// <summary>
        /// Command which allow to show the item's popup
        /// </summary>
        public IFWDelegateCommand ShowItemPopupCommand
        {
            get { return m_refShowItemPopupCommand; }
            set
            {
                IFWDelegateCommand refOldValue = m_refShowItemPopupCommand;
                if (false == this.ValidateShowItemPopupCommandChange(refOldValue, value))
                    return;
                // The field is stored before the handler. The default handler does nothing, but
                // items created earlier keep the command they were given in
                // CreateInterfaceAssetItem, so replacing this command later does not reach
                // existing items.
                m_refShowItemPopupCommand = (value);
                this.HandleShowItemPopupCommandChanged(refOldValue, value);
                this.NotifyPropertyChanged("ShowItemPopupCommand");
                this.RaiseShowItemPopupCommandChanged(refOldValue, value);
            }
        }
        /// <summary>
        /// Raise the ShowItemPopupCommandChanged event
        /// </summary>
        protected void RaiseShowItemPopupCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // A null check guards the case where nobody has subscribed.
            if (null != this.ShowItemPopupCommandChanged)
            {
                this.ShowItemPopupCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validate the show item popup command change
        /// </summary>
        protected virtual bool ValidateShowItemPopupCommandChange(
            IFWDelegateCommand refOldValue,
            IFWDelegateCommand refRequestedValue
            )
        {
            // DevNote: Validate the ShowItemPopupCommand new value
            // DevNote: The default behavior returns false if the new value is the same as the previous one
            return (refOldValue != (refRequestedValue));
        }
        /// <summary>
        /// Handle the ShowItemPopupCommand changed event
        /// </summary>
        protected virtual void HandleShowItemPopupCommandChanged(
            IFWDelegateCommand refOldValue,
            IFWDelegateCommand refNewValue
            )
        {
        }

        /// <summary>
        /// Command associated to the system repositry extension service Standard implementation of the panel
        /// </summary>
        public IFWDelegateCommand OpenRepositoryCommand
        {
            get { return m_refOpenRepositoryCommand; }
            set
            {
                IFWDelegateCommand refOldValue = m_refOpenRepositoryCommand;
                // This follows the same pattern as the other command properties. Load fills it
                // from the extension command service, and that lookup may yield null.
                if (false == this.ValidateOpenRepositoryCommandChange(refOldValue, value))
                    return;
                m_refOpenRepositoryCommand = (value);
                this.HandleOpenRepositoryCommandChanged(refOldValue, value);
                this.NotifyPropertyChanged("OpenRepositoryCommand");
                this.RaiseOpenRepositoryCommandChanged(refOldValue, value);
            }
        }
        /// <summary>
        /// Raise the OpenRepositoryCommandChanged event
        /// </summary>
        protected void RaiseOpenRepositoryCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Raised last, after NotifyPropertyChanged, with the old and new commands.
            if (null != this.OpenRepositoryCommandChanged)
            {
                this.OpenRepositoryCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validate the open repository command change
        /// </summary>
        protected virtual bool ValidateOpenRepositoryCommandChange(
            IFWDelegateCommand refOldValue,
            IFWDelegateCommand refRequestedValue
            )
        {
            // DevNote: Validate the OpenRepositoryCommand new value
            // DevNote: The default behavior returns false if the new value is the same as the previous one
            return (refOldValue != (refRequestedValue));
        }
        /// <summary>
        /// Handle the OpenRepositoryCommand changed event
        /// </summary>
        protected virtual void HandleOpenRepositoryCommandChanged(
            IFWDelegateCommand refOldValue,
            IFWDelegateCommand refNewValue
            )
        {
        }

        /// <summary>
        /// Drop command from drag and drop manager
        /// </summary>
        public IFWDelegateCommand DropCommand { get; protected set; }

        /// <summary>
        /// Command which allow to rename the selected item
        /// </summary>
        public IFWDelegateCommand RenameItemCommand
        {
            get { return m_refRenameItemCommand; }
            set
            {
                IFWDelegateCommand refOldValue = m_refRenameItemCommand;
                // Inequality is checked first, so re-assigning the command created in the
                // constructor is a no-op.
                if (false == this.ValidateRenameItemCommandChange(refOldValue, value))
                    return;
                m_refRenameItemCommand = (value);
                this.HandleRenameItemCommandChanged(refOldValue, value);
                this.NotifyPropertyChanged("RenameItemCommand");
                this.RaiseRenameItemCommandChanged(refOldValue, value);
            }
        }
        /// <summary>
        /// Raise the RenameItemCommandChanged event
        /// </summary>
        protected void RaiseRenameItemCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // A null check guards the case where nobody has subscribed.
            if (null != this.RenameItemCommandChanged)
            {
                this.RenameItemCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validate the rename item command change
        /// </summary>
        protected virtual bool ValidateRenameItemCommandChange(
            IFWDelegateCommand refOldValue,
            IFWDelegateCommand refRequestedValue
            )
        {
            // DevNote: Validate the RenameItemCommand new value
            // DevNote: The default behavior returns false if the new value is the same as the previous one
            return (refOldValue != (refRequestedValue));
        }
        /// <summary>
        /// Handle the RenameItemCommand changed event
        /// </summary>
        protected virtual void HandleRenameItemCommandChanged(
            IFWDelegateCommand refOldValue,
            IFWDelegateCommand refNewValue
            )
        {
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceAssetsPanel"/> class.
        /// </summary>
        public InterfaceAssetsPanel()
        {
            this.Controller = new PanelControllerVM(this)
            {
                Index = 11,
                Symbol = "IA",
                Icon = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/ia_54_OFF.png", UriKind.RelativeOrAbsolute),
                IconSelected = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/ia_54_ON.png", UriKind.RelativeOrAbsolute),
                IconOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/ia_58_OFF.png", UriKind.RelativeOrAbsolute),
                IconSelectedOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/ia_58_ON.png", UriKind.RelativeOrAbsolute),
                ShortcutKey = Key.I,
                ShortcutModifierKeys = ModifierKeys.Alt
            };

            // Help is created visible here, and SetDefaultSettingsValues also marks the saved help
            // settings visible.
            this.Help = new SellaNex.Composer.Common.Workspace.Help.PanelHelpVM(this) { IsVisible = true };

            // Multiple selection is what makes SelectedItems hold several items. The rename
            // command then acts only on the last of them.
            this.AllowMultipleSelection = true;

            // Docking and temporary mode are enabled on the base panel. Their behaviour lives in
            // the base class.
            this.IsDockingEnabled = true;

            this.IsTemporaryModeEnabled = true;

            // This command is passed to every item's RightClickedCommand in
            // CreateInterfaceAssetItem, so it has to exist before any presentation is loaded.
            this.ShowItemPopupCommand = new IFWDelegateCommand(this.ExecuteShowItemPopupCommand);

            // The can-execute check always returns true, so F2 stays enabled even with nothing
            // selected, and the execute handler then does nothing.
            this.RenameItemCommand = new IFWDelegateCommand(ExecuteRenameItemCommand, CanExecuteRenameItemCommand);

            // Add the sort by category mode of the list into the panel
            SortModes.Add(new PanelSortMode { ApplyToCategories = true, PropertyPath = "Name", Ascending = true, IsActive = true });
        }
        #endregion

        #region PanelsListBaseVM members

        /// <summary>
        /// This wiring happens once per load. The presentation service assignment starts the chain
        /// that builds every list, and the commands resolved afterwards are the ones the popup menu
        /// and the shortcuts use.
        /// </summary>
        public override void Load(IIFWServicesLocator services)
        {
            // The base load runs first. Every resolve below reads this.ServicesLocator rather than
            // the services argument.
            base.Load(services);

            // Get the presentation service available for the panel
            this.PresentationService = this.ServicesLocator.Resolve<IPresentationService>();

            // The drop command comes from the drag-and-drop manager. The six clipboard commands
            // below are read from the copy-paste service, resolved once for each line.
            this.DropCommand = ServicesLocator.Resolve<IDragAndDropManager>().Drop;
            this.CopyCommand = ServicesLocator.Resolve<ICopyPasteService>().Copy;
            this.CutCommand = ServicesLocator.Resolve<ICopyPasteService>().Cut;
            this.PasteCommand = ServicesLocator.Resolve<ICopyPasteService>().Paste;
            this.DuplicateCommand = ServicesLocator.Resolve<ICopyPasteService>().Duplicate;
            this.DeleteCommand = ServicesLocator.Resolve<ICopyPasteService>().Delete;
            this.SelectAllCommand = ServicesLocator.Resolve<ICopyPasteService>().SelectAll;

            // This looks the command up by a string key. If no extension registers that key, the
            // property receives whatever GetCommand returns for an unknown key.
            this.OpenRepositoryCommand = ServicesLocator.Resolve<IExtensionCommandService>().GetCommand("SHOW_IA_REPOSITORY_COMMAND");

            // Each shortcut is registered with this panel as its final argument. Both Delete and
            // Backspace map to the same DeleteCommand.
            var keyShortCutService = ServicesLocator.Resolve<IKeyShortCutService>();
            keyShortCutService.RegisterKey(Key.C, ModifierKeys.Control, CopyCommand, this);
            keyShortCutService.RegisterKey(Key.V, ModifierKeys.Control, PasteCommand, this);
            keyShortCutService.RegisterKey(Key.Delete, ModifierKeys.None, DeleteCommand, this);
            keyShortCutService.RegisterKey(Key.Back, ModifierKeys.None, DeleteCommand, this);
            keyShortCutService.RegisterKey(Key.A, ModifierKeys.Control, SelectAllCommand, this);
            keyShortCutService.RegisterKey(Key.X, ModifierKeys.Control, CutCommand, this);
            keyShortCutService.RegisterKey(Key.D, ModifierKeys.Control, DuplicateCommand, this);
            // F2 uses the overload with no modifier argument and points at the panel's
            // RenameItemCommand, not at an item's own RenameCommand.
            keyShortCutService.RegisterKey(Key.F2, RenameItemCommand, this);
        }

        /// <summary>
        /// These defaults apply to fresh settings. Equal minimum, maximum and current item sizes
        /// pin every item at 50.
        /// </summary>
        public override void SetDefaultSettingsValues()
        {
            this.Settings.ItemsSettings.MinItemSize = 50;
            this.Settings.ItemsSettings.MaxItemSize = 50;
            this.Settings.ItemsSettings.ItemsSize = 50;

            // Width and MinWidth are both 236, so the panel starts at its narrowest and can grow
            // to 500. Height starts at 400 above a minimum of 300.
            this.Settings.Width = 236;
            this.Settings.MinHeight = 300;
            this.Settings.Height = 400;
            this.Settings.MinWidth = 236;
            this.Settings.MaxWidth = 500;
            this.Settings.PanelIndex = 0;
            // The default dock zone is the fourth column, at index 0 within that zone.
            this.Settings.Zone = PanelZone.FourthColumn;
            // HelpSettings can be null, so the guard keeps the visibility write from throwing.
            if (this.Settings.HelpSettings != null)
            {
                this.Settings.HelpSettings.IsVisible = true;
            }
        }

        /// <summary>
        /// Only settings coming from version 0 are rewritten. Any other fromVersion leaves
        /// panelSettings untouched.
        /// </summary>
        public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
        {
            // Version 0 settings receive the same sizing, index and zone values as the defaults,
            // except Width, which is not set here. The previous dock zone is also set.
            if (fromVersion == 0)
            {
                panelSettings.ItemsSettings.MinItemSize = 50;
                panelSettings.ItemsSettings.MaxItemSize = 50;
                panelSettings.ItemsSettings.ItemsSize = 50;
                panelSettings.PanelIndex = 0;
                panelSettings.MinHeight = 300;
                panelSettings.Height = 400;
                panelSettings.MinWidth = 236;
                panelSettings.MaxWidth = 500;
                panelSettings.Zone = PanelZone.FourthColumn;
                // Setting PreviousDockZone as well gives a restore-from-undocked state the same
                // fourth-column zone.
                panelSettings.PreviousDockZone = PanelZone.FourthColumn;
            }
        }

        protected override int GetVisibilityMenuIndex()
        {
            // A fixed index, the same for every instance.
            return 5;
        }

        /// <summary>
        /// This translates panel item selection into selection of the underlying design objects.
        /// Added items are selected as a single batch, while removed items are unselected one at a
        /// time.
        /// </summary>
        protected override void UpdateSelection(System.Collections.Generic.List<ISelectablePanelItemVM> addedItems, System.Collections.Generic.List<ISelectablePanelItemVM> removedItems, bool unseletectOther)
        {
            // With no locator, or no registered selection service, the panel's selection change is
            // not forwarded at all.
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<ISelectionService>())
            {
                // Despite its name, this variable holds the selection service, not a services
                // locator.
                ISelectionService servicesLocator = this.ServicesLocator.Resolve<ISelectionService>();

                // An empty added list skips the Select call entirely, so unseletectOther has no
                // effect when nothing was added.
                if (addedItems.Count > 0)
                {
                    var objectsToSelect = new System.Collections.Generic.List<ISelectableObject>();
                    // Each item is mapped by its runtime type to the object it wraps. An item
                    // matching none of the three checks is left out of the batch.
                    foreach (var gridItem in addedItems)
                    {
                        if (gridItem is InterfaceAssetItemVM)
                        {
                            InterfaceAssetItemVM item = gridItem as InterfaceAssetItemVM;
                            objectsToSelect.Add(item.ExternalAsset);
                        }
                        else if (gridItem is DataStoreListItemVM)
                        {
                            DataStoreListItemVM item = gridItem as DataStoreListItemVM;
                            objectsToSelect.Add(item.DataStore);
                        }
                        else if (gridItem is SharedContractListItemVM)
                        {
                            SharedContractListItemVM item = gridItem as SharedContractListItemVM;
                            objectsToSelect.Add(item.SharedContract);
                        }
                    }
                    // The whole batch goes in one call. unseletectOther is passed through
                    // unchanged to the service.
                    servicesLocator.Select(objectsToSelect, unseletectOther);
                }
                if (removedItems.Count > 0)
                {
                    // Removals use the same three type checks as additions. Items of any other
                    // type are not unselected.
                    foreach (var gridItem in removedItems)
                    {
                        if (gridItem is InterfaceAssetItemVM)
                        {
                            InterfaceAssetItemVM item = gridItem as InterfaceAssetItemVM;
                            servicesLocator.Unselect(item.ExternalAsset);
                        }
                        else if (gridItem is DataStoreListItemVM)
                        {
                            DataStoreListItemVM item = gridItem as DataStoreListItemVM;
                            servicesLocator.Unselect(item.DataStore);
                        }
                        else if (gridItem is SharedContractListItemVM)
                        {
                            SharedContractListItemVM item = gridItem as SharedContractListItemVM;
                            servicesLocator.Unselect(item.SharedContract);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Always minimized, in line with the minimized panel template declared on the class.
        /// </summary>
        public override PanelItemVisualState GetState()
        {
            return PanelItemVisualState.Minimized;
        }

        public override void Dispose()
        {
            // Clearing the service runs the full teardown: it unsubscribes from the service, sets
            // Presentation to null, disposes the three collections and drops the "IA_Panel"
            // reference. This happens before the base disposal.
            this.PresentationService = null;
            base.Dispose();
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Every candidate is accepted, so each element the collections offer becomes a panel item.
        /// </summary>
        protected bool EvaluateInterfaceAssetItemCreation(ISelectableObject refCandidate)
        {
            return true;
        }

        /// <summary>
        /// This builds a panel item for one source object by its runtime type and registers it in
        /// Items. A source matching none of the three types yields null and is not added.
        /// </summary>
        protected AbstractInterfaceAssetItemVM CreateInterfaceAssetItem(ISelectableObject refSource)
        {
            AbstractInterfaceAssetItemVM refItem = null;
            if (refSource is DesignLocalExternalAssetVM)
            {
                DesignLocalExternalAssetVM assetVM = refSource as DesignLocalExternalAssetVM;

                // An external asset that reports itself as Excel gets an Excel item, and any other
                // external asset gets a plain interface-asset item.
                if (IsExcelInterfaceAsset(assetVM))
                {
                    refItem = new ExcelListItemVM(this.ServicesLocator, assetVM);
                }
                else
                {
                    refItem = new InterfaceAssetItemVM(this.ServicesLocator, assetVM);
                }
                // The notification decision reads the "Notifications" composer extension on the
                // asset's model, looking for an attribute keyed by the current license id.
                var notifExtension = assetVM.Model.ComposerExtensions.FirstOrDefault(ex => ex.Name == "Notifications");
                // The default is true, so an asset with no extension, or no attribute for this
                // license, pushes the notification.
                var isTry = true;
                if (notifExtension != null)
                {
                    // The key is the license id's string form, the same string
                    // ClearNotificationOverride writes. Attributes stored under another license's
                    // id are ignored.
                    var key = notifExtension.ComplexAttributes.FirstOrDefault(model => model.Key == IFWLicenseService.Instance.LicenseId.ToString());
                    if (key != null)
                    {
                        // TryParse overwrites isTry. "False" clears it, "True" keeps it, and a
                        // value that does not parse also sets it to false, so a malformed value
                        // suppresses the notification.
                        bool.TryParse(key.Value, out isTry);
                    }  
                }
                // Each time an external asset item is created with the flag still true, the
                // notification is pushed again, for example once for every asset whenever the
                // presentation is rebuilt.
                if (isTry)
                {
                    PushNotification(PredefinedNotification.OpenLicenseElement);
                }
               
            }
            else if (refSource is DesignCmsDataStoreVM)
            {
                refItem = new CmsListItemVM(this.ServicesLocator, refSource as DesignCmsDataStoreVM);
            }
            else if (refSource is DesignLocalSharedContractVM)
            {
                // Shared contracts whose definition is an analytics definition get an analytics
                // item, and all others get a plain shared-contract item.
                if ((refSource as DesignLocalSharedContractVM).Definition is DesignLocalAnalyticsSharedContractDefinitionVM)
                {
                    refItem = new AnalyticsListItemVM(this.ServicesLocator, refSource as DesignLocalSharedContractVM);
                }
                else
                {
                    refItem = new SharedContractListItemVM(this.ServicesLocator, refSource as DesignLocalSharedContractVM);
                }

            }

            // A null item, from an unknown source type, is neither added nor wired and is returned
            // as null.
            if (refItem != null)
            {
                // Added here, not by the collection, which is why Items must exist before the
                // synchronized collections are built.
                this.Items.Add(refItem);

                // Every item shares the panel's single popup command, and
                // ExecuteShowItemPopupCommand receives the item as its parameter.
                refItem.RightClickedCommand = this.ShowItemPopupCommand;
            }

            // The item is also returned to the calling collection, which hands the same object
            // back to FinalizeRemoveInterfaceAssetItem when the element goes away.
            return refItem;
        }
        /// <summary>
        /// This mirrors CreateInterfaceAssetItem. An item of another type is left alone, neither
        /// removed nor disposed.
        /// </summary>
        protected void FinalizeRemoveInterfaceAssetItem(IPanelItemVM refItem)
        {
            AbstractInterfaceAssetItemVM refInterfaceAssetItem = refItem as AbstractInterfaceAssetItemVM;
            if (refInterfaceAssetItem != null)
            {
                // The item is taken out of Items before it is disposed, so the list never holds a
                // disposed item.
                this.Items.Remove(refInterfaceAssetItem);
                refInterfaceAssetItem.Dispose();
            }
        }

        /// <summary>
        /// This marks every external asset item as notified for the current license by writing
        /// "False" into its model. Afterwards, CreateInterfaceAssetItem reads false and pushes
        /// nothing for those assets.
        /// </summary>
        protected override void ClearNotificationOverride()
        {
            // Items is null while no presentation is attached, and then only the base clearing
            // runs.
            if (Items != null)
            {
                foreach (var panelItemVM in Items)
                {
                    // Only interface-asset items are updated. Data-store and shared-contract items
                    // are skipped, since only external assets carry the flag.
                    var assetVM = panelItemVM as InterfaceAssetItemVM;
                    if (assetVM != null)
                    {
                        // The extension is created on demand so that the flag can be stored even
                        // for assets that never had one.
                        var notifExtension = assetVM.ExternalAsset.Model.ComposerExtensions.FirstOrDefault(ex => ex.Name == "Notifications");
                        if (notifExtension == null)
                        {
                            notifExtension = new ComposerExtensionModel
                            {
                                Name = "Notifications",

                            };
                            assetVM.ExternalAsset.Model.ComposerExtensions.Add(notifExtension);
                        }
                        // The license id string is computed once per item and used both to look up
                        // the attribute and as the key of a new one.
                        var keyName = IFWLicenseService.Instance.LicenseId.ToString();
                        var key = notifExtension.ComplexAttributes.FirstOrDefault(model => model.Key == keyName);
                        // A missing attribute is added with the value "False", and an existing one
                        // is overwritten, so each asset ends up with exactly one false entry for
                        // this license id.
                        if (key == null)
                        {
                            notifExtension.ComplexAttributes.Add(new ComplexExtensionAttributeModel
                            {
                                Key = keyName,
                                Value = bool.FalseString
                            });
                        }
                        else
                        {
                            key.Value = bool.FalseString;
                        }
                    }
                }
            }
            // The base clearing runs after the model flags have been written.
            base.ClearNotificationOverride();
        }

        private bool IsExcelInterfaceAsset(DesignLocalExternalAssetVM refExternalAsset)
        {
            // A null asset counts as not Excel, and only a non-null asset is asked whether it is
            // an Excel external asset.
            return refExternalAsset != null && refExternalAsset.IsExcelExternalAsset();
        }

        protected void OnPresentationChanged(object sender, IFWPropertyChangedEventArgs<DesignLocalPresentationVM> args)
        {
            // Switching presentations on the service goes through the Presentation setter. A
            // changed value rebuilds every list, and an equal one does nothing.
            this.Presentation = args.NewValue;
        }

        /// <summary>
        /// This builds and shows the context menu for one item. The parameter must be an
        /// interface-asset item, and any other value, null included, shows nothing.
        /// </summary>
        private void ExecuteShowItemPopupCommand(object param)
        {
            AbstractInterfaceAssetItemVM item = param as AbstractInterfaceAssetItemVM;

            if (item != null)
            {
                // The selection is cleared before the clicked item is selected, so the menu
                // commands act on that item alone, even under multiple selection.
                this.ClearSelection();

                item.IsSelected = true;

                var popUpMenu = this.ServicesLocator.Resolve<IPopUpMenuService>();
                // Menu entries from any previous popup are cleared first, since the popup service
                // is shared.
                popUpMenu.ClearMenuItems();

                // Interface-asset items get "Insert in Scene" at index 3. Excel items also get the
                // edit, file-location and separator entries at indices 0 to 2. Other item types
                // begin at the separator with index 4.
                if (item is InterfaceAssetItemVM)
                {
                    if (item is ExcelListItemVM)
                    {
                        var editExcelMenuItem = new PopUpMenuItemInfos()
                        {
                            Header = "Edit in Excel",
                            IndexInMenu = 0,
                            Commands = { (item as ExcelListItemVM).EditInExcel }
                        };
                        popUpMenu.AddMenuItem(editExcelMenuItem);

                        var openLocationMenuItem = new PopUpMenuItemInfos()
                        {
                            Header = "Open file location",
                            IndexInMenu = 1,
                            Commands = { (item as ExcelListItemVM).OpenExcelFileLocation }
                        };
                        popUpMenu.AddMenuItem(openLocationMenuItem);

                        var separatorMenuItem = new PopUpMenuItemInfos()
                        {
                            IsSeparator = true,
                            IndexInMenu = 2
                        };
                        popUpMenu.AddMenuItem(separatorMenuItem);
                    }
                    // This takes the item's own AddToSpace command, cast to InterfaceAssetItemVM,
                    // which the enclosing type check guarantees.
                    var addToScene = new PopUpMenuItemInfos()
                    {
                        Header = "Insert in Scene",
                        IndexInMenu = 3,
                        Commands = { (item as InterfaceAssetItemVM).AddToSpace }
                    };
                    popUpMenu.AddMenuItem(addToScene);

                }

                // The IndexInMenu values run from 0 to 17 across all entries, so omitted entries
                // leave gaps rather than shifting the others.
                var separator1 = new PopUpMenuItemInfos()
                {
                    IsSeparator = true,
                    IndexInMenu = 4
                };
                popUpMenu.AddMenuItem(separator1);

                var copyMenuItem = new PopUpMenuItemInfos()
                {
                    Header = "Copy",
                    InputKey = Key.C,
                    InputModifierKeys = ModifierKeys.Control,
                    IndexInMenu = 5,
                    Commands = { this.CopyCommand }
                };
                popUpMenu.AddMenuItem(copyMenuItem);

                var cutMenuItem = new PopUpMenuItemInfos()
                {
                    Header = "Cut",
                    InputKey = Key.X,
                    InputModifierKeys = ModifierKeys.Control,
                    IndexInMenu = 6,
                    Commands = { this.CutCommand }
                };
                popUpMenu.AddMenuItem(cutMenuItem);

                // "Paste" appears only when the copy-paste service holds at least one copied
                // element. A null or empty CopiedElements leaves index 7 out.
                if (this.ServicesLocator.Resolve<ICopyPasteService>().CopiedElements != null && this.ServicesLocator.Resolve<ICopyPasteService>().CopiedElements.Count() != 0)
                {
                    var pasteMenuItem = new PopUpMenuItemInfos()
                    {
                        Header = "Paste",
                        InputKey = Key.V,
                        InputModifierKeys = ModifierKeys.Control,
                        IndexInMenu = 7,
                        Commands = { this.PasteCommand }
                    };
                    popUpMenu.AddMenuItem(pasteMenuItem);
                }

                var duplicateMenuItem = new PopUpMenuItemInfos()
                {
                    Header = "Duplicate",
                    InputKey = Key.D,
                    InputModifierKeys = ModifierKeys.Control,
                    IndexInMenu = 8,
                    Commands = { this.DuplicateCommand }
                };
                popUpMenu.AddMenuItem(duplicateMenuItem);

                var separator2 = new PopUpMenuItemInfos()
                {
                    IsSeparator = true,
                    IndexInMenu = 9
                };
                popUpMenu.AddMenuItem(separator2);

                var deleteMenuItem = new PopUpMenuItemInfos()
                {
                    Header = "Delete",
                    InputKey = Key.Delete,
                    InputModifierKeys = ModifierKeys.None,
                    IndexInMenu = 10,
                    Commands = { this.DeleteCommand }
                };
                popUpMenu.AddMenuItem(deleteMenuItem);

                // Rename uses the item's own RenameCommand, while the F2 shortcut registered in
                // Load goes to the panel's RenameItemCommand, which renames the last selected
                // item.
                var renameMenuItem = new PopUpMenuItemInfos()
                {
                    Header = "Rename",
                    InputKey = Key.F2,
                    InputModifierKeys = ModifierKeys.None,
                    IndexInMenu = 11,
                    Commands = { item.RenameCommand }
                };
                popUpMenu.AddMenuItem(renameMenuItem);

                var separator3 = new PopUpMenuItemInfos()
                {
                    IsSeparator = true,
                    IndexInMenu = 12
                };
                popUpMenu.AddMenuItem(separator3);

                var selectAllMenuItem = new PopUpMenuItemInfos()
                {
                    Header = "Select all",
                    InputKey = Key.A,
                    InputModifierKeys = ModifierKeys.Control,
                    IndexInMenu = 13,
                    Commands = { this.SelectAllCommand }
                };
                popUpMenu.AddMenuItem(selectAllMenuItem);

                var separator4 = new PopUpMenuItemInfos()
                {
                    IsSeparator = true,
                    IndexInMenu = 14
                };
                popUpMenu.AddMenuItem(separator4);

                // This entry has no command. UseShortcutAsCommand with F4 makes the F4 key binding
                // its action.
                var showPropertiesMenuItem = new PopUpMenuItemInfos()
                {
                    Header = "Show properties",
                    InputKey = Key.F4,
                    InputModifierKeys = ModifierKeys.None,
                    IndexInMenu = 15,
                    UseShortcutAsCommand = true
                };
                popUpMenu.AddMenuItem(showPropertiesMenuItem);

                var separator5 = new PopUpMenuItemInfos()
                {
                    IsSeparator = true,
                    IndexInMenu = 16
                };
                popUpMenu.AddMenuItem(separator5);

                var addTriggerMenuItem = new PopUpMenuItemInfos()
                {
                    Header = "Add a trigger",
                    IndexInMenu = 17
                };
                // The triggers window command is looked up by string key. If it is missing, the
                // entry is still added, with an empty Commands list.
                IFWDelegateCommand cmdOpenTriggersWindow = this.ServicesLocator.Resolve<IExtensionCommandService>().GetCommand("TRIGGERS_WINDOW");
                if (cmdOpenTriggersWindow != null)
                {
                    addTriggerMenuItem.Commands.Add(cmdOpenTriggersWindow);
                }
                popUpMenu.AddMenuItem(addTriggerMenuItem);

                // Shown only after every entry has been added, ordered by IndexInMenu.
                popUpMenu.ShowPopUpMenu();
            }
        }

        /// <summary>
        /// RenameItem command handler
        /// </summary>
        /// <param name="o">command parameter</param>
        private void ExecuteRenameItemCommand(object o)
        {
            // Only the last selected item is renamed. With several items selected the others are
            // ignored, and an empty selection or a non-asset item does nothing.
            AbstractInterfaceAssetItemVM selectedItem = SelectedItems.LastOrDefault() as AbstractInterfaceAssetItemVM;
            if (selectedItem != null)
            {
                // Setting IsRenaming is the whole action here. The item itself handles the editing
                // that follows.
                selectedItem.IsRenaming = true;
            }
        }

        /// <summary>
        /// RenameItem command condition
        /// </summary>
        /// <param name="o">command parameter</param>
        /// <returns>true if command can be executed</returns>
        private bool CanExecuteRenameItemCommand(object o)
        {
            // Always true, so the command is never disabled. The guard lives in
            // ExecuteRenameItemCommand instead.
            return true;
        }

        #endregion
    }
}
