/*
 * Wraps a local data store as an entry in the instances list. It mirrors the item's selection to
 * and from the store through the selection service, and deletes the store through the copy/paste
 * service. Assigning DataStore runs three steps in a fixed order: the HandleDataStoreChanged hook
 * for subclasses, then the property-change notification, then the DataStoreChanged event. The
 * constructor assigns the store and then copies its selection state. Dispose sets DataStore to
 * null so the hook can release whatever it attached.
 */
namespace SellaNex.Composer.ExternalAssets.InstancesList
{
    using System.Collections.Generic;

    using ComposerVM = Common;
    using Contracts = SellaNex.Composer.Contracts;
    using ContractsServices = SellaNex.Composer.Contracts.Services;
    using CrossReference = SellaNex.Composer.Common.Referencing.CrossReferences;
    using Extensibility = SellaNex.Composer.Extensibility;
    using IFW = SellaNex;
    using Licensing = SellaNex.Licensing;
    using Model = SellaNex.Presentation.Model;
    using ViewModel = SellaNex.MVVM.ViewModel;
    using Workspace = SellaNex.Composer.Common.Workspace;

    public class DataStoreListItemVM : AbstractInterfaceAssetItemVM
    {
        /// <summary>
        /// Holds the wrapped store, which is null after Dispose.
        /// </summary>
        protected ComposerVM.DesignLocalDataStoreVM m_refDataStore;
        public ComposerVM.DesignLocalDataStoreVM DataStore
        {
            get
            {
                return m_refDataStore;
            }
            set
            {
                ComposerVM.DesignLocalDataStoreVM refOldValue = m_refDataStore;
                // The comparison is by reference, so assigning the same store again does nothing
                // and raises no events.
                if (m_refDataStore != value)
                {
                    m_refDataStore = value;
                    // The hook runs before any listener is notified, so subclass state such as
                    // subscriptions and the name is already updated when observers react.
                    HandleDataStoreChanged(refOldValue, m_refDataStore);
                    NotifyPropertyChanged("DataStore");
                    RaiseDataStoreChanged(refOldValue, m_refDataStore);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<ComposerVM.DesignLocalDataStoreVM> DataStoreChanged;
        protected void RaiseDataStoreChanged(ComposerVM.DesignLocalDataStoreVM refOldValue, ComposerVM.DesignLocalDataStoreVM refNewValue)
        {
            if (DataStoreChanged != null)
            {
                // Listeners receive both the old store and the new one, and either may be null.
                DataStoreChanged(this, new ViewModel.IFWPropertyChangedEventArgs<ComposerVM.DesignLocalDataStoreVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">The IFW services locator</param>
        /// <param name="refCmsDataStore">The design time cms data store</param>
        public DataStoreListItemVM(IFW.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, ComposerVM.DesignLocalDataStoreVM refCmsDataStore)
            : base(refServicesLocator)
        {
            // This assignment calls the virtual HandleDataStoreChanged from the base constructor,
            // so a subclass override runs before the subclass constructor body.
            DataStore = refCmsDataStore;
            // UpdateSelection reads DataStore.IsSelected, so whenever a selection service is
            // present the store passed in must not be null.
            UpdateSelection();
        }

        /// <summary>
        /// Pushes the item's selection into the selection service. A call is made only when the
        /// store's own state differs, and nothing is sent back while UpdateSelection is copying
        /// state in the other direction.
        /// </summary>
        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (m_refSelectionService == null)
            {
                return;
            }

            if (m_bIgnoreSelectionChanges)
            {
                return;
            }

            if (refNewValue)
            {
                if (!DataStore.IsSelected)
                {
                    m_refSelectionService.Select(DataStore, true);
                }
            }
            else
            {
                if (DataStore.IsSelected)
                {
                    m_refSelectionService.Unselect(DataStore);
                }
            }
        }

        protected override void UpdateSelection()
        {
            if (m_refSelectionService != null)
            {
                // The flag is read by HandleIsSelectedChanged, so copying the store's state into
                // IsSelected is not echoed back to the selection service.
                m_bIgnoreSelectionChanges = true;
                IsSelected = DataStore.IsSelected;
                m_bIgnoreSelectionChanges = false;
            }
        }

        protected override void ExecuteDeleteCommand(object param)
        {
            Extensibility.Contracts.ICopyPasteService oCopyPasteService = ServicesLocator.Resolve<Extensibility.Contracts.ICopyPasteService>();

            // The delete goes through the copy/paste service's Delete command as a one-element
            // list.
            List<ContractsServices.ISelectableObject> refObjectsToDelete = new List<ContractsServices.ISelectableObject>();
            refObjectsToDelete.Add(DataStore);
            oCopyPasteService.Delete.Execute(refObjectsToDelete);
        }

        /// <summary>
        /// Empty hook called by the DataStore setter. Subclasses attach to the new store and detach
        /// from the old one here, and either argument may be null.
        /// </summary>
        protected virtual void HandleDataStoreChanged(ComposerVM.DesignLocalDataStoreVM refOldValue, ComposerVM.DesignLocalDataStoreVM refNewValue)
        {
        }

        /// <summary>
        /// Only Name changes are applied. A null new value becomes an empty string.
        /// </summary>
        protected void OnModelPropertyChanged(ViewModel.TreeViewModel.IFWTreeViewModel refSource, Model.Common.ModelPropertyModifiedEventArgs refArgs)
        {
            if (refArgs.PropertyName == "Name")
            {
                Name = refArgs.NewValue == null ? string.Empty : refArgs.NewValue.ToString();
            }
        }

        public override void Dispose()
        {
            // Setting null runs HandleDataStoreChanged with the current store as the old value, so
            // subscriptions and references are released before base disposal.
            DataStore = null;
            base.Dispose();
        }
    }
}
