/*
 * Binds a list item to one design shared contract and keeps the two in step both ways. Selecting
 * the item selects the contract through the selection service, while selection changes are copied
 * back into IsSelected with the ignore flag set so the copy is not sent back. Renaming the item
 * writes the new name into the contract's model inside an undo action, and deleting it goes
 * through the copy-paste service's Delete command. Subclasses react to a new or removed contract
 * through HandleSharedContractChanged.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Referencing.CrossReferences;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.XmlModel.Interfaces;

namespace SellaNex.Composer.ExternalAssets.InstancesList
{
    public class SharedContractListItemVM : AbstractInterfaceAssetItemVM
    {
        #region SharedContract

        protected DesignLocalSharedContractVM m_refSharedContract = null;

        public DesignLocalSharedContractVM SharedContract
        {
            get { return m_refSharedContract; }
            set
            {
                DesignLocalSharedContractVM refOldValue = m_refSharedContract;
                // Reference comparison; the hook runs after the field is updated and before the
                // notification and typed event.
                if (m_refSharedContract != value)
                {
                    m_refSharedContract = value;
                    HandleSharedContractChanged(refOldValue, m_refSharedContract);
                    NotifyPropertyChanged("SharedContract");
                    RaiseSharedContractChanged(refOldValue, m_refSharedContract);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignLocalSharedContractVM> SharedContractChanged;

        protected void RaiseSharedContractChanged(DesignLocalSharedContractVM refOldValue, DesignLocalSharedContractVM refNewValue)
        {
            if (SharedContractChanged != null)
            {
                SharedContractChanged(this, new IFWPropertyChangedEventArgs<DesignLocalSharedContractVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        
        public SharedContractListItemVM(IIFWServicesLocator refServicesLocator, DesignLocalSharedContractVM refSharedContractVM)
            : base(refServicesLocator)
        {
            // This runs the virtual HandleSharedContractChanged, so a subclass override runs
            // before that subclass's own constructor body.
            SharedContract = refSharedContractVM;
            // Copies the contract's current selection into IsSelected; otherwise the item would
            // show unselected until the first SelectionChanged event.
            UpdateSelection();
        }

        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            // Null after Dispose, so no selection change is pushed then.
            if (m_refSelectionService == null)
                return;

            // Set only while UpdateSelection copies state in, which keeps that copy from being
            // sent back to the selection service.
            if (m_bIgnoreSelectionChanges)
                return;

            // Calls the service only when the contract's state actually differs, avoiding a
            // redundant select or unselect.
            if (refNewValue && !SharedContract.IsSelected)
            {
                m_refSelectionService.Select(SharedContract, true);
            }
            else if (!refNewValue && SharedContract.IsSelected)
            {
                m_refSelectionService.Unselect(SharedContract);
            }
        }

        protected override void UpdateSelection()
        {
            if(m_refSelectionService != null)
            {
                // The flag wraps the assignment so HandleIsSelectedChanged returns early for this
                // copy.
                m_bIgnoreSelectionChanges = true;
                IsSelected = SharedContract.IsSelected;
                m_bIgnoreSelectionChanges = false;
            }
        }

        protected override void ExecuteDeleteCommand(object param)
        {
            ICopyPasteService o_refCopyPasteService = ServicesLocator.Resolve<ICopyPasteService>();
            // The delete command takes a list, so the single contract is wrapped in one.
            List<ISelectableObject> o_objS = new List<ISelectableObject>();
            o_objS.Add(SharedContract);
            o_refCopyPasteService.Delete.Execute(o_objS);
        }

        protected override void HandleNameChanged(string refOldValue, string refNewValue)
        {
            base.HandleNameChanged(refOldValue, refNewValue);

            if(ServicesLocator != null && SharedContract != null && SharedContract.Model != null)
            {
                bool o_bOpenedUndoAction = false;

                // Starts an undo action only if none is already recording, so a rename made inside
                // a larger action becomes part of it.
                if(!UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    o_bOpenedUndoAction = UndoHelper.TryStartActionRecording(ServicesLocator, "Set shared contract's name", null);
                }

                // Uses m_refName, which the Name setter has already updated before calling this
                // hook.
                ServicesLocator.Resolve<IPresentationService>().SetModelPropertyValueByName(SharedContract.Model, "Name", m_refName);

                // Closes only an action this method opened.
                if (o_bOpenedUndoAction)
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator, null);
                }
            }
        }

        protected virtual void HandleSharedContractChanged(DesignLocalSharedContractVM refOldValue, DesignLocalSharedContractVM refNewValue)
        { }


        #region Dispose method
        public override void Dispose()
        {
            // Clearing the contract first runs HandleSharedContractChanged for cleanup while the
            // selection service and indicators are still set, before the base Dispose releases
            // them.
            SharedContract = null;
            base.Dispose();
        }

        #endregion
    }
}
