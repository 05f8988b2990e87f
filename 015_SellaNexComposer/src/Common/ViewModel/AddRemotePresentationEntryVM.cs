/*
 * Offers a menu entry whose command asks the remoting manager service to register a new remote
 * presentation and, when one comes back, raises a tree event carrying it. Subscribers attach
 * through the RemotePresentationAdded event, which keeps handlers under the static event key
 * defined on RemotePresentationAddedEventArgs. The constructor stores the services locator and
 * wires the command, so the locator is in place before the command can run.
 */
#region Using Directives

using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;
using System;

#endregion Using Directives

namespace SellaNex.Composer.Common.ViewModel
{
    public class AddRemotePresentationEntryVM : TargetMenuEntryVM
    {
        #region Members

        protected IFWDelegateCommand m_refAddRemotePresentation;

        #endregion

        #region Events

        /// <summary>
        /// Handlers are kept by the tree base class under the static key from
        /// RemotePresentationAddedEventArgs, the same key that the raised args carry.
        /// </summary>
        public event IFWTreeEventHandler<RemotePresentationAddedEventArgs> RemotePresentationAdded
        {
            add
            {
                AddTreeEventHandler(RemotePresentationAddedEventArgs.RemotePresentationAddedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(RemotePresentationAddedEventArgs.RemotePresentationAddedTreeEvent, value);
            }
        }

        #endregion

        #region RaiseX methods

        protected void RaiseRemotePresentationAdded(RemotePresentationModel refRemotePresentation)
        {
            RaiseEvent(new RemotePresentationAddedEventArgs(this, refRemotePresentation));
        }

        #endregion

        #region Properties

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        public IFWDelegateCommand AddRemotePresentation
        {
            get { return m_refAddRemotePresentation; }
            set
            {
                if(m_refAddRemotePresentation != value)
                {
                    m_refAddRemotePresentation = value;
                    NotifyPropertyChanged("AddRemotePresentation");
                }
            }
        }

        #endregion

        #region Constructors

        public AddRemotePresentationEntryVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
            // The command is created once per instance, and assigning it through the property
            // raises an AddRemotePresentation change notification.
            AddRemotePresentation = new IFWDelegateCommand(ExecuteAddRemotePresentation);
        }

        #endregion

        #region Action handlers

        protected void ExecuteAddRemotePresentation(object refParameters)
        {
            // Nothing happens when no remoting manager service is registered, and no event is
            // raised when registration yields null.
            if (ServicesLocator.HasService<IRemotingManagerService>()) {
                var remotePresentation = ServicesLocator.Resolve<IRemotingManagerService>().RegisterNewRemotePresentation();

                if (remotePresentation != null)
                    RaiseRemotePresentationAdded(remotePresentation);
            }
        }

        #endregion
    }
}
