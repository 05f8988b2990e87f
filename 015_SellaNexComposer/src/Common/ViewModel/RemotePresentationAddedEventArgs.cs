/*
 * Carries the remote presentation that an AddRemotePresentationEntryVM has just registered, and
 * defines the static tree event key under which that entry stores and raises its
 * RemotePresentationAdded handlers.
 */
#region Using Directives

using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Remoting;

#endregion Using Directives

namespace SellaNex.Composer.Common.ViewModel
{
    public class RemotePresentationAddedEventArgs : IFWTreeEventArgs
    {
        #region Members

        public static IFWTreeEvent RemotePresentationAddedTreeEvent = new IFWTreeEvent("RemotePresentationAdded", IFWRoutingMode.Direct);

        #endregion Members

        #region Properties

        public RemotePresentationModel RemotePresentation { get; protected set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The source parameter is typed as AddRemotePresentationEntryVM, so the source is always
        /// that entry type or a subclass, and the key is fixed to RemotePresentationAddedTreeEvent.
        /// </summary>
        public RemotePresentationAddedEventArgs(AddRemotePresentationEntryVM refSource, RemotePresentationModel refRemotePresentation) : base(RemotePresentationAddedTreeEvent, refSource)
        {
            RemotePresentation = refRemotePresentation;
        }

        #endregion
    }
}
