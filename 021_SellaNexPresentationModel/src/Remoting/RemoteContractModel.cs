/*
 * Adds nothing to RemoteCompositeModel; its properties and duplication come entirely from there.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Presentation.Model.Remoting
{
    public class RemoteContractModel : RemoteCompositeModel
    {
    }
}
