/*
 * Opens modal editing dialogs for remote presentations and remote targets through the dialog
 * service held by ServicesLocator. Each method acts only when both IPresentationService and
 * IDialogService are registered. Otherwise the register methods return null and the edit methods
 * do nothing. ServicesLocator must be assigned before any call, since it is dereferenced without a
 * null check. The register methods read their result from the dialog view model once ShowDialog
 * has returned.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Services
{
    public class RemotingManagerService : IRemotingManagerService, IIFWService, IIFWServicesClient
    {
        #region IIFWServicesClient
        public IIFWServicesLocator ServicesLocator { get; set; }
        #endregion

        #region Constructors
        public RemotingManagerService()
            : base()
        {
        }
        #endregion
        #region Public Methods

        public RemotePresentationModel RegisterNewRemotePresentation()
        {
            if (this.ServicesLocator.HasService<IPresentationService>()
                && this.ServicesLocator.HasService<IDialogService>())
            {
                // Passing null as the model is what separates registering from editing;
                // EditRemotePresentation passes the existing model in the same position.
                RemotePresentationEditionDialogVM refDialogContent = new RemotePresentationEditionDialogVM(this.ServicesLocator, null);
                this.ServicesLocator.Resolve<IDialogService>().ShowDialog(refDialogContent, true, true);
                // The value is taken from the view model as-is after ShowDialog returns, with no
                // further check here.
                return (refDialogContent.Result);
            }
            return (null);
        }

        public void EditRemotePresentation(RemotePresentationModel refRemotePresentation)
        {
            if (this.ServicesLocator.HasService<IPresentationService>()
                && this.ServicesLocator.HasService<IDialogService>())
            {
                // Nothing is returned, so any change to the passed model has to be made by the
                // dialog view model itself.
                RemotePresentationEditionDialogVM refDialogContent = new RemotePresentationEditionDialogVM(this.ServicesLocator, refRemotePresentation);

                this.ServicesLocator.Resolve<IDialogService>().ShowDialog(refDialogContent, true, true);
            }
        }

        public RemoteCompositeModel RegisterNewRemoteTarget(RemotePresentationModel refRemotePresentation)
        {
            if (this.ServicesLocator.HasService<IPresentationService>()
                && this.ServicesLocator.HasService<IDialogService>())
            {
                // The target dialog is built here with the owning presentation, and in
                // EditRemoteTarget with the target model, so RemoteTargetEditionDialogVM accepts
                // either argument.
                RemoteTargetEditionDialogVM refDialogContent = new RemoteTargetEditionDialogVM(this.ServicesLocator, refRemotePresentation);
                this.ServicesLocator.Resolve<IDialogService>().ShowDialog(refDialogContent, true, true);
                // Unlike the presentation dialog, the outcome is read from RemoteTarget rather
                // than Result.
                return (refDialogContent.RemoteTarget);
            }
            return (null);
        }

        public void EditRemoteTarget(RemoteCompositeModel refRemoteCompositeModel)
        {
            if (this.ServicesLocator.HasService<IPresentationService>()
                && this.ServicesLocator.HasService<IDialogService>())
            {
                RemoteTargetEditionDialogVM refDialogContent = new RemoteTargetEditionDialogVM(this.ServicesLocator, refRemoteCompositeModel);

                this.ServicesLocator.Resolve<IDialogService>().ShowDialog(refDialogContent, true, true);
            }
        }
        

        #endregion
    }
}
