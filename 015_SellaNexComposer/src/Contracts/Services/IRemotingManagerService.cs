/*
 * Declares a service contract for creating and editing remote presentation models, and the remote
 * composite targets that belong to one remote presentation.
 */
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Contracts.Services
{
    public interface IRemotingManagerService : IIFWService, IIFWServicesClient
    {
        RemotePresentationModel RegisterNewRemotePresentation();

        void EditRemotePresentation(RemotePresentationModel refRemotePresentation);

        /// <summary>
        /// A target is registered against a remote presentation passed in, for example one returned
        /// by RegisterNewRemotePresentation.
        /// </summary>
        RemoteCompositeModel RegisterNewRemoteTarget(RemotePresentationModel refRemotePresentation);

        void EditRemoteTarget(RemoteCompositeModel refRemoteCompositeModel);
    }
}
