/*
 * Wraps a shared contract composite so it can only be set up from a contract model, and deletes it
 * from the presentation on request. Delete first asks the selection service for the selected space
 * and, if one exists, asks the composite manager for the composite there that matches the given
 * reference tag. It then removes this shared contract from the presentation and returns that
 * composite, or null, as the next selection.
 */
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Composer.Common
{
    public class DesignLocalSharedContractVM : DesignLocalCompositeVM
    {
        #region Constructors
        public DesignLocalSharedContractVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion


        #region Initialisation
        public override void Initialise(CompositeModel refCompositeModel)
        {
            // Any model that is not a contract model throws before base initialisation runs, so
            // the composite never holds another kind of model.
            if (refCompositeModel is Presentation.Model.Contracts.ContractModel)
            {
                base.Initialise(refCompositeModel);
            }
            else
            {
                throw new Exception("Not a contract model !");
            }
        }
        #endregion
        
        public override ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true)
        {
            ISelectableObject newSelectedObject = null;
            // With no space selected the result stays null, but the shared contract is still
            // deleted below.
            Presentation.Model.Visuals.SpaceModel refSelectedSpaceModel = ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
            if(refSelectedSpaceModel != null)
            {
                newSelectedObject = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refSelectedSpaceModel, strNewSelectionReferenceTag);
            }
            // The next selection is looked up before the delete, while the selected space is still
            // available.
            ServicesLocator.Resolve<IPresentationService>().Presentation.DeleteSharedContract(this);
            return newSelectedObject;
        }
    }
}
