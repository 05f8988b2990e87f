/*
 * Abstract common base of the strict and ambiguous targeting models. It adds no members to
 * AbstractModel.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Model.Remoting
{
    public abstract class RemotePresentationTargetingModel : AbstractModel
    {
        protected RemotePresentationTargetingModel()
        {
        }
    }
}
