/*
 * Base view model for remote target tree items that wraps a remote model and exposes Edit and
 * Delete commands acting through services resolved from the locator. Both commands are built in
 * the constructor from ExecuteEdit and ExecuteDelete, which subclasses may override. Once a
 * command has acted, it raises the bubbling UpdateAvailableRemoteActions tree event. The Edit and
 * Delete setters fire a property notification and a typed changed event carrying the old and new
 * command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.SystemCore;
using SellaNex.Presentation.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;

using SellaNex.Presentation.Model.Remoting;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.ViewModel.Selector.RemoteTarget
{
    public class RemoteTreeItemVM : TreeItemVM
    {
        #region Attributes

        /// <summary>
        /// Shared by all instances; the add and remove accessors below register handlers against
        /// this key.
        /// </summary>
        public static IFWTreeEvent UpdateAvailableRemoteActionsTreeEvent = new IFWTreeEvent("UpdateAvailableRemoteActions", IFWRoutingMode.Bubbling);

        protected IFWDelegateCommand m_refEdit = null;
        protected IFWDelegateCommand m_refDelete = null;

        #endregion

        #region Events

        /// <summary>
        /// There is no backing delegate: handlers are kept by the inherited tree event registry
        /// under UpdateAvailableRemoteActionsTreeEvent.
        /// </summary>
        public event IFWTreeEventHandler UpdateAvailableRemoteActions
        {
            add
            {
                AddTreeEventHandler(RemoteTreeItemVM.UpdateAvailableRemoteActionsTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(RemoteTreeItemVM.UpdateAvailableRemoteActionsTreeEvent, value);
            }
        }

        #endregion

        #region Raise Events

        protected void RaiseUpdateAvailableRemoteActions()
        {
            RaiseEvent(new IFWTreeEventArgs(RemoteTreeItemVM.UpdateAvailableRemoteActionsTreeEvent, this));
        }

        #endregion

        #region Properties

        /// <summary> Gets or sets the <see cref="IFWDelegateCommand" /> Edit to execute.</summary>		
        public IFWDelegateCommand Edit
        {
            get
            {
                return m_refEdit;
            }
            set
            {
                // The old value is captured before the check so the changed event can report both;
                // assigning the same command does nothing.
                IFWDelegateCommand refOldEdit = m_refEdit;
                if (m_refEdit != value)
                {
                    m_refEdit = value;
                    NotifyPropertyChanged("Edit");
                    RaiseEditChanged(refOldEdit, m_refEdit);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> EditChanged;
        protected void RaiseEditChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (EditChanged != null) {
                EditChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary> Gets or sets the <see cref="IFWDelegateCommand" /> Delete to execute.</summary>		
        public IFWDelegateCommand Delete
        {
            get
            {
                return m_refDelete;
            }
            set
            {
                IFWDelegateCommand refOldDelete = m_refDelete;
                if (m_refDelete != value)
                {
                    m_refDelete = value;
                    NotifyPropertyChanged("Delete");
                    RaiseDeleteChanged(refOldDelete, m_refDelete);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> DeleteChanged;
        protected void RaiseDeleteChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (DeleteChanged != null) {
                DeleteChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        #endregion

        /// <summary>
        /// Edit and Delete are assigned through their setters, so their property notifications run
        /// during construction.
        /// </summary>
        protected RemoteTreeItemVM(RemoteVisualModel refModel, IIFWServicesLocator refServicesLocator)
            : base(refModel, refServicesLocator)
        {
            Edit = new IFWDelegateCommand(ExecuteEdit);
            Delete = new IFWDelegateCommand(ExecuteDelete);
        }

        protected virtual void ExecuteEdit(object objParameter)
        {
            // Without the locator or the remoting service nothing happens and no event is raised.
            // Model is cast with as, so a model that is not a RemoteCompositeModel reaches
            // EditRemoteTarget as null.
            if (ServicesLocator != null && ServicesLocator.HasService<IRemotingManagerService>())
            {
                ServicesLocator.Resolve<IRemotingManagerService>().EditRemoteTarget(Model as RemoteCompositeModel);

                RaiseUpdateAvailableRemoteActions();
            }
        }

        protected virtual void ExecuteDelete(object objParameter)
        {
            // Acquire and release are paired by string tag: the composite is held under
            // "ReTrIt_ExDel", and the object returned by Delete is released under the tag passed
            // to Delete.
            if (ServicesLocator != null && ServicesLocator.HasService<IDesignCompositeManager>() && Model != null)
            {
                DesignRemoteCompositeVM refDesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(Model as RemoteCompositeModel, "ReTrIt_ExDel");
                if (refDesignComposite != null)
                {
                    ISelectableObject refSelect = refDesignComposite.Delete("ReTrIt_ExDel_Del", true);
                    // The composite's reference is dropped right after Delete, whatever Delete
                    // returned.
                    refDesignComposite.RemoveReference("ReTrIt_ExDel");
                    if (refSelect != null)
                    {
                        // Selects the object Delete returned before releasing it;
                        // ISelectionService is resolved without a HasService check.
                        ServicesLocator.Resolve<ISelectionService>().Select(refSelect, true);
                        refSelect.RemoveReference("ReTrIt_ExDel_Del"); 
                    }
                }

                // Raised even when no design composite was found for the model.
                RaiseUpdateAvailableRemoteActions();
            }
        }
    }
}
